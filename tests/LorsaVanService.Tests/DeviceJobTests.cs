using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ModbusSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.WCFClient;
using SOLRELIO.WCFService;
using Xunit;

namespace LorsaVanService.Tests
{
    /// <summary>
    /// Work with a device: the client polls for the Modbus TCP slave stand-in on 127.0.0.1
    /// through the service, connects to it and works with it through the WcfDataSource it gets back,
    /// as the program does (the device type comes from Repositories/DeviceRegistry.xml).
    /// </summary>
    public class DeviceJobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh slave, registers
        /// and port.
        /// </summary>
        private readonly ModbusSlave _Slave = new ModbusSlave();
        private readonly int _Port;
        private readonly TestService _Service;
        private readonly WcfNetworkService _Client;

        public DeviceJobTests()
        {
            // Register 1 gives the device code 352 and register 10 the tag that the search
            // reports. Holding 100 and input 200 are the Setpoint and Position the tests read.
            _Slave.SetHoldingRegister(1, 352);
            _Slave.SetHoldingString(10, "VALVE-7", 8);
            _Slave.SetHoldingRegister(100, 1234);
            _Slave.SetInputRegister(200, 4321);
            // Port 0 takes a free port, and StartTcp returns it for PollString.
            _Port = _Slave.StartTcp(0);
            _Service = TestService.Start();
            _Client = new WcfNetworkService();
        }

        public void Dispose()
        {
            // Disposed in reverse order of creation: client, service, then slave.
            _Client.Dispose();
            _Service.Dispose();
            _Slave.Dispose();
        }

        private string PollString
        {
            get { return "CONNECTIONTYPE=solrelio.modbus.serial.tcp;IPADDRESS=127.0.0.1;TCPPORT=" + _Port + ";PORT=TCP;STARTIPADDRESS=127.0.0.1;ENDIPADDRESS=127.0.0.1;ADDRESS=1;DELAY=1000"; }
        }

        private DeviceIdentity Find(out IDeviceFinder finder, string pollString = null)
        {
            finder = null;
            Assert.True(StatusCode.IsGood(_Client.Poll(pollString ?? PollString, ref finder).StatusCode));
            // A lambda cannot capture an out parameter, so the finder is copied to a local first.
            IDeviceFinder found = finder;
            // Waits up to 15 s for the search to finish with at least one device. Single below
            // then fails if more than one was found.
            Assert.True(TestService.WaitFor(() => !found.IsInProgress() && found.GetDeviceList().Count > 0, 15000), "no device found");
            return finder.GetDeviceList().Single();
        }

        private IDataSource Connect(out IDataSourceConnector connector)
        {
            IDeviceFinder finder;
            DeviceIdentity device = Find(out finder);
            connector = null;
            // The found identity's text is used as the connection string.
            DiagnosticInfo connected = _Client.ConnectDevice(device.ToString(), ref connector);
            Assert.True(StatusCode.IsGood(connected.StatusCode), "connect " + connected.StatusCode.Code.ToString("X"));
            return connector.DataSource;
        }

        private static ItemCollection Items(params string[] names)
        {
            ItemCollection items = new ItemCollection();
            foreach (string name in names)
            {
                items.Add(new Item(name));
            }
            return items;
        }

        [Fact]
        public void DeviceIsFoundThroughTheService()
        {
            IDeviceFinder finder;
            DeviceIdentity device = Find(out finder);

            Assert.Equal(352, device.DeviceCode);
            Assert.Equal("VALVE-7", device.DeviceTag.Trim());
            // The service keeps a polled list per poll string, and each entry parses back through
            // DeviceIdentity.Split.
            Assert.Equal(352, DeviceIdentity.Split(_Client.GetPolledDeviceList(PollString).Single()).DeviceCode);
            Assert.NotNull(finder.GetErrors());
            finder.Stop();
            Assert.False(finder.IsInProgress());
        }

        [Fact]
        public void DeviceIsConnectedAndItsPortHeldUntilDisconnected()
        {
            IDataSourceConnector connector;
            IDataSource dataSource = Connect(out connector);

            // While connected, the port counts as busy, and an Edit of its setting is refused.
            Assert.False(StatusCode.IsGood(_Client.IsComPortFree(connector.ConnectionProperties.ToString()).StatusCode));
            DiagnosticInfo refused = _Client.PreferenceSettingModel.SaveModbusCommunicationSetting(
                new ModbusSetting { ID = "t1", Mode = (int)Mode.ModbusRTU, IPAddress = "127.0.0.1", IPPort = _Port.ToString(), State = State.Edit }, "127.0.0.1" + _Port);
            Assert.Equal("res_CommunicationSettingIsInUse", refused.AdditionalInfo);

            dataSource.Disconnect();

            // After Disconnect the same check and a New save both succeed.
            Assert.True(StatusCode.IsGood(_Client.IsComPortFree(connector.ConnectionProperties.ToString()).StatusCode));
            DiagnosticInfo saved = _Client.PreferenceSettingModel.SaveModbusCommunicationSetting(
                new ModbusSetting { ID = "t1", Mode = (int)Mode.ModbusRTU, IPAddress = "127.0.0.1", IPPort = _Port.ToString(), State = State.New }, "127.0.0.1" + _Port);
            Assert.True(StatusCode.IsGood(saved.StatusCode));
        }

        [Fact]
        public void SecondTcpDeviceIsToldApart()
        {
            using (ModbusSlave second = new ModbusSlave())
            {
                second.SetHoldingRegister(1, 352);
                int secondPort = second.StartTcp(0);
                string secondPoll = PollString.Replace("TCPPORT=" + _Port, "TCPPORT=" + secondPort);
                IDeviceFinder secondFinder;
                Find(out secondFinder, secondPoll);
                IDataSourceConnector connector;
                // This connects to the first slave, through the default PollString.
                Connect(out connector);

                Assert.False(connector.IsInProgress());
                // The second slave's port stays free, as only the first slave is connected.
                Assert.True(StatusCode.IsGood(_Client.IsComPortFree(secondPoll).StatusCode));

                // Removing by the second port's key empties only the second finder. The first poll
                // string keeps its device.
                secondFinder.RemoveDevices("127.0.0.1" + secondPort);

                Assert.Empty(secondFinder.GetDeviceList());
                Assert.Single(_Client.GetPolledDeviceList(PollString));
            }
        }

        [Fact]
        public void EditingASettingDropsTheDevicesOfItsOwnPort()
        {
            using (ModbusSlave second = new ModbusSlave())
            {
                second.SetHoldingRegister(1, 352);
                int secondPort = second.StartTcp(0);
                string secondPoll = PollString.Replace("TCPPORT=" + _Port, "TCPPORT=" + secondPort);
                IDeviceFinder secondFinder;
                Find(out secondFinder, secondPoll);
                IDataSourceConnector connector;
                Connect(out connector);

                ModbusSetting setting = new ModbusSetting { ID = "t2", Mode = (int)Mode.ModbusRTU, IPAddress = "127.0.0.1", IPPort = secondPort.ToString(), State = State.New };
                // Saved first as New with no old key, then as Edit with the key of the second
                // port.
                Assert.True(StatusCode.IsGood(_Client.PreferenceSettingModel.SaveModbusCommunicationSetting(setting, string.Empty).StatusCode));
                setting.State = State.Edit;
                Assert.True(StatusCode.IsGood(_Client.PreferenceSettingModel.SaveModbusCommunicationSetting(setting, "127.0.0.1" + secondPort).StatusCode));

                // The edit drops the polled devices of that port only.
                Assert.Empty(_Client.GetPolledDeviceList(secondPoll));
                Assert.Single(_Client.GetPolledDeviceList(PollString));
            }
        }

        [Fact]
        public void DeviceIsNotInUseWhenTheDtmSessionHoldsNone()
        {
            WcfNetworkService dtm = new WcfNetworkService();
            try
            {
                // Callbacks are registered under the same user name that the connection string
                // passes.
                _Client.RegisterCallback("alice");
                IDeviceFinder finder;
                DeviceIdentity device = Find(out finder);
                IDataSourceConnector connector = null;
                Assert.True(StatusCode.IsGood(_Client.ConnectDevice(device.ToString() + ";UserName=alice", ref connector).StatusCode));
                connector.DataSource.UpdateWidgetInfo("alice", WidgetType.Monitoring, "Overview");
                // The second client registers as the DTM session and holds no device.
                dtm.RegisterCallback(Constants.DTM, true);

                Assert.Equal(false, _Client.IsDeviceAvailable("alice", null));
            }
            finally
            {
                // Disposed in finally, so the DTM session ends even when an assert fails.
                dtm.Dispose();
            }
        }

        [Fact]
        public void DeviceDataIsReadAndWritten()
        {
            IDataSourceConnector connector;
            IDataSource dataSource = Connect(out connector);
            OperationContext context = new OperationContext();

            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            Assert.True(StatusCode.IsGood(dataSource.Read(context, Items("Setpoint", "Position", "VA_Tag"), out values, out diagnostics)));
            Assert.Equal(1234, Convert.ToInt32(values[0].Value));
            Assert.Equal(4321, Convert.ToInt32(values[1].Value));
            // The tag area is longer than "VALVE-7", so NUL and space padding are trimmed.
            Assert.Equal("VALVE-7", values[2].Value.ToString().Trim('\0', ' '));

            ItemValueCollection toWrite = new ItemValueCollection();
            toWrite.Add(new ItemValue("Setpoint", 555));
            ItemResult[] results = new ItemResult[1];
            diagnostics = new DiagnosticInfo[1];
            Assert.True(StatusCode.IsGood(dataSource.Write(context, toWrite, ref results, ref diagnostics)));
            // Setpoint maps to holding register 100.
            Assert.Equal(555, _Slave.GetHoldingRegister(100));

            ItemResult result;
            DiagnosticInfo diagnostic;
            Assert.True(StatusCode.IsGood(dataSource.Write(context, new ItemValue("Relay1", true), out result, out diagnostic)));
            // Relay1 maps to coil 5, written here through the single-item overload.
            Assert.True(_Slave.GetCoil(5));

            ItemValueResult value;
            Assert.True(StatusCode.IsGood(dataSource.Read(context, new Item("Setpoint"), out value, out diagnostic)));
            Assert.Equal(555, Convert.ToInt32(value.Value));
            ItemValueResultCollection collection;
            DiagnosticInfoCollection diagnosticCollection;
            Assert.True(StatusCode.IsGood(dataSource.Read(context, Items("Relay1", "Position"), out collection, out diagnosticCollection)));
            // The collection overload is indexed by item name.
            Assert.True(Convert.ToBoolean(collection["Relay1"].Value));
        }

        [Fact]
        public void TaskRunsAndItsDataIsRead()
        {
            for (int i = 0; i < 10; i++)
            {
                // Registers 100 to 109 hold 500 to 509, so the map has known rows.
                _Slave.SetHoldingRegister(100 + i, (ushort)(500 + i));
            }
            IDataSourceConnector connector;
            IDataSource dataSource = Connect(out connector);

            DiagnosticInfo started = dataSource.ExecuteTask("ExportMap", Path.Combine(Path.GetTempPath(), "wcf-map-" + Guid.NewGuid().ToString("N") + ".csv"));
            Assert.True(StatusCode.IsGood(started.StatusCode));
            string id = (string)started.Data;
            Assert.True(TestService.WaitFor(() => dataSource.GetTaskStatus(id) == SOLRELIOTaskStatus.Completed, 15000), "status " + dataSource.GetTaskStatus(id));

            Assert.Equal("ExportMap", dataSource.GetTask(id).Name);
            int length = dataSource.GetDataLength(id);
            // GetData from offset 0 for GetDataLength bytes returns the whole map.
            string map = Encoding.ASCII.GetString((byte[])dataSource.GetData(id, 0, length));
            // Register 101 holding 501 appears as "00101,00501": register and value are
            // zero-padded to five digits.
            Assert.Contains("00101,00501", map);
            Assert.True(dataSource.CloseTask(id));

            Assert.False(StatusCode.IsGood(dataSource.ExecuteTask("NoSuchTask").StatusCode));
            // A data source under a new id does not know the task, so it reports NotStarted.
            WcfDataSource unknown = new WcfDataSource(_Client, Guid.NewGuid().ToString(), connector.ConnectionProperties);
            Assert.Equal(SOLRELIOTaskStatus.NotStarted, unknown.GetTaskStatus(id));
        }

        [Fact]
        public void PollingPushesValuesAndIsControlled()
        {
            // Registered before connecting, so pushed values reach this client.
            _Client.RegisterCallback("alice");
            List<ItemValueResult> pushed = new List<ItemValueResult>();
            // Notifications arrive off the test thread. For that reason the list is locked, the
            // counter uses Interlocked, and null entries are dropped.
            _Client.OnItemValueResultNotification += results => { lock (pushed) pushed.AddRange(results.Where(R => R != null)); };
            int traffic = 0;
            _Client.OnTrafficUpdatedEvent += (properties, buffer) => { if (buffer != null && buffer.RequestData != null) System.Threading.Interlocked.Increment(ref traffic); };
            IDataSourceConnector connector;
            IDataSource dataSource = Connect(out connector);

            Assert.True(dataSource.StartPolling("Overview"));
            // Changed after polling starts, so 777 can only arrive through a push.
            _Slave.SetHoldingRegister(100, 777);
            Assert.True(TestService.WaitFor(() => { lock (pushed) return pushed.Any(R => R.Name == "Setpoint" && Convert.ToInt32(R.Value) == 777); }, 15000), "no pushed value");
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            // Source.Cache returns the polled value instead of asking the device again.
            dataSource.Read(new OperationContext { Source = Source.Cache }, Items("Setpoint"), out values, out diagnostics);
            Assert.Equal(777, Convert.ToInt32(values[0].Value));
            Assert.True(traffic > 0, "no traffic pushed");

            dataSource.StopPolling();
            dataSource.SetCommunicationStatus(3);
            Assert.Equal(3, dataSource.GetCommunicationStatus());
            // The two bytes are read big-endian: 0x12,0x34 gives 0x1234, that is 4660.
            Assert.Equal(0x1234, Convert.ToInt32(dataSource.GetRegisterValue(new byte[] { 0x12, 0x34 }, "UInt16")));
            dataSource.CancelRequests(Guid.NewGuid());

            dataSource.PausePolling();
            Assert.False(((WcfNetworkService)_Client).PipeProxy.IsConnectionInProgress(Guid.NewGuid().ToString()));
            IDataSourceConnector again = null;
            // After PausePolling, the same properties connect again.
            Assert.True(StatusCode.IsGood(_Client.ConnectDevice(connector.ConnectionProperties.ToString(), ref again).StatusCode));
        }
    }
}
