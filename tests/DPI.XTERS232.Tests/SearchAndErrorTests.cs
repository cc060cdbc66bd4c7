using System;
using System.Linq;
using PRINENOR.XTERS232;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using XTESlaveStandIn;
using Xunit;

namespace DPI.XTERS232.Tests
{
    /// <summary>
    /// Device search and identification, the BLE (Telit Terminal I/O) link, a value that cannot be framed, and an unknown object.
    /// </summary>
    public class SearchAndErrorTests : IDisposable
    {
        private readonly XteSlave _Slave = TestSetup.Slave();

        public void Dispose()
        {
            _Slave.Dispose();
        }

        [Fact]
        public void BluetoothSearchIdentifiesTheActuator()
        {
            VAXTENativeBluetoothDeviceFinder finder = new VAXTENativeBluetoothDeviceFinder();
            finder.Initialize(TestSetup.BluetoothProperties("Classic"));
            finder.Find();

            DeviceIdentity device = finder.GetDeviceList().Single();
            Assert.Equal(36866, device.DeviceCode);
            Assert.Equal("XTEActuator", device.DeviceModel);
            Assert.Equal("VALVE-01", device.DeviceTag);
            Assert.Equal("9.50", device.ParameterSetVersion);
        }

        [Fact]
        public void ObjectsAreReadAndWrittenOverBle()
        {
            VAXTERS232DataSource dataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("Telit_BLE"));
            try
            {
                StatusCode status;
                Assert.Equal("VALVE-01", TestSetup.Read(dataSource, out status, "VA_Tag")[0].Value.ToString().Trim());
                Assert.True(StatusCode.IsGood(TestSetup.Write(dataSource, "Torque", (byte)7)));
                Assert.Equal(new byte[] { 7 }, _Slave.GetObject(17));
            }
            finally
            {
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void WriteThatCannotBeFramedReportsABadDiagnostic()
        {
            VAXTERS232DataSource dataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("Classic"));
            try
            {
                ItemResult[] results = new ItemResult[1];
                DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
                ItemValueCollection items = new ItemValueCollection() { new ItemValue(new ItemIdentifier("Setpoint")) { Value = "ten" } };
                Assert.False(StatusCode.IsGood(dataSource.Write(new OperationContext(), items, ref results, ref diagnostics)));
                Assert.False(StatusCode.IsGood(diagnostics[0].StatusCode));
                Assert.Equal(new byte[] { 0x04, 0xD2 }, _Slave.GetObject(16));
            }
            finally
            {
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void UnknownObjectReadFailsAndLeavesTheOthersGood()
        {
            VAXTERS232DataSource dataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("Classic"));
            try
            {
                StatusCode status;
                ItemValueResult[] values = TestSetup.Read(dataSource, out status, "Missing", "Torque");
                Assert.False(StatusCode.IsGood(status));
                Assert.Null(values[0].Value);
                Assert.Equal(42, Convert.ToInt32(values[1].Value));
            }
            finally
            {
                dataSource.Disconnect();
            }
        }
    }
}
