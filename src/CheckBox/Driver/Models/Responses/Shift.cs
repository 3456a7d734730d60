using Newtonsoft.Json;

namespace CheckBox.Driver.Models.Responses
{
    /// <summary>One shift of the register; its Id is the shift's serial number.</summary>
    public class Shift
    {
        [JsonProperty("serial")]
        public long Id { get; set; }
        public string Status { get; set; }
        public ShiftBalance Balance { get; set; }
    }

    /// <summary>The shift's cash balance and its movements, in kopecks.</summary>
    public class ShiftBalance
    {
        public long Initial { get; set; }
        public long Balance { get; set; }
        public long Cash_sales { get; set; }
        public long Card_sales { get; set; }
        public long Cash_returns { get; set; }
        public long Card_returns { get; set; }
        public long Service_in { get; set; }
        public long Service_out { get; set; }
    }
}
