/*
 * Per-site settings read by GetSettings, which deserializes a list with Newtonsoft and keeps only
 * the first entry. DoGetInfo later fills Tlf and Dir, which have no JsonProperty and so bind only
 * to keys named like the properties. It also sets TitleText, but only when that is still empty.
 */
using Newtonsoft.Json;

namespace TordeLix.Models.Settings;

public class SettingsModel
{
    [JsonProperty("id")]
    public int? Id { get; set; }

    [JsonProperty("idweb")]
    public int? IdWeb { get; set; }

    [JsonProperty("urlimage")]
    public string? UrlImage { get; set; }

    [JsonProperty("homeimages")]
    public string? Homeimages { get; set; }

    [JsonProperty("options")]
    public string? Options { get; set; }

    [JsonProperty("background")]
    public string Background { get; set; }

    [JsonProperty("customticket")]
    public int? CustomTicket { get; set; }

    [JsonProperty("preticket")]
    public int? Preticket { get; set; }

    [JsonProperty("callwaiter")]
    public int? CallWaiter { get; set; }

    [JsonProperty("titletext")]
    public string TitleText { get; set; }

    [JsonProperty("footertext")]
    public string FooterText { get; set; }

    [JsonProperty("urlimagebanner")]
    public string? UrlimageBanner { get; set; }

    /// <summary>
    /// Combined with Uuid to build the article and business info queries; a null value is
    /// interpolated as an empty query parameter.
    /// </summary>
    [JsonProperty("idterminal")]
    public int? IdTerminal { get; set; }

    [JsonProperty("logo")]
    public string Logo { get; set; }

    [JsonProperty("uuid")]
    public string?  Uuid { get; set; }

    [JsonProperty("timezone")]
    public int? TimeZone { get; set; }

    [JsonProperty("premium")]
    public int? Premium { get; set; }

    public string Tlf { get; set; }
    public string Dir { get; set; }
    
    [JsonProperty("bank_info")]
    public string BankInfo { get; set; }

}
