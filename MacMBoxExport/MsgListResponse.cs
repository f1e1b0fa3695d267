/*
 * Keeps each item of a JSON response's data array as an unparsed JsonElement.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MacMBoxExport
{
    public class MsgListResponse
    {
        [JsonPropertyName("data")]
        public List<JsonElement> Data { get; set; }
    }
}
