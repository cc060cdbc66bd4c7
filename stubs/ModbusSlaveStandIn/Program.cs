// Stand-in for a Modbus slave device: the command-line start of ModbusSlave.
// ModbusSlaveStandIn.exe [--tcp PORT] [--rtu PORT] [--unit ID] [--values FILE]
// FILE lines: "holding|input|coil|discrete ADDRESS VALUE" or "string ADDRESS REGISTERS TEXT".
using System;
using System.Threading;

namespace ModbusSlaveStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var slave = new ModbusSlave();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--tcp": Console.WriteLine("Modbus TCP on 127.0.0.1:" + slave.StartTcp(int.Parse(args[i + 1]))); break;
                    case "--rtu": Console.WriteLine("Modbus RTU stream on 127.0.0.1:" + slave.StartRtu(int.Parse(args[i + 1]))); break;
                    case "--unit": slave.UnitIds.Add(byte.Parse(args[i + 1])); break;
                    case "--values": LoadValues(slave, args[i + 1]); break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 1;
                }
            }
            Console.WriteLine("Running; Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static void LoadValues(ModbusSlave slave, string file)
        {
            foreach (string[] p in ValuesFile.Entries(file))
            {
                int address = int.Parse(p[1]);
                switch (p[0])
                {
                    case "holding": slave.SetHoldingRegister(address, (ushort)int.Parse(p[2])); break;
                    case "input": slave.SetInputRegister(address, (ushort)int.Parse(p[2])); break;
                    case "coil": slave.SetCoil(address, p[2] != "0"); break;
                    case "discrete": slave.SetDiscreteInput(address, p[2] != "0"); break;
                    case "string": slave.SetHoldingString(address, p.Length > 3 ? p[3] : string.Empty, int.Parse(p[2])); break;
                }
            }
        }
    }
}
