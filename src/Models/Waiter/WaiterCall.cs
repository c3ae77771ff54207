/*
 * Message payload whose JSON keys match the property names TpvId, Uuid and Message exactly.
 */
using Newtonsoft.Json;

namespace TordeLix.Models.Waiter;
public class WaiterCall
{
    [JsonProperty("TpvId")]
    public int TpvId { get; set; }

    [JsonProperty("Uuid")]
    public string Uuid { get; set; }

    [JsonProperty("Message")]
    public string Message { get; set; }

    
}
