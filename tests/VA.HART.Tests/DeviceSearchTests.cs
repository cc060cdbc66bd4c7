using System;
using System.Linq;
using DPI.Hart.Tests;
using PRINENOR.Hart;
using SOLRELIO.Common;
using SOLRELIO.Data;
using Xunit;

namespace VA.HART.Tests
{
    /// <summary>
    /// Job: the HART device search polls the addresses of the connection and identifies the device
    /// from its unique identifier, actuator size and tag.
    /// </summary>
    public class DeviceSearchTests : IDisposable
    {
        private readonly StandInModemChannel _Channel;

        public DeviceSearchTests()
        {
            NamedProperties properties = HartTestSetup.ConnectionProperties("HART5");
            // The address set holds only 0, the address the found device must report.
            properties["ADDRESSSET"] = "0";
            _Channel = new StandInModemChannel(properties);
            _Channel.Open();
            HartTestSetup.Register(_Channel);
        }

        public void Dispose()
        {
            _Channel.Close();
        }

        [Fact]
        public void TheSearchFindsTheActuatorAtItsPollingAddress()
        {
            // Tag and actuator size (the descriptor of command 13) as the device holds them.
            VAHartDataSource dataSource = HartTestSetup.DataSource<VAHartDataSource>(_Channel, "TestVAHartDevice.xml");
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier("VA_HartTag")) { Value = "PV101" });
            items.Add(new ItemValue(new ItemIdentifier("VA_ActuatorSize")) { Value = "XTE3000" });
            ItemResult[] results = new ItemResult[2];
            DiagnosticInfo[] diagnostics = new DiagnosticInfo[2];
            // The tag and size are written first, so the finder reads them back from the device.
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), items, ref results, ref diagnostics)));

            VAHartDeviceFinder finder = new VAHartDeviceFinder();
            finder.Initialize(_Channel.ConnectionProperties);
            finder.Find();

            // Single fails if the search finds none or more than one device.
            DeviceIdentity device = finder.DeviceList.Single();
            Assert.Equal(0, device.Address);
            Assert.Equal(126, device.DeviceTypeCode);
            Assert.Equal(0x123456L, device.HartDeviceID);
            // The model comes back as XTE3 for the size XTE3000 written above.
            Assert.Equal("XTE3", device.DeviceModel);
            Assert.Equal("PV101", device.DeviceTag);
        }
    }
}
