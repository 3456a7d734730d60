using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using KasaAgent;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Driver.Tests
{
    /// <summary>The stand-in agent on the settings' port, shared by every test, which run one at a time.</summary>
    public sealed class AgentFixture : IDisposable
    {
        private readonly StringWriter printed = new StringWriter();
        public readonly Agent Agent;

        private static readonly string SettingsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json");

        public AgentFixture()
        {
            var settings = JObject.Parse(File.ReadAllText(SettingsFile));
            Agent = new Agent((int)settings["AgentPort"], TextWriter.Synchronized(printed));
            Agent.Start();
        }

        public Receipt Last => Agent.Receipts[Agent.Receipts.Count - 1];

        public Shift Shift => Agent.Shifts[Agent.Shifts.Count - 1];

        /// <summary>What the printer printed last, from the last place the text stands.</summary>
        public string PrintedFrom(string text)
        {
            var all = printed.ToString();
            var at = all.LastIndexOf(text, StringComparison.Ordinal);
            return at < 0 ? string.Empty : all.Substring(at);
        }

        /// <summary>Creates a driver class while settings.json holds the changed settings, then puts the file back.</summary>
        public static T WithSettings<T>(Action<JObject> change, Func<T> create)
        {
            var text = File.ReadAllText(SettingsFile);
            var settings = JObject.Parse(text);
            change(settings);
            File.WriteAllText(SettingsFile, settings.ToString());
            try
            {
                return create();
            }
            finally
            {
                File.WriteAllText(SettingsFile, text);
            }
        }

        /// <summary>A port on which nothing listens.</summary>
        public static int FreePort()
        {
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            return port;
        }

        public void Dispose() => Agent.Stop();
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
