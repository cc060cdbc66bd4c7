using System;
using System.IO;
using System.Linq;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// Subscriptions read their items through the device and update its variables; the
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

                // A new interval subscription counts as expired, so its first Execute is due at
                // once.
                Assert.True(subscription.IsExpired);
                subscription.Execute();
                // Before Subscribe, Execute reads nothing and raises no event.
                Assert.Equal(0, events);

                subscription.Subscribe();
                subscription.Execute();
                Assert.Equal(1, events);
                Assert.True(subscription.IsUpdatedOnce);
                Assert.Equal("TT-101", device.GetVariable("Tag").Value);
                // After an update it is not expired again until its interval passes.
                Assert.False(subscription.IsExpired);

                subscription.Unsubscribe();
                source.Values["Tag"] = "TT-102";
                // After Unsubscribe, Execute no longer reads, so the event count stays 1 and the
                // variable keeps TT-101 although the source changed.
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
        public void ChangeSubscriptionPublishesItemsWhoseValueIsNull()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                // Starts null so the first publish is of an item whose value is null.
                source.Values["Tag"] = null;
                ClientFDADevice device = new ClientFDADevice(source);
                DeviceDataChangeSubscription subscription = new DeviceDataChangeSubscription("Changes", device);
                subscription.AddItem(new Item("Tag"));
                int events = 0;
                subscription.DeviceSubscriptionEvent += (sender, args) => { events++; };
                subscription.Subscribe();

                subscription.Execute();
                source.Values["Tag"] = "TT-101";
                subscription.Execute();
                // The first Execute publishes the null value, and the change to TT-101 publishes
                // again, giving 2 events.
                Assert.Equal(2, events);
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void SubscriptionThreadEndsTheUpdatedOneTimeSubscriptionAndStopEndsThemAll()
        {
            MemoryDataSource source = new MemoryDataSource();
            // Made outside the try so finally can stop it even when an assertion fails.
            ClientFDADevice device = new ClientFDADevice(source);
            try
            {
                // Not subscribed and not yet updated, so the thread has nothing to end here.
                DeviceDataIntervalSubscription waiting = new DeviceDataIntervalSubscription("Waiting", device, Guid.NewGuid()) { UpdateOneTime = true };
                // Already updated once, so the subscription thread ends it.
                DeviceDataIntervalSubscription updated = new DeviceDataIntervalSubscription("Updated", device, Guid.NewGuid()) { UpdateOneTime = true, IsUpdatedOnce = true };
                // An ordinary interval subscription, which the thread keeps running.
                DeviceDataIntervalSubscription polling = new DeviceDataIntervalSubscription("Polling", device, Guid.NewGuid());
                device.AddSubscription(waiting);
                device.AddSubscription(updated);
                device.AddSubscription(polling);
                updated.Subscribe();
                polling.Subscribe();
                device.InitializeSubscriptionThread();

                // The deadline bounds the wait to 5 s if the thread never ends the subscription.
                // The loop polls every 10 ms.
                DateTime deadline = DateTime.Now.AddSeconds(5);
                while (updated.IsActive && DateTime.Now < deadline)
                {
                    Thread.Sleep(10);
                }
                Assert.False(updated.IsActive);

                // Stop ends every remaining subscription and removes it from the device.
                device.Stop();
                Assert.False(polling.IsActive);
                Assert.Null(device.GetSubscription("Polling"));
            }
            finally
            {
                // On success this runs after the Stop above, so a second Stop must not throw.
                device.Stop();
                source.Dispose();
            }
        }

        [Fact]
        public void RegisterMapTrimsTheFdaForTheUserLevel()
        {
            TestRegistry.Load();
            string folder = Path.Combine(SOLRELIO.Application.App.Path, TestRegistry.RtsFolder);
            // The FDA and register map are written into the RTS folder under the program path. The
            // whole folder is deleted in finally.
            Directory.CreateDirectory(folder);
            // In this FDA, VA_Torque is UInt16 in %, VA_Speed has items 1 to 3 and VA_Mode has
            // items 7 and 8.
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
    <add typeof=""EnumVariable"" name=""VA_Mode"" dataType=""UInt8"" enum=""VA_Mode_Enumeration"" />
  </variableSection>
  <enumerationSection>
    <add typeof=""Enumeration"" name=""VA_Speed_Enumeration"">
      <add typeof=""EnumItem"" name=""Slow"" value=""1"" label=""res_Slow"" />
      <add typeof=""EnumItem"" name=""Medium"" value=""2"" label=""res_Medium"" />
      <add typeof=""EnumItem"" name=""Fast"" value=""3"" label=""res_Fast"" />
    </add>
    <add typeof=""Enumeration"" name=""VA_Mode_Enumeration"">
      <add typeof=""EnumItem"" name=""Service"" value=""7"" label=""res_Service"" />
      <add typeof=""EnumItem"" name=""Test"" value=""8"" label=""res_Test"" />
    </add>
  </enumerationSection>
</configuration>");
            // The map overrides these: Torque becomes Float from 10 to 90 Nm, Speed gets the range
            // 2 to 5 and Mode gets 1 to 3.
            File.WriteAllText(Path.Combine(folder, "RegisterMapping.xml"),
@"<RegisterMapping>
  <Parameters>
    <Parameter Name=""VA_Torque"" RegisterNumber=""10"" DataType=""Float"" MinValue=""10"" MaxValue=""90"" FormatString=""0.0"" Formatter=""Float"" Unit=""Nm"" ReadUserLevel=""1"" WriteUserLevel=""3"" />
    <Parameter Name=""VA_Speed"" RegisterNumber=""11"" MinValue=""2"" MaxValue=""5"" FormatString=""0"" Formatter=""Int"" ReadUserLevel=""1"" WriteUserLevel=""2"" />
    <Parameter Name=""VA_Mode"" RegisterNumber=""12"" MinValue=""1"" MaxValue=""3"" FormatString=""0"" Formatter=""Int"" ReadUserLevel=""1"" WriteUserLevel=""2"" />
  </Parameters>
</RegisterMapping>");

            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.ConnectionProperties["USER_LEVEL"] = "2";
                source.Identity = new DeviceIdentity() { DeviceCode = TestRegistry.RtsDeviceCode, DeviceModel = "RTS", ProtocolType = "RTSACP" };
                // Loading the FDA applies the register map at USER_LEVEL 2.
                source.LoadFda(TestRegistry.RtsDeviceCode, "RTS");

                FDADeviceConfiguration fda = (FDADeviceConfiguration)source.DeviceConfiguration;
                VariableDefinition torque = fda.GetDataItemTag("VA_Torque");
                // Data type, unit and format string come from the map, not the FDA.
                Assert.Equal("Float", torque.DataType);
                // MinValue 10 becomes the default value.
                Assert.Equal("10", torque.DefaultValue);
                Assert.Equal("Nm", torque.Unit);
                Assert.Equal("0.0", torque.FormatString);

                EnumerationDefinition speeds = fda.GetEnumeration("VA_Speed_Enumeration");
                // Item 1 lies below the minimum 2 and is dropped, and 4 and 5 are added to fill
                // the range up to 5.
                Assert.Equal(new[] { "2", "3", "4", "5" }, speeds.Children.Cast<EnumItemDefinition>().Select(item => item.Value).OrderBy(value => value));

                // Every item lies above the new maximum: the items are made from the range alone.
                EnumerationDefinition modes = fda.GetEnumeration("VA_Mode_Enumeration");
                Assert.Equal(new[] { "1", "2", "3" }, modes.Children.Cast<EnumItemDefinition>().Select(item => item.Value).OrderBy(value => value));
            }
            finally
            {
                source.Dispose();
                Directory.Delete(folder, true);
            }
        }
    }
}
