using System;
using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using Xunit;

namespace DPI.Tests
{
    /// <summary>
    /// The device object (non-UI paths) and its feature gating: the Generic device's FDA
    /// loaded by the device, reads through its data source into variables, bindable data items
    /// built by the container, feature expressions, the audit log and a widget's event operations.
    /// </summary>
    public class DeviceTests
    {
        private static ClientFDADevice Open(MemoryDataSource source, string connectionType)
        {
            source.Identity = new DeviceIdentity() { DeviceCode = 0, DeviceModel = "Generic", DeviceName = "Generic", ConnectionType = connectionType };
            ClientFDADevice device = new ClientFDADevice(source);
            device.FDADeviceConfigurationPath = @"Devices\Generic\FDA.xml";
            device.InitializeDeviceConfiguration();
            return device;
        }

        [Fact]
        public void DeviceLoadsItsFdaReadsVariablesAndBuildsDataItems()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                source.Values["Mode"] = 1;
                ClientFDADevice device = Open(source, "solrelio.modbus.serial.tcp");
                Assert.True(device.FDADeviceConfiguration.IsDataItemExists("Setpoint"));

                ItemValueResultCollection values;
                DiagnosticInfoCollection diagnostics;
                Assert.True(StatusCode.IsGood(device.Read(new OperationContext(), new ItemCollection() { new Item("Mode") }, out values, out diagnostics)));
                Assert.Equal(1, values["Mode"].Value);

                // The read value is kept in the device's variable, which tells its listeners.
                IVariable variable = device.GetVariable("Mode");
                Assert.Equal(1, variable.Value);
                object changed = null;
                variable.ValueChanged += (sender, args) => { changed = variable.Value; };
                source.Values["Mode"] = 0;
                object value;
                Assert.True(StatusCode.IsGood(device.Read("Mode", out value)));
                Assert.Equal(0, changed);

                EnumerationDefinition modes = device.FDADeviceConfiguration.GetEnumeration("ModeEnum");
                Assert.Equal(new[] { "res_Local", "res_Remote" }, modes.Children.Cast<EnumItemDefinition>().Select(item => item.Label));
                Assert.Null(device.CreateBindableDataItem("NoSuchVariable"));
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void FeatureExpressionsFollowTheConnectionType()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                ClientFDADevice device = Open(source, "solrelio.modbus.serial.tcp");
                Assert.True(device.IsFeatureEnabled("IsModbus"));
                Assert.False(device.IsFeatureEnabled("IsHart"));
                Assert.True(device.IsFeatureSetMatch("IsModbus And Not IsHart"));
                Assert.True(device.IsFeatureSetMatch("IsHart Or IsModbus"));
                Assert.False(device.IsFeatureSetMatch("IsHart And IsModbus"));
                Assert.False(device.IsFeatureEnabled("NotConfigured"));
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void AuditLogEntryCarriesUserTagAndCategory()
        {
            MemoryTarget target = new MemoryTarget() { Layout = "${event-properties:UserName}|${event-properties:Tag}|${event-properties:Category}|${message}" };
            LoggingConfiguration previous = LogManager.Configuration;
            LoggingConfiguration configuration = new LoggingConfiguration();
            configuration.AddRule(LogLevel.Info, LogLevel.Fatal, target, "AuditLog");
            LogManager.Configuration = configuration;
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                ClientFDADevice device = Open(source, "solrelio.modbus.serial.tcp");
                device.AuditLogEntry("Setpoint written", EventCategories.Configuration, "TT-101", "operator");
                Assert.Equal(new[] { "operator|TT-101|Configuration|Setpoint written" }, target.Logs.ToArray());
            }
            finally
            {
                source.Dispose();
                LogManager.Configuration = previous;
            }
        }

        private class FailingWriteDataSource : MemoryDataSource
        {
            public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
            {
                throw new InvalidOperationException("The link to the device is lost.");
            }
        }

        [Fact]
        public void AWriteThatFailsInTheDataSourceIsNotReportedGood()
        {
            FailingWriteDataSource source = new FailingWriteDataSource();
            try
            {
                ClientFDADevice device = new ClientFDADevice(source);
                Assert.False(StatusCode.IsGood(device.Write("Setpoint", 12.5f)));
            }
            finally
            {
                source.Dispose();
            }
        }

        [Fact]
        public void AnIdentityMadeFromSavedEntriesKeepsItsUid()
        {
            DeviceIdentity saved = new DeviceIdentity() { DeviceName = "Generic" };
            DeviceIdentity loaded = new DeviceIdentity(saved);
            Assert.Equal(saved.UID, loaded.UID);
        }

        private class CountingWidget : SOLRELIO.UI.IWidget
        {
            public int CloseRequests;
            public void DeactivateWidget() { }
            public void Close() { }
            public void OnRequestCloseDeviceWidget() { CloseRequests++; }
            public void Dispose() { }
        }

        [Fact]
        public void AnEventRunsItsOperationEachTime()
        {
            EventDefinition onClose = new EventDefinition() { Name = "OnClose" };
            onClose.AddElement(new ExecuteOperationDefinition() { Name = "Close" });
            EventSubscriptionDefinition events = new EventSubscriptionDefinition() { Name = "EventSubscription" };
            events.AddElement(onClose);
            WidgetDefinition definition = new WidgetDefinition() { Name = "Widget" };
            definition.AddElement(events);
            CountingWidget widget = new CountingWidget();
            SOLRELIO.UI.WidgetController controller = new SOLRELIO.UI.WidgetController(null) { Definition = definition, Widget = widget };
            controller.RegisterOperation(new SOLRELIO.DeviceUI.Operations.CloseOperation(controller) { Name = "Close" });

            controller.ExecuteEvent("OnClose");
            controller.ExecuteEvent("OnClose");
            Assert.Equal(2, widget.CloseRequests);
        }

        [Fact]
        public void AChangeNotificationIsTakenOnlyUnderTheQueueLock()
        {
            MemoryDataSource source = new MemoryDataSource();
            ClientFDADevice device = new ClientFDADevice(source);
            try
            {
                device.InitializeSubscriptionThread();
                lock (device.PublishChangeNotificationQueue)
                {
                    device.PublishChangeNotificationQueue.Enqueue(device.GetOrCreateVariable("Mode"));
                    System.Threading.Thread.Sleep(200);
                    Assert.Single(device.PublishChangeNotificationQueue);
                }
                DateTime end = DateTime.UtcNow.AddSeconds(5);
                while (device.PublishChangeNotificationQueue.Count > 0 && DateTime.UtcNow < end)
                {
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Empty(device.PublishChangeNotificationQueue);
            }
            finally
            {
                device.Stop();
                source.Dispose();
            }
        }

        [Fact]
        public void AnItemUnsubscribedByNameLeavesTheDevice()
        {
            MemoryDataSource source = new MemoryDataSource();
            try
            {
                ClientFDADevice device = Open(source, "solrelio.modbus.serial.tcp");
                SOLRELIO.UI.WidgetController controller = new SOLRELIO.UI.WidgetController(device);
                controller.SubscribeItem("Mode");
                controller.ResumeSubscription();
                Assert.NotNull(device.GetSubscription("Mode"));

                controller.UnsubscribeItem("Mode");
                Assert.Null(device.GetSubscription("Mode"));
            }
            finally
            {
                source.Dispose();
            }
        }
    }
}
