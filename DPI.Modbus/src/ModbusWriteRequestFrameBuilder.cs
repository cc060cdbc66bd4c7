using System;
using System.IO;
using System.Linq;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds the write frames: single and multiple coils and registers, raw register blocks and
    /// the function code 100 frames of the CCM firmware download.
    /// </summary>
    internal class ModbusWriteRequestFrameBuilder : FrameBuilderBase, IModbusWriteRequestFrameBuilder
    {
        private ModbusReadRequestFrameBuilder _MultipleWriteFrameBuilder;

        public ModbusWriteRequestFrameBuilder(IModbusDataSource dataSource)
            : base(dataSource)
        {
            // Multi-item writes are delegated to this builder, which this class owns and disposes.
            _MultipleWriteFrameBuilder = new ModbusReadRequestFrameBuilder(dataSource);
        }

        /// <summary>
        /// Builds the write frame of one item. A value longer than one register goes out as a
        /// multiple write (15 or 16).
        /// </summary>
        public ModbusFrame BuildFrame(int address, ModbusItemValue item)
        {
            Util.Guard.ArgumentNotNull(item, "item");
            // Only coils and holding registers are written; any other location is read-only.
            if (!_LocationWriteFunctionCodeMap.ContainsKey(item.Tag.LocationType))
            {
                throw new SOLRELIO.Definitions.ConfigurationException(StatusCode.BadNotWritable.Code, string.Format("{0} is read-only ({1})", item.Tag.Name, item.Tag.LocationType));
            }
            var frame = new ModbusFrame();
            // The slave address is truncated to one byte, so 256 becomes 0.
            frame.SlaveAddress = (byte)address;
            frame.FunctionCode = _LocationWriteFunctionCodeMap[item.Tag.LocationType];
            // Only the low 16 bits of the tag address are kept. The short cast keeps the bit
            // pattern, so 40001 is stored as 0x9C41 (negative as a short).
            frame.Address = (short)(item.Tag.Address & 0xffff);
            // Tag length is in bytes, rounded up to whole registers.
            frame.Quantity = (short)((item.Tag.Length + 1) / 2);
            // For example, a 4-byte tag gives (4 + 1) / 2 = 2 registers and switches to a multiple
            // write. A 1-byte tag gives 1 and keeps the single write code.
            if (frame.Quantity > 1)
            {
                frame.FunctionCode = item.Tag.LocationType == LocationType.HoldingRegister
                    ? ModbusConstants.PresetMultipleHoldingRegisterFC
                    : ModbusConstants.ForceMultipleCoilsFC;
            }

            var stream = new MemoryStream();
            _DataSource.GetHostToDeviceConvertor(item.Tag.HostToDeviceConverter).Convert(item, ref stream);
            frame.Data = stream.ToArray();
            // DataCount is one byte, so converted data longer than 255 bytes wraps the count.
            frame.DataCount = (byte)stream.Length;
            return frame;
        }

        /// <summary>
        /// Builds one write frame for the items: a single item as above; several consecutive items
        /// as the multiple write frame (15 or 16) that ModbusReadRequestFrameBuilder builds.
        /// </summary>
        public ModbusFrame BuildFrame(int address, ModbusItemValueCollection itemCollection)
        {
            Util.Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            // One item takes the single-item path, so its own length still decides between single
            // and multiple write codes.
            if (itemCollection.Count == 1)
            {
                return BuildFrame(address, itemCollection.FirstOrDefault());
            }
            return _MultipleWriteFrameBuilder.BuildFrame(address, itemCollection);
        }

        /// <summary>
        /// Builds a write multiple registers frame (16) from raw register values, one register
        /// (high byte first) per value.
        /// </summary>
        public ModbusFrame BuildFrame(byte address, Int16 registerAddress, byte numOfReg, int[] ModbusData)
        {
            var frame = new ModbusFrame();
            frame.SlaveAddress = address;
            frame.FunctionCode = ModbusConstants.PresetMultipleHoldingRegisterFC;
            frame.Address = registerAddress;
            // numOfReg is a byte, so one frame carries at most 255 registers.
            frame.Quantity = numOfReg;
            var stream = new MemoryStream();
            // ModbusData needs at least numOfReg entries. Bits above the low 16 of each value are
            // dropped: 0x12345 goes out as 0x23 0x45.
            for (int i = 0; i < numOfReg; i++)
            {
                stream.WriteByte((byte)((ModbusData[i] >> 8) & 0xFF));
                stream.WriteByte((byte)(ModbusData[i] & 0xFF));
            }
            frame.Data = stream.ToArray();
            frame.DataCount = (byte)stream.Length;
            return frame;
        }

        /// <summary>
        /// Builds a function code 100 frame with the unlock key, the message id (1 status request,
        /// 3 start program) and the program type.
        /// </summary>
        public ModbusFrame BuildFrameForCCMFWD(int address, int RequestMsgId, int ProgramType)
        {
            var frame = NewCCMFrame(address, RequestMsgId);
            // The packet timeout is only sent with message id 1.
            frame.PacketTimeout = SOLRELIOConstant.PacketTimeout;
            frame.ProgramType = ProgramType;
            return frame;
        }

        /// <summary>
        /// Builds a function code 100 load block frame (message id 5): block CRC, next address,
        /// dummy operation flag, upgrade operation, length and the block itself.
        /// </summary>
        public ModbusFrame BuildFrameForCCMFWDLoadBlock(int address, int RequestMsgId, byte[] loadblock, int nextAddress, bool dummyoperation, bool Upgrade)
        {
            var frame = NewCCMFrame(address, RequestMsgId);
            // A null block is sent as an empty one, with length 0 and a CRC over zero bytes.
            frame.Payload = loadblock ?? new byte[0];
            frame.Length = frame.Payload.Length;
            // The block CRC covers the whole payload, so Length and BlockCRC always describe the
            // same bytes.
            frame.BlockCRC = ModbusHelper.ModbusComputeRTUCRC(frame.Payload, 0, frame.Payload.Length);
            frame.NextAddress = nextAddress;
            frame.DummyOperation = dummyoperation;
            frame.UpgradeOperation = Upgrade ? 1 : 0;
            return frame;
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && _MultipleWriteFrameBuilder != null)
            {
                _MultipleWriteFrameBuilder.Dispose();
                _MultipleWriteFrameBuilder = null;
            }
            base.Dispose(isDisposable);
        }

        private static ModbusFrame NewCCMFrame(int address, int requestMsgId)
        {
            var frame = new ModbusFrame();
            frame.SlaveAddress = (byte)address;
            frame.FunctionCode = SOLRELIOConstant.CCMFunctionCode;
            frame.UNLOCK_KEY_1 = (byte)UnlockKey.UnlockKey1;
            frame.UNLOCK_KEY_2 = (byte)UnlockKey.UnlockKey2;
            frame.UNLOCK_KEY_3 = (byte)UnlockKey.UnlockKey3;
            frame.UNLOCK_KEY_4 = (byte)UnlockKey.UnlockKey4;
            frame.MessageID = (byte)requestMsgId;
            return frame;
        }
    }
}
