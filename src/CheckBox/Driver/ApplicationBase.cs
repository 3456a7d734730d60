using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using CheckBox.Driver.Exceptions;
using CheckBox.Driver.Internal;
using CheckBox.Driver.Models.Responses;
using CheckBox.Driver.Models.Schemas;
using CheckBox.FiscalDriver;
using Newtonsoft.Json;
using Serilog;

namespace CheckBox.Driver
{
    /// <summary>
    /// The driver's core under both COM classes. The receipt is built on this side and sent whole to
    /// the cash register agent when it closes; every other document is one call to the agent. A
    /// document that needs a shift opens one when none is open. Every call ends in true or false,
    /// and the reason of a false is in lastErrorText.
    /// </summary>
    public abstract class ApplicationBase
    {
        private static readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Checkbox", "FiscalDriver");
        private AgentClient agent;
        private ReceiptPayload activeReceipt;
        private List<CardPayment> payments;

        protected ConfigInfo Config { get; set; }
        protected KasaInfo kasaInfo;
        protected Shift currentShift;
        protected long? lastShiftId;
        protected bool isShiftOpen;
        protected Receipt lastReceipt;
        protected string lastErrorText;
        protected bool isAgentRunning;

        protected string CashierName { get; set; }
        protected string GoodName { get; set; }
        protected string Header { get; set; }
        protected string Footer { get; set; }
        protected string Barcode { get; set; }
        protected string NonFiscalText { get; set; }
        protected string ItemBarcode { get; set; }
        protected string UserEmail { get; set; }
        protected string UserPhone { get; set; }
        protected string RelatedReceiptId { get; set; }
        protected string Uktzed { get; set; }
        protected List<string> exciseBarcodes = new List<string>();
        protected List<Discount> discountPayload;

        /// <summary>The payments added by AddReceiptPay since the last close, or null.</summary>
        protected List<CardPayment> GetPayments => payments;

        protected string ShortVersion => DriverInformations.VersionShort;

        static ApplicationBase()
        {
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Debug()
                .WriteTo.File(Path.Combine(DataFolder, "logs", "driver-.log"), rollingInterval: RollingInterval.Day)
                .CreateLogger();
        }

        protected ApplicationBase()
        {
            Log.Information(DriverInformations.GetFullInfo());
            Config = JsonConvert.DeserializeObject<ConfigInfo>(File.ReadAllText(Path.Combine(Path.GetDirectoryName(DriverInformations.Location), "settings.json")));
            agent = new AgentClient(Config.AgentHost, Config.AgentPort);
        }

        /// <summary>
        /// Runs one exchange with the agent: a refusal or an agent that doesn't answer ends in false
        /// with the reason in lastErrorText, and nothing throws to the COM caller.
        /// </summary>
        private bool Call(Action action, [CallerMemberName] string name = null)
        {
            Log.Debug("Agent call [{name}]", name);
            try
            {
                action();
                isAgentRunning = true;
                return true;
            }
            catch (AgentException e)
            {
                isAgentRunning = true;
                lastErrorText = e.Message;
            }
            catch (HttpRequestException e)
            {
                isAgentRunning = false;
                lastErrorText = $"Агент каси не відповідає ({agent.Address}): {e.GetBaseException().Message}";
            }
            catch (Exception e)
            {
                lastErrorText = e.Message;
            }
            Log.Error("[{name}] {error}", name, lastErrorText);
            return false;
        }

        protected bool FindInstances() => InitFromCustomPort("0");

        /// <summary>Selects the agent on that port, the settings' port when it is 0, and checks that it answers.</summary>
        protected bool InitFromCustomPort(string port)
        {
            return Call(() =>
            {
                var number = int.Parse(port, CultureInfo.InvariantCulture);
                agent = new AgentClient(Config.AgentHost, number == 0 ? Config.AgentPort : number);
                agent.Get("kasa/status");
            });
        }

        protected bool GetKasaInfo()
        {
            return Call(() =>
            {
                kasaInfo = agent.Get<KasaInfo>("kasa/info");
                RefreshShift();
            });
        }

        protected bool GetShift() => Call(RefreshShift);

        private void RefreshShift()
        {
            var last = agent.Get<List<Shift>>("shifts").FirstOrDefault();
            lastShiftId = last?.Id;
            isShiftOpen = last?.Status == "OPENED";
            currentShift = isShiftOpen ? last : null;
        }

        private void EnsureShift()
        {
            RefreshShift();
            if (!isShiftOpen)
            {
                agent.Post("shift/open");
                RefreshShift();
            }
        }

        protected bool OpenShift()
        {
            return Call(() =>
            {
                agent.Post("shift/open");
                RefreshShift();
            });
        }

        /// <summary>The Z report: the agent closes the shift.</summary>
        protected bool CloseShift()
        {
            return Call(() =>
            {
                agent.Post("shift/close");
                RefreshShift();
            });
        }

        protected bool CreateXReport() => Call(() => Log.Information(agent.Post("shift/xreport/txt")));

        protected bool CreatePeriodicalReport(string from, string to, bool isShort)
        {
            return Call(() => Log.Information(agent.Post("reports/periodical/txt", new { FromDate = ReportDate(from), ToDate = ReportDate(to), IsShort = isShort })));
        }

        /// <summary>A Maria 301 date (DDMMYY) or one of 1C's, as the agent's yyyy-MM-dd.</summary>
        private static string ReportDate(string date)
        {
            return DateTime.ParseExact(date, new[] { "ddMMyy", "dd.MM.yyyy", "dd.MM.yyyy H:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None).ToString("yyyy-MM-dd");
        }

        protected bool OpenReceipt(string cashierName, string department = null, string header = null, string footer = null, bool isReturn = false)
        {
            Log.Information("OpenReceipt, cashier={cashierName}, department={department}, isReturn={isReturn}", cashierName, department, isReturn);
            activeReceipt = new ReceiptPayload();
            Header = header ?? string.Empty;
            Footer = footer ?? string.Empty;
            Barcode = string.Empty;
            return true;
        }

        private bool IsReceiptOpen()
        {
            if (activeReceipt == null) lastErrorText = "Чек не відкрито.";
            return activeReceipt != null;
        }

        /// <summary>A line from a Maria 301 POS: price in kopecks, quantity in thousandths.</summary>
        protected bool AddReceiptItem(string name, uint price, uint quantity, List<int> taxes, int discount, bool isReturn, string code)
        {
            return AddGood(name, price, quantity, taxes, discount, isReturn, code);
        }

        /// <summary>A line from 1C: price in kopecks, quantity in whole units.</summary>
        protected bool AddReceiptItem(string name, double price, double quantity, List<int> taxes, double discount, bool isReturn)
        {
            return AddGood(name, (long)price, (long)Math.Round(quantity * 1000), taxes, (long)Math.Round(discount), isReturn, null);
        }

        /// <summary>A negative discount is a DISCOUNT of that size, a positive one an EXTRA_CHARGE.</summary>
        private bool AddGood(string name, long price, long quantity, List<int> taxes, long discount, bool isReturn, string code)
        {
            if (!IsReceiptOpen()) return false;
            activeReceipt.Goods.Add(new Good
            {
                Code = code,
                Name = string.IsNullOrEmpty(GoodName) ? name : GoodName,
                Price = price,
                Quantity = quantity,
                Taxes = taxes,
                IsReturn = isReturn,
                Barcode = ItemBarcode,
                Uktzed = Uktzed,
                ExciseBarcodes = exciseBarcodes.Count > 0 ? new List<string>(exciseBarcodes) : null,
                Discounts = discount == 0 ? null : new List<Discount> { new Discount { Type = discount < 0 ? "DISCOUNT" : "EXTRA_CHARGE", Mode = "VALUE", Value = Math.Abs(discount) } }
            });
            GoodName = null;
            Uktzed = null;
            exciseBarcodes.Clear();
            return true;
        }

        /// <summary>Type 0 is cash, any other cashless with the card details; the sum in hryvnias.</summary>
        protected bool AddReceiptPay(int type, string label, double sum, string cardMask, string bankName, string authCode, string rrn,
            string paymentSystem, string ownerName, string terminal, string acquirerAndSeller, string receiptNo, bool signatureRequired)
        {
            (payments = payments ?? new List<CardPayment>()).Add(Payment(type == 0 ? "CASH" : "CASHLESS", sum, label, cardMask, bankName, authCode, rrn,
                paymentSystem, ownerName, terminal, acquirerAndSeller, receiptNo, signatureRequired));
            return true;
        }

        protected bool UpdateReceipt()
        {
            if (!IsReceiptOpen()) return false;
            activeReceipt.Header = Header;
            activeReceipt.Footer = Footer;
            activeReceipt.Barcode = Barcode;
            activeReceipt.Discounts = discountPayload;
            return true;
        }

        protected bool CloseReceipt(PaymentInfoEx paymentInfo)
        {
            if (!IsReceiptOpen()) return false;
            var receipt = activeReceipt;
            receipt.Payments = paymentInfo.Payments;
            receipt.RelatedReceiptId = paymentInfo.RelatedReceiptId;
            receipt.Print = paymentInfo.Print;
            if (!string.IsNullOrEmpty(UserEmail) || !string.IsNullOrEmpty(UserPhone))
            {
                receipt.Delivery = new Delivery { Emails = string.IsNullOrEmpty(UserEmail) ? null : new List<string> { UserEmail }, Phone = UserPhone };
            }
            return Register("receipt/sell", () => receipt, () =>
            {
                activeReceipt = null;
                RelatedReceiptId = null;
                payments = null;
            });
        }

        protected bool DeleteActiveReceipt()
        {
            activeReceipt = null;
            return true;
        }

        /// <summary>Sends a receipt, keeps the answer as lastReceipt and saves its text at GetReceiptPath.</summary>
        private bool Register(string path, Func<object> body, Action registered = null)
        {
            return Call(() =>
            {
                EnsureShift();
                lastReceipt = agent.Post<Receipt>(path, body());
                registered?.Invoke();
                RefreshShift();
                var file = GetReceiptPath();
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, agent.Get($"receipts/{lastReceipt.ExternalId}/text"));
            }, path);
        }

        protected string GetReceiptPath()
        {
            return lastReceipt == null ? null : Path.Combine(DataFolder, "receipts", lastReceipt.ExternalId + ".txt");
        }

        /// <summary>Links the next receipt to the one with that fiscal number, as a return of it.</summary>
        protected bool SetRelatedReceipt(string number)
        {
            return Call(() => RelatedReceiptId = agent.Get<Receipt>("receipts/fiscal/" + Uri.EscapeDataString(number ?? string.Empty)).ExternalId);
        }

        protected bool CreateCopy()
        {
            if (lastReceipt == null)
            {
                lastErrorText = "Немає чека для копії.";
                return false;
            }
            return Call(() => agent.Post($"receipts/{lastReceipt.ExternalId}/copy"));
        }

        /// <summary>Service in when the sum (kopecks) is positive, service out when negative.</summary>
        protected bool CreateServiceReceipt(double sum)
        {
            return Register("receipt/service", () => new { Payment = new CardPayment { Type = "CASH", Value = sum, Label = Config.Driver.Payments[0] } });
        }

        protected bool CreateNullReceipt() => Register("receipt/zero", () => new { });

        protected bool CreateNonFiscalReceipt() => Call(() => agent.Post("receipt/non-fiscal", new { Text = NonFiscalText, Barcode }));

        /// <summary>Cash given out against a card payment; amounts in hryvnias.</summary>
        protected bool CashWithdrawalReceipt(int paymentType, double cash, double commission, string cardMask, string bankName, string authCode, string rrn,
            string paymentSystem, string ownerName, string terminal, string acquirerAndSeller, string receiptNo, bool signatureRequired)
        {
            return Register("receipt/cash-withdrawal", () => new
            {
                Payment = Payment("CASHLESS", cash, Config.Driver.Payments[paymentType], cardMask, bankName, authCode, rrn,
                    paymentSystem, ownerName, terminal, acquirerAndSeller, receiptNo, signatureRequired),
                Commission = Math.Round(commission * 100)
            });
        }

        /// <summary>A payment of a sum in hryvnias, with the card details.</summary>
        private static CardPayment Payment(string type, double sum, string label, string cardMask, string bankName, string authCode, string rrn,
            string paymentSystem, string ownerName, string terminal, string acquirerAndSeller, string receiptNo, bool signatureRequired)
        {
            return new CardPayment
            {
                Type = type,
                Value = Math.Round(sum * 100),
                Label = label,
                CardMask = cardMask,
                BankName = bankName,
                AuthCode = authCode,
                Rrn = rrn,
                PaymentSystem = paymentSystem,
                OwnerName = ownerName,
                Terminal = terminal,
                AcquirerAndSeller = acquirerAndSeller,
                ReceiptNo = receiptNo,
                SignatureRequired = signatureRequired
            };
        }
    }
}
