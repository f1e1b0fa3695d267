/*
 * Fetches a list from a web endpoint and turns it into a dictionary mapping each item's name to
 * its id. requestMode picks which of two shared HttpClient instances sends the request. On the
 * httpZ path, a response that IsAccessTokenExpired flags leads to ValidateServerAsync and then one
 * retry carrying ConstantsDll.ZAT. Any failure returns null rather than a partial map, whether it
 * is an error status, a failed validation or a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MacMBoxExport;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Callers must check for null before using the result.
        /// </summary>
        private static async Task<Dictionary<string, string>> GetFolderMapAsync(string baseUrl, string urlSuffix, string accessToken, string requestMode)
        {
            try
            {
                string requestUrl = string.Concat(baseUrl, StringTable.LocalizedText.Get(13034), urlSuffix, StringTable.LocalizedText.Get(13063));
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                // The header value is a fixed prefix followed by the accessToken argument, and
                // requestUrl is kept so the retry can reuse it.
                request.Headers.Add(StringTable.LocalizedText.Get(62305), string.Concat(StringTable.LocalizedText.Get(62332), accessToken));
                string content = string.Empty;
                HttpResponseMessage response;

                if (requestMode == StringTable.LocalizedText.Get(11921))
                {
                    response = await ConstantsDll.httpZ.SendAsync(request);
                    content = await response.Content.ReadAsStringAsync();

                    if (IsAccessTokenExpired(response, content))
                    {
                        LogDll.WriteErrorLog(StringTable.LocalizedText.Get(78740));
                        if (!await ValidateServerAsync(ConstantsDll.DataCenterZ))
                        {
                            LogDll.WriteErrorLog(StringTable.LocalizedText.Get(78811));
                            return null;
                        }

                        LogDll.WriteErrorLog(StringTable.LocalizedText.Get(78890));
                        // An HttpRequestMessage cannot be sent twice, so the retry builds a new
                        // one, and its header uses ConstantsDll.ZAT instead of the accessToken
                        // argument.
                        HttpRequestMessage retryRequest = new HttpRequestMessage(HttpMethod.Get, requestUrl);
                        retryRequest.Headers.Add(StringTable.LocalizedText.Get(62305), string.Concat(StringTable.LocalizedText.Get(62332), ConstantsDll.ZAT));
                        response = await ConstantsDll.httpZ.SendAsync(retryRequest);
                        content = await response.Content.ReadAsStringAsync();
                    }

                    // This check runs after any retry, so when a retry was made it judges the
                    // retried response.
                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                }
                else
                {
                    // This mode has no expiry check or retry, so an error status returns null at
                    // once.
                    response = await ConstantsDll.httpZD.SendAsync(request);
                    content = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        return null;
                    }
                }

                using (JsonDocument document = JsonDocument.Parse(content))
                {
                    JsonElement.ArrayEnumerator items = document.RootElement.GetProperty(StringTable.LocalizedText.Get(13299)).EnumerateArray();
                    Dictionary<string, string> folders = new Dictionary<string, string>();
                    foreach (JsonElement item in items)
                    {
                        string id = item.GetProperty(StringTable.LocalizedText.Get(13308)).GetString();
                        string name = item.GetProperty(StringTable.LocalizedText.Get(78971)).GetString();
                        // Add throws on a repeated name, and the catch turns that into a null
                        // result, as it does when the root array or either property is missing.
                        folders.Add(name, id);
                    }
                    return folders;
                }
            }
            catch (Exception ex)
            {
                // The exception's full text is formatted into the log entry before null is
                // returned.
                string message = string.Format(StringTable.LocalizedText.Get(381), ex);
                LogDll.WriteErrorLog(string.Concat(StringTable.LocalizedText.Get(3116), message, StringTable.LocalizedText.Get(78980)));
                return null;
            }
        }
    }
}
