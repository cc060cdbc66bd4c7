using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Practices.Composite.Events;
using PRINENOR.Database;
using PRINENOR.Device;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using Xunit;

namespace VA.Device.Tests
{
    /// <summary>
    /// VADevice's checks before a parameter write, against a data source. The write itself
    /// runs on a background worker under a WPF progress window (Write), which Mono cannot show; the
    /// worker's step (WriteItems) is run directly here. Checks that ask the user (stop mode, lock,
    /// protocol mode, the duplicate-tag message) need a WPF dialog and are followed in the code.
    /// </summary>
    public class WriteChecksTests
    {
        /// <summary>
        /// A device data source that keeps the values written to it.
        /// </summary>
        private class RecordingDataSource : DataSource
        {
            public readonly List<ItemValue> Written = new List<ItemValue>();
            public StatusCode Status = StatusCode.Good;

            public RecordingDataSource(string model, string protocol)
                : base(NamedProperties.Split("CONNECTIONTYPE=solrelio.modbus.serial.tcp;"))
            {
                Identity = new DeviceIdentity { DeviceModel = model, ProtocolType = protocol, ConnectionType = "solrelio.modbus.serial.tcp" };
            }

            public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
            {
                results = new ItemResult[itemsToWrite.Count];
                int index = 0;
                foreach (ItemValue itemValue in itemsToWrite)
                {
                    Written.Add(new ItemValue(itemValue.Name, itemValue.Value));
                    results[index++] = new ItemResult(new Item(itemValue.Name), 0u);
                }
                return Status;
            }
        }

        /// <summary>
        /// The one thing VADevice asks the device service for: the stored preferences.
        /// </summary>
        private class PreferenceService : INetworkService, IPreferenceSettingModel
        {
            public IPreferenceSettingModel PreferenceSettingModel { get { return this; } }
            public Preference GetPreferenceSetting() { return new Preference { LanguageSetting = new LanguageSetting { DefaultLanguage = "en-US" } }; }

            public DiagnosticInfo IsComPortFree(string connectionString) { throw new NotSupportedException(); }
            public List<string> GetPolledDeviceList(string connectionString = "") { throw new NotSupportedException(); }
            public DiagnosticInfo Poll(string connectionString, ref IDeviceFinder finder) { throw new NotSupportedException(); }
            public DiagnosticInfo ConnectDevice(string connectionString, ref IDataSourceConnector deviceConnection) { throw new NotSupportedException(); }
            public void ReConnect() { throw new NotSupportedException(); }
            public DiagnosticInfo Reset(string connectionString, ref IDeviceFinder finder) { throw new NotSupportedException(); }
            public void DisconnectDevice(string deviceID) { throw new NotSupportedException(); }
            public void DisconnectClient(string userID) { throw new NotSupportedException(); }
            public void RegisterCallback(string userName, bool isDTM = false) { throw new NotSupportedException(); }
            public bool? IsDeviceAvailable(string userName, bool? isDTM) { throw new NotSupportedException(); }
            public event TrafficUpdateDelegate OnTrafficUpdatedEvent;
            public event ValueChangeDelegate OnValueChangeNotification;
            public event ClientNotificationDelegate OnClientNotification;
            public event ClientActiveDelegate OnClientActiveNotification;
            public event DeviceStatusUpdateDelegate OnDeviceStatusNotification;
            public event ItemValueResultUpdateDelegate OnItemValueResultNotification;
            public event DTMExecuteCommandDelegate OnDTMExecuteCommandNotification;
            public DiagnosticInfo SavePreferenceSetting(Preference prefernce) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveModbusCommunicationSetting(ModbusSetting modbusSetting, string oldValue) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveXTERS232CommunicationSetting(XTERS232Setting xtemodbusSetting, string oldValue) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting, string oldValue) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveHARTModemCommunicationSetting(HartModemSetting hartModemSetting) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveHARTMuxCommunicationSetting(HartMuxSetting hartMuxSetting) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbusSetting) { throw new NotSupportedException(); }
            public DiagnosticInfo SaveNICardCommunicationSetting(FieldBusNICardSetting niCardSetting) { throw new NotSupportedException(); }
        }

        private static VADevice Open(RecordingDataSource source)
        {
            string file = SOLRELIO.Application.App.GetAbsoultePath("dlink.sdf");
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            var container = new SOLRELIOContainer();
            container.RegisterInstance<IDPIContainer>(container);
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IResourceProvider>(new ResourceProvider());
            SQLDatabase database = container.Resolve<SQLDatabase>();
            database.CreateSqlCeConnection(true);
            database.InsertTable("Tag", new List<string> { "", "FV-101" });
            container.RegisterInstance<SQLDatabase>(database);
            return new VADevice(container, source, new PreferenceService());
        }

        /// <summary>
        /// The worker's write step of VADevice.
        /// </summary>
        private static StatusCode WriteItems(VADevice device, ItemValueCollection items)
        {
            MethodInfo writeItems = typeof(VADevice).GetMethod("WriteItems", BindingFlags.Instance | BindingFlags.NonPublic);
            object[] arguments = { new OperationContext(), items, null, null, false };
            return (StatusCode)writeItems.Invoke(device, arguments);
        }

        [Fact]
        public void WritesTheDateInTheDeviceOrderAndGivesTheCallerItsOwnBack()
        {
            var source = new RecordingDataSource("TEC2", "Modbus");
            VADevice device = Open(source);
            var items = new ItemValueCollection { new ItemValue("VA_Date", "03-15-2024"), new ItemValue("VA_Tag", "FV-102") };

            Assert.True(StatusCode.IsGood(WriteItems(device, items)));

            Assert.Equal("15-03-2024", source.Written.Single(v => v.Name == "VA_Date").Value);
            Assert.Equal("FV-102", source.Written.Single(v => v.Name == "VA_Tag").Value);
            Assert.Equal("03-15-2024", items["VA_Date"].Value);
        }

        [Fact]
        public void ABusyDeviceAlsoGivesTheCallerItsOwnDateBack()
        {
            var source = new RecordingDataSource("TEC2", "Modbus") { Status = StatusCode.DeviceBusy };
            VADevice device = Open(source);
            var items = new ItemValueCollection { new ItemValue("VA_Date", "03-15-2024") };

            Assert.True(StatusCode.IsDeviceBusy(WriteItems(device, items)));

            Assert.Equal("03-15-2024", items["VA_Date"].Value);
        }

        [Fact]
        public void AHartDateOutsideMonthDayYearIsNotWritten()
        {
            var source = new RecordingDataSource("XTE3000", "HART");
            VADevice device = Open(source);

            Assert.False(StatusCode.IsGood(WriteItems(device, new ItemValueCollection { new ItemValue("VA_Date", "15-03-2024") })));

            Assert.Empty(source.Written);
        }
    }
}
