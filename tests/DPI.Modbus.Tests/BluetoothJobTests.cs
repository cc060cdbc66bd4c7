using System;
using System.Linq;
using ModbusSlaveStandIn;
using PRINENOR.Modbus;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Modbus.Tests
{
    /// <summary>
    /// Over Bluetooth, the Bluetooth SPP channel (32feet stand-in) carries RTU frames to the
    /// slave stand-in; items are read and written through the data source.
    /// </summary>
    public class BluetoothJobTests : IDisposable
    {
        private readonly ModbusSlave _Slave = TestSetup.Slave();

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", null);
            _Slave.Dispose();
        }

        private NamedProperties Properties()
        {
            int port = _Slave.StartRtu(0);
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", "0011223344AA|ACTUATOR-7|" + port);
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.modbus.serial.bluetooth";
            properties["PORT"] = "BT";
            properties["BT_DEST_DEVICE_NAME"] = "ACTUATOR-7";
            properties["BT_DEST_DEVICE_ADDRESS"] = "0011223344AA";
            properties["BT_ACTUATOR_ADDRESS"] = "1";
            properties["DELAY"] = "1000";
            properties["ADDRESS"] = "1";
            return properties;
        }

        [Fact]
        public void BluetoothSearchFindsTheActuator()
        {
            NamedProperties properties = Properties();
            IDeviceFinder finder = ChannelFactory.GetDeviceFinder(properties);
            Assert.IsType<VAModbusBluetoothDeviceFinder>(finder);
            finder.Initialize(properties);

            finder.Find();

            DeviceIdentity device = finder.GetDeviceList().Single();
            Assert.Equal("ModbusActuator", device.DeviceModel);
            Assert.Equal("VALVE-7", device.DeviceTag);
        }

        [Fact]
        public void BluetoothSearchEndsWhenTheConnectionTypeHasNoChannel()
        {
            NamedProperties properties = Properties();
            properties["CONNECTIONTYPE"] = "solrelio.modbus.serial.unknown";
            VAModbusBluetoothDeviceFinder finder = new VAModbusBluetoothDeviceFinder();
            finder.Initialize(properties);

            finder.Find();

            Assert.False(finder.IsInProgress());
        }

        [Fact]
        public void BluetoothSearchEndsWhenTheAddressIsWrittenWithColons()
        {
            // The port's channel is already open, so the search gets it and then fails on the
            // address, which is not plain hex; it must still end.
            NamedProperties properties = Properties();
            SOLRELIO.Modbus.ModbusBluetoothDeviceFinder finder = new SOLRELIO.Modbus.ModbusBluetoothDeviceFinder();
            using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(new NamedProperties(properties)))
            {
                properties["BT_DEST_DEVICE_ADDRESS"] = "00:11:22:33:44:AA";
                finder.Initialize(properties);
                finder.Find();
                dataSource.Disconnect();
            }

            Assert.False(finder.IsInProgress());
        }

        [Fact]
        public void ItemsAreReadAndWrittenOverTheBluetoothLink()
        {
            using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(Properties()))
            {
                ItemValueCollection toWrite = new ItemValueCollection();
                toWrite.Add(new ItemValue(new ItemIdentifier("Setpoint")) { Value = 42 });
                ItemResult[] results = new ItemResult[1];
                DiagnosticInfo[] writeDiagnostics = new DiagnosticInfo[1];
                StatusCode status = dataSource.Write(new OperationContext(), toWrite, ref results, ref writeDiagnostics);
                Assert.True(StatusCode.IsGood(status), "write " + status.Code.ToString("X"));
                Assert.Equal(42, _Slave.GetHoldingRegister(100));

                ItemCollection items = new ItemCollection();
                items.Add(new Item("Setpoint"));
                items.Add(new Item("VA_Tag"));
                ItemValueResult[] values;
                DiagnosticInfo[] diagnostics;
                status = dataSource.Read(new OperationContext(), items, out values, out diagnostics);
                Assert.True(StatusCode.IsGood(status), "read " + status.Code.ToString("X"));
                Assert.Equal(42, Convert.ToInt32(values[0].Value));
                Assert.Equal("VALVE-7", values[1].Value.ToString().Trim());
                dataSource.Disconnect();
            }
        }
    }
}
