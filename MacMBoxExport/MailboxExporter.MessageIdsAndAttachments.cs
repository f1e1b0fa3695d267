/*
 * Reads message ids and attachment listings from Microsoft Graph for the mailbox export.
 * GetAllMessagesInMailFolder sends raw HTTP GETs through the shared ConstantsDll.httpZ client,
 * following paging links and collecting ids newest first. GetAttachmentsForMessageWalker goes
 * through the shared ConstantsDll.graphClient SDK client instead, sorting each failure into
 * offline, auth or other. Both log through LogDll and return null rather than throw, and on an
 * auth failure they renew the token once and retry once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;


namespace MacMBoxExport;

public partial class MailboxExporter
{
    // given a mail folder url and an access token, return the message ids as a list
    public static async Task<List<String>> GetAllMessagesInMailFolder(string url, string accessToken)
    {
        LogDll.WriteErrorLog("\n");

        try
        {
            // $select trims each message to id and subject, and $orderby returns newest-received
            // first, so ids keep that order across pages; url must not already carry a query
            // string, since this appends one starting with '?'.
            string requestUrl = string.Concat(url, "?$select=id,subject&$orderby=receivedDateTime desc");

            // Filled across every page, but handed back only when all pages succeed; any failing
            // page returns null and the ids gathered so far are dropped.
            var ids = new List<string>();

            // Graph answers a page at a time: each page's @odata.nextLink is requested in turn,
            // until the last page, which has none.
            while (requestUrl != null)
            {
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                request.Headers.Add("Authorization", "Bearer " + accessToken);

                var response = await ConstantsDll.httpZ.SendAsync(request);

                string retString = await response.Content.ReadAsStringAsync();

                // Expiry is judged from the status and body together. Only one renewal and resend
                // happens per page, so a second expiry ends in null.
                if (IsAccessTokenExpired(response, retString))
                {
                    LogDll.WriteErrorLog("RETURN NEW_ACC TOKEN");
                    // accessToken has expired. Request a new one using the refresh token.
                    if (!await ValidateServerAsync(ConstantsDll.DataCenterZ))
                    {
                        LogDll.WriteErrorLog("Access token refresh failed");
                        return null;
                    }

                    LogDll.WriteErrorLog("RETURN RESEND GetAllMessagesInMailFolder with new access token");

                    // Resend the request with the new token.
                    request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                    // The resend takes its token from ConstantsDll.ZAT, not from the accessToken
                    // parameter.
                    request.Headers.Add("Authorization", "Bearer " + ConstantsDll.ZAT);
                    response = await ConstantsDll.httpZ.SendAsync(request);
                    retString = await response.Content.ReadAsStringAsync();
                }

                // ALWAYS CALL RESPONSE and LOG ERROR AND RETURN NULL
                if (!response.IsSuccessStatusCode)
                {
                    LogDll.WriteErrorLog("response: NOT SUCCESS ");
                    return null;
                }


                // read message ids from retString 

                using var doc = System.Text.Json.JsonDocument.Parse(retString);
                var root = doc.RootElement;

                // GetProperty throws when 'value' is missing, and the outer catch turns that into
                // null.
                var valueProp = root.GetProperty("value");

                foreach (var item in valueProp.EnumerateArray())
                {
                    // An id whose JSON value is null fails the pattern match and is skipped, while
                    // a missing id property throws.
                    if (item.GetProperty("id").GetString() is string id)
                        ids.Add(id);

                    // subject
                    if (item.TryGetProperty("subject", out var subjProp))
                    {
                        string? subject = subjProp.GetString();
                    }
                }

                // The nextLink already holds the query, so it is used as is; without one,
                // requestUrl becomes null and the loop ends.
                requestUrl = root.TryGetProperty("@odata.nextLink", out var next) ? next.GetString() : null;
            }

            LogDll.WriteErrorLog("response: SUCCESS ");

            return ids;
        }
        catch (Exception ex)
        {
            // Formatting the exception itself logs its full text, including the stack trace.
            string msg = string.Format("{0}", ex);
            LogDll.WriteErrorLog(string.Concat("Error in GetAllMessagesInMailFolder: ", msg, " | maybe timewarp?"));
            LogDll.WriteErrorLog("response: !SUCCESS ");
            return null;
        }

    } // end-method: GetAllMessagesInMailFolder


    /// <summary>
    /// Fetches one page of attachment metadata for messageId, with item attachments expanded to
    /// their embedded item. Offline-type failures set ConstantsDll.NetNotAvl and return null;
    /// auth-type failures fall through to one RefreshO call and one identical retry.
    /// </summary>
    public async Task<AttachmentCollectionResponse> GetAttachmentsForMessageWalker(string messageId)
    {
        // Set only by catch blocks that see an auth problem, and it alone decides whether the
        // refresh and retry below run.
        bool refreshAndRetry = false;

        try
        {
            return await ConstantsDll.graphClient.Me.Messages[messageId].Attachments.GetAsync(r =>
            {
                // Only metadata fields are requested; contentBytes is not in the list, so
                // attachment bodies are not downloaded here.
                r.QueryParameters.Select = [
                    "id",
                    "name",
                    "size",
                    "contentType",
                    "isInline",
                    "lastModifiedDateTime",
                    "contentId",
                    "contentLocation",
                ];
                r.QueryParameters.Expand = ["microsoft.graph.itemattachment/item"];
                // At most 50 attachments come back, since this is a single request and no next
                // link is followed.
                r.QueryParameters.Top = 50;
            });
        }
        catch (Microsoft.Graph.Models.ODataErrors.ODataError ode)
        {
            // Missing error details become empty strings, so the log line and IsAuthODataError get
            // a non-null code.
            string code = ode.Error?.Code ?? "";
            string msg = ode.Error?.Message ?? "";
            LogDll.WriteErrorLog("OData error in TransferAttachments: " + code + " - " + msg);
            if (IsAuthODataError(code))
            {
                refreshAndRetry = true;
            }
            else
            {
                return null;
            }
        }

        catch (Microsoft.Graph.ServiceException sex)
        {
            LogDll.WriteErrorLog(string.Format("Microsoft.Graph.ServiceException\nStatusCode:  {0}, Msg:{1}",
                sex.ResponseStatusCode, sex.Message));

            // The network check comes first, so an exception judged network-related counts as
            // offline even if it also carries a 401 or 403.
            if (IsNetworkRelated(sex))
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }

            // Any other status leaves refreshAndRetry false, which ends in null below.
            if (sex.ResponseStatusCode == 401 || sex.ResponseStatusCode == 403)
            {
                refreshAndRetry = true;
            }
        }


        catch (HttpRequestException hre)
        {
            LogDll.WriteErrorLog(hre.Message + " SO NET IS NOT AVL!~");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (TaskCanceledException tce)
        {
            LogDll.WriteErrorLog(tce.Message + " SO NET IS NOT AVL!~");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (OperationCanceledException oce)
        {
            LogDll.WriteErrorLog(oce.Message + " SO NET IS NOT AVL!~");
            ConstantsDll.NetNotAvl = true;
            return null;
        }
        catch (AggregateException ae)
        {
            // Flatten unwraps nested aggregates so both checks see every inner exception; a
            // cancellation anywhere takes precedence over an auth handshake failure, and an
            // aggregate matching neither ends in null.
            AggregateException flatExp = ae.Flatten();
            LogDll.WriteErrorLog(flatExp.Message + " SO NET IS NOT AVL!~");
            if (flatExp.InnerExceptions.Any(e => e is TaskCanceledException))
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            else if (flatExp.InnerExceptions.Any(e => IsAuthHandshakeException(e)))
            {
                refreshAndRetry = true;
            }
        }
        catch (Microsoft.Identity.Client.MsalClientException ice)
        {
            LogDll.WriteErrorLog("Microsoft.Identity.Client.MsalClientException Code:"
                + ice.ErrorCode + " Msg:" + ice.Message + " SO NET IS NOT AVL!~");
            // Only this code counts as offline. Every other MSAL client error is treated as a
            // bad token.
            if (ice.ErrorCode == MsalError.LinuxXdgOpen)
            {
                ConstantsDll.NetNotAvl = true;
                return null;
            }
            else
            {
                // bad access token
                refreshAndRetry = true;
            }
        }


        catch (Exception e)
        {
            // Any other exception returns null without a refresh and without setting NetNotAvl.
            LogDll.WriteErrorLog(e.Message + " SO NET IS NOT AVL!~");
            return null;

        }

        //if somehow we did not get sucess just return
        // from our attempts
        if (!refreshAndRetry)
        {
            return null;

        }

        // A failed refresh ends in null with no second request.
        if (!RefreshO())
        {
            LogDll.WriteErrorLog("Token refresh failed in GetAttachmentsForMessageWalker");
            return null;
        }

        try
        {
            // The retry repeats the first request exactly, on the same ConstantsDll.graphClient,
            // and no further attempt follows it.
            return await ConstantsDll.graphClient.Me.Messages[messageId].Attachments.GetAsync(r =>
            {
                r.QueryParameters.Select = [
                    "id",
                    "name",
                    "size",
                    "contentType",
                    "isInline",
                    "lastModifiedDateTime",
                    "contentId",
                    "contentLocation",
                ];
                r.QueryParameters.Expand = ["microsoft.graph.itemattachment/item"];
                r.QueryParameters.Top = 50;
            });
        }
        catch (Exception e)
        {
            // The exception is formatted through ConstantsDll.TWELVE and logged, after which the
            // method falls through to null.
            string ret = string.Format(ConstantsDll.TWELVE, e);
            LogDll.WriteErrorLog(string.Concat("Error in GetMessageWalker()  stacktrace to follow", ret, " NATURAL EXITING RETURN NULL!~"));
        }

        // Reached only when the retry throws, since a successful call returns directly from the
        // try.
        return null;

    }
} // end class MailboxExporter
