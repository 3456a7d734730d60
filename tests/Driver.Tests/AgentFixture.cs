using System;
using System.IO;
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

        public AgentFixture()
        {
            var settings = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.json")));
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

        public void Dispose() => Agent.Stop();
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
