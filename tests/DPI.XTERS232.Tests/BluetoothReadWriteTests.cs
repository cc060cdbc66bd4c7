using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using PRINENOR.XTERS232;
using SOLRELIO.Common;
using SOLRELIO.Data;
using XTESlaveStandIn;
using Xunit;

namespace DPI.XTERS232.Tests
{
    /// <summary>
    /// Connect over the Bluetooth SPP stand-in, read and write objects, export the object map.
    /// </summary>
    public class BluetoothReadWriteTests : IDisposable
    {
        private readonly XteSlave _Slave = TestSetup.Slave();
        private VAXTERS232DataSource _DataSource;

        public void Dispose()
        {
            if (_DataSource != null)
            {
                _DataSource.Disconnect();
            }
            _Slave.Dispose();
        }

        [Fact]
        public void ObjectsAreReadWrittenAndTheMapIsExported()
        {
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("Classic"));

            StatusCode status;
            ItemValueResult[] values = TestSetup.Read(_DataSource, out status, "Setpoint", "Torque", "VA_Tag");
            Assert.True(StatusCode.IsGood(status), "read " + status.Code.ToString("X"));
            Assert.Equal(1234, Convert.ToInt32(values[0].Value));
            Assert.Equal(42, Convert.ToInt32(values[1].Value));
            Assert.Equal("VALVE-01", values[2].Value.ToString().Trim());

            Assert.True(StatusCode.IsGood(TestSetup.Write(_DataSource, "Setpoint", 555)));
            Assert.True(StatusCode.IsGood(TestSetup.Write(_DataSource, "VA_Tag", "PUMP")));
            Assert.Equal(new byte[] { 0x02, 0x2B }, _Slave.GetObject(16));
            Assert.Equal("PUMP    ", System.Text.Encoding.ASCII.GetString(_Slave.GetObject(258)));

            DiagnosticInfo task = _DataSource.ExecuteTask("ExportMap", true);
            Assert.True(StatusCode.IsGood(task.StatusCode));
            string taskId = (string)task.Data;
            Stopwatch watch = Stopwatch.StartNew();
            while (_DataSource.GetTaskStatus(taskId) == SOLRELIOTaskStatus.Active && watch.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(SOLRELIOTaskStatus.Completed, _DataSource.GetTaskStatus(taskId));
            MemoryStream map = (MemoryStream)_DataSource.GetData(taskId);
            XDocument document = XDocument.Load(new MemoryStream(map.ToArray()));
            var objects = document.Root.Element("OBJLIST").Elements().SelectMany(subset => subset.Elements("OBJ"))
                .ToDictionary(o => (int)o.Element("ID"), o => (string)o.Element("VALUE"));
            Assert.Equal("2;43", objects[16]);
            Assert.Equal("42", objects[17]);
            Assert.Equal("80;85;77;80;32;32;32;32", objects[258]);
            Assert.Equal("0;0", objects[999]);
            Assert.Equal(new[] { "SUBSET_S", "SUBSET_M" }, document.Root.Element("OBJLIST").Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void ReadAtAnAddressAsksTheDeviceForThatAddress()
        {
            // A relay between the link and the slave keeps what the program sends.
            MemoryStream sent = new MemoryStream();
            TcpListener relay = new TcpListener(IPAddress.Loopback, 0);
            relay.Start();
            new Thread(() =>
            {
                using (TcpClient host = relay.AcceptTcpClient())
                using (TcpClient device = new TcpClient("127.0.0.1", _Slave.Port))
                {
                    new Thread(() => device.GetStream().CopyTo(host.GetStream())) { IsBackground = true }.Start();
                    byte[] buffer = new byte[256];
                    int count;
                    while ((count = host.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    {
                        lock (sent) sent.Write(buffer, 0, count);
                        device.GetStream().Write(buffer, 0, count);
                    }
                }
            }) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", TestSetup.DeviceAddress + "|" + TestSetup.DeviceName + "|" + ((IPEndPoint)relay.LocalEndpoint).Port);
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("Classic"));

            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            Assert.True(StatusCode.IsGood(_DataSource.Read(new OperationContext(), new ItemCollection() { new Item("Setpoint") }, out values, out diagnostics, 0x0102)));
            Assert.Equal(1234, Convert.ToInt32(values[0].Value));
            // A read (52) of object 16 with the address 0x0102 in four bytes.
            string request = BitConverter.ToString(new byte[] { 0x02, 0x00, 0x52, 0x06, 0x00, 0x10, 0x00, 0x00, 0x01, 0x02 });
            lock (sent) Assert.Contains(request, BitConverter.ToString(sent.ToArray()));
            relay.Stop();
        }
    }
}
