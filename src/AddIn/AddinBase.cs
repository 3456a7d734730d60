using System.Collections.Generic;
using System.Xml.Linq;

namespace AddIn
{
    /// <summary>
    /// The add-in's settings as 1C's equipment library shows them: the parameters that
    /// CheckboxKasa.SetParameter accepts, and the payment labels.
    /// </summary>
    public class AddinBase
    {
        public List<string> typeOfPayments = new List<string>();

        public string GetXmlParameters()
        {
            XElement Parameter(string name, string caption, string type, object value) => new XElement("Parameter",
                new XAttribute("Name", name), new XAttribute("Caption", caption), new XAttribute("TypeValue", type), new XAttribute("DefaultValue", value));
            return new XElement("Settings", new XElement("Page", new XAttribute("Caption", "Параметри"),
                new XElement("Group", new XAttribute("Caption", "Підключення до агента каси"),
                    Parameter("Adress", "Адреса", "String", "localhost"),
                    Parameter("Port", "Порт (0: з налаштувань драйвера)", "Number", 0),
                    Parameter("DeviceId", "Ідентифікатор пристрою", "String", "")),
                new XElement("Group", new XAttribute("Caption", "Коди податків"),
                    Parameter("Tax_0", "ПДВ 0%", "Number", 0),
                    Parameter("Tax_20", "ПДВ 20%", "Number", 1),
                    Parameter("Tax_14", "ПДВ 14%", "Number", 2),
                    Parameter("Tax_Excise", "Акцизний податок", "Number", 3),
                    Parameter("Tax_7", "ПДВ 7%", "Number", 4)),
                new XElement("Group", new XAttribute("Caption", "Типи оплат: " + string.Join(", ", typeOfPayments))))).ToString();
        }
    }
}
