/*
 * Two nested classes wrap read-only dictionaries that are filled once, when first used. Each Get
 * looks its id up directly, so an id with no entry throws KeyNotFoundException rather than
 * returning a default. The texts cover folder labels in nine languages counting the English base,
 * parts of source-service requests, a Graph search address format and log texts.
 */
using System.Collections.Generic;

namespace MacMBoxExport
{
    /// <summary>
    /// Texts and numbers looked up by id: folder names for the translated export, the
    /// source-service request parts and log texts.
    /// </summary>
    public static class StringTable
    {
        public static class LocalizedText
        {
            /// <summary>
            /// Index-style initializers assign rather than add, so a repeated id would silently
            /// keep the later text. The Graph search entry is a format with five slots: user,
            /// folder, search text, skip and top. Formatted with "u", "f", "x", 20 and 10, it ends
            /// in /users/u/mailFolders/f/messages?$search=%22x%22&amp;$skip=20&amp;$top=10, where
            /// %22 is an encoded double quote around the search text. The token scheme text ends
            /// with a space so a token can be appended straight after it.
            /// </summary>
            private static readonly Dictionary<int, string> Texts = new Dictionary<int, string>
            {
                // Base folder labels (lower case): inbox, sent items, drafts, deleted items, junk email, sync issues, archive, outbox, conversation history
                [6646] = "inbox", [6694] = "sent items", [6728] = "drafts", [6760] = "deleted items", [6804] = "junk email", [6953] = "junk e-mail", [6856] = "sync issues", [6886] = "archive", [6914] = "outbox", [6942] = "conversation history",
                // Languages and their folder names, in label order
                [6600] = "French", [6611] = "Boîte de réception", [6673] = "Éléments envoyés", [6705] = "Brouillons", [6741] = "Éléments supprimés", [6773] = "Courrier indésirable", [6825] = "Problèmes de synchronisation", [6873] = "Archives", [6903] = "Boîte d'envoi", [6925] = "Historique des conversations",
                [6962] = "Spanish", [6975] = "Bandeja de entrada", [7012] = "Elementos enviados", [7049] = "Borradores", [7076] = "Elementos eliminados", [7097] = "Correo no deseado", [7130] = "Problemas de sincronización", [7147] = "Archivo", [7168] = "Bandeja de salida", [7181] = "Historial de conversaciones",
                [7192] = "Swedish", [7205] = "Inkorgen", [7242] = "Skickat", [7265] = "Utkast", [7288] = "Borttaget", [7305] = "Skräppost", [7342] = "Synkroniseringsproblem", [7359] = "Arkiv", [7376] = "Utkorgen", [7393] = "Konversationshistorik",
                [7408] = "German", [7423] = "Posteingang", [7464] = "Gesendete Elemente", [7501] = "Entwürfe", [7536] = "Gelöschte Elemente", [7553] = "Junk-E-Mail", [7590] = "Synchronisierungsprobleme", [7609] = "Archiv", [7630] = "Postausgang", [7643] = "Unterhaltungsverlauf",
                [7654] = "Danish", [7669] = "Indbakke", [7692] = "Sendt post", [7705] = "Kladder", [7718] = "Slettet post", [7731] = "Uønsket mail", [7746] = "Synkroniseringsproblemer", [7765] = "Udbakke", [7784] = "Samtaleoversigt",
                [7809] = "Norwegian", [7828] = "Innboks", [7865] = "Sendte elementer", [7880] = "Utkast", [7893] = "Slettede elementer", [7904] = "Søppelpost", [7937] = "Utboks", [7954] = "Samtalelogg",
                [7969] = "Czech", [7980] = "Doručená pošta", [7995] = "Odeslaná pošta", [8026] = "Koncepty", [8057] = "Odstraněná pošta", [8068] = "Nevyžádaná pošta", [8095] = "Problémy se synchronizací", [8112] = "Pošta k odeslání", [8129] = "Historie konverzací",
                [8138] = "Italian", [8153] = "Posta in arrivo", [8172] = "Posta inviata", [8191] = "Bozze", [8208] = "Posta eliminata", [8229] = "Posta indesiderata", [8248] = "Problemi di sincronizzazione", [8273] = "Archivio", [8292] = "Posta in uscita", [8309] = "Cronologia conversazioni",
                // Source-service requests
                [11921] = "Z", [13034] = "/api/accounts/", [13063] = "/folders", [13299] = "data", [13308] = "folderId", [78971] = "folderName", [62305] = "Authorization", [62332] = "Zoho-oauthtoken ",
                [79005] = ConstantsDll.GRAPHURL + "/users/{0}/mailFolders/{1}/messages?$search=%22{2}%22&$skip={3}&$top={4}",
                // Log texts
                [381] = "Exception: {0}", [3116] = "MailboxExporter: ", [78740] = "Access token expired.", [78811] = "Access token renewal failed.", [78890] = "Retrying with the renewed token.", [78980] = " [GetFolderMapAsync]",
                [79339] = "Token renewed, retrying the message count.", [79453] = " to ", [79468] = " [CountMessagesAsync]", [79489] = " [CountMessagesAsync]",
                [79510] = "Access token expired.", [79579] = "Unable to fetch access token.", [79656] = "Retrying with the renewed token.", [79735] = " [FetchPageAsync]", [79758] = " [FetchPageAsync]",
            };

            /// <summary>
            /// Not every language covers every base label: Danish and Czech list no archive name,
            /// and Norwegian lists neither archive nor sync issues, so asking for those ids throws.
            /// </summary>
            public static string Get(int id)
            {
                return Texts[id];
            }
        }

        /// <summary>
        /// Maps ids to whole numbers; different ids may hold the same value, and several hold -1, 0
        /// or 9.
        /// </summary>
        public static class NumericConstants
        {
            private static readonly Dictionary<int, int> Numbers = new Dictionary<int, int>
            {
                [28927] = 0, [28931] = 10, [28935] = 0, [28987] = -1, [29027] = 9, [29035] = -1, [29055] = -1, [29155] = 9,
            };

            /// <summary>
            /// Follows the same lookup rule as the text table: an unlisted id throws
            /// KeyNotFoundException.
            /// </summary>
            public static int Get(int id)
            {
                return Numbers[id];
            }
        }
    }
}
