/*
 * Reads a folder's messages from a web API that takes a bearer token. CountMessagesAsync walks
 * every page to total the messages matching a search term. FetchPageAsync returns one page's raw
 * JSON, placed by ConstantsDll.start and ConstantsDll.pagesize. Both build the URL from the same
 * format string and send it through the shared ConstantsDll.httpZ client. On an expired token they
 * call ValidateServerAsync and resend once with ConstantsDll.ZAT, and they log failures and turn
 * them into a return value rather than throwing.
 */
using System;
using System.Net.Http; // For HttpRequestMessage, HttpMethod, etc.
using System.Text.Json;
using System.Threading.Tasks;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the running total once a page comes back shorter than the page size. It returns
        /// a fixed constant instead when the token cannot be renewed, a request fails, or any
        /// exception is raised.
        /// </summary>
        public static async Task<int> CountMessagesAsync(string UserId, string FolderId, string SearchTerm, string AccessToken)
        {
            try
            {
                // Offset is where the next page starts, and it advances by the number of items
                // each page actually returned.
                int Offset = StringTable.NumericConstants.Get(28927);
                int PageSize = StringTable.NumericConstants.Get(28931);
                int RunningTotal = StringTable.NumericConstants.Get(28935);

                while (true)
                {
                    // The format arguments are user, folder, escaped search term, offset and page
                    // size. The search term is escaped so spaces or ampersands cannot break the
                    // query string.
                    string RequestUrl = string.Format(StringTable.LocalizedText.Get(79005), UserId, FolderId, Uri.EscapeDataString(SearchTerm), Offset, PageSize);
                    HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, RequestUrl);
                    requestMessage.Headers.Add("Authorization", "Bearer " + AccessToken);

                    HttpResponseMessage Response = await ConstantsDll.httpZ.SendAsync(requestMessage);
                    string content = await Response.Content.ReadAsStringAsync();

                    // Check if AccessToken is expired
                    if (IsAccessTokenExpired(Response, content))
                    {
                        LogDll.WriteErrorLog("Token expired - fetching new token");
                        if (!await ValidateServerAsync(ConstantsDll.DataCenterZ))
                        {
                            LogDll.WriteErrorLog("Unable to fetch access token");
                            return StringTable.NumericConstants.Get(28987);
                        }
                        LogDll.WriteErrorLog(StringTable.LocalizedText.Get(79339));

                        // Retry the request with the new access token
                        requestMessage = new HttpRequestMessage(HttpMethod.Get, RequestUrl);
                        // The retry needs a new request message because a sent HttpRequestMessage
                        // cannot be sent again, and it carries ConstantsDll.ZAT rather than the
                        // AccessToken argument.
                        requestMessage.Headers.Add("Authorization", "Bearer " + ConstantsDll.ZAT);

                        Response = await ConstantsDll.httpZ.SendAsync(requestMessage);
                        content = await Response.Content.ReadAsStringAsync();
                    }

                    // If the token has expired again after the single retry, there is no further
                    // retry and the response is handled here as a failed status.
                    if (!Response.IsSuccessStatusCode)
                    {
                        LogDll.WriteErrorLog("Unable to retrieve messages: " +
                              Offset.ToString() +
                              StringTable.LocalizedText.Get(79453) +
                              (Offset + StringTable.NumericConstants.Get(29027)).ToString() +
                              StringTable.LocalizedText.Get(79468));
                        return StringTable.NumericConstants.Get(29035);
                    }

                    // Count the messages in the current page
                    using (JsonDocument doc = JsonDocument.Parse(content))
                    {
                        var root = doc.RootElement;
                        int count = 0;
                        // Only the length of the value array matters, and a body without a value
                        // property throws and lands in the catch block.
                        foreach (JsonElement element in root.GetProperty("value").EnumerateArray())
                        {
                            count++;
                        }

                        RunningTotal += count;
                        // A short or empty page ends the loop. With a page size of 50, pages of
                        // 50, 50 and 12 items add 112 and stop on the third request. If the total
                        // is an exact multiple of the page size, one extra request returns an
                        // empty page.
                        if (count < PageSize)
                        {
                            return RunningTotal;
                        }
                        Offset += count;
                    }
                }
            }
            catch (Exception ex)
            {
                string err = string.Format(StringTable.LocalizedText.Get(381), ex);
                LogDll.WriteErrorLog(StringTable.LocalizedText.Get(3116) + err + StringTable.LocalizedText.Get(79489));
                return StringTable.NumericConstants.Get(29055);
            }
        }

        /// <summary>
        /// Returns the page's response body unparsed, or null when the token cannot be renewed, the
        /// status is not successful, or an exception occurs, so callers must check for null.
        /// </summary>
        public static async Task<string> FetchPageAsync(string FolderId, string SearchTerm)
        {
            try
            {
                // The user segment is the target mailbox, whereas CountMessagesAsync takes UserId
                // as a parameter.
                string PageUrl = string.Format(StringTable.LocalizedText.Get(79005), ConstantsDll.target_email, FolderId, Uri.EscapeDataString(SearchTerm), ConstantsDll.start - 1, ConstantsDll.pagesize);
                // The offset in the URL is one less than ConstantsDll.start, so start 1 requests
                // offset 0 and start 51 requests offset 50.
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, PageUrl);
                requestMessage.Headers.Add("Authorization", "Bearer " + ConstantsDll.ZAT);

                HttpResponseMessage PageResponse = await ConstantsDll.httpZ.SendAsync(requestMessage);
                string content = await PageResponse.Content.ReadAsStringAsync();

                // Check if AccessToken is expired
                if (IsAccessTokenExpired(PageResponse, content))
                {
                    LogDll.WriteErrorLog(StringTable.LocalizedText.Get(79510));
                    if (!await ValidateServerAsync(ConstantsDll.DataCenterZ))
                    {
                        LogDll.WriteErrorLog(StringTable.LocalizedText.Get(79579));
                        return null;
                    }
                    LogDll.WriteErrorLog(StringTable.LocalizedText.Get(79656));

                    // Retry the request with the new access token
                    requestMessage = new HttpRequestMessage(HttpMethod.Get, PageUrl);
                    requestMessage.Headers.Add("Authorization", "Bearer " + ConstantsDll.ZAT);

                    PageResponse = await ConstantsDll.httpZ.SendAsync(requestMessage);
                    content = await PageResponse.Content.ReadAsStringAsync();
                }

                if (!PageResponse.IsSuccessStatusCode)
                {
                    LogDll.WriteErrorLog("Unable to retrieve messages: " +
                          ConstantsDll.start.ToString() +
                          StringTable.LocalizedText.Get(79453) +
                          (ConstantsDll.start + StringTable.NumericConstants.Get(29155)).ToString() +
                          StringTable.LocalizedText.Get(79735));
                    return null;
                }

                // Parsing is left to the caller, and nothing here checks that the body holds a
                // value array.
                return content;
            }
            catch (Exception ex)
            {
                string err = string.Format(StringTable.LocalizedText.Get(381), ex);
                LogDll.WriteErrorLog(StringTable.LocalizedText.Get(3116) + err + StringTable.LocalizedText.Get(79758));
                return null;
            }
        }
    }
}
