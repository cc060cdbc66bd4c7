using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Builds the write frames: single and multiple coils and registers, raw register blocks and
    /// the function code 100 frames of the CCM firmware download.
    /// </summary>
    internal class ModbusWriteRequestFrameBuilder : FrameBuilderBase, IModbusWriteRequestFrameBuilder
    {
        public ModbusWriteRequestFrameBuilder(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Builds the write frame of one item. A value longer than one register goes out as a
        /// multiple write (15 or 16).
        /// </summary>
        public ModbusFrame BuildFrame(int address, ModbusItemValue item)
        {
            Util.Guard.ArgumentNotNull(item, "item");
            var frame = new ModbusFrame();
            frame.SlaveAddress = (byte)address;
            frame.FunctionCode = _LocationWriteFunctionCodeMap[item.Tag.LocationType];
            frame.Address = (short)(item.Tag.Address & 0xffff);
            // Tag length is in bytes, rounded up to whole registers.
            frame.Quantity = (short)((item.Tag.Length + 1) / 2);
            if (frame.Quantity > 1)
            {
                frame.FunctionCode = item.Tag.LocationType == LocationType.HoldingRegister
                    ? ModbusConstants.PresetMultipleHoldingRegisterFC
                    : ModbusConstants.ForceMultipleCoilsFC;
            }

            var stream = new MemoryStream();
            _DataSource.GetHostToDeviceConvertor(item.Tag.HostToDeviceConverter).Convert(item, ref stream);
            frame.Data = stream.ToArray();
            frame.DataCount = (byte)stream.Length;
            return frame;
        }

        /// <summary>
        /// Builds one write frame for consecutive items: registers (16) when the first item is a
        /// holding register, else coils (15).
        /// </summary>
        public ModbusFrame BuildFrame(int address, ModbusItemValueCollection itemCollection)
        {
            Util.Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            if (itemCollection.Count == 1)
            {
                return BuildFrame(address, itemCollection.FirstOrDefault());
            }

            var frame = new ModbusFrame();
            var firstItem = itemCollection.FirstOrDefault();
            frame.Quantity = 0;
            frame.SlaveAddress = (byte)address;
            frame.Address = (short)(firstItem.Tag.Address & 0xffff);
            var stream = new MemoryStream();

            if (firstItem.Tag.LocationType == LocationType.HoldingRegister)
            {
                frame.FunctionCode = ModbusConstants.PresetMultipleHoldingRegisterFC;
                foreach (var item in itemCollection)
                {
                    frame.Quantity += (short)((item.Tag.Length + 1) / 2);
                    _DataSource.GetHostToDeviceConvertor(item.Tag.HostToDeviceConverter).Convert(item, ref stream);
                }
            }
            else
            {
                frame.FunctionCode = ModbusConstants.ForceMultipleCoilsFC;
                // One bit per coil, rounded up to whole bytes.
                var byteCount = itemCollection.Count / 8;
                if (itemCollection.Count % 8 != 0) byteCount++;
                frame.Quantity = (short)itemCollection.Count;
                var buffer = new byte[byteCount];
                var bitArray = new BitArray(itemCollection.Count, false);
                for (var i = 0; i < itemCollection.Count; i++)
                {
                    bitArray.Set(i, Convert.ToBoolean(Convert.ToInt32(itemCollection[i].Value)));
                }
                bitArray.CopyTo(buffer, 0);
                stream.Write(buffer, 0, buffer.Length);
            }

            frame.Data = stream.ToArray();
            frame.DataCount = (byte)stream.Length;
            return frame;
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
            frame.Quantity = numOfReg;
            var stream = new MemoryStream();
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
            frame.Payload = loadblock ?? new byte[0];
            frame.Length = frame.Payload.Length;
            frame.BlockCRC = ModbusHelper.ModbusComputeRTUCRC(frame.Payload, 0, frame.Payload.Length);
            frame.NextAddress = nextAddress;
            frame.DummyOperation = dummyoperation;
            frame.UpgradeOperation = Upgrade ? 1 : 0;
            return frame;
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
