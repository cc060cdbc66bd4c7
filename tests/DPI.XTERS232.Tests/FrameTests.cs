using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.XTERS232;
using XTESlaveStandIn;
using Xunit;

namespace DPI.XTERS232.Tests
{
    /// <summary>
    /// XTE RS232 frames: the sum checksum, request building, reply parsing, and the single-byte ACK of device commands.
    /// </summary>
    public class FrameTests
    {
        private static byte[] Bytes(string hex)
        {
            // Two hex digits per byte. A trailing odd digit is dropped.
            return Enumerable.Range(0, hex.Length / 2).Select(i => System.Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
        }

        [Fact]
        public void ChecksumSumsTheBytesFromTheStartIndex()
        {
            XTERS232Frame frame = new XTERS232Frame() { ReadWriteOperation = 0x52, ObjMSB = 0x01, ObjLSB = 0x02, DataLength = 2 };
            byte[] message = new XTERS232ReadRequestMessageBuilder().BuildMessage(frame, false);
            // Built layout: 02, 00, operation, length, object MSB, object LSB, checksum, 03.
            Assert.Equal(Bytes("020052020102" + "59" + "03"), message);

            byte[] buffer = Bytes("FFFFFF" + "020052020102");
            // The checksum is the plain byte sum from the start index, STX included:
            // 02+00+52+02+01+02 = 0x59. The FF prefix checks that bytes before the index are
            // ignored.
            Assert.Equal(0x59, XTERS232Helper.XTERS232ComputeCRC(buffer, 3, 6));
            Assert.True(XTERS232Helper.VerifyCRC(message));
        }

        [Fact]
        public void RepliesAreParsedAndAShortLengthIsRejected()
        {
            XTERS232ResponseMessageParser parser = new XTERS232ResponseMessageParser();
            XTERS232Frame reply = parser.Parse(Bytes("02005204001004D2" + "00" + "03"));
            Assert.Equal(0x52, reply.ReadWriteOperation);
            Assert.Equal(0x00, reply.ObjMSB);
            Assert.Equal(0x10, reply.ObjLSB);
            Assert.Equal(Bytes("04D2"), reply.Data);

            // A frame too short for its fields must throw InvalidDataException instead of
            // returning a frame.
            Assert.Throws<InvalidDataException>(() => parser.Parse(Bytes("0200450100100000")));
        }

        [Fact]
        public void DoublesUseAllEightBytesAndInvalidBcdTimesGiveEmptyText()
        {
            XTERS232ItemValueResult result = new XTERS232ItemValueResult();
            // 3FB999999999999A is the IEEE 754 double nearest 0.1, and all eight bytes are needed
            // to get it exactly.
            new DeviceToHostDoubleConverter(null).Convert(new MemoryStream(Bytes("3FB999999999999A")), ref result);
            Assert.Equal(0.1, result.Value);

            DeviceToHostBCDTime12HrFormateConverter time = new DeviceToHostBCDTime12HrFormateConverter(null);
            // The BCD bytes are seconds, minutes, hours: 00 30 13 is 13:30:00, shown as 01:30:00
            // PM. In the next case 25 is no valid hour, so the result is empty text.
            time.Convert(new MemoryStream(Bytes("003013")), ref result);
            Assert.Equal("01:30:00 PM", result.Value);
            time.Convert(new MemoryStream(Bytes("003025")), ref result);
            Assert.Equal(string.Empty, result.Value);
        }

        [Fact]
        public void DeviceCommandIsAnsweredByOneAck()
        {
            using (XteSlave slave = TestSetup.Slave())
            {
                var dataSource = TestSetup.DataSource(TestSetup.BluetoothProperties("Classic"));
                try
                {
                    Assert.True(StatusCode.IsGood(TestSetup.Write(dataSource, "VA_Command0", (byte)1)));
                    // The single write sends exactly one command to the slave.
                    Assert.Equal(new[] { 0xFF9D }, slave.Commands);
                }
                finally
                {
                    dataSource.Disconnect();
                }
            }
        }
    }
}
