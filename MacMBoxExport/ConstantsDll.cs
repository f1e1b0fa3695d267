/*
 * Every member is static, so the whole process shares one copy of the settings, texts and mutable
 * state, and nothing here resets that state between exports. The environment is read and the data
 * paths are built once, when the class is first used, so later changes to the variables are not
 * seen. Sign-in and export code write the mutable fields and other code reads them; BDT.Program,
 * for example, uses httpZD as its client and ZATD as its token. Static initializers run in textual
 * order, so a static field that copies another must stay below it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using Microsoft.Graph;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    /// <summary>
    /// Settings, texts, paths and shared state. The service addresses are read once from the
    /// environment (ZSERVER, ZACCOUNTS, GRAPHURL, MSNURL), with the real addresses as defaults.
    /// </summary>
    public static class ConstantsDll
    {
        // Settings
        public static readonly string ZSERVER = Env("ZSERVER", "https://mail.zoho.com");
        /// <summary>
        /// The default is a bare host name with no scheme, unlike ZSERVER's. DataCenterZ and
        /// DataCenterZD both start from this value.
        /// </summary>
        public static readonly string RetStr1664 = Env("ZACCOUNTS", "accounts.zoho.com");
        public static readonly string GRAPHURL = Env("GRAPHURL", "https://graph.microsoft.com/v1.0");
        public static readonly string MSNURL = Env("MSNURL", "http://www.msftconnecttest.com/connecttest.txt");
        /// <summary>
        /// Copies ZSERVER after Env has trimmed it. This works only because ZSERVER's initializer
        /// comes first in the file; moved above it, this field would read null.
        /// </summary>
        public static readonly string RetStr308 = ZSERVER;

        // Data-centre location codes (switch labels in GetDC), their accounts hosts and mail bases
        public const string RetStr1609 = "eu";
        public const string RetStr1612 = "us";
        public const string RetStr1610 = "uk";
        public const string RetStr1611 = "in";
        public const string RetStr1613 = "jp";
        public const string RetStr1614 = "au";
        public const string RetStr1615 = "ca";
        public const string RetStr1616 = "sa";
        /// <summary>
        /// Accounts hosts are bare names without a scheme or a trailing slash, in the same form as
        /// RetStr1664, while the mail bases below carry the https scheme.
        /// </summary>
        public const string RetStr2045 = "accounts.zoho.uk";
        public const string RetStr2109 = "accounts.zoho.eu";
        public const string RetStr2161 = "accounts.zoho.in";
        public const string RetStr2214 = "accounts.zoho.jp";
        public const string RetStr2275 = "accounts.zoho.com.au";
        public const string RetStr2326 = "accounts.zohocloud.ca";
        public const string RetStr2377 = "accounts.zoho.sa";
        /// <summary>
        /// Mail bases are listed for uk, eu, in, jp and ca. None ends in a slash, so a path that
        /// starts with one joins cleanly: a base plus the apiFiles value "/api/accounts/" has a
        /// single slash between them.
        /// </summary>
        public const string RetStr2042 = "https://mail.zoho.uk";
        public const string RetStr2084 = "https://mail.zoho.eu";
        public const string RetStr2138 = "https://mail.zoho.in";
        public const string RetStr2163 = "https://mail.zoho.jp";
        public const string RetStr2279 = "https://mail.zohocloud.ca";

        // OAuth token request form fields
        public const string RetStr88 = "authorization_code";
        /// <summary>
        /// Under OAuth 2.0, grant_type takes RetStr88's value to trade a sign-in code for tokens,
        /// or RetStr94's value to renew with a refresh token. RetStr94 is also the name of the
        /// field that carries that refresh token.
        /// </summary>
        public const string RetStr89 = "redirect_uri";
        public const string RetStr90 = "client_id";
        public const string RetStr91 = "client_secret";
        public const string RetStr92 = "grant_type";
        public const string RetStr93 = "code";
        public const string RetStr94 = "refresh_token";
        // Scopes asked for at sign-in (HandleCallback), the same list as the token request's
        public const string RetStr95 = "ZohoCliq.Webhooks.CREATE,ZohoCliq.Messages.WRITE,ZohoCliq.Channels.WRITE,ZohoCliq.Messages.READ,ZohoCliq.Channels.READ,Aaaserver.profile.READ,ZohoSearch.securesearch.READ,ZohoMail.partner.organization.READ,ZohoMail.organization.accounts.READ,ZohoMail.folders.READ,ZohoMail.messages.READ,ZohoMail.organization.accounts.READ,ZohoMail.organization.accounts.ALL,ZohoMail.organization.allorganization.READ,ZohoMail.folders.ALL,ZohoMail.messages.ALL,ZohoMail.organization.userzmlist.READ,zmemail.mails.ALL,zmemail.mails.READ,ZohoMail.notification.CREATE,ZohoMail.notification.DELETE,ZohoMail.notification.ALL,ZohoMail.organization.domains.READ,ZohoMail.tasks.ALL,ZohoMail.tasks.CREATE";

        // Return codes and numbers
        public const int RetInt0 = 0;
        /// <summary>
        /// Several names share one value: RetInt0, LICNOTFOUND, PRODUCTISNONE, LINE_ZERO and PZERO
        /// all equal 0, so a returned number means only what the constant named at that call says.
        /// GetOAuthToken treats the renewal call's result as success only when it equals RetInt630.
        /// </summary>
        public const int RetInt1 = 1;
        public const int RetInt630 = 630;
        public const int RetInt646 = 646;
        public const int RetInt648 = 648;
        public const int RetInt649 = 649;
        public const int CONFIGFILENOTPRESENT = -1;
        public const int LICNOTFOUND = 0;
        public const int LICFOUND = 1;
        public const int PRODUCTISNONE = 0;
        public const int PRODUCTSAVE = 1;
        public const int PRODUCTSTR = 2;
        /// <summary>
        /// The licence type numbers 1 to 3 follow the same order as the Demo, Trial and Full
        /// key-type texts further down.
        /// </summary>
        public const int LIC_TYPE_DEMO = 1;
        public const int LIC_TYPE_TRIAL = 2;
        public const int LIC_TYPE_FULL = 3;
        public const int LINE_ZERO = 0;
        public const int LINE_ONE = 1;
        public const int LINE_TWO = 2;
        public const int INCR_BY_ONE = 1;
        public const int PZERO = 0;
        public const int newKeyChar = 3;

        // Separators, file names and markup
        public const string TEN = "/";
        public const string BckSlach = "/";
        public const string WINFWD_CHAR_STR = "/";
        public const string FORWARD_SLASH = "/";
        public const string NINE = "_";
        public const string TWOFOUR = " | ";
        public const string COMMA_CHAR_STR = ",";
        public const string EMPTY = "";
        public const string DF = "draft";
        public const string DFS = "drafts";
        /// <summary>
        /// Extensions include their leading dot, so they are appended straight to a base name:
        /// "msg" + FIVETHREE gives "msg.eml".
        /// </summary>
        public const string FIVETHREE = ".eml";
        public const string TIFFext = ".tif";
        public const string PRODUCTROOTDIR = "MacMBoxExport";
        public const string PRODUCTNAMEDIR = "MailboxExporter";
        public const string CONFIGFILE = "config.cfg";
        public const string configFileBkpPfx = "config_tmp";
        public const string configFileBkpExt = ".cfg";
        public const string FolderResponseDataFolder = "FolderResponse";
        public const string ListResponseDataFolder = "ListResponse";
        public const string INBOXFolder = "Inbox";
        public const string MessageThread = "MessageThread";
        public const string INSTA_MAIL = "MailAttachments";
        public const string CONBSETZendKey = "errorCode";
        public const string CONBSETZEmtpyKey = "imageTag";
        public const string CONBSETZEndKey = "imagePath";
        /// <summary>
        /// This is the Graph conflict-behaviour annotation. Paired with RENAME_ST, it makes Graph
        /// give an item whose name is already taken a new name instead of failing.
        /// </summary>
        public const string ODATA_CONFLICTBEHAVIOR = "@microsoft.graph.conflictBehavior";
        public const string RENAME_ST = "rename";
        public const string WRITE_ST = "write";
        public const string TO_RECIPIENT = "toRecipients";
        /// <summary>
        /// These are taken from MSAL's own error-code constants, so they compare equal to the
        /// ErrorCode of MSAL exceptions.
        /// </summary>
        public const string USER_INT_REQ = MsalError.InteractionRequired;
        public const string NO_USER_ERR_CODE = MsalError.UserNullError;
        /// <summary>
        /// EIGHTEEN + link + NINETEEN + text + TWENTY builds a line break followed by an anchor:
        /// with link "a" and text "b" the result is &lt;br&gt;&lt;a href="a"&gt;b&lt;/a&gt;.
        /// </summary>
        public const string EIGHTEEN = "<br><a href=\"";
        public const string NINETEEN = "\">";
        public const string TWENTY = "</a>";
        public const string TW = "<br>Not shared: ";
        public const string LT_BR_GT = "<br>";
        public const string LT_P_GT = "<p>";
        public const string LT_LASH_P_GT = "</p>";
        public const string ATTACHMENTS = "Attachments:";
        public const string SO = "A file attached to a copied message is shared with you.";

        // Licence and product
        public const string TWOFIVE = "1";
        /// <summary>
        /// Security's AES key is the SHA-256 hash of the key text passed in. Text encrypted with
        /// this value can be read back only with the same value, so changing it leaves earlier
        /// encrypted data unreadable.
        /// </summary>
        public const string ENC_DEC_KEY = "MBoxExport-Config-Key";
        public const string SECURITY_KEY = ENC_DEC_KEY;
        public const string PRODUCTDISPLAYLABEL = "Product";
        /// <summary>
        /// Constants are resolved at compile time, so this one may name a constant declared below
        /// it; its value is the Full key-type text.
        /// </summary>
        public const string PRODUCTDISPLAYLABELSAVE = LIC_EMAIL_KEY_TYPE_FULL;
        public const string PRODUCTDISPLAYLABELSTR = "Standard";
        public const string LIC_EMAIL_KEY_TYPE_DEMO = "Demo";
        public const string LIC_EMAIL_KEY_TYPE_TRIAL = "Trial";
        public const string LIC_EMAIL_KEY_TYPE_FULL = "Full";
        public const string MB_LIC_KEY = "LICENSE-KEY-PLACEHOLDER";
        public const string STANDARD_PRODUCTNAME = "Edition: Standard";
        public const string PRO_PRODUCTNAME = "Edition: Pro";
        public const string PRODUCTNAMEDEMO = "Edition: Demo (25 messages a folder)";

        // Format strings
        public const string TWELVE = "Exception: {0}";
        public const string RetStr770 = "Error: {0}";
        public const string EXCEPTION_MSG = "Exception: {0}";
        public const string TWENTYONE = "Upload of {0} failed.";
        public const string THIRTYFIVE = " Graph error {0}: {1} ";
        public const string SIXTYONE = "({0}) {1}";

        // Window texts and folder states
        public const string ONEONESIX = "Internet connection lost";
        public const string ONEONESEVEN = "Check the network connection, then choose Retry.";
        public const string TWOSIX = "Exported";
        public const string TWOSEVEN = "Status";
        public const string FOURTWO = "Pending";
        public const string SEVENFIVE = "Completed";
        public const string SEVENEIGHT = "Stopped";
        public const string SEVENNINE = "Interrupted";
        public const string NINEONE = "English";

        // Export log texts
        public const string FIVE = "Mailbox export log";
        public const string SIX = "----------------------------------------";
        public const string FOUR = "========================================";
        public const string SEVEN = "Start time: ";
        public const string THREE = "Export type: ";
        public const string FOUREIGHT = "Folder: ";
        public const string FOURNINE = "Skipped as empty: ";
        public const string ONEONETHREE = "Skipped: the folder has no items.";
        public const string FIFTY = " - folder not created.";
        public const string FIVEONE = "Status: skipped";
        public const string EIGHTTWO = "Messages converted: ";
        public const string EIGHTTHREE = "Messages failed: ";
        public const string EIGHTFIVE = "Messages in folder: ";

        // Error log texts (prefix + exception + suffix)
        public const string CLASSDLLLOGHEAD = "MailboxExporter: ";
        public const string CONFIGFILEREAD = " [ReadLicFromConfigFile]";
        public const string CONFIGFILEREADPRODUCT = " [CheckProductType]";
        public const string ADDPAGECOUNTTOCONFIG = " [AddEntryInToConfigFile]";
        public const string RetStr2773 = "MailboxExporter: ";
        public const string RetStr226 = "Message: ";
        public const string RetStr932 = " | Stack: ";
        public const string RetStr910 = " - request failed.";
        public const string RetStr936 = " [FindFileInFromFList]";
        public const string RetStr969 = " [FindFileInToFList]";
        public const string RetStr1002 = " [FindFileInCcFList]";
        public const string RetStr1668 = "token request failed";
        public const string THIRTEEN = "MailboxExporter: ";
        public const string FOURTEEN = " [MBLic]";
        public const string FIFTEEN = " [CreateMSGraphObj]";
        public const string SIXTEEN = " [CreateMSGraphObjTar]";
        public const string SEVENTEEN = "CreateMessageMSGraph: ";
        public const string TWENTYTWO = "Reply-To conversion failed: ";
        public const string TWENTYTHREE = "Recipients not set: ";
        public const string TWENTYFOUR = " - message not posted.";
        public const string TWENTYFIVE = "CreateMessageMSGraphInDraft: ";
        public const string TWENTYSIX = "Reply-To conversion failed (draft): ";
        public const string TWENTYSEVEN = "Recipients not set (draft): ";
        public const string TWENTYEIGHT = " - draft not posted.";
        public const string TWENTYNINE = "FindContactFolder: ";
        public const string THIRTY = " - contact folder not found.";
        public const string THIRTYONE = "FindCalendarFolder: ";
        public const string THIRTYTWO = " - calendar not found.";
        public const string THIRTYTHREE = "Calendar list error ";
        public const string THIRTYFOUR = ": ";
        public const string LT_SLASH_C_GT = " [calendar]";
        public const string THIRTYSIX = " - network error.";
        public const string THIRTYSEVEN = "Request timed out: ";
        public const string THIRTYEIGHT = " [FindCalendarFolderAspose]";
        public const string THIRTYNINE = "Request cancelled: ";
        public const string FORTY = " - operation cancelled.";
        public const string FORTYONE = "Aggregate error: ";
        public const string FORTYTWO = " - see inner errors.";
        public const string FORTYTHREE = "Sign-in error ";
        public const string FORTYFOUR = " - sign-in needed.";
        public const string FORTYFIVE = " - calendar lookup failed.";
        public const string FORTYSIX = "Target sign-in could not be renewed.";
        public const string FORTYSEVEN = " - retried calendar lookup failed.";
        public const string FORTYEIGHT = " - calendar list not read.";
        public const string FORTYNINE = "CreateContactFolder: ";
        public const string FIFTYONE = "CreateCandendarFolder: ";
        public const string FIFTYTWO = " - calendar not created.";
        public const string FIFTYTHREE = "Calendar create error ";
        public const string FIFTYFOUR = " [CreateCandendarFolderAspose]";
        public const string FIFTYFIVE = " - calendar creation cancelled.";
        public const string FIFTYSIX = " - calendar creation failed.";
        public const string FIFTYSEVEN = " - sign-in needed to create the calendar.";
        public const string FIFTYEIGHT = " - calendar not created (unexpected error).";
        public const string SIXTY = "CreateSingleContact: ";
        public const string SIXTYTWO = " - contact: ";
        public const string SIXTYTHREE = " - network error (contact).";
        public const string SIXTYFOUR = "Contact request timed out: ";
        public const string SIXTYFIVE = " [CreateSingleContact]";
        public const string SIXTYSIX = "Contact request cancelled: ";
        public const string SIXTYSEVEN = "Contact aggregate error: ";
        public const string SIXTYEIGHT = "Contact sign-in error ";
        public const string SIXTYNINE = " - contact not created.";
        public const string SEVENTY = "CreateEventInTarget: ";
        public const string SEVENTYONE = " - event: ";

        // Data folders under the user's application-data folder
        public static readonly string EmailDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), PRODUCTROOTDIR, "EmailData");
        /// <summary>
        /// The path is joined with "/" rather than Path.Combine, which matches the macOS separator.
        /// Writing Account.json needs its Account folder to exist first, or the write throws
        /// DirectoryNotFoundException.
        /// </summary>
        public static readonly string AccDataPath = EmailDataFolder + "/Account/Account.json";
        public static readonly string ImgFolder = EmailDataFolder + "/Images";

        // State set by the start, the sign-in and the export
        public static string ZLType = "Z";
        /// <summary>
        /// ZRUri is a plain field, so Env's trailing-slash trimming does not apply and its value
        /// keeps the final slash.
        /// </summary>
        public static string ZRUri = "http://localhost:8000/";
        public static string ZCID = "";
        public static string ZCS = "";
        public static string ZREC = "";
        public static string ZAT = "";
        /// <summary>
        /// BDT.Program.GetOAuthToken puts this token on httpZD; when httpZD already carries it,
        /// that method asks for a renewal first.
        /// </summary>
        public static string ZATD = "";
        public static string clientId = "";
        public static string location = "";
        public static int accessTokenDCOption = 0;
        /// <summary>
        /// Both data-centre pairs start at the defaults read above, after any environment override
        /// and trimming: the hosts at RetStr1664 and the mail bases at ZSERVER.
        /// </summary>
        public static string DataCenterZ = RetStr1664;
        public static string DataCenterZD = RetStr1664;
        public static string MailDataCenterZ = ZSERVER;
        public static string MailDataCenterZD = ZSERVER;
        public static string acId = "";
        public static string acIdD = "";
        public static string gUsedEmail = "";
        public static string target_email = "";
        /// <summary>
        /// Starts as TWOFIVE's text rather than a number, so comparisons against it are string
        /// comparisons.
        /// </summary>
        public static string strProdTypeG = TWOFIVE;
        public static string strDestRoot = "";
        public static string PathForDropBox = "";
        public static string RootPathForDropBox = "";
        public static bool NetNotAvl = false;
        public static int start = 1;
        public static int pagesize = 10;
        /// <summary>
        /// These ints have no initializer and hold 0 until code sets them.
        /// </summary>
        public static int limitCount;
        public static int limitTime;
        public static int resetTime;
        public static int iFileIndexForProgress;
        public static int iLastUpload;
        public static List<string> lUploadFiles = new List<string>();
        /// <summary>
        /// Starts as an Account with an empty Data list rather than null, so it can be read before
        /// any account is loaded.
        /// </summary>
        public static Account gAccDetails = new Account();
        /// <summary>
        /// These reference fields start null and stay null until sign-in or export code assigns
        /// them; reading a member through one before then throws NullReferenceException.
        /// </summary>
        public static AccessTokenRes gAccessTokenRes;
        public static AuthenticationResult result;
        public static AuthenticationResult resultTar;
        public static GraphServiceClient graphClient;
        public static GraphServiceClient graphClientTar;
        public static Aspose.Email.Clients.Graph.IGraphClient clientTar;
        /// <summary>
        /// There is one long-lived client per role. Headers set on DefaultRequestHeaders, as
        /// GetOAuthToken sets Authorization on httpZD, go with every later request made through
        /// that client.
        /// </summary>
        public static HttpClient httpZ = new HttpClient();
        public static HttpClient httpZD = new HttpClient();
        public static HttpClient httphcD = new HttpClient();

        /// <summary>
        /// Directory.CreateDirectory makes every missing parent and does nothing when the folder
        /// already exists.
        /// </summary>
        public static void makeDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public static string GetTimeInfo()
        {
            // Returns local time as 17 digits and two underscores, 19 characters in all, with the
            // largest unit first, so names built from it sort in time order as plain text.
            return DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
        }

        /// <summary>
        /// Returns the environment variable when it is set and not empty, or else the default.
        /// Either way trailing slashes are cut, so a value of "host//" becomes "host".
        /// </summary>
        private static string Env(string name, string value)
        {
            string set = Environment.GetEnvironmentVariable(name);
            return (string.IsNullOrEmpty(set) ? value : set).TrimEnd('/');
        }
    }
}
