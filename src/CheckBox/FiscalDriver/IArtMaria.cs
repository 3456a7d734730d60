/*
 * Declares the dual COM interface that a POS program calls to drive the fiscal printer, with every
 * string passed as a BSTR. Commands return an int status, which the tests compare with 0 for
 * success and 99 for failure. Details go to LastErrorText, the Last… properties, or the s1 to s20
 * slots that the query commands fill. A receipt is built by calls in order: an optional
 * SetRetCheckNum, then OpenCheck, then comment and item lines, then CloseCheck or CloseCheckExt.
 * CancelCheck drops the receipt instead.
 */
using System.Runtime.InteropServices;

namespace CheckBox.FiscalDriver
{
    /// <summary>
    /// The COM interface that ArtMariaApplication offers: the commands of a Maria 301 printer's
    /// driver, as a POS program calls them.
    /// </summary>
    [ComVisible(true)]
    [Guid("5C0E2B7A-3F0D-4A57-9D1E-8B6F4E2A7C31")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IArtMaria
    {
        int SetEmail([In][MarshalAs(UnmanagedType.BStr)] string email);
        int SetPhone([In][MarshalAs(UnmanagedType.BStr)] string phone);
        /// <summary>
        /// The file it names holds the text of the last filed receipt, and in the tests that text
        /// contains the receipt's fiscal code.
        /// </summary>
        string LastReceiptPath { get; }
        int openPortEx([In][MarshalAs(UnmanagedType.BStr)] string host, [In] int port);
        /// <summary>
        /// In the tests, calling it with password "0" and a cashier name leaves isConnect reading
        /// true.
        /// </summary>
        int SmenBegin([In][MarshalAs(UnmanagedType.BStr)] string password, [In][MarshalAs(UnmanagedType.BStr)] string name);
        /// <summary>
        /// The tests always pass department "1". After CancelCheck there is no receipt left for
        /// CloseCheck, which then returns the failure code.
        /// </summary>
        int OpenCheck([In][MarshalAs(UnmanagedType.BStr)] string department);
        /// <summary>
        /// Gives the name for the next item line whose own name is empty: LongName with a name
        /// followed by RegistrItem with "" registers that name.
        /// </summary>
        int LongName([In][MarshalAs(UnmanagedType.BStr)] string text);
        /// <summary>
        /// Amounts are kopecks. ulCredit becomes one CASHLESS payment that carries the SetCardData
        /// details, and ulNal becomes cash. If they total less than the receipt, the call fails
        /// with the agent's short-payment message, nothing is filed, and the same receipt can still
        /// be closed.
        /// </summary>
        int CloseCheck([In]uint ulOplata, [In]uint ulReturn, [In]uint ulTara, [In]uint ulCheck, [In]uint ulCredit, [In]uint ulNal, [In] bool print = true);
        /// <summary>
        /// ulCredit must equal the sum of this receipt's SetCardDataExt amounts, else the call
        /// fails with a message quoting ulCredit: for 30000 plus 20000, 40000 is refused and 50000
        /// accepted. The agent gets the cash payment first, then one CASHLESS payment per
        /// SetCardDataExt call, in call order.
        /// </summary>
        int CloseCheckExt([In]uint ulOplata, [In]uint ulReturn, [In]uint ulTara, [In]uint ulCheck, [In]uint ulCredit, [In]uint ulNal, [In] bool print = true);
        /// <summary>
        /// Price is in kopecks and quantity in thousandths, so 1250 and 2000 make two units and a
        /// 2500 line; the agent works out that sum itself, and the tests pass 0 or the sum in
        /// ulSum. Each nonzero flag from iTaxA to iTaxZ adds its group number to the line's taxes,
        /// 1 to 8 in that order.
        /// </summary>
        int RegistrItem([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount);
        /// <summary>
        /// iTopDown 0 adds a header line and 1 adds a footer line for the next receipt. PrintDoc
        /// prints the same lines as a non-fiscal document.
        /// </summary>
        int TextComment([In] int iTopDown, [In] int iPrint, [In] int iBold, [In][MarshalAs(UnmanagedType.BStr)] string text);
        /// <summary>
        /// Like RegistrItem with only the flags for groups 1 and 2: iTaxB set gives tax group 2.
        /// </summary>
        int RegistrItemEx([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount);
        string LastCheckNum { get; }
        string LastReceiptId { get; }
        string LastFiscalNum { get; }
        /// <summary>
        /// In the tests, openPort, openPortEx, closePort, OpenDrawer, Display, FEED and CUTR all
        /// return 0 for the arguments given.
        /// </summary>
        int openPort([In] int iPortNumber, [In] int iBaudRate);
        int closePort();
        int CancelCheck();
        /// <summary>
        /// Prints a copy of the last receipt: the text starts with a copy mark and contains that
        /// receipt's fiscal code.
        /// </summary>
        int CopyCheck();
        int XReport();
        /// <summary>
        /// Closes the current shift, and a second call then fails, as XReport does, with a message
        /// that no shift is open. The next receipt starts a new shift whose initial cash equals the
        /// drawer balance read before this report.
        /// </summary>
        int ZReport();
        /// <summary>
        /// lSum is in kopecks: positive puts cash in and negative takes it out, and the drawer
        /// balance moves by the signed value, so 500 then -300 adds 200.
        /// </summary>
        int InOut([In] int lSum);
        int OpenDrawer();
        /// <summary>
        /// Files a receipt with total 0 and no goods.
        /// </summary>
        int NullCheck();
        /// <summary>
        /// Fills s1 with the last ten characters of the register id in upper case and s11 with the
        /// fiscal number.
        /// </summary>
        int CONf();
        int CNAL();
        int RepByArt();
        int RepByDis();
        int RepByDate([In][MarshalAs(UnmanagedType.BStr)] string BegDate, [In][MarshalAs(UnmanagedType.BStr)] string EndDate);
        /// <summary>
        /// Dates are given as ddMMyy. It prints a full periodic report that lists each receipt of
        /// the period, and a date that does not parse gives the failure code.
        /// </summary>
        int RepByDateFull([In][MarshalAs(UnmanagedType.BStr)] string BegDate, [In][MarshalAs(UnmanagedType.BStr)] string EndDate);
        int RepByNum([In] int lBegNum, [In] int lEndNum);
        int RepByNumFull([In] int lBegNum, [In] int lEndNum);
        int Display(uint ulSum);
        int ClearDisplay();
        /// <summary>
        /// Return counterparts of RegistrItem and RegistrItemEx. A receipt made of these lines is
        /// filed as a return.
        /// </summary>
        int ReturnItem([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount);
        int ReturnItemEx([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount);
        /// <summary>
        /// Takes the fiscal code of an earlier receipt and fails with a not-found message when
        /// there is none. After it succeeds, the next receipt is a return linked to that receipt's
        /// id.
        /// </summary>
        int SetRetCheckNum([In][MarshalAs(UnmanagedType.BStr)] string Number);
        /// <summary>
        /// Empties the collected header lines and barcode, so the next receipt carries neither.
        /// </summary>
        int ClearComment();
        void Debugger([In] bool bDebug);
        bool isConnect { get; }
        string Taxes { get; }
        int SetARMO([In] int iMode);
        /// <summary>
        /// Takes the eight tax flags as RegistrItem does. The line it adds is a sale line, with
        /// is_return false.
        /// </summary>
        int RegistrUniversal([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount);
        int ReturnUniversal([In][MarshalAs(UnmanagedType.BStr)] string name, [In] uint ulSum, [In] uint ulPrice, [In] uint ulQnty, [In] int iWeight, [In] int iRound, [In] int iTaxA, [In] int iTaxB, [In] int iTaxV, [In] int iTaxG, [In] int iTaxD, [In] int iTaxE, [In] int iTaxJ, [In] int iTaxZ, [In] uint ulCode, [In][MarshalAs(UnmanagedType.BStr)] string DisName, [In] int lDiscount);
        double MaxArtCount { get; }
        double MaxArtWeightCount { get; }
        /// <summary>
        /// s1 to s20 hold the text results of the last query command, and their meaning depends on
        /// which command ran (see CCAS, GLCN and CONf).
        /// </summary>
        string s1 { get; }
        string s2 { get; }
        string s3 { get; }
        string s4 { get; }
        string s5 { get; }
        string s6 { get; }
        string s7 { get; }
        string s8 { get; }
        string s9 { get; }
        string s10 { get; }
        string s11 { get; }
        /// <summary>
        /// Fills the s slots in kopecks: s1 initial cash, s2 service in, s3 service out, s4 cash
        /// sales, s5 cash returns, s6 drawer balance, s7 card sales.
        /// </summary>
        int CCAS();
        int CTIM([In][MarshalAs(UnmanagedType.BStr)] string time);
        int GETD();
        int PPOD([In] int iMode);
        void ShowError([In] bool bShow);
        /// <summary>
        /// Holds the message of the last failed command. For a refused receipt this is the agent's
        /// own text.
        /// </summary>
        string LastErrorText { get; }
        /// <summary>
        /// Fills s1 with the last receipt number and s6 with the shift number. s5 reads 1 right
        /// after a Z report and 0 once a receipt has opened the next shift. It fails with a
        /// no-answer message when the agent does not answer.
        /// </summary>
        int GLCN();
        int FEED([In] int iLines);
        int HDZV();
        int OpenDoc([In] bool bMode);
        int PrintDoc();
        int NLPR([In] int iTax1, [In] int iTax2);
        /// <summary>
        /// Adds a header line after those from TextComment, and the lines join with newlines. BOTM
        /// does the same for the footer.
        /// </summary>
        int HEAD([MarshalAs(UnmanagedType.BStr)] string text);
        int BOTM([MarshalAs(UnmanagedType.BStr)] string text);
        int INSP([MarshalAs(UnmanagedType.BStr)] string FN, [MarshalAs(UnmanagedType.BStr)] string ID, [MarshalAs(UnmanagedType.BStr)] string INN, [MarshalAs(UnmanagedType.BStr)] string name);
        int CUTR([In] int iCutter, [In] int iBeeper);
        int SPAS([In][MarshalAs(UnmanagedType.BStr)] string Pass);
        int PLIM([In][MarshalAs(UnmanagedType.BStr)] string Lim);
        int DLIM([In][MarshalAs(UnmanagedType.BStr)] string Lim);
        int CFIS();
        int NREP();
        string s12 { get; }
        string s13 { get; }
        string s14 { get; }
        string s15 { get; }
        string s16 { get; }
        string s17 { get; }
        string s18 { get; }
        string s19 { get; }
        string s20 { get; }
        /// <summary>
        /// Sets the barcode printed with the next receipt. The tests pass 1 and 0 for the first two
        /// arguments.
        /// </summary>
        int PCOD([In] int PlaceBelowFiscalPart, [In] int BarCodeType, [In][MarshalAs(UnmanagedType.BStr)] string BarCode);
        int PRAV([In][MarshalAs(UnmanagedType.BStr)] string depName);
        int AVLS([In] uint price, [In] uint qty, [In] int Weight, [In] int round, [In][MarshalAs(UnmanagedType.BStr)] string name);
        int CAVL([In] uint Sum, [In][MarshalAs(UnmanagedType.BStr)] string name);
        int AVNS([In] uint Sum, [In] int tax1, [In] int tax2, [In][MarshalAs(UnmanagedType.BStr)] string text);
        int CLAV([In][MarshalAs(UnmanagedType.BStr)] string depName);
        int mAVN([In] uint Sum, [In] int tax1, [In] int tax2, [In][MarshalAs(UnmanagedType.BStr)] string text);
        int mDIS([In] uint Sum, [In] int tax1, [In] int tax2, [In][MarshalAs(UnmanagedType.BStr)] string text);
        int PrintCheck([In][MarshalAs(UnmanagedType.BStr)] string id);
        /// <summary>
        /// Card details for the CASHLESS payment that the next CloseCheck makes from ulCredit.
        /// </summary>
        int SetCardData([In][MarshalAs(UnmanagedType.BStr)] string cardMask, [In][MarshalAs(UnmanagedType.BStr)] string bankName, [In][MarshalAs(UnmanagedType.BStr)] string authCode, [In][MarshalAs(UnmanagedType.BStr)] string rrn, [In][MarshalAs(UnmanagedType.BStr)] string paymentSystem, [In][MarshalAs(UnmanagedType.BStr)] string ownerName, [In][MarshalAs(UnmanagedType.BStr)] string terminal, [In][MarshalAs(UnmanagedType.BStr)] string acquirerAndSeller, [In][MarshalAs(UnmanagedType.BStr)] string receiptNo, bool signatureRequired);
        /// <summary>
        /// Records one card payment of Sum kopecks for CloseCheckExt. PaymentType 0 and 4 are
        /// refused with a message that quotes the value. In the tests, type 1 gets the label
        /// Безготівкова and type 2 gets Кредит.
        /// </summary>
        int SetCardDataExt([In] uint Sum, [In] int PaymentType, [In][MarshalAs(UnmanagedType.BStr)] string cardMask, [In][MarshalAs(UnmanagedType.BStr)] string bankName, [In][MarshalAs(UnmanagedType.BStr)] string authCode, [In][MarshalAs(UnmanagedType.BStr)] string rrn, [In][MarshalAs(UnmanagedType.BStr)] string paymentSystem, [In][MarshalAs(UnmanagedType.BStr)] string ownerName, [In][MarshalAs(UnmanagedType.BStr)] string terminal, [In][MarshalAs(UnmanagedType.BStr)] string acquirerAndSeller, [In][MarshalAs(UnmanagedType.BStr)] string receiptNo, [In] bool signatureRequired = false);
        /// <summary>
        /// Attaches the barcode to the next item line, not the one before: called between two
        /// lines, it lands on the second.
        /// </summary>
        int AddItemBarcode([In][MarshalAs(UnmanagedType.BStr)] string barcode);
    }
}
