using System;
using System.IO;
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// The RTS-ACP, XTE RS232, HART, FF and AMS connection types: the program's own path
    /// (ChannelFactory by CONNECTIONTYPE) finds each channel in the shipped
    /// Repositories/DeviceRegistry.xml and loads its provider, finder and connector, and the
    /// device that answers on it has a data source with its data file beside the program.
    /// </summary>
    public class ProtocolRegistryTests
    {
        [Fact]
        public void ShippedRegistryServesEveryProtocolConnectionType()
        {
            // Connection type and the code of the device that answers on it.
            object[][] cases =
            {
                new object[] { "solrelio.rtsacp.serial.bluetooth", 32778 },
                new object[] { "solrelio.rtsacp.serial.rtsacp", 32778 },
                new object[] { "solrelio.xters232.serial.bluetooth", 36864 },
                new object[] { "solrelio.xters232.serial.rs232", 36864 },
                new object[] { "solrelio.xters232.serial.bluetooth", 36866 },
                new object[] { "solrelio.hart.serial.bel202", 36864 },
                new object[] { "solrelio.multiplexer.rs485", 36864 },
                new object[] { "solrelio.ni.ff", 300 },
                new object[] { "solrelio.velledex.ff", 300 },
            };
            foreach (object[] item in cases)
            {
                // These connection types also need a channel provider, a device finder and the
                // finder's data file.
                Check((string)item[0], (int)item[1], true);
            }

            // The AMS connection types (HART and Fieldbus through the AMS OPC server): the AMS
            // start finds the devices from the AMS topology, so they name no provider or finder.
            Check("solrelio.ams", 36864, false);
            // The AMS types name no provider or finder, so only the channel, connector and device
            // data source are checked.
            Check("solrelio.DortaTro.Fieldbus", 300, false);
        }

        /// <summary>
        /// Resolves everything from the CONNECTIONTYPE property alone, as the program does. Each
        /// named type must load, and each configuration file must exist relative to the program
        /// folder.
        /// </summary>
        private static void Check(string connectionType, int deviceCode, bool withFinder)
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = connectionType;

            ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
            Assert.NotNull(channel);
            Assert.NotNull(TypeLoader.LoadType(channel.Type));
            Assert.NotNull(ChannelFactory.GetDeviceConnector(properties));
            if (withFinder)
            {
                Assert.NotNull(ChannelFactory.GetChannelProvider(connectionType));
                Assert.NotNull(ChannelFactory.GetDeviceFinder(properties));
                Assert.NotNull(TypeLoader.LoadType(channel.DeviceFinderDataSourceType));
                // The finder's data file path is relative to the program folder.
                Assert.True(File.Exists(App.GetAbsoultePath(channel.DeviceFinderDataSourceConfigurationPath)));
            }

            DeviceDefinition device = DeviceRegistry.Configuration.GetDeviceDefinition(deviceCode);
            Assert.NotNull(DeviceRegistry.Configuration.GetDeviceInformation(deviceCode.ToString()));
            // The data source is chosen per connection type, so one device code, such as 36864,
            // has a different source on each channel.
            DataSourceDefinition dataSource = device.GetDataSource(connectionType);
            Assert.NotNull(TypeLoader.LoadType(dataSource.Type));
            Assert.True(File.Exists(App.GetAbsoultePath(dataSource.ConfigurationPath)));
            Assert.True(File.Exists(App.GetAbsoultePath(device.ClientDeviceDefinition.ConfigurationPath)));
        }
    }
}
