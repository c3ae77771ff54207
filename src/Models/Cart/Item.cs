/*
 * One ordered article, serialized as id, quantity and price, which default to 0, 0 and an empty
 * string.
 */
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace TordeLix.Models.Cart {

    public class Item {

        [JsonProperty("id")]
        public int IdArticulo { get; set; } = 0;

        [JsonProperty("quantity")]
        public int Quantity { get; set; } = 0;

        [JsonProperty("price")]
        public string Price { get; set; } = string.Empty;
    }

    
}
