using System;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Network;

namespace DPI.Hart.Tests
{
    /// <summary>
    /// The HART modem channel on the modem stand-in (stubs/AmsHartDriverInterface), opened by its own
    /// Connect (hart_open, hart_configure, hart_subscribe, master start) and closed by its own
    /// release (hart_close, master stop), as the channel provider and the data sources do.
    /// </summary>
    internal sealed class StandInModemChannel : HartChannelMaster
    {
        public StandInModemChannel(NamedProperties connectionProperties) : base(connectionProperties)
        {
        }

        public void Open()
        {
            // Initialize comes before Connect because Connect works on the initialized properties.
            Initialize(ConnectionProperties);
            DiagnosticInfo diagnosticInfo;
            // Connect must be good and must leave a PORTHANDLER entry. Without that entry, the
            // open counts as failed.
            if (!StatusCode.IsGood(Connect(out diagnosticInfo)) || !ConnectionProperties.ContainsKey("PORTHANDLER"))
            {
                throw new InvalidOperationException("The modem channel did not connect");
            }
        }

        public void Close()
        {
            ReleaseChannel(null);
        }
    }

    internal static class HartTestSetup
    {
        public static NamedProperties ConnectionProperties(string port)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.hart.serial.bel202";
            properties["PORT"] = port;
            properties["BAUDRATE"] = "1200";
            properties["PARITY"] = "Odd";
            properties["STOPBITS"] = "1";
            properties["DELAY"] = "100";
            properties["MASTERTYPE"] = "Primary";
            properties["POLLINGADDRESS"] = "0";
            // The stand-in device's identity, as command 0 reports it.
            properties["MANUFACTUREID"] = "55";
            properties["DEVICETYPECODE"] = "126";
            properties["HARTDEVICEID"] = "1193046";
            properties["MODBUSSLAVEADDRESS"] = "254";
            return properties;
        }

        /// <summary>
        /// Registers the open modem channel as the channel of its connection, as the channel
        /// provider does after connecting, so that data sources on that connection are given it.
        /// </summary>
        public static void Register(StandInModemChannel channel)
        {
            // The channel name is set to the registry key, so the name and the key always agree.
            string key = new HartChannelIdentity(channel.ConnectionProperties).UniqueKey;
            channel.Name = key;
            ObjectRegistry.GetInstance().RegisterComponentInstance(key, typeof(IChannel), channel);
        }

        /// <summary>
        /// A HART data source on the connection of the channel, configured from the given file in
        /// Hart/, initialized as the program does (channel from the channel factory).
        /// </summary>
        public static T DataSource<T>(StandInModemChannel channel, string configuration) where T : HartDataSource, new()
        {
            T dataSource = new T();
            dataSource.ConnectionProperties = channel.ConnectionProperties;
            dataSource.Identity = new DeviceIdentity(channel.ConnectionProperties);
            dataSource.ConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Hart", configuration);
            // Short delays keep each request fast.
            dataSource.ReadDelay = 10;
            dataSource.WriteDelay = 10;
            dataSource.RetryDelay = 10;
            DiagnosticInfo diagnosticInfo = dataSource.Initialize();
            // A null result counts as a failed initialization, the same as a bad status.
            if (diagnosticInfo == null || !StatusCode.IsGood(diagnosticInfo.StatusCode))
            {
                throw new InvalidOperationException("The data source did not initialize");
            }
            return dataSource;
        }
    }
}
