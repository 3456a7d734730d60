using System;
using Newtonsoft.Json;

namespace CheckBox.Driver.Models.Responses
{
    /// <summary>The register's info as the agent gives it.</summary>
    public class KasaInfo
    {
        public CashRegister Cash_register { get; set; }
        public DocumentsState Documents_state { get; set; }
    }

    public class CashRegister
    {
        [JsonProperty("id")]
        public Guid External_id { get; set; }
        public string Fiscal_number { get; set; }
    }

    /// <summary>The register's document counters.</summary>
    public class DocumentsState
    {
        public long Last_receipt_code { get; set; }
        public long Last_active_receipt_code { get; set; }
        public long Last_report_code { get; set; }
    }
}
