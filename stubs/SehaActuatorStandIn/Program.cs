// Stand-in for a SEHA electric actuator reached over Bluetooth: listens on 127.0.0.1 (the port from
// the setting "Port" or --port) and answers the framed protocol from its memory (see ActuatorMemory).
// Usage: SehaActuatorStandIn.exe [--port N] [--memory file]
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;

namespace SehaActuatorStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string portText = ConfigurationManager.AppSettings["Port"];
            string memoryPath = ConfigurationManager.AppSettings["Memory"];
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") portText = args[i + 1];
                else if (args[i] == "--memory") memoryPath = args[i + 1];
            }
            if (string.IsNullOrEmpty(memoryPath) || string.IsNullOrEmpty(portText))
            {
                Console.Error.WriteLine("usage: SehaActuatorStandIn.exe [--port N] [--memory file]");
                return 2;
            }
            if (!Path.IsPathRooted(memoryPath) && !File.Exists(memoryPath))
            {
                memoryPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, memoryPath);
            }

            ActuatorServer server = new ActuatorServer(memoryPath, int.Parse(portText, CultureInfo.InvariantCulture));
            server.Log = Console.Out;
            Console.WriteLine("SEHA actuator stand-in listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
