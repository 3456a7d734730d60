/*
 * Runs the CheckboxKasa fiscal-register add-in end to end against a test agent from AgentFixture,
 * then inspects what the agent recorded: the last receipt, shift status, balances and printed
 * text. Each test calls the kasa in driver order: open a check, print lines, close or cancel it,
 * then run reports. Amounts go in as whole units and come back from the agent in hundredths, so a
 * 174 sale is checked as a total of 17400. The agent and its open shift carry over from test to
 * test, so tests either read counts as deltas or first reset shift state themselves.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AddIn;
using CheckBox.FiscalDriver;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Driver.Tests
{
    /// <summary>
    /// Tests in the "agent" collection run one at a time, not in parallel with each other, and the
    /// AgentFixture constructor argument comes from that collection.
    /// </summary>
    [Collection("agent")]
    public class CheckboxKasaTests
    {
        private readonly AgentFixture agent;
        /// <summary>
        /// xUnit builds a new class instance for every fact, so each test starts with a fresh kasa
        /// holding default parameters.
        /// </summary>
        private readonly CheckboxKasa kasa = new CheckboxKasa();

        public CheckboxKasaTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// Empty device id, the fourth flag fixed at false, and both out values discarded; only the
        /// success flag is returned.
        /// </summary>
        private bool OpenCheck(bool fiscal = true, bool isReturn = false) => kasa.OpenCheck("", fiscal, isReturn, false, out _, out _);

        /// <summary>
        /// One item at quantity 1 and tax argument 20, closed with the full price as the first
        /// payment amount; callers then read the result from agent.Last.
        /// </summary>
        private void CashSale(double price)
        {
            Assert.True(OpenCheck());
            Assert.True(kasa.PrintFiscalString("", "Товар", 1, price, price, 1, 20));
            Assert.True(kasa.CloseCheck("", price, 0, 0, 0));
        }

        /// <summary>
        /// The numeric code from GetLastError is dropped here; K1 checks it separately.
        /// </summary>
        private string LastError()
        {
            kasa.GetLastError(out var text);
            return text;
        }

        [Fact]
        public void K1_DriverFacts()
        {
            Assert.True(kasa.GetDescription(out var name, out _, out var type, out var revision, out _, out _, out _));
            // The revision must be 3003 both in the description and from GetInterfaceRevision.
            Assert.Equal(new object[] { "Checkbox Addin", "ФискальныйРегистратор", 3003, 3003 }, new object[] { name, type, revision, kasa.GetInterfaceRevision() });
            var version = new Version(typeof(ArtMariaApplication).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
            Assert.Equal($"{version.Major}.{version.Minor}.{version.Build}", kasa.GetVersion());
            Assert.True(kasa.DeviceTest(out _, out _));
            Assert.True(kasa.GetAdditionalActions(out var actions));
            Assert.Equal("", actions);
            // An unknown action fails, yet GetLastError still returns code 0 along with the
            // message.
            Assert.False(kasa.DoAdditionalAction("Дія"));
            Assert.Equal(0, kasa.GetLastError(out var error));
            Assert.Equal("Не предусмотрено дополнительных действий", error);
            Assert.Equal(error, kasa.GetErrorDescription());
        }

        [Fact]
        public void K2_Settings()
        {
            Assert.True(kasa.GetParameters(out var xml));
            // Names are read in document order, and Assert.Equal on sequences also checks that
            // order.
            var names = XElement.Parse(xml).Descendants("Parameter").Select(p => (string)p.Attribute("Name")).ToList();
            Assert.Equal(new[] { "Adress", "Port", "DeviceId", "Tax_0", "Tax_20", "Tax_14", "Tax_Excise", "Tax_7" }, names);
            Assert.Contains("Готівка, Безготівкова, Кредит, Сертифікат", xml);
            // Every listed parameter must accept "0", which also shows that each numeric parameter
            // parses it.
            Assert.True(names.All(name => kasa.SetParameter(name, "0")));

            // The cases below cover a null value, an empty name, an unknown name and values that
            // cannot be converted to numbers.
            Assert.False(kasa.SetParameter("Port", null));
            Assert.StartsWith("Значение параметра не может быть пустым", LastError());
            Assert.False(kasa.SetParameter("", 1));
            Assert.StartsWith("Имя параметра не может быть пустым", LastError());
            Assert.False(kasa.SetParameter("Швидкість", 1));
            Assert.StartsWith("Неизвестный параметр: <Швидкість>", LastError());
            Assert.False(kasa.SetParameter("Port", "порт"));
            Assert.StartsWith("Ошибка преобразования параметра", LastError());
            Assert.False(kasa.SetParameter("Tax_20", "двадцять"));
            Assert.StartsWith("Ошибка преобразования параметра", LastError());
        }

        [Fact]
        public void K3_Open_ConnectsToTheAgentOnPort()
        {
            // The DeviceId parameter is what Open hands back as the device id.
            kasa.SetParameter("DeviceId", "Каса 1");
            Assert.True(kasa.Open(out var id));
            Assert.Equal("Каса 1", id);
            Assert.True(kasa.Close(id));

            // A free port has nothing listening on it, so Open must fail, and its error text must
            // name that port in the address it tried.
            var port = AgentFixture.FreePort();
            kasa.SetParameter("Port", port);
            Assert.False(kasa.Open(out _));
            Assert.Contains($":{port}/", LastError());
        }

        [Fact]
        public void K4_OpenShift()
        {
            // The Z report result is not checked; the call only brings the shift to a known state
            // before counting shifts.
            kasa.PrintZReport("");
            var count = agent.Agent.Shifts.Count;
            Assert.True(kasa.OpenShift(""));
            Assert.Equal(new object[] { count + 1, "OPENED" }, new object[] { agent.Agent.Shifts.Count, agent.Shift.Status });
            Assert.False(kasa.OpenShift(""));
            Assert.Contains("вже відкрито", LastError());
        }

        [Fact]
        public void K5_Sale_WithExtraDetails_HeaderAndFooter()
        {
            Assert.True(OpenCheck());
            Assert.True(kasa.PrintHeaderString("", "Шапка"));
            // The tax argument is 0 here, while the extra-details XML carries VAT, the excise
            // flag, UKTZED and two stamp barcodes; the agent must receive tax codes 4 and 1.
            Assert.True(kasa.PrintFiscalString("", "Горілка", 1, 150, 150, 1, 0,
                "<Table><Record VAT=\"20\" IsExcisable=\"true\" UKTZED=\"2208\" ExciseStampBarcode=\"AAA1,AAA2\"/></Table>"));
            // Quantity 2 at 12.5 comes to 25 against a sum of 24, so the agent sees price 1250,
            // quantity 2000 and a DISCOUNT of 100. Receipt total is 150 + 24 = 174, sent as 17400.
            Assert.True(kasa.PrintFiscalString("", "Хліб", 2, 12.5, 24, 1, 20));
            Assert.True(kasa.PrintFooterString("", "Підвал"));
            Assert.True(kasa.CloseCheck("", 174, 0, 0, 0));

            var receipt = agent.Last;
            Assert.Equal(17400, receipt.Total);
            Assert.Equal(new[] { "Шапка", "Підвал" }, new[] { receipt.Header, receipt.Footer });
            var (excisable, bread) = (receipt.Goods[0], receipt.Goods[1]);
            Assert.Equal(new[] { 4, 1 }, excisable["taxes"].Select(t => (int)t));
            Assert.Equal("2208", (string)excisable["uktzed"]);
            Assert.Equal(new[] { "AAA1", "AAA2" }, excisable["excise_barcodes"].Select(b => (string)b));
            Assert.Equal(new long[] { 1250, 2000 }, new[] { (long)bread["price"], (long)bread["quantity"] });
            Assert.Null(bread["uktzed"]);
            Assert.Equal("DISCOUNT:100", $"{bread["discounts"][0]["type"]}:{bread["discounts"][0]["value"]}");

            Assert.True(kasa.GetLastReceiptId("", out var id));
            Assert.True(kasa.GetLastReceiptFiscalNumber("", out var fiscal));
            Assert.True(kasa.GetLastReceiptQRTaxUrl("", out var url));
            Assert.Equal(new[] { receipt.Id.ToString(), receipt.FiscalCode, receipt.TaxUrl }, new[] { id, fiscal, url });

            // A kasa built under settings whose Payments list is empty must still label the cash
            // payment "Готівка".
            var unlabelled = AgentFixture.WithSettings(s => s["Driver"]["Payments"] = new JArray(), () => new CheckboxKasa());
            Assert.True(unlabelled.OpenCheck("", true, false, false, out _, out _));
            Assert.True(unlabelled.PrintFiscalString("", "Товар", 1, 10, 10, 1, 20));
            Assert.True(unlabelled.CloseCheck("", 10, 0, 0, 0));
            Assert.Equal("Готівка", (string)agent.Last.Payments.Single()["label"]);
        }

        [Fact]
        public void K5_CloseCheckExt_TakesOneCardPaymentALabel()
        {
            Assert.True(OpenCheck());
            kasa.PrintFiscalString("", "Товар", 1, 100, 100, 1, 20);
            // Each entry of the card-payment array becomes its own payment and takes the next
            // label in turn: 60 and 40 become 6000 and 4000.
            Assert.True(kasa.CloseCheckExt("", 0, new[] { 60.0, 40.0 }, 0, 0));
            Assert.Equal(new[] { "Безготівкова:6000", "Кредит:4000" }, agent.Last.Payments.Select(p => $"{p["label"]}:{(long)p["value"]}"));
        }

        [Fact]
        public void K5_PaymentsAddedByAddReceiptToPay_ReplaceTheAmounts()
        {
            Assert.True(OpenCheck());
            kasa.PrintFiscalString("", "Товар", 1, 100, 100, 1, 20);
            // Index 0 is cash and index 1 is card with a mask; these explicit payments replace the
            // amount passed to CloseCheck.
            Assert.True(kasa.AddReceiptToPay("", 0, "Готівка", 30));
            Assert.True(kasa.AddReceiptToPay("", 1, "Картка", 70, "4441", "Банк", "A1", "R1"));
            Assert.True(kasa.CloseCheck("", 100, 0, 0, 0));
            Assert.Equal(new[] { "CASH:3000:", "CASHLESS:7000:4441" }, agent.Last.Payments.Select(p => $"{p["type"]}:{(long)p["value"]}:{p["card_mask"]}"));

            // The next sale must carry only its own cash payment, so payments added by
            // AddReceiptToPay last for one check only.
            CashSale(5);
            Assert.Equal("CASH:500", agent.Last.Payments.Select(p => $"{p["type"]}:{(long)p["value"]}").Single());
        }

        [Fact]
        public void K6_Return_IsLinkedBySetRetCheckNum()
        {
            CashSale(50);
            var original = agent.Last;
            // An unknown fiscal code is refused; a real one links the next return to the original
            // receipt's Id.
            Assert.False(kasa.SetRetCheckNum("НЕМАЄ-ТАКОГО"));
            Assert.True(kasa.SetRetCheckNum(original.FiscalCode));
            Assert.True(OpenCheck(isReturn: true));
            Assert.True(kasa.PrintFiscalString("", "Товар", 1, 50, 50, 1, 20));
            Assert.True(kasa.CloseCheck("", 50, 0, 0, 0));
            Assert.Equal(new[] { "RETURN", original.Id.ToString() }, new[] { agent.Last.Type, agent.Last.RelatedReceiptId });
        }

        [Fact]
        public void K7_NonFiscal_ZeroReceiptsTextAndBarcode()
        {
            var count = agent.Agent.Receipts.Count;
            Assert.True(OpenCheck(fiscal: false));
            Assert.True(kasa.PrintNullReceipt(""));
            // Opening a non-fiscal check and printing a null receipt must add two receipts to the
            // agent, and the last has total 0.
            Assert.Equal(count + 2, agent.Agent.Receipts.Count);
            Assert.Equal(0, agent.Last.Total);
            Assert.True(kasa.PrintNonFiscalString("", "Текст для покупця"));
            Assert.Contains("Текст для покупця", agent.PrintedFrom("НЕФІСКАЛЬНИЙ ДОКУМЕНТ"));
            Assert.True(kasa.PrintBarCode("", "EAN13", "4820000000017"));
            Assert.Contains("Штрихкод: 4820000000017", agent.PrintedFrom("НЕФІСКАЛЬНИЙ ДОКУМЕНТ"));
        }

        [Fact]
        public void K8_CancelCheck_AndCreateCopy()
        {
            CashSale(10);
            var count = agent.Agent.Receipts.Count;
            Assert.True(OpenCheck());
            kasa.PrintFiscalString("", "Товар", 1, 10, 10, 1, 20);
            // After cancelling, closing must fail and the receipt count must stay the same, so
            // nothing was sent to the agent.
            Assert.True(kasa.CancelCheck(""));
            Assert.False(kasa.CloseCheck("", 10, 0, 0, 0));
            Assert.Equal(count, agent.Agent.Receipts.Count);
            Assert.True(kasa.CreateCopy(""));
            // The copy is of the last fiscal receipt and must show its fiscal code.
            Assert.Contains(agent.Last.FiscalCode, agent.PrintedFrom("КОПІЯ"));
        }

        [Fact]
        public void K9_CashInOutcome_ServiceInOrOutByTheSign()
        {
            // The first deposit puts cash in the drawer before the balance is sampled; only the
            // changes after that point are compared.
            Assert.True(kasa.CashInOutcome("", 10));
            var balance = agent.Shift.Balance;
            var (before, serviceIn, serviceOut) = (balance.Balance, balance.ServiceIn, balance.ServiceOut);
            Assert.True(kasa.CashInOutcome("", -4));
            Assert.Equal("SERVICE_OUT", agent.Last.Type);
            Assert.True(kasa.CashInOutcomeExt("", "<Документ/>", 5.5));
            Assert.Equal("SERVICE_IN", agent.Last.Type);
            // Out 4 and in 5.5 become 400 and 550, a net balance change of 550 - 400 = 150.
            Assert.Equal(new long[] { 150, 550, 400 }, new[] { balance.Balance - before, balance.ServiceIn - serviceIn, balance.ServiceOut - serviceOut });
        }

        [Fact]
        public void K10_Reports()
        {
            CashSale(1);
            // Periods are passed as dd.MM.yyyy strings covering just today.
            var today = DateTime.Now.ToString("dd.MM.yyyy");
            Assert.True(kasa.PrintXReport(""));
            Assert.True(kasa.PrintPeriodicReport(0, today, today));
            Assert.Contains(agent.Last.FiscalCode, agent.PrintedFrom("ПЕРІОДИЧНИЙ ЗВІТ (повний)"));
            Assert.True(kasa.PrintPeriodicReportOfDate(0, today, today, true));
            // The full report must list the receipt's fiscal code and the short one must not.
            Assert.DoesNotContain(agent.Last.FiscalCode, agent.PrintedFrom("ПЕРІОДИЧНИЙ ЗВІТ (скорочений)"));
            Assert.True(kasa.PrintZReport(""));
            Assert.Equal("CLOSED", agent.Shift.Status);
            // Once the Z report closes the shift, an X report must fail.
            Assert.False(kasa.PrintXReport(""));
        }

        [Fact]
        public void K11_CashWithdrawal_CarriesTheCardPaymentAndCommission()
        {
            // The deposit of 500 covers the 200 withdrawal that follows.
            Assert.True(kasa.CashInOutcome("", 500));
            var before = agent.Shift.Balance.Balance;
            Assert.True(kasa.PrintCashWithdrawalReceipt(1, 200, 3, "4441", "Банк", "A1", "R1", "VISA", "Власник", "T1", "Еквайр", "N1"));
            var receipt = agent.Last;
            // Amount 200 and commission 3 arrive as 20000 and 300, and the payment is labelled as
            // cashless with the card mask.
            Assert.Equal(new object[] { "CASH_WITHDRAWAL", 20000L, 300L, "Безготівкова", "4441" },
                new object[] { receipt.Type, receipt.Total, receipt.Commission, (string)receipt.Payments[0]["label"], (string)receipt.Payments[0]["card_mask"] });
            // The shift balance drops by the withdrawn amount only, with no deduction for the
            // commission.
            Assert.Equal(before - 20000, agent.Shift.Balance.Balance);
        }

        [Fact]
        public void K12_EmailAndPhone_ReceiveTheNextReceipt()
        {
            // Contacts set before a sale are sent in that receipt's delivery block.
            Assert.True(kasa.SetEmail("", "buyer@example.com"));
            Assert.True(kasa.SetPhone("", "+380501234567"));
            CashSale(1);
            Assert.Equal("buyer@example.com +380501234567", $"{agent.Last.Delivery["emails"][0]} {agent.Last.Delivery["phone"]}");
        }

        [Fact]
        public void K13_DrawerAndLineLength()
        {
            Assert.True(kasa.OpenCashDrawer(""));
            Assert.True(kasa.GetLineLength("", out var width));
            // The kasa reports a fixed line length of 58 characters.
            Assert.Equal(58, width);
        }
    }
}
