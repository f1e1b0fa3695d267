/*
 * Talks to the mail server's REST API for one account. It lists accounts, folders and pages of a
 * folder's messages, downloads a message's original content and renews OAuth access tokens, and
 * five look-ups test whether a name is already in the From, To, Cc, Bcc or body lists. Requests go
 * through the shared ConstantsDll.httpZD client with ConstantsDll.ZATD as the token, while token
 * exchange goes through ConstantsDll.httphcD. On a 401 the request methods refresh the token,
 * through ExchangeCodeForTokensAsync directly or through ZohoAuth, and send the request once more.
 * Rate-limit headers are copied into ConstantsDll.limitCount, resetTime and limitTime.
 * ListMessagesDAsync depends on ListMessagesAsync leaving its body in mLastListResponse, and it
 * caches each page on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Holds the body from the last ListMessagesAsync call that did not throw, and starts
        /// empty. ListMessagesDAsync reads it right after awaiting that call, so it must be read
        /// before another list call on this instance replaces it. After a 401 or a non-OK reply it
        /// holds that error body or an empty string, not a message list.
        /// </summary>
        private string mLastListResponse = "";
        #region Look-ups in the From, To, Cc, Bcc and body lists
        /// <summary>
        /// An entry counts as found only when its Equals reports it equal to strName; for string
        /// entries that is an exact, case-sensitive comparison. Any exception, such as BodyListF
        /// being null, is logged using the RetStr770 format and turned into a bool result instead
        /// of being thrown.
        /// </summary>
        public bool FindFileInBodyFList(string strName)
        {
            try
            {
                // With no entries the answer is false either way; this check returns before Find
                // is called.
                if (BodyListF.Count == 0)
                {
                    return false;
                }
                // List.Find stops at the first entry whose Equals is true and gives null when none
                // is, so duplicate entries change nothing.
                if (BodyListF.Find(p => p.Equals(strName)) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oE)
            {
                string sMsg = String.Format(ConstantsDll.RetStr770, oE);
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + sMsg + ConstantsDll.RetStr910);
                // The fallback result comes from comparing ConstantsDll.RetInt0 with zero, so it
                // is the same for every failure.
                return ConstantsDll.RetInt0 != 0;
            }
        }

        /// <summary>
        /// Same look-up as FindFileInBodyFList, made against FromListF; on failure its log line
        /// ends with RetStr936.
        /// </summary>
        public bool FindFileInFromFList(string strName)
        {
            try
            {
                if (FromListF.Count == 0)
                {
                    return false;
                }
                if (FromListF.Find(p => p.Equals(strName)) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oE)
            {
                string sMsg = String.Format(ConstantsDll.RetStr770, oE);
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + sMsg + ConstantsDll.RetStr936);
                return ConstantsDll.RetInt0 != 0;
            }
        }
        /// <summary>
        /// Same look-up as FindFileInBodyFList, made against ToListF; on failure its log line ends
        /// with RetStr969.
        /// </summary>
        public bool FindFileInToFList(string strName)
        {
            try
            {
                if (ToListF.Count == 0)
                {
                    return false;
                }
                if (ToListF.Find(p => p.Equals(strName)) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oE)
            {
                string sMsg = String.Format(ConstantsDll.RetStr770, oE);
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + sMsg + ConstantsDll.RetStr969);
                return ConstantsDll.RetInt0 != 0;
            }
        }
        /// <summary>
        /// Same look-up as FindFileInBodyFList, made against CcListF; on failure its log line ends
        /// with RetStr1002.
        /// </summary>
        public bool FindFileInCcFList(string strName)
        {
            try
            {
                if (CcListF.Count == 0)
                {
                    return false;
                }
                if (CcListF.Find(p => p.Equals(strName)) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oE)
            {
                string sMsg = String.Format(ConstantsDll.RetStr770, oE);
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + sMsg + ConstantsDll.RetStr1002);
                return ConstantsDll.RetInt0 != 0;
            }
        }
        /// <summary>
        /// Same look-up as FindFileInBodyFList, made against BccListF; on failure its log line ends
        /// with RetStr910, as the body look-up's line does.
        /// </summary>
        public bool FindFileInBccFList(string strName)
        {
            try
            {
                if (BccListF.Count == 0)
                {
                    return false;
                }
                if (BccListF.Find(p => p.Equals(strName)) == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception oE)
            {
                string sMsg = String.Format(ConstantsDll.RetStr770, oE);
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + sMsg + ConstantsDll.RetStr910);
                return ConstantsDll.RetInt0 != 0;
            }
        }
        #endregion
        /// <summary>
        /// Fetches the original message from ConstantsDll.ZSERVER using ConstantsDll.ZATD, saves
        /// its JSON and returns the MIME text (data.content), or null when the status is not OK.
        /// Any exception is logged and rethrown as an ApplicationException.
        /// </summary>
        public async Task<string> DownloadOriginalMessageAsync(string accountId,string messageId)
        {
            try
            {
            // mImageFolderName and mEmailFolderRootPath both end with ConstantsDll.BckSlach, and
            // only the image copy further down uses them.
            string mImageFolderName = ConstantsDll.ImgFolder + ConstantsDll.BckSlach;
            string mEmailFolderRootPath = ConstantsDll.EmailDataFolder + ConstantsDll.BckSlach;
            string mEmailMessageJson = "";
            string mJsonPath = ConstantsDll.EmailDataFolder;
            string mSourceImageLocalFilePath = "";
            string mDestinationImageRemotePath = "";
            string destImgFile = "";
            // mEmail, taken from ConstantsDll.gUsedEmail, selects the stored account entry that
            // gets the new token after a refresh and names the per-user folders of the saved
            // files.
            string mEmail = ConstantsDll.gUsedEmail;
            // Example: accountId "A1" and messageId "M9" give ZSERVER followed by
            // /api/accounts/A1/messages/M9/originalmessage.
            string originalContentUrl = $"{ConstantsDll.ZSERVER}/api/accounts/{accountId}/messages/{messageId}/originalmessage";
            var request = new HttpRequestMessage(HttpMethod .Get, originalContentUrl);
            // The token is read from ConstantsDll.ZATD at this moment. The retry below builds a
            // fresh request because HttpClient refuses to send the same HttpRequestMessage twice.
            request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
            request.Headers.Referrer = new Uri($"https://mail.zoho.com/zm/");
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue("SiteAnalyzerBot", "1.0"));
            // The body is read as text before any status test, so every branch below, the 204 one
            // included, works with a string.
            var response = await ConstantsDll.httpZD.SendAsync(request);
            var Body = await response.Content.ReadAsStringAsync();
            HttpStatusCode statusCode = response.StatusCode;

            // A 204 is only logged. The status then skips the save block, and the method returns
            // null.
            if (statusCode == HttpStatusCode.NoContent)
            {     
                LogDll.WriteErrorLog($"Download Message is Blank");
            }
            else if (statusCode == HttpStatusCode.Unauthorized)
            {
                // Only an expired-token answer leads to the refresh. The retry reuses
                // originalContentUrl.
                if (IsAccessTokenExpired(response, Body))
                {
                     // This blocks until the token exchange completes; the download is then sent
                     // once more with the new token.
                     int mRetCode = ExchangeCodeForTokensAsync(ConstantsDll.ZREC, ConstantsDll.ZSERVER).GetAwaiter().GetResult();
                    string strAccData = ""; 
                    // Only the first entry whose PrimaryEmailAddress equals mEmail gets the new
                    // token. The whole in-memory ConstantsDll.gAccDetails is then written to
                    // AccDataPath, so the file mirrors memory. When no entry matches, the file is
                    // left as it was.
                    foreach (AccountItem item in ConstantsDll.gAccDetails.Data)
                    {
                        if (item.PrimaryEmailAddress == mEmail)
                        {
                            item.AccessToken = ConstantsDll.ZATD;
                            strAccData = System.Text.Json.JsonSerializer.Serialize(ConstantsDll.gAccDetails);
                           File.WriteAllText(ConstantsDll.AccDataPath, strAccData);
                            LogDll.WriteErrorLog("Token Updated in Account.json file");
                            break;
                        }
                    }
                    // The retry carries only the Authorization header, not the Referrer and
                    // User-Agent of the first request. Its reply replaces response and Body for
                    // every step below.
                    request = new HttpRequestMessage(HttpMethod.Get, originalContentUrl);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
                    response = await ConstantsDll.httpZD.SendAsync(request);
                    Body = await response.Content.ReadAsStringAsync();
                }
            }
            else
            {
                // For other statuses a Retry-After header is only logged; no wait or second
                // attempt follows.
                if (response.Headers.RetryAfter is not null)
                {
                    LogDll.WriteErrorLog($"Retry after headers");
                }
            }
             
                // These headers are read from whichever reply is current, which is the retried one
                // after a refresh. Example: X-RateLimit-Remaining: 42 sets ConstantsDll.limitCount
                // to 42. A non-numeric value makes Convert.ToInt32 throw, which ends in the
                // ApplicationException of the catch.
                if (response.Headers.Contains("X-RateLimit-Remaining"))
                {
                    LogDll.WriteInstaLog("X-RateLimit-Remaining : " + response.Headers.GetValues("X-RateLimit-Remaining").FirstOrDefault());
                    ConstantsDll.limitCount = Convert.ToInt32( response.Headers.GetValues("X-RateLimit-Remaining").FirstOrDefault());
                }
                // X-RateLimit-Reset goes into resetTime and X-RateLimit-Limit into limitTime.
                // Scope and Window are logged but not stored.
                if (response.Headers.Contains("X-RateLimit-Reset"))
                {
                    LogDll.WriteInstaLog("X-RateLimit-Reset : " + response.Headers.GetValues("X-RateLimit-Reset").FirstOrDefault()) ;
                    ConstantsDll.resetTime = Convert.ToInt32 (response.Headers.GetValues("X-RateLimit-Reset").FirstOrDefault());
                }
                if (response.Headers.Contains("X-RateLimit-Limit"))
                {
                    LogDll.WriteInstaLog("X-RateLimit-Limit : " + response.Headers.GetValues("X-RateLimit-Limit").FirstOrDefault());
                    ConstantsDll.limitTime = Convert.ToInt32 (response.Headers.GetValues("X-RateLimit-Limit").FirstOrDefault());
                }
                if (response.Headers.Contains("X-RateLimit-Scope"))
                {
                    LogDll.WriteInstaLog("X-RateLimit-Scope : " + response.Headers.GetValues("X-RateLimit-Scope").FirstOrDefault());
                }
                if (response.Headers.Contains("X-RateLimit-Window"))
                {
                    LogDll.WriteInstaLog("X-RateLimit-Window : " + response.Headers.GetValues("X-RateLimit-Window").FirstOrDefault());
                }

            // Only a 200 reply is saved. Its whole JSON body, re-serialized by JsonNode, goes to
            // disk before any of its fields are read.
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                  LogDll.WriteInstaLog($"Account Id : {accountId} , Mssage Id : {messageId} ");
                    // AsObject throws when the body is not a JSON object, and that also ends in
                    // the catch.
                    JsonNode mJnode = JsonObject.Parse(Body).AsObject();
                    // Example: EmailDataFolder "D", mEmail "user", accountId "A1" and messageId
                    // "M9" give D + BckSlach + BckSlach + "user" + BckSlach + "A1" + BckSlach +
                    // "M9.json".
                    mEmailMessageJson = mJsonPath + ConstantsDll.BckSlach + ConstantsDll.BckSlach + mEmail + ConstantsDll.BckSlach + accountId.ToString() + ConstantsDll.BckSlach + messageId.ToString() + ".json";
                    // The folder chain is created first, because File.WriteAllText does not create
                    // directories.
                    ConstantsDll.makeDirectory(Path.GetDirectoryName(mEmailMessageJson));
                    File.WriteAllText(mEmailMessageJson, mJnode.ToJsonString());
                    LogDll.WriteInstaLog($"Original Message Downloaded at - {mEmailMessageJson}");
                    
                    string mMessageRFC822Id = "";
                    JsonObject mOriginalMessageJson = mJnode.AsObject();
                    // The top-level field named by CONBSETZendKey is compared as text with "608".
                    // A missing field gives null, which differs from "608", so that case also goes
                    // on to the copy test.
                    if (mOriginalMessageJson[ConstantsDll.CONBSETZendKey]?.ToString() != "608")
                    {
                        LogDll.WriteInstaLog($"Message RFC822 Id - {mOriginalMessageJson[ConstantsDll.CONBSETZendKey]}");
                        // Last() takes the object's final property in document order, and it
                        // throws on an empty object. That property's value as text, or "" when it
                        // is null, is searched for the marker built from the CONBSETZEmtpyKey
                        // field.
                        mMessageRFC822Id = mOriginalMessageJson.Last().Value?.ToString() ?? "";
                        // Example: if the CONBSETZEmtpyKey field holds "k", the marker is "</k$".
                        // Only when the text contains it is a file copied.
                        if (mMessageRFC822Id.Contains($"</{mOriginalMessageJson[ConstantsDll.CONBSETZEmtpyKey]}$"))
                        {
                            // The file name comes from the field under CONBSETZEndKey, a separate
                            // constant from CONBSETZendKey. Remove(0, 1) drops its first
                            // character, so "/a/b" becomes "a/b", which is then joined under
                            // mEmailFolderRootPath and mEmail.
                            mDestinationImageRemotePath = (string)mOriginalMessageJson[ConstantsDll.CONBSETZEndKey];
                            mDestinationImageRemotePath = mDestinationImageRemotePath.Remove(0, 1);
                            mSourceImageLocalFilePath = mEmailFolderRootPath + mEmail;
                            mSourceImageLocalFilePath = mSourceImageLocalFilePath + ConstantsDll.BckSlach + ConstantsDll.BckSlach + mDestinationImageRemotePath;
                            // The copy is named from messageId and ConstantsDll.TIFFext inside a
                            // per-user folder under mImageFolderName, so each message keeps a
                            // single image file there.
                            destImgFile = mImageFolderName + ConstantsDll.BckSlach + mEmail + ConstantsDll.BckSlach + messageId.ToString() + ConstantsDll.TIFFext;
                            ConstantsDll.makeDirectory(Path.GetDirectoryName(destImgFile));
                            // Overwrite is on, so exporting the same message again replaces the
                            // earlier copy.
                            File.Copy(mSourceImageLocalFilePath, destImgFile, true);
                        }
                    }
                    else
                    {
                        // When the field equals "608", the JSON has still been saved and no copy
                        // is made. The status is still 200, so the method still returns
                        // data.content.
                        LogDll.WriteInstaLog($"Message Downloaded at but in Error - {mEmailMessageJson}");
                        Console.WriteLine($"Message Json Downloaded but there is some error in this.Need to check");
                    }
                }
                else
                {
                    // For any non-200 status the response is disposed here. StatusCode can still
                    // be read afterwards, so the return below yields null.
                    LogDll.WriteInstaLog($"!!!!!!!!!!!!! Message  is Blank  !!!!!!!!!!!!!");

                    Console.WriteLine($"Failed to retrieve headers: {statusCode}");
                    response.Dispose();
                }
                // Body is parsed a second time. A 200 body without data or content gives null
                // through the ?. operators, and a content value that is not a string makes the
                // cast throw.
                return response.StatusCode == HttpStatusCode.OK ? (string)JsonNode.Parse(Body)["data"]?["content"] : null;

            }
            catch (Exception e)
            {
                // The outer and inner messages are both logged. The ApplicationException then
                // carries fixed text and not the original exception, so callers see only that
                // text.
                var innerExceptionMessage = e.InnerException?.Message ?? "";
                var exceptionMessage = e.Message.ToString();
                LogDll.WriteErrorLog(exceptionMessage);
                LogDll.WriteErrorLog(innerExceptionMessage);
                throw new ApplicationException($"Failed to download original message !!!!!!!!!");
            }

        }

        /// <summary>
        /// Returns one page (ConstantsDll.start, ConstantsDll.pagesize) of a folder's message list
        /// and reads it from the disk cache when the cache file exists, with no network call. The
        /// cache file name carries folderId and ConstantsDll.start, so each page has its own file.
        /// </summary>
        public async Task<string> ListMessagesDAsync(string accountId, string folderId)
        {
            try
            {
                string strData = "";
                string mMsgListRsponseFileName = "";
                // The folder path always uses INBOXFolder and MessageThread, whatever folderId is.
                // Only the file name carries folderId and ConstantsDll.start.
                string mListResponseDataPath = @$"{ConstantsDll.EmailDataFolder}\\{ConstantsDll.ListResponseDataFolder}\\{accountId}\\{ConstantsDll.INBOXFolder}\\{ConstantsDll.MessageThread}";
                // Example: accountId "A1", folderId "F7" and start 201 give MessageThread + "_A1_"
                // + INBOXFolder + "_" + MessageThread + "_F7_201.json".
                mMsgListRsponseFileName = $"{ConstantsDll.MessageThread}_{accountId}_{ConstantsDll.INBOXFolder}_{ConstantsDll.MessageThread}_{folderId}_{ConstantsDll.start}.json";
                // The same joined path is used for the existence test, the read and the write, so
                // a page written once is found again on the next call with the same start.
                if (File.Exists($"{mListResponseDataPath}{mMsgListRsponseFileName}"))
                {
                    // A cache hit returns the file text as it is, without checking its age or
                    // contents.
                    strData = System.IO.File.ReadAllText($"{mListResponseDataPath}{mMsgListRsponseFileName}");
                }
                else
                {
                    // The folder is created before the fetch so that the cache write below can
                    // succeed.
                    ConstantsDll.makeDirectory(mListResponseDataPath);
                    // ConstantsDll.start and pagesize become the page and perPage arguments. The
                    // int result is ignored, and the body is taken from mLastListResponse.
                    await ListMessagesAsync(ConstantsDll.ZREC, accountId, folderId, ConstantsDll.ZSERVER, ConstantsDll.start, ConstantsDll.pagesize);
                    strData = mLastListResponse;
                    // A failed list call leaves mLastListResponse empty or holding an error body.
                    // An empty string makes Deserialize throw, which ends in the catch with no
                    // cache file written.
                    MsgListResponse dicData = JsonSerializer.Deserialize<MsgListResponse>(strData);

                    // The cache holds the re-serialized MsgListResponse, not the raw body. A first
                    // call therefore returns the raw text, while later calls for the same page
                    // return that re-serialized form.
                    JSONResponse(dicData, $"{mListResponseDataPath}{mMsgListRsponseFileName}");
                }
                return strData;
            }
            catch (Exception e)
            {
                string mMsg = string.Format(ConstantsDll.RetStr770, e);
                Console.WriteLine(mMsg);
                LogDll.WriteErrorLog(mMsg);
                // The new Exception carries the formatted text but does not keep the original as
                // its InnerException.
                throw new Exception(mMsg);
            }
        }

        // Writes the message list as JSON to path (the cache read by ListMessagesDAsync).
        public void JSONResponse(MsgListResponse data, string path)
        {
            // Overwrites any file already at path. The folder must already exist, which
            // ListMessagesDAsync ensures before calling.
            File.WriteAllText(path, JsonSerializer.Serialize(data));
        }
        /// <summary>
        /// The request always uses ConstantsDll.ZATD; page is the 1-based start index. The return
        /// value is listResponse.Count(), which is the number of characters in the response body,
        /// not the number of messages. An empty body returns 0.
        /// </summary>
        public async Task<int> ListMessagesAsync(string accesstoken, string accountId, string folderId, string server, int page = 1, int perPage = 200)
        {
            // Starts empty and stays empty on paths that neither succeed nor keep a body, so the
            // method returns 0 on those paths.
            var listResponse = "";
          
            string mZAT = accesstoken;
            try
            {
 
                HttpRequestMessage request; ;
                HttpStatusCode statusCode;

                mZAT = ConstantsDll.ZATD;

                // Build the request URL
                HttpResponseMessage response;

                // Example: page 201 with perPage 200 asks the server for at most 200 entries
                // starting at position 201.
                string url = $"{server}/api/accounts/{accountId}/messages/view?folderId={folderId}&threadId=true&" + $"&start={page}&limit={perPage}";

                request = new HttpRequestMessage(HttpMethod.Get, url);

                request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", mZAT);
                request.Headers.Referrer = new Uri($"https://mail.zoho.com/zm/");
                request.Headers.UserAgent.Add(new ProductInfoHeaderValue("SiteAnalyzerBot", "1.0"));

                // Log request details for debugging
                LogDll.WriteInstaLog($"Request URL: {request.RequestUri}");
                // The Authorization header is left out of this log line, so the token text is not
                // written to the log.
                LogDll.WriteInstaLog($"Request Headers: {string.Join(", ", request.Headers.Where(h => h.Key != "Authorization").Select(h => h.Key + ": " + string.Join(",", h.Value)))}");
                LogDll.WriteInstaLog($"Request Folder : {folderId}");

                // The body is read before branching, and each branch decides what, if anything,
                // goes into listResponse.
                response = await ConstantsDll.httpZD.SendAsync(request);
                statusCode = response.StatusCode;
                var body = await response.Content.ReadAsStringAsync();
                // A 204 has no content, so listResponse becomes empty and the count is 0.
                if (statusCode == HttpStatusCode.NoContent)
                {
                    listResponse = body;
                    LogDll.WriteErrorLog($"Message list is Blank");
                }
                else if (statusCode == HttpStatusCode.Unauthorized)
                {
                   
                    // ZohoAuth is awaited here rather than blocked on. Its result is compared with
                    // RetInt630, the code ExchangeCodeForTokensAsync returns on success.
                    if (IsAccessTokenExpired (response, body))
                    {
                        int mRetCode = await ZohoAuth();
                        if (mRetCode != ConstantsDll.RetInt630)
                        {
                            // When the refresh fails, the 401 body is kept, so mLastListResponse
                            // holds that error text.
                            listResponse = body;
                            LogDll.WriteErrorLog($"Token Error while authing");
                        }
                        else
                        {

                            string strAccData = "";
                            // Same update as in DownloadOriginalMessageAsync: the first entry
                            // whose PrimaryEmailAddress equals gUsedEmail gets ZATD, and the whole
                            // gAccDetails is written to AccDataPath.
                            foreach (AccountItem item in ConstantsDll.gAccDetails.Data)
                            {
                                if (item.PrimaryEmailAddress == ConstantsDll.gUsedEmail)
                                {
                                    item.AccessToken = ConstantsDll.ZATD;
                                    strAccData = System.Text.Json.JsonSerializer.Serialize(ConstantsDll.gAccDetails);
                                     File.WriteAllText(ConstantsDll.AccDataPath, strAccData);
                                    LogDll.WriteErrorLog("Token Updated in Account.json file");
                                    break;
                                }
                            }

                            // A new request message is needed because the first one has already
                            // been sent. This one repeats the Referrer and User-Agent headers of
                            // the first.
                            var request1 = new HttpRequestMessage(HttpMethod.Get, url);
                            request1.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
                            request1.Headers.Referrer = new Uri($"https://mail.zoho.com/zm/");
                            request1.Headers.UserAgent.Add(new ProductInfoHeaderValue("SiteAnalyzerBot", "1.0"));


                            response = null;
                            response = await ConstantsDll.httpZD.SendAsync(request1);
                            // Pauses the current thread for 300 ms after the retried reply arrives
                            // and before its status is read.
                            Thread.Sleep(300);
                            statusCode = response.StatusCode;
                            body = await response.Content.ReadAsStringAsync();
                            if (statusCode == HttpStatusCode.NoContent)
                            {
                                listResponse = body;
                                LogDll.WriteErrorLog($"Message list is still Blank AFT new token generated {response.StatusCode}");
                            }
                            else if (statusCode == HttpStatusCode.Unauthorized)
                            {
                                // A second 401 leaves listResponse empty, so this call hands
                                // nothing back to ListMessagesDAsync.
                                LogDll.WriteErrorLog($"Msgs Not Downloaded,Unauthorized");
                            }
                            else
                            {
                                // The retried reply's rate-limit headers are stored just as on the
                                // first-try path. A non-numeric value throws and is rethrown by
                                // the catch.
                                if (response.Headers.Contains("X-RateLimit-Remaining"))
                                {
                                    LogDll.WriteInstaLog("X-RateLimit-Remaining : " + response.Headers.GetValues("X-RateLimit-Remaining").FirstOrDefault());
                                    ConstantsDll.limitCount = Convert.ToInt32(response.Headers.GetValues("X-RateLimit-Remaining").FirstOrDefault());
                                }
                                if (response.Headers.Contains("X-RateLimit-Reset"))
                                {
                                    LogDll.WriteInstaLog("X-RateLimit-Reset : " + response.Headers.GetValues("X-RateLimit-Reset").FirstOrDefault());
                                    ConstantsDll.resetTime = Convert.ToInt32(response.Headers.GetValues("X-RateLimit-Reset").FirstOrDefault());
                                }
                                if (response.Headers.Contains("X-RateLimit-Limit"))
                                {
                                    LogDll.WriteInstaLog("X-RateLimit-Limit : " + response.Headers.GetValues("X-RateLimit-Limit").FirstOrDefault());
                                    ConstantsDll.limitTime = Convert.ToInt32(response.Headers.GetValues("X-RateLimit-Limit").FirstOrDefault());
                                }
                                if (response.Headers.Contains("X-RateLimit-Scope"))
                                {
                                    LogDll.WriteInstaLog("X-RateLimit-Scope : " + response.Headers.GetValues("X-RateLimit-Scope").FirstOrDefault());
                                }
                                if (response.Headers.Contains("X-RateLimit-Window"))
                                {
                                    LogDll.WriteInstaLog("X-RateLimit-Window : " + response.Headers.GetValues("X-RateLimit-Window").FirstOrDefault());
                                }

                                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    listResponse = body;
                                    LogDll.WriteInstaLog($"New Token Generated and Received Message Count : {listResponse.Count()}");
                                }
                                else
                                {
                                    // A non-OK retry, such as a 429 or a 500, is logged with its
                                    // reason phrase and leaves listResponse empty.
                                    LogDll.WriteInstaLog("!!!!!!!!! Not Downloaded   !!!!!!!!!");
                                    LogDll.WriteInstaLog($"Sync Folder Error in Folder ID :{folderId} , Message : {response.ReasonPhrase.ToString()}");
                                }
                            }
                        }
                    }
                    else
                    {
                        listResponse = body;
                        LogDll.WriteErrorLog($"Un Authorised ops , {response.ReasonPhrase.ToString()}");
                    }
                }
                else
                {

 
                    // First-try replies other than 204 and 401 arrive here. Their rate-limit
                    // headers are stored before the status is tested.
                    if (response.Headers.Contains("X-RateLimit-Remaining"))
                    {
                        LogDll.WriteInstaLog("X-RateLimit-Remaining : " + response.Headers.GetValues("X-RateLimit-Remaining").FirstOrDefault());
                        ConstantsDll.limitCount = Convert.ToInt32(response.Headers.GetValues("X-RateLimit-Remaining").FirstOrDefault());
                    }
                    if (response.Headers.Contains("X-RateLimit-Reset"))
                    {
                        LogDll.WriteInstaLog("X-RateLimit-Reset : " + response.Headers.GetValues("X-RateLimit-Reset").FirstOrDefault());
                        ConstantsDll.resetTime = Convert.ToInt32(response.Headers.GetValues("X-RateLimit-Reset").FirstOrDefault());
                    }
                    if (response.Headers.Contains("X-RateLimit-Limit"))
                    {
                        LogDll.WriteInstaLog("X-RateLimit-Limit : " + response.Headers.GetValues("X-RateLimit-Limit").FirstOrDefault());
                        ConstantsDll.limitTime = Convert.ToInt32(response.Headers.GetValues("X-RateLimit-Limit").FirstOrDefault());
                    }
                    if (response.Headers.Contains("X-RateLimit-Scope"))
                    {
                        LogDll.WriteInstaLog("X-RateLimit-Scope : " + response.Headers.GetValues("X-RateLimit-Scope").FirstOrDefault());
                    }
                    if (response.Headers.Contains("X-RateLimit-Window"))
                    {
                        LogDll.WriteInstaLog("X-RateLimit-Window : " + response.Headers.GetValues("X-RateLimit-Window").FirstOrDefault());
                    }

                    // Only a 200 body becomes the list response. Any other status, such as 404,
                    // leaves it empty.
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        listResponse = body;
                        LogDll.WriteInstaLog($"Received Message Count : {listResponse.Count()}");
                    }
                    else
                    {
                        LogDll.WriteInstaLog("!!!!!!!!! Not Downloaded   !!!!!!!!!");
                        LogDll.WriteInstaLog($"Sync Folder Error in Folder ID :{folderId} , Message : {response.ReasonPhrase.ToString()}");
                    }

                }
            }
            catch (Exception e)
            {
                string mMsg = string.Format(ConstantsDll.RetStr770, e);
                Console.WriteLine(mMsg);
                LogDll.WriteErrorLog(mMsg);
                throw new Exception(mMsg);
            }
            // This line is reached only when nothing threw. After an exception, mLastListResponse
            // keeps the previous call's body.
            mLastListResponse = listResponse;
            return listResponse.Count();
        }

        /// <summary>
        /// Fetches the account's folder list, refreshes the token once when a 401 carries
        /// INVALID_TOKEN, and saves a line-broken copy in a timestamped file under
        /// FolderResponseDataFolder. The returned string is the raw body whatever its status, so a
        /// 404 body is returned just as a 200 body is.
        /// </summary>
        public async Task<string> ListFoldersAsync(string accesstoken, string accountId, string server)
        {
            String listResponse = "";
            String currentPath = "";
            string mZAT = accesstoken;
            try
            {                
                HttpRequestMessage request; ;
                HttpStatusCode statusCode;

                // ConstantsDll.ZATD replaces the accesstoken argument before the request is built.
                mZAT = ConstantsDll.ZATD;
                currentPath = $"{ConstantsDll.EmailDataFolder}\\{ConstantsDll.FolderResponseDataFolder}\\";
                // The save folder is created first so that the write in finally can succeed.
                ConstantsDll.makeDirectory(currentPath);
                // Build the request URL
                HttpResponseMessage response;
                {
                    string url = $"{server}/api/accounts/{accountId}/folders";
                    request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", mZAT);
                    request.Headers.Referrer = new Uri($"https://mail.zoho.com/zm/");
                    request.Headers.UserAgent.Add(new ProductInfoHeaderValue("SiteAnalyzerBot", "1.0"));


                    response = await ConstantsDll.httpZD.SendAsync(request);
                }

                // Pauses the thread for 300 ms before the status and body are read.
                Thread.Sleep(300);
                statusCode = response.StatusCode;
                var body = await response.Content.ReadAsStringAsync();
                if (statusCode == HttpStatusCode.NoContent)
                {
                    listResponse = body;
                    LogDll.WriteErrorLog($"Folder list is Blank");
                }
                else if (statusCode == HttpStatusCode.Unauthorized)
                {
                    // A 401 body that is not JSON, or that lacks ErrorCode, throws here (a parse
                    // error or a NullReferenceException) and is rethrown by the catch. On
                    // INVALID_TOKEN the token is refreshed and the request is sent once more.
                    var jObj = JsonNode.Parse(body);
                    // Only the exact text INVALID_TOKEN leads to a refresh. Any other code keeps
                    // the 401 body and logs the reason phrase.
                    var errorCode = jObj["ErrorCode"].ToString();
                    if (errorCode == "INVALID_TOKEN")
                    {
                        // The resend runs whatever ZohoAuth returns, and its body is used whatever
                        // status it comes with.
                        await ZohoAuth();
                        // RequestUri is reused because a sent request message cannot be sent
                        // again. Only Authorization is set on the copy.
                        request = new HttpRequestMessage(HttpMethod.Get, request.RequestUri);
                        request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
                        listResponse = await (await ConstantsDll.httpZD.SendAsync(request)).Content.ReadAsStringAsync();
                    }
                    else
                    {
                        listResponse = body;
                        LogDll.WriteErrorLog($"RefreshToken Error , {response.ReasonPhrase.ToString()}");
                    }
                    
                }
                else
                {
                    // Any other status, errors such as 404 or 500 included, returns the body
                    // exactly as received.
                    listResponse = body;
                }

                
            }
            catch (Exception e)
            {
                string mMsg = string.Format(ConstantsDll.RetStr770,e);
                Console.WriteLine(mMsg);
                LogDll.WriteErrorLog(mMsg);
                throw new Exception(mMsg);
            }
            finally
            {

                // finally also runs when the catch rethrows, so a body already stored in
                // listResponse is still saved. An empty body writes no file.
                if (listResponse.Length > 0)
                {
                    // These replacements work on raw text and only insert line breaks, in the saved
                    // copy only. They also hit any matching characters inside string values, which
                    // changes those values in that copy; the returned string stays as received.
                    string mSaved = listResponse.Replace(":[", ":\r\n    [");
                    // Example: {"a":[1]} becomes "{", a line break, five spaces, "a":, a line
                    // break, four spaces and [1]}.
                    mSaved = mSaved.Replace("{", "{\r\n     ");
                    mSaved = mSaved.Replace("}]", "}\r\n]\r\n");
                   
                    // Each call writes a new file named from GetTimeInfo, so earlier saved lists
                    // remain unless two calls produce the same time text.
                    File.WriteAllText(currentPath +@"\Folder_List_"+ ConstantsDll.GetTimeInfo()+".json", mSaved);
                }
            }
            return listResponse;
        }

        /// <summary>
        /// The list holds at most one body. After a token refresh the request is sent once more.
        /// </summary>
        public async Task<List<string>> GetAccountsAsync(string accesstoken, string server)
        {
            List<string> accountsResponse = new List<string>();
            string mZAT = accesstoken;
            try
            {
                // ConstantsDll.ZATD replaces the accesstoken argument for the request.
                mZAT = ConstantsDll.ZATD;
                // Build the request URL
                string url = $"{server}/api/accounts";
                var request = new HttpRequestMessage(HttpMethod.Get, url);

                request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", mZAT);
                request.Headers.Referrer = new Uri($"https://mail.zoho.com/zm/");
                request.Headers.UserAgent.Add(new ProductInfoHeaderValue("SiteAnalyzerBot", "1.0"));

                var response1 = await ConstantsDll.httpZD.SendAsync(request);
                // Blocks the thread for 300 ms after the reply and before its status is read.
                Thread.Sleep(300);
                var statusCode = response1.StatusCode;
                var body = await response1.Content.ReadAsStringAsync();
                // A 204 still adds its empty body, so the list holds exactly one item on every
                // path that does not throw.
                if (statusCode == HttpStatusCode.NoContent)
                {
                    accountsResponse.Add(body);
                    LogDll.WriteErrorLog($"Account list is Blank");
                }
                else if (statusCode == HttpStatusCode.Unauthorized)
                {
                    if (IsAccessTokenExpired(response1, body))
                    {
                        // ZohoAuth is blocked on here. Its result is only kept in mRetCode, and
                        // the steps below run whatever it returned.
                        int mRetCode = ZohoAuth().GetAwaiter ().GetResult ();
                        // Here the stored account file is read and rewritten, not
                        // ConstantsDll.gAccDetails. A missing file is treated as the text "{}".
                        string strAccData = File.Exists(ConstantsDll.AccDataPath) ? System.IO.File.ReadAllText(ConstantsDll.AccDataPath) : "{}";
                        Account accountResponse = JsonSerializer.Deserialize<Account>(strAccData);
                        // Only the first entry whose PrimaryEmailAddress equals gUsedEmail is
                        // updated before the file is written back.
                        foreach (AccountItem item in accountResponse.Data)
                        {
                            if (item.PrimaryEmailAddress == ConstantsDll.gUsedEmail)
                            {
                                item.AccessToken = ConstantsDll.ZATD;
                                strAccData = System.Text.Json.JsonSerializer.Serialize(accountResponse);
                                File.WriteAllText(ConstantsDll.AccDataPath, strAccData);
                                LogDll.WriteErrorLog("Token Updated in Account.json file");
                                break;
                            }
                        }
                        // The resend carries only Authorization, and its body is added whatever
                        // its status.
                        request = new HttpRequestMessage(HttpMethod.Get, url);
                        request.Headers.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
                        accountsResponse.Add(await (await ConstantsDll.httpZD.SendAsync(request)).Content.ReadAsStringAsync());
                    }
                    else
                    {
                        accountsResponse.Add(body);
                        LogDll.WriteErrorLog($"Un Authorised ops , {response1.ReasonPhrase.ToString()}");
                    }
                }
                else
                {
                    accountsResponse.Add(body);
                }
            }
            catch (Exception e)
            {
                string mMsg = string.Format(ConstantsDll.RetStr770, e);
                Console.WriteLine(mMsg);
                LogDll.WriteErrorLog(mMsg);
                throw new Exception(mMsg);
            }

            return accountsResponse;
        }

        //OAuthtoken generated for You
        public async Task<int> ZohoAuth()
        {

            try
            {
                //ExchangeCodeForTokensAsync
                int mRetCode = await ExchangeCodeForTokensAsync(ConstantsDll.ZREC, ConstantsDll.ZSERVER);
                // RetInt630 is the success code of ExchangeCodeForTokensAsync. Any other code is
                // logged with RetStr1668 and returned unchanged, and nothing is written.
                if (mRetCode == ConstantsDll.RetInt630)
                {
                    // Nothing is saved when AccDataPath does not exist. The new token then lives
                    // only in ConstantsDll.ZATD and gAccessTokenRes.
                    string mIsAccExist = File.Exists(ConstantsDll.AccDataPath) ? "Y" : "N";
                    if (mIsAccExist == "Y")
                    {
                        string strAccData = "", mFilePath = "";

                        strAccData = System.Text.Json.JsonSerializer.Serialize(ConstantsDll.gAccessTokenRes);
                        mFilePath = ConstantsDll.EmailDataFolder + ConstantsDll.BckSlach + "AccessToken";
                        ConstantsDll.makeDirectory(mFilePath);
                        // Two copies of the token reply are written: a timestamped history file,
                        // and Access_Token.json, which each refresh overwrites.
                        File.WriteAllText(ConstantsDll.EmailDataFolder + ConstantsDll.BckSlach + "AccessToken" + ConstantsDll.BckSlach + "Access_Token_" + ConstantsDll.GetTimeInfo() + ".json", strAccData);
                        File.WriteAllText(ConstantsDll.EmailDataFolder + ConstantsDll.BckSlach + "AccessToken" + ConstantsDll.BckSlach + "Access_Token.json", strAccData);


                        // gAccDetails is reloaded from Account\Account_Details.json under
                        // EmailDataFolder before the update, so that file's contents replace any
                        // earlier in-memory changes. A missing file throws and ends in the catch.
                        strAccData = File.ReadAllText(ConstantsDll.EmailDataFolder + ConstantsDll.BckSlach + "Account" + ConstantsDll.BckSlach + "Account_Details.json");
                        ConstantsDll.gAccDetails = System.Text.Json.JsonSerializer.Deserialize<Account>(strAccData);

                        // The first entry whose PrimaryEmailAddress equals gUsedEmail gets ZATD,
                        // and the whole account list is written to AccDataPath.
                        foreach (AccountItem item in ConstantsDll.gAccDetails.Data)
                        {
                            if (item.PrimaryEmailAddress == ConstantsDll.gUsedEmail) 
                            {
                                item.AccessToken = ConstantsDll.ZATD;
                                strAccData = System.Text.Json.JsonSerializer.Serialize(ConstantsDll.gAccDetails);
                                File.WriteAllText(ConstantsDll.AccDataPath, strAccData);
                                LogDll.WriteInstaLog($"Account Details Updated in Account.json file , New Token Generated");
                                break;
                            }
                        }

                    }
                }
                else
                {
                    LogDll.WriteInstaLog($"Error in Token gen {mRetCode}- {ConstantsDll.RetStr1668}");
                }
                return mRetCode;
            }
            catch (Exception e)
            {
                string mMsg = string.Format(ConstantsDll.RetStr770, e);
                Console.WriteLine(mMsg);
                LogDll.WriteErrorLog(mMsg);
                // Failures are logged and rethrown as ApplicationException with the formatted
                // text, so callers such as ListMessagesAsync end up in their own catch.
                throw new ApplicationException(mMsg);
            }

        }

        // Get DC based on location for Token genaration , Folder Id and Email Id download 
        public int GetDC(string loc, ref string dc, ref string mailDc)
        {
            // Stays RetInt0 when loc matches no case. dc and mailDc then keep whatever values the
            // caller passed in.
            int mRetCode = ConstantsDll.RetInt0;

            // loc is compared with constant strings, so the match is exact and case-sensitive.
            // Every matched case sets both outputs and RetInt630.
            switch (loc)
            {
                case ConstantsDll.RetStr1612://us
                dc = ConstantsDll.RetStr1664;
                mailDc = ConstantsDll.RetStr308;
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1610://uk
                dc = ConstantsDll.RetStr2045;
                mailDc = ConstantsDll.RetStr2042;
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1609://eu
                dc = ConstantsDll.RetStr2109;
                mailDc = ConstantsDll.RetStr2084;
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1611://in
                dc = ConstantsDll.RetStr2161;
                mailDc = ConstantsDll.RetStr2138;
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1613://jp
                dc = ConstantsDll.RetStr2214;
                mailDc = ConstantsDll.RetStr2163;
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1614://au
                dc = ConstantsDll.RetStr2275;
                // For this case and for RetStr1616, mailDc becomes an empty string while dc still
                // gets a host value.
                mailDc = "";
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1615://ca
                dc = ConstantsDll.RetStr2326;
                mailDc = ConstantsDll.RetStr2279;
                mRetCode = ConstantsDll.RetInt630;
                break;
                case ConstantsDll.RetStr1616://sa
                dc = ConstantsDll.RetStr2377;
                mailDc = "";
                mRetCode = ConstantsDll.RetInt630;
                break;
            }
            return mRetCode;
        }

 
        /// <summary>
        /// Posts the OAuth form to the token endpoint of the chosen host and, on success, stores
        /// the reply in ConstantsDll.gAccessTokenRes and the new token in ZATD. Results: RetInt646
        /// for an empty code, RetInt648 for an unknown location, RetInt649 for a non-success or
        /// null reply, RetInt630 on success; exceptions are rethrown as ApplicationException.
        /// </summary>
        public async Task<int> ExchangeCodeForTokensAsync(string code,string server)
        {

            int mRetCode = ConstantsDll.RetInt0;
            

            
            try
            {
                string grantType = "";
                string dc = "";
                string mailDc = "";

                // Validate we have what we need
                if (string.IsNullOrEmpty(code) )
                {
                    LogDll.WriteInstaLog("Error: Missing required information to exchange authorization At ExchangeCodeForTokensAsync. Cannot proceed.");
                    mRetCode = ConstantsDll.RetInt646;
                    return mRetCode;
                }

                // Passing the stored ZREC selects grant type RetStr94, and any other code selects
                // RetStr88.
                grantType = code == ConstantsDll.ZREC ? ConstantsDll.RetStr94 : ConstantsDll.RetStr88;

                var parameters = new Dictionary<string, string>();

                parameters.Add(ConstantsDll.RetStr89,ConstantsDll.ZRUri);                
                parameters.Add(ConstantsDll.RetStr90, ConstantsDll.ZCID);
                parameters.Add(ConstantsDll.RetStr91, ConstantsDll.ZCS);
                parameters.Add(ConstantsDll.RetStr92, grantType);
                // The code itself goes under key RetStr94 when it equals ZREC and under RetStr93
                // otherwise.
                parameters.Add(code == ConstantsDll.ZREC ? ConstantsDll.RetStr94 : ConstantsDll.RetStr93, code);

                // When accessTokenDCOption equals RetInt1, the host comes from GetDC for
                // ConstantsDll.location. Otherwise RetStr1664 is used, the same host GetDC gives
                // for RetStr1612.
                if (ConstantsDll.accessTokenDCOption == ConstantsDll.RetInt1)
                {
                    mRetCode = GetDC(ConstantsDll.location, ref dc, ref mailDc);
                    if (mRetCode != ConstantsDll.RetInt630)
                    {
                        // GetDC's RetInt0 for an unknown location becomes RetInt648 here, and no
                        // request is sent.
                        mRetCode = ConstantsDll.RetInt648;
                        return mRetCode;
                    }
                }
                else
                {
                    dc = ConstantsDll.RetStr1664;
                    mailDc = ConstantsDll.RetStr308;
                }


                var request = new HttpRequestMessage(HttpMethod.Post,"https://"+ dc + "/oauth/v2/token")
                {
                    Content = new FormUrlEncodedContent(parameters)
                };
                // The token call goes through ConstantsDll.httphcD rather than httpZD.
                var response = await ConstantsDll.httphcD.SendAsync(request);
                var jsonResponse = await response.Content.ReadAsStringAsync();

                // Any non-2xx status logs the reply text and returns RetInt649, leaving the stored
                // tokens unchanged.
                if (!response.IsSuccessStatusCode)
                {
                    LogDll.WriteInstaLog($"Error: Failed to exchange authorization code: {jsonResponse}");
                    mRetCode = ConstantsDll.RetInt649;
                    return mRetCode;
                }
                else
                {
                    // Deserialize gives null only for a JSON null body. A body that is not JSON
                    // throws and ends in the catch.
                    ConstantsDll.gAccessTokenRes = System.Text.Json.JsonSerializer.Deserialize<AccessTokenRes>(jsonResponse);
                    if (ConstantsDll.gAccessTokenRes != null)
                    {
                        ConstantsDll.ZATD = ConstantsDll.gAccessTokenRes.AccessToken;
                        // The reply's RetStr94 field replaces ZREC when it is present. A reply
                        // without that field leaves ZREC as it was.
                        ConstantsDll.ZREC = (string)JsonNode.Parse(jsonResponse)[ConstantsDll.RetStr94] ?? ConstantsDll.ZREC;
                        mRetCode = ConstantsDll.RetInt630;
                    }
                    else
                    {
                        mRetCode = ConstantsDll.RetInt649;
                        return mRetCode;
                    }
                }
            }
            catch (Exception e)
            {
                string exMessage = "";
                string exMessage_STK = "";
                string message = "";
                exMessage = e.Message;
                exMessage_STK = e.StackTrace;
                if (e.Message.ToString() != "")
                {
                    message = ConstantsDll.RetStr226 + e.Message;
                }
                // When there is an inner exception with a message, that message and its stack
                // trace replace the outer message in this log line.
                if (e.InnerException != null)
                {
                    if (e.InnerException.Message.ToString() != "")
                    {
                        message = ConstantsDll.RetStr226 + e.InnerException.Message;
                        message = message + ConstantsDll.RetStr932 + e.InnerException.StackTrace;
                    }
                }
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + message + ConstantsDll.RetStr910);
                string mMsg = string.Format(ConstantsDll.RetStr770, e);
                Console.WriteLine(mMsg);
                LogDll.WriteErrorLog(mMsg);
                throw new ApplicationException(mMsg);
            }
            return mRetCode;
        }

        /// <summary>
        /// A 401 status alone returns true. Other statuses return true only when the body contains
        /// one of the two authentication-failure texts, matched case-sensitively.
        /// </summary>
        public static bool IsAccessTokenExpired(HttpResponseMessage response, string body)
        {
            // Check if the response indicates an invalid token or a 401 Unauthorized status
            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
            {
                return true;
            }

            // Optionally check response body for specific error messages
            if (!string.IsNullOrEmpty(body))
            {
                if (body.Contains("ZMAIL_AUTHENTICATION_FAILED") || body.Contains("Authentication Failed"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Posts a refresh-token grant to server's token endpoint and returns true after storing
        /// the new token in ConstantsDll.ZAT. Every failure, a thrown exception included, is logged
        /// and gives false, so the method does not throw.
        /// </summary>
        private static async Task<bool> ValidateServerAsync(string server)
        {
            try
            {
                // Renews ConstantsDll.ZAT at server from the refresh token, as ZohoAuth does.
                var parameters = new Dictionary<string, string> { { ConstantsDll.RetStr89, ConstantsDll.ZRUri }, { ConstantsDll.RetStr90, ConstantsDll.ZCID }, { ConstantsDll.RetStr91, ConstantsDll.ZCS }, { ConstantsDll.RetStr92, ConstantsDll.RetStr94 }, { ConstantsDll.RetStr94, ConstantsDll.ZREC } };
                var response = await ConstantsDll.httphcD.PostAsync("https://" + server + "/oauth/v2/token", new FormUrlEncodedContent(parameters));
                // The body is deserialized before the status is checked. An error body that is not
                // JSON throws into the catch and also gives false.
                string mZAT = JsonSerializer.Deserialize<AccessTokenRes>(await response.Content.ReadAsStringAsync())?.AccessToken;
                if (!response.IsSuccessStatusCode || string.IsNullOrEmpty(mZAT))
                {
                    LogDll.WriteErrorLog($"Failed to refresh access token: {response.StatusCode}");
                    return false;
                }
                // ZAT is set only after both checks pass, so a failed call leaves it unchanged.
                ConstantsDll.ZAT = mZAT;
                return true;
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog($"Failed to refresh access token: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Blocks until ZAuthAsync finishes and returns its code.
        /// </summary>
        public int ZAuth()
        {
            // Task.Run starts ZAuthAsync on a pool thread, so its awaits do not try to resume on
            // the caller's synchronization context while the caller waits here.
            var task = Task.Run(() => ZAuthAsync());
            return task.GetAwaiter().GetResult();
        }

        // Signs in through the browser, then sets the httpZD headers: RetInt630 or RetInt0.
        public async Task<int> ZAuthAsync()
        {
            // Only a 0 from HandleCallback leads to InitializeZD. Any other value returns RetInt0
            // and leaves the client headers unchanged.
            return await HandleCallback() == 0 ? InitializeZD() : ConstantsDll.RetInt0;
        }

        /// <summary>
        /// Sets the default headers of the shared ConstantsDll.httpZD: Accept becomes
        /// application/json alone, and Authorization carries the current ZATD. The token text is
        /// copied into the header now, so a later refresh does not change it; the request methods
        /// above also set Authorization on each request.
        /// </summary>
        public int InitializeZD()
        {
            try
            {
                // Set authorization header
                ConstantsDll.httpZD.DefaultRequestHeaders.Accept.Clear();
                ConstantsDll.httpZD.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                ConstantsDll.httpZD.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
                return ConstantsDll.RetInt630;
            }
            catch (Exception e)
            {
                string mMsg = string.Format(ConstantsDll.RetStr770, e);
                LogDll.WriteErrorLog(ConstantsDll.RetStr2773 + mMsg + ConstantsDll.RetStr932);
                // Errors are logged and turned into RetInt0 instead of being thrown.
                return ConstantsDll.RetInt0;
            }


        }

    }
}
