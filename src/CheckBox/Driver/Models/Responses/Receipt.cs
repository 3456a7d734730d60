using Newtonsoft.Json;

namespace CheckBox.Driver.Models.Responses
{
    /// <summary>A receipt the agent has registered.</summary>
    public class Receipt
    {
        [JsonProperty("id")]
        public string ExternalId { get; set; }
        public string FiscalCode { get; set; }
        [JsonProperty("tax_url")]
        public string QRTaxUrl { get; set; }
    }
}
