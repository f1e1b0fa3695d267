/*
 * One account entry: its primary email address and access token, each bound by its JSON name.
 */
using System.Text.Json.Serialization;

namespace MacMBoxExport
{
    public class AccountItem
    {
        [JsonPropertyName("primaryEmailAddress")]
        public string PrimaryEmailAddress { get; set; }

        [JsonPropertyName("accessToken")]
        public string AccessToken { get; set; }
    }
}
