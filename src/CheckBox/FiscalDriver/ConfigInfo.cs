using System.Collections.Generic;

namespace CheckBox.FiscalDriver
{
    /// <summary>
    /// The settings file that ships beside the driver (settings.json).
    /// </summary>
    public class ConfigInfo
    {
        public Driver Driver { get; set; }
        /// <summary>Where the cash register agent serves its local REST API.</summary>
        public string AgentHost { get; set; }
        public int AgentPort { get; set; }
    }

    public class Driver
    {
        /// <summary>The payment labels, cash first.</summary>
        public List<string> Payments { get; set; }
    }
}
