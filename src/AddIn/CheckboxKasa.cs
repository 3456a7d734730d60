/*
 * Exposes a COM-visible fiscal register driver whose methods take driver-interface calls, log most
 * of them through Serilog, and forward them to inherited AddIn operations that open shifts, build
 * receipts and close them with payments. A sale usually runs OpenCheck, then PrintFiscalString
 * once per line, then CloseCheck or CloseCheckExt. Optional header, footer, email, phone or
 * related-receipt calls can come before the close. State carries between these calls through the
 * isReturn field and inherited members such as Header, Footer, Barcode, Uktzed and exciseBarcodes.
 * Amounts arrive as doubles in currency units and are passed on in hundredths, rounded. Per-line
 * tax codes are resolved through the tableTaxes map, which SetParameter can adjust.
 */
using CheckBox.FiscalDriver;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Serilog; 
using System.Xml.Serialization;
using System.Xml;

namespace AddIn
{
    /// <summary>
    /// These attributes register the class for COM, so clients create it by this ProgId or fixed
    /// Guid and see IAddin as its default interface. Changing the Guid or ProgId changes how
    /// existing clients find the object.
    /// </summary>
    [ProgId("AddIn.CheckboxKasa")]
    [ComVisible(true)]
    [Guid("654ABCDB-92BB-48B8-962F-EA396EC214F1")]
    [ComDefaultInterface(typeof(IAddin))]
    [Description("Checkbox AddIn")]
    public class CheckboxKasa : AddIn, IAddin
    {
        /// <summary>
        /// Helper that holds the payment label list set in the constructor and renders the
        /// parameter XML returned by GetParameters.
        /// </summary>
        private readonly AddinBase _b;
        /// <summary>
        /// Set through SetParameter under the name "Adress", spelled as it stands.
        /// </summary>
        public string Address { get; set; }
        /// <summary>
        /// Open passes this as a string to InitFromCustomPort, so it stays 0 unless
        /// SetParameter("Port", ...) ran first.
        /// </summary>
        public int Port { get; set; }
        public string DeviceId { get; set; }
        /// <summary>
        /// Set by OpenCheck and read by every later PrintFiscalString call, so it applies to each
        /// line until the next OpenCheck.
        /// </summary>
        private bool isReturn = false;
        /// <summary>
        /// Maps a "Tax_&lt;rate&gt;" key to the tax code passed with each receipt line.
        /// SetParameter can overwrite a value but cannot add a key. PrintFiscalString builds the
        /// key from the integer part of the VAT rate.
        /// </summary>
        public Dictionary<string, uint> tableTaxes { get; set; } = new Dictionary<string, uint>() {
            { "Tax_0", 0},  // ПДВ 0%
            { "Tax_20", 1}, // ПДВ 20% 
            { "Tax_14", 2}, // ПДВ 14%
            { "Tax_Excise", 3}, // ПДВ на підакцизні товари, тутун, алкоголь
            { "Tax_7", 4} // ПДВ 7%   
        };
        public CheckboxKasa()
        {
			Log.Information("CheckboxKasa constructor"); 
            // The helper must exist before the payment list is assigned to it at the end of the
            // constructor.
            _b = new AddinBase();
            // Default labels are filled in only when the payment list is missing or empty.
            // CloseCheck uses entry 0 as the cash label, and CloseCheckExt uses entries from 1
            // onward for card amounts.
            if ((Config?.Driver?.Payments?.Count ?? 0) == 0)
            {
                if (Config == null)
                    Config = new ConfigInfo();
                if (Config.Driver == null)
                    Config.Driver = new Driver();
                if ((Config.Driver.Payments?.Count ?? 0) == 0)
                    Config.Driver.Payments = new List<string>() { "Готівка", "Безготівкова", "Кредит", "Сертифікат" };
            }
            // This assigns the same List reference, so later edits to the list's contents show up
            // in both places.
            _b.typeOfPayments = Config?.Driver?.Payments ?? new List<string>();
        }

        public string GetErrorDescription()
        {
            Log.Information("Call GetErrorDescription");
            // Returns the text stored by the most recent SetError or base-class failure; it is not
            // cleared by successful calls.
            return lastErrorText;
        }

        public int GetInterfaceRevision()
        {
            Log.Information("Call GetErrorDescription");
            // Same interface revision that GetDescription reports.
            return 3003;
        }

        public string GetVersion()
        {
            Log.Information("Call Version(ПолучитьНомерВерсии)");
            return ShortVersion;
        }

        public bool DeviceTest(out string description, out string demoIsActivated)
        {
            description = "";
            demoIsActivated = "";
            // Always reports success with empty texts and contacts no device.
            return true;
        }

        public bool GetDescription(out string Наименование, out string Описание, out string ТипОборудования, out int РевизияИнтерфейса, out bool ИнтеграционнаяБиблиотека, out bool ОсновнойДрайверУстановлен, out string URLCкачивания)
        {
            Log.Information("Call ПолучитьОписание");
            Наименование = "Checkbox Addin";
            Описание = "Зовнішня компонента для 1С Checkbox";
            ТипОборудования = "ФискальныйРегистратор";
            // Must match the value returned by GetInterfaceRevision.
            РевизияИнтерфейса = 3003;
            ИнтеграционнаяБиблиотека = false;
            ОсновнойДрайверУстановлен = true;
            URLCкачивания = "http://fiscal-driver.example";
            return true;
        }

        public long GetLastError(out string errorDescription)
        {
            Log.Information("Call GetLastError");
            errorDescription = lastErrorText;
            // The return code is 0 on every path; only the description carries the error.
            return 0;
        }

        public bool GetParameters(out string ПараметрыДрайвера)
        {
            ПараметрыДрайвера = _b.GetXmlParameters();
            Log.Information("Call GetParameters, ПараметрыДрайвера=" + ПараметрыДрайвера);
            return true;
        }

        public bool SetParameter(string name, object value)
        {
            Log.Information($"Call SetParameter name={name}, value={value}");
            // The null value check runs before the name check, so a null value with an empty name
            // reports the value error.
            if (value == null)
            {
                SetError(Error.Значение_параметра_не_может_быть_пустым, null);
                return false;
            }

            if (String.IsNullOrEmpty(name))
            {
                SetError(Error.Имя_параметра_не_может_быть_пустым, null);
                return false;
            }

            // Names are matched case-insensitively, so "PORT" and "port" both set Port.
            if (String.Compare(name, "Adress", StringComparison.OrdinalIgnoreCase) == 0)
            {
                try
                {
                    Address = Convert.ToString(value);
                }
                catch (Exception e)
                {
                    SetError(Error.Ошибка_преобразования_параметра, e.Message);
                    return false;
                }
            }
            else if (String.Compare(name, "Port", StringComparison.OrdinalIgnoreCase) == 0)
            {
                try
                {
                    // Convert.ToInt32 throws on text such as "abc" or on values outside int range,
                    // and the catch turns that into a conversion error.
                    Port = Convert.ToInt32(value);
                }
                catch (Exception e)
                {
                    SetError(Error.Ошибка_преобразования_параметра, e.Message);
                    return false;
                }
            }
            else if (String.Compare(name, "DeviceId", StringComparison.OrdinalIgnoreCase) == 0)
            {
                try
                {
                    DeviceId = Convert.ToString(value);
                }
                catch (Exception e)
                {
                    SetError(Error.Ошибка_преобразования_параметра, e.Message);
                    return false;
                }
            }
            else if (name.StartsWith("Tax_", StringComparison.OrdinalIgnoreCase) && tableTaxes.ContainsKey(name)) 
            {
                try
                {
                    // Convert.ToUInt32 throws for negative numbers, so a code like -1 ends in a
                    // conversion error rather than being stored.
                    tableTaxes[name] = Convert.ToUInt32(value); 
                }
                catch (Exception e)
                {
                    SetError(Error.Ошибка_преобразования_параметра, e.Message);
                    return false;
                }
            }
            else
            {
                SetError(Error.Неизвестный_параметр, "<" + name + "> со значением <" + value + ">");
                return false;
            }
            return true;
        }

        public bool Open(out string ИдУстройства)
        {
            Log.Information("Call Open");
            // The id handed back is whatever DeviceId was last set to, possibly null.
            ИдУстройства = DeviceId;
            // Instance discovery runs before initialization on the configured port; the result of
            // InitFromCustomPort becomes the result of Open.
            FindInstances();
            return InitFromCustomPort(Port.ToString());
        }

        public bool Close(string ИдУстройства)
        {
            Log.Information("Call Close");
            // Always succeeds without releasing anything.
            return true;
        }

        public bool GetAdditionalActions(out string ДополнительныеДействия)
        {
            Log.Information("Call GetAdditionalActions");
            ДополнительныеДействия = "";
            return true;
        }

        public bool DoAdditionalAction(string ИмяДействия)
        {
            // Always fails, because GetAdditionalActions advertises an empty action list.
            SetError(Error.Не_предусмотрено_дополнительных_действий, null);
            return false;
        }

        public bool OpenShift(string ИдУстойства)
        {
            Log.Information("Call ОткрытьСмену");
            return OpenShift();
        }

        public bool OpenCheck(string ИдУстойства, bool ФискальныйЧек,
            bool ЧекВозврата, bool АнулироватьОткрытыйЧек, out int НомерЧека,
            out int НомерСмены)
        {
            Log.Information($"Call ОткрытьЧек, ИдУстойства={ИдУстойства}, " +
                $"ФискальныйЧек={ФискальныйЧек}, ЧекВозврата={ЧекВозврата}");
            // Receipt and shift numbers are always returned as 0 and are not read from the device.
            НомерЧека = 0;
            НомерСмены = 0;
            // The return flag is stored before the fiscal check, so it is also updated when a
            // non-fiscal receipt is requested.
            isReturn = ЧекВозврата;
            if (!ФискальныйЧек)
            {
                // Non-fiscal checks are turned into a null receipt right away, and no receipt is
                // opened for items.
                return CreateNullReceipt();
            }

            return OpenReceipt(CashierName);
        }

        /// <summary>
        /// Counts digits after the point in the invariant string form. Decimal keeps its scale, so
        /// 1.250m gives "1.250" and returns 3, while 7m returns 0.
        /// </summary>
        private int CountDecimalPlaces(decimal number)
        {
            string str = number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            int index = str.IndexOf('.');
            return index == -1 ? 0 : str.Length - index - 1;
        }

        /// <summary>
        /// Rounds to an integer with cascading rounding. It first rounds away from zero, and when
        /// that lowered the magnitude it scans up to five decimals. The first digit of 5 or more
        /// pushes the value up, and a digit of 3 or less stops the scan. For 2.46, plain rounding
        /// gives 2; digit 4 continues the scan, digit 6 adds 0.05 and rounds 2.51 to 3. For 2.34,
        /// digit 3 stops the scan and the result stays 2.
        /// </summary>
        private int Round(decimal value)
        {
            var result = (int)Math.Round(value, MidpointRounding.AwayFromZero);
            if (Math.Abs(value) > Math.Abs(result))
            {
                var afterDotAmount = Math.Min(CountDecimalPlaces(value), 5);
                if (afterDotAmount > 0)
                {
                    Log.Information("Alternative round");
                    for (int i = 1; i <= afterDotAmount; i++)
                    {
                        // Takes the i-th decimal digit as a positive number; for 2.46 with i = 2,
                        // 246 % 10 gives 6.
                        var val = (int)Math.Abs(value * (decimal)Math.Pow(10, i) % 10);
                        if (val >= 5)
                        {
                            result = (int)Math.Round(value + (decimal)((value > 0 ? 1 : -1) * 5) / (decimal)Math.Pow(10, i),
                                MidpointRounding.AwayFromZero);
                            // Setting i to the last index ends the loop after this pass.
                            i = afterDotAmount;
                        }
                        else if (val <= 3)
                            i = afterDotAmount;
                    }
                }
            }

            Log.Information($"Round: {value} -> {result}");

            return result;
        }
        public bool PrintFiscalString(string ИдУстойства, string Наименование,
            double Количество, double Цена, double Сумма, long Отдел,
            double НДС, string ДопРеквизиты = "")
        {
            Log.Information(
                $"Call НапечататьФискСтроку ИдУстойства={ИдУстойства}, " +
                $"Наименование={Наименование}, Количество={Количество}," +
                $" Цена={Цена}, Сумма={Сумма}, Отдел={Отдел}, НДС={НДС}");
            // Collects tax codes for this line. An excise code, if any, goes in before the rate
            // code found below.
            List<int> taxes = new List<int>();
            if (!string.IsNullOrEmpty(ДопРеквизиты))
            {
                Log.Information("Call НапечататьФискСтроку ДопРеквизиты= " +
                    ДопРеквизиты);
                var xs = new XmlSerializer(typeof(Table));
                // The reader forbids DTDs and has no resolver, so a document with a DTD makes
                // parsing throw instead of loading anything external. Parse errors are not caught
                // here and reach the caller.
                var reader = XmlReader.Create(new StringReader(ДопРеквизиты),
                    new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                // Expects a root element Table with one Record child whose attributes are VAT,
                // IsExcisable, UKTZED and ExciseStampBarcode, for example <Table><Record VAT="20"
                // IsExcisable="true"/></Table>.
                var table = (Table)xs.Deserialize(reader);
                reader.Close();
                // A parseable VAT attribute replaces the НДС argument for the rest of the method,
                // including the excise choice and the table lookup. Parsing uses the current
                // culture's number format.
                if (Double.TryParse(table.Record.VAT, out double vat))
                {
                    НДС = vat;
                }
                if (Boolean.TryParse(table.Record.IsExcisable, out bool isExcisable) && isExcisable)
                {
                    // Excisable goods get code 4 at a 20 rate and code 12 at any other rate; this
                    // is in addition to the rate code added later.
                    if (НДС == 20)
                        taxes.Add(4);
                    else
                        taxes.Add(12);
                }
                if (!string.IsNullOrEmpty(table.Record.UKTZED))
                {
                    // Stored on the inherited receipt state, not on the line, so it stays in place
                    // until something else overwrites it.
                    Uktzed = table.Record.UKTZED;
                }
                if (!String.IsNullOrEmpty(table.Record.ExciseStampBarcode))
                {
                    // Each comma-separated stamp is appended to the inherited list as written,
                    // with no trimming; "A, B" yields "A" and " B".
                    foreach (var barcode in table.Record.ExciseStampBarcode.Split(','))
                    {
                        exciseBarcodes.Add(barcode);
                    }
                }
            }
            // Line value in hundredths before rounding. A price of 12.345 and a quantity of 3 give
            // 3703.5.
            decimal item_summa = (decimal)Цена * (decimal)Количество * 100;
            Log.Information($"Calculation summa: {item_summa}");
            // Takes only the first digit after the point: for 3703.5 it is 5, and for 3703.49 it
            // is 4, so later digits are ignored.
            int before_round = (int)Math.Abs(item_summa * 10 % 10);
            item_summa = Math.Truncate(item_summa);
            Log.Information($"Calculation summa: {item_summa}");
            Log.Information($"0.{before_round}");
            if (before_round >= 5)
            {
                // Rounds half away from zero on that single digit: 3703.5 truncates to 3703 and
                // becomes 3704, and -3703.5 becomes -3704.
                item_summa += item_summa > 0 ? 1 : -1;
            }
            Log.Information($"Calculation summa: {item_summa}");
            // Discount is the given line total in hundredths minus the computed value. With Сумма
            // 37.00 and the 3704 above, it is -4, so a total lower than price times quantity gives
            // a negative number.
            decimal discount = (decimal)Сумма * 100 - item_summa;
            Log.Information($"Calculation discount: {discount}");
            Log.Information(
                $"Call НапечататьФискСтроку ИдУстойства={ИдУстойства}, " +
                $"Наименование={Наименование}, Количество={Количество}," +
                $" Цена={Цена}, Сумма={Сумма}, Отдел={Отдел}, НДС={НДС}, discount={discount}, isReturn={isReturn}");
            bool isTaxFind = false;
            // The cast truncates the rate, so 20.0 gives "Tax_20" and 7.5 gives "Tax_7"; with the
            // default table "Tax_20" yields code 1.
            string keyVal = $"Tax_{(int)НДС}";
            try
            {
                if (tableTaxes.Count > 0 && tableTaxes.ContainsKey(keyVal))
                {
                    taxes.Add((int)tableTaxes[keyVal]);
                    isTaxFind = true;
                }
            }
            catch (ArgumentNullException err)
            {
                Log.Fatal(err.Message);
            }
            catch (Exception err)
            {
                Log.Fatal(err.Message);
            }
            // Fallback when the key is absent: rate 20 adds code 1 and rate 7 adds code 4. Any
            // other unmapped rate adds no rate code at all.
            if(!isTaxFind)
            {
                if (НДС == 20)
                {
                    taxes.Add(1);
                }
                if (НДС == 7)
                {
                    taxes.Add(4);
                }
            }
            // The price goes on in hundredths through Math.Round on a double, which uses
            // round-half-to-even. Quantity stays in its original units, and the return flag comes
            // from the last OpenCheck.
            return AddReceiptItem(Наименование, Math.Round(Цена * 100), Количество, taxes,
                (double)discount, isReturn);
        }

        public bool PrintHeaderString(string ИдУстойства, string СтрокаТекста)
        {
            Log.Information("Call НапечататьШапкуЧека, СтрокаТекста=" + СтрокаТекста);
            // Appends with no separator, so lines "A" and "B" become "AB". CloseCheck sends this
            // text through UpdateReceipt.
            Header += СтрокаТекста;
            return true;
        }

        public bool PrintFooterString(string ИдУстойства, string СтрокаТекста)
        {
            Log.Information("Call НапечататьПодвалЧека, СтрокаТекста=" +
                СтрокаТекста);
            Footer += СтрокаТекста;
            return true;
        }

        public bool PrintNonFiscalString(string ИдУстойства, string СтрокаТекста)
        {
            Log.Information("Call НапечататьНефискСтроку, СтрокаТекста=" +
                СтрокаТекста);
            // Each call replaces the text and creates a separate non-fiscal receipt at once; lines
            // are not gathered into one receipt.
            NonFiscalText = СтрокаТекста;
            return CreateNonFiscalReceipt();
        }

        public bool PrintBarCode(string ИдУстойства, string ТипШтрихкода, string Штрихкод)
        {
            Log.Information("Call НапечататьШтрихКод, ТипШтрихкода=" +
                ТипШтрихкода + ", Штрихкод=" + Штрихкод);
            // The barcode is kept in Barcode, which CloseCheck also checks before updating a
            // receipt, and a non-fiscal receipt is created right away.
            Barcode = Штрихкод;
            return CreateNonFiscalReceipt();
        }

        public bool AddReceiptToPay(string ИдУстойства, int PayType, string PayLabel,
            double Sum, string cardMask = "", string bankName = "",
            string authCode = "", string rrn = "", string paymentSystem = "", string ownerName = "", string terminal = "",
            string acquirerAndSeller = "", string receiptNo = "", bool signatureRequired = false)
        {
            // The short log form is used for type 0, and the long form with card details for any
            // other type. Every argument is still passed on below.
            if (PayType == 0)
            {
                Log.Debug($"Calling method ДобавитьОплату({PayType}, {PayLabel}, {Sum})");
            }
            else
            {
                Log.Debug($"Calling method ДобавитьОплату({PayType}, {PayLabel}, {Sum}, {cardMask}, {bankName}, {authCode}, {rrn}, {paymentSystem}, {ownerName}, {terminal}, {acquirerAndSeller}, {receiptNo}, {signatureRequired})"); 
            }
            return AddReceiptPay(PayType, PayLabel, Sum, cardMask, bankName, authCode, rrn, paymentSystem, ownerName, terminal,
                acquirerAndSeller, receiptNo, signatureRequired);
        }

        public bool CloseCheck(string ИдУстойства, double НаличнаяОплата,
            double ОплатаКартой, double ОплатаКредитом,
            double ОплатаСертификатом)
        {
            Log.Information($"Call ЗакрытьЧек, НаличнаяОплата={НаличнаяОплата}, " +
                $"ОплатаКартой={ОплатаКартой}, ОплатаКредитом={ОплатаКредитом}," +
                $" ОплатаСертификатом={ОплатаСертификатом}");
            // Header, footer, barcode or a discount payload make the open receipt get updated
            // before payment, so this text only reaches receipts closed here.
            if(!string.IsNullOrEmpty(Header) ||
                !string.IsNullOrEmpty(Footer) ||
                !string.IsNullOrEmpty(Barcode) ||
                discountPayload != null)
            {
                UpdateReceipt();
            }
            PaymentInfoEx paymentInfoEx = new PaymentInfoEx()
            {
                Payments = GetPayments ?? new List<CardPayment>(),
                Print = true
            };
            // Set when SetRetCheckNum linked this sale to an earlier receipt.
            if (!string.IsNullOrEmpty(RelatedReceiptId))
            {
                paymentInfoEx.RelatedReceiptId = RelatedReceiptId;
            }
            if (paymentInfoEx.Payments.Count == 0)
            {
                // Amounts of zero or less are skipped, and each positive amount is sent in
                // hundredths, so 125.5 becomes 12550. Cash uses the first configured label, while
                // the other three use fixed labels.
                if (НаличнаяОплата > 0.0)
                {
                    paymentInfoEx.Payments.Add(new CardPayment()
                    {
                        Type = "CASH",
                        Value = Math.Round(НаличнаяОплата * 100),
                        Label = Config.Driver.Payments[0]
                    });
                }
                if (ОплатаКартой > 0.0)
                {
                    paymentInfoEx.Payments.Add(new CardPayment()
                    {
                        Type = "CASHLESS",
                        Value = Math.Round(ОплатаКартой * 100),
                        Label = "Безготівкова"
                    });
                }
                if (ОплатаКредитом > 0.0)
                {
                    paymentInfoEx.Payments.Add(new CardPayment()
                    {
                        Type = "CASHLESS",
                        Value = Math.Round(ОплатаКредитом * 100),
                        Label = "Кредит"
                    });
                }
                if (ОплатаСертификатом > 0.0)
                {
                    paymentInfoEx.Payments.Add(new CardPayment()
                    {
                        Type = "CASHLESS",
                        Value = Math.Round(ОплатаСертификатом * 100),
                        Label = "Сертифікат"
                    });
                }
            }
            return CloseReceipt(paymentInfoEx);
        }

        public bool CloseCheckExt(string ИдУстойства, double НаличнаяОплата,
            double[] ОплатаКартой, double ОплатаКредитом,
            double ОплатаСертификатом)
        {
            Log.Information($"Call ЗакрытьЧекРасш, НаличнаяОплата={НаличнаяОплата}," +
                $" ОплатаКартой={ОплатаКартой}, ОплатаКредитом={ОплатаКредитом}," +
                $" ОплатаСертификатом={ОплатаСертификатом}");
            // Unlike CloseCheck, this builds the payment list only from its arguments and does not
            // call UpdateReceipt.
            PaymentInfoEx paymentInfoEx = new PaymentInfoEx()
            {
                Payments = new List<CardPayment>(),
                Print = true
            };
            if (!string.IsNullOrEmpty(RelatedReceiptId))
            {
                paymentInfoEx.RelatedReceiptId = RelatedReceiptId;
            }
            if (НаличнаяОплата > 0.0)
            {
                paymentInfoEx.Payments.Add(new CardPayment()
                {
                    Type = "CASH",
                    Value = Math.Round(НаличнаяОплата * 100),
                    Label = Config.Driver.Payments[0]
                });
            }
            // Card amount x uses configured label x+1. With the four default labels, three card
            // amounts map to indices 1 to 3, and a longer array needs a longer list in the
            // configuration.
            for (int x = 0; x < ОплатаКартой.Length; x++)
            {
                if (ОплатаКартой[x] > 0.0)
                {
                    paymentInfoEx.Payments.Add(new CardPayment()
                    {
                        Type = "CASHLESS",
                        Value = Math.Round(ОплатаКартой[x] * 100),
                        Label = Config.Driver.Payments[x+1]
                    });
                }
            }
            if (ОплатаКредитом > 0.0)
            {
                paymentInfoEx.Payments.Add(new CardPayment()
                {
                    Type = "CASHLESS",
                    Value = Math.Round(ОплатаКредитом * 100),
                    Label = "Кредит"
                });
            }
            if (ОплатаСертификатом > 0.0)
            {
                paymentInfoEx.Payments.Add(new CardPayment()
                {
                    Type = "CASHLESS",
                    Value = Math.Round(ОплатаСертификатом * 100),
                    Label = "Сертифікат"
                });
            }
            return CloseReceipt(paymentInfoEx);
        }

        public bool CancelCheck(string ИдУстойства)
        {
            Log.Information("Call ОтменитьЧек");
            return DeleteActiveReceipt();
        }

        public bool CreateCopy(string ИдУстойства)
        {
            Log.Information("Call КопияЧека");
            return CreateCopy();
        }

        public bool CashInOutcome(string ИдУстойства, double Сумма)
        {
            Log.Information($"Call НапечататьЧекВнесенияВыемки, Сумма={Сумма}");
            // Sends the amount in hundredths; 150.25 becomes 15025.
            return CreateServiceReceipt(Math.Round(Сумма * 100));
        }

        public bool CashInOutcomeExt(string ИдУстойства,
            string ДанныеЧекаXML, double Сумма)
        {
            Log.Information($"Call НапечататьЧекВнесенияВыемки Ext, Сумма={Сумма}");
            // The XML is only logged; only the amount reaches the service receipt.
            if(!String.IsNullOrEmpty(ДанныеЧекаXML))
            {
                Log.Information($"Call НапечататьЧекВнесенияВыемки Ext ДанныеЧекаXML = {ДанныеЧекаXML}");
            }
            return CreateServiceReceipt(Math.Round(Сумма * 100));
        }

        public bool PrintXReport(string ИдУстойства)
        {
            Log.Information("Call НапечататьОтчетБезГашения");
            return CreateXReport();
        }

        public bool PrintZReport(string ИдУстойства)
        {
            Log.Information("Call НапечататьОтчетСГашением");
            // The Z report is done by closing the shift.
            return CloseShift();
        }

        public bool OpenCashDrawer(string ИдУстойства)
        {
            Log.Information("Call ОткрытьДенежныйЯщик");
            // Reports success without any device action.
            return true;
        }

        public bool GetLineLength(string ИдУстойства, out int ШиринаСтроки)
        {
            Log.Information("Call ПолучитьШиринуСтроки");
            // Fixed width returned without asking the device.
            ШиринаСтроки = 58;
            return true;
        }

        public bool PrintNullReceipt(string ИдУстойства)
        {
            Log.Information("Call PrintNullReceipt");
            return CreateNullReceipt();
        }


        /// <summary>
        /// The type argument is ignored. Any exception, including a date parse failure inside the
        /// report call, becomes an internal error with the exception message.
        /// </summary>
        public bool PrintPeriodicReport(int type, string from, string to)
        {
            Log.Information("Call PrintPeriodicReport");
            try
            {
                return CreatePeriodicalReport(from, to, false);
            }
            catch (Exception e)
            {
                SetError(Error.Внутренняя_ошибка, e.Message);
                return false;
            }
        }

        public bool PrintPeriodicReportOfDate(int type, string from, string to, bool isShort = false)
        {
            Log.Information("Call PrintPeriodicReportOfDate");
            try
            {
                // Same as PrintPeriodicReport except that the short-form flag is passed through.
                return CreatePeriodicalReport(from, to, isShort);
            }
            catch (Exception e)
            {
                SetError(Error.Внутренняя_ошибка, e.Message);
                return false;
            }
        }

        public bool PrintCashWithdrawalReceipt(int paymentType, double cash, double commission, string cardMask, string bankName, string authCode, string rrn,
            string paymentSystem, string ownerName, string terminal, string acquirerAndSeller, string receiptNo, bool signatureRequired = true)
        {
            Log.Information("Call PrintCashWithdrawalReceipt");
            return CashWithdrawalReceipt(paymentType, cash, commission, cardMask, bankName, authCode, rrn, paymentSystem, ownerName, terminal, acquirerAndSeller, receiptNo, signatureRequired); 
        }

        public bool SetEmail(string ИдУстойства, string email)
        {
            Log.Information("Calling method [SetEmail], email = " + email);
            // Stored for a later receipt; it is not sent anywhere here.
            UserEmail = email;
            return true;
        }

        public bool SetPhone(string ИдУстойства, string phone)
        {
            Log.Information("Calling method [SetPhone], phone = " + phone);
            UserPhone = phone;
            return true;
        }

        public bool SetRetCheckNum(string Number)
        {
            Log.Information("Calling method [SetRetCheckNum], Number = " + Number);
            // The number links the next close to an earlier receipt through RelatedReceiptId,
            // which both close methods read.
            return SetRelatedReceipt(Number);
        }
        
        public bool GetLastReceiptId(string ИдУстойства, out string id)
        {
            Log.Information("Calling method [GetLastReceiptId], ИдУстойства=" + ИдУстойства);
            // Null when no receipt has been completed, and the method then returns false.
            id = lastReceipt?.ExternalId;
            Log.Information("Id = " + id);
            // Returns true only when an id with non-space characters is available.
            return !string.IsNullOrWhiteSpace(id);
        }

        public bool GetLastReceiptFiscalNumber(string ИдУстойства, out string ФискальныйНомерЧека)
        {
            Log.Information("Calling method [GetLastReceiptFiscalNumber], ИдУстойства=" + ИдУстойства);
            ФискальныйНомерЧека = lastReceipt?.FiscalCode;
            Log.Information("ФискальныйНомерЧека = " + ФискальныйНомерЧека);
            // Returns false when the fiscal code is missing or blank.
            return !string.IsNullOrWhiteSpace(ФискальныйНомерЧека);
        }

        public bool GetLastReceiptQRTaxUrl(string ИдУстойства, out string QRTaxUrl)
        {
            Log.Information("Calling method [GetLastReceiptQRTaxUrl], ИдУстойства=" + ИдУстойства);
            QRTaxUrl = lastReceipt?.QRTaxUrl;
            Log.Information("QRTaxUrl = " + QRTaxUrl);
            // Returns false when the QR tax URL is missing or blank.
            return !string.IsNullOrWhiteSpace(QRTaxUrl);
        }
        /// <summary>
        /// Root object for the extra line data read by PrintFiscalString. XmlSerializer takes the
        /// root element name Table from the class name.
        /// </summary>
        [Serializable]
        public class Table
        {
            [XmlElement("Record")]
            public TableRecord Record { get; set; }

        }
        /// <summary>
        /// Each attribute is read as text, and PrintFiscalString does its own parsing. IsExcisable
        /// counts only when bool.TryParse accepts it, such as "true" or "True".
        /// </summary>
        [Serializable]
        public class TableRecord
        {
            [XmlAttribute] public string VAT { get; set; }
            [XmlAttribute] public string IsExcisable { get; set; }
            [XmlAttribute] public string UKTZED { get; set; }
            [XmlAttribute] public string ExciseStampBarcode { get; set; }
        }
    }
}
