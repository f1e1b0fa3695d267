/*
 * Binds a JSON data array to an account-item list that starts out empty.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MacMBoxExport
{
    public class Account
    {
        [JsonPropertyName("data")]
        public List<AccountItem> Data { get; set; } = new List<AccountItem>();
    }
}
