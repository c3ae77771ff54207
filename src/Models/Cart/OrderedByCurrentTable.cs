/*
 * Maps what the current table has ordered to JSON: a total plus item lines, each with quantity,
 * unit price, line total and description.
 */
using Newtonsoft.Json;

namespace TordeLix.Models.Cart {
    public class OrderedByCurrentTableItem {
        [JsonProperty("quantity")]
        public int quantity { get; set; }
        [JsonProperty("totalPrice")]
        public double totalPrice { get; set; }
        [JsonProperty("price")]
        public double price { get; set; }
        [JsonProperty("description")]
        public string? description { get; set; }
    }

    public class OrderedByCurrentTableRoot {
        [JsonProperty("total")]
        public double total { get; set; }
        [JsonProperty("items")]
        public List<OrderedByCurrentTableItem>? items { get; set; }
    }
}
