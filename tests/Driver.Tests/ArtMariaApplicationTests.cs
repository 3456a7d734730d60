/*
 * Drives ArtMariaApplication through its printer commands against the agent that AgentFixture
 * runs, then checks what the agent filed, printed and counted. Each test gets a new driver but
 * shares one agent, so shifts, receipts and balances carry over from test to test. The checks
 * therefore compare counts and balances before and after, or read the last receipt. Failures are
 * checked through the 99 return code and LastErrorText.
 */
using System;
using System.IO;
using System.Linq;
using CheckBox.FiscalDriver;
using Xunit;

namespace Driver.Tests
{
    [Collection("agent")]
    public class ArtMariaApplicationTests
    {
        /// <summary>
        /// The return codes the driver gives for success and failure.
        /// </summary>
        private const int OK = 0, Error = 99;
        private readonly AgentFixture agent;
        private readonly ArtMariaApplication maria = new ArtMariaApplication();

        public ArtMariaApplicationTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        /// <summary>A line of price kopecks times quantity thousandths, tax group A.</summary>
        private int Item(uint price, uint quantity) => maria.RegistrItem("Товар", 0, price, quantity, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, "", 0);

        /// <summary>
        /// One unit (quantity 1000) at price kopecks, paid in exact cash, so it adds price to both
        /// cash sales and the balance.
        /// </summary>
        private void CashSale(uint price)
        {
            Assert.Equal(OK, maria.OpenCheck("1"));
            Assert.Equal(OK, Item(price, 1000));
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, price));
        }

        /// <summary>
        /// CCAS values s1 to s8 as numbers: index 0 is initial cash, 1 service in, 2 service out, 3
        /// cash sales, 4 cash returns, 5 drawer balance and 6 card sales.
        /// </summary>
        private long[] Balances()
        {
            Assert.Equal(OK, maria.CCAS());
            return new[] { maria.s1, maria.s2, maria.s3, maria.s4, maria.s5, maria.s6, maria.s7, maria.s8 }.Select(long.Parse).ToArray();
        }

        [Fact]
        public void A1_CashSale_ReachesTheAgentAsOneReceipt()
        {
            Assert.Equal(OK, maria.SmenBegin("0", "Іваненко"));
            Assert.Equal(OK, maria.OpenCheck("1"));
            Assert.Equal(OK, maria.LongName("Хліб житній"));
            // The empty name takes the LongName text. 1250 × 2000 / 1000 = 2500 and 3890 × 1500 /
            // 1000 = 5835, so the total is 8335, paid exactly in cash.
            Assert.Equal(OK, maria.RegistrItem("", 2500, 1250, 2000, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 101, "", 0));
            Assert.Equal(OK, maria.AddItemBarcode("4820000000017"));
            Assert.Equal(OK, maria.RegistrItemEx("Сир", 5835, 3890, 1500, 0, 0, 0, 1, 102, "", 0));
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 8335));

            var receipt = agent.Last;
            Assert.Equal("SELL", receipt.Type);
            Assert.Equal(8335, receipt.Total);
            Assert.Equal(new[] { "Хліб житній", "Сир" }, receipt.Goods.Select(g => (string)g["name"]));
            Assert.Equal(new long[] { 2000, 1500 }, receipt.Goods.Select(g => (long)g["quantity"]));
            Assert.Equal(new long[] { 1250, 3890 }, receipt.Goods.Select(g => (long)g["price"]));
            // The barcode given between the two lines lands on the second one.
            Assert.Equal(new[] { null, "4820000000017" }, receipt.Goods.Select(g => (string)g["barcode"]));
            // Flag A through RegistrItem gives group 1, and flag B through RegistrItemEx gives
            // group 2.
            Assert.Equal(new[] { 1, 2 }, receipt.Goods.Select(g => (int)g["taxes"][0]));
            Assert.Equal(receipt.Serial.ToString(), maria.LastCheckNum);
            Assert.Equal(receipt.Id.ToString(), maria.LastReceiptId);
            Assert.Equal(receipt.FiscalCode, maria.LastFiscalNum);
            Assert.Contains(receipt.FiscalCode, File.ReadAllText(maria.LastReceiptPath));
        }

        [Fact]
        public void A1_PaymentShortOfTheTotal_IsRefused_AndTheReceiptStaysOpen()
        {
            // Counts receipts first, since earlier tests leave theirs in the shared agent.
            var count = agent.Agent.Receipts.Count;
            maria.OpenCheck("1");
            Item(1000, 1000);
            // 500 against a 1000 total is refused and nothing is filed, yet the same receipt
            // closes once it is paid in full.
            Assert.Equal(Error, maria.CloseCheck(0, 0, 0, 0, 0, 500));
            Assert.Contains("менша за суму чека", maria.LastErrorText);
            Assert.Equal(count, agent.Agent.Receipts.Count);
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 1000));
        }

        [Fact]
        public void A2_CardDetails_GoWithTheCardPayments()
        {
            maria.OpenCheck("1");
            Item(10000, 1000);
            maria.SetCardData("4441", "Банк", "A1", "R1", "VISA", "Власник", "T1", "Еквайр", "N1", true);
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 10000, 0));
            var payment = agent.Last.Payments.Single();
            Assert.Equal(new[] { "CASHLESS", "Безготівкова", "4441", "R1" }, new[] { payment["type"], payment["label"], payment["card_mask"], payment["rrn"] }.Select(v => (string)v));

            maria.OpenCheck("1");
            Item(50000, 1000);
            Assert.Equal(OK, maria.SetCardDataExt(30000, 1, "1111", "Банк", "A1", "R1", "VISA", "", "T1", "", "N1"));
            Assert.Equal(OK, maria.SetCardDataExt(20000, 2, "2222", "Банк", "A2", "R2", "MC", "", "T1", "", "N2"));
            // The card amounts 30000 and 20000 make 50000, so an ulCredit of 40000 does not match.
            Assert.Equal(Error, maria.CloseCheckExt(0, 0, 0, 0, 40000, 0));
            Assert.Contains("40000", maria.LastErrorText);
            Assert.Equal(OK, maria.CloseCheckExt(0, 0, 0, 0, 50000, 0));
            Assert.Equal(new[] { "1111", "2222" }, agent.Last.Payments.Select(p => (string)p["card_mask"]));
            Assert.Equal(new[] { "Безготівкова", "Кредит" }, agent.Last.Payments.Select(p => (string)p["label"]));

            maria.OpenCheck("1");
            Item(10000, 1000);
            maria.SetCardDataExt(3000, 1, "1111", "Банк", "A1", "R1", "VISA", "", "T1", "", "N1");
            maria.SetCardDataExt(2000, 2, "2222", "Банк", "A2", "R2", "MC", "", "T1", "", "N2");
            // 5000 by card plus 4000 cash is 9000 against 10000. With 5000 cash the payments reach
            // 10000 and arrive cash first.
            Assert.Equal(Error, maria.CloseCheckExt(0, 0, 0, 0, 5000, 4000));
            Assert.Contains("менша за суму чека", maria.LastErrorText);
            Assert.Equal(OK, maria.CloseCheckExt(0, 0, 0, 0, 5000, 5000));
            Assert.Equal(new[] { "CASH:5000", "CASHLESS:3000", "CASHLESS:2000" }, agent.Last.Payments.Select(p => $"{p["type"]}:{(long)p["value"]}"));
        }

        [Fact]
        public void A2_PaymentTypeOutOfRange_IsRefused()
        {
            Assert.Equal(Error, maria.SetCardDataExt(100, 0, "1", "", "", "", "", "", "", "", ""));
            Assert.Equal(Error, maria.SetCardDataExt(100, 4, "1", "", "", "", "", "", "", "", ""));
            Assert.Contains("'4'", maria.LastErrorText);
        }

        [Fact]
        public void A3_HeaderFooterAndBarcode_ReachTheReceipt_AndClearCommentEmptiesThem()
        {
            maria.OpenCheck("1");
            maria.TextComment(0, 1, 0, "Магазин");
            maria.HEAD("Адреса");
            maria.TextComment(1, 1, 0, "Дякуємо");
            maria.BOTM("До зустрічі");
            maria.PCOD(1, 0, "123456");
            Item(100, 1000);
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 100));
            // TextComment lines come before the HEAD and BOTM lines, joined by newlines.
            Assert.Equal("Магазин" + Environment.NewLine + "Адреса", agent.Last.Header);
            Assert.Equal("Дякуємо" + Environment.NewLine + "До зустрічі", agent.Last.Footer);
            Assert.Equal("123456", agent.Last.Barcode);

            maria.OpenCheck("1");
            maria.HEAD("Адреса");
            maria.PCOD(1, 0, "123456");
            // Clears the header and barcode set after OpenCheck, and the receipt still closes
            // without them.
            Assert.Equal(OK, maria.ClearComment());
            Item(100, 1000);
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 100));
            Assert.Null(agent.Last.Header);
            Assert.Null(agent.Last.Barcode);
        }

        [Fact]
        public void A4_Return_IsLinkedToTheOriginal()
        {
            CashSale(5000);
            var original = agent.Last;
            Assert.Equal(Error, maria.SetRetCheckNum("НЕМАЄ-ТАКОГО"));
            Assert.Contains("не знайдено", maria.LastErrorText);
            Assert.Equal(OK, maria.SetRetCheckNum(original.FiscalCode));
            Assert.Equal(OK, maria.OpenCheck("1"));
            // Three return lines of 1000 each, with 3000 paid back in cash.
            Assert.Equal(OK, maria.ReturnItem("Товар", 0, 1000, 1000, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, "", 0));
            Assert.Equal(OK, maria.ReturnItemEx("Товар", 0, 1000, 1000, 0, 0, 0, 1, 1, "", 0));
            Assert.Equal(OK, maria.ReturnUniversal("Товар", 0, 1000, 1000, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 1, "", 0));
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 3000));

            Assert.Equal("RETURN", agent.Last.Type);
            Assert.Equal(original.Id.ToString(), agent.Last.RelatedReceiptId);
            // ReturnUniversal with flags V and Z set yields groups 3 and 8.
            Assert.Equal(new[] { "1", "2", "3,8" }, agent.Last.Goods.Select(g => string.Join(",", g["taxes"].Select(t => (int)t))));
        }

        [Fact]
        public void A4_RegistrUniversal_AddsASaleLine()
        {
            maria.OpenCheck("1");
            Assert.Equal(OK, maria.RegistrUniversal("Товар", 0, 700, 1000, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0, 1, "", 0));
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 700));
            Assert.Equal("SELL", agent.Last.Type);
            Assert.False((bool)agent.Last.Goods.Single()["is_return"]);
        }

        [Fact]
        public void A5_CancelCheck_RegistersNothing()
        {
            var count = agent.Agent.Receipts.Count;
            maria.OpenCheck("1");
            Item(100, 1000);
            Assert.Equal(OK, maria.CancelCheck());
            // After CancelCheck there is no receipt to close.
            Assert.Equal(Error, maria.CloseCheck(0, 0, 0, 0, 0, 100));
            Assert.Equal(count, agent.Agent.Receipts.Count);
        }

        [Fact]
        public void A6_CopyCheck_PrintsACopyOfTheLastReceipt()
        {
            CashSale(100);
            Assert.Equal(OK, maria.CopyCheck());
            Assert.Contains(agent.Last.FiscalCode, agent.PrintedFrom("КОПІЯ"));
        }

        [Fact]
        public void A7_A8_ZReportClosesTheShift_AndTheNextDocumentOpensANewOneFromItsBalance()
        {
            CashSale(100);
            var serial = agent.Shift.Serial;
            // Drawer balance (s6) before the Z report.
            var balance = Balances()[5];
            Assert.Equal(OK, maria.XReport());
            Assert.Contains($"X-ЗВІТ, зміна № {serial}", agent.PrintedFrom("X-ЗВІТ"));
            Assert.Equal(OK, maria.ZReport());
            Assert.Equal(OK, maria.GLCN());
            // Right after the Z report, s5 is 1 and s6 already holds the next shift's number.
            Assert.Equal(new[] { "1", (serial + 1).ToString() }, new[] { maria.s5, maria.s6 });
            Assert.Equal(Error, maria.ZReport());
            Assert.Equal(Error, maria.XReport());
            Assert.Contains("Зміну не відкрито", maria.LastErrorText);

            CashSale(100);
            Assert.Equal(OK, maria.GLCN());
            // The sale opened that shift, so s5 is now 0, and the new shift's initial cash (s1)
            // equals the old balance.
            Assert.Equal(new[] { agent.Last.Serial.ToString(), "0", (serial + 1).ToString() }, new[] { maria.s1, maria.s5, maria.s6 });
            Assert.Equal(balance, Balances()[0]);
        }

        [Fact]
        public void A9_InOut_MovesTheShiftBalance()
        {
            Assert.Equal(OK, maria.InOut(1000));
            var before = Balances();
            Assert.Equal(OK, maria.InOut(500));
            Assert.Equal(OK, maria.InOut(-300));
            var after = Balances();
            // 500 in and 300 out raise service in by 500 and service out by 300, and move the
            // balance by 200.
            Assert.Equal(new long[] { 500, 300, 200 }, new[] { after[1] - before[1], after[2] - before[2], after[5] - before[5] });
            Assert.Equal("SERVICE_OUT", agent.Last.Type);
        }

        [Fact]
        public void A13_CCAS_FollowsSalesReturnsAndChange()
        {
            CashSale(1000);
            var original = agent.Last.FiscalCode;
            var before = Balances();
            maria.OpenCheck("1");
            Item(900, 1000);
            // 900 due and 1000 paid in cash: the 100 of change leaves cash sales up by 900.
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 1000));
            maria.OpenCheck("1");
            Item(500, 1000);
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 500, 0));
            maria.SetRetCheckNum(original);
            maria.OpenCheck("1");
            maria.ReturnItem("Товар", 0, 300, 1000, 0, 0, 1, 0, 0, 0, 0, 0, 0, 0, 1, "", 0);
            // Returning 300 in cash against the first sale adds 300 to cash returns, so the
            // balance grows by 900 - 300 = 600. The card sale adds 500 to card sales only.
            Assert.Equal(OK, maria.CloseCheck(0, 0, 0, 0, 0, 300));
            var after = Balances();
            // cash sales, cash returns, balance, card sales
            Assert.Equal(new long[] { 900, 300, 600, 500 }, new[] { after[3] - before[3], after[4] - before[4], after[5] - before[5], after[6] - before[6] });
        }

        [Fact]
        public void A10_NullCheck_RegistersAZeroReceipt()
        {
            Assert.Equal(OK, maria.NullCheck());
            Assert.Equal(0, agent.Last.Total);
            // A zero receipt carries no goods array.
            Assert.Null(agent.Last.Goods);
        }

        [Fact]
        public void A11_RepByDateFull_PrintsThePeriodsReceipts()
        {
            CashSale(100);
            // RepByDateFull takes ddMMyy dates, and "32-13" does not parse.
            var today = DateTime.Now.ToString("ddMMyy");
            Assert.Equal(OK, maria.RepByDateFull(today, today));
            Assert.Contains(agent.Last.FiscalCode, agent.PrintedFrom("ПЕРІОДИЧНИЙ ЗВІТ (повний)"));
            Assert.Equal(Error, maria.RepByDateFull("32-13", today));
        }

        [Fact]
        public void A12_PrintDoc_PrintsTheCommentsAsANonFiscalDocument()
        {
            // Empties comments left over from earlier tests before the two lines are collected.
            maria.ClearComment();
            maria.TextComment(0, 1, 0, "Рядок 1");
            maria.TextComment(1, 1, 0, "Рядок 2");
            Assert.Equal(OK, maria.PrintDoc());
            Assert.Contains("Рядок 1" + Environment.NewLine + "Рядок 2", agent.PrintedFrom("НЕФІСКАЛЬНИЙ ДОКУМЕНТ"));
        }

        [Fact]
        public void A13_CONf_AndIsConnect_DescribeTheRegister()
        {
            Assert.Equal(OK, maria.SmenBegin("0", "Іваненко"));
            Assert.True(maria.isConnect);
            Assert.Equal(OK, maria.CONf());
            var id = agent.Agent.RegisterId.ToString();
            // s1 is the register id's last ten characters in upper case.
            Assert.Equal(id.Substring(id.Length - 10).ToUpper(), maria.s1);
            Assert.Equal(agent.Agent.FiscalNumber, maria.s11);

            // A driver built while settings.json points at a port where nothing listens fails its
            // first query with a no-answer message.
            var unreachable = AgentFixture.WithSettings(s => s["AgentPort"] = AgentFixture.FreePort(), () => new ArtMariaApplication());
            Assert.Equal(Error, unreachable.GLCN());
            Assert.Contains("не відповідає", unreachable.LastErrorText);
        }

        [Fact]
        public void A14_PrinterCommands_ReturnOK()
        {
            Assert.Equal(new[] { OK, OK, OK, OK, OK, OK, OK }, new[] { maria.openPort(1, 115200), maria.openPortEx("host", 1), maria.closePort(),
                maria.OpenDrawer(), maria.Display(100), maria.FEED(2), maria.CUTR(1, 0) });
        }
    }
}
