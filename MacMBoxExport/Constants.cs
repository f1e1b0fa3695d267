/*
 * Shares one exporter instance and one string list across the process; FOUR_Q_MB equals 4,194,304
 * bytes.
 */
using System.Collections.Generic;

namespace MacMBoxExport
{
    public static class Constants
    {
        public static MailboxExporter exporter = new MailboxExporter();
        public static List<string> inputListFinFID = new List<string>();
        public const long FOUR_Q_MB = 4 * 1024 * 1024;
    }
}
