using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using MacMBoxExport;

namespace BDT
{
    public static class Program
    {
        public const string apiFiles = "/api/accounts/";
        // The second account's client, whose token InitializeZD sets after the sign-in.
        public static HttpClient CLIENT_N1 => ConstantsDll.httpZD;

        /// <summary>
        /// Sets CLIENT_N1's token from ConstantsDll.ZATD. When CLIENT_N1 already sent that token,
        /// the token is renewed first. Returns false when the renewal fails.
        /// </summary>
        public static async Task<bool> GetOAuthToken()
        {
            try
            {
                if (CLIENT_N1.DefaultRequestHeaders.Authorization?.Parameter == ConstantsDll.ZATD && await Constants.exporter.ZohoAuth() != ConstantsDll.RetInt630)
                {
                    return false;
                }
                CLIENT_N1.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Zoho-oauthtoken", ConstantsDll.ZATD);
                return true;
            }
            catch (Exception e)
            {
                LogDll.WriteErrorLog(string.Format(ConstantsDll.RetStr770, e) + " [GetOAuthToken]");
                return false;
            }
        }
    }
}
