/*
 * Exposes a cash-register driver to COM clients through IArtMaria and turns each call into
 * operations inherited from ApplicationBase, returning 0 for success or 99 for failure. A sale
 * runs as SmenBegin (cashier name and register info), OpenCheck, one or more item registrations,
 * optional card data through SetCardData or SetCardDataExt, and then CloseCheck or CloseCheckExt,
 * which builds the payment list and closes the receipt. Card data is kept between calls in
 * lastCardPayment and lastPaymentInfo, and OpenCheck clears both. Query commands such as CONf,
 * CCAS and GLCN fill the shared data object, which the s1 to s20 properties then read. Many
 * commands only log and return success.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CheckBox.Driver;
using CheckBox.Driver.Exceptions;
using CheckBox.Driver.Internal;
using CheckBox.Driver.Models.Responses;
using CheckBox.Driver.Models.Schemas;
using Serilog;

namespace CheckBox.FiscalDriver
{
    /// <summary>
    /// COM clients create this class by the ProgId, or by the Guid through the class factory that
    /// FCanCreate enables. Changing either value breaks any client registered against the old one.
    /// </summary>
    [ProgId("Checkbox.Maria301MTM")]
    [Guid("1B924D4A-D868-4E9B-82C1-52AD8A7E40C9")]
    [ComVisible(true)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class ArtMariaApplication : ApplicationBase, IArtMaria
    {
        /// <summary>
        /// Each int command in this class returns one of these two codes. Where a reason is set,
        /// callers read it from LastErrorText.
        /// </summary>
        private const int OK = 0;
        private const int GeneralError = 99;

        /// <summary>
        /// Result buffer read by the s1 to s20 properties. CONf, CCAS and GLCN replace the whole
        /// object, so each property returns the value from the last of those calls. Fields that
        /// call did not set keep the defaults of a fresh BelsaViaData.
        /// </summary>
        private BelsaViaData data = new BelsaViaData();
        /// <summary>
        /// Payments collected for the current receipt by SetCardDataExt. After a successful close
        /// it holds the full payment list of that receipt. CloseCheckExt reuses its entries, and
        /// OpenCheck resets it to null.
        /// </summary>
        private PaymentInfoEx lastPaymentInfo = null;
        /// <summary>
        /// Most recent card details from SetCardData or SetCardDataExt. CloseCheck copies them onto
        /// its cashless payments. CloseCheckExt uses its presence to decide whether to reuse
        /// lastPaymentInfo.
        /// </summary>
        private CardPayment lastCardPayment = null;

        public ArtMariaApplication()
        {
            Log.Information("ProgId \"Checkbox.Maria301MTM\"");
        }


        /// <summary>
        /// email of the seller
        /// </summary>
        public int SetEmail([In][MarshalAs(UnmanagedType.BStr)] string email)
        {
            Log.Information($"Calling method [{nameof(SetEmail)}], email = {email}");
            // Stored as given with no format check; any string, including null or empty, is
            // accepted and OK is returned.
            UserEmail = email;
            return OK;
        }

        /// <summary>
        /// phone of the seller
        /// </summary>
        public int SetPhone([In][MarshalAs(UnmanagedType.BStr)] string phone)
        {
            Log.Information($"Calling method [{nameof(SetPhone)}], phone = {phone}");
            // Like SetEmail, the phone is kept unchanged and the call cannot fail.
            UserPhone = phone;
            return OK;
        }

        public string LastReceiptPath
        {
            get
            {
                Log.Debug("Get prop [LastReceiptPath]");
                // Resolved through GetReceiptPath on every read rather than cached in this class.
                return GetReceiptPath();
            }
        }

        /// <summary>
        /// connecting to the cash register
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public int openPortEx([In][MarshalAs(UnmanagedType.BStr)] string host, [In] int port)
        {
            Log.Information($"Calling method [{nameof(openPortEx)}], host = {host}, Port= {port}");
            // Host and port are only logged. No connection is opened here and OK is always
            // returned; isConnect reports the agent state instead.
            return OK;
        }

        /// <summary>
        /// open shift
        /// </summary>
        /// <param name="password">not implemented</param>
        /// <param name="name">cashier name</param>
        /// <returns></returns>
        public int SmenBegin([In][MarshalAs(UnmanagedType.BStr)] string password, [In][MarshalAs(UnmanagedType.BStr)] string name)
        {
            Log.Information($"Calling method [{nameof(SmenBegin)}], name=[{name}]");
            // The password is neither logged nor used. The name is stored for OpenCheck, which
            // passes it to OpenReceipt, so SmenBegin must come first for a receipt to carry the
            // cashier.
            CashierName = name;
            // The result depends only on whether GetKasaInfo succeeds.
            return GetKasaInfo() ? OK : GeneralError;
        }

        /// <summary>
        /// start new fiscal receipt
        /// </summary>
        /// <param name="department"></param>
        /// <returns></returns>
        public int OpenCheck([In][MarshalAs(UnmanagedType.BStr)] string department)
        {
            // Both card fields are cleared first so card data from a previous receipt cannot reach
            // this one. Card data must therefore be supplied after OpenCheck, not before it.
            lastPaymentInfo = null;
            lastCardPayment = null;
            Log.Information($"Calling method [{nameof(OpenCheck)}], department=[{department}]");
            Log.Information($"Before OpenReceipt, {isAgentRunning}");
            // CashierName is whatever SmenBegin last stored. The two nulls and false are fixed
            // arguments, and the department string is passed through unchanged.
            return OpenReceipt(CashierName, department, null, null, false) ? OK : GeneralError;
        }

        /// <summary>
        /// name of good, need call before RegistrItem
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public int LongName([In][MarshalAs(UnmanagedType.BStr)] string text)
        {
            Log.Information($"Calling method [{nameof(LongName)}], text=[{text}]");
            // Only stores the text in GoodName. The item methods in this class pass their own name
            // argument to AddReceiptItem.
            GoodName = text;
            return OK;
        }

        /// <summary>
        /// close fiscal receipt, need call after RegistrItem
        /// </summary>
        /// <param name="ulOplata"></param>
        /// <param name="ulReturn"></param>
        /// <param name="ulTara"></param>
        /// <param name="ulCheck"></param>
        /// <param name="ulCredit"></param>
        /// <param name="ulNal"></param>
        /// <returns></returns>
        public int CloseCheck([In]uint ulOplata, [In]uint ulReturn, [In]uint ulTara, [In]uint ulCheck, [In]uint ulCredit, [In]uint ulNal, [In] bool print = true)
        {
            Log.Information($"Calling method [{nameof(CloseCheck)}], ulOplata=[{ulOplata}], ulReturn=[{ulReturn}], ulTara=[{ulTara}], ulCheck=[{ulCheck}], ulCredit=[{ulCredit}], ulNal=[{ulNal}], print=[{print}]");
            // Header, footer and barcode text gathered by TextComment, HEAD, BOTM and PCOD is
            // pushed to the receipt before it is closed. When all three are null or empty the
            // update is skipped.
            if (!string.IsNullOrEmpty(Header) || !string.IsNullOrEmpty(Footer) || !string.IsNullOrEmpty(Barcode))
            {
                UpdateReceipt();
            }
            var cashPaymentName = Config.Driver.Payments[0];
            // Print carries the caller's flag, which is true when a COM client omits it.
            var paymentInfo = new PaymentInfoEx { Payments = new List<CardPayment>(), Print = print };
            // A non-empty RelatedReceiptId links this receipt to an earlier one. A null or empty
            // id is left off the payment info.
            if (!string.IsNullOrEmpty(RelatedReceiptId))
            {
                paymentInfo.RelatedReceiptId = RelatedReceiptId;
            }
            // Each amount maps to a fixed slot of Config.Driver.Payments: ulNal to 0 (cash),
            // ulCredit to 1, ulCheck to 2 and ulTara to 3. A zero amount adds no payment, and
            // ulOplata and ulReturn are only logged. Example: ulNal=500, ulCredit=0, ulCheck=1200
            // gives two payments, CASH 500 labelled Payments[0] and CASHLESS 1200 labelled
            // Payments[2].
            if (ulNal != 0)
            {
                paymentInfo.Payments.Add(new CardPayment
                {
                    Type = "CASH",
                    Value = ulNal,
                    Label = Config.Driver.Payments[0]
                });
            }
            if (ulCredit != 0)
            {
                var payment = new CardPayment
                {
                    Type = "CASHLESS",
                    Value = ulCredit,
                    Label = Config.Driver.Payments[1]
                };
                // Card details from the last SetCardData or SetCardDataExt call are copied field
                // by field. Value and Label stay those of this payment, not those of the stored
                // card payment.
                if (lastCardPayment != null)
                {
                    payment.CardMask = lastCardPayment.CardMask;
                    payment.AcquirerAndSeller = lastCardPayment.AcquirerAndSeller;
                    payment.AuthCode = lastCardPayment.AuthCode;
                    payment.BankName = lastCardPayment.BankName;
                    payment.OwnerName = lastCardPayment.OwnerName;
                    payment.PaymentSystem = lastCardPayment.PaymentSystem;
                    payment.ReceiptNo = lastCardPayment.ReceiptNo;
                    payment.Rrn = lastCardPayment.Rrn;
                    payment.Terminal = lastCardPayment.Terminal;
                    payment.SignatureRequired = lastCardPayment.SignatureRequired;
                }
                paymentInfo.Payments.Add(payment);
            }
            if (ulCheck != 0)
            {
                var payment = new CardPayment
                {
                    Type = "CASHLESS",
                    Value = ulCheck,
                    Label = Config.Driver.Payments[2]
                };
                // The same card details also go onto the ulCheck payment. When both ulCredit and
                // ulCheck are non-zero, both payments carry the same card's data.
                if (lastCardPayment != null)
                {
                    payment.CardMask = lastCardPayment.CardMask;
                    payment.AcquirerAndSeller = lastCardPayment.AcquirerAndSeller;
                    payment.AuthCode = lastCardPayment.AuthCode;
                    payment.BankName = lastCardPayment.BankName;
                    payment.OwnerName = lastCardPayment.OwnerName;
                    payment.PaymentSystem = lastCardPayment.PaymentSystem;
                    payment.ReceiptNo = lastCardPayment.ReceiptNo;
                    payment.Rrn = lastCardPayment.Rrn;
                    payment.Terminal = lastCardPayment.Terminal;
                    payment.SignatureRequired = lastCardPayment.SignatureRequired;
                }
                paymentInfo.Payments.Add(payment);
            }
            // The ulTara payment gets no card details, even when lastCardPayment is set.
            if (ulTara != 0)
            {
                paymentInfo.Payments.Add(new CardPayment
                {
                    Type = "CASHLESS",
                    Value = ulTara,
                    Label = Config.Driver.Payments[3]
                });
            }
            // This is stored only after a successful close, so a failed close leaves the payments
            // collected by SetCardDataExt for the next attempt.
            if (CloseReceipt(paymentInfo))
            {
                lastPaymentInfo = paymentInfo;
                // The return values of both refreshes are ignored, so a failed refresh after a
                // successful close still yields OK.
                GetShift();
                GetKasaInfo();
                return OK;
            }
            return GeneralError;
        }

        /// <summary>
        /// close fiscal receipt, new implementation, need call after RegistrItem
        /// </summary>
        /// <param name="ulOplata"></param>
        /// <param name="ulReturn"></param>
        /// <param name="ulTara"></param>
        /// <param name="ulCheck"></param>
        /// <param name="ulCredit"></param>
        /// <param name="ulNal"></param>
        /// <returns></returns>
        public int CloseCheckExt([In]uint ulOplata, [In]uint ulReturn, [In]uint ulTara, [In]uint ulCheck, [In]uint ulCredit, [In]uint ulNal, [In] bool print = true)
        {
            Log.Information($"Calling method [{nameof(CloseCheckExt)}], ulOplata=[{ulOplata}], ulReturn=[{ulReturn}], ulTara=[{ulTara}], ulCheck=[{ulCheck}], ulCredit=[{ulCredit}], ulNal=[{ulNal}], print=[{print}]");
            // The same pre-close text update as in CloseCheck runs before any payment is built,
            // including when the credit check below later fails.
            if (!string.IsNullOrEmpty(Header) || !string.IsNullOrEmpty(Footer) || !string.IsNullOrEmpty(Barcode))
            {
                UpdateReceipt();
            }
            var cashPaymentName = Config.Driver.Payments[0];
            var paymentInfo = new PaymentInfoEx { Payments = new List<CardPayment>(), Print = print};
            if (!string.IsNullOrEmpty(RelatedReceiptId))
            {
                paymentInfo.RelatedReceiptId = RelatedReceiptId;
            }
            // Cash and the ulTara slot are handled as in CloseCheck. Only ulCredit and ulCheck are
            // treated differently.
            if (ulNal != 0)
            {
                paymentInfo.Payments.Add(new CardPayment
                {
                    Type = "CASH",
                    Value = ulNal,
                    Label = Config.Driver.Payments[0]
                });
            }
            if (ulCredit != 0)
            {
                // A double, because it sums the Value of each reused payment before being compared
                // with ulCredit.
                var lastPaymentsTotalSum = 0d;

                // Reuse path. When card data exists and SetCardDataExt has collected payments,
                // those payments stand in for a single ulCredit payment. Without lastCardPayment
                // the else branch builds one payment from ulCredit even if lastPaymentInfo has
                // entries.
                if (lastCardPayment != null && (lastPaymentInfo?.Payments?.Count ?? 0) > 0)
                {
                    // Every collected entry is added whatever its Label, and its Value counts
                    // toward the total. Example: SetCardDataExt called with 300 and then with 200
                    // gives a total of 500.
                    foreach (var payment in lastPaymentInfo.Payments)
                    {
                        paymentInfo.Payments.Add(payment);
                        lastPaymentsTotalSum += payment.Value;
                    }
                    // The total must equal ulCredit exactly. Continuing the example, ulCredit=500
                    // passes, while ulCredit=450 returns GeneralError with the mismatch message in
                    // LastErrorText. This happens before CloseReceipt, so nothing is closed.
                    if (ulCredit != lastPaymentsTotalSum)
                    {
                        lastErrorText = $"Загальна сума безготівкових оплат {ulCredit} не співпадає з підрахованою сумою зареєстрованих оплат {lastPaymentsTotalSum}.";
                        return GeneralError;
                    }
                }
                else
                {
                    // Fallback path: one CASHLESS payment for the whole ulCredit under
                    // Payments[1], carrying SetCardData details if any were given.
                    var payment = new CardPayment
                    {
                        Type = "CASHLESS",
                        Value = ulCredit,
                        Label = Config.Driver.Payments[1]
                    };
                    if (lastCardPayment != null)
                    {
                        payment.CardMask = lastCardPayment.CardMask;
                        payment.AcquirerAndSeller = lastCardPayment.AcquirerAndSeller;
                        payment.AuthCode = lastCardPayment.AuthCode;
                        payment.BankName = lastCardPayment.BankName;
                        payment.OwnerName = lastCardPayment.OwnerName;
                        payment.PaymentSystem = lastCardPayment.PaymentSystem;
                        payment.ReceiptNo = lastCardPayment.ReceiptNo;
                        payment.Rrn = lastCardPayment.Rrn;
                        payment.Terminal = lastCardPayment.Terminal;
                        payment.SignatureRequired = lastCardPayment.SignatureRequired;
                    }
                    paymentInfo.Payments.Add(payment);
                }
            }
            if (ulCheck != 0)
            {
                // Unlike in CloseCheck, the ulCheck payment here gets no card details.
                var payment = new CardPayment
                {
                    Type = "CASHLESS",
                    Value = ulCheck,
                    Label = Config.Driver.Payments[2]
                };
                paymentInfo.Payments.Add(payment);
            }
            if (ulTara != 0)
            {
                paymentInfo.Payments.Add(new CardPayment
                {
                    Type = "CASHLESS",
                    Value = ulTara,
                    Label = Config.Driver.Payments[3]
                });
            }
            // After a successful close, lastPaymentInfo holds every payment of this receipt,
            // including cash. It stays that way until OpenCheck or the next close replaces it.
            if (CloseReceipt(paymentInfo))
            {
                lastPaymentInfo = paymentInfo;
                GetShift();
                GetKasaInfo();
                return OK;
            }
            return GeneralError;
        }

        /// <summary>
        /// Turns the eight tax flags into a list of tax codes 1 to 8, in parameter order. A flag
        /// counts only when it equals exactly 1, so 0, 2 or -1 all mean off. Example: iTaxA=1,
        /// iTaxV=1 and all others 0 give [1, 3]. All flags off give an empty list.
        /// </summary>
        private List<int> SetTaxes(int iTaxA, int iTaxB, int iTaxV, int iTaxG, int iTaxD, int iTaxE, int iTaxJ, int iTaxZ)
        {
            var taxes = new List<int>();
            if (iTaxA == 1) taxes.Add(1);
            if (iTaxB == 1) taxes.Add(2);
            if (iTaxV == 1) taxes.Add(3);
            if (iTaxG == 1) taxes.Add(4);
            if (iTaxD == 1) taxes.Add(5);
            if (iTaxE == 1) taxes.Add(6);
            if (iTaxJ == 1) taxes.Add(7);
            if (iTaxZ == 1) taxes.Add(8);
            return taxes;
        }

        /// <summary>
        /// add item to Fiscal receipt, name of good need set before by call LongName
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ulSum"></param>
        /// <param name="ulPrice"></param>
        /// <param name="ulQnty"></param>
        /// <param name="iWeight"></param>
        /// <param name="iRound"></param>
        /// <param name="iTaxA"></param>
        /// <param name="iTaxB"></param>
        /// <param name="iTaxV"></param>
        /// <param name="iTaxG"></param>
        /// <param name="iTaxD"></param>
        /// <param name="iTaxE"></param>
        /// <param name="iTaxJ"></param>
        /// <param name="iTaxZ"></param>
        /// <param name="ulCode"></param>
        /// <param name="DisName"></param>
        /// <param name="lDiscount"></param>
        /// <returns></returns>
        public int RegistrItem([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount)
        {
            Log.Information($"Calling method [{nameof(RegistrItem)}], name=[{name}], ulSum=[{ulSum}], ulPrice=[{ulPrice}], ulQnty=[{ulQnty}], iWeight=[{iWeight}], iRound=[{iRound}], iTaxA=[{iTaxA}], iTaxB=[{iTaxB}], iTaxV=[{iTaxV}], iTaxG=[{iTaxG}], iTaxD=[{iTaxD}], iTaxE=[{iTaxE}], iTaxJ=[{iTaxJ}], iTaxZ=[{iTaxZ}], ulCode=[{ulCode}], DisName=[{DisName}], lDiscount=[{lDiscount}]");
            var taxes = SetTaxes(iTaxA, iTaxB, iTaxV, iTaxG, iTaxD, iTaxE, iTaxJ, iTaxZ);
            // Only name, ulPrice, ulQnty, the tax list and lDiscount reach AddReceiptItem; ulSum,
            // iWeight, iRound, ulCode and DisName are only logged. This false and the true in
            // ReturnItem, ReturnItemEx and ReturnUniversal are the only difference between the
            // sale and return item methods.
            return AddReceiptItem(name, ulPrice, ulQnty, taxes, lDiscount, false, "1") ? OK : GeneralError;
        }

        /// <summary>
        /// during fiscal receipt, add text for next print
        /// </summary>
        /// <param name="iTopDown"></param>
        /// <param name="iPrint"></param>
        /// <param name="iBold"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public int TextComment([In] int iTopDown, [In] int iPrint, [In] int iBold, [In][MarshalAs(UnmanagedType.BStr)] string text)
        {
            Log.Information($"Calling method [{nameof(TextComment)}], iTopDown=[{iTopDown}], iPrint=[{iPrint}], iBold=[{iBold}], text=[{text}]");
            // Any non-zero iTopDown goes to the footer, and iPrint and iBold are only logged. Each
            // piece ends with a line break, so repeated calls build multi-line text until
            // ClearComment empties it.
            if (iTopDown == 0) //top
            {
                Header += text + Environment.NewLine;
            }
            else
            {
                Footer += text + Environment.NewLine;
            }
            // The text is also added to NonFiscalText whatever the position, so one call feeds
            // both the fiscal header or footer and the non-fiscal buffer.
            NonFiscalText += text + Environment.NewLine;
            return OK;
        }

        /// <summary>
        /// add item to Fiscal receipt, name of good need set before by call LongName 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ulSum"></param>
        /// <param name="ulPrice"></param>
        /// <param name="ulQnty"></param>
        /// <param name="iWeight"></param>
        /// <param name="iRound"></param>
        /// <param name="iTaxA"></param>
        /// <param name="iTaxB"></param>
        /// <param name="ulCode"></param>
        /// <param name="DisName"></param>
        /// <param name="lDiscount"></param>
        /// <returns></returns>
        public int RegistrItemEx([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount)
        {
            Log.Information($"Calling method [{nameof(RegistrItemEx)}], name=[{name}], ulSum=[{ulSum}], ulPrice=[{ulPrice}], ulQnty=[{ulQnty}], iWeight=[{iWeight}], iRound=[{iRound}], iTaxA=[{iTaxA}], iTaxB=[{iTaxB}], ulCode=[{ulCode}], DisName=[{DisName}], lDiscount=[{lDiscount}]");
            // Only the first two tax flags exist here, giving codes 1 and 2 as SetTaxes would. The
            // rest of the call matches RegistrItem.
            var taxes = new List<int>();
            if (iTaxA == 1) taxes.Add(1);
            if (iTaxB == 1) taxes.Add(2);
            return AddReceiptItem(name, ulPrice, ulQnty, taxes, lDiscount, false, "1") ? OK : GeneralError;
        }

        /// <summary>
        /// last fiscal receipt number
        /// </summary>
        public string LastCheckNum {
            get
            {
                // The null-conditional chain yields null when no register info is loaded or it has
                // no Documents_state. The value is only as current as the last GetKasaInfo call,
                // which SmenBegin, GLCN and a successful close make.
                var id = kasaInfo?.Documents_state?.Last_receipt_code.ToString();
                Log.Debug("Get prop [LastCheckNum], value = " + id);
                return id;
            }
        }
        /// <summary>
        /// last fiscal receipt unique id
        /// </summary>
        public string LastReceiptId {
            get
            {
                // Both receipt properties read lastReceipt, so they return null while no receipt
                // is held there.
                var id = lastReceipt?.ExternalId;
                Log.Debug("Get prop [LastReceiptId], value = " + id);
                return id;
            }
        }
        /// <summary>
        /// last fiscal receipt fiscal id
        /// </summary>
        public string LastFiscalNum { 
            get
            {
                var id = lastReceipt?.FiscalCode;
                Log.Debug("Get prop [LastFiscalNum], value = " + id);
                return id;
            }
        }

        /// <summary>
        /// connecting to equipment - LPT1:,COM1: 115200 baud etc
        /// </summary>
        /// <param name="iPortNumber"></param>
        /// <param name="iBaudRate"></param>
        /// <returns></returns>
        public int openPort([In] int iPortNumber, [In] int iBaudRate)
        {
            Log.Debug("Calling method [openPort]");
            // Neither argument is used or logged. OK is returned without opening anything.
            return OK;
        }

        /// <summary>
        /// close port connection
        /// </summary>
        /// <returns></returns>
        public int closePort()
        {
            Log.Debug("Calling method [closePort]");
            // Nothing is closed here; OK is returned.
            return OK;
        }

        /// <summary>
        /// cancel Fiscal receipt
        /// </summary>
        /// <returns></returns>
        public int CancelCheck()
        {
            Log.Debug("Calling method [CancelCheck]");
            // The result follows DeleteActiveReceipt. The card fields are not cleared here;
            // OpenCheck does that.
            return DeleteActiveReceipt() ? OK : GeneralError;
        }

        /// <summary>
        /// copy of last fiscal receipt
        /// </summary>
        /// <returns></returns>
        public int CopyCheck()
        {
            Log.Debug("Calling method [CopyCheck]");
            // The result follows CreateCopy; no receipt id is passed.
            return CreateCopy() ? OK : GeneralError;
        }

        /// <summary>
        /// X-report
        /// </summary>
        /// <returns></returns>
        public int XReport()
        {
            Log.Debug("Calling method [XReport]");
            // The result follows CreateXReport.
            return CreateXReport() ? OK : GeneralError;
        }

        /// <summary>
        /// Z-report
        /// </summary>
        /// <returns></returns>
        public int ZReport()
        {
            Log.Debug("Calling method [ZReport]");
            // The Z-report is carried out by closing the shift through CloseShift.
            return CloseShift() ? OK : GeneralError;
        }

        /// <summary>
        /// Input or output money
        /// </summary>
        /// <param name="lSum"></param>
        /// <returns></returns>
        public int InOut([In] int lSum)
        {
            Log.Debug("Calling method [InOut], lSum={lSum}", lSum);
            // lSum is passed on unchanged; this method adds no range or sign check.
            return CreateServiceReceipt(lSum) ? OK : GeneralError;
        }

        /// <summary>
        /// open cashbox
        /// </summary>
        /// <returns></returns>
        public int OpenDrawer()
        {
            Log.Debug("Calling method [OpenDrawer]");
            // No drawer command is sent; OK is returned.
            return OK;
        }

        /// <summary>
        /// null receipt
        /// </summary>
        /// <returns></returns>
        public int NullCheck()
        {
            Log.Debug("Calling method [NullCheck]");
            // The result follows CreateNullReceipt.
            return CreateNullReceipt() ? OK : GeneralError;
        }

        public int CONf()
        {
            Log.Debug("Calling method [CONf]");
            // With no register info, the fallback string of ten zeros is used. Only the last ten
            // characters of the id are kept, upper-cased.
            var registerExternalId = kasaInfo?.Cash_register.External_id.ToString() ?? "0000000000";
            var s1 = registerExternalId.Substring(registerExternalId.Length-10).ToUpper();
            // data is replaced wholesale. S2 to S10 become empty strings, and S11 holds the fiscal
            // number, or null when there is no register info.
            data = new BelsaViaData
            {
                S1 = s1,
                S2 = "",
                S3 = "",
                S4 = "",
                S5 = "",
                S6 = "",
                S7 = "",
                S8 = "",
                S9 = "",
                S10 = "",
                S11 = kasaInfo?.Cash_register.Fiscal_number
            };
            return OK;
        }

        /// <summary>
        /// Fiscal numbers
        /// </summary>
        /// <returns></returns>
        public int CNAL()
        {
            Log.Debug("Calling method [CNAL]");
            // Only logs; no fiscal numbers are written into data, so s1 to s20 keep earlier
            // values.
            return OK;
        }

        /// <summary>
        /// Report by item
        /// </summary>
        /// <returns></returns>
        public int RepByArt()
        {
            Log.Debug("Calling method [RepByArt]");
            // Only logs and returns OK; no item report is produced.
            return OK;
        }

        /// <summary>
        /// Report by department
        /// </summary>
        /// <returns></returns>
        public int RepByDis()
        {
            Log.Debug("Calling method [RepByDis]");
            // Only logs and returns OK; no department report is produced.
            return OK;
        }

        /// <summary>
        /// report by shift for period, short version
        /// </summary>
        /// <param name="BegDate"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        public int RepByDate([In][MarshalAs(UnmanagedType.BStr)] string BegDate, [In][MarshalAs(UnmanagedType.BStr)] string EndDate)
        {
            Log.Debug("Calling method [RepByDate], BegDate={BegDate}, EndDate={EndDate}", BegDate, EndDate);
            // The dates are only logged. Unlike RepByDateFull, no report is created.
            return OK;
        }

        /// <summary>
        /// report by shift for period, full version
        /// </summary>
        /// <param name="BegDate"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        public int RepByDateFull([In][MarshalAs(UnmanagedType.BStr)] string BegDate, [In][MarshalAs(UnmanagedType.BStr)] string EndDate)
        {
            Log.Debug("Calling method [RepByDateFull], BegDate={BegDate}, EndDate={EndDate}", BegDate, EndDate);
            // The date strings are passed on unparsed, and false is a fixed argument. The result
            // follows CreatePeriodicalReport.
            return CreatePeriodicalReport(BegDate, EndDate, false) ? OK : GeneralError;
        }

        /// <summary>
        /// report by shift for numbers range, short version
        /// </summary>
        /// <param name="lBegNum"></param>
        /// <param name="lEndNum"></param>
        /// <returns></returns>
        public int RepByNum([In] int lBegNum, [In] int lEndNum)
        {
            Log.Debug("Calling method [RepByNum], lBegNum={lBegNum}, lEndNum={lEndNum}", lBegNum, lEndNum);
            // Only the range is logged; no report by number is produced.
            return OK;
        }

        /// <summary>
        /// report by shift for numbers range, full version
        /// </summary>
        /// <param name="lBegNum"></param>
        /// <param name="lEndNum"></param>
        /// <returns></returns>
        public int RepByNumFull([In] int lBegNum, [In] int lEndNum)
        {
            Log.Debug("Calling method [RepByNumFull], lBegNum={lBegNum}, lEndNum={lEndNum}", lBegNum, lEndNum);
            // Like RepByNum, only logs the range and returns OK.
            return OK;
        }

        /// <summary>
        /// Display sum
        /// </summary>
        /// <param name="ulSum"></param>
        /// <returns></returns>
        public int Display(uint ulSum)
        {
            Log.Debug("Calling method [Display], ulSum={ulSum}", ulSum);
            // The sum is only logged; nothing is shown.
            return OK;
        }

        /// <summary>
        /// Clear display
        /// </summary>
        /// <returns></returns>
        public int ClearDisplay()
        {
            Log.Debug("Calling method [ClearDisplay]");
            // Only logs and returns OK.
            return OK;
        }

        /// <summary>
        /// add return item to Fiscal receipt, name of good need set before by call LongName , for return Fiscal receipts, need SetRetCheckNum before it 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ulSum"></param>
        /// <param name="ulPrice"></param>
        /// <param name="ulQnty"></param>
        /// <param name="iWeight"></param>
        /// <param name="iRound"></param>
        /// <param name="iTaxA"></param>
        /// <param name="iTaxB"></param>
        /// <param name="iTaxV"></param>
        /// <param name="iTaxG"></param>
        /// <param name="iTaxD"></param>
        /// <param name="iTaxE"></param>
        /// <param name="iTaxJ"></param>
        /// <param name="iTaxZ"></param>
        /// <param name="ulCode"></param>
        /// <param name="DisName"></param>
        /// <param name="lDiscount"></param>
        /// <returns></returns>
        public int ReturnItem([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount)
        {
            Log.Information($"Calling method [{nameof(ReturnItem)}], name=[{name}], ulSum=[{ulSum}], ulPrice=[{ulPrice}], ulQnty=[{ulQnty}], iWeight=[{iWeight}], iRound=[{iRound}], iTaxA=[{iTaxA}], iTaxB=[{iTaxB}], iTaxV=[{iTaxV}], iTaxG=[{iTaxG}], iTaxD=[{iTaxD}], iTaxE=[{iTaxE}], iTaxJ=[{iTaxJ}], iTaxZ=[{iTaxZ}], ulCode=[{ulCode}], DisName=[{DisName}], lDiscount=[{lDiscount}]");
            var taxes = SetTaxes(iTaxA, iTaxB, iTaxV, iTaxG, iTaxD, iTaxE, iTaxJ, iTaxZ);
            // Same as RegistrItem except for the true argument.
            return AddReceiptItem(name, ulPrice, ulQnty, taxes, lDiscount, true, "1") ? OK : GeneralError;
        }

        /// <summary>
        /// add return item to Fiscal receipt, name of good need set before by call LongName , for return Fiscal receipts, need SetRetCheckNum before it 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ulSum"></param>
        /// <param name="ulPrice"></param>
        /// <param name="ulQnty"></param>
        /// <param name="iWeight"></param>
        /// <param name="iRound"></param>
        /// <param name="iTaxA"></param>
        /// <param name="iTaxB"></param>
        /// <param name="ulCode"></param>
        /// <param name="DisName"></param>
        /// <param name="lDiscount"></param>
        /// <returns></returns>
        public int ReturnItemEx([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount)
        {
            Log.Information($"Calling method [{nameof(ReturnItemEx)}], name=[{name}], ulSum=[{ulSum}], ulPrice=[{ulPrice}], ulQnty=[{ulQnty}], iWeight=[{iWeight}], iRound=[{iRound}], iTaxA=[{iTaxA}], iTaxB=[{iTaxB}], ulCode=[{ulCode}], DisName=[{DisName}], lDiscount=[{lDiscount}]");
            var taxes = new List<int>();
            if (iTaxA == 1) taxes.Add(1);
            if (iTaxB == 1) taxes.Add(2);
            // Two-flag variant of ReturnItem, passing true like the other return methods.
            return AddReceiptItem(name, ulPrice, ulQnty, taxes, lDiscount, true, "1") ? OK : GeneralError;
        }

        /// <summary>
        /// Fiscal receipt number for connecting return 
        /// </summary>
        /// <param name="Number"></param>
        public int SetRetCheckNum([In][MarshalAs(UnmanagedType.BStr)] string Number)
        {
            // No log line is written for this call, and OK or GeneralError mirrors
            // SetRelatedReceipt. The close methods attach RelatedReceiptId when it is non-empty.
            if(SetRelatedReceipt(Number))
            {
                return OK;
            }
            return GeneralError;
        }

        /// <summary>
        /// Clear text for top and bot user user header/footer
        /// </summary>
        /// <returns></returns>
        public int ClearComment()
        {
            Log.Debug("Calling method [ClearComment]");
            // Resets the four text buffers that TextComment, HEAD, BOTM and PCOD fill.
            // ItemBarcode, set by AddItemBarcode, is not touched.
            Header = string.Empty;
            Footer = string.Empty;
            Barcode = string.Empty;
            NonFiscalText = string.Empty;
            return OK;
        }

        public void Debugger([In] bool bDebug)
        {
            // The flag is only logged; logging levels do not change.
            Log.Debug("Calling method [Debugger], bDebug={bDebug}", bDebug);
        }

        /// <summary>
        /// Reports the agent state from the base class, not a port connection, since openPort and
        /// openPortEx open nothing.
        /// </summary>
        public bool isConnect
        { get { return isAgentRunning; } }

        /// <summary>
        /// Always an empty string; no tax table is reported.
        /// </summary>
        public string Taxes
        { get { return ""; } }

        /// <summary>
        /// Turn on or off ARMO mode
        /// </summary>
        /// <param name="iMode"></param>
        /// <returns></returns>
        public int SetARMO([In] int iMode)
        {
            // The mode is only logged; no mode is switched.
            Log.Debug("Calling method [SetARMO], iMode={iMode}", iMode);
            return OK;
        }

        /// <summary>
        /// add item to Fiscal receipt, name of good need set before by call LongName , for return Fiscal receipts, need SetRetCheckNum before it 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ulSum"></param>
        /// <param name="ulPrice"></param>
        /// <param name="ulQnty"></param>
        /// <param name="iWeight"></param>
        /// <param name="iRound"></param>
        /// <param name="iTaxA"></param>
        /// <param name="iTaxB"></param>
        /// <param name="iTaxV"></param>
        /// <param name="iTaxG"></param>
        /// <param name="iTaxD"></param>
        /// <param name="iTaxE"></param>
        /// <param name="iTaxJ"></param>
        /// <param name="iTaxZ"></param>
        /// <param name="ulCode"></param>
        /// <param name="DisName"></param>
        /// <param name="lDiscount"></param>
        /// <returns></returns>
        public int RegistrUniversal([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount)
        {
            Log.Information($"Calling method [{nameof(RegistrUniversal)}], name=[{name}], ulSum=[{ulSum}], ulPrice=[{ulPrice}], ulQnty=[{ulQnty}], iWeight=[{iWeight}], iRound=[{iRound}], iTaxA=[{iTaxA}], iTaxB=[{iTaxB}], iTaxV=[{iTaxV}], iTaxG=[{iTaxG}], iTaxD=[{iTaxD}], iTaxE=[{iTaxE}], iTaxJ=[{iTaxJ}], iTaxZ=[{iTaxZ}], ulCode=[{ulCode}], DisName=[{DisName}], lDiscount=[{lDiscount}]");
            var taxes = SetTaxes(iTaxA, iTaxB, iTaxV, iTaxG, iTaxD, iTaxE, iTaxJ, iTaxZ);
            // Identical to RegistrItem, including the eight-flag tax mapping and the false
            // argument.
            return AddReceiptItem(name, ulPrice, ulQnty, taxes, lDiscount, false, "1") ? OK : GeneralError;
        }

        /// <summary>
        /// add return item to Fiscal receipt, name of good need set before by call LongName , for return Fiscal receipts, need SetRetCheckNum before it 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="ulSum"></param>
        /// <param name="ulPrice"></param>
        /// <param name="ulQnty"></param>
        /// <param name="iWeight"></param>
        /// <param name="iRound"></param>
        /// <param name="iTaxA"></param>
        /// <param name="iTaxB"></param>
        /// <param name="iTaxV"></param>
        /// <param name="iTaxG"></param>
        /// <param name="iTaxD"></param>
        /// <param name="iTaxE"></param>
        /// <param name="iTaxJ"></param>
        /// <param name="iTaxZ"></param>
        /// <param name="ulCode"></param>
        /// <param name="DisName"></param>
        /// <param name="lDiscount"></param>
        /// <returns></returns>
        public int ReturnUniversal([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount)
        {
            Log.Information($"Calling method [{nameof(ReturnUniversal)}], name=[{name}], ulSum=[{ulSum}], ulPrice=[{ulPrice}], ulQnty=[{ulQnty}], iWeight=[{iWeight}], iRound=[{iRound}], iTaxA=[{iTaxA}], iTaxB=[{iTaxB}], iTaxV=[{iTaxV}], iTaxG=[{iTaxG}], iTaxD=[{iTaxD}], iTaxE=[{iTaxE}], iTaxJ=[{iTaxJ}], iTaxZ=[{iTaxZ}], ulCode=[{ulCode}], DisName=[{DisName}], lDiscount=[{lDiscount}]");
            var taxes = SetTaxes(iTaxA, iTaxB, iTaxV, iTaxG, iTaxD, iTaxE, iTaxJ, iTaxZ);
            // Identical to ReturnItem.
            return AddReceiptItem(name, ulPrice, ulQnty, taxes, lDiscount, true, "1") ? OK : GeneralError;
        }

        public double MaxArtCount
        {
            // A fixed limit of 99999 is returned to the client; nothing in this class checks
            // quantities against it.
            get { return 99999; }
        }

        public double MaxArtWeightCount
        {
            get { return 99999; }
        }

        public string s1
        {
            // Each sN property reads the matching field of data. The null-conditional only guards
            // against data itself being null.
            get { return data?.S1; }
        }

        public string s2
        {
            get { return data?.S2; }
        }

        public string s3
        {
            get { return data?.S3; }
        }

        public string s4
        {
            get { return data?.S4; }
        }

        public string s5
        {
            get { return data?.S5; }
        }

        public string s6
        {
            get { return data?.S6; }
        }

        public string s7
        {
            get { return data?.S7; }
        }

        public string s8
        {
            get { return data?.S8; }
        }

        public string s9
        {
            get { return data?.S9; }
        }

        public string s10
        {
            get { return data?.S10; }
        }

        public string s11
        {
            get { return data?.S11; }
        }

        public int CCAS()
        {
            Log.Debug("Calling method [CCAS]");
            // With no current shift, data is left as it was, so s1 to s8 keep the previous
            // command's values while OK is still returned.
            if (currentShift != null)
            {
                // Each balance is written as its absolute value in plain digits, with zero written
                // as "0". Example: a Service_out of -1500 gives S3 = "1500", so the sign is
                // dropped. S9 to S11 are not set.
                data = new BelsaViaData
                {
                    S1 = currentShift.Balance.Initial == 0 ? "0" : Math.Abs(currentShift.Balance.Initial).ToString("D"),
                    S2 = currentShift.Balance.Service_in == 0 ? "0" : Math.Abs(currentShift.Balance.Service_in).ToString("D"),
                    S3 = currentShift.Balance.Service_out == 0 ? "0" : Math.Abs(currentShift.Balance.Service_out).ToString("D"),
                    S4 = currentShift.Balance.Cash_sales == 0 ? "0" : Math.Abs(currentShift.Balance.Cash_sales).ToString("D"),
                    S5 = currentShift.Balance.Cash_returns == 0 ? "0" : Math.Abs(currentShift.Balance.Cash_returns).ToString("D"),
                    S6 = currentShift.Balance.Balance == 0 ? "0" : Math.Abs(currentShift.Balance.Balance).ToString("D"),
                    S7 = currentShift.Balance.Card_sales == 0 ? "0" : Math.Abs(currentShift.Balance.Card_sales).ToString("D"),
                    S8 = currentShift.Balance.Card_returns == 0 ? "0" : Math.Abs(currentShift.Balance.Card_returns).ToString("D")
                };
            }
            return OK;
        }

        public int CTIM([In][MarshalAs(UnmanagedType.BStr)] string time)
        {
            // The time string is only logged and nothing is changed.
            Log.Debug("Calling method [CTIM], time={time}", time);
            return OK;
        }

        public int GETD()
        {
            // Only logs and returns OK.
            Log.Debug("Calling method [GETD]");
            return OK;
        }

        public int PPOD([In] int iMode)
        {
            // The mode is only logged.
            Log.Debug("Calling method [PPOD], time={time}", iMode);
            return OK;
        }

        public void ShowError([In] bool bShow)
        {
            // The flag is only logged; errors are not displayed by this class.
            Log.Debug("Calling method [ShowError], bShow={bShow}", bShow);
        }

        public string LastErrorText
        {
            get
            {
                // In this class only CloseCheckExt and SetCardDataExt assign it, and nothing here
                // clears it on success, so it may describe an earlier call.
                return lastErrorText;
            }
        }

        /// <summary>
        /// The register info is refreshed first so that the document counters are current. S5 is
        /// "0" while a shift is open and "1" otherwise. A failed refresh returns the error.
        /// </summary>
        public int GLCN()
        {
            Log.Debug("Calling method [GLCN]");
            if (!GetKasaInfo()) return GeneralError;
            // S1 to S3 use Convert.ToString, which gives an empty string rather than throwing when
            // Documents_state is missing. With a shift open, S6 is that shift's id; otherwise it
            // is lastShiftId plus one, or 1 if no id is known. Example: lastShiftId 41 with no
            // open shift gives "42".
            data = new BelsaViaData
            {
                S1 = Convert.ToString(kasaInfo.Documents_state?.Last_receipt_code),
                S2 = Convert.ToString(kasaInfo.Documents_state?.Last_active_receipt_code),
                S3 = Convert.ToString(kasaInfo.Documents_state?.Last_report_code),
                S4 = "0",
                S5 = isShiftOpen ? "0" : "1",
                S6 = isShiftOpen ? currentShift.Id.ToString("D") : ((lastShiftId ?? 0) + 1).ToString("D")
            };
            return OK;
        }

        public int FEED([In] int iLines)
        {
            // The line count is only logged.
            Log.Debug("Calling method [FEED], iLines={iLines}", iLines);
            return OK;
        }

        public int HDZV()
        {
            // Only logs and returns OK.
            Log.Debug("Calling method [HDZV]");
            return OK;
        }

        public int OpenDoc([In] bool bMode)
        {
            // The mode is only logged; PrintDoc needs no prior OpenDoc.
            Log.Debug("Calling method [OpenDoc], bMode={bMode}", bMode);
            return OK;
        }

        /// <summary>
        /// printing document, need add text before
        /// </summary>
        /// <returns></returns>
        public int PrintDoc()
        {
            Log.Debug("Calling method [PrintDoc]");
            // The result follows CreateNonFiscalReceipt. The text buffers are not cleared here;
            // ClearComment does that.
            return CreateNonFiscalReceipt() ? OK : GeneralError;
        }

        public int NLPR([In] int iTax1, [In] int iTax2)
        {
            // Both values are only logged.
            Log.Debug("Calling method [NLPR], iTax1={iTax1}, iTax2={iTax2}", iTax1, iTax2);
            return OK;
        }

        public int HEAD([MarshalAs(UnmanagedType.BStr)] string text)
        {
            // Appended with no line break, unlike TextComment, and not added to NonFiscalText.
            Header += text;
            Log.Debug("Calling method [HEAD], text={text}", text);
            return OK;
        }

        public int BOTM([MarshalAs(UnmanagedType.BStr)] string text)
        {
            // Like HEAD, but appended to the footer.
            Footer += text;
            Log.Debug("Calling method [BOTM], text={text}", text);
            return OK;
        }

        public int INSP([MarshalAs(UnmanagedType.BStr)] string FN, [MarshalAs(UnmanagedType.BStr)] string ID, [MarshalAs(UnmanagedType.BStr)] string INN, [MarshalAs(UnmanagedType.BStr)] string name)
        {
            // All four values are only logged; nothing is stored.
            Log.Debug("Calling method [INSP], FN={FN}, ID={ID}, INN={INN}, name={name}", FN, ID, INN, name);
            return OK;
        }

        public int CUTR([In] int iCutter, [In] int iBeeper)
        {
            // Both values are only logged.
            Log.Debug("Calling method [CUTR], iCutter={iCutter}, iBeeper={iBeeper}", iCutter, iBeeper);
            return OK;
        }

        public int SPAS([In][MarshalAs(UnmanagedType.BStr)] string Pass)
        {
            // The password is neither logged nor used.
            Log.Debug("Calling method [SPAS]");
            return OK;
        }

        public int PLIM([In][MarshalAs(UnmanagedType.BStr)] string Lim)
        {
            // The limit is only logged.
            Log.Debug("Calling method [PLIM], Lim={Lim}", Lim);
            return OK;
        }

        public int DLIM([In][MarshalAs(UnmanagedType.BStr)] string Lim)
        {
            // The limit is only logged.
            Log.Debug("Calling method [DLIM], Lim={Lim}", Lim);
            return OK;
        }

        public int CFIS()
        {
            // Only logs and returns OK.
            Log.Debug("Calling method [CFIS]");
            return OK;
        }

        public int NREP()
        {
            // Only logs and returns OK.
            Log.Debug("Calling method [NREP]");
            return OK;
        }

        public string s12
        {
            // None of CONf, CCAS or GLCN sets S12 to S20, so these return the defaults of a fresh
            // BelsaViaData.
            get { return data?.S12; }
        }

        public string s13
        {
            get { return data?.S13; }
        }

        public string s14
        {
            get { return data?.S14; }
        }

        public string s15
        {
            get { return data?.S15; }
        }

        public string s16
        {
            get { return data?.S16; }
        }

        public string s17
        {
            get { return data?.S17; }
        }

        public string s18
        {
            get { return data?.S18; }
        }

        public string s19
        {
            get { return data?.S19; }
        }

        public string s20
        {
            get { return data?.S20; }
        }

        /// <summary>
        /// print barcode
        /// </summary>
        /// <param name="PlaceBelowFiscalPart"></param>
        /// <param name="BarCodeType"></param>
        /// <param name="BarCode"></param>
        /// <returns></returns>
        public int PCOD([In] int PlaceBelowFiscalPart, [In] int BarCodeType, [In][MarshalAs(UnmanagedType.BStr)] string BarCode)
        {
            Log.Debug("Calling method [PCOD], PlaceBelowFiscalPart={PlaceBelowFiscalPart}, BarCodeType={BarCodeType}, BarCode={BarCode}", PlaceBelowFiscalPart, BarCodeType, BarCode);
            // Replaces any earlier barcode; placement and type are only logged. A non-empty value
            // makes the close methods call UpdateReceipt.
            Barcode = BarCode;
            return OK;
        }

        public int PRAV([In][MarshalAs(UnmanagedType.BStr)] string depName)
        {
            // The department name is only logged.
            Log.Debug("Calling method [PRAV], depName={depName}", depName);
            return OK;
        }

        public int AVLS([In] uint price, [In] uint qty, [In] int Weight, [In] int round, [In][MarshalAs(UnmanagedType.BStr)] string name)
        {
            // All values are only logged; no item is registered.
            Log.Debug("Calling method [AVLS], price={price}, qty={qty}, Weight={Weight}, round={round}, name={name}", price, qty, Weight, round, name);
            return OK;
        }

        public int CAVL([In] uint Sum, [In][MarshalAs(UnmanagedType.BStr)] string name)
        {
            // Only logs and returns OK.
            Log.Debug("Calling method [CAVL], Sum={Sum}, name={name}", Sum, name);
            return OK;
        }

        public int AVNS([In] uint Sum, [In] int tax1, [In] int tax2, [In][MarshalAs(UnmanagedType.BStr)] string text)
        {
            // Only logs; the sum and tax flags are not applied.
            Log.Debug("Calling method [AVNS], Sum={Sum}, tax1={tax1}, tax2={tax2}, text={text}, name={name}", Sum, tax1, tax2, text);
            return OK;
        }

        public int CLAV([In][MarshalAs(UnmanagedType.BStr)] string depName)
        {
            // The department name is only logged.
            Log.Debug("Calling method [CLAV], depName={depName}", depName);
            return OK;
        }

        public int mAVN([In] uint Sum, [In] int tax1, [In] int tax2, [In][MarshalAs(UnmanagedType.BStr)] string text)
        {
            // Only logs; no markup is applied.
            Log.Debug("Calling method [mAVN], Sum={Sum}, tax1={tax1}, tax2={tax2}, text={text}", Sum, tax1, tax2, text);
            return OK;
        }

        public int mDIS([In] uint Sum, [In] int tax1, [In] int tax2, [In][MarshalAs(UnmanagedType.BStr)] string text)
        {
            // Only logs; no discount is applied.
            Log.Debug("Calling method [mDIS], Sum={Sum}, tax1={tax1}, tax2={tax2}, text={text}", Sum, tax1, tax2, text);
            return OK;
        }

        public int PrintCheck([In][MarshalAs(UnmanagedType.BStr)] string id)
        {
            // The id is only logged; nothing is printed.
            Log.Debug("Calling method [PrintCheck], id={id}", id);
            return OK;
        }

        public int SetCardData([In][MarshalAs(UnmanagedType.BStr)] string cardMask, [In][MarshalAs(UnmanagedType.BStr)] string bankName, [In][MarshalAs(UnmanagedType.BStr)] string authCode, [In][MarshalAs(UnmanagedType.BStr)] string rrn, [In][MarshalAs(UnmanagedType.BStr)] string paymentSystem, [In][MarshalAs(UnmanagedType.BStr)] string ownerName, [In][MarshalAs(UnmanagedType.BStr)] string terminal, [In][MarshalAs(UnmanagedType.BStr)] string acquirerAndSeller, [In][MarshalAs(UnmanagedType.BStr)] string receiptNo, bool signatureRequired)
        {
            Log.Debug("Calling method [SetCardData], cardMask={cardMask}, bankName={bankName}, authCode={authCode}, acquirerAndSeller={acquirerAndSeller}, ownerName={ownerName}, paymentSystem={paymentSystem}, receiptNo={receiptNo}, signatureRequired={signatureRequired}, terminal={terminal}, rrn={rrn}", cardMask, bankName, authCode, acquirerAndSeller, ownerName, paymentSystem, receiptNo, signatureRequired, terminal, rrn);
            // Replaces lastCardPayment with card details but no Type, Label or Value, and adds
            // nothing to lastPaymentInfo. The close methods take the amounts from their own
            // arguments.
            lastCardPayment = new CardPayment
            {
                CardMask = cardMask,
                BankName = bankName,
                AuthCode = authCode,
                AcquirerAndSeller = acquirerAndSeller,
                OwnerName = ownerName,
                PaymentSystem = paymentSystem,
                ReceiptNo = receiptNo,
                SignatureRequired = signatureRequired,
                Terminal = terminal,
                Rrn = rrn
            };
            return OK;
        }

        public int SetCardDataExt([In] uint Sum, [In] int PaymentType, [In][MarshalAs(UnmanagedType.BStr)] string cardMask, [In][MarshalAs(UnmanagedType.BStr)] string bankName, [In][MarshalAs(UnmanagedType.BStr)] string authCode, [In][MarshalAs(UnmanagedType.BStr)] string rrn, [In][MarshalAs(UnmanagedType.BStr)] string paymentSystem, [In][MarshalAs(UnmanagedType.BStr)] string ownerName, [In][MarshalAs(UnmanagedType.BStr)] string terminal, [In][MarshalAs(UnmanagedType.BStr)] string acquirerAndSeller, [In][MarshalAs(UnmanagedType.BStr)] string receiptNo, [In] bool signatureRequired = false)
        {
            Log.Debug("Calling method [SetCardDataExt], Sum={Sum}, PaymentType={PaymentType}, cardMask={cardMask}, bankName={bankName}, authCode={authCode}, acquirerAndSeller={acquirerAndSeller}, ownerName={ownerName}, paymentSystem={paymentSystem}, receiptNo={receiptNo}, signatureRequired={signatureRequired}, terminal={terminal}, rrn={rrn}", Sum, PaymentType, cardMask, bankName, authCode, acquirerAndSeller, ownerName, paymentSystem, receiptNo, signatureRequired, terminal, rrn);
            // Config, Driver or Payments may each be null. Any of those, or an empty list, is
            // treated as an initialization error.
            var paymentsCount = Config?.Driver?.Payments?.Count ?? 0;
            if (paymentsCount == 0)
            {
                lastErrorText = "Помилка ініціалізації драйвера. Відсутні типи оплат.";
                return GeneralError;
            }
            // Valid types run from 1 to paymentsCount minus 1; slot 0 is the cash label in the
            // close methods. Example: with four configured payments, types 1, 2 and 3 pass, while
            // 0, 4 and negatives fail with the message in LastErrorText.
            if (PaymentType <= 0 || PaymentType - paymentsCount >= 0)
            {
                lastErrorText = $"Передано помилковий тип оплати '{PaymentType}'.";
                return GeneralError;
            }
            // Created on demand, so several SetCardDataExt calls before a close collect in one
            // PaymentInfoEx. Print is true here, but CloseCheckExt builds its own PaymentInfoEx
            // with the caller's Print flag.
            if (lastPaymentInfo == null)
            {
                lastPaymentInfo = new PaymentInfoEx
                {
                    Payments = new List<CardPayment>(),
                    Print = true
                };
            }
            if (lastPaymentInfo.Payments == null) lastPaymentInfo.Payments = new List<CardPayment>();
            // The payment becomes lastCardPayment and is also appended to lastPaymentInfo, and
            // together these let CloseCheckExt take its reuse path. Calling twice with the same
            // data adds two payments, and nothing removes duplicates.
            lastCardPayment = new CardPayment
            {
                Type = "CASHLESS",
                Label = Config.Driver.Payments[PaymentType],
                Value = Sum,
                CardMask = cardMask,
                BankName = bankName,
                AuthCode = authCode,
                AcquirerAndSeller = acquirerAndSeller,
                OwnerName = ownerName,
                PaymentSystem = paymentSystem,
                ReceiptNo = receiptNo,
                SignatureRequired = signatureRequired,
                Terminal = terminal,
                Rrn = rrn
            };
            lastPaymentInfo.Payments.Add(lastCardPayment);
            return OK;
        }

        /// <summary>
        /// add barcode for scaning during unfiscal receipt printing
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public int AddItemBarcode([In][MarshalAs(UnmanagedType.BStr)] string barcode)
        {
            Log.Debug($"Calling method [{nameof(AddItemBarcode)}], barcode=" + barcode);
            // Kept in ItemBarcode; each call replaces the previous value, and ClearComment does
            // not reset it.
            ItemBarcode = barcode;
            return OK;
        }
    }
}
