using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Hart.Tests
{
    /// <summary>
    /// Response codes and checksums as the device reports them, through the channel and the data source.
    /// </summary>
    public class ResponseCodeTests : IDisposable
    {
        private readonly StandInModemChannel _Channel = new StandInModemChannel(HartTestSetup.ConnectionProperties("HART3"));
        private readonly HartDataSource _DataSource;

        public ResponseCodeTests()
        {
            _Channel.Open();
            HartTestSetup.Register(_Channel);
            _DataSource = HartTestSetup.DataSource<HartDataSource>(_Channel, "TestHartDevice.xml");
        }

        public void Dispose()
        {
            _Channel.Close();
        }

        [Fact]
        public void AFrameWithAWrongCheckByteGetsTheCommunicationErrorResponse()
        {
            byte[] request = new HartFrame(HartFrameType.Short) { Delimiter = HartDelimiter.MasterToSlave, Command = 0 }.Pack(HartMasterType.PrimaryMaster);
            // Flipping all bits of the check byte makes sure it no longer matches.
            request[request.Length - 1] ^= 0xFF;

            IChannelResponse response = _Channel.ExecuteQuerySync(new ChannelQuery { CommandNumber = 0, Data = request, Context = new OperationContext(), Delay = 10, RetryDelay = 10 });

            // The channel reports this as its own error; no device reply is expected.
            Assert.Equal((uint)CommErrorCode.COM_ERR_LONGITUD_PARITY, response.StatusCode.Code);
        }

        [Fact]
        public void AnItemOfACommandTheDeviceLacksIsReadWithItsResponseCode()
        {
            ItemCollection items = new ItemCollection();
            items.Add(new Item("PrimaryVariable"));
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnostics;

            StatusCode status = _DataSource.Read(new OperationContext(), items, out values, out diagnostics);

            // Command 1 is not implemented by the device: response code 64, listed as an error.
            Assert.Equal(64u, status.Code);
            // The item carries the same code as the overall status.
            Assert.Equal(64u, values["PrimaryVariable"].StatusCode.Code);
        }

        [Fact]
        public void AModbusExceptionReplyFailsTheRegisterRead()
        {
            ModbusOverHartItemValueResult result;
            DiagnosticInfo diagnosticInfo;
            StatusCode status = _DataSource.Read(new OperationContext(), new ModbusOverHartItem(_DataSource.HartConfiguration.GetDataItemDefinition("OutOfRange")), out result, out diagnosticInfo);

            Assert.False(StatusCode.IsGood(status));
            // A failed register read leaves no value.
            Assert.Null(result.Value);
        }
    }
}
