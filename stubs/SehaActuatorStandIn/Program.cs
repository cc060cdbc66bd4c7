// Stand-in for a SEHA electric actuator reached over Bluetooth: listens on 127.0.0.1 (the port from
// the setting "Port" or --port) and answers the framed protocol from its memory (see ActuatorMemory).
// Usage: SehaActuatorStandIn.exe [--port N] [--memory file]
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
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

            FrameProtocol protocol = new FrameProtocol(ActuatorMemory.Load(memoryPath));
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(portText, CultureInfo.InvariantCulture));
            listener.Start();
            Console.WriteLine("SEHA actuator stand-in listening on 127.0.0.1:{0}", ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(() => Serve(client, protocol)) { IsBackground = true };
                thread.Start();
            }
        }

        private static void Serve(TcpClient client, FrameProtocol protocol)
        {
            using (client)
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                try
                {
                    byte[] frame;
                    while ((frame = FrameProtocol.ReadFrame(stream)) != null)
                    {
                        byte[] reply = protocol.Answer(frame);
                        Console.WriteLine("{0} {1} -> {2} bytes", (char)frame[2], (short)((frame[5] << 8) | frame[6]), reply.Length);
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
