/*
 * Static helpers that call the menu backend and compute cart totals. MakeRequestAsync is the
 * shared path: it prefixes apiUrl, serializes any body and attaches a bearer token, which it
 * obtains through GetMySK when none is given. Settings from GetSettings supply the Uuid and
 * IdTerminal that DoGetInfo and DoGetArticles need, so they must be loaded first. Payment posts
 * instead go through MakeRequestAsyncPayTeff to an absolute URL, and SeeWhatsInCart recalculates a
 * Cart in place.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json;
using Zenvevo.Library.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static System.Text.RegularExpressions.Regex;
using TordeLix.Models.Waiter;
using TordeLix.Models.Settings;
using TordeLix.Models.RestaurantMenu;
using TordeLix.Models.Cart;

namespace TordeLix.Utils
{
    public static class Utilities
    {
        internal static string apiUrl = "https://menu-backend.example/api/";
        /// <summary>
        /// Any exception, including a bad URI or a network failure, yields null rather than a
        /// throw, so callers check for null before the status. The body uses System.Text.Json,
        /// which ignores Newtonsoft JsonProperty attributes.
        /// </summary>
        public static async Task<HttpResponseMessage> MakeRequestAsync(string url, HttpMethod? method = null, object data = null, string token =null)
        {
            try
            {
                method ??= HttpMethod.Get;
                var request = new HttpRequestMessage { RequestUri = new Uri(apiUrl + url), Method = method };
                if (data != null)
                {
                    var contentJson = System.Text.Json.JsonSerializer.Serialize(data);
                    var content = new StringContent(contentJson, Encoding.UTF8, "application/json");
                    request.Content = content; // Asigna el contenido al HttpRequestMessage
                }

                // añadir otros headers
                request.Headers.Add("Accept", "application/json");
                // Without an explicit token, each call first makes a separate request through
                // GetMySK, so one API call becomes two.
                if(token == null) token = await GetMySK();
                var authenticationHeaderValue = new AuthenticationHeaderValue("bearer", token);
                var httpClientHandler = new HttpClientHandler();
                var httpClient = new HttpClient(httpClientHandler) { DefaultRequestHeaders = { Authorization = authenticationHeaderValue } , BaseAddress = request.RequestUri};

                return await httpClient.SendAsync(request);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Unlike MakeRequestAsync, url must be absolute and no bearer header is added. The body
        /// uses Newtonsoft, so JsonProperty names apply, and exceptions reach the caller.
        /// </summary>
        public static async Task<HttpResponseMessage> MakeRequestAsyncPayTeff(string url, object data = null)
        {
            using var httpClient = new HttpClient();
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            return await httpClient.PostAsync(url, content);
        }

        /// <summary>
        /// Maps a lowercase allergen key to its icon file; cacahuetes and frutos_de_cascara both
        /// give peanuts.png, and any unknown or differently cased key gives an empty string.
        /// </summary>
        public static string GetAllergenImage(string allergen)
        {
            var allergenImage = allergen switch
            {
                "gluten" => "gluten.png",
                "crustaceos" => "crustaceans.png",
                "huevos" => "eggs.png",
                "pescado" => "fish.png",
                "cacahuetes" => "peanuts.png",
                "soja" => "soya.png",
                "lacteos" => "milk.png",
                "frutos_de_cascara" => "peanuts.png",
                "apio" => "celery.png",
                "mostaza" => "mustard.png",
                "sesamo" => "sesame.png",
                "dioxido_de_azufre_y_sulfitos" => "sulphur.png",
                "altramuces" => "lupin.png",
                "moluscos" => "molluscs.png",
                _ => string.Empty
            };
            return allergenImage;
        }


        /// <summary>
        /// The lookbehind accepts the key only at the start or right after ? or &amp;, and the lazy
        /// group stops at the next &amp; or the end. For "?ba=3&amp;b=2" with key "b", "ba" is
        /// skipped and "2" is returned; a missing key gives "".
        /// </summary>
        public static string ExtractValueFromQueryString(string queryString, string key)
        {
            Match match = Match(queryString, "(?<![^?&])" + key + "=(.*?)(&|$)");
            return (match.Success) ? match.Groups[1].Value : "";
        }

        /// <summary>
        /// Returns null when the request fails, the status is not a success, or the body is an
        /// empty array; otherwise only the first setting is kept.
        /// </summary>
        internal static async Task<SettingsModel?> GetSettings(string slug)
        {
            var settingsResponse = await MakeRequestAsync("SingleWeb/GetSettings?slug=" + slug, null, null, null);

            if (settingsResponse != null && settingsResponse.IsSuccessStatusCode)
            {
                string responseContent = await settingsResponse.Content.ReadAsStringAsync();
                if (responseContent != "[]"){
                    List<SettingsModel>? settingsList = JsonConvert.DeserializeObject<List<SettingsModel>>(responseContent);
                    if (settingsList != null && settingsList.Count > 0)
                    {
                        return settingsList.First();
                    }
                }
            }
            return null;
            
        }
        /// <summary>
        /// Sends a PUT with the uuid in the query and no body; the response is discarded.
        /// </summary>
        internal static async Task DoSetS3imgs(string uuid) => await MakeRequestAsync("Misc/uploadToS3?uuid="+ uuid, HttpMethod.Put, data: null);
        
        
        /// <summary>
        /// Updates the given object in place and returns that same instance, even if the request
        /// fails. Only the first row is read. Dir and Tlf are overwritten, and become null if their
        /// keys are absent.
        /// </summary>
        internal static async Task<SettingsModel?> DoGetInfo(SettingsModel? setting)
        {
            
            if (setting == null) return null;
            var infoBusinessResponse = await MakeRequestAsync($"SingleWeb/GetBussinesInfo?uuid={setting.Uuid}&idterminal={setting.IdTerminal}", null, null, null);

            if (infoBusinessResponse != null && infoBusinessResponse.IsSuccessStatusCode)
            {
                var jArray = JArray.Parse(await infoBusinessResponse.Content.ReadAsStringAsync());
                if (jArray != null && jArray.Any())
                {
                    if (string.IsNullOrEmpty(setting.TitleText))
                    {
                        setting.TitleText = (string)jArray.First()["businessname"];
                    }
                    setting.Dir     = (string)jArray.First()["dir"];
                    setting.Tlf     = (string)jArray.First()["tlf"];
                }
            }
            return setting;
        }
        
        /// <summary>
        /// Returns the deserialized group, family and article tree, or null when the call fails.
        /// </summary>
        internal static async Task<Root?> DoGetArticles(SettingsModel setting)
        {
            var articlesResponse =  await MakeRequestAsync($"SingleWeb/GetAllArticles?uuid={setting.Uuid}&idTerminal={setting.IdTerminal}", null, null, null);
            if (articlesResponse != null && articlesResponse.IsSuccessStatusCode)
            {
                // Leo el JSON y lo paso al METODO
                var jsonString = await articlesResponse.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<Root>(jsonString);
            }
            return null;
        }

        /// <summary>
        /// Posts the message to waiterCall using the default token and discards the response.
        /// </summary>
        internal static async Task SendMsg(object objMsg) => await MakeRequestAsync("waiterCall", HttpMethod.Post, objMsg);

        /// <summary>
        /// Builds the default bearer token from the server date, which is fetched without
        /// authorization. If that request throws or is unsuccessful, UtilsMethods.MySK is called
        /// with null instead.
        /// </summary>
        private static async Task<string> GetMySK()
        {
            try
            {
                var httpReq = new HttpRequestMessage { RequestUri = new Uri(apiUrl + "Misc/getServerDate"), Method = HttpMethod.Get };
                var httpClientHandler = new HttpClientHandler();
                var httpClient = new HttpClient(httpClientHandler) { BaseAddress = httpReq.RequestUri };
                var response = await httpClient.SendAsync(httpReq);
                if (response != null && response.IsSuccessStatusCode)
                {
                    var responseContent = await response.Content.ReadAsStringAsync();
                    // The body is a JSON string, so it is unwrapped first and then parsed with the
                    // invariant culture.
                    return UtilsMethods.MySK(DateTime.Parse(JsonConvert.DeserializeObject<string>(responseContent), CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // ignored
            }
            return  UtilsMethods.MySK(null);
        }
        
        /// <summary>
        /// Recomputes both counters in place; a null cart or item list leaves them unchanged. Total
        /// is reset first, so repeated calls do not accumulate.
        /// </summary>
        internal static void SeeWhatsInCart(Cart cart)
        {
            if (cart != null && cart.cartItems != null)
            {
                cart.NumberOfItems = cart.cartItems.Sum(x => x.article.Quantity);
                cart.Total = 0;
                // Prices are text that may use a comma decimal, so commas become dots before
                // invariant parsing. For example, Quantity 2 with Sale_price "3,50" gives 7.0, and
                // a combined item with PVP "1,00" adds 2 × 1.00, for a Total of 9.0.
                foreach (var cartItem in cart.cartItems)
                { 
                    // Precio artículo principal
                    double itemSubTotal = cartItem.article.Quantity * Convert.ToDouble(cartItem.article.Sale_price.Replace(",", "."), CultureInfo.InvariantCulture);
                    cart.Total += itemSubTotal;
                    
                    // Precio artículos combinados
                    foreach (Combinado combinado in cartItem.selectedCombined)
                    {
                        foreach (ElementosCombinado combinadoItem in combinado.Items)
                        {
                            // Each combined element's PVP is charged once per unit of the main
                            // article.
                            var currentPrice = cartItem.article.Quantity * Convert.ToDouble(combinadoItem.PVP.Replace(",", "."), CultureInfo.InvariantCulture);
                            cart.Total += currentPrice;
                        }
                    }
                }
            }
        }

    }

}
