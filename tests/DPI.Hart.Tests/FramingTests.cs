using System.Linq;
using SOLRELIO.HART;
using Xunit;

namespace DPI.Hart.Tests
{
    public class FramingTests
    {
        [Fact]
        public void ShortFrameCarriesMasterBitAndPollingAddress()
        {
            HartFrame frame = new HartFrame(HartFrameType.Short) { Delimiter = HartDelimiter.MasterToSlave, PollingAddress = 3, Command = 0 };

            byte[] bytes = frame.Pack(HartMasterType.PrimaryMaster);

            // 5 preambles, STX, address 0x80|3, command, byte count, check byte (XOR from the delimiter).
            Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x02, 0x83, 0x00, 0x00, 0x02 ^ 0x83 }, bytes);
        }

        [Fact]
        public void AShortDelimiterCarriesThePollingAddressWhateverTheFrameType()
        {
            // The frame type is left at its default, Long.
            HartFrame frame = new HartFrame { Delimiter = HartDelimiter.MasterToSlave, PollingAddress = 3, DeviceID = 0x123456, MasterType = HartMasterType.PrimaryMaster };

            Assert.Equal(0x83, frame.Pack(HartMasterType.PrimaryMaster)[6]);
        }

        [Fact]
        public void LongFrameCarriesManufacturerDeviceTypeAndDeviceId()
        {
            HartFrame frame = new HartFrame(HartFrameType.Long)
            {
                Delimiter = HartDelimiter.MasterToSlaveLong,
                ManufactureID = 0x37,
                DeviceTypeCode = 0x7E,
                DeviceID = 0x123456,
                Command = 13,
                MasterType = HartMasterType.SecondaryMaster
            };

            byte[] bytes = frame.Pack(HartMasterType.SecondaryMaster);

            Assert.Equal(new byte[] { 0x82, 0x37, 0x7E, 0x12, 0x34, 0x56, 13, 0 }, bytes.Skip(5).Take(8));
            Assert.Equal(bytes.Skip(5).Take(8).Aggregate((a, b) => (byte)(a ^ b)), bytes[13]);
        }

        [Fact]
        public void UnpackReadsAddressStatusAndDataOfALongReply()
        {
            byte[] reply = { 0x86, 0xB7, 0x7E, 0x12, 0x34, 0x56, 13, 4, 0x00, 0x40, 0xAB, 0xCD, 0 };
            reply[12] = reply.Take(12).Aggregate((a, b) => (byte)(a ^ b));

            HartFrame frame = new HartFrame();
            frame.Unpack(reply);

            Assert.True(frame.IsLongAddress);
            Assert.True(frame.IsResponseToPrimaryMaster);
            Assert.Equal(0xB77E123456L, frame.Address);
            Assert.Equal(13, frame.Command);
            Assert.Equal(0x40, frame.Status2);
            Assert.Equal(new byte[] { 0x00, 0x40, 0xAB, 0xCD }, frame.Data);
            Assert.False(frame.CheckSumError);
        }

        [Fact]
        public void UnpackFlagsAWrongCheckByteAndACutFrame()
        {
            byte[] reply = { 0x06, 0x80, 0x00, 0x02, 0x00, 0x00, 0x00 };
            HartFrame wrongCheck = new HartFrame();
            wrongCheck.Unpack(reply);
            Assert.True(wrongCheck.CheckSumError);

            HartFrame cut = new HartFrame();
            cut.Unpack(new byte[] { 0x86, 0x80, 0x7E });
            Assert.True(cut.CheckSumError);
        }
    }
}
