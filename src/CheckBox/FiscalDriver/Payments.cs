using System.Collections.Generic;

namespace CheckBox.FiscalDriver
{
    /// <summary>
    /// The payments a receipt is closed with, as sent to the agent.
    /// </summary>
    public class PaymentInfoEx
    {
        public List<CardPayment> Payments { get; set; }
        public bool Print { get; set; }
        public string RelatedReceiptId { get; set; }
    }

    /// <summary>
    /// One payment: CASH or CASHLESS, the value in kopecks, and the card details of a cashless one.
    /// </summary>
    public class CardPayment
    {
        public string Type { get; set; }
        public double Value { get; set; }
        public string Label { get; set; }
        public string CardMask { get; set; }
        public string BankName { get; set; }
        public string AuthCode { get; set; }
        public string Rrn { get; set; }
        public string PaymentSystem { get; set; }
        public string OwnerName { get; set; }
        public string Terminal { get; set; }
        public string AcquirerAndSeller { get; set; }
        public string ReceiptNo { get; set; }
        public bool SignatureRequired { get; set; }
    }
}
