using System;
using System.Linq;
using ModbusSlaveStandIn;
using SOLRELIO.Modbus;
using Xunit;

namespace DPI.Modbus.Tests
{
    /// <summary>
    /// Frame building and parsing, the RTU CRC, exception replies and the FC 100 firmware
    /// frames through the program's builders, the slave stand-in and the program's parser.
    /// </summary>
    public class FrameTests
    {
        private static IModbusWriteRequestFrameBuilder WriteFrameBuilder()
        {
            // The builder is internal to DPI.Modbus; the data source creates it the same way.
            Type type = typeof(ModbusFrame).Assembly.GetType("SOLRELIO.Modbus.ModbusWriteRequestFrameBuilder");
            return (IModbusWriteRequestFrameBuilder)Activator.CreateInstance(type, new object[] { null });
        }

        [Fact]
        public void ReadRequestCarriesTheStandardRtuCrcLowByteFirst()
        {
            ModbusFrame frame = new ModbusFrame { SlaveAddress = 1, FunctionCode = 3, Address = 0, Quantity = 1 };
            byte[] message = new ModbusReadRequestMessageBuilder().BuildMessage(frame);
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x01, 0x84, 0x0A }, message);

            // File record (function code 20): byte count 7, reference type 6, file, record, length.
            frame = new ModbusFrame { SlaveAddress = 1, FunctionCode = 20, ByteLength = 7, ReferenceType = 6, FileNumber = 4, StartRecordNumber = 1, RecordLength = 2 };
            message = new ModbusReadRequestMessageBuilder().BuildMessage(frame);
            Assert.Equal(new byte[] { 0x01, 0x14, 0x07, 0x06, 0x00, 0x04, 0x00, 0x01, 0x00, 0x02 }, message.Take(10).ToArray());
            int crc = ModbusSlave.Crc16(message, 0, 10);
            Assert.Equal(new byte[] { (byte)crc, (byte)(crc >> 8) }, message.Skip(10).ToArray());
        }

        [Fact]
        public void AsciiFramesUseTheLrcOfTheEncodedBytes()
        {
            byte[] ascii = ModbusHelper.ConvertRtuToAscii(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 }, 0, 6);
            Assert.Equal("1103006B0003", System.Text.Encoding.ASCII.GetString(ascii));
            Assert.Equal(0x7E, ModbusHelper.ModbusComputeASCIILRC(ascii, 0, ascii.Length));
            Assert.Equal(new byte[] { 0x11, 0x03, 0x00, 0x6B, 0x00, 0x03 }, ModbusHelper.ConvertAsciiToRtu(ascii, 0, ascii.Length));
        }

        [Fact]
        public void RepliesAndExceptionRepliesAreParsed()
        {
            ModbusResponseMessageParser parser = new ModbusResponseMessageParser();
            ModbusFrame reply = parser.Parse(new byte[] { 0x01, 0x03, 0x04, 0x12, 0x34, 0x56, 0x78 });
            Assert.False(reply.IsErrorFrame);
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, reply.Data);

            ModbusFrame exception = parser.Parse(new byte[] { 0x01, 0x83, 0x02 });
            Assert.True(exception.IsErrorFrame);
            Assert.Equal(2, exception.ErrorCode);
        }

        [Fact]
        public void UInt64RegistersAreDecodedHighByteFirst()
        {
            ModbusItemValueResult item = new ModbusItemValueResult();
            new DeviceToHostUInt64Converter(null).Convert(new System.IO.MemoryStream(new byte[] { 0, 0, 0, 0, 0, 0, 0x01, 0x02 }), ref item);
            Assert.Equal(0x0102UL, item.Value);
        }

        [Fact]
        public void WriteFramesOfRegistersAndCoils()
        {
            IModbusWriteRequestFrameBuilder builder = WriteFrameBuilder();
            ModbusFrame frame = builder.BuildFrame(1, (short)300, 2, new[] { 0x1234, 0x0005 });
            byte[] message = new ModbusWriteRequestMessageBuilder().BuildMessage(frame);
            Assert.Equal(new byte[] { 0x01, 0x10, 0x01, 0x2C, 0x00, 0x02, 0x04, 0x12, 0x34, 0x00, 0x05 }, message.Take(11).ToArray());

            ModbusSlave slave = new ModbusSlave();
            byte[] answer = slave.Answer(message.Take(message.Length - 2).ToArray());
            Assert.Equal(new byte[] { 0x01, 0x10, 0x01, 0x2C, 0x00, 0x02 }, answer);
            Assert.Equal(0x1234, slave.GetHoldingRegister(300));
        }

        [Fact]
        public void FirmwareDownloadFramesOfFunctionCode100()
        {
            IModbusWriteRequestFrameBuilder builder = WriteFrameBuilder();
            ModbusSlave slave = new ModbusSlave();
            ModbusResponseMessageParser parser = new ModbusResponseMessageParser();
            ModbusWriteRequestMessageBuilder messageBuilder = new ModbusWriteRequestMessageBuilder();

            // Status request (message 1) -> status reply (message 2).
            byte[] request = messageBuilder.BuildMessage(builder.BuildFrameForCCMFWD(1, SOLRELIOConstant.StatusReuestMsgID, 0));
            ModbusFrame status = parser.ParseFC100(RtuReply(slave, request));
            Assert.Equal(SOLRELIOConstant.StatusResponseMsgID, status.MessageID);
            Assert.Equal(new byte[] { 0xA7, 0x3C, 0xF2, 0x19 }, new[] { status.UNLOCK_KEY_1, status.UNLOCK_KEY_2, status.UNLOCK_KEY_3, status.UNLOCK_KEY_4 });
            Assert.Equal(0x1234, status.PartID);
            Assert.Equal(status.frameCRC, status.ComputedCRC);

            // Load block (message 5) -> load block reply (message 6) with the next address.
            byte[] block = Enumerable.Range(0, 16).Select(i => (byte)i).ToArray();
            request = messageBuilder.BuildMessage(builder.BuildFrameForCCMFWDLoadBlock(1, SOLRELIOConstant.LoadBlockCommand, block, 0x100, false, true));
            ModbusFrame loaded = parser.ParseFC100(RtuReply(slave, request));
            Assert.Equal(SOLRELIOConstant.LoadBlockResponseMsgID, loaded.MessageID);
            Assert.Equal(0x100, loaded.PreviousAddress);
            Assert.Equal(0x110, loaded.NextLoadBlockAddress);
            Assert.Equal(0, loaded.LoadBlockStatus);
            Assert.Equal(loaded.frameCRC, loaded.ComputedCRC);
            Assert.Equal(15, slave.Firmware[0x10F]);
        }

        [Fact]
        public void RdmSlaveExceptionFrameIsParsedWhole()
        {
            // The host as RDM slave reads an error frame (function code 0xFF, one code byte, CRC).
            Type type = typeof(PRINENOR.Modbus.VAModbusSlaveFrameStateMap).Assembly.GetType("PRINENOR.Modbus.VAModbusSlaveChannelMaster");
            object channel = Activator.CreateInstance(type);
            System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;
            byte[] frame = { 0x00, 0xFF, 0x02, 0, 0 };
            int crc = ModbusHelper.ModbusComputeRTUCRC(frame, 0, 3);
            frame[3] = (byte)(crc >> 8);
            frame[4] = (byte)crc;
            Array.Copy(frame, (byte[])typeof(ModbusChannelBase).GetField("_DataBuffer", flags).GetValue(channel), frame.Length);
            typeof(ModbusChannelBase).GetField("_CurrentPosition", flags).SetValue(channel, frame.Length);

            object status;
            do
            {
                status = type.GetMethod("ProcessIncomingData", flags).Invoke(channel, null);
            } while (status.ToString() == "UnknownBytesSkipped");

            Assert.Equal("CompleteFrame", status.ToString());
            PRINENOR.Modbus.Slave.VAModbusSlaveFrame parsed = (PRINENOR.Modbus.Slave.VAModbusSlaveFrame)type.GetField("_SlaveResponseFrame", flags).GetValue(channel);
            Assert.True(parsed.IsErrorFrame);
            Assert.Equal(new byte[] { 0x02 }, parsed.Data);
            // Any code with the exception bit gets the same steps.
            System.Collections.Generic.IEnumerator<PRINENOR.Modbus.VAModbusSlaveFrameState> states = PRINENOR.Modbus.VAModbusSlaveFrameStateMap.GetEnumerator(0xC5);
            Assert.True(states.MoveNext());
            Assert.Equal(PRINENOR.Modbus.VAModbusSlaveFrameState.Data, states.Current);
        }

        [Fact]
        public void DisposingAnotherStateMapKeepsTheSharedOne()
        {
            using (new PRINENOR.Modbus.VAModbusSlaveFrameStateMap())
            {
            }
            System.Collections.Generic.IEnumerator<PRINENOR.Modbus.VAModbusSlaveFrameState> states = PRINENOR.Modbus.VAModbusSlaveFrameStateMap.GetEnumerator(PRINENOR.Modbus.VAModbusSlaveFunctionCodes.StandardMapFunctionCode);
            Assert.True(states.MoveNext());
            Assert.Equal(PRINENOR.Modbus.VAModbusSlaveFrameState.Data, states.Current);
        }

        /// <summary>
        /// The stand-in's RTU reply (with CRC) to an RTU request.
        /// </summary>
        private static byte[] RtuReply(ModbusSlave slave, byte[] request)
        {
            byte[] answer = slave.Answer(request.Take(request.Length - 2).ToArray());
            int crc = ModbusSlave.Crc16(answer, 0, answer.Length);
            return answer.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }
    }
}
