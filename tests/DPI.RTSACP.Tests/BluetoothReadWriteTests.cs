using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRINENOR.RTSACP;
using RTSACPSlaveStandIn;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.RTSACP;
using Xunit;

namespace DPI.RTSACP.Tests
{
    /// <summary>
    /// Connect over the Bluetooth stand-in, start the enciphered session with a user level, read and write items.
    /// </summary>
    public class BluetoothReadWriteTests : IDisposable
    {
        private readonly RtsAcpSlave _Slave = TestSetup.Slave();
        private VARTSACPDataSource _DataSource;

        public void Dispose()
        {
            if (_DataSource != null)
            {
                _DataSource.Disconnect();
            }
            _Slave.Dispose();
        }

        [Fact]
        public void SessionIsSetUpAndItemsAreReadAndWritten()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "abc123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode), "initialize " + info.StatusCode.Code.ToString("X") + " " + info.AdditionalInfo);
            Assert.True(_DataSource.EncryptionStarted);
            Assert.Equal(3, _Slave.UserLevel);

            StatusCode status;
            // One-register items go out together in one frame; longer items are read on their own.
            ItemValueResult[] values = TestSetup.Read(_DataSource, out status, "Setpoint", "Speed", "Position");
            Assert.True(StatusCode.IsGood(status), "read " + status.Code.ToString("X"));
            Assert.Equal(1234, Convert.ToInt32(values[0].Value));
            Assert.Equal(-25, Convert.ToInt32(values[1].Value));
            Assert.Equal(4321, Convert.ToInt32(values[2].Value));
            Assert.Equal("SN-0042", TestSetup.Read(_DataSource, out status, "SerialNumber")[0].Value.ToString());
            Assert.Equal(3, Convert.ToInt32(TestSetup.Read(_DataSource, out status, "VA_CurrentUserLevel")[0].Value));

            Assert.True(StatusCode.IsGood(TestSetup.Write(_DataSource, "Setpoint", 555)));
            Assert.True(StatusCode.IsGood(TestSetup.Write(_DataSource, "Tag", "PUMP-12")));
            Assert.Equal(555, _Slave.GetRegister(100));
            Assert.Equal(('P' << 8) | 'U', _Slave.GetRegister(400));
            values = TestSetup.Read(_DataSource, out status, "Setpoint");
            Assert.Equal(555, Convert.ToInt32(values[0].Value));
        }

        [Fact]
        public void CompositeItemsGetOneResultEachInRequestOrder()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));

            // One item spread over two registers and one over a third.
            ((CompositeIntegerCommandDefinition)_DataSource.RTSACPConfiguration.GetDataItemDefinition("SetpointAndSpeed")).UpdateCompositeItemDefinitions();
            ((CompositeIntegerCommandDefinition)_DataSource.RTSACPConfiguration.GetDataItemDefinition("PositionWord")).UpdateCompositeItemDefinitions();
            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier("SetpointAndSpeed")) { Value = 0x00070005 });
            items.Add(new ItemValue(new ItemIdentifier("PositionWord")) { Value = 9 });
            RTSACPItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(new CompositeIntegerWriteCommand(_DataSource).WriteAll(new OperationContext(), items, out results, out diagnostics)));
            Assert.Equal(new[] { "SetpointAndSpeed", "PositionWord" }, results.Select(r => r.Tag.Name).ToArray());
            Assert.Equal(new[] { 5, 7, 9 }, new int[] { _Slave.GetRegister(100), _Slave.GetRegister(101), _Slave.GetRegister(200) });
        }

        [Fact]
        public void ScaledAndStateItemsAreRead()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));
            ((CompositeIntegerCommandDefinition)_DataSource.RTSACPConfiguration.GetDataItemDefinition("PositionTenths")).UpdateCompositeItemDefinitions();

            StatusCode status;
            // 4321 / 10 is rounded to a whole number; no state holds for 1234, so the default state is given.
            Assert.Equal(432, Convert.ToInt32(TestSetup.Read(_DataSource, out status, "PositionTenths")[0].Value));
            Assert.Equal("Middle", TestSetup.Read(_DataSource, out status, "SetpointState")[0].Value);
        }

        [Fact]
        public void WritesThatCannotBeFramedFail()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));

            // A value longer than the tag, and a register with no converter for its data type.
            Assert.False(StatusCode.IsGood(TestSetup.Write(_DataSource, "Tag", "PUMP-1234567")));
            Assert.False(StatusCode.IsGood(TestSetup.Write(_DataSource, "SetpointBytes", new byte[] { 1, 2 })));
            // A read-modify-write: the register is read, but there is no converter to write its Bytes data type back.
            ItemResult result;
            Assert.False(StatusCode.IsGood(new BitCompositeIntegerWriteCommand(_DataSource).Write(new OperationContext(), new ItemValue(new ItemIdentifier("SetpointFlags")) { Value = 1 }, out result, out info)));
            Assert.Equal(0, _Slave.GetRegister(400));
            Assert.Equal(1234, _Slave.GetRegister(100));
        }

        [Fact]
        public void ContinuousByteItemPatchesItsByteOfTheRegister()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));
            _DataSource.ObjectHostToDeviceConvertor("Bytes", new BytesConverter());
            ((ByteArrayCommandDefinition)_DataSource.RTSACPConfiguration.GetDataItemDefinition("SetpointLowByte")).UpdateCompositeItemDefinitions();
            _Slave.SetRegister(100, 0x1234);

            ItemValueCollection items = new ItemValueCollection();
            items.Add(new ItemValue(new ItemIdentifier("SetpointLowByte")) { Value = 0x56 });
            RTSACPItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            Assert.True(StatusCode.IsGood(new ByteArrayWriteCommand(_DataSource).WriteAll(new OperationContext(), items, out results, out diagnostics)));
            Assert.Equal(0x1256, _Slave.GetRegister(100));
        }

        /// <summary>
        /// Sends a register's bytes as they are.
        /// </summary>
        private class BytesConverter : IHostToDeviceConverter
        {
            public void Convert(RTSACPItemValue item, ref System.IO.MemoryStream stream)
            {
                byte[] bytes = (byte[])item.Value;
                stream.Write(bytes, 0, bytes.Length);
            }

            public void Initialize()
            {
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void FirmwareFramesReachTheBootloader()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));

            RTSACPItemResult result;
            Assert.True(StatusCode.IsGood(WriteFirmware("FW_DisplayBootloaderInformation", new byte[0], out result)));
            Assert.Equal("BL 1.04", Encoding.ASCII.GetString(result.ResponseFrame.Data).TrimEnd('\0'));

            byte[] block = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            Assert.True(StatusCode.IsGood(WriteFirmware("FW_DisplayWriteApplication", block, out result)));
            Assert.True(StatusCode.IsGood(WriteFirmware("FW_DisplayStartApplication", new byte[] { 0x00, 0x01 }, out result)));
            Assert.Equal(block, _Slave.FirmwareReceived);
            Assert.Equal(1, _Slave.FirmwareStarts);
        }

        private StatusCode WriteFirmware(string name, byte[] data, out RTSACPItemResult result)
        {
            DiagnosticInfo info;
            RTSACPCommandDefinition definition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(name);
            return _DataSource.Write(new OperationContext(), new RTSACPItemValue(definition, data), out result, out info);
        }

        [Fact]
        public void PolledRangesAnswerCachedReads()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));
            Assert.True(_DataSource.StartPolling("test"));
            try
            {
                _Slave.SetRegister(100, 777);
                Stopwatch watch = Stopwatch.StartNew();
                ItemValueResult[] values = null;
                do
                {
                    Thread.Sleep(200);
                    ItemValueResult[] read;
                    DiagnosticInfo[] diagnostics;
                    ItemCollection items = new ItemCollection() { new Item("Setpoint"), new Item("Speed"), new Item("Position") };
                    if (StatusCode.IsGood(_DataSource.Read(new OperationContext() { Source = Source.Cache }, items, out read, out diagnostics)))
                    {
                        values = read;
                    }
                }
                while ((values == null || Convert.ToInt32(values[0].Value) != 777) && watch.ElapsedMilliseconds < 10000);

                Assert.NotNull(values);
                Assert.Equal(777, Convert.ToInt32(values[0].Value));
                Assert.Equal(-25, Convert.ToInt32(values[1].Value));
                Assert.Equal(4321, Convert.ToInt32(values[2].Value));
            }
            finally
            {
                _DataSource.StopPolling();
            }
        }

        [Fact]
        public void PollingResumesRightAfterAPause()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(_DataSource.StartPolling("test"));
            try
            {
                Thread.Sleep(300);
                _DataSource.PausePolling();
                Assert.True(_DataSource.StartPolling("test"));
                Thread.Sleep(1000);
                _Slave.SetRegister(100, 888);
                Stopwatch watch = Stopwatch.StartNew();
                ItemValueResult[] values = null;
                do
                {
                    Thread.Sleep(200);
                    DiagnosticInfo[] diagnostics;
                    _DataSource.Read(new OperationContext() { Source = Source.Cache }, new ItemCollection() { new Item("Setpoint") }, out values, out diagnostics);
                }
                while ((values[0] == null || Convert.ToInt32(values[0].Value) != 888) && watch.ElapsedMilliseconds < 10000);
                Assert.Equal(888, Convert.ToInt32(values[0].Value));
            }
            finally
            {
                _DataSource.StopPolling();
            }
        }

        [Fact]
        public void HistoryLogTaskReadsTheRangesInChunks()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));

            DiagnosticInfo task = _DataSource.ExecuteTask("HistoryLogs");
            Assert.True(StatusCode.IsGood(task.StatusCode));
            string taskId = (string)task.Data;
            Stopwatch watch = Stopwatch.StartNew();
            // Cancelling is not final: a Stop from the read loop's one-minute check still ends as Done.
            while ((_DataSource.GetTaskStatus(taskId) == SOLRELIOTaskStatus.Active || _DataSource.GetTaskStatus(taskId) == SOLRELIOTaskStatus.Cancelling) && watch.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(SOLRELIOTaskStatus.Done, _DataSource.GetTaskStatus(taskId));
            Assert.Equal(48, _DataSource.GetDataLength(taskId));
            byte[] data = (byte[])_DataSource.GetData(taskId, 0, 48);
            Assert.Equal(new byte[] { 0x01, 0x00, 0x01, 0x01 }, new[] { data[0], data[1], data[2], data[3] });
            Assert.Equal(new byte[] { 0x01, 0x13, 0xA0, 0x00 }, new[] { data[38], data[39], data[40], data[41] });
            Assert.Equal(new byte[] { 0xA0, 0x03 }, new[] { data[46], data[47] });
        }

        [Fact]
        public void AHistoryLogTaskStoppedAfterAFailedReadStaysFailed()
        {
            DiagnosticInfo info;
            _DataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("3", "ABC123"), out info);
            Assert.True(StatusCode.IsGood(info.StatusCode));

            string taskId = (string)_DataSource.ExecuteTask("FailedHistoryLogs").Data;
            Stopwatch watch = Stopwatch.StartNew();
            while (_DataSource.GetTaskStatus(taskId) != SOLRELIOTaskStatus.Failed && watch.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(100);
            }
            Assert.True(_DataSource.StopTask(taskId));
            Assert.Equal(SOLRELIOTaskStatus.Failed, _DataSource.GetTaskStatus(taskId));
        }
    }
}
