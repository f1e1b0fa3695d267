namespace MacMBoxExport
{
    public static class Xml
    {
        // Folder prefix of the report's content paths; empty: paths are written as they are.
        public static string ContentFolder = "";
    }
}
