// Stand-in for the cash register agent (the Checkbox Kasa desktop program), which serves a local
// REST API and signs and files each document with the tax service. This small replacement keeps
// one register's state in memory (shifts, receipts, balances, document counters), computes every
// answer from what it is sent, makes the fiscal codes and tax links itself in place of the tax
// service, and writes every printed document to its printer (standard output when run as a
// program). It serves only the paths and fields that the driver calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace KasaAgent
{
    public class Shift
    {
        public Guid ExternalId = Guid.NewGuid();
        public long Serial;
        public string Status = "OPENED";
        public DateTime OpenedAt = DateTime.Now;
        public DateTime? ClosedAt;
        public ShiftBalance Balance = new ShiftBalance();
    }

    /// <summary>In kopecks; Balance is the cash in the drawer.</summary>
    public class ShiftBalance
    {
        public long Initial, Balance, CashSales, CardSales, CashReturns, CardReturns, ServiceIn, ServiceOut;
    }

    public class Receipt
    {
        public Guid Id = Guid.NewGuid();
        public long Serial;
        public string Type;
        public long ShiftSerial;
        public DateTime CreatedAt = DateTime.Now;
        public JArray Goods, Payments;
        public long Total, Commission;
        public string FiscalCode, TaxUrl, Status = "DONE";
        public string RelatedReceiptId, Header, Footer, Barcode;
        public JObject Delivery;
    }

    /// <summary>The agent's refusal: an HTTP status and {"message": …}.</summary>
    public class Refused : Exception
    {
        public readonly int Status;

        public Refused(int status, string message) : base(message)
        {
            Status = status;
        }
    }

    public class Agent
    {
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings
        {
            ContractResolver = new DefaultContractResolver { NamingStrategy = new SnakeCaseNamingStrategy() },
            NullValueHandling = NullValueHandling.Ignore
        };
        private static readonly Dictionary<string, string> Names = new Dictionary<string, string>
        {
            { "SELL", "Продаж" }, { "RETURN", "Повернення" }, { "SERVICE_IN", "Службове внесення" },
            { "SERVICE_OUT", "Службова видача" }, { "CASH_WITHDRAWAL", "Видача готівки" }
        };
        private readonly HttpListener listener = new HttpListener();
        private readonly TextWriter printer;
        public readonly Guid RegisterId = Guid.NewGuid();
        /// <summary>
        /// Each run draws a new random fiscal number, whereas a real register keeps the number it
        /// was registered with.
        /// </summary>
        public readonly string FiscalNumber = "40" + new Random().Next(10000000, 100000000);
        public readonly List<Shift> Shifts = new List<Shift>();
        public readonly List<Receipt> Receipts = new List<Receipt>();
        public long LastReportCode;

        public Agent(int port, TextWriter printer)
        {
            this.printer = printer;
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>Serves the requests one at a time on a background thread.</summary>
        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                while (listener.IsListening)
                {
                    try
                    {
                        Handle(listener.GetContext());
                    }
                    catch (Exception)
                    {
                        // A stopped listener or a caller gone before its answer: serve the next one.
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop() => listener.Close();

        private void Handle(HttpListenerContext context)
        {
            object answer;
            var status = 200;
            try
            {
                var body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                answer = Route(context.Request.HttpMethod, context.Request.Url.AbsolutePath, string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body));
            }
            catch (Refused e)
            {
                status = e.Status;
                answer = new { message = e.Message };
            }
            catch (Exception e)
            {
                status = 422;
                answer = new { message = "Невірний запит", detail = e.Message };
            }
            var bytes = Encoding.UTF8.GetBytes(answer as string ?? JsonConvert.SerializeObject(answer, Json));
            context.Response.StatusCode = status;
            context.Response.ContentType = (answer is string ? "text/plain" : "application/json") + "; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Route(string method, string path, JObject body)
        {
            var byFiscalCode = Regex.Match(path, "^/api/v1/receipts/fiscal/([^/]+)$");
            if (method == "GET" && byFiscalCode.Success)
            {
                return Find(Uri.UnescapeDataString(byFiscalCode.Groups[1].Value), r => r.FiscalCode);
            }
            var byId = Regex.Match(path, "^/api/v1/receipts/([^/]+)/(text|copy)$");
            if (byId.Success && method == (byId.Groups[2].Value == "text" ? "GET" : "POST"))
            {
                var receipt = Find(byId.Groups[1].Value, r => r.Id.ToString());
                return byId.Groups[2].Value == "text" ? Text(receipt) : Print("КОПІЯ" + Environment.NewLine + Text(receipt));
            }
            var open = Shifts.LastOrDefault(s => s.Status == "OPENED");
            switch (method + " " + path)
            {
                case "GET /api/v1/kasa/status":
                    return new { id = RegisterId, fiscal_number = FiscalNumber, shift_status = open?.Status ?? "CLOSED" };
                case "GET /api/v1/kasa/info":
                    return new
                    {
                        cash_register = new { id = RegisterId, fiscal_number = FiscalNumber },
                        documents_state = new
                        {
                            last_receipt_code = Receipts.LastOrDefault()?.Serial ?? 0,
                            last_active_receipt_code = Receipts.LastOrDefault(r => r.ShiftSerial == open?.Serial)?.Serial ?? 0,
                            last_report_code = LastReportCode
                        }
                    };
                case "GET /api/v1/shifts":
                    return Enumerable.Reverse(Shifts).ToList();
                case "POST /api/v1/shift/open":
                    if (open != null) throw new Refused(400, $"Зміну № {open.Serial} вже відкрито");
                    var initial = Shifts.LastOrDefault()?.Balance.Balance ?? 0;
                    var shift = new Shift { Serial = Shifts.Count + 1, Balance = { Initial = initial, Balance = initial } };
                    Shifts.Add(shift);
                    return shift;
                case "POST /api/v1/shift/close":
                    var closing = Current();
                    Print(Report($"Z-ЗВІТ № {++LastReportCode}, зміна № {closing.Serial}", Receipts.Where(r => r.ShiftSerial == closing.Serial), false));
                    closing.Status = "CLOSED";
                    closing.ClosedAt = DateTime.Now;
                    return closing;
                case "POST /api/v1/shift/xreport/txt":
                    var current = Current();
                    return Print(Report($"X-ЗВІТ, зміна № {current.Serial}", Receipts.Where(r => r.ShiftSerial == current.Serial), false));
                case "POST /api/v1/receipt/sell":
                    return Sell(body);
                case "POST /api/v1/receipt/service":
                    return Service(body);
                case "POST /api/v1/receipt/zero":
                    return Add(Current(), "SELL", 0, body);
                case "POST /api/v1/receipt/cash-withdrawal":
                    var withdrawn = Current();
                    var cash = Kopecks(body["payment"]?["value"]);
                    withdrawn.Balance.Balance -= cash;
                    return Add(withdrawn, "CASH_WITHDRAWAL", cash, body, new JArray(body["payment"]));
                case "POST /api/v1/receipt/non-fiscal":
                    return Print($"НЕФІСКАЛЬНИЙ ДОКУМЕНТ{Environment.NewLine}{body["text"]}{Line("Штрихкод", body["barcode"])}");
                case "POST /api/v1/reports/periodical/txt":
                    var from = DateTime.ParseExact((string)body["from_date"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var to = DateTime.ParseExact((string)body["to_date"], "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    var isShort = (bool?)body["is_short"] ?? false;
                    return Print(Report($"ПЕРІОДИЧНИЙ ЗВІТ ({(isShort ? "скорочений" : "повний")}) {from:dd.MM.yyyy} - {to:dd.MM.yyyy}",
                        Receipts.Where(r => r.CreatedAt.Date >= from && r.CreatedAt.Date <= to), !isShort));
            }
            throw new Refused(404, $"Невідомий шлях: {method} {path}");
        }

        private Shift Current() => Shifts.LastOrDefault(s => s.Status == "OPENED") ?? throw new Refused(400, "Зміну не відкрито");

        private Receipt Find(string key, Func<Receipt, string> field)
        {
            return Receipts.FirstOrDefault(r => field(r) == key) ?? throw new Refused(404, $"Чек {key} не знайдено");
        }

        /// <summary>A sale or a return, whole: goods, payments, the change given from the cash.</summary>
        private Receipt Sell(JObject body)
        {
            var shift = Current();
            var goods = body["goods"] as JArray ?? new JArray();
            if (goods.Count == 0) throw new Refused(422, "Чек без товарів");
            var isReturn = goods.All(g => (bool?)g["is_return"] == true);
            if (!isReturn && goods.Any(g => (bool?)g["is_return"] == true)) throw new Refused(422, "Продаж і повернення в одному чеку");
            if (isReturn && Receipts.All(r => r.Id.ToString() != (string)body["related_receipt_id"])) throw new Refused(422, "Чек, що повертається, не знайдено");
            var total = Adjust(goods.Sum(LineSum), body["discounts"]);
            var payments = body["payments"] as JArray ?? new JArray();
            var cash = payments.Where(p => (string)p["type"] == "CASH").Sum(p => Kopecks(p["value"]));
            var card = payments.Sum(p => Kopecks(p["value"])) - cash;
            if (cash + card < total) throw new Refused(422, $"Сума оплат {Money(cash + card)} менша за суму чека {Money(total)}");
            cash -= Math.Min(cash, cash + card - total);
            var balance = shift.Balance;
            if (isReturn)
            {
                balance.CashReturns += cash;
                balance.CardReturns += card;
                balance.Balance -= cash;
            }
            else
            {
                balance.CashSales += cash;
                balance.CardSales += card;
                balance.Balance += cash;
            }
            return Add(shift, isReturn ? "RETURN" : "SELL", total, body);
        }

        /// <summary>Service in when the value is positive, service out when negative.</summary>
        private Receipt Service(JObject body)
        {
            var shift = Current();
            var value = Kopecks(body["payment"]?["value"]);
            if (value == 0) throw new Refused(422, "Сума службового чека нульова");
            if (value > 0) shift.Balance.ServiceIn += value;
            else shift.Balance.ServiceOut -= value;
            shift.Balance.Balance += value;
            return Add(shift, value > 0 ? "SERVICE_IN" : "SERVICE_OUT", Math.Abs(value), body, new JArray(body["payment"]));
        }

        /// <summary>Files the receipt: the serial, the fiscal code and tax link, the print.</summary>
        private Receipt Add(Shift shift, string type, long total, JObject body, JArray payments = null)
        {
            var receipt = new Receipt
            {
                Serial = Receipts.Count + 1,
                Type = type,
                ShiftSerial = shift.Serial,
                Total = total,
                Commission = Kopecks(body["commission"]),
                Goods = body["goods"] as JArray,
                Payments = payments ?? body["payments"] as JArray,
                RelatedReceiptId = (string)body["related_receipt_id"],
                Header = (string)body["header"],
                Footer = (string)body["footer"],
                Barcode = (string)body["barcode"],
                Delivery = body["delivery"] as JObject
            };
            receipt.FiscalCode = $"{FiscalNumber}-{receipt.Serial:D6}";
            receipt.TaxUrl = $"https://cabinet.tax.gov.ua/cashregs/check?fn={FiscalNumber}&id={receipt.FiscalCode}&sm={Money(total)}&date={receipt.CreatedAt:yyyyMMdd}";
            Receipts.Add(receipt);
            if ((bool?)body["print"] ?? true) Print(Text(receipt));
            return receipt;
        }

        private static long Kopecks(JToken value) => value == null || value.Type == JTokenType.Null ? 0 : (long)Math.Round((decimal)value, MidpointRounding.AwayFromZero);

        private static string Money(long kopecks) => (kopecks / 100m).ToString("0.00", CultureInfo.InvariantCulture);

        /// <summary>Price (kopecks) times quantity (thousandths), with the line's discounts.</summary>
        private static long LineSum(JToken good)
        {
            return Adjust((long)Math.Round((decimal)good["price"] * (decimal)good["quantity"] / 1000m, MidpointRounding.AwayFromZero), good["discounts"]);
        }

        private static long Adjust(long sum, JToken discounts)
        {
            foreach (var discount in discounts as JArray ?? new JArray())
            {
                var value = (string)discount["mode"] == "PERCENT" ? Math.Round(sum * (decimal)discount["value"] / 100m, MidpointRounding.AwayFromZero) : (decimal)discount["value"];
                sum += (long)((string)discount["type"] == "EXTRA_CHARGE" ? value : -value);
            }
            return sum;
        }

        private static string Line(string caption, JToken value)
        {
            var text = value is JArray list ? string.Join(", ", list.Select(v => (string)v)) : (string)value;
            return string.IsNullOrEmpty(text) ? string.Empty : $"{Environment.NewLine}{caption}: {text}";
        }

        private string Print(string text)
        {
            printer.WriteLine(text);
            printer.Flush();
            return text;
        }

        private string Text(Receipt receipt)
        {
            var text = new StringBuilder();
            if (!string.IsNullOrEmpty(receipt.Header)) text.AppendLine(receipt.Header.TrimEnd());
            text.Append($"ФН {FiscalNumber}  {Names[receipt.Type]} № {receipt.Serial}  {receipt.CreatedAt:dd.MM.yyyy HH:mm:ss}");
            foreach (var good in receipt.Goods ?? new JArray())
            {
                text.Append($"{Environment.NewLine}{good["name"]}  {(decimal)good["quantity"] / 1000m:0.###} x {Money((long)good["price"])} = {Money(LineSum(good))}");
                text.Append(Line("  Штрихкод", good["barcode"]) + Line("  УКТЗЕД", good["uktzed"]) + Line("  Акцизні марки", good["excise_barcodes"]) + Line("  Податки", good["taxes"]));
            }
            foreach (var payment in receipt.Payments ?? new JArray())
            {
                text.Append($"{Environment.NewLine}{(string)payment["label"] ?? (string)payment["type"]}  {Money(Kopecks(payment["value"]))}{Line("  Картка", payment["card_mask"])}");
            }
            if (receipt.Commission != 0) text.Append($"{Environment.NewLine}Комісія  {Money(receipt.Commission)}");
            text.AppendLine($"{Environment.NewLine}СУМА  {Money(receipt.Total)}");
            if (!string.IsNullOrEmpty(receipt.Footer)) text.AppendLine(receipt.Footer.TrimEnd());
            text.Append($"Фіскальний номер чека: {receipt.FiscalCode}{Line("Штрихкод", receipt.Barcode)}{Line("Повернення за чеком", receipt.RelatedReceiptId)}");
            text.Append($"{Line("Надіслано на", receipt.Delivery?["emails"])}{Line("Надіслано на", receipt.Delivery?["phone"])}{Environment.NewLine}{receipt.TaxUrl}");
            return text.ToString();
        }

        /// <summary>Sales and returns by payment type, service in and out, withdrawals and counts.</summary>
        private string Report(string title, IEnumerable<Receipt> receipts, bool full)
        {
            var list = receipts.ToList();
            var text = new StringBuilder().AppendLine(title).AppendLine($"ФН {FiscalNumber}");
            foreach (var type in Names.Keys)
            {
                var ofType = list.Where(r => r.Type == type).ToList();
                text.AppendLine($"{Names[type]}: {ofType.Count} док., {Money(ofType.Sum(r => r.Total))}");
                if (type != "SELL" && type != "RETURN") continue;
                foreach (var byLabel in ofType.SelectMany(r => r.Payments ?? new JArray()).GroupBy(p => (string)p["label"] ?? (string)p["type"]))
                {
                    text.AppendLine($"  {byLabel.Key}: {Money(byLabel.Sum(p => Kopecks(p["value"])))}");
                }
            }
            foreach (var receipt in full ? list : new List<Receipt>())
            {
                text.AppendLine($"№ {receipt.Serial}  {receipt.CreatedAt:dd.MM.yyyy HH:mm}  {Names[receipt.Type]}  {Money(receipt.Total)}  {receipt.FiscalCode}");
            }
            return text.ToString();
        }
    }
}
