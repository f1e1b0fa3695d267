/*
 * Moves mail, contacts and calendars from one account into a target mailbox through Microsoft
 * Graph, with Aspose objects as the source format. The Graph clients and the Aspose target client
 * are kept in static ConstantsDll fields, so every method here shares them: graphClient is built
 * from ConstantsDll.result and carries mail, drive and contact calls, while graphClientTar and
 * clientTar are built from ConstantsDll.resultTar and carry calendar calls. A token must be stored
 * in result or resultTar before the matching CreateMSGraphObj method runs. RefreshO and
 * RefreshOTar renew those tokens silently through MSAL and rebuild the clients, and the
 * Aspose-based and contact methods retry once after a successful renewal. Network-type failures
 * set the shared NetNotAvl flag, and other failures return null, an empty string or an empty Graph
 * object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.CreateUploadSession;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Sets the MailBee global license key from ConstantsDll. A failure is only logged, so the
        /// caller goes on either way and learns nothing from this method.
        /// </summary>
        public void MBLic()
        {
            try
            {
#pragma warning disable CS0618 // Type or member is obsolete
                // The LicenseKey setter is marked obsolete, which is why the CS0618 warning is
                // switched off around this single assignment.
                MailBee.Global.LicenseKey = ConstantsDll.MB_LIC_KEY;
#pragma warning restore CS0618 // Type or member is obsolete
            }
            catch (Exception ex_)
            {
                string exception_ = string.Format(ConstantsDll.TWELVE, ex_);
                LogDll.WriteErrorLog(ConstantsDll.THIRTEEN + exception_ + ConstantsDll.FOURTEEN);
            }
        }
        /// <summary>
        /// Builds graphClient from the access token already stored in ConstantsDll.result, so
        /// result must be set first. RefreshO calls this again after it stores a renewed token.
        /// When construction throws, the error is logged and graphClient keeps whatever value it
        /// had before.
        /// </summary>
        public void CreateMSGraphObj()
        {
            try
            {
                // The provider lists only the host of GRAPHURL as an allowed host. Kiota attaches
                // the bearer token only to requests for allowed hosts, so requests to any other
                // host go out without it.
                ConstantsDll.graphClient = new GraphServiceClient(new Microsoft.Kiota.Authentication.Azure.AzureIdentityAuthenticationProvider(new CustomTokenCredential(ConstantsDll.result.AccessToken), new[] { new Uri(ConstantsDll.GRAPHURL).Host }), ConstantsDll.GRAPHURL);
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.THIRTEEN + exception + ConstantsDll.FIFTEEN);
            }
        }
        /// <summary>
        /// The same construction as CreateMSGraphObj, but it reads ConstantsDll.resultTar and fills
        /// graphClientTar. RefreshOTar calls it after a renewal.
        /// </summary>
        public void CreateMSGraphObjTar()
        {
            try
            {

                // Only GRAPHURL's host gets the target token, for the same reason as in
                // CreateMSGraphObj.
                ConstantsDll.graphClientTar = new GraphServiceClient(new Microsoft.Kiota.Authentication.Azure.AzureIdentityAuthenticationProvider(new CustomTokenCredential(ConstantsDll.resultTar.AccessToken), new[] { new Uri(ConstantsDll.GRAPHURL).Host }), ConstantsDll.GRAPHURL);
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.THIRTEEN + exception + ConstantsDll.SIXTEEN);
            }
        }
        /// <summary>
        /// Turns a source mail into a Graph Message. When flag is true, every named attachment is
        /// uploaded to the user's drive, shared with target_email, and replaced in the body by a
        /// link. The message, read when flag is true and unread otherwise, is then posted to
        /// folderID in the target mailbox, and the server's copy is returned; null on any failure.
        /// </summary>
        public async Task<Message> CreateMessageMSGraph(Aspose.Email.MailMessage mailMessage, bool flag, string folderID)
        {
            // This prefix starts the error line written by the outer catch, so log lines from this
            // method can be told apart from those of the draft variant.
            const string processMethodCall = ConstantsDll.SEVENTEEN;
            try
            {
                // Only the read path moves named attachments onto the drive of graphClient's
                // signed-in user and replaces them with shared links. The other path posts the
                // converted message with its attachments as they are.
                if (flag == true)
                {
                    // Collects one HTML fragment per named attachment, in attachment order: a link
                    // when the upload worked, and the bare file name when a large upload failed.
                    string strString = "";
                    foreach (Aspose.Email.Attachment attachment_ in mailMessage.Attachments)
                    {
                        // An attachment with an empty file name is neither uploaded nor listed.
                        // RemoveAll below still drops it from the posted message, because it is
                        // not inline.
                        if (attachment_.FileName.Length > 0)
                        {
                            // Files larger than Constants.FOUR_Q_MB go through a resumable upload
                            // session in slices. Smaller files are sent in one PUT in the else
                            // branch.
                            if (attachment_.Size > Constants.FOUR_Q_MB)
                            {
                                // The attachment is placed in a temporary MailMessage so that its
                                // ContentStream can be read and copied into ms, which is the
                                // stream the upload task sends.
                                Aspose.Email.MailMessage mail = new Aspose.Email.MailMessage();
                                mail.Attachments.Add(attachment_);
                                MemoryStream ms = new MemoryStream();
                                Stream output = mail.Attachments[0].ContentStream;
                                output.CopyTo(ms);
                                // The drive is looked up again for every large attachment, and its
                                // Id names the drive where the upload session is opened.
                                var drive = await ConstantsDll.graphClient.Me.Drive.GetAsync();
                                var uploadSession = await ConstantsDll.graphClient.Drives[drive.Id].Root.ItemWithPath(ConstantsDll.INSTA_MAIL
                                    + ConstantsDll.FORWARD_SLASH + attachment_.FileName).CreateUploadSession.PostAsync(new CreateUploadSessionPostRequestBody
                                    {
                                        Item = new DriveItemUploadableProperties
                                        {
                                            AdditionalData = new Dictionary<string, object>
        {
            { ConstantsDll.ODATA_CONFLICTBEHAVIOR, ConstantsDll.RENAME_ST },
        },
                                        },
                                    });
                                // LargeFileUploadTask sends ms to the session URL in consecutive
                                // byte ranges. When the last range is accepted, it returns the
                                // created DriveItem.
                                var largeFileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, ms);
                                var result = await largeFileUploadTask.UploadAsync();
                                // When UploadSucceeded is false, no item exists to share, so the
                                // else branch only logs and lists the name.
                                if (result.UploadSucceeded == true)
                                {
                                    // The item the upload returned, under the free name a clash
                                    // may have given it, has the Id, WebUrl and ParentReference
                                    // for the invite.
                                    DriveItem driveItem = result.ItemResponse;
                                    string item_id = driveItem.Id;
                                    // The invitation gives target_email the WRITE_ST role on the
                                    // uploaded item. Sign-in is required to open it, and the
                                    // service sends the invitation with the SO message text.
                                    Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody invite = new Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody
                                    {
                                        Recipients = new List<DriveRecipient>
        {
            new DriveRecipient
            {
                Email = ConstantsDll.target_email,
            },
        },
                                        Message = ConstantsDll.SO,
                                        RequireSignIn = true,
                                        SendInvitation = true,
                                        Roles = new List<string>
        {
            ConstantsDll.WRITE_ST,
        },
                                    };
                                    // The item is addressed through the drive id in its
                                    // ParentReference, which is the drive that actually holds it,
                                    // rather than through the drive looked up earlier.
                                    await ConstantsDll.graphClient.Drives[driveItem.ParentReference.DriveId].Items[item_id].Invite.PostAsync(invite);
                                    // The fragment joins EIGHTEEN, the item's WebUrl, NINETEEN,
                                    // the attachment's file name and TWENTY, and it is added to
                                    // the end of strString.
                                    strString = strString + ConstantsDll.EIGHTEEN + driveItem.WebUrl
                                        + ConstantsDll.NINETEEN + attachment_.FileName + ConstantsDll.TWENTY;
                                }
                                else
                                {
                                    // A failed upload is logged by file name, and the body still
                                    // mentions the file as TW, the name and LT_BR_GT, but with no
                                    // link.
                                    LogDll.WriteErrorLog(string.Format(
                                        ConstantsDll.TWENTYONE, attachment_.FileName));
                                    strString = strString + ConstantsDll.TW + attachment_.FileName
                                          + ConstantsDll.LT_BR_GT;
                                }
                                // Detaches the attachment from the temporary mail once its content
                                // has been handled.
                                mail.Attachments.RemoveAt(0);
                            }
                            else
                            {
                                var drive = await ConstantsDll.graphClient.Me.Drive.GetAsync();
                                // The INSTA_MAIL folder is looked up by path, made when it does not
                                // exist yet, and then addressed by its own drive id and item id.
                                var entryInPath = ConstantsDll.graphClient.Drives[drive.Id].Root.ItemWithPath(ConstantsDll.INSTA_MAIL);
                                DriveItem folderItem;
                                // A 404 from GetAsync means the folder is missing, and only then
                                // is it created as a child of the root. Any other ODataError
                                // escapes to the outer catch and the method returns null.
                                try { folderItem = await entryInPath.GetAsync(); }
                                catch (Microsoft.Graph.Models.ODataErrors.ODataError e) when (e.ResponseStatusCode == 404) { folderItem = await ConstantsDll.graphClient.Drives[drive.Id].Items["root"].Children.PostAsync(new DriveItem { Name = ConstantsDll.INSTA_MAIL, Folder = new Folder() }); }
                                // Whether the folder was found or just created, it is addressed
                                // here by its drive id and item id, so the upload below does not
                                // depend on the path form.
                                var entryInPath2 = ConstantsDll.graphClient.Drives[folderItem.ParentReference.DriveId].Items[folderItem.Id];
                                MemoryStream ms2 = new MemoryStream();
                                // Save writes the whole attachment into memory, which leaves the
                                // stream positioned at its end.
                                attachment_.Save(ms2);
                                // The position goes back to 0 so that the PUT sends the content
                                // from the first byte. Otherwise the body would be empty.
                                ms2.Position = 0;
                                // Small files are written in one PUT straight under the folder,
                                // using the attachment's file name, renamed on a clash as above.
                                var content = entryInPath2.ItemWithPath(attachment_.FileName).Content;
                                // The URL the builder would use for a PUT is taken, the
                                // conflict-behavior query is appended to it, and WithUrl sends the
                                // PUT to that URL, so a name clash yields a renamed copy rather
                                // than an overwrite.
                                var file = await content.WithUrl(content.ToPutRequestInformation(ms2).URI.AbsoluteUri + "?" + ConstantsDll.ODATA_CONFLICTBEHAVIOR + "=" + ConstantsDll.RENAME_ST).PutAsync(ms2);
                                // The stored item is read back by id from the folder's drive. Its
                                // Id is used for the invite, and its WebUrl for the link in the
                                // body.
                                var promoteResult = await ConstantsDll.graphClient.Drives[folderItem.ParentReference.DriveId].Items[file.Id].GetAsync();
                                string item_id = promoteResult.Id;
                                Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody invite = new Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody
                                {
                                    Recipients = new List<DriveRecipient>
        {
            new DriveRecipient
            {
                Email = ConstantsDll.target_email,
            },
        },
                                    Message = ConstantsDll.SO,
                                    RequireSignIn = true,
                                    SendInvitation = true,
                                    Roles = new List<string>
        {
            ConstantsDll.WRITE_ST,
        },
                                };
                                // Grants target_email the same write invitation as in the
                                // large-file branch.
                                await ConstantsDll.graphClient.Drives[folderItem.ParentReference.DriveId].Items[item_id].Invite.PostAsync(invite);
                                // Adds a link fragment built the same way as for large files, but
                                // with the WebUrl of the item that was read back.
                                strString = strString + ConstantsDll.EIGHTEEN
                                    + promoteResult.WebUrl + ConstantsDll.NINETEEN + attachment_.FileName + ConstantsDll.TWENTY;
                            }
                        }
                    }
                    // The whole source mail is converted only after the loop, so the message still
                    // holds every attachment and linked resource until RemoveAll below.
                    Message messageSend = await mailMessageToMessage(mailMessage);
                    // These ids are cleared so the POST carries none of them, and the server gives
                    // the new copy its own values.
                    messageSend.Id = null;
                    messageSend.ConversationId = null;
                    messageSend.InternetMessageId = null;
                    messageSend.ParentFolderId = null;
                    string htmlContentWithPdfLink;
                    // The HTML body is preferred. When it is null, the plain body is HTML-encoded,
                    // with its line breaks kept as <br>, because the body type is set to Html below.
                    if (mailMessage.BodyHtml != null)
                    {
                        // For example, with no named attachment strString is empty, and the HTML
                        // body just gains a closing paragraph that reads "Attachments:".
                        htmlContentWithPdfLink = mailMessage.BodyHtml + ConstantsDll.LT_P_GT + "Attachments:" + strString + @"</p>";
                    }
                    else
                    {
                        // WebUtility.HtmlEncode returns null for a null Body, and the ?. keeps
                        // that null. Concatenating null adds nothing, so such a mail gets only the
                        // attachment paragraph. A Body of "a<b\nc" becomes "a&lt;b<br>c".
                        htmlContentWithPdfLink = System.Net.WebUtility.HtmlEncode(mailMessage.Body)?.Replace("\n", "<br>") + ConstantsDll.LT_P_GT + "Attachments:" + strString + @"</p>";
                    }
                    // The body type is always Html here, even when the source had only plain text,
                    // because the links and the paragraph tags are HTML.
                    Microsoft.Graph.Models.ItemBody body = new Microsoft.Graph.Models.ItemBody
                    {
                        ContentType = Microsoft.Graph.Models.BodyType.Html,
                        Content = htmlContentWithPdfLink
                    };
                    messageSend.Body = body;
                    // Attachments are dropped because their contents now live on the drive and are
                    // reached through the links in the body; inline pictures stay.
                    messageSend.Attachments.RemoveAll(a => a.IsInline != true);
                    messageSend.IsRead = flag;
                    // The message goes into folderID of target_email's mailbox through
                    // graphClient. The returned object is the copy the server stored, with its new
                    // Id.
                    var folderResult = await ConstantsDll.graphClient.Users[ConstantsDll.target_email].MailFolders[folderID].Messages
                        .PostAsync(messageSend);
                    return folderResult;
                }
                else
                {
                    // When flag is false and the source has Reply-To addresses, the message is
                    // posted with its own recipients; the typed ones already hold the Reply-To.
                    if (mailMessage.ReplyTo.Count > 0)
                    {
                        // messageSend starts as null, and the conversion is wrapped in its own try
                        // so that a conversion error is logged with its own message.
                        Microsoft.Graph.Models.Message messageSend = null;
                        try
                        {
                            messageSend = await mailMessageToMessage(mailMessage);
                        }
                        catch (Exception exx)
                        {
                            LogDll.WriteErrorLog(ConstantsDll.TWENTYTWO + exx.Message);
                        }
                        messageSend.Id = null;
                        messageSend.ConversationId = null;
                        messageSend.InternetMessageId = null;
                        messageSend.ParentFolderId = null;
                        try
                        {
                            string toaddress = getaddressString(mailMessage.ReplyTo);
                            var toRecipients = new Message
                            {
                                AdditionalData = new Dictionary<string, object>
        {
            {
                ConstantsDll.TO_RECIPIENT, new[]
                {
                    new
                    {
                        EmailAddress = new
                        {
                            Address = toaddress,
                        },
                    },
                }
            },
        },
                            };
                        }
                        catch (Exception ex33)
                        {
                            LogDll.WriteErrorLog(ConstantsDll.TWENTYTHREE
                                + ex33.Message);
                        }
                        // flag is false on this path, so the message is posted as unread.
                        messageSend.IsRead = flag;
                        // Posts through graphClient into folderID of target_email's mailbox and
                        // returns the server's copy.
                        return await ConstantsDll.graphClient.Users[ConstantsDll.target_email].MailFolders[folderID].Messages.PostAsync(messageSend);
                    }
                    // With no Reply-To addresses, the converted message is posted as it is apart
                    // from the cleared ids.
                    Message messageSend2 = await mailMessageToMessage(mailMessage);
                    messageSend2.Id = null;
                    messageSend2.ConversationId = null;
                    messageSend2.InternetMessageId = null;
                    messageSend2.ParentFolderId = null;
                    // Unread, because flag is false here as well.
                    messageSend2.IsRead = flag;
                    return await ConstantsDll.graphClient.Users[ConstantsDll.target_email].MailFolders[folderID].Messages.PostAsync(messageSend2);
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(processMethodCall + exception + ConstantsDll.TWENTYFOUR);
                // TaskCanceledException derives from OperationCanceledException, so timeouts set
                // NetNotAvl too. All other failures are only logged.
                if (ex is HttpRequestException or OperationCanceledException)
                    ConstantsDll.NetNotAvl = true;
            }
            // Reached only when a failure was caught, so any null result means the message was not
            // stored.
            return null;
        }
        /// <summary>
        /// Works as CreateMessageMSGraph does: the same uploads, invites, body rewrite and POST
        /// into folderID of target_email's mailbox. Only the log prefixes and the constants used
        /// for the attachment paragraph differ, and the folder the message lands in is the one the
        /// caller passes. On any failure it returns null, and network-type failures also set
        /// NetNotAvl.
        /// </summary>
        public async Task<Message> CreateMessageMSGraphInDraft(Aspose.Email.MailMessage mailMessage, bool flag, string folderID)
        {
            const string processMethodCall = ConstantsDll.TWENTYFIVE;
            try
            {
                if (flag == true)
                {
                    // Starts as ConstantsDll.EMPTY and then collects the link or file-name
                    // fragments in attachment order.
                    string strString = ConstantsDll.EMPTY;
                    foreach (Aspose.Email.Attachment attachment_ in mailMessage.Attachments)
                    {
                        // As in CreateMessageMSGraph, an attachment with an empty file name is
                        // skipped here and later dropped by RemoveAll.
                        if (attachment_.FileName.Length > 0)
                        {
                            // Above Constants.FOUR_Q_MB the file goes through an upload session.
                            // At or below that size it is sent in a single PUT.
                            if (attachment_.Size > Constants.FOUR_Q_MB)
                            {
                                Aspose.Email.MailMessage mail = new Aspose.Email.MailMessage();
                                mail.Attachments.Add(attachment_);
                                MemoryStream ms = new MemoryStream();
                                Stream output = mail.Attachments[0].ContentStream;
                                output.CopyTo(ms);
                                var drive = await ConstantsDll.graphClient.Me.Drive.GetAsync();
                                var uploadSession = await ConstantsDll.graphClient.Drives[drive.Id].Root.ItemWithPath(ConstantsDll.INSTA_MAIL
                                    + ConstantsDll.FORWARD_SLASH + attachment_.FileName).CreateUploadSession.PostAsync(new CreateUploadSessionPostRequestBody
                                    {
                                        Item = new DriveItemUploadableProperties
                                        {
                                            AdditionalData = new Dictionary<string, object>
        {
            { ConstantsDll.ODATA_CONFLICTBEHAVIOR, ConstantsDll.RENAME_ST },
        },
                                        },
                                    });
                                var largeFileUploadTask = new LargeFileUploadTask<DriveItem>(uploadSession, ms);
                                var result = await largeFileUploadTask.UploadAsync();
                                // Only a finished upload yields the DriveItem with the Id, WebUrl
                                // and ParentReference that the invite needs.
                                if (result.UploadSucceeded == true)
                                {
                                    DriveItem driveItem = result.ItemResponse;
                                    string item_id = driveItem.Id;
                                    Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody invite = new Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody
                                    {
                                        Recipients = new List<DriveRecipient>
        {
            new DriveRecipient
            {
                Email = ConstantsDll.target_email,
            },
        },
                                        Message = ConstantsDll.SO,
                                        RequireSignIn = true,
                                        SendInvitation = true,
                                        Roles = new List<string>
        {
            ConstantsDll.WRITE_ST,
        },
                                    };
                                    // The invite goes to the drive named in the item's
                                    // ParentReference.
                                    await ConstantsDll.graphClient.Drives[driveItem.ParentReference.DriveId].Items[item_id].Invite.PostAsync(invite);
                                    strString = strString + ConstantsDll.EIGHTEEN + driveItem.WebUrl + ConstantsDll.NINETEEN + attachment_.FileName + ConstantsDll.TWENTY;
                                }
                                else
                                {
                                    // A failed large upload leaves a line with the file name and
                                    // no link.
                                    LogDll.WriteErrorLog(string.Format(ConstantsDll.TWENTYONE, attachment_.FileName));
                                    strString = strString + ConstantsDll.TW + attachment_.FileName
                                          + ConstantsDll.LT_BR_GT;
                                }
                                mail.Attachments.RemoveAt(0);
                            }
                            else
                            {
                                var drive = await ConstantsDll.graphClient.Me.Drive.GetAsync();
                                var entryInPath = ConstantsDll.graphClient.Drives[drive.Id].Root.ItemWithPath(ConstantsDll.INSTA_MAIL);
                                DriveItem folderItem;
                                // As in CreateMessageMSGraph, only a 404 leads to creating
                                // INSTA_MAIL under the root, and every other error ends the method
                                // through the outer catch.
                                try { folderItem = await entryInPath.GetAsync(); }
                                catch (Microsoft.Graph.Models.ODataErrors.ODataError e) when (e.ResponseStatusCode == 404) { folderItem = await ConstantsDll.graphClient.Drives[drive.Id].Items["root"].Children.PostAsync(new DriveItem { Name = ConstantsDll.INSTA_MAIL, Folder = new Folder() }); }
                                var entryInPath2 = ConstantsDll.graphClient.Drives[folderItem.ParentReference.DriveId].Items[folderItem.Id];
                                MemoryStream ms2 = new MemoryStream();
                                attachment_.Save(ms2);
                                // Rewinds after Save so that the PUT sends the full content.
                                ms2.Position = 0;
                                var content = entryInPath2.ItemWithPath(attachment_.FileName).Content;
                                // The conflict-behavior query is added to the PUT URL, so a clash
                                // gives a renamed file.
                                var file = await content.WithUrl(content.ToPutRequestInformation(ms2).URI.AbsoluteUri + "?" + ConstantsDll.ODATA_CONFLICTBEHAVIOR + "=" + ConstantsDll.RENAME_ST).PutAsync(ms2);
                                var promoteResult = await ConstantsDll.graphClient.Drives[folderItem.ParentReference.DriveId].Items[file.Id].GetAsync();
                                string item_id = promoteResult.Id;
                                Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody invite = new Microsoft.Graph.Drives.Item.Items.Item.Invite.InvitePostRequestBody
                                {
                                    Recipients = new List<DriveRecipient>
        {
            new DriveRecipient
            {
                Email = ConstantsDll.target_email,
            },
        },
                                    Message = ConstantsDll.SO,
                                    RequireSignIn = true,
                                    SendInvitation = true,
                                    Roles = new List<string>
        {
            ConstantsDll.WRITE_ST,
        },
                                };
                                await ConstantsDll.graphClient.Drives[folderItem.ParentReference.DriveId].Items[item_id].Invite.PostAsync(invite);
                                strString = strString + ConstantsDll.EIGHTEEN + promoteResult.WebUrl + ConstantsDll.NINETEEN + attachment_.FileName + ConstantsDll.TWENTY;
                            }
                        }
                    }
                    // Conversion happens after the uploads, and it again carries every attachment
                    // and linked resource until RemoveAll.
                    Message messageSend = await mailMessageToMessage(mailMessage);
                    messageSend.Id = null;
                    messageSend.ConversationId = null;
                    messageSend.InternetMessageId = null;
                    messageSend.ParentFolderId = null;
                    string htmlContentWithPdfLink;
                    if (mailMessage.BodyHtml != null)
                    {
                        // ATTACHMENTS and LT_LASH_P_GT take the place of the literals used in
                        // CreateMessageMSGraph, and the paragraph is built the same way.
                        htmlContentWithPdfLink = mailMessage.BodyHtml + ConstantsDll.LT_P_GT + ConstantsDll.ATTACHMENTS + strString + ConstantsDll.LT_LASH_P_GT;
                    }
                    else
                    {
                        // A null plain body stays null through HtmlEncode and ?., so only the
                        // attachment paragraph remains in the body.
                        htmlContentWithPdfLink = System.Net.WebUtility.HtmlEncode(mailMessage.Body)?.Replace("\n", "<br>") + ConstantsDll.LT_P_GT + ConstantsDll.ATTACHMENTS + strString + ConstantsDll.LT_LASH_P_GT;
                    }
                    Microsoft.Graph.Models.ItemBody body = new Microsoft.Graph.Models.ItemBody
                    {
                        ContentType = Microsoft.Graph.Models.BodyType.Html,
                        Content = htmlContentWithPdfLink
                    };
                    messageSend.Body = body;
                    // Only inline parts such as embedded pictures are kept. Every other attachment
                    // is reached through the links in the body.
                    messageSend.Attachments.RemoveAll(a => a.IsInline != true);
                    messageSend.IsRead = flag;
                    // Posts through graphClient into folderID in target_email's mailbox and
                    // returns the stored copy.
                    var folderResult = await ConstantsDll.graphClient.Users[ConstantsDll.target_email]
                        .MailFolders[folderID].Messages.PostAsync(messageSend);
                    return folderResult;
                }
                else
                {
                    // When there are Reply-To addresses, the message is posted with them here too.
                    if (mailMessage.ReplyTo.Count > 0)
                    {
                        Microsoft.Graph.Models.Message messageSend = null;
                        try
                        {
                            messageSend = await mailMessageToMessage(mailMessage);
                        }
                        catch (Exception exx)
                        {
                            // The conversion error is logged with its own prefix before the ids
                            // are cleared.
                            LogDll.WriteErrorLog(ConstantsDll.TWENTYSIX + exx.Message);
                        }
                        messageSend.Id = null;
                        messageSend.ConversationId = null;
                        messageSend.InternetMessageId = null;
                        messageSend.ParentFolderId = null;
                        try
                        {
                            string toaddress = getaddressString(mailMessage.ReplyTo);
                            var toRecipients = new Message
                            {
                                AdditionalData = new Dictionary<string, object>
                                {
                                    {
                                        ConstantsDll.TO_RECIPIENT, new[]
                                        {
                                            new
                                            {
                                                EmailAddress = new
                                                {
                                                    Address = toaddress,
                                                },
                                            },
                                        }
                                    },
                                },
                            };
                        }
                        catch (Exception ex33)
                        {
                            LogDll.WriteErrorLog(ConstantsDll.TWENTYSEVEN +
                                ex33.Message);
                        }
                        // flag is false here, so the message is stored as unread.
                        messageSend.IsRead = flag;
                        return await ConstantsDll.graphClient.Users[ConstantsDll.target_email].MailFolders[folderID].Messages.PostAsync(messageSend);
                    }
                    Message messageSend2 = await mailMessageToMessage(mailMessage);
                    messageSend2.Id = null;
                    messageSend2.ConversationId = null;
                    messageSend2.InternetMessageId = null;
                    messageSend2.ParentFolderId = null;
                    messageSend2.IsRead = flag;
                    return await ConstantsDll.graphClient.Users[ConstantsDll.target_email].MailFolders[folderID].Messages.PostAsync(messageSend2);
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(processMethodCall + exception +
                    ConstantsDll.TWENTYEIGHT);
                // Timeouts and cancellations count as lost network, through the
                // OperationCanceledException base type.
                if (ex is HttpRequestException or OperationCanceledException)
                    ConstantsDll.NetNotAvl = true;
            }
            // null is returned when anything fails.
            return null;
        }
        /// <summary>
        /// Returns the id of the first contact folder whose DisplayName matches name exactly,
        /// comparing case-sensitively, page after page. It returns ConstantsDll.EMPTY when there
        /// is no match or on error.
        /// </summary>
        public async Task<string> FindContactFolder(string name)
        {
            try
            {
                // The folders are read through graphClient's signed-in account, starting with the
                // first page that the service's default page size returns.
                var contactFolders = await ConstantsDll.graphClient.Me.ContactFolders.GetAsync();
                while (contactFolders != null)
                {
                    foreach (ContactFolder contactFolder in contactFolders.Value)
                    {
                        // The comparison is ordinal and case-sensitive, so "Family" does not match
                        // "family". CreateFolderOut, by contrast, ignores case.
                        if (contactFolder.DisplayName == name)
                        {
                            return contactFolder.Id;
                        }
                    }
                    // Each page's OdataNextLink is fetched in turn, and a null link ends the loop
                    // after the last page has been searched.
                    contactFolders = contactFolders.OdataNextLink == null ? null : await ConstantsDll.graphClient.Me.ContactFolders.WithUrl(contactFolders.OdataNextLink).GetAsync();
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.TWENTYNINE + exception + ConstantsDll.THIRTY);
            }
            // Reached both when no folder matched and after a logged error, so the caller cannot
            // tell the two cases apart.
            return ConstantsDll.EMPTY;
        }
        /// <summary>
        /// Returns the id of the first calendar in the target account whose Name matches exactly,
        /// looking page after page. It returns EMPTY when there is no match or on error.
        /// </summary>
        public async Task<string> FindCalendarFolder(string name)
        {
            const string processMethodCall = ConstantsDll.THIRTYONE;
            try
            {
                // Calendars are read through graphClientTar, the target account's client, unlike
                // contact folders, which use graphClient.
                var calendarFolders = await ConstantsDll.graphClientTar.Me.Calendars.GetAsync();
                while (calendarFolders != null)
                {
                    foreach (Calendar calendar in calendarFolders.Value)
                    {
                        // Name is compared ordinally and case-sensitively, and the first match
                        // across all pages wins.
                        if (calendar.Name == name)
                        {
                            return calendar.Id;
                        }
                    }
                    // Follows OdataNextLink until the service sends none.
                    calendarFolders = calendarFolders.OdataNextLink == null ? null : await ConstantsDll.graphClientTar.Me.Calendars.WithUrl(calendarFolders.OdataNextLink).GetAsync();
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(processMethodCall + exception + ConstantsDll.THIRTYTWO);
            }
            return ConstantsDll.EMPTY;
        }
        /// <summary>
        /// Looks up a target calendar by exact Name through the Aspose clientTar. The calendar list
        /// is read at most twice: a second read happens only after an error that counts as a
        /// sign-in or socket problem and a successful RefreshOTar. The method returns "" when
        /// nothing matches, and also on every failure path.
        /// </summary>
        public String FindCalendarFolderAspose(string name)
        {
            // Set by the catch blocks whose error a renewed sign-in may cure. Every other failure
            // path returns straight away.
            bool retry = false;
            Aspose.Email.Clients.Graph.CalendarInfoCollection info = null;
            try
            {
                info = ConstantsDll.clientTar.ListCalendars();
            }
            catch (Microsoft.Graph.Models.ODataErrors.ODataError error)
            {
                // A missing Error object gives "" for both the code and the message.
                // IsAuthODataError("") is false, so such an error ends the method.
                string errCode = (error.Error?.Code) ?? "";
                string errMsg = (error.Error?.Message) ?? "";

                LogDll.WriteErrorLog(ConstantsDll.THIRTYTHREE + errCode + ConstantsDll.THIRTYFOUR + errMsg + ConstantsDll.LT_SLASH_C_GT);

                if (IsAuthODataError(errCode))
                {
                    retry = true;
                }
                else
                {
                    return "";
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                // Status codes other than 401 and 403 that are not network-related leave retry
                // false and info null, so the method falls through and returns "" at the end.
                LogDll.WriteErrorLog(string.Format(ConstantsDll.THIRTYFIVE, ex.ResponseStatusCode, ex.Message));

                // A connection fault, or a 408 or 504 status, stops the method and marks the
                // network as unavailable. No sign-in renewal is attempted.
                if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    retry = true;
                }
            }
            catch (HttpRequestException ex)
            {
                LogDll.WriteErrorLog(ex.Message + ConstantsDll.THIRTYSIX);
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (TaskCanceledException ex)
            {
                LogDll.WriteErrorLog(ConstantsDll.THIRTYSEVEN + ex.Message + ConstantsDll.THIRTYEIGHT);
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog(ConstantsDll.THIRTYNINE + ex.Message +
                    ConstantsDll.FORTY);
                ConstantsDll.NetNotAvl = true;
                return "";
            }
            catch (AggregateException ae)
            {
                // Flatten lifts exceptions out of nested AggregateExceptions, so the Any checks
                // below see every inner failure at one level.
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog(ConstantsDll.FORTYONE + flattened.Message + ConstantsDll.FORTYTWO);

                if (flattened.InnerExceptions.Any(e => e is HttpRequestException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }

                // Socket and WebSocket failures lead to a token renewal and a second read, while
                // an HttpRequestException is treated as lost network.
                if (flattened.InnerExceptions.Any(e =>
                                e is System.Net.Sockets.SocketException ||
                                e is System.Net.WebSockets.WebSocketException))
                {
                    retry = true;
                }
            }
            catch (MsalClientException ex)
            {
                LogDll.WriteErrorLog(ConstantsDll.FORTYTHREE + ex.ErrorCode +
                    ConstantsDll.THIRTYFOUR + ex.Message + ConstantsDll.FORTYFOUR);

                // Only these two MSAL error codes count as a sign-in that a silent renewal may
                // fix.
                if (ex.ErrorCode == ConstantsDll.USER_INT_REQ || ex.ErrorCode == ConstantsDll.NO_USER_ERR_CODE)
                {
                    retry = true;
                }
                else
                {
                    retry = false;
                }

                // Any other MSAL client error is treated like lost network: NetNotAvl is set and
                // the method returns "".
                if (!retry)
                {
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + ConstantsDll.FORTYFIVE);
                return "";
            }

            if (retry)
            {
                // When the renewal fails, there is no fresh client to try, so the method gives up
                // with "".
                if (!RefreshOTar())
                {
                    LogDll.WriteErrorLog(ConstantsDll.FORTYSIX);
                    return "";
                }
                else
                {
                    try
                    {
                        // RefreshOTar has just replaced clientTar, so this second read uses the
                        // renewed token.
                        info = ConstantsDll.clientTar.ListCalendars();
                    }
                    catch (Exception ex)
                    {
                        string exception = string.Format(ConstantsDll.TWELVE, ex);
                        // A failure of the second read is only logged, and info stays null, so the
                        // search is skipped and "" is returned.
                        LogDll.WriteErrorLog(ConstantsDll.THIRTEEN + exception + ConstantsDll.FORTYSEVEN);
                    }
                }
            }

            try
            {
                if (info != null)
                {
                    foreach (Aspose.Email.Clients.Graph.CalendarInfo folderInBox in info)
                    {
                        // The first calendar whose Name matches exactly gives its Aspose ItemId as
                        // the result.
                        if (folderInBox.Name == name)
                        {
                            return folderInBox.ItemId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.THIRTEEN + exception + ConstantsDll.FORTYEIGHT);
            }
            return "";
        }
        /// <summary>
        /// Creates a contact folder under graphClient's signed-in account and returns its new Id,
        /// or EMPTY on any logged error. It does not check for an existing folder of the same name,
        /// which is the job of FindContactFolder.
        /// </summary>
        public async Task<string> CreateContactFolder(string name)
        {
            try
            {
                var contactFolderObject = new ContactFolder
                {
                    DisplayName = name,
                };
                // The server's response carries the Id assigned to the new folder.
                var contactFolders = await ConstantsDll.graphClient.Me.ContactFolders.PostAsync(contactFolderObject);
                return contactFolders.Id;
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.FORTYNINE + exception + ConstantsDll.FIFTY);
            }
            return ConstantsDll.EMPTY;
        }
        /// <summary>
        /// Creates a calendar in the target account through graphClientTar and returns its Id, or
        /// EMPTY on failure. No existing calendar is searched for first.
        /// </summary>
        public async Task<string> CreateCandendarFolder(string name)
        {
            const string processMethodCall = ConstantsDll.FIFTYONE;
            try
            {
                var calendarObject = new Calendar
                {
                    Name = name,
                };
                var calendar = await ConstantsDll.graphClientTar.Me.Calendars.PostAsync(calendarObject);
                return calendar.Id;
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(processMethodCall + exception + ConstantsDll.FIFTYTWO);
            }
            return ConstantsDll.EMPTY;
        }
        /// <summary>
        /// Creates a target calendar through the Aspose client, making at most two attempts. An
        /// attempt is repeated only when RefreshOTar returns true after an auth, socket or MSAL
        /// interaction error. All other failures return "", and network-type failures also set
        /// NetNotAvl.
        /// </summary>
        public async Task<string> CreateCandendarFolderAspose(string name)
        {
            // At most two attempts are made. A failed attempt goes to the next one only through
            // continue, and only when RefreshOTar succeeds. For example, a 401 on the first
            // attempt followed by a renewal and a success returns the new id. If the second
            // attempt also fails in a way that allows a retry, the loop ends and the method
            // returns "" at the end.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                try
                {
                    // CreateCalendar is a blocking Aspose call, and the method awaits nothing.
                    var calendarInfo = ConstantsDll.clientTar.CreateCalendar(name);
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                    // A null result would throw here, and the general catch would turn that into
                    // "".
                    return calendarInfo.ItemId;
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                }
                catch (Microsoft.Graph.Models.ODataErrors.ODataError error)
                {
                    string errCode = (error.Error?.Code) ?? "";
                    string errMsg = (error.Error?.Message) ?? "";

                    LogDll.WriteErrorLog(ConstantsDll.FIFTYTHREE + errCode + ConstantsDll.THIRTYFOUR + errMsg + ConstantsDll.LT_SLASH_C_GT);

                    // Auth-like OData codes allow one renewal and a retry. Any other code, or a
                    // failed renewal, returns "".
                    if (IsAuthODataError(errCode))
                    {
                        if (RefreshOTar())
                            continue;
                    }

                    return "";
                }
                catch (Microsoft.Graph.ServiceException ex)
                {
                    LogDll.WriteErrorLog(string.Format(ConstantsDll.THIRTYFIVE, ex.ResponseStatusCode, ex.Message));

                    // A connection fault, or a 408 or 504 status, ends the method with NetNotAvl
                    // set, without any renewal.
                    if (IsNetworkRelated(ex))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return "";
                    }

                    // A 401 or 403 from the service allows one renewal and a retry.
                    if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                    {
                        if (RefreshOTar())
                            continue;
                    }

                    return "";
                }
                catch (HttpRequestException ex)
                {
                    LogDll.WriteErrorLog(ex.Message + ConstantsDll.THIRTYSIX);
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                catch (TaskCanceledException ex)
                {
                    LogDll.WriteErrorLog(ConstantsDll.THIRTYSEVEN + ex.Message +
                        ConstantsDll.FIFTYFOUR);
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                catch (OperationCanceledException ex)
                {
                    LogDll.WriteErrorLog(ConstantsDll.THIRTYNINE + ex.Message +
                        ConstantsDll.FIFTYFIVE);
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                catch (AggregateException ae)
                {
                    var flattened = ae.Flatten();
                    LogDll.WriteErrorLog(ConstantsDll.FORTYONE + flattened.Message +
                        ConstantsDll.FIFTYSIX);

                    // An HTTP failure anywhere inside the aggregate counts as lost network.
                    if (flattened.InnerExceptions.Any(e => e is HttpRequestException))
                    {
                        ConstantsDll.NetNotAvl = true;
                        return "";
                    }

                    // Socket-level failures allow a renewal and another attempt.
                    if (flattened.InnerExceptions.Any(e =>
                                 e is System.Net.Sockets.SocketException ||
                                 e is System.Net.WebSockets.WebSocketException))
                    {
                        if (RefreshOTar())
                            continue;
                    }

                    return "";
                }
                catch (MsalClientException ex)
                {
                    LogDll.WriteErrorLog(ConstantsDll.FORTYTHREE + ex.ErrorCode +
                        ConstantsDll.THIRTYFIVE + ex.Message + ConstantsDll.FIFTYSEVEN);

                    // These two MSAL codes may be cured by a silent renewal. Any other code, or a
                    // failed renewal, falls through to the lines below.
                    if (ex.ErrorCode == ConstantsDll.USER_INT_REQ || ex.ErrorCode == ConstantsDll.NO_USER_ERR_CODE)
                    {
                        if (RefreshOTar())
                            continue;
                    }

                    // Reached after a non-recoverable MSAL error or a failed renewal, and it marks
                    // the network as unavailable.
                    ConstantsDll.NetNotAvl = true;
                    return "";
                }
                catch (Exception ex)
                {
                    LogDll.WriteErrorLog(ex.Message + ConstantsDll.FIFTYEIGHT);
                    return "";
                }
            }
            // Reached only when both attempts ended in continue.
            return "";
        }
        /// <summary>
        /// Copies a MAPI contact into a Graph contact. The contact goes into the default contacts
        /// folder when isRoot is true, and into folderID otherwise. A photo with data is uploaded
        /// after the contact exists, because the photo request needs the new contact's id. On
        /// failure the method returns an empty Contact with a null Id. After a renewed sign-in
        /// the contact is sent once more (retried is then true), never twice.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Contact> CreateSingleContact(Aspose.Email.Mapi.MapiContact mapiContact, string folderID, bool isRoot, bool retried = false)
        {
            try
            {
                Microsoft.Graph.Models.Contact contact = new Microsoft.Graph.Models.Contact();
                contact.Profession = mapiContact.ProfessionalInfo.Profession;
                // Only the first e-mail slot of the MAPI contact is copied, and getEmailArray
                // leaves the list empty when that slot is not an SMTP address.
                contact.EmailAddresses = getEmailArray(mapiContact.ElectronicAddresses.Email1.AddressType, mapiContact.ElectronicAddresses.Email1.EmailAddress, mapiContact.ElectronicAddresses.Email1.DisplayName);
                contact.GivenName = mapiContact.NameInfo.GivenName;
                contact.MiddleName = mapiContact.NameInfo.MiddleName;
                contact.Surname = mapiContact.NameInfo.Surname;
                contact.JobTitle = mapiContact.ProfessionalInfo.JobTitle;
                contact.Title = mapiContact.NameInfo.DisplayNamePrefix;
                contact.NickName = mapiContact.NameInfo.Nickname;
                contact.YomiCompanyName = mapiContact.ProfessionalInfo.CompanyName;
                contact.Department = mapiContact.ProfessionalInfo.DepartmentName;
                // Both business numbers are added as they are, even when one of them is empty.
                contact.BusinessPhones = new List<string>();
                contact.BusinessPhones.Add(mapiContact.Telephones.BusinessTelephoneNumber);
                contact.BusinessPhones.Add(mapiContact.Telephones.Business2TelephoneNumber);
                contact.MobilePhone = mapiContact.Telephones.MobileTelephoneNumber;
                // Home numbers are filtered, so only the ones that are set are sent.
                contact.HomePhones = getHomePhonesArray(mapiContact.Telephones.HomeTelephoneNumber, mapiContact.Telephones.Home2TelephoneNumber);
                contact.BusinessAddress = new Microsoft.Graph.Models.PhysicalAddress
                {
                    Street = mapiContact.PhysicalAddresses.WorkAddress.Street,
                    City = mapiContact.PhysicalAddresses.WorkAddress.City,
                    PostalCode = mapiContact.PhysicalAddresses.WorkAddress.PostalCode,
                    State = mapiContact.PhysicalAddresses.WorkAddress.StateOrProvince,
                    CountryOrRegion = mapiContact.PhysicalAddresses.WorkAddress.Country
                };
                contact.HomeAddress = new Microsoft.Graph.Models.PhysicalAddress
                {
                    Street = mapiContact.PhysicalAddresses.HomeAddress.Street,
                    City = mapiContact.PhysicalAddresses.HomeAddress.City,
                    PostalCode = mapiContact.PhysicalAddresses.HomeAddress.PostalCode,
                    State = mapiContact.PhysicalAddresses.HomeAddress.StateOrProvince,
                    CountryOrRegion = mapiContact.PhysicalAddresses.HomeAddress.Country
                };
                contact.AssistantName = mapiContact.ProfessionalInfo.Assistant;
                contact.Manager = mapiContact.ProfessionalInfo.ManagerName;
                // RTF notes are used only when the RTF body is neither null nor EMPTY. Otherwise
                // the plain notes field is used.
                bool flag = (mapiContact.BodyRtf != null) && (mapiContact.BodyRtf != ConstantsDll.EMPTY);
                contact.PersonalNotes = getPersonalNotes(flag, mapiContact);
                // The anniversary and birthday, when set, are appended to the end of the notes as
                // text, each on a line of its own, not stored in Graph's birthday field.
                contact.PersonalNotes = contact.PersonalNotes
                    + (mapiContact.PersonalInfo.WeddingAnniversary != DateTime.MinValue ? "\n" + mapiContact.PersonalInfo.WeddingAnniversary : "")
                    + (mapiContact.PersonalInfo.Birthday != DateTime.MinValue ? "\n" + mapiContact.PersonalInfo.Birthday : "");
                // isRoot selects the default contacts collection. Otherwise the contact goes into
                // folderID.
                if (isRoot == true)
                {
                    // The contact is created first, because the photo upload below needs the Id
                    // that this response returns.
                    var result = await ConstantsDll.graphClient.Me.Contacts.PostAsync(contact);
                    if (mapiContact.Photo != null)
                    {
                        // A photo with no data, or with an empty array, is skipped, so no empty
                        // image is uploaded.
                        if (mapiContact.Photo.Data != null && mapiContact.Photo.Data.Length > 0)
                        {
                            Stream photoContent = new MemoryStream(mapiContact.Photo.Data);
                            // The raw bytes are PUT as the photo content of the contact that was
                            // just created.
                            await ConstantsDll.graphClient.Me.Contacts[result.Id].Photo.Content.PutAsync(photoContent);
                        }
                    }
                    return result;
                }
                else
                {
                    // Creates the contact inside folderID. An invalid folder id ends up in the
                    // ServiceException catch.
                    var result = await ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts.PostAsync(contact);
                    if (mapiContact.Photo != null)
                    {
                        if (mapiContact.Photo.Data != null && mapiContact.Photo.Data.Length > 0)
                        {
                            Stream photoContent = new MemoryStream(mapiContact.Photo.Data);
                            // The photo is addressed through the same folder path that the contact
                            // was created in.
                            var requestBuilder = ConstantsDll.graphClient.Me.ContactFolders[folderID].Contacts[result.Id].Photo.Content;
                            await requestBuilder.PutAsync(photoContent);
                        }
                    }
                    return result;
                }
            }
            catch (Microsoft.Graph.ServiceException ex)
            {
                // The contact's Subject is added to the log line so that the failing contact can
                // be identified.
                LogDll.WriteErrorLog(ConstantsDll.SIXTY + string.Format(ConstantsDll.SIXTYONE, ex.ResponseStatusCode, ex.Message) + ConstantsDll.SIXTYTWO + mapiContact.Subject);

                // After a 401 or 403 the whole contact is rebuilt and resent once RefreshO
                // succeeds. A second failure of the resent contact is not retried again.
                if (ex.ResponseStatusCode == 401 || ex.ResponseStatusCode == 403)
                {
                    if (!retried && RefreshO())
                    {
                        // The recursive call starts again from the MAPI data, so the contact is
                        // rebuilt from scratch. Because retried is true, a further failure cannot
                        // lead to another retry.
                        return await CreateSingleContact(mapiContact, folderID, isRoot, true);
                    }
                    // Both a renewal that was not tried and one that failed return an empty
                    // Contact, whose Id is null.
                    return new Microsoft.Graph.Models.Contact();
                }
                else if (IsNetworkRelated(ex))
                {
                    ConstantsDll.NetNotAvl = true;
                    return new Microsoft.Graph.Models.Contact();
                }
                else
                {
                    return new Microsoft.Graph.Models.Contact();
                }
            }
            catch (HttpRequestException ex)
            {
                LogDll.WriteErrorLog(ex.Message + ConstantsDll.SIXTYTHREE);
                ConstantsDll.NetNotAvl = true;
                return new Microsoft.Graph.Models.Contact();
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException is caught ahead of OperationCanceledException because it
                // derives from it. Both set NetNotAvl.
                LogDll.WriteErrorLog(ConstantsDll.SIXTYFOUR + ex.Message + ConstantsDll.SIXTYFIVE);
                ConstantsDll.NetNotAvl = true;
                return new Microsoft.Graph.Models.Contact();
            }
            catch (OperationCanceledException ex)
            {
                LogDll.WriteErrorLog(ConstantsDll.SIXTYSIX + ex.Message + ConstantsDll.FORTY);
                ConstantsDll.NetNotAvl = true;
                return new Microsoft.Graph.Models.Contact();
            }
            catch (AggregateException ae)
            {
                var flattened = ae.Flatten();
                LogDll.WriteErrorLog(ConstantsDll.SIXTYSEVEN + flattened.Message + ConstantsDll.FORTYTWO);

                // An HTTP failure inside the aggregate counts as lost network, and the contact is
                // not retried.
                if (flattened.InnerExceptions.Any(e => e is HttpRequestException))
                {
                    ConstantsDll.NetNotAvl = true;
                    return new Microsoft.Graph.Models.Contact();
                }

                // Socket-level failures allow one rebuild and resend after RefreshO, as long as no
                // retry has happened yet.
                if (flattened.InnerExceptions.Any(e =>
                                e is System.Net.Sockets.SocketException ||
                                e is System.Net.WebSockets.WebSocketException))
                {
                    if (!retried && RefreshO())
                    {
                        return await CreateSingleContact(mapiContact, folderID, isRoot, true);
                    }
                }

                return new Microsoft.Graph.Models.Contact();
            }
            catch (MsalClientException ex)
            {
                LogDll.WriteErrorLog(ConstantsDll.SIXTYEIGHT + ex.ErrorCode + ConstantsDll.THIRTYFIVE + ex.Message + ConstantsDll.FORTYFOUR);

                // Only these two MSAL codes lead to a silent renewal and a resend.
                if (ex.ErrorCode == ConstantsDll.USER_INT_REQ || ex.ErrorCode == ConstantsDll.NO_USER_ERR_CODE)
                {
                    if (!retried && RefreshO())
                    {
                        return await CreateSingleContact(mapiContact, folderID, isRoot, true);
                    }
                }

                // Any other MSAL error, a failed renewal, or a second failure after a retry sets
                // NetNotAvl.
                ConstantsDll.NetNotAvl = true;
                return new Microsoft.Graph.Models.Contact();
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(ex.Message + ConstantsDll.SIXTYNINE);
                return new Microsoft.Graph.Models.Contact();
            }
        }
        /// <summary>
        /// Posts an already built Graph event into calendar folderID of the target account through
        /// graphClientTar. It returns the created event, or a new empty Event with a null Id after
        /// a logged failure.
        /// </summary>
        public async Task<Microsoft.Graph.Models.Event> CreateEventInTarget(Microsoft.Graph.Models.Event event1, string folderID)
        {
            const string processMethodCall = ConstantsDll.SEVENTY;
            try
            {
                var result = await ConstantsDll.graphClientTar.Me.Calendars[folderID].Events.PostAsync(event1);
                return result;
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                // The event's Subject is added to the log line to identify which event failed.
                LogDll.WriteErrorLog(processMethodCall + exception + ConstantsDll.SEVENTYONE + event1.Subject);
            }
            return new Microsoft.Graph.Models.Event();
        }
        /// <summary>
        /// Finds or creates each "/"-separated folder of path in target_email's mailbox, the first
        /// one among the top-level folders (so "Inbox" or "Sent Items" is found by its display
        /// name), and returns the last one's id, or EMPTY on failure.
        /// </summary>
        public string CreateFolderOut(string path)
        {
            try
            {
                // The mailbox is that of target_email, reached through graphClient, so that
                // client's token must be allowed to access that user's folders.
                var folders = ConstantsDll.graphClient.Users[ConstantsDll.target_email].MailFolders;
                string id = null;
                // Empty segments are dropped, so "Inbox//Projects/" walks just Inbox and then
                // Projects. An empty path never enters the loop and returns EMPTY.
                foreach (string name in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                {
                    // The first segment lists the top-level folders, and each later one lists the
                    // children of the folder found or made for the previous segment. Up to 999
                    // folders are asked for per level, and only that one page is searched.
                    // GetAwaiter().GetResult() blocks until the call completes and rethrows its
                    // exception directly.
                    var list = (id == null ? folders.GetAsync(r => r.QueryParameters.Top = 999) : folders[id].ChildFolders.GetAsync(r => r.QueryParameters.Top = 999)).GetAwaiter().GetResult();
                    // The match ignores case, so "inbox" finds the folder shown as "Inbox".
                    MailFolder folder = list?.Value?.FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
                    MailFolder newFolder = new MailFolder { DisplayName = name };
                    // An existing folder's Id is reused. Otherwise the folder is created at the
                    // same level that was searched, and the new Id becomes the parent for the next
                    // segment.
                    id = folder?.Id ?? (id == null ? folders.PostAsync(newFolder) : folders[id].ChildFolders.PostAsync(newFolder)).GetAwaiter().GetResult().Id;
                }
                // After a non-empty path, id holds the Id of the last segment's folder.
                return id ?? ConstantsDll.EMPTY;
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + exception + " in ME.CreateFolderOut " + path);
            }
            return ConstantsDll.EMPTY;
        }
        /// <summary>
        /// Builds a Graph Message from a source mail: subject, HTML or plain body, sender, To, Cc,
        /// Bcc, Reply-To, its date as sent and received time, its attachments as file attachments
        /// and its linked resources (inline pictures) as inline file attachments with their content ids.
        /// </summary>
        public async Task<Message> mailMessageToMessage(Aspose.Email.MailMessage m)
        {
            // Maps every address in a collection to a Graph Recipient, keeping its display name,
            // and an empty collection gives an empty list.
            Func<Aspose.Email.MailAddressCollection, List<Recipient>> recipients = c => c.Select(a => new Recipient { EmailAddress = new EmailAddress { Address = a.Address, Name = a.DisplayName } }).ToList();
            // DateTime.MinValue stands for a missing date and becomes null. Any other value is
            // converted implicitly to a DateTimeOffset, with UTC values at offset zero and local
            // or unspecified values at the machine's local offset.
            DateTimeOffset? date = m.Date == DateTime.MinValue ? null : m.Date;
            Message message = new Message
            {
                Subject = m.Subject,
                Body = new ItemBody { ContentType = m.BodyHtml != null ? BodyType.Html : BodyType.Text, Content = m.BodyHtml ?? m.Body },
                From = m.From == null ? null : new Recipient { EmailAddress = new EmailAddress { Address = m.From.Address, Name = m.From.DisplayName } },
                ToRecipients = recipients(m.To),
                CcRecipients = recipients(m.CC),
                BccRecipients = recipients(m.Bcc),
                ReplyTo = recipients(m.ReplyTo),
                SentDateTime = date,
                ReceivedDateTime = date,
                Attachments = new List<Attachment>()
            };
            foreach (Aspose.Email.Attachment attachment in m.Attachments)
            {
                // Each attachment is saved whole into memory, and its bytes become the
                // FileAttachment content.
                MemoryStream ms = new MemoryStream();
                attachment.Save(ms);
                // The name comes from the attachment's Name and the type from its MIME media type.
                message.Attachments.Add(new FileAttachment { Name = attachment.Name, ContentType = attachment.ContentType.MediaType, ContentBytes = ms.ToArray() });
            }
            foreach (Aspose.Email.Attachment resource in m.LinkedResources)
            {
                MemoryStream ms = new MemoryStream();
                resource.Save(ms);
                // Linked resources are marked inline and keep their ContentId, so that cid:
                // references in the HTML body still point to them.
                message.Attachments.Add(new FileAttachment { Name = resource.Name, ContentType = resource.ContentType.MediaType, ContentBytes = ms.ToArray(), ContentId = resource.ContentId, IsInline = true });
            }
            return message;
        }
        /// <summary>
        /// Joins the addresses of a collection with ";".
        /// </summary>
        public string getaddressString(Aspose.Email.MailAddressCollection addresses)
        {
            return string.Join(";", addresses.Select(a => a.Address));
        }
        /// <summary>
        /// The contact's e-mail address as a Graph list; empty when there is none or when it is not
        /// an SMTP address.
        /// </summary>
        public List<EmailAddress> getEmailArray(string addressType, string emailAddress, string displayName)
        {
            List<EmailAddress> list = new List<EmailAddress>();
            // An address is kept when it is non-empty and its type is empty or equals SMTP in any
            // case. For example, an entry of type "EX" gives an empty list.
            if (!string.IsNullOrEmpty(emailAddress) && (string.IsNullOrEmpty(addressType) || addressType.Equals("SMTP", StringComparison.OrdinalIgnoreCase)))
            {
                list.Add(new EmailAddress { Address = emailAddress, Name = displayName });
            }
            return list;
        }
        /// <summary>
        /// The home numbers that are set.
        /// </summary>
        public List<string> getHomePhonesArray(string home, string home2)
        {
            // The order is kept, and for example a null first number with a second of "123" gives
            // a one-item list holding "123".
            return new[] { home, home2 }.Where(p => !string.IsNullOrEmpty(p)).ToList();
        }
        /// <summary>
        /// The contact's notes: its RTF body as plain text when useRtf is true, else its notes.
        /// </summary>
        public string getPersonalNotes(bool useRtf, Aspose.Email.Mapi.MapiContact contact)
        {
            // When useRtf is false, the notes field is returned as it stands, which may be null.
            if (!useRtf)
                return contact.PersonalInfo.Notes;
            // Removes the RTF header groups, which are the font table, color table, stylesheet,
            // info and "\*" destinations, allowing one level of nested braces inside them.
            string text = System.Text.RegularExpressions.Regex.Replace(contact.BodyRtf, @"\{\\(\*|fonttbl|colortbl|stylesheet|info)([^{}]|\{[^{}]*\})*\}", "");
            // A \par control word, with its optional space and line break, becomes "\n". A bare
            // line break in the RTF source becomes a space.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\\par\b ?(\r?\n)?|\r?\n", c => c.Value[0] == '\\' ? "\n" : " ");
            // Each \'hh escape becomes the character with that hexadecimal code, so \'e9 becomes
            // 'é'.
            text = System.Text.RegularExpressions.Regex.Replace(text, @"\\'([0-9a-fA-F]{2})", c => ((char)Convert.ToInt32(c.Groups[1].Value, 16)).ToString());
            // All remaining control words, with their optional numeric parameter and one trailing
            // space, are removed along with the braces, and the result is trimmed. For example,
            // "{\rtf1 Hello\par World}" becomes "Hello\nWorld".
            return System.Text.RegularExpressions.Regex.Replace(text, @"\\[a-zA-Z]+-?\d* ?|[{}]", "").Trim();
        }
        /// <summary>
        /// Shared by every instance and created on first use inside RenewSignIn.
        /// </summary>
        static IPublicClientApplication msalApp;
        /// <summary>
        /// Renews the source sign-in silently through MSAL and rebuilds graphClient; false when
        /// that cannot be done.
        /// </summary>
        public bool RefreshO()
        {
            // Returns false without changing anything when no renewed token is available.
            AuthenticationResult renewed = RenewSignIn(ConstantsDll.result);
            if (renewed == null)
                return false;
            // The new token is stored before CreateMSGraphObj runs, because that method reads
            // ConstantsDll.result. Reversing the two steps would rebuild graphClient with the old
            // token.
            ConstantsDll.result = renewed;
            CreateMSGraphObj();
            return true;
        }
        /// <summary>
        /// Renews the target sign-in silently and rebuilds graphClientTar and clientTar; false when
        /// that cannot be done.
        /// </summary>
        public bool RefreshOTar()
        {
            // Returns false and leaves the target clients untouched when the renewal fails.
            AuthenticationResult renewed = RenewSignIn(ConstantsDll.resultTar);
            if (renewed == null)
                return false;
            // The token is stored first, because CreateMSGraphObjTar reads resultTar when it
            // rebuilds graphClientTar.
            ConstantsDll.resultTar = renewed;
            CreateMSGraphObjTar();
            // The Aspose client is rebuilt from the same renewed token, so
            // FindCalendarFolderAspose and CreateCandendarFolderAspose use it on their retry.
            ConstantsDll.clientTar = Aspose.Email.Clients.Graph.GraphClient.GetClient(renewed.AccessToken, ConstantsDll.GRAPHURL, ConstantsDll.target_email);
            return true;
        }
        /// <summary>
        /// A new token for the account of last from the MSAL cache, or null when there is no such
        /// account or MSAL cannot renew it without the user.
        /// </summary>
        AuthenticationResult RenewSignIn(AuthenticationResult last)
        {
            try
            {
                // The MSAL app is built only once, from ConstantsDll.clientId, and reused on every
                // later renewal.
                msalApp ??= PublicClientApplicationBuilder.Create(ConstantsDll.clientId).Build();
                // The cached account is picked by the home account identifier of the previous
                // result's account. If no cached account matches, nothing can be renewed.
                IAccount account = msalApp.GetAccountsAsync().GetAwaiter().GetResult().FirstOrDefault(a => a.HomeAccountId?.Identifier == last?.Account?.HomeAccountId?.Identifier);
                if (account == null)
                    return null;
                // The same scopes as the previous token are requested. When MSAL needs user
                // interaction it throws, and the catch turns that into null.
                return msalApp.AcquireTokenSilent(last.Scopes, account).ExecuteAsync().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                string exception = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + exception + " in ME.RenewSignIn");
            }
            return null;
        }
        /// <summary>
        /// True for the OData error codes of a missing, expired or refused sign-in.
        /// </summary>
        public bool IsAuthODataError(string errorCode)
        {
            // A case-insensitive substring test, so "InvalidAuthenticationToken" and
            // "ErrorAccessDenied" both count, while "" does not. The callers pass "" in place of a
            // null code.
            return errorCode.Contains("auth", StringComparison.OrdinalIgnoreCase) || errorCode.Contains("token", StringComparison.OrdinalIgnoreCase) || errorCode.Contains("denied", StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// True when the failure came from the connection rather than from the service.
        /// </summary>
        public bool IsNetworkRelated(Microsoft.Graph.ServiceException ex)
        {
            // The whole inner-exception chain is walked, so a socket error that is wrapped several
            // levels deep is still found.
            for (Exception e = ex.InnerException; e != null; e = e.InnerException)
            {
                if (e is HttpRequestException || e is System.Net.Sockets.SocketException || e is IOException || e is TimeoutException)
                    return true;
            }
            // With no connection-type cause, the method returns true only for the HTTP status
            // codes 408 (request timeout) and 504 (gateway timeout).
            return ex.ResponseStatusCode == 408 || ex.ResponseStatusCode == 504;
        }
    }
}
