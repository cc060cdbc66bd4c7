using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.HART;
using SOLRELIO.Network;
using Xunit;

namespace DPI.Hart.Tests
{
    /// <summary>
    /// Job: the HART modem channel sends a request frame and hands back the device's reply.
    /// </summary>
    public class ModemChannelTests : IDisposable
    {
        private readonly StandInModemChannel _Channel = new StandInModemChannel(HartTestSetup.ConnectionProperties("HART1"));

        public ModemChannelTests()
        {
            _Channel.Open();
        }

        public void Dispose()
        {
            _Channel.Close();
        }

        private IChannelResponse Query(byte command, HartFrame frame)
        {
            // Small delays keep the test fast. The frame is always packed as primary master.
            ChannelQuery query = new ChannelQuery
            {
                CommandNumber = command,
                Data = frame.Pack(HartMasterType.PrimaryMaster),
                Context = new OperationContext(),
                Delay = 10,
                RetryDelay = 10
            };
            return _Channel.ExecuteQuerySync(query);
        }

        [Fact]
        public void Command0ReturnsTheUniqueIdentifierOfTheDevice()
        {
            IChannelResponse response = Query(0, new HartFrame(HartFrameType.Short) { Delimiter = HartDelimiter.MasterToSlave, Command = 0 });

            HartFrame reply = new HartFrame();
            reply.Unpack(response.Data);
            Assert.False(reply.CheckSumError);
            // Code 0: the channel got a reply and reports no error.
            Assert.Equal(0u, response.StatusCode.Code);
            // Response code, device status, 254, manufacturer, device type, ..., 3-byte device ID.
            Assert.Equal(new byte[] { 0, 0, 254, 55, 126 }, reply.Data.Take(5));
            // From index 11 the data holds the device ID, 0x123456 = 1193046.
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, reply.Data.Skip(11));
        }

        [Fact]
        public void AnUnknownCommandGetsTheDeviceErrorResponseCode()
        {
            // The long address matches the device (55, 126, 0x123456), so it is the device that
            // answers with the error code.
            HartFrame frame = new HartFrame(HartFrameType.Long)
            {
                Delimiter = HartDelimiter.MasterToSlaveLong,
                ManufactureID = 55,
                DeviceTypeCode = 126,
                DeviceID = 0x123456,
                Command = 200
            };

            IChannelResponse response = Query(200, frame);

            // 64: command not implemented.
            Assert.Equal(64u, response.StatusCode.Code);
        }
    }
}
