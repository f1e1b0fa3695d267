/*
 * Binds a token response's access_token JSON field to AccessToken.
 */
using System.Text.Json.Serialization;

namespace MacMBoxExport
{
    public class AccessTokenRes
    {
        [JsonPropertyName("access_token")]
        public string AccessToken { get; set; }
    }
}
