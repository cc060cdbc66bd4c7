/*
 * Reads and writes integer values whose bits are split into fields spread over one or more device
 * registers, going through the HART data source held by the base command. On the read side,
 * GetReadCommandParameters lists each distinct register behind the requested items. Read then lets
 * GetItemValueResult slice each field out of the register results already held in
 * _ItemResultCollection, join the slices into one value through GetCompositeDataItemValueResult,
 * convert it with GetHostValue and apply the item's mask. On the write side, Write reads the
 * current registers, overwrites only the bits that belong to the item's fields, and writes the
 * registers back, so bits outside the item keep their values. The protected virtual steps let a
 * derived command replace how fields are cut out and joined.
 */
namespace SOLRELIO.HART
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.Definitions;
    using SOLRELIO.Network;

    /// <summary>
    /// The Class CompositeIntegerReadCommand defines different methods and operations for reading composite integer type modbus over hart items .
    /// </summary>
    public class CompositeIntegerReadCommand : ModbusOverHartReadCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeIntegerReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source</param>
        public CompositeIntegerReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        } 

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeIntegerReadCommand" /> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="commandDefinition">The command definition.</param>
        /// <param name="hartDeviceConfiguration">The modbus device configuration.</param>
        /// <param name="channel">The channel.</param>
        public CompositeIntegerReadCommand(
            IDataSource dataSource,
            ModbusOverHartCommandDefinition commandDefinition,
            IHartDeviceConfiguration hartDeviceConfiguration,
            IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// Gets the read command parameters.
        /// </summary>
        /// <param name="itemsToRead">The items to read.</param>
        /// <returns>The collection of items</returns>
        public override ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The field is shared state that is cleared here and refilled. The method returns the
            // field itself, so the next call empties the collection an earlier caller received.
            _ModbusOverHartReadItemCollection.Clear();
            ModbusOverHartCommandDefinition modbusDataDef;
            foreach (var item in itemsToRead)
            {
                // Items without a definition are logged and skipped, so the returned list can be
                // shorter than itemsToRead, or empty.
                modbusDataDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name);
                if (modbusDataDef == null)
                {
                    Log.Debug(string.Format("CompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                // Each child is a bit field that names the register holding it. Several fields can
                // sit in the same register.
                foreach (BitItemDefinition bitItem in modbusDataDef.GetChildren())
                {
                    try
                    {
                        ModbusOverHartCommandDefinition modbusChildDataDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(bitItem.Register);
                        if (modbusChildDataDef != null)
                        {
                            ModbusOverHartItem modbusOverHartItem = new ModbusOverHartItem(modbusChildDataDef);
                            // Registers are matched by Tag, so a register shared by several
                            // fields, or by several requested items, is read only once.
                            if (_ModbusOverHartReadItemCollection.Find(p => p.Tag == modbusOverHartItem.Tag) == null)
                            {
                                _ModbusOverHartReadItemCollection.Add(modbusOverHartItem);
                            }
                        }
                        else
                        {
                            Log.Debug(string.Format("CompositeIntegerReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", bitItem.Name));
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        // A configuration failure for one child is logged and the loop moves on,
                        // so the other children are still collected.
                        Log.ErrorException("Problem to Read Command Parameters :", ex);
                    }
                }
            }

            return _ModbusOverHartReadItemCollection;
        }

        /// <summary>
        /// Reads the specified items from start address.
        /// </summary>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values read.</param>
        /// <param name="diagnosticInfoCollection">The error codes.</param>
        /// <param name="context">The Context.</param>
        /// <returns> The status code</returns>
        public override Common.StatusCode Read(Common.OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Starts as Good and becomes the status of the most recent item that failed. The item
            // results are the only place that shows which items failed.
            Common.StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
                foreach (Item item in itemsToRead)
                {
                    ItemValueResult itemResult = null;
                    // The diagnostic entry starts as Bad. It only takes the item's own status once
                    // a value has actually been assembled.
                    DiagnosticInfo diagInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad }; // create diagnostic info with bad status.
                    try
                    {
                        CompositeIntegerCommandDefinition defItem = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as CompositeIntegerCommandDefinition;
                        if (defItem == null)
                        {
                            Log.Error(string.Format("CompositeIntegerReadCommand::Read: CompositeIntegerCommandDefinition is not found for {0}", item.Name));
                            itemResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = item.Name };
                            statusCode = StatusCode.Bad;
                            // The finally block still runs on continue, so the Bad result and the
                            // Bad diagnostic entry are still added. This keeps values and
                            // diagnosticInfoCollection one-to-one and in the same order as
                            // itemsToRead.
                            continue;
                        }

                        // The value comes from register results already held by the command.
                        // Nothing is sent to the device here.
                        itemResult = GetItemValueResult(defItem);
                        diagInfo.StatusCode = itemResult.StatusCode;
                        if (StatusCode.IsError(itemResult.StatusCode))
                        {
                            statusCode = itemResult.StatusCode;
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        // The exception's own diagnostic entry replaces the default Bad one, and
                        // the item gets a Bad result. The overall status is left as it was.
                        diagInfo = ex.DiagnosticInfo;
                        itemResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = item.Name };
                        Log.ErrorException("Error :", ex);
                    }
                    finally
                    {
                        values.Add(itemResult);
                        diagnosticInfoCollection.Add(diagInfo);
                    }
                } 
                return statusCode;
        }

        /// <summary>
        /// Writes the specified item to start address.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="itemResult">The item result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns>
        /// The status code
        /// </returns>
        public override Common.StatusCode Write(Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // These Bad defaults are what the caller sees if a ConfigurationException is thrown
            // before they are replaced.
            StatusCode statusCode = StatusCode.Bad;
            itemResult = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.Bad.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);
            ModbusOverHartItemResult modbusItemResult = null;
            try
            {
                 // Replaces itemResult and diagnosticInfo with the ones built by
                 // GetModbusItemCollection. These carry Good status and the client and server
                 // handles unless a child definition failed.
                 ModbusOverHartItemCollection modbusItemCollection = GetModbusItemCollection(itemToWrite, out itemResult, out diagnosticInfo);
                 DiagnosticInfoCollection diagInfoCollection = null;
                 ModbusOverHartItemValueResultCollection PredivedItemResult = null;

                 // Reads the current value of every register involved. This is the read half of a
                 // read-modify-write: each register is rebuilt from what the device holds now, so
                 // bits outside the item's fields are not lost.
                 statusCode = _HartDataSource.Read(context, modbusItemCollection, out PredivedItemResult, out diagInfoCollection);
                 if (!StatusCode.IsGood(statusCode))
                 {
                     Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                     itemResult.StatusCode = statusCode.Code;
                     return statusCode;
                 }

                // The new value is taken as a 32-bit integer. BitArray numbers bits from the least
                // significant bit of the first byte, so on a little-endian host bit k of bitValues
                // is bit k of the value.
                byte[] byteArray = BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value));
                BitArray bitValues = new BitArray(byteArray);
                // Walks through the new value's bits across all fields, in definition order. The
                // first field takes the lowest bits of the value, the next field the bits after
                // those, and so on.
                int bitArrayCount = 0;

                List<ModbusOverHartItemValue> modbusItemValueCollection = new List<ModbusOverHartItemValue>();
                var modbusCompositeIntDataDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeIntegerCommandDefinition;
                if (modbusCompositeIntDataDef == null)
                {
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    itemResult.StatusCode = statusCode.Code;
                    return statusCode;
                }

                // The field list is built on demand, and only if it has not been built yet.
                if (modbusCompositeIntDataDef.BitItemDefinitions == null)
                {
                    modbusCompositeIntDataDef.UpdateCompositeItemDefinitions();
                }

                foreach (var bitItemDefinition in modbusCompositeIntDataDef.BitItemDefinitions)
                {
                    var modbusItemDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
                    // The first field that uses a register creates its value and seeds it from the
                    // pre-read. Later fields in the same register edit that same value, so bits
                    // set by earlier fields stay in place.
                    var modbusItemValue = modbusItemValueCollection.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
                    if (modbusItemValue == null)
                    {
                        modbusItemValue = new ModbusOverHartItemValue(modbusItemDef);
                        modbusItemValueCollection.Add(modbusItemValue);

                        //Check and read existing value
                        ModbusOverHartItemValueResult PredivedItemValue = PredivedItemResult.Where(RC => RC.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
                        // If a register has no pre-read result, the write stops before anything is
                        // sent. Partly rebuilt registers are never written.
                        if (PredivedItemValue == null)
                        {
                            Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Register {0} was not read before write for {1}.", bitItemDefinition.Register, itemToWrite.Name));
                            statusCode = StatusCode.Bad;
                            itemResult.StatusCode = statusCode.Code;
                            return statusCode;
                        }
                                
                        byte[] PredivedArray = null;
                        if (PredivedItemValue.Value is byte[])
                        {
                            PredivedArray = PredivedItemValue.Value as byte[];
                        }
                        else
                        {
                            // A numeric pre-read value is taken as 16 bits, with its bytes put
                            // most significant first. For example, 0x1234 gives {0x12, 0x34} on a
                            // little-endian host, which ConvertToInteger folds back to 0x1234.
                            PredivedArray = BitConverter.GetBytes(Convert.ToUInt16(PredivedItemValue.Value)).Reverse().ToArray();
                        }

                        modbusItemValue.Value = ConvertToInteger(PredivedArray);
                    }

                    // The loop covers register bits Index to Index+Size-1. For example, with Index
                    // 2 and Size 3, a new value of 5 (binary 101) sets bit 2, clears bit 3 and
                    // sets bit 4 of the register.
                    for (int index = bitItemDefinition.Index; index - bitItemDefinition.Index < bitItemDefinition.Size; index++)
                    {
                        // The shift is done on int, so C# only uses the low five bits of index.
                        // Fields are therefore expected to lie within bits 0 to 31.
                        int indexMask = 0x1 << index;
                        //Set Value from original values.
                        int ItemValue = Convert.ToInt32(modbusItemValue.Value);
                        // A 1 bit ORs the mask in and a 0 bit ANDs it out. Every other bit of the
                        // register value is left as it was.
                        modbusItemValue.Value = Convert.ToBoolean(bitValues.Get(bitArrayCount)) ? ItemValue | indexMask : ItemValue & ~indexMask;
                        bitArrayCount++;
                    }
                }

                // A continuous item sends all touched registers in one request and takes the
                // overall status and the first diagnostic entry. Otherwise each register is
                // written on its own; writing stops at the first failing register, and statusCode,
                // itemResult and diagnosticInfo keep what it returned.
                if (modbusCompositeIntDataDef.IsContinuous)
                {
                    ModbusOverHartItemValueCollection itemValueCollection = new ModbusOverHartItemValueCollection();
                    ModbusOverHartItemResultCollection itemResultCollection = null;
                    DiagnosticInfoCollection diagnosticInfoCollectionWrite = null;
                    foreach (var I in modbusItemValueCollection)
                    {
                        itemValueCollection.Add(I);
                    }

                    //Writing as a collection
                    statusCode = _HartDataSource.Write(context, itemValueCollection, out itemResultCollection, out diagnosticInfoCollectionWrite);
                    itemResult.StatusCode = statusCode.Code;
                    // Only the first entry of the returned diagnostics reaches the caller, even
                    // when several registers were written.
                    diagnosticInfo = diagnosticInfoCollectionWrite[0];
                }
                else
                {
                    //Writing Individually
                    foreach (var I in modbusItemValueCollection)
                    {
                        statusCode = _HartDataSource.Write(context, (ModbusOverHartItemValue)I, out modbusItemResult, out diagnosticInfo);
                        itemResult.StatusCode = modbusItemResult.StatusCode;
                        if (!StatusCode.IsGood(statusCode))
                            break;
                    }
                }

                if (!StatusCode.IsGood(statusCode))
                    Log.Error(string.Format("CompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
            }
            catch (ConfigurationException configException)
            {
                // The exception's status and diagnostic entry go into the item result. The
                // returned status keeps whatever value it had when the exception was thrown.
                Log.ErrorException("Exception Captured:", configException);
                itemResult.StatusCode = configException.StatusCode;
                diagnosticInfo = configException.DiagnosticInfo;
            }

            return statusCode;
        }

        /// <summary>
        /// Writes the specified item to start address.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemValueCollection">The collection of item value.</param>
        /// <param name="itemResultCollection">The collection of item result.</param>
        /// <param name="diagnosticCollection">The Diagnostic Collection.</param>
        /// <returns>
        /// The status code
        /// </returns>
        public override Common.StatusCode Write(Common.OperationContext context, ItemValueCollection itemValueCollection, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            // With an empty collection the method returns Bad, and both output collections are
            // empty.
            StatusCode statusCode = StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            ItemValueResultCollection itemValueResultCollection = new ItemValueResultCollection();
            
            foreach (var item in itemValueCollection)
            {
                ItemResult itemResult = new ItemResult(new ItemIdentifier(item.Name), StatusCode.Bad.Code);
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);
                // Each item goes through its own complete read-modify-write. A failure does not
                // stop the items after it.
                statusCode = Write(context, item, out itemResult, out diagnosticInfo);
                // Results and diagnostics are added in input order. The returned status is only
                // that of the last item, so earlier failures show only in these collections.
                itemResultCollection.Add(itemResult);
                diagnosticCollection.Add(diagnosticInfo);
            }

            return statusCode;
        }
        
         /// <summary>
         /// Gets the modbus item collection for the specified item.
         /// </summary>
         /// <param name="itemToRead">The item to read.</param>
         /// <param name="itemResult">The item result.</param>
         /// <param name="diagnosticInfo">The diagnostic information.</param>
         /// <returns>ModbusItemCollection of item</returns>
        public ModbusOverHartItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            // Builds the same register list as GetReadCommandParameters, but in a new local
            // collection. This means the shared read collection is not touched during a write.
            diagnosticInfo = new DiagnosticInfo();
            ModbusOverHartItemCollection returnCollection = new ModbusOverHartItemCollection();
            ModbusOverHartCommandDefinition modbusDataDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemToRead.Name);
            // The result starts as Good and copies the caller's client and server handles, so the
            // caller can match the result to its request.
            itemResult = new ItemResult(new ItemIdentifier(itemToRead.Name), StatusCode.Good.Code);
            itemResult.ClientHandle = itemToRead.ClientHandle;
            itemResult.ServerHandle = itemToRead.ServerHandle;
            if (modbusDataDef == null)
            {
                Log.Debug(string.Format("CompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", itemToRead.Name));
                // A missing definition returns an empty collection with a Bad result. Write still
                // goes on to read with that empty collection.
                itemResult.StatusCode = StatusCode.Bad.Code;
                return returnCollection;
            }

            foreach (BitItemDefinition bitItem in modbusDataDef.GetChildren())
            {
                try
                {
                    ModbusOverHartCommandDefinition modbusChildDataDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(bitItem.Register);
                    if (modbusChildDataDef != null)
                    {
                        ModbusOverHartItem modbusOverHartItem = new ModbusOverHartItem(modbusChildDataDef);
                        if (returnCollection.Find(p => p.Tag == modbusOverHartItem.Tag) == null)
                        {
                            //Check to avoid duplicates
                            returnCollection.Add(modbusOverHartItem);
                        }
                    }
                    else
                    {
                        Log.Debug(string.Format("CompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", bitItem.Register));
                    }
                }
                catch (ConfigurationException confgException)
                {
                        // The loop keeps going after an exception. If several children fail,
                        // itemResult and diagnosticInfo keep those of the last failure, and the
                        // children that follow are still collected.
                        Log.ErrorException("Configuration Exception in Write:CompositeIntegerWriteCommand", confgException);
                        itemResult.StatusCode = confgException.StatusCode;
                        diagnosticInfo = confgException.DiagnosticInfo;
                }
            }
            return returnCollection;
        }

       /// <summary>
       /// Converts to interger.
       /// </summary>
       /// <param name="data">The data.</param>
       /// <returns>Interger value</returns>
        private int ConvertToInteger(byte[] data)
        {
            // Folds the bytes most significant first: {0x12, 0x34} gives 0x1234 (4660). With more
            // than four bytes, the earlier bytes are shifted out of the int. An empty array gives
            // 0.
            int returnValue = 0;
            for (int i = 0; i < data.Count(); i++)
            {
                returnValue <<= 8;
                returnValue |= data[i];
            }

            return returnValue;
        }

        /// <summary>
        /// Gets item value result for all modbus data items of a composite integer type modbus device.
        /// </summary>
        /// <param name="compositeIntDataItemDef">Composite Integer Data Item Definition for GetItem</param>
        /// <returns>Item value result of Modbus Item</returns>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;
            //Set all child with value
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();
            foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                // Registers that have no result in _ItemResultCollection are skipped. Their field
                // keeps whatever Data the rebuild gave it, and GetCompositeDataItemValueResult
                // returns Bad if that Data is not a BitArray.
                int index = _ItemResultCollection.IndexOf(bitItemDefinition.Register);
                if (index < 0)
                {
                   continue;
                }

                ItemValueResult childItemValueResult = _ItemResultCollection.ElementAt(index);
                // The first register that is missing or not Good ends the read for the whole item.
                // The item takes that register's status, or Bad when the result is null.
                if ((childItemValueResult == null) || (!StatusCode.IsGood(childItemValueResult.StatusCode)))
                {
                    Log.Error(string.Format("CompositeIntegerReadCommand::GetItemValueResult: Failed to read Register {0} for  {1}", bitItemDefinition.Register, compositeIntDataItemDef.Name));
                    itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = childItemValueResult == null ? StatusCode.Bad : childItemValueResult.StatusCode };
                    return itemValueResult;
                }

                SetCompositeChildItemData(bitItemDefinition, childItemValueResult);
            }
           
            //Get Item Value Result
            itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
            
            // A mask is applied only when MaskValue is positive and a value exists. For example,
            // 0x1F3 with mask 0xFF gives 0xF3. A zero mask leaves the value unchanged.
            if ((compositeIntDataItemDef.MaskValue > 0) && (itemValueResult.Value != null))
            {
                int itemValue = Convert.ToInt32(itemValueResult.Value);
                itemValueResult.Value = itemValue & compositeIntDataItemDef.MaskValue;
            }

            return itemValueResult;
        }

        /// <summary>
        /// Gets item value result as BitArray for Modbus Data
        /// </summary>
        /// <param name="itemValueResult">The Item Value Result of Modbus Item</param>
        /// <returns>Bit Array of Item Value </returns>
        protected virtual BitArray GetModbusItemValueAsBitArray(ItemValueResult itemValueResult)
        {
            BitArray bitArray;
            byte[] bitVal;
            // A byte[] is treated as most significant byte first. Reversing it makes bit 0 of the
            // BitArray the lowest bit of the last byte. For example, {0x12, 0x34} puts 0x34 in
            // bits 0 to 7.
            if (itemValueResult.Value is byte[])
            {
                bitVal = itemValueResult.Value as byte[];
                bitArray = new BitArray(bitVal.Reverse().ToArray());
            }
            else
            {
                // Any other value is converted to a 16-bit unsigned number. Values outside 0 to
                // 65535 make Convert throw OverflowException.
                bitVal = BitConverter.GetBytes(Convert.ToUInt16(itemValueResult.Value));
                bitArray = new BitArray(bitVal);
            }

            return bitArray;
        }

        /// <summary>
        /// Gets byte array count for bit array count
        /// </summary>
        /// <param name="bitCount">The bitcount of an array.</param>
        /// <returns>Byte Count of Array</returns>
        protected int GetBytesCount(int bitCount)
        {
            // This is ceiling division: 12 bits need 2 bytes, 16 bits need 2, 17 need 3, and 0
            // needs 0.
            int count = bitCount / 8;
            if (bitCount % 8 != 0)
            {
                count++;
            }

            return count;
        }

        /// <summary>
        /// Sets composite child item data to Bit Item Definition.
        /// </summary>
        /// <param name="bitItemDefinition">Bit Item Definition.</param>
        /// <param name="itemValueResult">Item Value Result of bit item modbus data item</param>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ItemValueResult itemValueResult)
        {
            BitArray bitArray = GetModbusItemValueAsBitArray(itemValueResult);

            if (bitArray == null)
            {
                bitItemDefinition.Data = null; 
            }
            else 
            {
                // Copies register bits Index to Index+Size-1 into positions 0 to Size-1.
                // BitArray.Get throws if Index+Size goes past the register's bit count, which is
                // 16 for a numeric value.
                BitArray returnValue = new BitArray(bitItemDefinition.Size);
                for (int index = bitItemDefinition.Index; index - bitItemDefinition.Index < bitItemDefinition.Size; index++)
                {
                    returnValue.Set(index - bitItemDefinition.Index, bitArray.Get(index));
                }

                bitItemDefinition.Data = returnValue;
            }
        }

        /// <summary>
        /// Gets composite data item value result.
        /// </summary>
        /// <param name="compositeIntDataItemDef">Composite Integer Data Item Definition</param>
        /// <returns>Item Value Result of Modbus data item</returns>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // The result is marked Good with the current time. It turns Bad only if a field has no
            // assembled bits.
            ItemValueResult itemValueResult = new ItemValueResult
                                                  {
                                                      Timestamp = DateTime.Now,
                                                      TimestampSpecified = true,
                                                      QualitySpecified = false,
                                                      Name = compositeIntDataItemDef.Name,
                                                      StatusCode = StatusCode.Good.Code
                                                  };
            
            // The composite width is the sum of all field sizes, with fields packed next to each
            // other and no gaps.
            int totalBitCount = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            int byteCount = GetBytesCount(totalBitCount);
            byte[] byteArray = new byte[byteCount];
            int bitCount = 0;
            bool[] boolArray = new bool[totalBitCount];
            // Fields are copied in definition order, so the first field takes the lowest bits. For
            // example, a 4-bit field holding 3 followed by a 4-bit field holding 5 gives the byte
            // 0x53.
            foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (bitItemDefinition.Data is BitArray)
                {
                    (bitItemDefinition.Data as BitArray).CopyTo(boolArray, bitCount);
                    bitCount += bitItemDefinition.Size;
                }
                else
                {
                    // A field without a BitArray stops assembly. The item is returned as Bad and
                    // has no value.
                    itemValueResult.StatusCode = StatusCode.Bad.Code; 
                    return itemValueResult;
                }
            }
            
            BitArray compositeBitArray = new BitArray(boolArray);
            // CopyTo packs the bits least significant first, so bit 0 goes into the low bit of
            // byteArray[0]. A result of 12 bits fills two bytes, and the upper four bits of the
            // second byte stay zero.
            compositeBitArray.CopyTo(byteArray, 0);

            if (byteArray.Length > 1)
            {
                byteArray = byteArray.Reverse().ToArray(); // Just to reverse because creating bitarray from boolean reverses the result again.
            }

            // The bytes, now most significant first, are turned into the item's host value by the
            // item's DeviceToHostConverter.
            itemValueResult.Value = GetHostValue(byteArray, compositeIntDataItemDef.DeviceToHostConverter);
            
            return itemValueResult;
        }
    }
}
