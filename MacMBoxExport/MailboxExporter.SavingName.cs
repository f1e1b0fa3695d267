/*
 * Builds a name for one exported message from its subject, sender and delivery time, laid out by a
 * numeric naming convention. The subject and sender text are trimmed and stripped of characters
 * that are not allowed in file names. The date and time parts come zero-padded from the MAPI
 * delivery time, or unpadded from the mail message's date if that fails. Each part sits in its own
 * try block that logs its failure, so one bad part leaves that piece empty or unpadded and the
 * name is still built.
 */
using System;
using Aspose.Email.Mapi;
using Aspose.Email;
using Aspose.Email.Storage.Pst;
namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// mapiMessage supplies only the delivery time, and mailMessages supplies the subject, the
        /// sender and the fallback date. iFileNo is used only by convention 10. Any
        /// SelectedNamingCon outside 0 to 10 returns an empty string.
        /// </summary>
        public string GetSavingName(Aspose.Email.Mapi.MapiMessage mapiMessage, Aspose.Email.MailMessage mailMessages, int iFileNo, int SelectedNamingCon)
        {
            string Foldername = string.Empty;
            string subject = string.Empty;
            string sFrm = string.Empty;
            string day = string.Empty;
            string month = string.Empty;
            string year = string.Empty;
            string hour = string.Empty;
            string min = string.Empty;
            string sec = string.Empty;
            try
            {
                // If Subject is null, ToString throws and the catch logs it. subject then stays
                // empty, as it does for an empty subject, and the name simply lacks that part.
                if (mailMessages.Subject.ToString().Length > 0)
                {
                    subject = mailMessages.Subject.ToString();
                    subject = subject.Trim();
                    // The removals cover backslash, slash, asterisk, question mark, apostrophe,
                    // angle brackets, exclamation mark, tilde, pipe, double quote and colon.
                    // Spaces and other characters are kept, so "Re: Q?" becomes "Re Q".
                    subject = subject.Replace("\\", "");
                    subject = subject.Replace("/", "");
                    subject = subject.Replace("*", "");
                    subject = subject.Replace("?", "");
                    subject = subject.Replace("'", "");
                    subject = subject.Replace(">", "");
                    subject = subject.Replace("<", "");
                    subject = subject.Replace("!", "");
                    subject = subject.Replace("~", "");
                    subject = subject.Replace("|", "");
                    subject = subject.Replace("\"", "");
                    subject = subject.Replace(":", "");
                }
            }
            catch (Exception ex)
            {
                string error = string.Format("{0}", ex);
                LogDll.WriteErrorLog("Error:" + error + " at jordan");
            }
            try
            {
                // The sender text goes through the same null handling and character removal as the
                // subject.
                if (mailMessages.From.ToString().Length > 0)
                {
                    sFrm = mailMessages.From.ToString();
                    sFrm = sFrm.Trim();
                    sFrm = sFrm.Replace("\\", "");
                    sFrm = sFrm.Replace("/", "");
                    sFrm = sFrm.Replace("*", "");
                    sFrm = sFrm.Replace("?", "");
                    sFrm = sFrm.Replace("'", "");
                    sFrm = sFrm.Replace(">", "");
                    sFrm = sFrm.Replace("<", "");
                    sFrm = sFrm.Replace("!", "");
                    sFrm = sFrm.Replace("~", "");
                    sFrm = sFrm.Replace("|", "");
                    sFrm = sFrm.Replace("\"", "");
                    sFrm = sFrm.Replace(":", "");
                }
            }
            catch (Exception ex)
            {
                string error = string.Format("{0}", ex);
                LogDll.WriteErrorLog("Error:" + error + " at jordan");
            }
            try
            {
                day = mapiMessage.DeliveryTime.Day.ToString();
                // A single-digit day gets a leading zero, so 5 becomes "05". Month, hour, minute
                // and second are padded the same way.
                if (day.Length == 1) { day = day.Insert(0, "0"); }
                month = mapiMessage.DeliveryTime.Month.ToString();
                if (month.Length == 1) { month = month.Insert(0, "0"); }
                year = mapiMessage.DeliveryTime.Year.ToString();
                // A four-digit year is split with a dash, so 2023 becomes "20-23" and a
                // day-month-year name reads "05-03-20-23".
                if (year.Length == 4) { year = year.Insert(2, "-"); }
                else if (year.Length == 3) { year = year.Insert(0, "0"); }
                else if (year.Length == 2) { year = year.Insert(0, "0"); }
                hour = mapiMessage.DeliveryTime.Hour.ToString();
                if (hour.Length == 1) { hour = hour.Insert(0, "0"); }
                min = mapiMessage.DeliveryTime.Minute.ToString();
                if (min.Length == 1) { min = min.Insert(0, "0"); }
                sec = mapiMessage.DeliveryTime.Second.ToString();
                if (sec.Length == 1) { sec = sec.Insert(0, "0"); }
            }
            catch (Exception ex)
            {
                string error = string.Format("{0}", ex);
                // Values taken from Date are neither padded nor split, so 5 March 2023 gives "5",
                // "3" and "2023". An exception thrown here is not caught and leaves the method.
                day = mailMessages.Date.Day.ToString();
                month = mailMessages.Date.Month.ToString();
                year = mailMessages.Date.Year.ToString();
                hour = mailMessages.Date.Hour.ToString();
                min = mailMessages.Date.Minute.ToString();
                sec = mailMessages.Date.Second.ToString();

                LogDll.WriteErrorLog("Error:" + error + " @Taylor");
            }

            // Conventions 1 and 2 build the same string.
            if (SelectedNamingCon == 0)
            {
                Foldername = subject + "_" + day + "-" + month + "-" + year;

            }
            else if (SelectedNamingCon == 1)
            {
                Foldername = sFrm + "_" + subject + "_" + year + "-" + month + "-" + day;
            }
            else if (SelectedNamingCon == 2)
            {
                Foldername = sFrm + "_" + subject + "_" + year + "-" + month + "-" + day;
            }
            else if (SelectedNamingCon == 3)
            {
                Foldername = day + "-" + month + "-" + year;
            }
            else if (SelectedNamingCon == 4)
            {
                Foldername = year + "-" + month + "-" + day;
            }
            else if (SelectedNamingCon == 5)
            {
                // For example, subject "Hi" and sender "Ann" delivered on 5 March 2023 at 09:07:02
                // give "Ann_Hi_05-03-20-23_09-07-02".
                Foldername = sFrm + "_" + subject + "_" + day + "-" + month + "-" + year + "_" + hour + "-" + min + "-" + sec;
            }
            else if (SelectedNamingCon == 6)
            {
                Foldername = sFrm + "_" + subject + "_" + hour + "-" + min + "-" + sec + "_" + day + "-" + month + "-" + year;
            }
            else if (SelectedNamingCon == 7)
            {
                Foldername = subject + "_" + sFrm + "_" + hour + "-" + min + "-" + sec + "_" + day + "-" + month + "-" + year;
            }
            else if (SelectedNamingCon == 8)
            {
                Foldername = day + "-" + month + "-" + year + "_" + hour + "-" + min + "-" + sec + "_" + sFrm + "_" + subject;
            }
            else if (SelectedNamingCon == 9)
            {
                Foldername = year + "-" + month + "-" + day + "_" + hour + "-" + min + "-" + sec + "_" + subject + "_" + sFrm;
            }
            else if (SelectedNamingCon == 10)
            {
                Foldername = iFileNo.ToString();
            }
            // No extension is added and nothing makes the name unique, so two messages with
            // identical parts get the same name.
            return Foldername;
        }
    }
}
