/*
 * Maps boolean items onto single bits of Modbus-over-HART registers. Each bit item's configuration
 * has a "DataItem" element that names a register item, plus a BitPosition.
 * GetReadCommandParameters turns the requested bit items into a list of register items in the
 * shared _ModbusOverHartReadItemCollection, with each register listed once. Read takes each item's
 * bit out of raw register results that are already held in _ItemResultCollection. Both Write
 * overloads read the register through the data source, set or clear one bit, and write the whole
 * register back, with GetBitValue and ConvertToInteger handling big-endian byte arrays.
 */
using System;
using System.Collections;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Common;
using SOLRELIO.Network;
using System.Diagnostics.CodeAnalysis;

namespace SOLRELIO.HART
{
    /// <summary>
    /// BitwiseIndexReadCommand
    /// </summary>
    public class BitwiseIndexReadCommand : ModbusOverHartReadCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public BitwiseIndexReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }
        /// <summary>
        /// Constructor
        /// </summary>
        public BitwiseIndexReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition, IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// This Method is used to get the collection of items to be read.
        /// </summary>
        /// <param name="itemsToRead">ItemCollection</param>
        /// <returns>ModbusOverHartItemCollection</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Small exception object")]
        public override ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Clearing the shared collection first means each call returns only the register items
            // of the current request; the same instance is returned, so anything holding an
            // earlier result sees it change.
            _ModbusOverHartReadItemCollection.Clear();

            // Each requested name is resolved in two steps: its own definition gives the
            // "DataItem" element, and the value of that element names the register item that is
            // actually read.
            foreach (Item item in itemsToRead)
            {
                try
                {
                    ModbusOverHartCommandDefinition dataItemDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name);
                    if (dataItemDefinition == null)
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusBitIndexDataItemDefinition is not found for {0}", item.Name));
                        // Unresolvable items are logged and left out, so the returned collection
                        // can hold fewer entries than the request, or none at all.
                        continue;
                    }
                    ElementDefinition elementDefinition = dataItemDefinition.GetElement("DataItem") as ElementDefinition;
                    // An empty element value is treated like a missing element, because it cannot
                    // name a register item.
                    if (elementDefinition == null || String.IsNullOrEmpty(elementDefinition.Value))
                    {
                        Log.Error(string.Format("BitwiseIBitwiseIndexReadCommand::GetModbusItemCollection: Element definition not found for {0}", item.Name));
                        continue;
                    }
                    ModbusOverHartCommandDefinition relationalItem = _HartDataSource.HartConfiguration.GetDataItemDefinition(elementDefinition.Value);
                    if (relationalItem == null)
                    {
                        Log.Error(string.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusDataItemDefinition not found for {0}", elementDefinition.Value));
                        continue;
                    }
                    ModbusOverHartItem modbusItem = new ModbusOverHartItem(relationalItem);
                    // Several bit items may point at the same register; the Tag check keeps one
                    // entry per register so it is read once. Example: bits 0 and 3 of one register
                    // give a single entry.
                    if (_ModbusOverHartReadItemCollection.Find(p => (p.Tag) == (modbusItem.Tag)) == null)
                        _ModbusOverHartReadItemCollection.Add(modbusItem);
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    // Only configuration errors are caught here; the item is skipped and the loop
                    // goes on with the next one.
                    Log.ErrorException("Problem to Read Command Parameters :", ex);
                    continue;
                }

            }
            return _ModbusOverHartReadItemCollection;

        }

        /// <summary>
        /// Provides the Read operations.
        /// </summary>
        /// <param name="context">The context by which to utilize for the read operation.</param>
        /// <param name="itemsToRead">The list of items to read.</param>
        /// <param name="values">The non-null values collection representing the results of the read operations.</param>
        /// <param name="diagnosticInfoCollection">The non-null diagnostic information collection.</param>
        /// <returns>A status code indicating the general status of the read operation.</returns>
        /// 
        public override Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Starts Good and turns Bad if any item fails, so one failure marks the whole call Bad
            // while the other items still get their values.
            Common.StatusCode status = Common.StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            // Read does no device access itself: each bit is taken from raw register results that
            // must already be in _ItemResultCollection, otherwise every item is reported Bad.
            foreach (var item in itemsToRead)
            {
                // Each entry starts Bad and the finally block adds it whatever path is taken, so
                // values and diagnostics hold one entry per requested item, in input order, with
                // failed items left Bad.
                var value = new ItemValueResult { StatusCode = (SOLRELIO.Common.StatusCode.Bad.Code) };
                var diagInfo = new DiagnosticInfo { StatusCode = Common.StatusCode.Bad };

                try
                {
                    // Because of the "as" cast, a definition that is not a
                    // BitIndexCommandDefinition counts as not found.
                    BitIndexCommandDefinition dataItemDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as BitIndexCommandDefinition;
                    if (dataItemDefinition == null)
                    {
                        status = Common.StatusCode.Bad;
                        Log.Error(string.Format("BitwiseIndexReadCommand:: Read : ModbusBitIndexCommandDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    ElementDefinition relationalItem = dataItemDefinition.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        status = Common.StatusCode.Bad;
                        Log.Error(string.Format("BitwiseIndexReadCommand::Read: ElementDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    // Rebuilds the register list from the whole request on every iteration; here
                    // it is only used to check that the referenced register is among the requested
                    // ones.
                    _ModbusOverHartReadItemCollection = GetReadCommandParameters(itemsToRead);
                    // Matching is by tag name against the "DataItem" value, the same name used
                    // below to find the raw result.
                    ModbusOverHartItem modbusOverHartReadItem = _ModbusOverHartReadItemCollection.Find(p => (p.Tag.Name == relationalItem.Value));
                    if (modbusOverHartReadItem != null && this._ItemResultCollection != null)
                    {
                        // The raw register result is looked up by the same name, and its status is
                        // copied to both the value and the diagnostic, so a bad register read
                        // makes the bit item bad too.
                        ItemValueResult valueResult = this._ItemResultCollection.Where(MC => (MC.Name == relationalItem.Value)).FirstOrDefault();
                        diagInfo.StatusCode = valueResult.StatusCode;

                        value.Name = item.Name;
                        // The timestamp is taken when the bit is extracted, in local time, not
                        // when the register was read.
                        value.Timestamp = DateTime.Now;
                        value.TimestampSpecified = true;
                        value.QualitySpecified = false;
                        value.StatusCode = valueResult.StatusCode;

                        // If the raw value is null no bit is extracted, and Value stays unset
                        // while the status still comes from the register result.
                        int? bitValue = GetBitValue(valueResult, dataItemDefinition.BitPosition);
                        if (bitValue.HasValue)
                        {
                            // Convert.ToBoolean turns the extracted 0 or 1 into false or true.
                            value.Value = Convert.ToBoolean(bitValue);
                        }
                    }
                    else
                    {
                        status = Common.StatusCode.Bad;
                        Log.Error(string.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    status = Common.StatusCode.Bad;
                    Log.ErrorException("Failed to Read", ex);
                    continue;
                }
                finally
                {
                    values.Add(value);
                    diagnosticInfoCollection.Add(diagInfo);
                }
            }
            return status;
        }

        /// <summary>
        /// This Method is used to get the BitValue from ItemValueResult.
        /// </summary>
        /// <returns>return the BitValue</returns>
        private int? GetBitValue(ItemValueResult valueResult, int index)
        {
            int? bitValue = null;
            // A null raw value yields null, which Read takes as having no bit value.
            if (valueResult.Value == null)
            {
                return bitValue;
            }
            else
            {
                // A byte array is handled below; any other value goes through Convert.ToInt64, so
                // it must be convertible to a 64-bit integer.
                var data = valueResult.Value as byte[];
                if (data == null)
                {
                    // A numeric register value is read bit by bit directly.
                    return (int)((Convert.ToInt64(valueResult.Value) >> index) & 1);
                }
                // The array is taken as big-endian: reversing puts the least significant byte
                // first, and BitArray numbers bits from bit 0 of its first byte, so index counts
                // from the least significant bit. Example: {0x01, 0x02} becomes {0x02, 0x01};
                // index 1 reads bit 1 of 0x02, giving 1, and index 8 reads bit 0 of 0x01, giving
                // 1.
                BitArray bitArr = new BitArray((data.Reverse().ToArray()));
                // BitArray.Get needs index below eight times the array length; a two-byte register
                // allows positions 0 to 15.
                bitValue = Convert.ToInt16(bitArr.Get(index));
            }

            return bitValue;
        }

        /// <summary>
        /// Write an item to the field.
        /// </summary>  
        /// <param name="context">The context by which to utilize for the write operation.</param>
        /// <param name="itemToWrite">An item to write to the source data base associated with the data source.</param>
        /// <param name="result">An individual Write errors indicating the status associated with the source database.</param>
        /// <param name="diagnosticInfo" >An individual source diagnostic information holding the status code of an individual write operation.</param>
        /// <returns>Returns a status code indicating the general status of the write operation.</returns>
        /// 
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Small exception object")]
        public override Common.StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Stays Bad on every early return; otherwise it ends as the status of the data source
            // read, the write, or Bad after a failed read.
            Common.StatusCode status = Common.StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name));
            diagnosticInfo = new DiagnosticInfo();

            ModbusOverHartItemValueResult readResult = null;
            ModbusOverHartItemResult writeResult = null;

            try
            {
                BitIndexCommandDefinition dataItemDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitIndexCommandDefinition;
                if (dataItemDefinition == null)
                {
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: ModbusBitIndexCommandDefinition is not defined for {0}", dataItemDefinition));
                    return status;
                }
                ElementDefinition relationalItem = dataItemDefinition.GetElement("DataItem") as ElementDefinition;
                if (relationalItem == null)
                {
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", dataItemDefinition));
                    return status;
                }
                ModbusOverHartCommandDefinition commandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(relationalItem.Value);
                if (commandDefinition == null)
                {
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: ModbusCommandDefinition is not defined for {0}", relationalItem.Value));
                    return status;
                }
                // The register is read first so the other bits can be written back unchanged; the
                // whole register is rewritten, not a single bit.
                ModbusOverHartItem readItem = new ModbusOverHartItem(commandDefinition);
                // The diagnostic out parameter is replaced here by the one from the data source,
                // and again by the one from the write.
                status = _HartDataSource.Read(context, readItem, out readResult, out diagnosticInfo);
                // A bad or null read stops the write entirely, so no new register value is written
                // without a known current value.
                if (Common.StatusCode.IsGood(readResult.StatusCode) && readResult.Value != null)
                {
                    byte[] byteArr = null;
                    if (readResult.Value is Byte[])
                    {
                        byteArr = readResult.Value as Byte[];
                    }
                    else
                    {
                        // A non-array value is taken as a 16-bit register: Convert.ToUInt16 needs
                        // it within 0 to 65535, and the bytes are put in big-endian order so
                        // ConvertToInteger reads them back correctly. Example: 0x1234 becomes
                        // {0x12, 0x34} on a little-endian machine.
                        byteArr = BitConverter.GetBytes(Convert.ToUInt16(readResult.Value));
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(byteArr);
                        }
                    }
                    int intValue = this.ConvertToInteger(byteArr);
                    // Mask for the one target bit; BitPosition counts from the least significant
                    // bit, the same way GetBitValue reads it.
                    int bitValue = (0x1 << dataItemDefinition.BitPosition);
                    ModbusOverHartItemValue modbusOverHartWriteItem = new ModbusOverHartItemValue(commandDefinition);
                    // True sets the bit and false clears it, leaving the other bits unchanged.
                    // Example: register 0x0005 with BitPosition 1 and true gives 0x0005 | 0x0002 =
                    // 0x0007; with BitPosition 2 and false it gives 0x0005 & ~0x0004 = 0x0001.
                    modbusOverHartWriteItem.Value = Convert.ToBoolean(itemToWrite.Value) ? (intValue | bitValue) : (intValue & ~bitValue);

                    status = _HartDataSource.Write(context, modbusOverHartWriteItem, out writeResult, out diagnosticInfo);
                    // The item result takes the status reported by the data source write, while
                    // the method returns the status the Write call itself returned.
                    result.StatusCode = writeResult.StatusCode;
                    if (!Common.StatusCode.IsGood(status))
                    {
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", ((ConfigurationElement)dataItemDefinition).Name));
                    }
                }
                else
                {
                    status = Common.StatusCode.Bad;
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", ((ConfigurationElement)dataItemDefinition).Name));
                }
            }
            catch (SOLRELIO.Definitions.ConfigurationException ex)
            {
                Log.ErrorException("Configuration Exception in Read:BitwiseIndexWriteCommand", ex);
                // On a configuration error the exception supplies both the result status and the
                // diagnostic; the returned status keeps its last value, Bad unless the read or
                // write had already set it.
                result.StatusCode = ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return status;
        }

        /// <summary>
        /// Writes a list of items to the field.  
        /// </summary>
        /// <param name="context">The context by which to utilize for the write operation.</param>
        /// <param name="itemsToWrite">A list of items to write to the source data base.</param>
        /// <param name="itemResultCollection">A collection of individual Write results indicating the status associated with the source database.</param>
        /// <param name="diagnosticCollection">A collection to hold the status code of individual write operations.</param>
        /// <returns>Returns a status code indicating the general status of the write operation.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Small exception object")]
        public override Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            // Not combined across items: each item that reaches the register read overwrites it,
            // so the call returns the status of the last such item, or Bad if none got that far.
            Common.StatusCode status = Common.StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();

            foreach (var itemToWrite in itemsToWrite)
            {
                // Each item starts Bad, so an item skipped by continue is reported Bad in its
                // result.
                ItemResult result = new ItemResult(new ItemIdentifier(itemToWrite.Name), SOLRELIO.Common.StatusCode.Bad.Code);
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(0x80000000);
                ModbusOverHartItemValueResult readResult = null;
                ModbusOverHartItemResult writeResult = null;

                try
                {
                    BitIndexCommandDefinition dataItemDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitIndexCommandDefinition;
                    if (dataItemDefinition == null)
                    {
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: ModbusBitIndexCommandDefinition is not defined for {0}", dataItemDefinition));
                        // Skips this item only. The finally below still adds its Bad result and
                        // diagnostic, and the later items are written.
                        continue;
                    }
                    ElementDefinition relationalItem = dataItemDefinition.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", dataItemDefinition));
                        continue;
                    }
                    ModbusOverHartCommandDefinition commandDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(relationalItem.Value);
                    if (commandDefinition == null)
                    {
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: ModbusCommandDefinition is not defined for {0}", relationalItem.Value));
                        continue;
                    }
                    ModbusOverHartItem readItem = new ModbusOverHartItem(commandDefinition);
                    // Same read-modify-write as the single-item Write: read the whole register,
                    // change one bit, then write it back.
                    status = _HartDataSource.Read(context, readItem, out readResult, out diagnosticInfo);
                    if (Common.StatusCode.IsGood(readResult.StatusCode) && readResult.Value != null)
                    {
                        byte[] byteArr = null;
                        if (readResult.Value is Byte[])
                        {
                            byteArr = readResult.Value as Byte[];
                        }
                        else
                        {
                            byteArr = BitConverter.GetBytes(Convert.ToUInt16(readResult.Value));
                            if (BitConverter.IsLittleEndian)
                            {
                                Array.Reverse(byteArr);
                            }
                        }
                        int intValue = this.ConvertToInteger(byteArr);
                        int bitValue = (0x1 << dataItemDefinition.BitPosition);
                        ModbusOverHartItemValue modbusOverHartWriteItem = new ModbusOverHartItemValue(commandDefinition);
                        // Example: a register holding 0x00FF with BitPosition 7 and false gives
                        // 0x00FF & ~0x0080 = 0x007F.
                        modbusOverHartWriteItem.Value = Convert.ToBoolean(itemToWrite.Value) ? (intValue | bitValue) : (intValue & ~bitValue);

                        status = _HartDataSource.Write(context, modbusOverHartWriteItem, out writeResult, out diagnosticInfo);
                        result.StatusCode = writeResult.StatusCode;
                        if (!Common.StatusCode.IsGood(status))
                        {
                            Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", ((ConfigurationElement)dataItemDefinition).Name));
                        }
                    }
                    else
                    {
                        status = Common.StatusCode.Bad;
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", ((ConfigurationElement)dataItemDefinition).Name));
                    }
                }

                catch (SOLRELIO.Definitions.ConfigurationException ex)
                {
                    Log.ErrorException("Configuration Exception in Read:BitwiseIndexWriteCommand", ex);
                    // The exception's status and diagnostic replace the defaults, and the finally
                    // block then adds them for this item.
                    result.StatusCode = ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                finally
                {
                    // One diagnostic and one result are added per input item, skipped ones
                    // included, in input order.
                    diagnosticCollection.Add(diagnosticInfo);
                    itemResultCollection.Add(result);
                }
            }
            return status;
        }

        /// <summary>
        /// This Method is used to Convert from byte[] to an integer value.
        /// </summary>
        /// <param name="data"></param>
        /// <returns>integer value</returns>
        private int ConvertToInteger(byte[] data)
        {
            // Folds the bytes in big-endian order: each step shifts left by one byte and ORs in
            // the next. Example: {0x12, 0x34} gives 0x0012, then 0x1234. An empty array gives 0,
            // and with more than four bytes only the last four remain in the int.
            int result = 0;
            for (int index = 0; index < data.Count(); index++)
            {
                result <<= 8;
                result |= data[index];
            }
            return result;
        }
    }
}
