/*
 * Handles network-loss recovery, converting Microsoft Graph messages into Aspose mail messages,
 * and saving them to disk, plus two small window helpers. RetryUntilNetworkRestoredAsync posts
 * ShowInternetLostPopup to the main thread, waits, and then probes with IsNetworkAvailableAsync.
 * The popup records the user's choice in the shared NetNotAvlRes field, which the loop reads after
 * each probe. MessageToMessage fills a MailMessage from a Graph Message, and SaveMessage then
 * writes it as EML under a folder on the desktop, with ToFileNamePart turning the subject into a
 * usable file name.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.IO;

using Foundation;
using AppKit;

using Microsoft.Graph.Models;

using Aspose.Email;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        /// <summary>
        /// Shows the prompt and probes the network up to 10 times, about 13 seconds apart, so the
        /// wait is bounded near two minutes plus probe time. Cancel in the prompt ends the wait.
        /// Returns true only if a probe succeeded.
        /// </summary>
        private async Task<bool> RetryUntilNetworkRestoredAsync()
        {
            bool networkBack = false;
            int retries = 10;
            int attempt = 0;

            while (attempt < retries)
            {
                try
                {
                    // This is reset before every prompt so a Cancel from an earlier round cannot
                    // end the loop. The popup closes itself after 10 seconds, which is inside the
                    // 13-second delay, so the check below normally sees this round's answer.
                    NetNotAvlRes = 0;
                    BeginInvokeOnMainThread(() => 
                    {
                        ShowInternetLostPopup();
                    });
                    // Wait for 13 seconds
                    await Task.Delay(TimeSpan.FromSeconds(13));

                    // Check network availability
                    networkBack = await IsNetworkAvailableAsync();

                    // The probe result is checked before the cancel flag, so a successful probe
                    // wins even if Cancel was pressed in the same round.
                    if (networkBack)
                    {
                        ConstantsDll.NetNotAvl = false;
                        break; // Exit loop once connected
                    }
                    if (NetNotAvlRes == 2)
                    {
                        break; // The user cancelled
                    }
                }
                catch
                {
                    // Ignore errors in this loop
                    // Network not available, continue retrying
                }

                // Rounds that threw an exception still count toward the 10 attempts.
                attempt++;
            }

            // This is false when the retries run out, when the user cancels, or when the last
            // probe failed.
            return networkBack;
        }

        public void ShowInternetLostPopup()
        {
            try
            {
                NSAlert alert = new NSAlert
                {
                    Icon = NSImage.ImageNamed(NSImageName.Network),
                    AlertStyle = NSAlertStyle.Warning,

                    MessageText = ConstantsDll.ONEONESIX,
                    InformativeText = ConstantsDll.ONEONESEVEN
                };

                alert.AddButton("Retry");   // default button
                alert.AddButton("Cancel");     // second button

                // The timer fires once, on a thread-pool thread, because AutoReset is false. That
                // is why the close is marshalled back to the main thread. StopModal is what makes
                // RunModal below return.
                System.Timers.Timer inetlosttimer = new System.Timers.Timer(10000);
                inetlosttimer.AutoReset = false;
                inetlosttimer.Elapsed += (sender, e) =>
                {
                    NSApplication.SharedApplication.InvokeOnMainThread(() =>
                    {
                        // Close alert automatically and stop blocking
                        NSApplication.SharedApplication.StopModal();
                        alert.Window?.Close();
                    });
                };
                inetlosttimer.Start();

                // Show as MODAL
                nint result = alert.RunModal();

                // Stopping the timer once RunModal has returned keeps a timer that has not fired
                // from closing anything later.
                inetlosttimer.Stop();
                inetlosttimer.Dispose();

                // 1000 is the first added button, Retry, and 1001 the second, Cancel. A
                // timer-forced close leaves 0, so an unattended prompt keeps the retries going.
                if (result == 1000)
                {
                    // The shown retry loop only tests for 2, so Retry behaves like a timeout: the
                    // loop goes on after its delay.
                    NetNotAvlRes = 1;
                }
                else if (result == 1001)
                {
                    NetNotAvlRes = 2;
                }
            }
            catch
            {

            }
        }
        private static async Task<bool> IsNetworkAvailableAsync()
        {
            try
            {
                // Each probe is limited to 5 seconds. A timeout or any other exception falls
                // through to the catch and counts as no network.
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                var response = await client.GetAsync(ConstantsDll.MSNURL);
                return response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }

        public void SaveMessage(MailMessage mailMessage)
        {
            //we got our eml mapped to mailmessage now we can save it
            string strFileName;
            // The target folder is built by joining the desktop path, the product constants and
            // IMAPDestPath. CreateDirectory below also creates any missing parent folders.
            strFileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify) + ConstantsDll.TEN +
                                                            ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR +
                                            ConstantsDll.TEN + IMAPDestPath;
            if (!System.IO.Directory.Exists(strFileName))
            {
                System.IO.Directory.CreateDirectory(strFileName);
            }
            // A null or empty subject passes through unchanged. Concatenation treats null as
            // empty, so the name is then just the suffix constant.
            string subjectPart = ToFileNamePart(mailMessage.Subject);
            strFileName = strFileName + ConstantsDll.TEN + subjectPart + ConstantsDll.FIVETHREE;
            int gcurfilecnt = 1;
            // The full path is rebuilt on each pass because strFileName was overwritten. For
            // example, if subject plus FIVETHREE exists, the loop tries subject, NINE, "1",
            // FIVETHREE, then "2", and so on until a name is free.
            while (System.IO.File.Exists(strFileName))
            {
                strFileName = Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify) + ConstantsDll.TEN +
                                                            ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR +
                                            ConstantsDll.TEN + IMAPDestPath;
                strFileName = strFileName + ConstantsDll.TEN + subjectPart + ConstantsDll.NINE + gcurfilecnt.ToString() + ConstantsDll.FIVETHREE;
                gcurfilecnt += 1;
            }
            mailMessage.Save(strFileName, SaveOptions.DefaultEml);
        }

        /// <summary>
        /// Each invalid file-name character and both directory separators are replaced by '_', and
        /// the length is kept. For example, "Q1/Q2" becomes "Q1_Q2".
        /// </summary>
        private static string ToFileNamePart(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return subject;
            }
            char[] invalid = Path.GetInvalidFileNameChars();
            char[] chars = subject.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0 ||
                    chars[i] == Path.DirectorySeparatorChar ||
                    chars[i] == Path.AltDirectorySeparatorChar)
                {
                    chars[i] = '_';
                }
            }
            return new string(chars);
        }

        /// <summary>
        /// This expects Body, From, the four recipient collections and Attachments to be non-null,
        /// because each is dereferenced directly. It always returns true, and any exception
        /// propagates to the caller.
        /// </summary>
        public bool MessageToMessage(Microsoft.Graph.Models.Message message, ref Aspose.Email.MailMessage mailMessage)
        {
            var body = message.Body;
            mailMessage.Subject = message.Subject;
            // Body types other than Html and Text leave the mail body unset.
            if (body.ContentType == Microsoft.Graph.Models.BodyType.Html)
            {
                mailMessage.SetHtmlBody(message.Body.Content, true);
            }

            if (body.ContentType == Microsoft.Graph.Models.BodyType.Text)
            {
                mailMessage.Body = message.Body.Content;
            }

            foreach (var recipient in message.ToRecipients)
            {
                var mailAddr = new MailAddress(recipient.EmailAddress.Address, recipient.EmailAddress.Name);

                mailMessage.To.Add(mailAddr);
            }

            foreach (Microsoft.Graph.Models.Recipient recipient in message.CcRecipients)
            {
                MailAddress mailAddr = new MailAddress(recipient.EmailAddress.Address, recipient.EmailAddress.Name);

                mailMessage.CC.Add(mailAddr);
            }

            foreach (Recipient recipient in message.BccRecipients)
            {
                var mailAddr = new MailAddress(recipient.EmailAddress.Address, recipient.EmailAddress.Name);

                mailMessage.Bcc.Add(mailAddr);
            }

            var fromAddr = new MailAddress(message.From.EmailAddress.Address, message.From.EmailAddress.Name);
            mailMessage.From = fromAddr;

            foreach (Recipient recipient in message.ReplyTo)
            {
                var mailAddr = new MailAddress(recipient.EmailAddress.Address, recipient.EmailAddress.Name);

                mailMessage.ReplyToList.Add(mailAddr);
            }

            // A missing received time falls back to DateTimeOffset.MinValue. The DateTime property
            // drops the offset and keeps the clock time.
            var time = message.ReceivedDateTime ?? DateTimeOffset.MinValue;

            mailMessage.Date = time.DateTime;

            foreach (Microsoft.Graph.Models.Attachment ma in message.Attachments)
            {
                // Every attachment is cast to FileAttachment, so any other attachment kind throws
                // InvalidCastException here.
                var att = new Aspose.Email.Attachment(new MemoryStream(((FileAttachment)ma).ContentBytes), ma.Name, ma.ContentType);
                mailMessage.AddAttachment(att);
            }

            return true;
        }

        public void ChangeColumnName(string name1, string name2)
        {
            // This sets the titles of the third and fourth columns, so the table needs at least
            // four columns.
            var cols = Tab4Table.TableColumns();
            cols[2].Title = name1;
            cols[3].Title = name2;
        }

    public void BringWindowFront()
        {
            // Passing true activates the app even while another app is frontmost.
            NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        }


    }
}
