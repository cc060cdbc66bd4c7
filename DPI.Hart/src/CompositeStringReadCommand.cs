namespace SOLRELIO.HART
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.Definitions;
    using SOLRELIO.Network;

    /// <summary>
    /// The Class CompositeStringReadCommand defines different methods and operations for reading composite string type modbus over hart items.
    /// </summary>
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        /// The Lower Byte Index
        /// </summary>
        private const int LowerByteIndex = 0;

        /// <summary>
        /// The Upper Byte Index
        /// </summary>
        private const int UpperByteIndex = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeStringReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source</param>
        public CompositeStringReadCommand(IHartDataSource dataSource) : base(dataSource)
        { 
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeStringReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="commandDefinition">The command definition.</param>
        /// <param name="hartDeviceConfiguration">The modbus device configuration.</param>
        /// <param name="channel">The channel.</param>
        public CompositeStringReadCommand(
            IDataSource dataSource,
            ModbusOverHartCommandDefinition commandDefinition,
            IHartDeviceConfiguration hartDeviceConfiguration,
            IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// Sets composite child item data to Bit Item Definition.
        /// </summary>
        /// <param name="bitItemDefinition">Bit Item Definition.</param>
        /// <param name="itemValueResult">Item Value Result of bit item modbus data item</param>
        protected override void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ItemValueResult itemValueResult)
        {
            // Data holds a byte array here instead of the BitArray the integer read stores. Only
            // the overridden GetCompositeDataItemValueResult reads it back.
            byte[] valueArray = SwapItemValueResult(itemValueResult);
            byte[] array = null;
            if (valueArray == null)
            {
                // Null Data marks this child as unread. GetCompositeDataItemValueResult turns Bad
                // at the first child with null Data and stops joining there.
                bitItemDefinition.Data = array;
                Log.Error(string.Format("CompositeStringReadCommand::SetCompositeChildItemData: Failed to read register {0} ", bitItemDefinition.Register));
            }
            else
            {
                // Length sets the child's byte count. A Length of zero gives an empty array and
                // copies nothing.
                array = new byte[bitItemDefinition.Length];
                // Here Index names a byte, not a bit: 0 selects offset 0 of the reversed register
                // bytes, and any other value selects offset 1. Example: register bytes {0x41,
                // 0x42} reverse to {0x42, 0x41}, so Index 0, Length 1 gives {0x42} and Index 1,
                // Length 1 gives {0x41}. Offset plus Length must fit the register, so Length 2
                // needs Index 0 on a two-byte register, or BlockCopy throws ArgumentException.
                int index = bitItemDefinition.Index == CompositeStringReadCommand.LowerByteIndex ? CompositeStringReadCommand.LowerByteIndex : CompositeStringReadCommand.UpperByteIndex;
                Buffer.BlockCopy(valueArray, index, array, CompositeStringReadCommand.LowerByteIndex, bitItemDefinition.Length);
                bitItemDefinition.Data = array;
            }
        }

        /// <summary>
        /// Swaps the byte array of an Item
        /// </summary>
        /// <param name="itemValueResult">The itemValueResult.</param>
        /// <returns> byte array of Item</returns>
        protected byte[] SwapItemValueResult(ItemValueResult itemValueResult)
        {
            // Only byte array values can be used; any other value gives null, which the caller
            // treats as a failed register. The reversal builds a new array, so the read result
            // stays as it was.
            byte[] valueArray = itemValueResult.Value as byte[];
            if (valueArray == null)
            {
                return valueArray;
            }

            return valueArray.Reverse().ToArray();
        }

        /// <summary>
        /// Gets the composite data item value result.
        /// </summary>
        /// <param name="compositeIntDataItemDef">The composite integer data item definition.</param>
        /// <returns>The item value result</returns>
        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // Status starts Good, and only a child without Data in the loop below can lower it.
            // Timestamp is local time.
            ItemValueResult itemValueResult = new ItemValueResult
                                                  {
                                                      Timestamp = DateTime.Now,
                                                      TimestampSpecified = true,
                                                      QualitySpecified = false,
                                                      Name = compositeIntDataItemDef.Name,
                                                      StatusCode = StatusCode.Good.Code
                                                  };
            
            // Byte items are joined in definition order. At the first item without Data the result
            // turns Bad and the loop stops, but the value is still converted from the bytes
            // gathered so far, with zeros after them.
            int totalByteCount = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length);
            // The buffer is sized for every byte item, including those after a missing one, so the
            // converter always gets the full length.
            byte[] byteArray = new byte[totalByteCount];

            int byteCount = 0;
            foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (bitItemDefinition.Data != null)
                {
                    // Data must be a byte array at least Length bytes long, as
                    // SetCompositeChildItemData stores it.
                    Buffer.BlockCopy(bitItemDefinition.Data as byte[], CompositeStringReadCommand.LowerByteIndex, byteArray, byteCount, bitItemDefinition.Length);
                    byteCount += bitItemDefinition.Length;
                }
                else
                {
                    itemValueResult.StatusCode = StatusCode.Bad.Code;
                    break;
                }
            }

            // The base prefix calls the inherited GetHostValue, not the override below, so these
            // joined bytes skip the reversal the override applies.
            itemValueResult.Value = base.GetHostValue(byteArray, compositeIntDataItemDef.DeviceToHostConverter);
            return itemValueResult;
        }

        /// <summary>
        /// Writes the specified item to start address.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="itemResult">The item result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns> The status code</returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            // These are created before the try so the catch block has an itemResult to update.
            // GetModbusItemCollection assigns both out values again when it returns.
            itemResult = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.Bad.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);
            ModbusOverHartItemResult modbusItemResult = null;
            try
            {
                ModbusOverHartItemCollection modbusItemCollection = this.GetModbusItemCollection(itemToWrite, out itemResult, out diagnosticInfo);
                DiagnosticInfoCollection diagInfoCollection = null;
                ModbusOverHartItemValueResultCollection PredivedItemResult = null;
                
                // As in the integer write, the registers are read first so that bytes this item
                // does not own keep their device contents. A failed read stops the write and
                // returns the read status.
                statusCode = _HartDataSource.Read(context, modbusItemCollection, out PredivedItemResult, out diagInfoCollection);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    itemResult.StatusCode = statusCode.Code;
                    return statusCode;
                }

                // This holds one write value per distinct register, in the order the registers
                // first appear among the byte items.
                List<ModbusOverHartItemValue> modbusItemValueCollection = new List<ModbusOverHartItemValue>();
                string itemStringValue = Convert.ToString(itemToWrite.Value);
                // Both counters start at 0. stringIndex counts characters of the value, while
                // PredicvedArrayCount counts byte items.
                int PredicvedArrayCount = CompositeStringReadCommand.LowerByteIndex;
                int stringIndex = CompositeStringReadCommand.LowerByteIndex;
                // A definition of any other type gives null here, and the write ends as Bad.
                var compositeStringDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeStringCommandDefinition;

                if (compositeStringDef == null)
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: ModbusCompositeStringDataItemDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    itemResult.StatusCode = statusCode.Code;
                    return statusCode;
                }

                if (compositeStringDef.BitItemDefinitions == null)
                {
                    // This runs only when BitItemDefinitions is null, since the loop below
                    // iterates that list.
                    compositeStringDef.UpdateCompositeItemDefinitions();  
                }

                // The foreach casts each child to ByteItemDefinition, so a child of any other type
                // throws InvalidCastException, which the ConfigurationException handler does not
                // catch.
                foreach (ByteItemDefinition byteItemDefinition in compositeStringDef.BitItemDefinitions)
                {
                    var modbusItemDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(byteItemDefinition.Register);
                    // Matching on the register name finds the write value already made by an
                    // earlier byte item on the same register.
                    var modbusItemValue = modbusItemValueCollection.Where(I => I.Tag.Name == byteItemDefinition.Register).FirstOrDefault();

                    // The pre-read value is copied into the write value only the first time a
                    // register appears, so byte items that share a register build on one array.
                    if (modbusItemValue == null)
                    {
                        modbusItemValue = new ModbusOverHartItemValue(modbusItemDef);
                        modbusItemValueCollection.Add(modbusItemValue);
                       byte[] PredivedArray = null;
                        // This index follows byte item position, so the pre-read results must come
                        // in the same order as the byte item definitions.
                        if (PredivedItemResult[PredicvedArrayCount].Value is byte[])
                        {
                            PredivedArray = PredivedItemResult[PredicvedArrayCount].Value as byte[];
                        }
                        else
                        {
                            PredivedArray = new byte[byteItemDefinition.Length];
                            // A value that is not a byte array is taken as its ASCII text, cut
                            // short or zero-padded to the item's Length.
                            byte[] PredivedItemByteArray = Encoding.ASCII.GetBytes(PredivedItemResult[PredicvedArrayCount].Value.ToString());
                            Array.Copy(PredivedItemByteArray, PredivedArray, Math.Min(PredivedItemByteArray.Length, PredivedArray.Length));
                        }

                        if (PredivedArray != null)
                        {
                            //Reverse the predived array
                            modbusItemValue.Value = PredivedArray.Reverse().ToArray();
                        }
                    }

                    //// Creating a string from the Item value String.
                    byte[] stringArray = null;
                    if ((stringIndex) <= (itemStringValue.Length))  // Lesser and Equal is important to include null characters as well.
                    {
                        // Each byte item takes the next Length characters, or fewer at the end of
                        // the string. Example: "ABC" over three items of Length 2 gives "AB", then
                        // "C", then two spaces because index 4 is past the end. With "ABCD" the
                        // third item lands exactly at the end, Substring returns an empty string,
                        // and two spaces are used. UTF8 encodes a non-ASCII character as more than
                        // one byte.
                        int asciiStringLength = (itemStringValue.Length - stringIndex) >= byteItemDefinition.Length ? byteItemDefinition.Length : (itemStringValue.Length - stringIndex);
                        string tempAsciiString = itemStringValue.Substring(stringIndex, asciiStringLength);
                        if (string.IsNullOrEmpty(tempAsciiString))
                        {
                            tempAsciiString = "  ";
                        }

                        stringArray = Encoding.UTF8.GetBytes(tempAsciiString);
                    }
                    else
                    {
                        stringArray = Encoding.UTF8.GetBytes("  ");
                    }

                    if (stringArray == null || stringArray.Length == 0)
                    {
                        stringArray = Encoding.UTF8.GetBytes("  ");
                    }

                    // A later byte item on the same register reads back the converted value stored
                    // below, so this cast needs that value to still be a byte array.
                    var modbusItemValueArray = modbusItemValue.Value as byte[];
                    // A two-byte item replaces the whole register with the string bytes, cut
                    // short or zero-padded to two bytes. A
                    // single-byte item changes only its own byte of the pre-read value, at
                    // position 0 for Index 0 and position 1 otherwise, and uses only the first
                    // string byte.
                    if (byteItemDefinition.Length == 2)
                    {
                        modbusItemValueArray = new byte[byteItemDefinition.Length];
                        Array.Copy(stringArray, modbusItemValueArray, Math.Min(stringArray.Length, modbusItemValueArray.Length));
                    }
                    else if (stringArray != null)
                    {
                        int arrayCopyIndex = (byteItemDefinition.Index == LowerByteIndex) ? LowerByteIndex : UpperByteIndex;
                        // Example: a register pre-read as {0x41, 0x42} is held reversed as {0x42,
                        // 0x41}. An Index 1 item written with "Z" sets position 1, giving {0x42,
                        // 0x5A}, and GetHostValue then hands {0x5A, 0x42} to the converter.
                        modbusItemValueArray[arrayCopyIndex] = stringArray[LowerByteIndex];
                    }
                    
                    //Reverse Array and Set Value
                    modbusItemValue.Value = GetHostValue(modbusItemValueArray, compositeStringDef.HostToDeviceConverter);

                    // stringIndex advances by Length even when the string ran short, so later
                    // items also land past the end and are filled with spaces.
                    stringIndex += byteItemDefinition.Length;
                    // PredicvedArrayCount advances once per byte item, not once per register, so
                    // the pre-read results are indexed by byte item position. When two byte items
                    // share a register, the second still uses up a slot, and that slot is never
                    // read.
                    PredicvedArrayCount++;
                }

                // Reporting matches the integer write: one request and the first diagnostic entry
                // when continuous, otherwise the status and result of the first failing register,
                // or of the last one when all succeed.
                if (compositeStringDef.IsContinuous)
                {
                    //Writing as a collection
                    ModbusOverHartItemValueCollection itemValueCollection = new ModbusOverHartItemValueCollection();
                    ModbusOverHartItemResultCollection itemResultCollection = null;
                    foreach (var I in modbusItemValueCollection)
                    {
                        itemValueCollection.Add(I);
                    }
                    
                    statusCode = _HartDataSource.Write(context, itemValueCollection, out itemResultCollection, out diagInfoCollection);
                    itemResult.StatusCode = statusCode.Code;
                    diagnosticInfo = diagInfoCollection[0];
                }
                else
                {
                    //Writing Individually
                    foreach (var I in modbusItemValueCollection)
                    {
                        // Each register goes out in its own request. After the first failure no
                        // later register is written.
                        statusCode = _HartDataSource.Write(context, (ModbusOverHartItemValue)I, out modbusItemResult, out diagnosticInfo);
                        itemResult.StatusCode = modbusItemResult.StatusCode;
                        if (!StatusCode.IsGood(statusCode))
                            break;
                    }
                }

                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(string.Format("CompositeStringWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (ConfigurationException configException)
            {
                Log.ErrorException("Configuration Exception in Write:CompositeStringWriteCommand", configException);
                // statusCode is left as it was, so the return value is the last status assigned
                // before the exception, which can be the Good status of the pre-read, while
                // itemResult carries the exception's status.
                itemResult.StatusCode = configException.StatusCode;
                diagnosticInfo = configException.DiagnosticInfo;
            }

            return statusCode;
        }

        /// <summary>
        /// Gets the host value.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="deviceToHostConverter">The device to host converter.</param>
        /// <returns>The host value</returns>
        protected override object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            IDeviceToHostConverter convertor = _HartDataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            var tagItemValueResult = new ModbusOverHartItemValueResult();
            if (data != null)
            {
                // The bytes are reversed before conversion, undoing the per-register reversal made
                // when they were read or prepared for writing. With null data no conversion runs,
                // and the Value of a new, unconverted result is returned.
                MemoryStream dataStream = new MemoryStream(data.Reverse().ToArray());
                // Convert fills tagItemValueResult through ref, and only its Value is returned.
                convertor.Convert(dataStream, ref tagItemValueResult);
            }

            return tagItemValueResult.Value;
        }

        /// <summary>
        /// Writes the specified item to start address.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemValueCollection">The collection of item value.</param>
        /// <param name="itemResultCollection">The collection of item result.</param>
        /// <param name="diagnosticCollection">The Diagnostic Collection.</param>
        /// <returns> The status code </returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemValueCollection, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            // The returned status is the last item's, so earlier failures show only in
            // itemResultCollection.
            foreach (var item in itemValueCollection)
            {
                // Write replaces both of these through its out parameters. One result and one
                // diagnostic are added per item, in input order.
                ItemResult itemResult = new ItemResult(new ItemIdentifier(item.Name), StatusCode.Bad.Code);
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);
                statusCode = Write(context, item, out itemResult, out diagnosticInfo);
                itemResultCollection.Add(itemResult);
                diagnosticCollection.Add(diagnosticInfo);
            }

            // With an empty collection the loop never runs, so Bad is returned together with two
            // empty collections.
            return statusCode;
        }
    }
}
