using System.Runtime.InteropServices;

namespace AddIn
{
    /// <summary>
    /// The COM interface that CheckboxKasa offers to 1C:Enterprise's equipment library.
    /// </summary>
    [ComVisible(true)]
    [Guid("9D3B6C21-7E4A-4F0B-A2C5-61E8D0F4B9A7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IAddin
    {
        string GetErrorDescription();
        int GetInterfaceRevision();
        string GetVersion();
        bool DeviceTest(out string description, out string demoIsActivated);
        bool GetDescription(out string Наименование, out string Описание, out string ТипОборудования, out int РевизияИнтерфейса, out bool ИнтеграционнаяБиблиотека, out bool ОсновнойДрайверУстановлен, out string URLCкачивания);
        long GetLastError(out string errorDescription);
        bool GetParameters(out string ПараметрыДрайвера);
        bool SetParameter(string name, object value);
        bool Open(out string ИдУстройства);
        bool Close(string ИдУстройства);
        bool GetAdditionalActions(out string ДополнительныеДействия);
        bool DoAdditionalAction(string ИмяДействия);
        bool OpenShift(string ИдУстойства);
        bool OpenCheck(string ИдУстойства, bool ФискальныйЧек, bool ЧекВозврата, bool АнулироватьОткрытыйЧек, out int НомерЧека, out int НомерСмены);
        bool PrintFiscalString(string ИдУстойства, string Наименование, double Количество, double Цена, double Сумма, long Отдел, double НДС, string ДопРеквизиты = "");
        bool PrintHeaderString(string ИдУстойства, string СтрокаТекста);
        bool PrintFooterString(string ИдУстойства, string СтрокаТекста);
        bool PrintNonFiscalString(string ИдУстойства, string СтрокаТекста);
        bool PrintBarCode(string ИдУстойства, string ТипШтрихкода, string Штрихкод);
        bool AddReceiptToPay(string ИдУстойства, int PayType, string PayLabel, double Sum, string cardMask = "", string bankName = "", string authCode = "", string rrn = "", string paymentSystem = "", string ownerName = "", string terminal = "", string acquirerAndSeller = "", string receiptNo = "", bool signatureRequired = false);
        bool CloseCheck(string ИдУстойства, double НаличнаяОплата, double ОплатаКартой, double ОплатаКредитом, double ОплатаСертификатом);
        bool CloseCheckExt(string ИдУстойства, double НаличнаяОплата, double[] ОплатаКартой, double ОплатаКредитом, double ОплатаСертификатом);
        bool CancelCheck(string ИдУстойства);
        bool CreateCopy(string ИдУстойства);
        bool CashInOutcome(string ИдУстойства, double Сумма);
        bool CashInOutcomeExt(string ИдУстойства, string ДанныеЧекаXML, double Сумма);
        bool PrintXReport(string ИдУстойства);
        bool PrintZReport(string ИдУстойства);
        bool OpenCashDrawer(string ИдУстойства);
        bool GetLineLength(string ИдУстойства, out int ШиринаСтроки);
        bool PrintNullReceipt(string ИдУстойства);
        bool PrintPeriodicReport(int type, string from, string to);
        bool PrintPeriodicReportOfDate(int type, string from, string to, bool isShort = false);
        bool PrintCashWithdrawalReceipt(int paymentType, double cash, double commission, string cardMask, string bankName, string authCode, string rrn, string paymentSystem, string ownerName, string terminal, string acquirerAndSeller, string receiptNo, bool signatureRequired = true);
        bool SetEmail(string ИдУстойства, string email);
        bool SetPhone(string ИдУстойства, string phone);
        bool SetRetCheckNum(string Number);
        bool GetLastReceiptId(string ИдУстойства, out string id);
        bool GetLastReceiptFiscalNumber(string ИдУстойства, out string ФискальныйНомерЧека);
        bool GetLastReceiptQRTaxUrl(string ИдУстойства, out string QRTaxUrl);
    }
}
