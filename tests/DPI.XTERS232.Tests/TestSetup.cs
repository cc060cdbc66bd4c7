using System;
using System.IO;
using PRINENOR.XTERS232;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using XTESlaveStandIn;

namespace DPI.XTERS232.Tests
{
    /// <summary>
    /// An XTE slave stand-in on 127.0.0.1, made known to the Bluetooth stand-ins as a paired device,
    /// and data sources connected to it through the program's channel factory
    /// (Repositories/DeviceRegistry.xml, XTERS232/TestXTEDevice.xml).
    /// </summary>
    internal static class TestSetup
    {
        public const string DeviceAddress = "0080251A2B3C";
        public const string DeviceName = "XTE-TEST-7";

        public static string ConfigurationPath
        {
            // Resolved from the test's base directory, so the device XML has to be in the output
            // folder.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "XTERS232", "TestXTEDevice.xml"); }
        }

        public static XteSlave Slave()
        {
            XteSlave slave = new XteSlave();
            // Objects 16, 17 and 258 are what the tests read as Setpoint, Torque and VA_Tag.
            slave.SetObject(16, new byte[] { 0x04, 0xD2 });
            slave.SetObject(17, new byte[] { 42 });
            slave.SetObject(258, System.Text.Encoding.ASCII.GetBytes("VALVE-01"));
            slave.SetObject(148, new byte[] { 0x00, 0x00 });
            slave.SetObject(149, System.Text.Encoding.ASCII.GetBytes("XTE"));
            slave.SetObject(150, System.Text.Encoding.ASCII.GetBytes("9.50"));
            // Port 0 lets the slave take a free port, and Start returns the port in use.
            int port = slave.Start(0);
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", DeviceAddress + "|" + DeviceName + "|" + port);
            return slave;
        }

        public static NamedProperties BluetoothProperties(string bluetoothType)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.xters232.serial.bluetooth";
            properties["BT_DEST_DEVICE_NAME"] = DeviceName;
            // The classic link takes the address in hex, the BLE link as a decimal number.
            properties["BT_DEST_DEVICE_ADDRESS"] = bluetoothType == "Telit_BLE" ? Convert.ToUInt64(DeviceAddress, 16).ToString() : DeviceAddress;
            properties["BLUETOOTH_TYPE"] = bluetoothType;
            properties["DELAY"] = "1000";
            properties["ADDRESS"] = "0";
            return properties;
        }

        public static VAXTERS232DataSource DataSource(NamedProperties properties)
        {
            VAXTERS232DataSource dataSource = new VAXTERS232DataSource();
            dataSource.ConnectionProperties = properties;
            dataSource.ConfigurationPath = ConfigurationPath;
            // With no read or write delay and a 10 ms retry delay, the test round trips stay
            // short.
            dataSource.ReadDelay = 0;
            dataSource.WriteDelay = 0;
            dataSource.RetryDelay = 10;
            DiagnosticInfo info = dataSource.Initialize();
            // Setup fails here with the status in hex, so a bad setup does not surface later as a
            // read error.
            if (info == null || !StatusCode.IsGood(info.StatusCode))
            {
                throw new InvalidOperationException("Initialize: " + (info == null ? "null" : info.StatusCode.Code.ToString("X")));
            }
            return dataSource;
        }

        public static ItemValueResult[] Read(IDataSource dataSource, out StatusCode status, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            foreach (string name in names)
            {
                items.Add(new Item(name));
            }
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            // values come back in the order of names, and the tests index them by position.
            status = dataSource.Read(new OperationContext(), items, out values, out diagnostics);
            return values;
        }

        public static StatusCode Write(IDataSource dataSource, string name, object value)
        {
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier(name)) { Value = value });
            // One result slot and one diagnostic slot for the one item. Both arrays are passed by
            // ref.
            ItemResult[] results = new ItemResult[1];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
            return dataSource.Write(new OperationContext(), items, ref results, ref diagnostics);
        }
    }
}
