// Stand-in for an RTS actuator (RTS-ACP slave): runs the slave on 127.0.0.1 until Enter is pressed.
// Usage: RTSACPSlaveStandIn.exe [port]
using System;

namespace RTSACPSlaveStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (RtsAcpSlave slave = new RtsAcpSlave())
            {
                int port = slave.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("RTS-ACP slave on 127.0.0.1:" + port + " (password " + slave.Password + "); Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
