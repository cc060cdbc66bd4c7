using System;
using System.IO;
using SOLRELIO.Common;

namespace DPI.Tests
{
    /// <summary>
    /// Adds the test connection types to the shipped device registry, through the loader's own
    /// merge of a second file into the loaded sections.
    /// </summary>
    internal static class TestRegistry
    {
        /// <summary>
        /// These names must match the channel names in the XML merged below, since the tests
        /// connect through them.
        /// </summary>
        internal const string LoopbackConnection = "test.loopback";
        internal const string SilentConnection = "test.silent";
        internal const string MissingProviderConnection = "test.missingProvider";
        /// <summary>
        /// RtsDeviceCode and RtsFolder repeat the deviceCode and configurationPath of the RtsTest
        /// device in that XML.
        /// </summary>
        internal const int RtsDeviceCode = 60000;
        internal const string RtsFolder = "rtsmap-test";

        private static readonly object _Lock = new object();
        private static bool _Loaded;

        internal static DeviceRegistryConfiguration Load()
        {
            lock (_Lock)
            {
                // The merge runs once per process, and the lock keeps parallel test classes from
                // loading it twice. If Load throws, _Loaded stays false and the next call tries
                // again.
                if (!_Loaded)
                {
                    // A fresh name on each run, so two test processes never write the same file.
                    string file = Path.Combine(Path.GetTempPath(), "dpi-tests-" + Guid.NewGuid().ToString("N") + ".xml");
                    File.WriteAllText(file,
@"<configuration>
  <channelSection>
    <add typeof=""channel"" name=""test.loopback"" providerType=""DPI.Tests.LoopbackChannelProvider, DPI.Tests"" timeoutDelay=""2000"" />
    <add typeof=""channel"" name=""test.silent"" providerType=""DPI.Tests.LoopbackChannelProvider, DPI.Tests"" timeoutDelay=""300"" />
    <add typeof=""channel"" name=""test.missingProvider"" providerType=""DPI.Tests.NoSuchProvider, DPI.Tests"" />
  </channelSection>
  <deviceSection>
    <add typeof=""device"" name=""RtsTest"" label=""RtsTest"" deviceType=""RtsTest"" deviceCode=""60000"" deviceTypeCode=""0"" vendorCode=""0"" minVersion=""0"" maxVersion=""100"">
      <add typeof=""clientDevice"" name=""ClientDevice"" configurationPath=""rtsmap-test/FDA.xml"" />
      <add typeof=""deviceRegisterMapping"" name=""DeviceRegisterMapping"" configurationPath=""/rtsmap-test/"" regMapingFileName=""RegisterMapping.xml"" regMapingSchemaFileName=""RegisterMappingSchema.xsd"" />
    </add>
  </deviceSection>
</configuration>");
                    DeviceRegistry.Configuration.Load(file);
                    // The device list is built from the loaded sections, so it is built again.
                    DeviceRegistry.Configuration.Initialize();
                    // The file is deleted only after Load and Initialize return. After an
                    // exception the temp file stays.
                    File.Delete(file);
                    _Loaded = true;
                }
                return DeviceRegistry.Configuration;
            }
        }
    }
}
