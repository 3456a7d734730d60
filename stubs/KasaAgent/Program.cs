// Stand-in for the cash register agent: `KasaAgent [port]` serves its local REST API on
// 127.0.0.1 and prints every printed document to standard output. See Agent.cs.
using System;
using System.Threading;

namespace KasaAgent
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9200;
            new Agent(port, Console.Out).Start();
            Console.WriteLine($"KasaAgent stand-in: http://127.0.0.1:{port}/api/v1/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
