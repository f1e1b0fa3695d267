/*
 * The three public writers differ only in the file name they pass to one private method. That
 * method holds a single lock while it makes the log folder and appends a line that starts with the
 * local date and time to the second.
 */
using System;
using System.IO;

namespace MacMBoxExport
{
    /// <summary>
    /// Appends time-stamped lines to the export, error and sign-in logs in the product's data
    /// folder. Writes from several threads are serialised.
    /// </summary>
    public static class LogDll
    {
        /// <summary>
        /// Logs live under MacMBoxExport/MailboxExporter/Logs, a different branch from
        /// ConstantsDll's EmailData folder.
        /// </summary>
        private static readonly string LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), ConstantsDll.PRODUCTROOTDIR, ConstantsDll.PRODUCTNAMEDIR, "Logs");
        private static readonly object Gate = new object();

        public static void WriteLog(string text)
        {
            Write("ExportLog.txt", text);
        }

        public static bool WriteErrorLog(string text)
        {
            return Write("ErrorLog.txt", text);
        }

        public static void WriteInstaLog(string text)
        {
            Write("InstaLog.txt", text);
        }

        private static bool Write(string fileName, string text)
        {
            // Any failure to write is swallowed; only WriteErrorLog passes the false result on to
            // its caller.
            try
            {
                lock (Gate)
                {
                    Directory.CreateDirectory(LogFolder);
                    File.AppendAllText(Path.Combine(LogFolder, fileName), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + text + Environment.NewLine);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
