// Stand-in for an RTS actuator (RTS-ACP slave): runs the slave on 127.0.0.1 until it is killed.
// Usage: RTSACPSlaveStandIn.exe [port] [--values FILE]
// FILE lines: "register ADDRESS VALUE" or "string ADDRESS REGISTERS TEXT" (NUL-padded to the registers).
using System;
using System.Text;
using System.Threading;
using ModbusSlaveStandIn;

namespace RTSACPSlaveStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (RtsAcpSlave slave = new RtsAcpSlave())
            {
                int port = 0;
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--values") LoadValues(slave, args[++i]);
                    else port = int.Parse(args[i]);
                }
                port = slave.Start(port);
                Console.WriteLine("RTS-ACP slave on 127.0.0.1:" + port + " (password " + slave.Password + "); Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static void LoadValues(RtsAcpSlave slave, string file)
        {
            foreach (string[] p in ValuesFile.Entries(file))
            {
                int address = int.Parse(p[1]);
                switch (p[0])
                {
                    case "register": slave.SetRegister(address, (ushort)int.Parse(p[2])); break;
                    case "string":
                        byte[] bytes = new byte[int.Parse(p[2]) * 2];
                        Encoding.ASCII.GetBytes(p.Length > 3 ? p[3] : string.Empty).CopyTo(bytes, 0);
                        slave.SetBytes(address, bytes);
                        break;
                }
            }
        }
    }
}
