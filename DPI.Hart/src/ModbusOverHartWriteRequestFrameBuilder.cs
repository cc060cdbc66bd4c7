/*
 * Builds Modbus write request frames from items that carry values. A single item gets the write
 * function code mapped from its location type, switched to the multiple-write code when it spans
 * more than one register, and its value is encoded by the host-to-device converter chosen for its
 * tag's data type. A collection of several items becomes one multiple-write frame starting at the
 * first item's address: holding-register items are encoded one after another, while any other
 * location type packs each item's value into one coil bit.
 */
namespace SOLRELIO.HART
{
    using System;
    using SOLRELIO.Configuration;
    using SOLRELIO.Util;
    using System.Collections;
    using System.IO;
    using System.Linq;
    internal class ModbusOverHartWriteRequestFrameBuilder : FrameBuilderBase, IModbusOverHartWriteRequestFrameBuilder
    {
        public ModbusOverHartWriteRequestFrameBuilder(IHartDataSource dataSource) 
            : base(dataSource)
        {
        }

        public ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItemValue item)
        {
            Guard.ArgumentNotNull(item, "item");
            var modbusFrame = new ModbusOverHartFrame();
            try
            {
                modbusFrame.SlaveAddress = (byte)address;
                modbusFrame.FunctionCode = _LocationWriteFunctionCodeMap[item.Tag.LocationType];
                modbusFrame.Address = (short)(item.Tag.Address & 0xffff);
                // Length is halved and rounded up to a register count; Length 4 gives 2, which
                // then selects a multiple-write function code below.
                modbusFrame.Quantity = (short)((item.Tag.Length + 1) / 2);

                // Datatype length greater than 1 , need to change function code.
                if (modbusFrame.Quantity > 1)
                {
                    modbusFrame.FunctionCode = item.Tag.LocationType == LocationType.HoldingRegister ? ModbusFunctionCode.WriteMultipleRegisters : ModbusFunctionCode.WriteMultipleCoils;
                }
                // The tag's DataType picks the converter, so the tag must be an ElementDefinition;
                // a failed cast lands in the catch below.
                IHostToDeviceConverter hostToPLCCOnvertor = _DataSource.GetHostToDeviceConvertor(((ElementDefinition)item.Tag).DataType);
                MemoryStream stream = new MemoryStream();
                hostToPLCCOnvertor.Convert(item, ref stream);

                modbusFrame.Data = stream.ToArray();
                modbusFrame.DataCount = (byte)stream.Length;
            }
            catch (Exception ex)
            {
                // Any failure is logged and rethrown, so callers never receive a partly filled
                // frame.
                Log.ErrorException("Error while writing", ex);
                throw;
            }

            return modbusFrame;
        }

        public ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItemValueCollection itemCollection)
        {
            // A one-item collection goes through the single-item overload, so it can still use a
            // single-write function code.
            if (itemCollection.Count == 1)
            {
                return this.BuildFrame(address, itemCollection.FirstOrDefault());
            }

            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            var modbusFrame = new ModbusOverHartFrame();
            var first = itemCollection.FirstOrDefault();
            modbusFrame.Quantity = 0;
            modbusFrame.SlaveAddress = (byte)address;
            // Only the first item's address is used, so the items are written back to back, in
            // collection order, from that address.
            modbusFrame.Address = (short)(first.Tag.Address & 0xffff);

            MemoryStream dataStream = new MemoryStream();
            if (first.Tag.LocationType == LocationType.HoldingRegister)
            {
                modbusFrame.FunctionCode = ModbusFunctionCode.WriteMultipleRegisters;
                foreach (ModbusOverHartItemValue item in itemCollection)
                {
                    modbusFrame.Quantity = (short)(modbusFrame.Quantity + ((item.Tag.Length + 1) / 2));
                    IHostToDeviceConverter hostToPLCCOnvertor = _DataSource.GetHostToDeviceConvertor(((ElementDefinition)item.Tag).DataType);
                    hostToPLCCOnvertor.Convert(item, ref dataStream);
                }
            }
            else
            {
                modbusFrame.FunctionCode = ModbusFunctionCode.WriteMultipleCoils;
                // Coils pack eight to a byte, rounded up: 10 items give 1 full byte plus 1 for the
                // remaining 2 bits, so 2 bytes.
                short byteCount = (short)(itemCollection.Count / 8);
                if ((itemCollection.Count % 8) != 0)
                    byteCount++;

                modbusFrame.Quantity = (short)itemCollection.Count;
                byte[] coilOrInputState = new byte[byteCount];

                var bitArray = new BitArray(itemCollection.Count, false);
                for (int i = 0; i < itemCollection.Count; i++)
                {
                    ModbusOverHartItemValue item = itemCollection[i];
                    // Any nonzero value sets the coil and zero clears it.
                    int temp = Convert.ToInt32(item.Value);
                    bitArray.Set(i, Convert.ToBoolean(temp));
                }

                // BitArray.CopyTo puts item i into byte i/8 at bit i%8, lowest bit first, which is
                // the Modbus coil packing order.
                bitArray.CopyTo(coilOrInputState, 0);
                dataStream.Write(coilOrInputState, 0, coilOrInputState.Length);
            }

            modbusFrame.Data = dataStream.ToArray();
            modbusFrame.DataCount = (byte)dataStream.Length;
            return modbusFrame;
        }
    }
}
