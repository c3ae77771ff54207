/*
 * Request body for the card payment call. PayTefRoot pairs Authentication credentials with
 * Parameters, which nests a Transaction and a Merchant redirect address. MakeRequestAsyncPayTeff
 * serializes it with Newtonsoft, so the JsonProperty names here are the exact keys sent.
 */
using Newtonsoft.Json;

namespace TordeLix.Models.PayTef
{
    /// <summary>
    /// Both parts are null unless assigned, and Newtonsoft writes null members as JSON null by
    /// default.
    /// </summary>
    public class PayTefRoot
    {
        [JsonProperty("authentication")]
        public Authentication authentication { get; set; }

        [JsonProperty("parameters")]
        public Parameters parameters { get; set; }
    }

    public class Authentication
    {
        [JsonProperty("username")]
        public string username { get; set; }

        [JsonProperty("password")]
        public string password { get; set; }

        [JsonProperty("tcod")]
        public string tcod { get; set; }
    }

    public class Merchant
    {
        [JsonProperty("merchantResultRedirectURL")]
        public string merchantResultRedirectURL { get; set; }
    }

    public class Parameters
    {
        [JsonProperty("transaction")]
        public Transaction transaction { get; set; }


        [JsonProperty("merchant")]
        public Merchant merchant { get; set; }
    }

    public class Transaction
    {
        [JsonProperty("opType")]
        public string opType { get; set; }

        [JsonProperty("isTesting")]
        public bool isTesting { get; set; }

        [JsonProperty("transactionReference")]
        public string transactionReference { get; set; }

        [JsonProperty("shownConcept")]
        public string shownConcept { get; set; }

        /// <summary>
        /// Sent as a JSON integer, so a fractional amount cannot be carried here and must be
        /// converted before it is set.
        /// </summary>
        [JsonProperty("transactionAmount")]
        public int transactionAmount { get; set; }

        [JsonProperty("language")]
        public string language { get; set; }

        [JsonProperty("expirationSeconds")]
        public int expirationSeconds { get; set; }
    }
}
