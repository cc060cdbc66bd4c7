using SOLRELIO.Application;
using SOLRELIO.Common;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// Device registry lookup from the shipped Repositories/DeviceRegistry.xml.
    /// </summary>
    public class RegistryTests
    {
        [Fact]
        public void ShippedRegistryFindsTheDeviceByEveryKey()
        {
            DeviceRegistryConfiguration registry = DeviceRegistry.Configuration;

            DeviceDefinition byCode = registry.GetDeviceDefinition(0);
            Assert.NotNull(byCode);
            Assert.Equal("Generic", byCode.Name);
            Assert.Equal(@"Devices\Generic\FDA.xml", byCode.ClientDeviceDefinition.ConfigurationPath);
            Assert.Same(byCode, registry.GetDeviceDefinition(0, 0));
            Assert.Same(byCode, registry.GetDeviceDefinition("Generic"));
            Assert.Equal("Generic", registry.GetDeviceInformation("0").VendorName);
        }

        [Fact]
        public void DeviceInformationWithoutEntryIsNull()
        {
            DeviceRegistryConfiguration registry = DeviceRegistry.Configuration;

            Assert.Same(registry.GetDeviceInformation("36864"), registry.GetDeviceInformation("36866"));
            Assert.Null(registry.GetDeviceInformation("36863"));
            Assert.Null(registry.GetDeviceInformation("36867"));
        }
    }
}
