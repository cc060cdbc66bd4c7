// Stand-in for an XTE actuator (XTE RS232 object protocol): runs the slave on 127.0.0.1 until Enter is pressed.
// Usage: XTESlaveStandIn.exe [port]
using System;

namespace XTESlaveStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            using (XteSlave slave = new XteSlave())
            {
                int port = slave.Start(args.Length > 0 ? int.Parse(args[0]) : 0);
                Console.WriteLine("XTE slave on 127.0.0.1:" + port + "; Enter stops it.");
                Console.ReadLine();
            }
        }
    }
}
