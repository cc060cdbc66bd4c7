using System;
using System.IO;
using ModbusSlaveStandIn;
using PRINENOR.Modbus;
using SOLRELIO.Common;
using SOLRELIO.Modbus;

namespace DPI.Modbus.Tests
{
    /// <summary>
    /// A Modbus slave stand-in on 127.0.0.1 and data sources connected to it through the program's
    /// channel factory (the program's Repositories/DeviceRegistry.xml and the Modbus actuator's
    /// Devices/ModbusActuator/Modbus.xml).
    /// </summary>
    internal static class TestSetup
    {
        public static string ConfigurationPath
        {
            // The configuration is read from the output folder, so Modbus.xml must be copied there
            // at build time.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "ModbusActuator", "Modbus.xml"); }
        }

        /// <summary>
        /// A slave holding the device identity (software version id 352), the tag and some values.
        /// </summary>
        public static ModbusSlave Slave()
        {
            ModbusSlave slave = new ModbusSlave();
            // The search and the connector identify the device by the 352 held in register 1.
            slave.SetHoldingRegister(1, 352);
            slave.SetHoldingString(10, "VALVE-7", 8);
            slave.SetHoldingRegister(100, 1234);
            slave.SetInputRegister(200, 4321);
            slave.SetDiscreteInput(7, true);
            return slave;
        }

        public static NamedProperties TcpProperties(int port)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.modbus.serial.tcp";
            properties["IPADDRESS"] = "127.0.0.1";
            properties["TCPPORT"] = port.ToString();
            properties["DELAY"] = "1000";
            properties["ADDRESS"] = "1";
            return properties;
        }

        public static T DataSource<T>(NamedProperties properties, string configurationPath = null) where T : ModbusDataSource
        {
            // T needs a public constructor that takes the properties as its only argument.
            T dataSource = (T)Activator.CreateInstance(typeof(T), properties);
            dataSource.ConfigurationPath = configurationPath ?? ConfigurationPath;
            // Zero read and write delays and a 10 ms retry delay keep the tests fast.
            dataSource.ReadDelay = 0;
            dataSource.WriteDelay = 0;
            dataSource.RetryDelay = 10;
            DiagnosticInfo info = dataSource.Initialize();
            // Failing here shows the Initialize status code, not a later null reference.
            if (info == null || !StatusCode.IsGood(info.StatusCode))
            {
                throw new InvalidOperationException("Initialize: " + (info == null ? "null" : info.StatusCode.Code.ToString("X")));
            }
            return dataSource;
        }
    }
}
