using System.Linq;
using SOLRELIO.RTSACP;
using Xunit;

namespace DPI.RTSACP.Tests
{
    /// <summary>
    /// RTS-ACP frames: the STM32 CRC-32, request building, reply parsing and the packed password.
    /// </summary>
    public class FrameTests
    {
        /// <summary>
        /// Two hex digits per byte, so an odd trailing digit is dropped.
        /// </summary>
        private static byte[] Bytes(string hex)
        {
            return Enumerable.Range(0, hex.Length / 2).Select(i => System.Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        [Fact]
        public void ChecksumIsTheStm32Crc32SentMostSignificantByteFirst()
        {
            // The STM32 CRC-32 of these four input bytes, with the result expected most
            // significant byte first.
            Assert.Equal(Bytes("DF8A8A2B"), RTSACPHelper.ComputeSTM32Checksum(Bytes("78563412")));

            RTSACPFrame frame = new RTSACPFrame() { Function = 0x01, Data = Bytes("00C80001") };
            byte[] message = new RTSACPReadRequestMessageBuilder().BuildMessage(frame);
            // The last four bytes, 50806284, are the CRC over everything before them.
            Assert.Equal(Bytes("0001000200C8000150806284"), message);
            Assert.True(RTSACPHelper.VerifyCRC(message));

            // Flipping one bit of the data must be enough for the CRC check to fail.
            message[5] ^= 0x01;
            Assert.False(RTSACPHelper.VerifyCRC(message));

            // Firmware frames (slave A5) carry the CRC least significant byte first.
            byte[] firmware = Bytes("A5000601");
            // Firmware frames carry the CRC in the opposite byte order, so the plain checksum is
            // reversed before it is appended.
            byte[] crc = RTSACPHelper.ComputeSTM32Checksum(firmware).Reverse().ToArray();
            Assert.True(RTSACPHelper.VerifyCRC(firmware.Concat(crc).ToArray()));
        }

        [Fact]
        public void RepliesAreParsedIntoValuesAndErrors()
        {
            RTSACPResponseMessageParser parser = new RTSACPResponseMessageParser();

            // ParseMessageData keeps 04D2 and FFE7 and drops the 0064 and 0065 words that stand
            // before each of them.
            RTSACPFrame random = parser.ParseMessageFrame(Bytes("00030004006404D20065FFE700000000"));
            Assert.Equal(0x03, random.Function);
            Assert.False(random.IsEncryptionOn);
            Assert.Equal(Bytes("04D2FFE7"), parser.ParseMessageData(random.Data, random.Function));

            // Same value layout as the reply above, but this frame reports encryption as on.
            RTSACPFrame block = parser.ParseMessageFrame(Bytes("00018003006404D2162E00000000"));
            Assert.True(block.IsEncryptionOn);
            Assert.Equal(Bytes("04D2162E"), parser.ParseMessageData(block.Data, block.Function));

            // An error reply carries only the error code, here 0x03, and no data.
            RTSACPFrame error = parser.ParseMessageFrame(Bytes("00880300000000"));
            Assert.True(error.IsErrorFrame);
            Assert.Equal(0x03, error.ErrorCode);
        }

        [Fact]
        public void FirmwareFramesCarryTheLengthBeforeTheFunction()
        {
            RTSACPFrame frame = new RTSACPFrame() { SlaveAddress = 0xA5, Function = 0x02, IsFirmwareDownloadFrame = true, Data = Bytes("01020304") };
            byte[] message = new RTSACPWriteRequestMessageBuilder().BuildMessage(frame);
            // Only the first eight bytes are compared; the rest is the CRC that VerifyCRC checks
            // on the next line.
            Assert.Equal(Bytes("A500090201020304"), message.Take(8).ToArray());
            Assert.True(RTSACPHelper.VerifyCRC(message));

            byte[] reply = Bytes("A5000981DEADBEEF");
            // The reply gets its CRC least significant byte first, as a firmware frame must have
            // it.
            reply = reply.Concat(RTSACPHelper.ComputeSTM32Checksum(reply).Reverse()).ToArray();
            RTSACPFrame parsed = new RTSACPResponseMessageParser().ParseFWMessageFrame(reply);
            // The reply's function byte 0x81 is reported as 0x01.
            Assert.Equal(0x01, parsed.Function);
            Assert.Equal(Bytes("DEADBEEF"), parsed.Data);
        }

        [Fact]
        public void PasswordIsPackedThreeSymbolsPerWord()
        {
            byte[] packed = new RTSACPDataSource().ConvertFormatedPassword("abc");
            // Three symbols pack into one word, and the rest of the ten-byte result is zero
            // padding.
            Assert.Equal(Bytes("3C9C0000000000000000"), packed);
            // Upper-case "ABC" packs to the same first word as "abc".
            Assert.Equal(Bytes("3C9C") , new RTSACPDataSource().ConvertFormatedPassword("ABC123").Take(2).ToArray());
        }
    }
}
