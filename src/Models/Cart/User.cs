/*
 * One user's name and ordered items, serialized as user and items.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace TordeLix.Models.Cart {
    public class User {
        [JsonProperty("user")]
        public string? UserName { get; set; }
        [JsonProperty("items")]
        public List<Item>? Items { get; set; }
        
    }
}
