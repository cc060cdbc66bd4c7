using System;
using System.IO;
using PRINENOR.RTSACP;
using RTSACPSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace DPI.RTSACP.Tests
{
    /// <summary>
    /// An RTS-ACP slave stand-in on 127.0.0.1, made known to the Bluetooth stand-in as a paired device,
    /// and data sources connected to it through the program's channel factory
    /// (Repositories/DeviceRegistry.xml, RTSACP/TestRTSACPDevice.xml).
    /// </summary>
    internal static class TestSetup
    {
        public const string DeviceAddress = "00A0503F1C22";
        public const string DeviceName = "RTS-ACP VA12345678901";

        public static string ConfigurationPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RTSACP", "TestRTSACPDevice.xml"); }
        }

        /// <summary>
        /// A slave with some registers, listening, and listed in the Bluetooth stand-in's setting.
        /// </summary>
        public static RtsAcpSlave Slave()
        {
            RtsAcpSlave slave = new RtsAcpSlave();
            slave.SetRegister(100, 1234);
            // The unchecked cast stores -25 as its 16-bit two's complement.
            slave.SetRegister(101, unchecked((ushort)-25));
            slave.SetRegister(200, 4321);
            // Eight bytes, filling registers 300 to 303, ending in a zero byte.
            slave.SetBytes(300, new byte[] { (byte)'S', (byte)'N', (byte)'-', (byte)'0', (byte)'0', (byte)'4', (byte)'2', 0 });
            slave.SetBytes(400, new byte[8]);
            for (int i = 0; i < 20; i++)
            {
                slave.SetRegister(500 + i, (ushort)(0x0100 + i));
            }
            for (int i = 0; i < 4; i++)
            {
                slave.SetRegister(600 + i, (ushort)(0xA000 + i));
            }
            // Port 0 lets the slave take any free port; Start returns the one it got.
            int port = slave.Start(0);
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", DeviceAddress + "|" + DeviceName + "|" + port);
            return slave;
        }

        public static NamedProperties BluetoothProperties(string userLevel, string password)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.rtsacp.serial.bluetooth";
            properties["BT_DEST_DEVICE_NAME"] = DeviceName;
            properties["BT_DEST_DEVICE_ADDRESS"] = DeviceAddress;
            properties["DELAY"] = "1000";
            properties["ADDRESS"] = "0";
            // With no user level, both USER_LEVEL and USER_PASSWORD are left out, not just the
            // level.
            if (userLevel != null)
            {
                properties["USER_LEVEL"] = userLevel;
                properties["USER_PASSWORD"] = password;
            }
            return properties;
        }

        /// <summary>
        /// A product data source over the Bluetooth stand-in; Initialize connects and, with a user level, starts the session.
        /// </summary>
        public static VARTSACPDataSource DataSource(NamedProperties properties, out DiagnosticInfo initializeInfo)
        {
            VARTSACPDataSource dataSource = new VARTSACPDataSource(properties);
            dataSource.ConfigurationPath = ConfigurationPath;
            // Zero read and write delays and a short retry delay keep the tests fast.
            dataSource.ReadDelay = 0;
            dataSource.WriteDelay = 0;
            dataSource.RetryDelay = 10;
            initializeInfo = dataSource.Initialize();
            return dataSource;
        }

        public static ItemValueResult[] Read(SOLRELIO.Network.IDataSource dataSource, out StatusCode status, params string[] names)
        {
            ItemCollection items = new ItemCollection();
            foreach (string name in names)
            {
                items.Add(new Item(name));
            }
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            status = dataSource.Read(new OperationContext(), items, out values, out diagnostics);
            return values;
        }

        public static StatusCode Write(SOLRELIO.Network.IDataSource dataSource, string name, object value)
        {
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier(name)) { Value = value });
            // Write takes these arrays by ref, so one-element arrays are passed in for the single
            // item.
            ItemResult[] results = new ItemResult[1];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[1];
            return dataSource.Write(new OperationContext(), items, ref results, ref diagnostics);
        }
    }
}
