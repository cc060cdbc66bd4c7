using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ModbusSlaveStandIn;
using PRINENOR.Modbus;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Modbus;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Modbus.Tests
{
    /// <summary>
    /// The product layer and its services over Modbus TCP: the address
    /// range search, tasks, the polled cache and the offline channel from an exported map.
    /// </summary>
    public class ProductJobTests : IDisposable
    {
        private readonly ModbusSlave _Slave = TestSetup.Slave();
        private readonly int _Port;

        public ProductJobTests()
        {
            _Port = _Slave.StartTcp(0);
        }

        public void Dispose()
        {
            _Slave.Dispose();
        }

        private static T WaitFor<T>(Func<T> get, Func<T, bool> done, int milliseconds)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            T value = get();
            while (!done(value) && DateTime.Now < end)
            {
                Thread.Sleep(50);
                value = get();
            }
            return value;
        }

        [Fact]
        public void AddressRangeSearchFindsTheSlaveOn127001()
        {
            NamedProperties properties = TestSetup.TcpProperties(_Port);
            properties["STARTIPADDRESS"] = "127.0.0.1";
            properties["ENDIPADDRESS"] = "127.0.0.3";
            IDeviceFinder finder = ChannelFactory.GetDeviceFinder(properties);
            Assert.IsType<VAModbusTCPDeviceFinder>(finder);
            finder.Initialize(properties);

            finder.Find();

            DeviceIdentity device = finder.GetDeviceList().Single();
            Assert.Equal("ModbusActuator", device.DeviceModel);
            Assert.Equal(352, device.DeviceCode);
            Assert.Equal("VALVE-7", device.DeviceTag.Trim());
            Assert.False(finder.IsInProgress());
        }

        [Fact]
        public void SearchAfterAnAddressWithoutDeviceStillFindsTheSlave()
        {
            NamedProperties properties = TestSetup.TcpProperties(_Port);
            properties["STARTIPADDRESS"] = properties["ENDIPADDRESS"] = "127.0.0.1";
            IDeviceFinder finder = ChannelFactory.GetDeviceFinder(properties);
            finder.Initialize(properties);
            _Slave.MappedRegisters = 1;
            finder.Find();
            Assert.Empty(finder.GetDeviceList());

            _Slave.MappedRegisters = 65536;
            finder.Find();

            Assert.Equal(352, finder.GetDeviceList().Single().DeviceCode);
        }

        [Fact]
        public void EventLogTaskReadsTheLogRegisters()
        {
            for (int i = 0; i < 64; i++)
            {
                _Slave.SetHoldingRegister(300 + i, (ushort)(1000 + i));
            }
            // EventLog reads 300-363 in two chunks of 32; Tail reads 300-339, the last chunk of 8.
            string config = Path.Combine(Path.GetTempPath(), "modbus-eventlog-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(config, File.ReadAllText(TestSetup.ConfigurationPath).Replace("</taskSection>",
                "<add typeof=\"eventLogTask\" name=\"Tail\" type=\"PRINENOR.Modbus.VAEventLogTask, VA.Modbus\" startAddress=\"300\" endAddress=\"340\" /></taskSection>"));
            try
            {
                using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port), config))
                {
                    foreach (string task in new[] { "EventLog", "Tail" })
                    {
                        DiagnosticInfo started = dataSource.ExecuteTask(task);
                        Assert.True(StatusCode.IsGood(started.StatusCode));
                        string id = (string)started.Data;

                        SOLRELIOTaskStatus status = WaitFor(() => dataSource.GetTaskStatus(id), s => s != SOLRELIOTaskStatus.Running, 10000);
                        Assert.Equal(SOLRELIOTaskStatus.Completed, status);
                        byte[] data = (byte[])dataSource.GetData(id);
                        int registers = task == "EventLog" ? 64 : 40;
                        Assert.Equal(registers * 2, data.Length);
                        Assert.Equal(1000, (data[0] << 8) | data[1]);
                        Assert.Equal(1000 + registers - 1, (data[data.Length - 2] << 8) | data[data.Length - 1]);
                        Assert.True(dataSource.CloseTask(id));
                    }
                    dataSource.Disconnect();
                }
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void EventLogChunkRefusedForAnIllegalAddressKeepsItsRegistersInTheData()
        {
            for (int i = 0; i < 64; i++)
            {
                _Slave.SetHoldingRegister(300 + i, (ushort)(1000 + i));
            }
            using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port)))
            {
                IChannel channel = dataSource.Channel;
                dataSource.Channel = new RefusingFirstRequestChannel(channel);
                string id = (string)dataSource.ExecuteTask("EventLog").Data;
                SOLRELIOTaskStatus status = WaitFor(() => dataSource.GetTaskStatus(id), s => s != SOLRELIOTaskStatus.Running, 10000);
                dataSource.Channel = channel;
                Assert.Equal(SOLRELIOTaskStatus.Completed, status);
                // The refused chunk 300-331 is zeros for each of its registers, so 332 keeps its place.
                byte[] data = (byte[])dataSource.GetData(id);
                Assert.Equal(128, data.Length);
                Assert.Equal(1032, (data[64] << 8) | data[65]);
                Assert.Equal(1063, (data[126] << 8) | data[127]);
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void EventLogTaskWhoseReadThrowsEndsAsCommFailed()
        {
            using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port)))
            {
                IChannel channel = dataSource.Channel;
                dataSource.Channel = new RefusingFirstRequestChannel(channel, new IOException("link lost"));
                string id = (string)dataSource.ExecuteTask("EventLog").Data;
                SOLRELIOTaskStatus status = WaitFor(() => dataSource.GetTaskStatus(id), s => s != SOLRELIOTaskStatus.Running, 10000);
                dataSource.Channel = channel;
                Assert.Equal(SOLRELIOTaskStatus.CommFailed, status);
                dataSource.Disconnect();
            }
        }

        /// <summary>
        /// Answers the first request with an illegal data address (or throws the given exception
        /// for it) and hands the others to the data source's own channel.
        /// </summary>
        private sealed class RefusingFirstRequestChannel : SOLRELIO.DataAccess.ChannelBase
        {
            private readonly IChannel _Channel;
            private readonly Exception _Exception;
            private bool _Refused;

            public RefusingFirstRequestChannel(IChannel channel, Exception exception = null)
            {
                _Channel = channel;
                _Exception = exception;
            }

            public override IChannelResponse ExecuteQuerySync(IChannelQuery query)
            {
                if (_Refused)
                {
                    return _Channel.ExecuteQuerySync(query);
                }

                _Refused = true;
                if (_Exception != null)
                {
                    throw _Exception;
                }

                return new ChannelResponse { StatusCode = StatusCode.IllegalDataAddress };
            }
        }

        [Fact]
        public void HistoryLogTasksPutEachRangeAfterTheOneBefore()
        {
            string config = Path.Combine(Path.GetTempPath(), "modbus-history-" + Guid.NewGuid().ToString("N") + ".xml");
            string ranges = "<add typeof=\"registerRange\" name=\"A\" startAddress=\"500\" endAddress=\"503\" registersPerTransaction=\"8\" />"
                + "<add typeof=\"registerRange\" name=\"B\" startAddress=\"600\" endAddress=\"601\" registersPerTransaction=\"8\" /></add>";
            File.WriteAllText(config, File.ReadAllText(TestSetup.ConfigurationPath).Replace("</taskSection>",
                "<add typeof=\"exportMapTask\" name=\"History\" type=\"PRINENOR.Modbus.VARTSHistoryLogsTask, VA.Modbus\">" + ranges
                + "<add typeof=\"exportMapTask\" name=\"ExtendedHistory\" type=\"PRINENOR.Modbus.VARTSExtendedHistoryLogsTask, VA.Modbus\">" + ranges + "</taskSection>"));
            ushort[] expected = { 1, 2, 3, 4, 7, 8 };
            for (int i = 0; i < 4; i++)
            {
                _Slave.SetHoldingRegister(500 + i, expected[i]);
            }
            _Slave.SetHoldingRegister(600, 7);
            _Slave.SetHoldingRegister(601, 8);
            try
            {
                using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port), config))
                {
                    foreach (string task in new[] { "History", "ExtendedHistory" })
                    {
                        string id = (string)dataSource.ExecuteTask(task).Data;
                        SOLRELIOTaskStatus status = WaitFor(() => dataSource.GetTaskStatus(id), s => s != SOLRELIOTaskStatus.Running, 10000);
                        Assert.NotEqual(SOLRELIOTaskStatus.Error, status);
                        byte[] data = (byte[])dataSource.GetData(id, 0, dataSource.GetDataLength(id));
                        if (task == "ExtendedHistory")
                        {
                            data = (byte[])new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Deserialize(new MemoryStream(data));
                        }
                        Assert.Equal(expected, Enumerable.Range(0, 6).Select(i => (ushort)((data[2 * i] << 8) | data[2 * i + 1])).ToArray());
                    }
                    dataSource.Disconnect();
                }
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void HistoryLogTasksStoppedAfterAFailedRangeStayInError()
        {
            string config = Path.Combine(Path.GetTempPath(), "modbus-history-" + Guid.NewGuid().ToString("N") + ".xml");
            // Range A is past the mapped registers and fails; B may take the late answer to A; C is
            // read in 100 requests.
            string ranges = "<add typeof=\"registerRange\" name=\"A\" startAddress=\"7000\" endAddress=\"7001\" registersPerTransaction=\"2\" />"
                + "<add typeof=\"registerRange\" name=\"B\" startAddress=\"0\" endAddress=\"1\" registersPerTransaction=\"2\" />"
                + "<add typeof=\"registerRange\" name=\"C\" startAddress=\"0\" endAddress=\"199\" registersPerTransaction=\"2\" /></add>";
            File.WriteAllText(config, File.ReadAllText(TestSetup.ConfigurationPath).Replace("</taskSection>",
                "<add typeof=\"exportMapTask\" name=\"StoppedHistory\" type=\"PRINENOR.Modbus.VARTSHistoryLogsTask, VA.Modbus\">" + ranges
                + "<add typeof=\"exportMapTask\" name=\"StoppedExtendedHistory\" type=\"PRINENOR.Modbus.VARTSExtendedHistoryLogsTask, VA.Modbus\">" + ranges + "</taskSection>"));
            _Slave.MappedRegisters = 5000;
            try
            {
                using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port), config))
                {
                    foreach (string task in new[] { "StoppedHistory", "StoppedExtendedHistory" })
                    {
                        int first = _Slave.RequestCount;
                        string id = (string)dataSource.ExecuteTask(task).Data;
                        WaitFor(() => _Slave.RequestCount, n => n >= first + 10, 10000);
                        Assert.Equal(SOLRELIOTaskStatus.Error, dataSource.GetTaskStatus(id));
                        // Stopped while range C is still being read.
                        Assert.True(dataSource.StopTask(id));
                        Assert.True(_Slave.RequestCount < first + 60);
                        WaitFor(() => _Slave.RequestCount, n => n >= first + 102, 20000);
                        Thread.Sleep(1500);
                        Assert.Equal(SOLRELIOTaskStatus.Error, dataSource.GetTaskStatus(id));
                    }
                    dataSource.Disconnect();
                }
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void ExportMapWritesZerosAtTheAddressesOfShortChunksThatFail()
        {
            string config = Path.Combine(Path.GetTempPath(), "modbus-export-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(config, File.ReadAllText(TestSetup.ConfigurationPath).Replace("</taskSection>",
                "<add typeof=\"exportMapTask\" name=\"Pairs\" type=\"PRINENOR.Modbus.VAExportMapTask, VA.Modbus\">"
                + "<add typeof=\"registerRange\" name=\"A\" startAddress=\"100\" endAddress=\"105\" registersPerTransaction=\"2\" /></add></taskSection>"));
            _Slave.SetHoldingRegister(101, 5);
            _Slave.MappedRegisters = 102;
            try
            {
                using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port), config))
                {
                    string id = (string)dataSource.ExecuteTask("Pairs").Data;
                    Assert.Equal(SOLRELIOTaskStatus.Running, dataSource.GetTaskStatus(id));
                    Assert.Equal(SOLRELIOTaskStatus.Completed, WaitFor(() => dataSource.GetTaskStatus(id), s => s != SOLRELIOTaskStatus.Running, 60000));
                    string text = Encoding.ASCII.GetString((byte[])dataSource.GetData(id, 0, dataSource.GetDataLength(id)));
                    Assert.Equal(new[] { "Address,Data", "00100,01234", "00101,00005", "00102,00000", "00103,00000", "00104,00000", "00105,00000", "99999,99999" },
                        text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries));
                    dataSource.Disconnect();
                }
            }
            finally
            {
                File.Delete(config);
            }
        }

        [Fact]
        public void PolledRegistersAreAnsweredFromTheCache()
        {
            using (VAModbusDataSource dataSource = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port)))
            {
                Assert.True(dataSource.StartPolling("Test"));
                _Slave.SetHoldingRegister(100, 777);
                OperationContext fromCache = new OperationContext { Source = Source.Cache };
                ItemCollection items = new ItemCollection();
                items.Add(new Item("Setpoint"));
                items.Add(new Item("Position"));

                ItemValueResult[] values = WaitFor(() =>
                {
                    ItemValueResult[] v;
                    DiagnosticInfo[] d;
                    dataSource.Read(fromCache, items, out v, out d);
                    return v;
                }, v => v[0] != null && v[1] != null && Convert.ToInt32(v[0].Value) == 777 && Convert.ToInt32(v[1].Value) == 4321, 10000);

                Assert.Equal(777, Convert.ToInt32(values[0].Value));
                Assert.Equal(4321, Convert.ToInt32(values[1].Value));
                dataSource.StopPolling();
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void OfflineChannelAnswersFromAnExportedMap()
        {
            string file = Path.Combine(Path.GetTempPath(), "modbus-map-" + Guid.NewGuid().ToString("N") + ".csv");
            for (int i = 0; i < 10; i++)
            {
                _Slave.SetHoldingRegister(100 + i, (ushort)(500 + i));
            }
            try
            {
                // Export the map over TCP (task ExportMap), as the program writes it to a file.
                using (VAModbusDataSource online = TestSetup.DataSource<VAModbusDataSource>(TestSetup.TcpProperties(_Port)))
                {
                    DiagnosticInfo started = online.ExecuteTask("ExportMap", file);
                    string id = (string)started.Data;
                    Assert.Equal(SOLRELIOTaskStatus.Completed, WaitFor(() => online.GetTaskStatus(id), s => s != SOLRELIOTaskStatus.Running, 10000));
                    int length = online.GetDataLength(id);
                    File.WriteAllBytes(file, (byte[])online.GetData(id, 0, length));
                    online.Disconnect();
                }
                Assert.Contains("00101,00501", File.ReadAllText(file));

                // The offline channel loads the file; a data source on it reads the registers.
                NamedProperties properties = new NamedProperties();
                properties["CONNECTIONTYPE"] = "solrelio.modbus.serial.offline";
                properties["PORT"] = "OFFLINE";
                properties["ADDRESS"] = "1";
                properties["DEVICENAME"] = "ModbusActuator";
                properties["DEVICECODE"] = "352";
                properties["DELAY"] = "500";
                DiagnosticInfo info;
                VAModbusOfflineChannel channel = ChannelFactory.GetChannel(new OperationContext(), properties, out info) as VAModbusOfflineChannel;
                Assert.NotNull(channel);
                bool checkInfo, missing;
                System.Collections.Generic.Dictionary<short, string> inFile = null;
                Assert.True(channel.ReadAndParseFile(file, out checkInfo, out missing, ref inFile));
                Assert.False(missing);

                using (VAModbusDataSource offline = TestSetup.DataSource<VAModbusDataSource>(properties))
                {
                    ItemCollection items = new ItemCollection();
                    items.Add(new Item("Setpoint"));
                    ItemValueResult[] values;
                    DiagnosticInfo[] diagnostics;
                    StatusCode status = offline.Read(new OperationContext(), items, out values, out diagnostics);
                    Assert.True(StatusCode.IsGood(status), status.Code.ToString("X"));
                    Assert.Equal(500, Convert.ToInt32(values[0].Value));
                    offline.Disconnect();
                }
                channel.Shutdown();
            }
            finally
            {
                File.Delete(file);
            }
        }
        [Theory]
        [InlineData("1.19", "ModbusV2_2.xml")]
        [InlineData("4.1", "ModbusV2_5.xml")]
        [InlineData("2.0.19", "ModbusV2_3.xml")]
        public void TheParameterSetVersionPicksTheRegisterMap(string version, string file)
        {
            string folder = Path.Combine(Path.GetTempPath(), "modbus-versions");
            Directory.CreateDirectory(folder);
            foreach (string name in new[] { "ModbusV0.xml", "ModbusV2_2.xml", "ModbusV2_3.xml", "ModbusV2_4.xml", "ModbusV2_5.xml" })
                File.Copy(TestSetup.ConfigurationPath, Path.Combine(folder, name), true);
            NamedProperties properties = TestSetup.TcpProperties(_Port);
            properties["SOFTWAREVERSIONID"] = "32771";
            properties["PARAMETERSETVERSION"] = version;
            ModbusDataSource dataSource = TestSetup.DataSource<ModbusDataSource>(properties, Path.Combine(folder, "ModbusV0.xml"));
            Assert.Equal(file, Path.GetFileName(dataSource.ConfigurationPath));
        }
        [Fact]
        public void ConnectionToAPortWithoutSlaveIsRefused()
        {
            System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            free.Start();
            int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();

            VAModbusDataSource dataSource = new VAModbusDataSource(TestSetup.TcpProperties(port));
            dataSource.ConfigurationPath = TestSetup.ConfigurationPath;
            DiagnosticInfo info = dataSource.Initialize();

            Assert.False(StatusCode.IsGood(info.StatusCode));
            Assert.Contains("refused", info.AdditionalInfo);
        }
        [Fact]
        public void ASerialChannelThatFailedToConnectIsNotReused()
        {
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.modbus.serial.rtu";
            properties["PORT"] = "COM" + (200 + new Random().Next(50));
            properties["BAUDRATE"] = "19200";
            properties["PARITY"] = "0";
            properties["STOPBITS"] = "1";
            properties["ADDRESS"] = "1";
            properties["DELAY"] = "100";
            DiagnosticInfo info;

            ChannelFactory.GetChannel(new OperationContext(), properties, out info);
            Assert.False(StatusCode.IsGood(info.StatusCode));
            ChannelFactory.GetChannel(new OperationContext(), properties, out info);
            Assert.False(StatusCode.IsGood(info.StatusCode));
        }
        [Fact]
        public void DeviceIsConnectedThroughTheRegistryConnector()
        {
            NamedProperties properties = TestSetup.TcpProperties(_Port);
            properties["DEVICECODE"] = "352";
            IDataSourceConnector connector = ChannelFactory.GetDeviceConnector(properties);
            Assert.True(StatusCode.IsGood(connector.Initialize(properties)));

            DiagnosticInfo info = connector.Connect();

            Assert.True(StatusCode.IsGood(info.StatusCode), info.StatusCode.Code.ToString("X"));
            ItemCollection items = new ItemCollection();
            items.Add(new Item("Position"));
            ItemValueResult[] values;
            DiagnosticInfo[] diagnostics;
            Assert.True(StatusCode.IsGood(connector.DataSource.Read(new OperationContext(), items, out values, out diagnostics)));
            Assert.Equal(4321, Convert.ToInt32(values[0].Value));
            connector.DataSource.Disconnect();
        }
    }
}
