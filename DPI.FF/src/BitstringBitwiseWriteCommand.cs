/*
 * Writes single bits into fieldbus process items. For each written item linked to a process item,
 * it reads the process item's current value the first time it is needed, sets or clears the bit at
 * the item's position, and keeps one combined value per process item across the batch. It then
 * trims the request collection down to the process items that carry a combined value and reads any
 * unwritten bit items. The write is sent either as one OPC group per written item, when the
 * connection type matches a given string, or through the base ExecuteCommand. _RequestParamater
 * serves as the lookup of every parameter, while _Requests is refilled on each Write and is what
 * the send and GetWriteRequest use.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Derived implementation of FFCommand for BitstringBitwise_W command type
    /// </summary>
    public class BitstringBitwiseWriteCommand : FFCommand
    {
        #region Data Members

        /// <summary>
        /// Request parameter collection object.
        /// </summary>
        private Core.RequestParameterCollection _RequestParamater;

        /// <summary>
        /// ProcessItemLength
        /// </summary>
        private int _ProcessItemLength;

        #endregion Data Members

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the BitstringBitwiseWriteCommand class.
        /// </summary>
        /// <param name="dataSource">Parent Data source for the commands.</param>
        public BitstringBitwiseWriteCommand(IDataSource dataSource, FFCommandDefinition commandDefinition, IFFDeviceConfiguration ffConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffConfiguration, channel)
        {
            // Two separate calls fill the two collections. Write removes entries from _Requests
            // but only searches _RequestParamater, so the latter stays the full lookup of defined
            // parameters.
            _Requests = GetRequestParameterCollection();
            _RequestParamater = GetRequestParameterCollection();
        }

        #endregion       

        /// <summary>
        /// Only Write is supported.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToWrite"></param>
        /// <param name="resultCollection"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            StatusCode result = StatusCode.Good;
            // Refilled at the start of every call, so removals made by a previous Write do not
            // carry over.
            _Requests = GetRequestParameterCollection();
            resultCollection = new ItemResultCollection();
            // Maps a process item name to its combined uint value, so several bits of one process
            // item in a batch fold into a single value.
            Dictionary<string, object> ProcessitemValue = new Dictionary<string, object>();
            diagnosticInfo = null;
            _Context = context;
            foreach (var item in itemsToWrite)
            {
                IParameter processItem = null;
                ItemResult itemResult = new ItemResult(new ItemIdentifier(item.Name));
                // The result is added before any skip or early return, so every item reached gets
                // an entry holding only its identifier.
                resultCollection.Add(itemResult);
                IParameter param = _RequestParamater.ToList().Find(x => x.Name == item.Name);
                if (param == null)
                {
                    Log.Debug("BitStringBitwiseWriteCommand::Read: parameter is null.");
                    continue;
                }

                // Only items linked to a process item are bit writes; items without a
                // ProcessItemName are set as whole values in the second loop.
                if (!string.IsNullOrEmpty(param.ProcessItemName))
                {
                    processItem = _RequestParamater.ToList().Find(x => x.Name == param.ProcessItemName) as FFParameter;
                    if (processItem != null)
                    {
                        if (!ProcessitemValue.ContainsKey(processItem.Name))
                        {
                            ItemValueResultCollection readResult = null;
                            DiagnosticInfoCollection readDiagnosticInfoCollection = null;
                            ItemCollection readItemCollection = new ItemCollection();
                            readItemCollection.Add(new Item(processItem.Name));
                            // A failed read ends the whole write with that status, and nothing
                            // from this batch is sent.
                            result = _FFDataSource.Read(context, readItemCollection, out readResult, out readDiagnosticInfoCollection);
                            if (!SOLRELIO.Common.StatusCode.IsGood(result))
                            {
                                return result;
                            }
                            // When the read gives no value for the item, nothing is
                            // cached and the bit is dropped. A later item of the same process item
                            // then reads the device again.
                            if (SOLRELIO.Common.StatusCode.IsGood(result) && readResult.Contains(processItem.Name))
                            {
                                // Stored in bits, so a 2-byte process item gives 16;
                                // GetWriteReverseData turns it back into a byte count.
                                _ProcessItemLength = processItem.Length * 8;
                                // Example: Position 3 gives mask 8, and a read value of 0x05
                                // becomes 0x0D when the item value is nonzero. C# uses only the
                                // low five bits of the shift count for a uint.
                                uint getBit = Convert.ToUInt32(1u << param.Position);
                                // Any nonzero value, negative included, sets the bit; only zero
                                // clears it.
                                if (Convert.ToInt16(item.Value) == 0)
                                {
                                    ProcessitemValue.Add(processItem.Name, Convert.ToUInt32(((ItemValue)readResult[processItem.Name]).Value) & ~getBit);
                                }
                                else
                                {
                                    ProcessitemValue.Add(processItem.Name, Convert.ToUInt32(((ItemValue)readResult[processItem.Name]).Value) | getBit);
                                }
                            }
                        }
                        else
                        {
                            // Later bits of the same process item change the cached value instead
                            // of reading again. From a read value of 0x05, setting position 1
                            // gives 0x07, and then clearing position 0 gives 0x06.
                            uint getBit = Convert.ToUInt32(1u << param.Position);
                            if (Convert.ToInt16(item.Value) == 0)
                            {
                                ProcessitemValue[processItem.Name] = Convert.ToUInt32(ProcessitemValue[processItem.Name]) & ~getBit;
                            }
                            else
                            {
                                ProcessitemValue[processItem.Name] = Convert.ToUInt32(ProcessitemValue[processItem.Name]) | getBit;
                            }
                        }
                    }
                }
            }

            ItemCollection readEICollection = new ItemCollection();
            // A second pass over every defined parameter sets request values and decides which
            // requests remain.
            foreach (var param in _RequestParamater)
            {
                ItemValue itemValue = null;
                IParameter paramList = _RequestParamater.ToList().Find(x => x.Name == param.Name);
                if (itemsToWrite.Contains(param.Name))
                {
                    itemValue = itemsToWrite[param.Name];
                    if (string.IsNullOrEmpty(param.ProcessItemName))
                    {
                        _ProcessItemLength = paramList.Length * 8;
                        object value = itemValue.Value;
                        int tempValue = 0;
                        // int.TryParse leaves 0 when the text does not parse, so a non-numeric
                        // value is written as 0.
                        int.TryParse(value.ToString(), out tempValue);
                        paramList.Value = tempValue;
                    }
                    else
                    {
                        paramList.Value = itemValue.Value;
                    }
                }
                else
                {
                    Item item = new Item(new ItemIdentifier(param.Name));
                    // Bit items missing from this batch, and not themselves a cached process item,
                    // are collected for one read.
                    if (!string.IsNullOrEmpty(param.ProcessItemName) && !ProcessitemValue.ContainsKey(param.Name) && !readEICollection.Contains(item))
                    {
                        readEICollection.Add(item);
                    }
                    else if (ProcessitemValue.ContainsKey(param.Name))
                    {
                        // A process item changed in this batch takes its combined value.
                        paramList.Value = ProcessitemValue[param.Name];
                        if (string.IsNullOrEmpty(paramList.ProcessItemName))
                        {
                            var value = paramList.Value;
                            paramList.Value = value;
                        }
                    }
                }
                // Bit items and every parameter without a combined value are removed, so _Requests
                // keeps only the process items built above.
                if (!string.IsNullOrEmpty(param.ProcessItemName) || !ProcessitemValue.ContainsKey(param.Name))
                {
                    _Requests.Remove(param);
                }
            }
            if (readEICollection.Count > 0)
            {
                ItemValueResultCollection eiResult = null;
                DiagnosticInfoCollection eiDiagnosticInfoCollection = null;
                // This status replaces result. If the OPC path below adds no group, it becomes the
                // returned status.
                result = _FFDataSource.Read(context, readEICollection, out eiResult, out eiDiagnosticInfoCollection);
                if (SOLRELIO.Common.StatusCode.IsGood(result))
                {
                    foreach (var command in _Requests)
                    {
                        // Only requests still left in _Requests can take a value from this read.
                        if (eiResult.Contains(command.Name))
                        {
                            command.Value = ((ItemValue)eiResult[command.Name]).Value;
                        }
                    }
                }
            }
            // An exact, case-sensitive match on the connection type selects the OPC path. Any
            // other or missing value goes to the base ExecuteCommand.
            if (_FFDataSource != null
                && _FFDataSource.ConnectionProperties != null
                && _FFDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE")
                && _FFDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.DortaTro.Fieldbus")
            {
                //Preparing OPC Group nad OPC Items. 
                Dictionary<string, string> opcDDItemList = new Dictionary<string, string>();
                foreach (var item in itemsToWrite)
                {
                    if (_FFDataSource == null || _FFDataSource.FFDeviceConfiguration != null)
                    {
                        // Each written item maps to the DD item of the request for its process item.
                        // Adding the same item name twice would throw in Dictionary.Add.
                        FFParameter writeParameter = GetWriteRequest(item.Name);
                        if (writeParameter != null)
                        {
                            string strDDItemID = _FFDataSource.FFDeviceConfiguration.GetWriteDDParameter(writeParameter.Name);
                            if (!string.IsNullOrEmpty(strDDItemID))
                            {
                                opcDDItemList.Add(item.Name, strDDItemID);
                            }
                        }
                    }
                }

                //Adding OPC Group to OPC Server and executing the command.       
                foreach (KeyValuePair<string, string> opcItem in opcDDItemList)
                {
                    KeyValuePair<string, string> tempKeyValuePair = opcItem;
                    // Two bits of one process item resolve to the same request and DD item, so
                    // that item is sent once per bit, each time with the same combined value.
                    FFParameter writeParameter = GetWriteRequest(opcItem.Key);
                    if (writeParameter != null)
                    {
                        //Adding group to OPC Server and executing the command.
                        OPCClientGroup clientGroupName = AddWriteOPCGroup(ref tempKeyValuePair, writeParameter.Value);
                        // Each execution overwrites result, so the returned status is that of the
                        // last group executed.
                        result = ExecuteCommand(ref clientGroupName, AccessType.ReadWrite);
                    }
                }
            }
            else
            {
                //Executing Read-Write Command
                result = ExecuteCommand();
            }
            // The per-item results carry no status set here; the outcome is in the returned
            // status.
            return result;
        }

        /// <summary>
        /// Compiles item values into single request which in in turn compiles to single command.
        /// </summary>
        /// <param name="itemToWrite"></param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // The single item is wrapped in a collection so the whole bit-combining logic runs for
            // it.
            ItemValueCollection itemCollection = new ItemValueCollection();
            itemCollection.Add(itemToWrite);

            StatusCode statusCode = StatusCode.Good;
            result = new ItemResult();
            diagnosticInfo = new DiagnosticInfo();

            ItemResultCollection resultCollection = new ItemResultCollection();
            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();

            // The status and the first result from the collection write are returned.
            statusCode = Write(context, itemCollection, out resultCollection, out diagnosticInfoCollection);
            // Only the first result is kept. The diagnostic collection from the collection Write
            // is discarded, and the returned diagnosticInfo stays a new, empty object.
            foreach (ItemResult itemResult in resultCollection)
            {
                result = itemResult;
                break;
            }

            return statusCode;
        }

        /// <summary>
        /// Returns the remaining request that holds the process item of the given item.
        /// </summary>
        private FFParameter GetWriteRequest(string itemName)
        {
            IParameter param = _RequestParamater.ToList().Find(x => x.Name == itemName);
            // An item linked to a process item resolves to that process item's request; any other
            // name is looked up as itself. The result is null when Write removed the request or it
            // is not an FFParameter.
            string requestName = (param != null && !string.IsNullOrEmpty(param.ProcessItemName)) ? param.ProcessItemName : itemName;
            return _Requests.FirstOrDefault(x => x.Name == requestName) as FFParameter;
        }

        /// <summary>
        ///  To Get from Tables: GetReverseData( m_chProcessItem, m_chProcessItem_Length * 8 );
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetWriteReverseData(object value)
        {
            ulong tempValue;
            // On failure TryParse leaves tempValue at 0, so 0 is what gets reversed.
            if (!ulong.TryParse(value.ToString(), out tempValue))
            {
                Log.Error("BitIndexReadCommand::GetReverseData:Failed to parse the result value");
            }
            // The byte width comes from the last _ProcessItemLength that Write set.
            int readLength = _ProcessItemLength / 8;
            byte[] outValue = new byte[readLength];
            // Takes the first readLength bytes of the 8-byte array from BitConverter, which is in
            // machine byte order.
            Array.Copy(BitConverter.GetBytes(tempValue), outValue, readLength);
            BitArray bits1 = new BitArray(outValue);
            // Create a BitArray of the requested number of bits.
            BitArray bits = new BitArray(bits1.Length);
            int size = bits1.Length;
            // Reverses bit order across the whole width; BitArray bit i is bit i%8 of byte i/8.
            // Example with 2 bytes on a little-endian machine: value 1 gives bytes 01 00, bit 0
            // moves to bit 15, the bytes become 00 80, and 32768 is returned.
            for (int i = size - 1; i >= 0; i--)
                bits[size - i - 1] = bits1[i];
            byte[] bitsBytes = new byte[Math.Abs(bits.Count / 8)];
            bits.CopyTo(bitsBytes, 0);//bitsBytes is the retval
            // Every width other than 2 bytes is read back as a 32-bit value.
            if (readLength != 2)
            {
                return BitConverter.ToUInt32(bitsBytes, 0).ToString();
            }
            else
            {
                return BitConverter.ToUInt16(bitsBytes, 0).ToString();
            }
        }
        /// <summary>
        /// Reading is not offered by this command, and any call throws NotSupportedException.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }
    }
}
