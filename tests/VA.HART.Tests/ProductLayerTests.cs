using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DPI.Hart.Tests;
using PRINENOR.Hart;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace VA.HART.Tests
{
    /// <summary>
    /// Jobs of the product layer on the modem stand-in: the polled register cache and the event-log
    /// export task.
    /// </summary>
    public class ProductLayerTests : IDisposable
    {
        private readonly StandInModemChannel _Channel = new StandInModemChannel(HartTestSetup.ConnectionProperties("HART4"));
        private readonly VAHartDataSource _DataSource;

        public ProductLayerTests()
        {
            _Channel.Open();
            HartTestSetup.Register(_Channel);
            _DataSource = HartTestSetup.DataSource<VAHartDataSource>(_Channel, "TestVAHartDevice.xml");
        }

        public void Dispose()
        {
            _DataSource.StopPolling();
            _Channel.Close();
        }

        [Fact]
        public void PolledRegistersAreServedFromTheCache()
        {
            ModbusOverHartItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            StatusCode status = _DataSource.Write(new OperationContext(), new ModbusOverHartItemValue(_DataSource.HartConfiguration.GetDataItemDefinition("Span"), 70000u), out itemResult, out diagnosticInfo);
            Assert.True(StatusCode.IsGood(status), "write status " + status.Code.ToString("X"));

            _DataSource.StartPolling("Test");
            object span = null;
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 15000 && !Equals(span, 70000u))
            {
                Thread.Sleep(200);
                ItemCollection items = new ItemCollection();
                items.Add(new Item("Span"));
                ItemValueResultCollection values;
                DiagnosticInfoCollection diagnostics;
                if (StatusCode.IsGood(_DataSource.Read(new OperationContext { Source = Source.Cache }, items, out values, out diagnostics)))
                {
                    span = values["Span"].Value;
                }
            }

            Assert.Equal(70000u, span);
        }

        [Fact]
        public void PollingResumesWhenStartedRightAfterAPause()
        {
            Func<uint, bool> polled = expected =>
            {
                ModbusOverHartItemResult itemResult;
                DiagnosticInfo diagnosticInfo;
                Assert.True(StatusCode.IsGood(_DataSource.Write(new OperationContext(), new ModbusOverHartItemValue(_DataSource.HartConfiguration.GetDataItemDefinition("Span"), expected), out itemResult, out diagnosticInfo)));
                Stopwatch watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 15000)
                {
                    Thread.Sleep(200);
                    ItemCollection items = new ItemCollection();
                    items.Add(new Item("Span"));
                    ItemValueResultCollection values;
                    DiagnosticInfoCollection diagnostics;
                    if (StatusCode.IsGood(_DataSource.Read(new OperationContext { Source = Source.Cache }, items, out values, out diagnostics)) && Equals(values["Span"].Value, expected))
                        return true;
                }
                return false;
            };

            _DataSource.StartPolling("Test");
            Assert.True(polled(60000u));
            // The polling thread is still alive when polling starts again.
            _DataSource.PausePolling();
            _DataSource.StartPolling("Test");
            Assert.True(polled(61000u));
        }

        [Theory]
        [InlineData("EventLog", 64)]
        [InlineData("EventLogTail", 40)]
        public void TheEventLogTaskExportsTheEventRegisters(string task, int registers)
        {
            WriteEventRegisters();

            string[] lines = Export(task);
            // The task reads the log in blocks of 32 registers from the start address up to the
            // end address, one "register,value" line each, then the end mark; a range that is
            // no multiple of 32 ends with a shorter block.
            Assert.Equal(registers + 1, lines.Length);
            Assert.Equal("00000,00000", lines[0]);
            Assert.Equal((registers - 1).ToString("00000") + "," + (3 * (registers - 1)).ToString("00000"), lines[registers - 1]);
            Assert.Equal("99999,99999", lines[registers]);
        }

        [Fact]
        public void AFailedEventLogBlockIsExportedAsZerosForItsRegisters()
        {
            string[] lines = Export("EventLogPastTable");

            // 4064..4095 are read; the device refuses the block 4096..4127, whose registers are
            // exported as 00000 so that the numbering runs on to the end address.
            Assert.Equal(65, lines.Length);
            Assert.Equal("04095,00000", lines[31]);
            Assert.Equal("04127,00000", lines[63]);
            Assert.Equal("99999,99999", lines[64]);
        }

        [Fact]
        public void ABlockRefusedForAnIllegalAddressKeepsItsRegistersInTheEventLogData()
        {
            WriteEventRegisters();
            IChannel channel = _DataSource.Channel;
            _DataSource.Channel = new RefusingFirstRequestChannel(channel);
            try
            {
                string taskId = (string)_DataSource.ExecuteTask("EventLog").Data;
                Assert.Equal(SOLRELIOTaskStatus.Completed, WaitWhileRunning(taskId));
                // The refused block 0..31 is zeros for each of its registers, so register 32 (96)
                // keeps its place.
                byte[] data = (byte[])_DataSource.GetData(taskId);
                Assert.Equal(128, data.Length);
                Assert.Equal(96, (data[64] << 8) | data[65]);
            }
            finally
            {
                _DataSource.Channel = channel;
            }
        }

        [Fact]
        public void AnEventLogTaskWhoseReadThrowsEndsAsFailed()
        {
            IChannel channel = _DataSource.Channel;
            _DataSource.Channel = new RefusingFirstRequestChannel(channel, new IOException("link lost"));
            try
            {
                string taskId = (string)_DataSource.ExecuteTask("EventLog").Data;
                Assert.Equal(SOLRELIOTaskStatus.Failed, WaitWhileRunning(taskId));
            }
            finally
            {
                _DataSource.Channel = channel;
            }
        }

        /// <summary>
        /// Waits up to 20 s while the task runs, and returns the status it ends with.
        /// </summary>
        private SOLRELIOTaskStatus WaitWhileRunning(string taskId)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 20000 && _DataSource.GetTaskStatus(taskId) == SOLRELIOTaskStatus.Running)
            {
                Thread.Sleep(100);
            }

            return _DataSource.GetTaskStatus(taskId);
        }

        /// <summary>
        /// Registers 0..64 hold 3 * address.
        /// </summary>
        private void WriteEventRegisters()
        {
            byte[] data = Enumerable.Range(0, 65).SelectMany(i => new[] { (byte)(i * 3 >> 8), (byte)(i * 3) }).ToArray();
            ModbusOverHartFrame request = new ModbusOverHartFrame { SlaveAddress = 254, FunctionCode = 0x10, Address = 0, Quantity = 65, Data = data, DataCount = (byte)data.Length };
            ModbusOverHartFrame response;
            DiagnosticInfo diagnosticInfo;
            Assert.True(StatusCode.IsGood(_DataSource.Write(new OperationContext(), request, out response, out diagnosticInfo)));
        }

        /// <summary>
        /// Answers the first request with an illegal data address (or throws the given exception
        /// for it) and hands the others to the data source's own channel.
        /// </summary>
        private sealed class RefusingFirstRequestChannel : ChannelBase
        {
            private readonly IChannel _Channel;
            private readonly Exception _Exception;
            private bool _Refused;

            public RefusingFirstRequestChannel(IChannel channel, Exception exception = null)
            {
                _Channel = channel;
                _Exception = exception;
                IsRunning = true;
            }

            public override IAsyncResult ExecuteQuery(IChannelQuery query)
            {
                if (_Refused)
                {
                    return _Channel.ExecuteQuery(query);
                }

                _Refused = true;
                if (_Exception != null)
                {
                    throw _Exception;
                }

                AsyncQueryResult result = new AsyncQueryResult { IsCompleted = true };
                result.Response.StatusCode = StatusCode.IllegalDataAddress;
                return result;
            }
        }

        private string[] Export(string task)
        {
            string exportFile = Path.Combine(Path.GetTempPath(), "hart-eventlog-" + Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                DiagnosticInfo started = _DataSource.ExecuteTask(task, exportFile);
                Assert.True(StatusCode.IsGood(started.StatusCode));
                string taskId = (string)started.Data;
                Assert.Equal(SOLRELIOTaskStatus.Completed, WaitWhileRunning(taskId));
                return File.ReadAllLines(exportFile);
            }
            finally
            {
                File.Delete(exportFile);
            }
        }
    }
}
