using System;
using System.IO;
using System.Linq;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// Job 27: subscriptions read their items through the device and update its variables; the
    /// RTS user-level trimming of the FDA from a register map.
    /// </summary>
    public class SubscriptionAndTrimmingTests
    {
        [Fact]
        public void IntervalSubscriptionReadsItemsIntoTheDeviceUntilUnsubscribed()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Identity = new DeviceIdentity() { DeviceCode = 0, DeviceModel = "Generic", DeviceName = "Generic" };
                source.Values["Tag"] = "TT-101";
                ClientFDADevice device = new ClientFDADevice(source);
                DeviceDataIntervalSubscription subscription = new DeviceDataIntervalSubscription("Main", device, Guid.NewGuid());
                subscription.AddItem(new Item("Tag"));
                int events = 0;
                subscription.DeviceSubscriptionEvent += (sender, args) => { events++; };

                Assert.True(subscription.IsExpired);
                subscription.Execute();
                Assert.Equal(0, events);

                subscription.Subscribe();
                subscription.Execute();
                Assert.Equal(1, events);
                Assert.True(subscription.IsUpdatedOnce);
                Assert.Equal("TT-101", device.GetVariable("Tag").Value);
                Assert.False(subscription.IsExpired);

                subscription.Unsubscribe();
                source.Values["Tag"] = "TT-102";
                subscription.Execute();
                Assert.Equal(1, events);
                Assert.Equal("TT-101", device.GetVariable("Tag").Value);
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void RegisterMapTrimsTheFdaForTheUserLevel()
        {
            TestRegistry.Load();
            string folder = Path.Combine(SOLRELIO.Application.App.Path, TestRegistry.RtsFolder);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "FDA.xml"),
@"<configuration>
  <configSections>
    <section name=""configurationElementTypeSection"" type=""SOLRELIO.Configuration.ConfigurationElementTypeSection, DPI"" />
    <section name=""variableSection"" type=""SOLRELIO.Configuration.SmartParserSection, DPI"" />
    <section name=""enumerationSection"" type=""SOLRELIO.Configuration.SmartParserSection, DPI"" />
  </configSections>
  <configurationElementTypeSection>
    <add typeof=""type"" name=""Variable"" type=""SOLRELIO.Common.FDAVariableDefinition, DPI"" />
    <add typeof=""type"" name=""EnumVariable"" type=""SOLRELIO.Common.EnumVariableDefinition, DPI"" />
    <add typeof=""type"" name=""Enumeration"" type=""SOLRELIO.Common.EnumerationDefinition, DPI"" />
    <add typeof=""type"" name=""EnumItem"" type=""SOLRELIO.Common.EnumItemDefinition, DPI"" />
  </configurationElementTypeSection>
  <variableSection>
    <add typeof=""Variable"" name=""VA_Torque"" dataType=""UInt16"" unit=""%"" />
    <add typeof=""EnumVariable"" name=""VA_Speed"" dataType=""UInt8"" enum=""VA_Speed_Enumeration"" />
  </variableSection>
  <enumerationSection>
    <add typeof=""Enumeration"" name=""VA_Speed_Enumeration"">
      <add typeof=""EnumItem"" name=""Slow"" value=""1"" label=""res_Slow"" />
      <add typeof=""EnumItem"" name=""Medium"" value=""2"" label=""res_Medium"" />
      <add typeof=""EnumItem"" name=""Fast"" value=""3"" label=""res_Fast"" />
    </add>
  </enumerationSection>
</configuration>");
            File.WriteAllText(Path.Combine(folder, "RegisterMapping.xml"),
@"<RegisterMapping>
  <Parameters>
    <Parameter Name=""VA_Torque"" RegisterNumber=""10"" DataType=""Float"" MinValue=""10"" MaxValue=""90"" FormatString=""0.0"" Formatter=""Float"" Unit=""Nm"" ReadUserLevel=""1"" WriteUserLevel=""3"" />
    <Parameter Name=""VA_Speed"" RegisterNumber=""11"" MinValue=""2"" MaxValue=""5"" FormatString=""0"" Formatter=""Int"" ReadUserLevel=""1"" WriteUserLevel=""2"" />
  </Parameters>
</RegisterMapping>");

            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.ConnectionProperties["USER_LEVEL"] = "2";
                source.Identity = new DeviceIdentity() { DeviceCode = TestRegistry.RtsDeviceCode, DeviceModel = "RTS", ProtocolType = "RTSACP" };
                source.LoadFda(TestRegistry.RtsDeviceCode, "RTS");

                FDADeviceConfiguration fda = (FDADeviceConfiguration)source.DeviceConfiguration;
                VariableDefinition torque = fda.GetDataItemTag("VA_Torque");
                Assert.Equal("Float", torque.DataType);
                Assert.Equal("10", torque.DefaultValue);
                Assert.Equal("Nm", torque.Unit);
                Assert.Equal("0.0", torque.FormatString);

                EnumerationDefinition speeds = fda.GetEnumeration("VA_Speed_Enumeration");
                Assert.Equal(new[] { "2", "3", "4", "5" }, speeds.Children.Cast<EnumItemDefinition>().Select(item => item.Value).OrderBy(value => value));
            }
            finally
            {
                source.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}
