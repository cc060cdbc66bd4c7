using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Hart.Tests
{
    /// <summary>
    /// Job: one HART channel per connection, built from the channel definition of its connection type.
    /// </summary>
    public class ChannelProviderTests
    {
        [Fact]
        public void AConnectionGetsOneModemChannelOfTheConfiguredType()
        {
            NamedProperties properties = HartTestSetup.ConnectionProperties("HART9");
            HartChannelProvider provider = new HartChannelProvider();
            DiagnosticInfo diagnosticInfo;

            // Both calls use equal properties and must return the same channel instance.
            IChannel first = provider.GetOrCreateChannel(new OperationContext(), properties, out diagnosticInfo);
            IChannel second = provider.GetOrCreateChannel(new OperationContext(), properties, out diagnosticInfo);
            // The channel is released once, before the asserts, so a failing assert does not leave
            // it open.
            first.ReleaseChannel(null);

            Assert.IsType<HartChannelMaster>(first);
            Assert.Same(first, second);
            // The name is built from the connection type and ends in the port.
            Assert.Equal("solrelio.Hart.serial.HART9", first.Name);
        }
    }
}
