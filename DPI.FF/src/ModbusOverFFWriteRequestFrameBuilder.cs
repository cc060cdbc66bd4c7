namespace SOLRELIO.FF
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Util;

    /// <summary>
    /// This class is responsible for building Modbus over FF write request frame.
    /// </summary>
    internal class ModbusOverFFWriteRequestFrameBuilder : FrameBuilderBase, IModbusOverFFWriteRequestFrameBuilder
    {
        #region Construction
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusOverFFWriteRequestFrameBuilder"/> class.
        /// </summary>
        /// <param name="dataSource">FieldBus datasource.</param>
        public ModbusOverFFWriteRequestFrameBuilder(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Builds the modbus over FF write request frame. 
        /// </summary>
        /// <param name="address">Device address</param>
        /// <param name="item">ModbusOverFFItemValue containing the tag and the value to write</param>
        /// <returns>Modbus request frame.</returns>
        public ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItemValue item)
        {
            // A null item throws from the guard; a null tag is handled below by returning an empty
            // frame.
            Guard.ArgumentNotNull(item, "item");

            ModbusOverFFFrame oFFFrame = new ModbusOverFFFrame();
            
            // A null tag returns an empty frame rather than throwing, so callers get default field
            // values.
            if (item.Tag == null)
            {
                Log.Debug("ModbusOverFFWriteRequestFrameBuilder :: BuildFrame : modbusoverffitemvalue tag is null.");
                return oFFFrame;
            }

            // Any exception below is logged and rethrown, so the caller never receives a
            // partly filled frame from it.
            try
            {
                // The cast keeps only the low 8 bits of the address; 257 becomes 1.
                oFFFrame.SlaveAddress = (byte)address;
                // This single-write code is replaced below when the tag needs more than one
                // register.
                oFFFrame.FunctionCode = _LocationWriteFunctionCodeMap[item.Tag.LocationType];
                // Only the low 16 bits are kept, so 0x1FFFF becomes 0xFFFF, which reads as -1 in a
                // short with the same bit pattern.
                oFFFrame.Address = (short)(item.Tag.Address & 0xFFFF);

                // To do this we divide total byte length by 2 giving one number and then check if there is 
                // any remainder.
                // If there is remainder we will add 1 byte giving a total registers(each 2 bytes long)
                // that can contain this tag.
                // If there is no remainder we already have enough register count.
                oFFFrame.Quantity = (short)((item.Tag.Length / 2) + (item.Tag.Length % 2));

                // A value spanning more than one register switches to a multiple-write function
                // code. Holding registers use write multiple registers and every other location
                // type uses write multiple coils. Example: a 4-byte holding register tag gives
                // Quantity 2 and becomes a write multiple registers request.
                if (oFFFrame.Quantity > 1)
                {
                    oFFFrame.FunctionCode = item.Tag.LocationType == LocationType.HoldingRegister ? (byte)ModbusOverFFFrame.WriteFunctionCode.WriteMultipleRegisters : (byte)ModbusOverFFFrame.WriteFunctionCode.WriteMultipleCoils;
                }

                // Read data
                if (_DataSource == null)
                {
                    // Returning here leaves Data and DataCount unset even though the address and
                    // function code are filled in.
                    Log.Debug("ModbusOverFFWriteRequestFrameBuilder :: BuildFrame : failed to load datasource");
                    return oFFFrame;
                }

                // Get data converter
                IHostToDeviceConverter convertor = _DataSource.GetHostToDeviceConvertor(item.Tag.DataType);

                // Convert value to byte array
                MemoryStream memoryStream = new MemoryStream();
                // The stream is passed by ref, so the converter may replace it. The bytes are
                // therefore taken from memoryStream only after the call.
                convertor.Convert(item, ref memoryStream);

                // Get data as byte array
                oFFFrame.Data = memoryStream.ToArray();
                // DataCount keeps only the low 8 bits of the payload length.
                oFFFrame.DataCount = (byte)memoryStream.Length;
            }
            catch (Exception ex)
            {
                Log.ErrorException("Error while writing", ex);
                throw;
            }

            return oFFFrame;
        }

        /// <summary>
        /// This method is responsible for building the write request frame for modbus over FF.
        /// </summary>
        /// <param name="address">Device address</param>
        /// <param name="itemCollection">A collection of ModbusOverFFItems.</param>
        /// <returns>
        /// Returns ModbusOverFFFrame
        /// </returns>
        public ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItemValueCollection itemCollection)
        {
            // A null or empty collection throws here, so the first item below is never null.
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");

            ModbusOverFFFrame oFFFrame = new ModbusOverFFFrame();
            // The guard above ensures an element exists. This first item sets the start address
            // and chooses the register or coil path for the whole collection.
            ModbusOverFFItemValue item = itemCollection.FirstOrDefault();
            // Starts at zero so the register path can add to it; the coil path overwrites it.
            oFFFrame.Quantity = 0;
            oFFFrame.SlaveAddress = (byte)address;
            oFFFrame.Address = (short)(item.Tag.Address & 0xFFFF);
            // One stream is shared by all items, so each converter must append after the bytes
            // already written rather than reset it.
            MemoryStream memoryStream = new MemoryStream();

            // Each item adds its register count and appends its converted bytes in collection
            // order. The items must therefore be contiguous and ordered by address to match the
            // single start address.
            if (item.Tag.LocationType == LocationType.HoldingRegister)
            {
                // The values of all items follow one another, so they go out as one write multiple
                // registers request.
                oFFFrame.FunctionCode = (byte)ModbusOverFFFrame.WriteFunctionCode.WriteMultipleRegisters;

                // Once the first item is a holding register, every item goes down the register
                // path here, whatever its own LocationType.
                foreach (ModbusOverFFItemValue mboffItem in itemCollection)
                {
                    // To do this we divide total byte length by 2 giving one number and then check if there is
                    // any remainder.
                    // If there is remainder we will add 1 byte giving a total registers(each 2 bytes long)
                    // that can contain this tag.
                    // If there is no remainder we already have enough register count.
                    short registerCount = (short)((mboffItem.Tag.Length / 2) + (mboffItem.Tag.Length % 2));

                    // Example: items with Length 4, 3 and 2 add 2, 2 and 1 registers, so Quantity
                    // becomes 5.
                    oFFFrame.Quantity += registerCount;

                    // Get data converter
                    IHostToDeviceConverter convertor = _DataSource.GetHostToDeviceConvertor(mboffItem.Tag.DataType);

                    // Convert value to byte array
                    convertor.Convert(mboffItem, ref memoryStream);
                }
            }
            else
            {
                // Every non-holding-register location is written as coils, one bit per item,
                // whatever each tag's Length is.
                oFFFrame.FunctionCode = (byte)ModbusOverFFFrame.WriteFunctionCode.WriteMultipleCoils;
                // The byte count rounds up to whole bytes: 10 items give 10 / 8 = 1, plus 1 for
                // the remainder, so 2 bytes.
                short byteCount = (short)(itemCollection.Count / 8);
                if (itemCollection.Count % 8 != 0)
                {
                    byteCount++;
                }

                // For coils, Quantity counts bits, not registers.
                oFFFrame.Quantity = (short)itemCollection.Count;
                // The buffer starts zero-filled, so unused high bits stay clear: 10 items leave
                // the top 6 bits of the second byte at 0.
                byte[] buffer = new byte[byteCount];

                BitArray bitArray = new BitArray(itemCollection.Count, false);

                for (int i = 0; i < itemCollection.Count; i++)
                {
                    // Any non-zero number sets the bit. A value that cannot be converted to Int32
                    // throws, and nothing in this method catches it.
                    int value = Convert.ToInt32(itemCollection[i].Value);
                    bitArray.Set(i, Convert.ToBoolean(value));
                }

                // BitArray.CopyTo puts item 0 in the least significant bit of the first byte.
                // Example: values 1, 0, 1 give 0x05.
                bitArray.CopyTo(buffer, 0);
                memoryStream.Write(buffer, 0, buffer.Length);
            }

            // Data holds the converters' bytes on the register path and the packed coil bits on
            // the coil path.
            oFFFrame.Data = memoryStream.ToArray();
            // DataCount keeps only the low 8 bits of the payload length.
            oFFFrame.DataCount = (byte)memoryStream.Length;

            return oFFFrame;
        }
        #endregion
    }
}
