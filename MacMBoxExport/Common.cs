using System;

namespace MacMBoxExport
{
    public static class Common
    {
        // The folder that holds Templates/, beside the program (ends with a separator).
        public static string rampath = AppContext.BaseDirectory;
        // No prefix is cut from attachment paths in the XML report, so the paths stay whole.
        public static string PstCompanyName = "";
    }
}
