using System;
using System.IO;
using System.Linq;
using System.Threading;
using PRINENOR.FF;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.FF;
using Xunit;

namespace DPI.FF.Tests
{
    /// <summary>
    /// The VA FF data source over the nifb stand-in: polled register cache, event-log export and
    /// the NI device search.
    /// </summary>
    public class VAFFDataSourceTests
    {
        private static NamedProperties Properties()
        {
            FFDataSourceTests.Init();
            NamedProperties properties = new NamedProperties();
            properties["CONNECTIONTYPE"] = "solrelio.ni.ff";
            properties["PORT"] = "interface0-0";
            properties["FFDEVICEID"] = "564100 0001 VAFF0001";
            properties["ADDRESS"] = "20";
            properties["MODBUSSLAVEADDRESS"] = "1";
            return properties;
        }

        private static VAFFDataSource Connect()
        {
            VAFFDataSource dataSource = new VAFFDataSource(Properties());
            dataSource.ConfigurationPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Devices", "FFActuator", "FF.xml");
            dataSource.Initialize();
            return dataSource;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void PollingFillsTheRegisterCacheThatCacheReadsAnswer()
        {
            VAFFDataSource dataSource = Connect();
            ItemResult result;
            DiagnosticInfo diagnostic;
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), new ItemValue("VA_TagCounter", 77), out result, out diagnostic)));

            ItemValueResult[] published = null;
            dataSource.ItemValueResultUpdatedEvent += values => published = values;
            Assert.True(dataSource.StartPolling("tester"));
            try
            {
                Assert.True(WaitFor(() => published != null));
                Assert.Equal(77, Convert.ToInt32(published.Single(v => v.Name == "VA_TagCounter").Value));

                ItemCollection items = new ItemCollection();
                items.Add(new Item("VA_TagCounter"));
                ItemValueResultCollection values;
                DiagnosticInfoCollection diagnostics;
                Assert.True(StatusCode.IsGood(dataSource.Read(new OperationContext { Source = Source.Cache }, items, out values, out diagnostics)));
                Assert.Equal(77, Convert.ToInt32(values["VA_TagCounter"].Value));
            }
            finally
            {
                dataSource.StopPolling();
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void PollingResumesWhenStartedRightAfterAPause()
        {
            VAFFDataSource dataSource = Connect();
            ItemResult result;
            DiagnosticInfo diagnostic;
            ItemCollection items = new ItemCollection();
            items.Add(new Item("VA_TagCounter"));
            Func<int, bool> cached = expected =>
            {
                ItemValueResultCollection values;
                DiagnosticInfoCollection diagnostics;
                return StatusCode.IsGood(dataSource.Read(new OperationContext { Source = Source.Cache }, items, out values, out diagnostics)) && Equals(expected, Convert.ToInt32(values["VA_TagCounter"].Value));
            };
            Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), new ItemValue("VA_TagCounter", 5), out result, out diagnostic)));
            Assert.True(dataSource.StartPolling("tester"));
            try
            {
                Assert.True(WaitFor(() => cached(5)));
                // The polling thread is still alive when polling starts again; the read it has
                // in flight ends before the value is changed.
                dataSource.PausePolling();
                Assert.True(dataSource.StartPolling("tester"));
                Thread.Sleep(500);
                Assert.True(StatusCode.IsGood(dataSource.Write(new OperationContext(), new ItemValue("VA_TagCounter", 6), out result, out diagnostic)));
                Assert.True(WaitFor(() => cached(6)));
            }
            finally
            {
                dataSource.StopPolling();
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void EventLogTaskExportsTheEventRegisters()
        {
            VAFFDataSource dataSource = Connect();
            string export = Path.Combine(Path.GetTempPath(), "ff-eventlog-" + Guid.NewGuid().ToString("N") + ".csv");

            DiagnosticInfo started = dataSource.ExecuteTask("EventLog", export);
            Assert.True(StatusCode.IsGood(started.StatusCode));
            string taskId = (string)started.Data;
            Assert.True(WaitFor(() => dataSource.GetTaskStatus(taskId) == SOLRELIOTaskStatus.Done));

            string[] lines = File.ReadAllLines(export);
            Assert.Equal(new[] { "00200,00011", "00201,00022", "00202,00033", "00203,00044" }, lines.Take(4));
            Assert.Equal("99999,99999", lines.Last());
            File.Delete(export);
        }

        [Fact]
        public void EventLogTaskExportsTheLastShorterBlockUpToTheEndAddress()
        {
            VAFFDataSource dataSource = Connect();
            ((PRINENOR.Core.EventLogTaskDefinition)dataSource.FFDeviceConfiguration.GetTaskDefinition("EventLog")).EndAddress = 240;
            string export = Path.Combine(Path.GetTempPath(), "ff-eventlog-" + Guid.NewGuid().ToString("N") + ".csv");

            string taskId = (string)dataSource.ExecuteTask("EventLog", export).Data;
            Assert.True(WaitFor(() => dataSource.GetTaskStatus(taskId) == SOLRELIOTaskStatus.Done));

            // A block of 32 (200..231), then one of 8 (232..239), then the end mark.
            string[] lines = File.ReadAllLines(export);
            Assert.Equal(41, lines.Length);
            Assert.Equal("00239,00000", lines[39]);
            File.Delete(export);
        }

        /// <summary>
        /// Hands the first queries to the real channel and answers the rest with a Modbus exception,
        /// or throws the given exception, as a broken link does.
        /// </summary>
        private class ChannelFailingAfter : FFChannelBase
        {
            private readonly SOLRELIO.Network.IChannel _Channel;
            private readonly Exception _Exception;
            private int _Answered;

            public ChannelFailingAfter(SOLRELIO.Network.IChannel channel, int answered, Exception exception = null)
            {
                _Channel = channel;
                _Answered = answered;
                _Exception = exception;
            }

            public override IAsyncResult ExecuteQuery(SOLRELIO.Network.IChannelQuery query)
            {
                if (_Answered-- > 0)
                    return _Channel.ExecuteQuery(query);
                if (_Exception != null)
                    throw _Exception;
                SOLRELIO.Network.AsyncQueryResult failed = new SOLRELIO.Network.AsyncQueryResult { IsCompleted = true };
                failed.Response.StatusCode = new StatusCode(0u);
                failed.Response.Data = new byte[] { 0xFE, 0x83, 0x03, 0x00, 0x00 };
                return failed;
            }
        }

        [Fact]
        public void EventLogTaskWithoutAFilePadsAFailedBlockAfterBufferedBlocks()
        {
            VAFFDataSource dataSource = Connect();
            SOLRELIO.Network.IChannel channel = dataSource.Channel;
            ((PRINENOR.Core.EventLogTaskDefinition)dataSource.FFDeviceConfiguration.GetTaskDefinition("EventLog")).EndAddress = 300;
            dataSource.Channel = new ChannelFailingAfter(channel, 2);
            try
            {
                VAEventLogTask task = new VAEventLogTask("EventLog", dataSource);
                Assert.True(task.Start());
                Assert.True(WaitFor(() => task.GetTaskStatus() != SOLRELIOTaskStatus.Running));

                // blocks 200 and 232 read, block 264 failed and padded with 32 zero registers, the
                // last block 296..299 failed and padded with 4
                byte[] data = (byte[])task.GetData();
                Assert.Equal(3 * 64 + 8, data.Length);
                Assert.Equal(new byte[] { 0x00, 0x0B, 0x00, 0x16 }, data.Take(4));
            }
            finally
            {
                dataSource.Channel = channel;
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void EventLogTaskThatThrowsWhileReadingEndsInError()
        {
            VAFFDataSource dataSource = Connect();
            SOLRELIO.Network.IChannel channel = dataSource.Channel;
            ((PRINENOR.Core.EventLogTaskDefinition)dataSource.FFDeviceConfiguration.GetTaskDefinition("EventLog")).EndAddress = 300;
            dataSource.Channel = new ChannelFailingAfter(channel, 1, new IOException("link lost"));
            try
            {
                VAEventLogTask task = new VAEventLogTask("EventLog", dataSource);
                Assert.True(task.Start());
                Assert.True(WaitFor(() => task.GetTaskStatus() != SOLRELIOTaskStatus.Running));
                Assert.Equal(SOLRELIOTaskStatus.Error, task.GetTaskStatus());
            }
            finally
            {
                dataSource.Channel = channel;
                dataSource.Disconnect();
            }
        }

        [Fact]
        public void DeviceSearchFindsTheDeviceAtItsNodeAddress()
        {
            NamedProperties properties = Properties();
            properties["ADDRESSSET"] = "19,20";
            SOLRELIO.Network.IDeviceFinder finder = SOLRELIO.Network.ChannelFactory.GetDeviceFinder(properties);
            finder.ConnectionProperties = properties;
            finder.Find();

            DeviceIdentity found = finder.GetDeviceList().Cast<DeviceIdentity>().Single();
            Assert.Equal(20, found.Address);
            Assert.Equal("564100 0001 VAFF0001", found.FFDeviceID);
            Assert.Equal(361, found.DeviceTypeCode);
        }

        [Fact]
        public void OfflineDataSetStartsFromTheFDADefaultsAndKeepsWrites()
        {
            VAFFDTMOfflineDataSource offline = new VAFFDTMOfflineDataSource("FFTestValve_1");
            ItemCollection items = new ItemCollection();
            items.Add(new Item("VA_Tag"));
            items.Add(new Item("VA_Mode"));
            items.Add(new Item("VA_Setpoint"));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(offline.Read(new OperationContext(), items, out values, out diagnostics)));
            Assert.Equal(new object[] { "VALVE-1", (byte)1, 25.5f }, values.Select(v => v.Value).ToArray());

            ItemValueCollection writes = new ItemValueCollection();
            writes.Add(new ItemValue("VA_Setpoint", 40.25f));
            ItemResult[] results = null;
            DiagnosticInfo[] infos = null;
            Assert.True(StatusCode.IsGood(offline.Write(new OperationContext(), writes, ref results, ref infos)));
            Assert.True(StatusCode.IsGood(offline.Read(new OperationContext(), items, out values, out diagnostics)));
            Assert.Equal(40.25f, values["VA_Setpoint"].Value);

            ItemCollection unknown = new ItemCollection();
            unknown.Add(new Item("VA_NotInTheDataSet"));
            Assert.False(StatusCode.IsGood(offline.Read(new OperationContext(), unknown, out values, out diagnostics)));
        }

        [Fact]
        public void OfflinePackedTextWhoseLengthIsNoMultipleOfThreeIsRead()
        {
            VAFFDTMOfflineDataSource offline = new VAFFDTMOfflineDataSource("FFTestValve_1");
            ItemCollection items = new ItemCollection();
            items.Add(new Item("VA_Tag"));
            items.Add(new Item("VA_Descriptor"));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(offline.Read(new OperationContext(), items, out values, out diagnostics)));
            Assert.Equal("VALVE-1", values["VA_Tag"].Value);
            Assert.StartsWith("PTIC", (string)values["VA_Descriptor"].Value);
        }
    }
}
