/*
 * Maps boolean data items onto single bits of a word-sized related data item, which each bit item
 * names through its "DataItem" element in the device configuration. GetReadCommandParameters
 * resolves the requested bit items to a deduplicated list of those word items in the shared
 * _ModbusOverFFReadItemCollection. Read looks up each word's result in _ItemResultCollection and
 * pulls out the configured bit with GetBitValue. Both Write overloads do a read-modify-write: they
 * read the current word through _FFDataSource, turn it into an integer with ConvertToInteger, set
 * or clear one bit and write the whole word back. Configuration lookup failures are logged and
 * reported as Bad, and only ConfigurationException is caught.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    /// <summary>
    /// BitwiseIndexReadCommand to read.
    /// </summary>
    public class BitwiseIndexReadCommand : ModbusOverFFReadCommand
    {

        public BitwiseIndexReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        public BitwiseIndexReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// Returns the shared field itself, cleared and refilled on every call, so any earlier
        /// reference to it sees the new contents. For each requested item it follows the bit item
        /// to its "DataItem" element value and then to the word definition, adding one
        /// ModbusOverFFItem per distinct Tag. Items whose lookups fail are logged and skipped, so
        /// the result can be shorter than itemsToRead, and an empty input yields an empty
        /// collection.
        /// </summary>
        public override ModbusOverFFItemCollection GetReadCommandParameters(Data.ItemCollection itemsToRead)
        {

            _ModbusOverFFReadItemCollection.Clear();
            foreach (var item in itemsToRead)
            {

                try
                {
                    ModbusOverFFCommandDefinition tempModbusbitItemDefinition = (ModbusOverFFCommandDefinition)_FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                    if (tempModbusbitItemDefinition == null)
                    {
                        Log.Error(String.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusBitIndexDataItemDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    // The "DataItem" element holds the name of the word item this bit lives in; an
                    // empty name is handled the same way as a missing element.
                    ElementDefinition tempRelationalDataItem = tempModbusbitItemDefinition.GetElement("DataItem") as ElementDefinition;
                    if (tempRelationalDataItem == null || String.IsNullOrEmpty(tempRelationalDataItem.Value))
                    {
                        Log.Error(String.Format("BitwiseIBitwiseIndexReadCommand::GetModbusItemCollection: Element definition not found for {0}", item.Name));
                        continue;
                    }
                    ModbusOverFFCommandDefinition tempRelationalDataItemDefinition = (ModbusOverFFCommandDefinition)_FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(tempRelationalDataItem.Value);
                    if (tempRelationalDataItemDefinition == null)
                    {
                        Log.Error(String.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusDataItemDefinition not found for {0}", tempRelationalDataItem.Value));
                        continue;
                    }
                    ModbusOverFFItem temoDataItem = new ModbusOverFFItem(tempRelationalDataItemDefinition);
                    // Deduplicating by Tag means a word shared by several bit items appears only
                    // once.
                    if (_ModbusOverFFReadItemCollection.Find(p => p.Tag == temoDataItem.Tag) == null)
                    {
                        _ModbusOverFFReadItemCollection.Add(temoDataItem);
                    }
                }
                catch (ConfigurationException e)
                {
                    Log.ErrorException("Problem to Read Command Parameters :", e);
                }
            }
            return _ModbusOverFFReadItemCollection;
        }

        /// <summary>
        /// Produces one value and one diagnostic per requested item, in input order, and failed
        /// entries keep their Bad defaults. It does not read the device itself: word values must
        /// already be in _ItemResultCollection, and when that field is null every item takes the
        /// failure branch. The return is Good unless some item hits a logged failure path, which
        /// sets Bad for the whole call; a word whose own result is Bad does not change it.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (var item in itemsToRead)
            {
                // Defaults are Bad so that any path that jumps to the finally block reports a
                // failure for this item.
                ItemValueResult value = new ItemValueResult() { StatusCode = StatusCode.Bad.Code };
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };

                try
                {
                    BitIndexCommandDefinition tempBitItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as BitIndexCommandDefinition;
                    if (tempBitItemDefinition == null)
                    {
                        status = StatusCode.Bad;
                        Log.Error(String.Format("BitwiseIndexReadCommand:: Read : ModbusBitIndexCommandDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    ElementDefinition relationalItem = tempBitItemDefinition.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        status = StatusCode.Bad;
                        Log.Error(String.Format("BitwiseIndexReadCommand::Read: ElementDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    //Get Read Command Parameters
                    _ModbusOverFFReadItemCollection = GetReadCommandParameters(itemsToRead);
                    // Matches on Tag.Name against the "DataItem" value, whereas the collection
                    // itself was deduplicated by Tag.
                    if (_ModbusOverFFReadItemCollection.Find(p => p.Tag.Name == relationalItem.Value) != null && _ItemResultCollection != null)
                    {
                        ItemValueResult readData;

                        readData = _ItemResultCollection.Where(MC => MC.Name == relationalItem.Value).FirstOrDefault();
                        if (readData == null)
                        {
                            status = StatusCode.Bad;
                            Log.Error(String.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                            continue;
                        }
                        // The bit inherits the word's status code, so a Bad word shows up as a Bad
                        // bit even though the name and timestamp are filled.
                        diagnosticInfo.StatusCode = readData.StatusCode;
                        value.Name = item.Name;
                        // Stamped with the local time of this call.
                        value.Timestamp = DateTime.Now;
                        value.TimestampSpecified = true;
                        value.QualitySpecified = false;
                        value.StatusCode = readData.StatusCode;
                        // When GetBitValue returns null because the word has no value, Value stays
                        // unset while the status copied from the word still applies.
                        int? bitvalue = GetBitValue(readData, tempBitItemDefinition.BitPosition);
                        if (bitvalue.HasValue)
                        {
                            // The nullable int is boxed as an int, so 1 becomes true and 0 false.
                            value.Value = Convert.ToBoolean((object)bitvalue);
                        }
                    }
                    else
                    {
                        status = StatusCode.Bad;
                        Log.Error(String.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                    }
                    continue;
                }
                catch (ConfigurationException ex)
                {
                    status = StatusCode.Bad;
                    Log.ErrorException("Failed to Read", ex);
                    continue;
                }
                finally
                {
                    // Runs for every item, including the continue and catch paths, which keeps
                    // values and diagnosticInfoCollection aligned with itemsToRead.
                    values.Add(value);
                    diagnosticInfoCollection.Add(diagnosticInfo);

                }
            }
            return status;
        }
        //Bit position 8 ,Data=0xBA02 , Bit Value=0
        private int? GetBitValue(SOLRELIO.Data.ItemValueResult valueResult, int index)
        {
            int? value = null;
            if (valueResult.Value == null)
                return value;

            // A byte[] value is taken as most significant byte first. Any other value is converted
            // to UInt16 and its bytes are put into that same order, so 0xBA02 becomes {0xBA,
            // 0x02}. A value outside 0..65535 makes Convert.ToUInt16 throw OverflowException.
            byte[] bytes = valueResult.Value as byte[];
            if (bytes == null)
            {
                bytes = BitConverter.GetBytes(Convert.ToUInt16(valueResult.Value));
                if (BitConverter.IsLittleEndian)
                    Array.Reverse(bytes);
            }
            // Reversing puts the least significant byte first, and BitArray numbers bits from the
            // lowest bit of its first byte, so index counts from the word's lowest bit. Tracing
            // the example above: {0xBA, 0x02} reverses to {0x02, 0xBA}, and bit 8 is bit 0 of 0xBA
            // (1011 1010), giving 0. An index at or past eight times the byte count makes
            // BitArray.Get throw ArgumentOutOfRangeException.
            BitArray temp = new BitArray(bytes.Reverse().ToArray());

            // The bool becomes 1 or 0.
            value = System.Convert.ToInt16(temp.Get(index));
            return value;
        }

        /// <summary>
        /// Changes only the configured bit of the word and writes the full word back, so the other
        /// bits keep the values read just before. It returns the status of the last data-source
        /// call made, or Bad when a configuration lookup fails. result and diagnosticInfo start as
        /// Bad and are replaced by the read, the write or a caught ConfigurationException.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode status = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.Bad.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);
            ModbusOverFFItemValueResult readData = null;
            ModbusOverFFItemResult writeResult = null;

            try
            {
                BitIndexCommandDefinition tempBitItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitIndexCommandDefinition;
                if (tempBitItemDefinition == null)
                {
                    Log.Error(String.Format("BitwiseIndexWriteCommand::Write: ModbusBitIndexCommandDefinition is not defined for {0}", tempBitItemDefinition));
                    return status;
                }
                ElementDefinition relationalItem = tempBitItemDefinition.GetElement("DataItem") as ElementDefinition;
                if (relationalItem == null)
                {
                    Log.Error(String.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", tempBitItemDefinition));
                    return status;
                }
                ModbusOverFFCommandDefinition tempWordItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(relationalItem.Value);
                if (tempWordItemDefinition == null)
                {
                    Log.Error(String.Format("BitwiseIndexWriteCommand::Write: ModbusCommandDefinition is not defined for {0}", relationalItem.Value));
                    return status;
                }
                ModbusOverFFItem readDataitem = new ModbusOverFFItem(tempWordItemDefinition);
                // If the write is never reached, the diagnosticInfo from this read is what the
                // caller gets.
                status = _FFDataSource.Read(context, readDataitem, out readData, out diagnosticInfo);
                if (StatusCode.IsGood(readData.StatusCode) && readData.Value != null)
                {
                    byte[] wordValue = null;
                    if (readData.Value is byte[])
                        wordValue = readData.Value as byte[];
                    else
                    {
                        wordValue = BitConverter.GetBytes(Convert.ToUInt16(readData.Value));   // Convert to Word type value
                        if (BitConverter.IsLittleEndian)
                            Array.Reverse(wordValue);
                    }

                    // With the bytes {0xBA, 0x02}, ConvertToInteger gives 0xBA02, which is 47618.
                    int value = ConvertToInteger(wordValue);    //   Convert byte array to Integer
                    // BitPosition counts from the lowest bit, the same as in GetBitValue; for
                    // position 3 the mask is 0x0008.
                    int bitToSet = 1 << tempBitItemDefinition.BitPosition;  //   Left shift of bit value
                    ModbusOverFFItemValue temoDataItem = new ModbusOverFFItemValue(tempWordItemDefinition);
                    // Example with word 0xBA02 and position 3: true gives 0xBA0A, while false
                    // leaves 0xBA02 because that bit is already clear. The resulting int is
                    // written as the new value of the word item.
                    temoDataItem.Value = Convert.ToBoolean(itemToWrite.Value) ? (value | bitToSet) : (value & ~bitToSet);   //  Performs OR operation for boll true , AND operation for bool false
                    status = _FFDataSource.Write(context, temoDataItem, out writeResult, out diagnosticInfo);
                    result.StatusCode = writeResult.StatusCode;

                    if (!StatusCode.IsGood(status))
                    {
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", tempBitItemDefinition.Name));
                    }
                }
                else
                {
                    Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", tempBitItemDefinition.Name));
                }
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException("Configuration Exception in Read:BitwiseIndexWriteCommand", ex);
                result.StatusCode = ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return status;
        
        }

        /// <summary>
        /// Applies the single-item read-modify-write to each item in turn, reading each word again
        /// before its bit is changed. It adds exactly one result and one diagnostic per item, in
        /// input order: the early-failure paths add them before continue, and all other paths add
        /// them at the end of the loop body. It returns Bad if any item failed, otherwise Good, and
        /// an empty collection returns Bad.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            StatusCode status = StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            // Collects failures so that a later successful item cannot hide an earlier one through
            // status.
            bool anyFailed = false;

            foreach (var item in itemsToWrite)
            {
                ItemResult result = new ItemResult(new ItemIdentifier(item.Name), StatusCode.Bad.Code);
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCode.Bad.Code);

                ModbusOverFFItemValueResult readDataitem = null;
                ModbusOverFFItemResult writeResult = null;

                try
                {
                    BitIndexCommandDefinition tempBitItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as BitIndexCommandDefinition;
                    if (tempBitItemDefinition == null)
                    {
                        Log.Error(String.Format("BitwiseIndexWriteCommand::Write: ModbusBitIndexCommandDefinition is not defined for {0}", tempBitItemDefinition));
                        anyFailed = true;
                        diagnosticCollection.Add(diagnosticInfo);
                        itemResultCollection.Add(result);
                        continue;
                    }
                    ElementDefinition relationalItem = tempBitItemDefinition.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        Log.Error(String.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", tempBitItemDefinition));
                        anyFailed = true;
                        diagnosticCollection.Add(diagnosticInfo);
                        itemResultCollection.Add(result);
                        continue;
                    }
                    ModbusOverFFCommandDefinition tempWordItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(relationalItem.Value);
                    if (tempWordItemDefinition == null)
                    {
                        Log.Error(String.Format("BitwiseIndexWriteCommand::Write: ModbusCommandDefinition is not defined for {0}", relationalItem.Value));
                        anyFailed = true;
                        diagnosticCollection.Add(diagnosticInfo);
                        itemResultCollection.Add(result);
                        continue;
                    }
                    ModbusOverFFItem readDataitem2 = new ModbusOverFFItem(tempWordItemDefinition);
                    status = _FFDataSource.Read(context, readDataitem2, out readDataitem, out diagnosticInfo);
                    if (StatusCode.IsGood(readDataitem.StatusCode) && readDataitem.Value != null)
                    {
                        byte[] wordValue = null;
                        if (readDataitem.Value is byte[])
                            wordValue = readDataitem.Value as byte[];
                        else
                        {
                            wordValue = BitConverter.GetBytes(Convert.ToUInt16(readDataitem.Value));   // Convert to Word type value
                            if (BitConverter.IsLittleEndian)
                                Array.Reverse(wordValue);
                        }

                        int value = ConvertToInteger(wordValue);    //   Convert byte array to Integer
                        int bitToSet = 1 << tempBitItemDefinition.BitPosition;  //   Left shift of bit value
                        ModbusOverFFItemValue temoDataItem = new ModbusOverFFItemValue(tempWordItemDefinition);
                        temoDataItem.Value = Convert.ToBoolean(item.Value) ? (value | bitToSet) : (value & ~bitToSet);   //  Performs OR operation for boll true , AND operation for bool false
                        status = _FFDataSource.Write(context, temoDataItem, out writeResult, out diagnosticInfo);
                        result.StatusCode = writeResult.StatusCode;

                        if (!StatusCode.IsGood(status))
                        {
                            Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", tempBitItemDefinition.Name));
                        }
                    }
                    else
                    {
                        anyFailed = true;
                        Log.Error(string.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", tempBitItemDefinition.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException("Configuration Exception in Read:BitwiseIndexWriteCommand", ex);
                    anyFailed = true;
                    result.StatusCode = ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }

                // Catches a Bad status from either the read or the write, including write failures
                // that the branch above only logs.
                if (!StatusCode.IsGood(status))
                    anyFailed = true;
                diagnosticCollection.Add(diagnosticInfo);
                itemResultCollection.Add(result);
            }

            return anyFailed ? StatusCode.Bad : status;
        }
  
        /// <summary>
        /// Folds bytes, most significant first, into an int: {0xBA, 0x02} gives 0xBA02. Each byte
        /// shifts the sum left by 8, so past four bytes the earliest bytes are shifted out, and an
        /// empty array gives 0.
        /// </summary>
        int ConvertToInteger(byte[] data)
        {
            int sum = 0;
            for (int i = 0; (i < data.Count()); ++i)
            {
                sum = sum << 8;
                sum |= data[i];
            }
            return sum;
        }
    }
}
