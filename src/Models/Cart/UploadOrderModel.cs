/*
 * Order payload that groups items by user under a uuid, terminal and table number. Terminal and
 * table default to 0.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace TordeLix.Models.Cart {
    public class UploadOrderModel {
        [JsonProperty("uuid")]
        public string? Uuid { get; set; }
        [JsonProperty("idterminal")]
        public int IdTerminal { get; set; } = 0;
        [JsonProperty("table")]
        public int Table { get; set; } = 0;
        [JsonProperty("items")]
        public List<User>? Users { get; set; }
    }
}
