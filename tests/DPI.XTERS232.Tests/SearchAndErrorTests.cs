using System;
using System.IO.Ports;
using System.Linq;
using PRINENOR.XTERS232;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.XTERS232;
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
        public void SerialSearchOnAMissingPortEndsTheSearch()
        {
            VAXTERS232DeviceFinder finder = new VAXTERS232DeviceFinder();
            finder.Initialize(SerialProperties());
            finder.Find();

            Assert.False(StatusCode.IsGood(finder.ErrorCollection.Single().StatusCode));
            Assert.False(finder.IsInProgress());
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

        [Fact]
        public void RequestOnAPortThatCannotBeOpenedIsNotGood()
        {
            UnopenedPortChannel channel = new UnopenedPortChannel(SerialProperties());
            channel.Start();
            try
            {
                XTERS232Frame frame = new XTERS232Frame() { ReadWriteOperation = 0x52, ObjMSB = 0x00, ObjLSB = 0x10, DataLength = 2 };
                ChannelQuery query = new ChannelQuery() { Context = new OperationContext(), Data = new XTERS232ReadRequestMessageBuilder().BuildMessage(frame, false) };
                IChannelResponse response = channel.ExecuteQuerySync(query);
                Assert.Null(response.Data);
                Assert.False(StatusCode.IsGood(response.StatusCode));
            }
            finally
            {
                channel.Shutdown();
            }
        }

        private static NamedProperties SerialProperties()
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.xters232.serial.rs232";
            properties["PORT"] = "COM99";
            properties["BAUDRATE"] = "9600";
            properties["DELAY"] = "1000";
            properties["ADDRESS"] = "0";
            return properties;
        }

        /// <summary>The serial channel on a port that is not there, as after the adapter was unplugged.</summary>
        private class UnopenedPortChannel : XTERS232ChannelMaster
        {
            public UnopenedPortChannel(NamedProperties properties)
                : base(properties)
            {
                _SerialPort = new SerialPort("/dev/xte-missing-port");
            }
        }
    }
}
