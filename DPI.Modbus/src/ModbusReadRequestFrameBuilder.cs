using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SOLRELIO.Modbus
{
    internal class ModbusReadRequestFrameBuilder : FrameBuilderBase, IModbusReadRequestFrameBuilder
    {
        #region -- constructor --

        public ModbusReadRequestFrameBuilder(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion // constructor

        #region -- build frame --

        /// <summary>
        /// Build the modbus frame to request data.
        /// </summary>
        /// <param name="address">The slave address to route the modbus request to.</param>
        /// <param name="item">The item to map to the modbus frame.</param>
        /// <returns>Returns the modbus frame filled with modbus location and count information.</returns>
        public ModbusFrame BuildFrame(int address, ModbusItem item)
        {
            Util.Guard.ArgumentNotNull(item, "item");
            var itemCollection = new ModbusItemCollection();
            itemCollection.Add(item);

            return BuildFrame(address, itemCollection);
        }

        /// <summary>
        /// Build the modbus frame to request data.
        /// </summary>
        /// <param name="address">The slave address to route the modbus request to.</param>
        /// <param name="itemCollection">The items to map to the modbus frame.</param>
        /// <returns>Returns the modbus frame filled with modbus location and count information.</returns>
        public ModbusFrame BuildFrame(int address, ModbusItemCollection itemCollection)
        {
            // Every field is taken from the first item; the other items only add to the count or
            // record length.
            Util.Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            var frame = new ModbusFrame();
            var firstItem = itemCollection[0];

            if (firstItem.Tag.LocationType == LocationType.FileBlock) // dealing with a Config message file.
            {
                frame.SlaveAddress = (byte)address;
                frame.FunctionCode = _LocationReadFunctionCodeMap[firstItem.Tag.LocationType];
                // File block reads use a fixed byte length of 7 and reference type 6.
                frame.ByteLength = 7;
                frame.ReferenceType = 6; // always 6 for file block reads.
                frame.FileNumber = firstItem.Tag.FileNumber;
                frame.StartRecordNumber = firstItem.Tag.RecordNumber;
                // Record length is the sum over all items, so the items are taken as consecutive
                // records from the start record.
                frame.RecordLength = itemCollection.Sum(item => item.Tag.RecordLength);
            }
            else
            {
                frame.Quantity = 0; // don't care.
                frame.SlaveAddress = (byte)address;
                frame.FunctionCode = _LocationReadFunctionCodeMap[firstItem.Tag.LocationType];
                // Only the low 16 bits of the tag address are kept.
                frame.Address = (short)(firstItem.Tag.Address & 0xffff);

                foreach (var item in itemCollection)
                {
                    // Tag length is in bytes; rounding up to whole 16-bit registers, e.g. length 3
                    // gives 2 registers.
                    frame.Quantity += (short) ((item.Tag.Length + 1) / 2);
                }
            }
            return frame;
        }

        /// <summary>
        /// Build the modbus frame to write data.
        /// </summary>
        /// <param name="address">The slave address to route the modbus request to.</param>
        /// <param name="itemCollection">The items with values to map to the modbus frame.</param>
        /// <returns>Returns the modbus frame filled with modbus location, count and data information.</returns>
        public ModbusFrame BuildFrame(int address, ModbusItemValueCollection itemCollection)
        {
            // A single item is sent through the one-item write overload instead of a
            // multiple-write frame.
            if (itemCollection.Count == 1)
            {
                using (var writeFrameBuilder = new ModbusWriteRequestFrameBuilder(_DataSource))
                {
                    return writeFrameBuilder.BuildFrame(address, itemCollection.FirstOrDefault());
                }
            }
            // Count is read above before this null check, so a null collection fails there first.
            Util.Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            var frame = new ModbusFrame();
            var firstItem = itemCollection.FirstOrDefault();

            frame.Quantity = 0; // don't care.
            frame.SlaveAddress = (byte)address;
            frame.Address = (short)(firstItem.Tag.Address & 0xffff);
            var stream = new MemoryStream();

            // The first item's location type chooses registers or coils for the whole collection.
            if (firstItem.Tag.LocationType == LocationType.HoldingRegister)
            {
                frame.FunctionCode = ModbusConstants.PresetMultipleHoldingRegisterFC;
                foreach (var item in itemCollection)
                {
                    frame.Quantity += (short) ((item.Tag.Length + 1) / 2);
                    _DataSource.GetHostToDeviceConvertor(item.Tag.DataType).Convert(item, ref stream);
                }
            }
            else
            {
                frame.FunctionCode = ModbusConstants.ForceMultipleCoilsFC;
                // One bit per coil, rounded up to whole bytes: 10 coils give 2 bytes.
                var colCount = (short)(itemCollection.Count / 8);
                if (itemCollection.Count % 8 != 0) colCount++;
                frame.Quantity = (short)itemCollection.Count;
                var buffer = new byte[colCount];
                var bitArray = new BitArray(itemCollection.Count, false);
                for (var i = 0; i < itemCollection.Count; i++)
                {
                    var conVal = Convert.ToInt32(itemCollection[i].Value);
                    // Any non-zero value sets the coil on.
                    bitArray.Set(i, Convert.ToBoolean(conVal));
                }

                // BitArray.CopyTo puts item 0 in the lowest bit of byte 0, the bit order Modbus
                // uses for coils.
                bitArray.CopyTo(buffer, 0);
                stream.Write(buffer, 0, buffer.Length);
            }

            frame.Data = stream.ToArray();
            // DataCount is one byte, so data over 255 bytes wraps.
            frame.DataCount = (byte)stream.Length;
            return frame;
        }

        #endregion // build frame

    }
}
