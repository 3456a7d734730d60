using System.Collections.Generic;
using CheckBox.FiscalDriver;

namespace CheckBox.Driver.Models.Schemas
{
    /// <summary>A sale or return receipt, built on the driver's side and sent whole when it closes.</summary>
    public class ReceiptPayload
    {
        public List<Good> Goods { get; set; } = new List<Good>();
        public List<CardPayment> Payments { get; set; }
        public List<Discount> Discounts { get; set; }
        public Delivery Delivery { get; set; }
        public string RelatedReceiptId { get; set; }
        public string Header { get; set; }
        public string Footer { get; set; }
        public string Barcode { get; set; }
        public bool Print { get; set; }
    }

    /// <summary>One line: price in kopecks, quantity in thousandths.</summary>
    public class Good
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public long Price { get; set; }
        public string Barcode { get; set; }
        public long Quantity { get; set; }
        public List<int> Taxes { get; set; }
        public bool IsReturn { get; set; }
        public List<Discount> Discounts { get; set; }
        public string Uktzed { get; set; }
        public List<string> ExciseBarcodes { get; set; }
    }

    /// <summary>Type DISCOUNT or EXTRA_CHARGE, mode VALUE (kopecks) or PERCENT.</summary>
    public class Discount
    {
        public string Type { get; set; }
        public string Mode { get; set; }
        public long Value { get; set; }
    }

    public class Delivery
    {
        public List<string> Emails { get; set; }
        public string Phone { get; set; }
    }
}
