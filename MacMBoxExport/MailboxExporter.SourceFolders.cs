/*
 * Creates a slash-separated folder path one level at a time on a remote files API and returns the
 * id of the deepest folder through a ref argument. createZFolder first loads every known folder
 * path and its id through getDictionary, blocking on the async call. It then walks the path:
 * segments already in that map reuse their id, and missing ones are created by POSTing the segment
 * name with the previous segment's id as parent. Each created id becomes the parent for the next
 * segment, so the segments must be handled in order from the root down.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using static System.Text.Encoding;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class MailboxExporter{
 
        /// <summary>
        /// Returns 1 when every segment exists or was created, and -1 on any failure. dir must be
        /// non-null and at least one character long, because the first-character check runs before
        /// the try block. For "/Mail/2020/Jan" the loop looks up "/Mail", then "/Mail/2020", then
        /// "/Mail/2020/Jan", and on success leaves fID holding the id of "Jan".
        /// </summary>
        public Int32 createZFolder(String dir, ref String fID){
                int x = 0;
                // Dictionary keys carry a leading slash, so the walk works on the path without it
                // and adds the slash back at each lookup.
                if (dir.Substring(0, 1).Equals("/")){
                    dir = dir.Remove(0, 1);
                }
                string remainingPath = dir;
                string currentPath = "";
                // Clearing fID keeps the first created segment from being sent with a parent left
                // over from the caller.
                fID = string.Empty;
                
                // Task.Run with GetResult blocks this thread until the map is loaded, and the
                // async work does not run on the caller's synchronization context. If
                // getDictionary returns null, the first ContainsKey call throws inside the try,
                // and the method returns -1.
                Dictionary<String, String> dr = Task.Run(() => getDictionary()).GetAwaiter().GetResult();
                try{
                    // Each pass takes the text up to the next slash; a pass that finds no slash
                    // handles the last segment, and the loop then ends.
                    while (x!=-1){
                        x = remainingPath.IndexOf("/");
                        if (x != -1) {
                            // Only the segment name is sent to the API, while currentPath builds
                            // up the full path used as the dictionary key.
                            string remaining = remainingPath.Substring(0, x);
                            if(currentPath.Length<=0){
                                currentPath = remaining;
                            }else{
                                currentPath = currentPath + "/" + remaining;
                            }
                            
                            // An empty first segment ("//Mail") is neither looked up nor created,
                            // and fID keeps its previous value.
                            if(currentPath.Length>0){
                                // A known folder only moves fID forward and sends no request; an
                                // empty id stored for the path counts as failure.
                                if(dr.ContainsKey("/"+currentPath)){
                                    fID = dr["/"+currentPath];
                                    if(string.IsNullOrEmpty(fID)){
                                        return -1;
                                    }
                                }else{
                                    String folderURL=ConstantsDll.MailDataCenterZD+BDT.Program.apiFiles+ConstantsDll.acIdD
                                    +"?overwrite=false&autorename=true"
                                    ;
                                    string j = string.Empty;
                                    // With no parent id yet, the folder is created without a
                                    // parent field.
                                    if(string.IsNullOrEmpty(fID)){
                                        j = JsonSerializer.Serialize(new {path=remaining});
                                    }else{
                                        j = JsonSerializer.Serialize(new {path=remaining,parent=fID});
                                    }
                                    HttpResponseMessage response1;
                                    String apiResponse1="";
                                    using (StringContent j2 = new StringContent(j, UTF8, "application/json")){
                                        // The body is a single StringContent instance that is
                                        // reused if the request is retried below.
                                        response1 = Task.Run(async () => await BDT.Program.CLIENT_N1.PostAsync(folderURL, j2)).GetAwaiter().GetResult();
                                        apiResponse1 = Task.Run(async () => await response1.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                                        // On an expired token, one refresh is tried, and the same
                                        // request is sent once more; a refresh failure ends the
                                        // method with -1.
                                        if (IsAccessTokenExpired(response1, apiResponse1)){
                                            LogDll.WriteErrorLog("BDT2.MailboxExporter.createZFolder.IsAccessTokenExpired()==1");
                                            if (Task.Run(async () => await BDT.Program.GetOAuthToken()).Result == false){
                                                LogDll.WriteErrorLog("BDT2.MailboxExporter.createZFolder.Program.GetOAuthToken==false"); 
                                                return -1;
                                            }else{
                                                LogDll.WriteErrorLog("BDT2.MailboxExporter.createZFolder.Retry stage");
                                                response1 = Task.Run(async () => await BDT.Program.CLIENT_N1.PostAsync(folderURL, j2)).GetAwaiter().GetResult();
                                                apiResponse1 = Task.Run(async () => await response1.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                                            }
                                        }
                                        // This status check runs on the retried response when a
                                        // retry happened, otherwise on the first one.
                                        if (!response1.IsSuccessStatusCode){
                                            return -1;
                                        }
                                        using (JsonDocument doc = JsonDocument.Parse(apiResponse1)){
                                            JsonElement root = doc.RootElement;
                                            if (root.ValueKind == JsonValueKind.Object){
                                                JsonElement data;
                                                if (root.TryGetProperty("data", out data)){
                                                    if (data.ValueKind == JsonValueKind.Object){
                                                        JsonElement fid;
                                                        // The create response names the id "folderID", while
                                                        // the folder list parsed in getDictionary uses
                                                        // "folderId".
                                                        if (data.TryGetProperty("folderID", out fid)){
                                                            fID = fid.GetString();

                                                        }
                                                    }
                                                }
                                            }
                                            // A missing or empty folderID in a successful response
                                            // still counts as failure, because later segments need
                                            // it as their parent.
                                            if (string.IsNullOrEmpty(fID)){
                                                return -1;
                                            }
                                            
                                        }
                                    }
                                }
                            }
                            // Removing x + 1 characters drops both the segment and its slash, so
                            // "Mail/2020" becomes "2020".
                            remainingPath=remainingPath.Remove(0, x + 1);;
                        }else{
                            // Last segment: remainingPath now holds only the final name, such as
                            // "Jan".
                            if (currentPath.Length<=0){
                                currentPath = remainingPath;
                            }else{
                                currentPath = currentPath + "/"+ remainingPath;
                            }
                            // The map is never updated with folders created earlier in this call,
                            // so lookups only find folders that existed when it was loaded.
                            if(dr.ContainsKey("/"+currentPath)){
                                fID = dr["/"+currentPath];
                                if(string.IsNullOrEmpty(fID)){
                                    return -1;
                                }
                            }else{
                                // Same request as for intermediate segments, but this branch does
                                // no token-expiry check or retry; any non-success status returns
                                // -1.
                                String folderURL=ConstantsDll.MailDataCenterZD+BDT.Program.apiFiles+ConstantsDll.acIdD
                                    +"?overwrite=false&autorename=true"
                                    ;
                                string j = string.Empty;
                                if(string.IsNullOrEmpty(fID)){
                                    j = JsonSerializer.Serialize(new {path=remainingPath});
                                }else{
                                    j = JsonSerializer.Serialize(new {path=remainingPath,parent=fID});
                                }
                                using (StringContent j2 = new StringContent(j, UTF8, "application/json")){                
                                    using (HttpResponseMessage response1 = Task.Run(async () => await BDT.Program.CLIENT_N1.PostAsync(folderURL, j2)).GetAwaiter().GetResult()){
                                        String apiResponse1 = Task.Run(async () => await response1.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
                                
                                
                                        // After an early return here, the using blocks still
                                        // dispose the response and the request content.
                                        if (!response1.IsSuccessStatusCode){
                                            return -1;
                                        }
                                
                                        using (JsonDocument doc = JsonDocument.Parse(apiResponse1)){
                                            JsonElement root = doc.RootElement;
                                            if (root.ValueKind == JsonValueKind.Object){
                                                JsonElement data;
                                                if (root.TryGetProperty("data", out data)){
                                                    if (data.ValueKind == JsonValueKind.Object){
                                                        JsonElement fid;
                                                        if (data.TryGetProperty("folderID", out fid)){
                                                            fID = fid.GetString();
                                                        }
                                                    }
                                                }
                                            }
                                            if (string.IsNullOrEmpty(fID)){
                                                    return -1;
                                            }
                                        }
                                    }
                                }    
                            }
                        }
                    }
                }catch(System.Exception e){
                    // Failed API calls, invalid JSON, and null-map lookups all end here as -1
                    // after being logged.
                    string log_data = string.Format("Exception === {0}", e);
                    LogDll.WriteErrorLog("BDT2.MailboxExporter.createZFolder.Exception()"+log_data + "==="+"222");
                    return -1;
                }
               
                
                // Reached only after the final segment resolves to a non-empty id, which fID then
                // holds.
                return 1;
        }

        // Known folder paths of the second account ("/Mail/2020") mapped to their ids; null on failure.
        public async Task<Dictionary<String, String>> getDictionary(){
                try{
                    Dictionary<String, String> dr = new Dictionary<String, String>();
                    // The listing must be a JSON object whose "data" array holds objects with
                    // string "path" and "folderId" properties; any other shape throws and ends in
                    // the catch.
                    using (JsonDocument doc = JsonDocument.Parse(await ListFoldersAsync(ConstantsDll.ZATD, ConstantsDll.acIdD, ConstantsDll.MailDataCenterZD))){
                        foreach (JsonElement f in doc.RootElement.GetProperty("data").EnumerateArray()){
                            // The indexer overwrites, so a path listed twice keeps the id from its
                            // last entry.
                            dr[f.GetProperty("path").GetString()] = f.GetProperty("folderId").GetString();
                        }
                    }
                    return dr;
                }catch(System.Exception e){
                    LogDll.WriteErrorLog("BDT2.MailboxExporter.getDictionary.Exception()" + e);
                    return null;
                }
        }
    }
}
