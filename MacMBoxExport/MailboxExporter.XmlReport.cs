/*
 * Builds an XML report for one mail message. It copies a header template over the target file,
 * edits the template text in memory and writes the result back. CreateXMLFile runs a fixed series
 * of sections over one shared string: attachments, body, CC, From, To, subject, two delivery-time
 * slots and message time. Each section finds its placeholder markers with IndexOf and splices
 * generated markup in at that spot. Attachments are saved to disk through GetAttachmentPath, which
 * keeps each saved file inside the message's attachment folder. Each section has its own try/catch
 * that logs and moves on, so a failed section leaves its placeholders untouched while later
 * sections still run.
 */
using System;
using System.IO;
using Aspose.Words;
using Aspose.Email.Mime;
using System.Text;
using Aspose.Email.Mapi;
using Aspose.Email;
using System.Collections.Generic;
using System.Security;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// The two parameters are forms of the same message. Addresses, attachment names and the
        /// message date come from mailMessage. Body, subject, delivery time and the body-referenced
        /// attachments come from mapiMessage. strXMLPath is overwritten, and strFolderPath is the
        /// parent of the per-message attachment folder. Every exception is caught and logged here,
        /// so callers never see a failure.
        /// </summary>
        public void CreateXMLFile(Aspose.Email.MailMessage mailMessage, Aspose.Email.Mapi.MapiMessage mapiMessage, string strXMLPath, string strFolderPath, string DFP)
        {
           
           
            try
            {

                // The template is copied with overwrite, so an existing report at strXMLPath is
                // replaced. If the outer try fails after this copy, the file stays as the unedited
                // template.
                File.Copy(Common.rampath + "Templates/" + @"MSG Header.xml", strXMLPath, true);				
                byte[] createdfilebytes = File.ReadAllBytes(strXMLPath);
                // Encoding.UTF8.GetString keeps a leading byte-order mark as a U+FEFF character.
                // GetBytes at the end re-encodes it, so a template BOM survives into the output.
                string createdfiledata = System.Text.Encoding.UTF8.GetString(createdfilebytes);



                #region Atachment_Header

                try
                {

                    string strxmlAttach = string.Empty;

                    // Path.GetFileName drops everything up to the last directory separator in the
                    // subject, so a subject "a/b" yields "b_" plus a GUID plus ".msg". The GUID
                    // keeps folders apart for messages with equal subjects. Despite the suffix,
                    // this name is used as a folder.
                    string sourceMailPath = Path.GetFileName(mailMessage.Subject + "_" + Guid.NewGuid().ToString() + ".msg");
                    string destinationFolder = strFolderPath + "/" + sourceMailPath;



                    // When neither form reports an attachment, no folder is created, strxmlAttach
                    // stays empty and the template's attachment placeholder is left as it is.
                    if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
                    {

                        #region Create Folder Attachment
                        if (!Directory.Exists(destinationFolder))
                        {
                            Directory.CreateDirectory(destinationFolder);
                        }
                        #endregion

                        #region Path Folder Content


                        try
                        {
                            // Opens the attachment block with a CDATA link made of
                            // Xml.ContentFolder, the folder name and "/.html". Each saved
                            // attachment's element is then appended after this link.
                            strxmlAttach = "<![CDATA[" + Xml.ContentFolder + sourceMailPath + "/" + @".html" + "]]>";
                        }
                        catch (Exception ex)
                        {
                            String message = String.Format("Error", ex);
                            LogDll.WriteErrorLog("[Export Email -> CreateAttachMapiFile] >> " + message + " [End]");
                        }

                        #endregion


                        #region Create Attachment in Folder

                        // A MAPI attachment is handled only when its DisplayName occurs in the
                        // HTML body, which selects attachments the body refers to by name. Every
                        // other MAPI attachment is skipped in this loop.
                        foreach (MapiAttachment attachment in mapiMessage.Attachments)
                        {
                            if (mapiMessage.BodyHtml.Contains(attachment.DisplayName))
                            {
                                try
                                {
                                    //Get Content Id

                                    string conUID = string.Empty;
                                    try
                                    {
                                        // PR_ATTACH_CONTENT_ID wins when both tags exist; the _W
                                        // tag is read only when the first is absent. If reading
                                        // fails, conUID stays empty and the entry is built without
                                        // a content-ID slot.
                                        if (attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) ||
                                            attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W))
                                        {
                                            conUID = attachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID)
                                                            ? attachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString()
                                                            : attachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string message = String.Format("Error", ex);
                                        LogDll.WriteErrorLog("[Export Email-> CreateAttachMapiFile] >> " + message + " [ContentID]");
                                    }


                                    //Get Attachment Info
                                    string fileName = string.Empty;
                                    // The name is the first non-null of LongFileName, DisplayName
                                    // and FileName. If all three are null, it stays empty.
                                    if (attachment.LongFileName != null)
                                    {
                                        fileName = attachment.LongFileName;
                                    }
                                    else if (attachment.DisplayName != null)
                                    {
                                        fileName = attachment.DisplayName;
                                    }
                                    else if (attachment.FileName != null)
                                    {
                                        fileName = attachment.FileName;
                                    }

                                    //Create Source Path
                                    string sourceAttachPath = GetAttachmentPath(destinationFolder, fileName);

                                    // If GetAttachmentPath above throws, or this save fails, the
                                    // catch below logs it and the loop continues with the next
                                    // attachment.
                                    attachment.Save((sourceAttachPath));

                                    //Create XML Attachment
                                    if (File.Exists(sourceAttachPath))
                                    {
                                        // The entry is built only for a file that really reached
                                        // disk. The size is the saved file's byte length, not a
                                        // size stored in the message.
                                        FileInfo finfo = new FileInfo(sourceAttachPath);
                                        long fsize = finfo.Length;
                                        string fmodf = SecurityElement.Escape(fileName) + " / ";
                                        string fext = string.Empty;

                                        // Falls back to the text after the last dot of the chosen
                                        // name. For example, "report.final.pdf" gives "pdf", and a
                                        // name with no dot gives an empty extension.
                                        if (attachment.Extension != null)
                                        {
                                            fext = attachment.Extension;
                                        }
                                        else
                                        {
                                            int index = fileName.LastIndexOf(".");
                                            if (index != -1)
                                            {
                                                fext = fileName.Substring(index + 1);
                                            }
                                        }
                                        // The slots run: escaped name, raw byte count, extension,
                                        // formatted size, optional content ID, MIME tag, escaped
                                        // name and escaped save path. The slots are joined by " /
                                        // ".
                                        fmodf = fmodf + "<b>" + fsize + "</b>" + " / " + SecurityElement.Escape(fext) + " / ";


                                        // "n0" groups digits with the current culture's separator
                                        // and no decimals. For example, 1234567 becomes
                                        // "1,234,567" under an English culture.
                                        string fsizestr = fsize.ToString("n0");
                                        fmodf = fmodf + "<b>" + fsizestr + "</b>" + " / ";

                                        // The content-ID slot appears only when an ID was found,
                                        // so MAPI entries can differ by one slot.
                                        if (conUID.Length > 0)
                                        {
                                            fmodf = fmodf + "<b>" + conUID + "</b>" + " / ";
                                        }

                                        fmodf = fmodf + "<b>" + attachment.MimeTag + "</b>" + " / ";
                                        fmodf = fmodf + "<b>" + SecurityElement.Escape(fileName) + "</b>" + " / ";
                                        fmodf = fmodf + "<b>" + SecurityElement.Escape(sourceAttachPath) + "</b>";


                                        string sourceAttachPathXml = string.Empty;

                                        // Cuts Xml.ContentFolder.Length characters out of the save
                                        // path, starting at the offset given by
                                        // Common.PstCompanyName.Length. This derives the FilePath
                                        // attribute from the full path. It throws, and skips the
                                        // entry, if the path is shorter than that span.
                                        sourceAttachPathXml = sourceAttachPath.Remove
                                                              (Common.PstCompanyName.Length, Xml.ContentFolder.Length);


                                        // Backslashes become forward slashes, so the attribute
                                        // uses one separator style whatever the platform produced.
                                        sourceAttachPathXml = sourceAttachPathXml.Replace(@"\", "/");

                                        // The FilePath attribute and every escaped part are
                                        // XML-escaped. The whole description is wrapped in <b>
                                        // inside an AttachentFolder element appended to the
                                        // running block.
                                        string newcotent = "<AttachentFolder FilePath= " + "\"" + SecurityElement.Escape(sourceAttachPathXml) + "\"" + ">"
                                                            + "<b>" + fmodf + "</b>" +
                                                            "</AttachentFolder>";


                                        strxmlAttach = strxmlAttach + newcotent;

                                    }

                                }
                                catch (Exception ex)
                                {
                                    String message = String.Format("Error", ex);
                                    LogDll.WriteErrorLog("[Export Email -> CreateAttachMapiFile] >> " + message + " [Embbeded]");
                                }
                            }
                        }

                        #endregion 


                        #region Add Normal Attachment

                        // Every MailMessage attachment is saved and listed, with no body-reference
                        // filter. A file name occurring in both collections therefore resolves to
                        // the same path, and the later save replaces the earlier file.
                        foreach (Aspose.Email.Attachment attachment in mailMessage.Attachments)
                        {
                            try
                            {
                                string sourceAttachPath = GetAttachmentPath(destinationFolder, attachment.Name);

                                attachment.Save(sourceAttachPath);

                                //Create XML Attachment
                                if (File.Exists(sourceAttachPath))
                                {
                                    FileInfo finfo = new FileInfo(sourceAttachPath);
                                    long fsize = finfo.Length;
                                    // Unlike the MAPI branch, the description here starts with the
                                    // escaped content type instead of the file name.
                                    string fmodf = SecurityElement.Escape(attachment.ContentType.ToString()) + " / ";
                                    string fext = string.Empty;

                                    // The extension comes only from Name, using the same last-dot
                                    // rule as above.
                                    int index = attachment.Name.LastIndexOf(".");
                                    if (index != -1)
                                    {
                                        fext = attachment.Name.Substring(index + 1);
                                    }

                                    fmodf = fmodf + "<b>" + fsize + "</b>" + " / " + SecurityElement.Escape(fext) + " / ";

                                    string fsizestr = fsize.ToString("n0");
                                    fmodf = fmodf + "<b>" + fsizestr + "</b>" + " / ";

                                    // The media type takes the slot the MAPI branch gives to the
                                    // MIME tag. The escaped Name is then written into both of the
                                    // next two slots, before the save path.
                                    fmodf = fmodf + "<b>" + attachment.ContentType.MediaType.ToString() + "</b>" + " / ";
                                    fmodf = fmodf + "<b>" + SecurityElement.Escape(attachment.Name) + "</b>" + " / ";
                                    fmodf = fmodf + "<b>" + SecurityElement.Escape(attachment.Name) + "</b>" + " / ";
                                    fmodf = fmodf + "<b>" + SecurityElement.Escape(sourceAttachPath) + "</b>";


                                    string sourceAttachPathXml = string.Empty;

                                    sourceAttachPathXml = sourceAttachPath.Remove
                                                          (Common.PstCompanyName.Length, Xml.ContentFolder.Length);

                                    sourceAttachPathXml = sourceAttachPathXml.Replace(@"\", "/");

                                    string newcotent = "<AttachentFolder FilePath= " + "\"" + SecurityElement.Escape(sourceAttachPathXml) + "\"" + ">"
                                                        + "<b>" + fmodf + "</b>" +
                                                        "</AttachentFolder>";


                                    strxmlAttach = strxmlAttach + newcotent;

                                }
                            }
                            catch (Exception ex)
                            {
                                String message = String.Format("Error", ex);
                                LogDll.WriteErrorLog("[Export Email -> CreateAttachMapiFile] >> " + message + " [Normal]");
                            }

                           
                        }


                        #endregion 


                        // The closing marker ends the block, which is inserted just before
                        // "<b>ATTACHMENT NAME</b>". If that text is missing, Insert at index -1
                        // throws and the catch below logs it. In that case the files remain saved
                        // but are not listed.
                        if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
                        {
                            strxmlAttach = strxmlAttach + "</![CDATA[ATTACHMENT NAME]]>";
                            string searchTextXml = "<b>ATTACHMENT NAME</b>";
                            int indexAttch = createdfiledata.IndexOf(searchTextXml);
                            createdfiledata = createdfiledata.Insert(indexAttch, strxmlAttach);
                        }
                    }
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateAttachMapiFile] >> " + message + " [End]");
                }

                #endregion


                #region Body

                try
                {

                    string findStrStart = string.Empty;
                    string findStrLast = string.Empty;
                    // The placeholder pair depends on the MAPI body type. HTML bodies replace the
                    // span from "<b>BODY HTML</b>" to the BODY HTML CDATA marker; any other type
                    // uses the BODY/BODY RARE pair.
                    if (mapiMessage.BodyType == BodyContentType.Html)
                    {
                        findStrStart = "<b>BODY HTML</b>";
                        findStrLast = "<![CDATA[BODY HTML]]>";
                    }
                    else
                    {
                        findStrStart = "<b>BODY</b>";
                        findStrLast = "<![CDATA[BODY RARE]]>";
                    }


                    int indexBodyStart = createdfiledata.IndexOf(findStrStart);

                    // The end marker is searched only from the start marker onward. The removed
                    // span runs from the start marker through the end of the end marker; for
                    // example, start 100 and end marker at 150 with length 21 removes 71
                    // characters. A missing start marker gives -1, which makes this IndexOf throw
                    // and skips the section.
                    int indexBodylast = createdfiledata.IndexOf(findStrLast, indexBodyStart);
                    indexBodylast += findStrLast.Length;
                    createdfiledata = createdfiledata.Remove(indexBodyStart, indexBodylast - indexBodyStart);


                    string bodyRTF = string.Empty;
                    string body = string.Empty;
                    // Picks the HTML or plain body to match the marker pair chosen above, so the
                    // inserted text fits the removed placeholder.
                    if (mapiMessage.BodyType == BodyContentType.Html)
                    {
                        body = mapiMessage.BodyHtml;

                    }
                    else
                    {
                        body = mapiMessage.Body;
                    }

                    // The double-encoded apostrophe is collapsed first so that the next replace
                    // also turns it into "&apos;". Swapping these two lines would leave "&#39;" in
                    // the output.
                    body = body.Replace("&#38;#39;", "&#39;");
                    body = body.Replace("&#39;", "&apos;");

                    //Replace Unexpected Character which could not convert to XML
                    body = body.Replace("]]>", "]]&gt;");


                    //Adding Body Content to Column
                    bodyRTF = "<![CDATA[BODY RARE]]>" + body + findStrLast;

                    // Goes back where the removed span began. The text always opens with the BODY
                    // RARE marker and closes with the marker chosen above, so an HTML body is
                    // framed by BODY RARE and BODY HTML.
                    createdfiledata = createdfiledata.Insert(indexBodyStart, bodyRTF);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [Body]");
                }

                #endregion Body


                #region CC Newy
                try
                {
                    string strccbcc = string.Empty;
                    // The MailAddressList wrapper is opened and closed only for a non-empty CC
                    // list, so no CC means no insertion at all.
                    if (mailMessage.CC.Count > 0)
                    {
                        strccbcc = "<MailAddressList Type=" + "\"" + "CC" + "\"" + ">";
                    }
                    for (int ceeIndex = 0; ceeIndex < mailMessage.CC.Count; ceeIndex++)
                    {
                        string UserCC = mailMessage.CC[ceeIndex].User;
                        string EmailCC = mailMessage.CC[ceeIndex].Address;
                        // Each address becomes a MailAddress element holding name and address in
                        // CDATA with <b>. Each is followed by a CC marker copy.
                        strccbcc = strccbcc + "<MailAddress>";
                        strccbcc = strccbcc + "<MailAddressName>" + "<![CDATA[" + "<b>" +
                                         UserCC + "</b>" + "]]>" + "</MailAddressName> ";
                        strccbcc = strccbcc + "<MailAddressEMail>" + "<![CDATA[" + "<b>" +
                                         EmailCC + "</b>" + "]]>" + "</MailAddressEMail>";
                        strccbcc = strccbcc + "</MailAddress>";
                        strccbcc = strccbcc + "<![CDATA[ CC ]]>";

                    }
                    if (mailMessage.CC.Count > 0)
                    {
                        strccbcc = strccbcc + "</MailAddressList>";
                    }
                    if (mailMessage.CC.Count > 0 && strccbcc.Length > 0)
                    {
                        string searchTextXml = "<![CDATA[ CC ]]>";
                        int indexAttach = createdfiledata.IndexOf(searchTextXml);
                        // The CC list goes in before the template's CC marker, and that marker is
                        // kept after the inserted list. The From and To sections instead delete
                        // their marker first.
                        createdfiledata = createdfiledata.Insert(indexAttach, strccbcc);
                    }
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [CC]");
                }
                #endregion Cc


                #region Sender Newy
                try
                {

                    string findStr = "<![CDATA[ SENDER DISPLAY NAME ]]>";
                    int indexFromStart = createdfiledata.IndexOf(findStr);

                    // Searching from the start index finds the same occurrence, so only the marker
                    // itself is removed. Each inserted entry writes a marker back. With an empty
                    // From list, only the empty wrapper is inserted and no marker remains.
                    int indexFrmlast = createdfiledata.IndexOf(findStr, indexFromStart);
                    indexFrmlast += findStr.Length;
                    createdfiledata = createdfiledata.Remove(indexFromStart, indexFrmlast - indexFromStart);



                    string strfrom = "<MailAddressList Type=" + "\"" + "From" + "\"" + ">";
                    // Every From address gets the same element shape as the CC entries, each
                    // followed by a sender marker.
                    for (int i = 0; i < mailMessage.From.Count; i++)
                    {
                        string userFrm = mailMessage.From[i].User;
                        string EmailFrm = mailMessage.From[i].Address;
                        strfrom = strfrom + "<MailAddress>";
                        strfrom = strfrom + "<MailAddressName>" + "<![CDATA[" + "<b>" +
                                         userFrm + "</b>" + "]]>" + "</MailAddressName> ";
                        strfrom = strfrom + "<MailAddressEMail>" + "<![CDATA[" + "<b>" +
                                         EmailFrm + "</b>" + "]]>" + "</MailAddressEMail>";
                        strfrom = strfrom + "</MailAddress>";
                        strfrom = strfrom + "<![CDATA[ SENDER DISPLAY NAME ]]>";
                    }
                    strfrom = strfrom + "</MailAddressList>";
                    createdfiledata = createdfiledata.Insert(indexFromStart, strfrom);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [From]");
                }
                #endregion Sender


                #region To


                try
                {


                    string findStr = "<![CDATA[ TO ]]>";
                    int indexToStart = createdfiledata.IndexOf(findStr);

                    // As with the sender, the removed span is just the TO marker. Each address
                    // restores one copy, and an empty To list leaves only an empty
                    // MailAddressList.
                    int indextolast = createdfiledata.IndexOf(findStr, indexToStart);
                    indextolast += findStr.Length;
                    createdfiledata = createdfiledata.Remove(indexToStart, indextolast - indexToStart);


                    string strTo = "<MailAddressList Type=" + "\"" + "To" + "\"" + ">";
                    for (int i = 0; i < mailMessage.To.Count; i++)
                    {
                        string userTo = mailMessage.To[i].User;
                        string EmailTo = mailMessage.To[i].Address;
                        strTo = strTo + "<MailAddress>";
                        strTo = strTo + "<MailAddressName>" + "<![CDATA[" + "<b>" +
                                         userTo + "</b>" + "]]>" + "</MailAddressName> ";
                        strTo = strTo + "<MailAddressEMail>" + "<![CDATA[" + "<b>" +
                                         EmailTo + "</b>" + "]]>" + "</MailAddressEMail>";
                        strTo = strTo + "</MailAddress>";
                        strTo = strTo + "<![CDATA[ TO ]]>";
                    }
                    strTo = strTo + "</MailAddressList>";
                    createdfiledata = createdfiledata.Insert(indexToStart, strTo);


                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [To]");
                }
                #endregion To


                #region Subject


                try
                {

                    string findStrStart = "<![CDATA[ SUBJECT ]]>";
                    string findStrLast = "</![CDATA[ SUBJECT ]]>";

                    int indexSUbStart = createdfiledata.IndexOf(findStrStart);

                    // Removes the subject from its opening marker through its closing marker. Both
                    // markers are written back around the new value.
                    int indexSUblast = createdfiledata.IndexOf(findStrLast, indexSUbStart);
                    indexSUblast += findStrLast.Length;
                    createdfiledata = createdfiledata.Remove(indexSUbStart, indexSUblast - indexSUbStart);


                    string strSUB = string.Empty;
                    // The subject comes from mapiMessage, while the folder name above used
                    // mailMessage.Subject.
                    strSUB = findStrStart + "<![CDATA[" + "<b>" + mapiMessage.Subject + "</b>" + findStrLast;

                    createdfiledata = createdfiledata.Insert(indexSUbStart, strSUB);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [SUB]");

                }

                #endregion SUbject


                #region Delivery Time Date

                try
                {




                    string findStrStart1 = "<![CDATA[ DELIVERY TIME DATE ]]>";
                    string findStrLast1 = "</![CDATA[ DELIVERY TIME DATE ]]>";
                    int indexDSStart1 = createdfiledata.IndexOf(findStrStart1);

                    int indexDSlast1 = createdfiledata.IndexOf(findStrLast1, indexDSStart1);
                    indexDSlast1 += findStrLast1.Length;
                    createdfiledata = createdfiledata.Remove(indexDSStart1, indexDSlast1 - indexDSStart1);


                    string strDS1 = string.Empty;
                    // Each date part is closed with the end marker and the next part opened with
                    // the start marker. The parts are year, month, day, hour, minute and second.
                    // Parts are not zero-padded: hour 9 and minute 5 appear as "9" and "5".
                    string strDateTime1 = mapiMessage.DeliveryTime.Year.ToString() +
                                    findStrLast1 + findStrStart1 + mapiMessage.DeliveryTime.Month.ToString() + findStrLast1 +
                                    findStrStart1 + mapiMessage.DeliveryTime.Day.ToString() + findStrLast1 + findStrStart1 +
                                    mapiMessage.DeliveryTime.Hour.ToString() + findStrLast1 +
                                    findStrStart1 + mapiMessage.DeliveryTime.Minute.ToString() + findStrLast1 + findStrStart1 + mapiMessage.DeliveryTime.Second.ToString() + findStrLast1;

                    // The whole series sits inside one opening marker and a CDATA-with-<b> prefix.
                    // The closing "</b>" and a final end marker come after the last part's own end
                    // marker.
                    strDS1 = findStrStart1 + "<![CDATA[" + "<b>" + strDateTime1 + "</b>" + findStrLast1;

                    createdfiledata = createdfiledata.Insert(indexDSStart1, strDS1);
                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [DS_DATE_TIME]");

                }

                #endregion Delivery Time Date


                #region Delivery Time

                try
                {

                    // The same DeliveryTime is written again under a separate DELIVERY TIME marker
                    // pair, with the identical part-by-part layout. Each pair is found and
                    // replaced on its own, so a missing pair skips only its section.
                    string findStrStart = "<![CDATA[ DELIVERY TIME ]]>";
                    string findStrLast = "</![CDATA[ DELIVERY TIME ]]>";
                    int indexDSStart = createdfiledata.IndexOf(findStrStart);

                    int indexDSlast = createdfiledata.IndexOf(findStrLast, indexDSStart);
                    indexDSlast += findStrLast.Length;
                    createdfiledata = createdfiledata.Remove(indexDSStart, indexDSlast - indexDSStart);


                    string strDS = string.Empty;

                    //Delivery Time
                    string strDateTime = mapiMessage.DeliveryTime.Year.ToString() +
                                    findStrLast + findStrStart + mapiMessage.DeliveryTime.Month.ToString() + findStrLast +
                                    findStrStart + mapiMessage.DeliveryTime.Day.ToString() + findStrLast + findStrStart +
                                    mapiMessage.DeliveryTime.Hour.ToString() + findStrLast +
                                    findStrStart + mapiMessage.DeliveryTime.Minute.ToString() + findStrLast + findStrStart + mapiMessage.DeliveryTime.Second.ToString() + findStrLast;

                    strDS = findStrStart + "<![CDATA[" + "<b>" + strDateTime + "</b>" + findStrLast;

                    createdfiledata = createdfiledata.Insert(indexDSStart, strDS);

                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [DS_TIME]");
                }

                #endregion Delivery Time


                #region Message Time

                try
                {

                    string findStrStart2 = "<![CDATA[ MESSAGE TIME ]]>";
                    string findStrLast2 = "</![CDATA[ MESSAGE TIME ]]>";
                    int indexMTStart2 = createdfiledata.IndexOf(findStrStart2);

                    int indexMTlast2 = createdfiledata.IndexOf(findStrLast2, indexMTStart2);
                    indexMTlast2 += findStrLast2.Length;
                    createdfiledata = createdfiledata.Remove(indexMTStart2, indexMTlast2 - indexMTStart2);


                    string strMt = string.Empty;
                    // The message's own time, the date it carries.
                    DateTime currMessageDate = mailMessage.Date;
                    // Uses the same part-by-part layout as the delivery time, but takes its values
                    // from mailMessage.Date.
                    string strDateTime = currMessageDate.Year.ToString() +
                                        findStrLast2 + findStrStart2 + currMessageDate.Month.ToString() + findStrLast2 +
                                        findStrStart2 + currMessageDate.Day.ToString() + findStrLast2 + findStrStart2 +
                                        currMessageDate.Hour.ToString() + findStrLast2 +
                                        findStrStart2 + currMessageDate.Minute.ToString() + findStrLast2 + findStrStart2 + currMessageDate.Second.ToString() + findStrLast2;
                    strMt = findStrStart2 + "<![CDATA[" + "<b>" + strDateTime + "</b>" + findStrLast2;

                    createdfiledata = createdfiledata.Insert(indexMTStart2, strMt);


                }
                catch (Exception ex)
                {
                    String message = String.Format("Error", ex);
                    LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [MS_TIME]");
                }

                #endregion Message Time

                // Written only after every section has run, whether or not each one succeeded.
                // Until this line, the file on disk is still the plain template copy.
                File.WriteAllBytes(strXMLPath, Encoding.UTF8.GetBytes(createdfiledata));

            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-section handlers: the template copy,
                // the read and decode, or this final write.
                String message = String.Format("Error {0}", ex);
                LogDll.WriteErrorLog("[Export Email-> CreateXMLFile] >> " + message + " [End]");
            }
        }

        /// <summary>
        /// Returns the path where an attachment named name is saved inside folder. It throws
        /// IOException when that path would resolve outside the folder.
        /// </summary>
        private static string GetAttachmentPath(string folder, string name)
        {
            // Only the last path component of name is kept, so "../x.txt" becomes folder +
            // "/x.txt".
            string path = folder + "/" + Path.GetFileName(name);
            // The trailing separator is added so a sibling sharing a prefix does not count as
            // inside. For example, with folder "out/a", the path "out/ab/x" does not start with
            // "out/a/".
            string root = Path.GetFullPath(folder).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            // The comparison ignores case, so a difference only in letter case still counts as
            // inside the folder.
            if (!Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                // Both callers catch this per attachment, log it and continue with the remaining
                // attachments.
                throw new IOException("Attachment name does not denote a file in the attachment folder.");
            }
            return path;
        }
    }
}
