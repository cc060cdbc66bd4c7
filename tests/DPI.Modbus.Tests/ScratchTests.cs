using System;
using System.Threading;
using PRINENOR.Modbus;
using Xunit;
using Xunit.Abstractions;

namespace DPI.Modbus.Tests
{
    public class ScratchTests
    {
        private readonly ITestOutputHelper _Out;
        public ScratchTests(ITestOutputHelper o) { _Out = o; }

        [Fact]
        public void Scratch()
        {
            var slave = TestSetup.Slave();
            int port = slave.StartTcp(0);
            using (var ds = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(port)))
            {
                ds.StartPolling("x");
                for (int i = 0; i < 6; i++)
                {
                    Thread.Sleep(500);
                    var t = typeof(VAModbusDataSource);
                    var f = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
                    var regs = (System.Collections.IList)t.GetField("_VAModbusRegisters", f).GetValue(ds);
                    string s = "";
                    foreach (VAModbusRegister r in regs) s += r.Address + "=" + BitConverter.ToString(r.Data) + " ";
                    _Out.WriteLine("pause=" + t.GetProperty("PausePollingThread", f)?.GetValue(ds) + " can=" + t.GetProperty("CanReadAndUpdate", f)?.GetValue(ds) + " req=" + slave.RequestCount + " regs=" + s);
                }
                ds.Disconnect();
            }
            slave.Dispose();
        }
    }
}
