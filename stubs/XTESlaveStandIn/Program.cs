// Stand-in for an XTE actuator (XTE RS232 object protocol): runs the slave on 127.0.0.1 until it is killed.
// Usage: XTESlaveStandIn.exe [port] [--values FILE]
// FILE lines: "object NUMBER LENGTH VALUE" (VALUE big-endian in LENGTH bytes) or "string NUMBER LENGTH TEXT"
// (NUL-padded to LENGTH bytes).
using System;
using System.Text;
using System.Threading;
using ModbusSlaveStandIn;

namespace XTESlaveStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (XteSlave slave = new XteSlave())
            {
                int port = 0;
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] == "--values") LoadValues(slave, args[++i]);
                    else port = int.Parse(args[i]);
                }
                port = slave.Start(port);
                Console.WriteLine("XTE slave on 127.0.0.1:" + port + "; Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private static void LoadValues(XteSlave slave, string file)
        {
            foreach (string[] p in ValuesFile.Entries(file))
            {
                int number = int.Parse(p[1]);
                byte[] value = new byte[int.Parse(p[2])];
                switch (p[0])
                {
                    case "object":
                        long bigEndian = long.Parse(p[3]);
                        for (int i = value.Length - 1; i >= 0; i--, bigEndian >>= 8) value[i] = (byte)bigEndian;
                        slave.SetObject(number, value);
                        break;
                    case "string":
                        Encoding.ASCII.GetBytes(p.Length > 3 ? p[3] : string.Empty).CopyTo(value, 0);
                        slave.SetObject(number, value);
                        break;
                }
            }
        }
    }
}
