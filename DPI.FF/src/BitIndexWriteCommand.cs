/*
 * Writes single bits that are packed into larger process values, along with any standalone
 * parameters, to a fieldbus device. The collection Write first reads each affected process item
 * once and sets or clears the requested bits in a per-call dictionary. It then copies written
 * values, packed results and freshly read values into the request parameters, and drops bit
 * parameters from _Requests so only process items and standalone parameters remain to be sent. On
 * one connection type each written item goes out as its own OPC write; otherwise the base
 * ExecuteCommand runs. The single-item Write delegates to the collection overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;
using SOLRELIO.Common;
using SOLRELIO.Data;
using DataSource = SOLRELIO.Network.DataSource;
using SOLRELIO.Core;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Represents a class that implements BitIndexWriteCommand
    /// </summary>
    public class BitIndexWriteCommand : FFCommand
    {
        #region Variables
        /// <summary>
        /// Source of the parameter definitions: each written item is matched here by name to find
        /// its bit position and the name of the process item that packs it.
        /// </summary>
        RequestParameterCollection _RequestParamater;
        /// <summary>
        /// Bit width in bits (Length in bytes times 8) of the last process item or standalone
        /// parameter handled; Write sets it and GetWriteReverseData turns it back into a byte
        /// count.
        /// </summary>
        int _ProcessItemLength;
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the new instance of the <BitIndexWriteCommand> class
        /// </summary>
        public BitIndexWriteCommand(SOLRELIO.Network.IDataSource dataSource, FFCommandDefinition commandDefinition, IFFDeviceConfiguration ffConfiguration, SOLRELIO.Network.IChannel channel)
            : base(dataSource, commandDefinition, ffConfiguration, channel)
        {
            // _Requests is the collection Write prunes down to process items and standalone
            // parameters before sending; _RequestParamater is the one used for name lookups.
            _Requests = GetRequestParameterCollection();
            _RequestParamater = GetRequestParameterCollection();
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Called to pass requests to the command (in case of a single-element write operation).
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The new ItemValue of the native item.</param>
        /// <param name="result">A status code indicating whether the WriteItemDictionary call was successful.</param>
        /// <param name="diagnosticInfo">The diagnostic information contained within the passed ItemValue.</param>
        /// <returns></returns>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // The single item is wrapped so the collection overload does all the work. Its
            // per-item result is copied back into result; diagnostics are not copied here.
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(itemToWrite);
            StatusCode sc = StatusCode.Good;
            result = new ItemResult();
            diagnosticInfo = new DiagnosticInfo();
            ItemResultCollection resultCollection = new ItemResultCollection();
            DiagnosticInfoCollection diagnosticInfos = new DiagnosticInfoCollection();

            // The collection overload adds one result per item in order, so the first entry
            // belongs to itemToWrite.
            sc = Write(context, itemsToWrite, out resultCollection, out diagnosticInfos);
            // Only the first result is kept; if the collection is empty, as when the request
            // parameters are null, result stays the blank ItemResult created above.
            foreach (ItemResult itemResult in resultCollection)
            {
                result = itemResult;
                break;
            }

            return sc;
        }

        /// <summary>
        /// Called to pass requests to the command.
        /// </summary>
        /// <param name="context">An optional context passed by calling client.</param>
        /// <param name="itemsToWrite">List of items to be written.</param>
        /// <param name="resultCollection">The set of detailed results for the write operation.</param>
        /// <param name="diagnosticInfo">Optional field containing detailed diagnostic information. May be null.</param>
        /// <returns>Returns true if the write was successful or not.</returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            Dictionary<string, object> dictionary = new Dictionary<string, object>();   //Stores the output result per DD data
            diagnosticInfo = null;
            _Context = context;

            // Without request definitions nothing is written and Good is returned with an empty
            // result collection.
            if (_RequestParamater == null)
            {
                Log.Debug("BitIndexWriteCommand::Write: request parameter is null.");
                return status;
            }

            // First pass: builds the packed value of each process item in dictionary, keyed by
            // process item name. Every item gets a result entry up front, whatever happens to it
            // later.
            foreach (ItemValue item in itemsToWrite)
            {
                FFParameter processItem = null;
                ItemResult itemResult = new ItemResult(new ItemIdentifier(item.Name));
                resultCollection.Add(itemResult);

                // Items with no matching definition are logged and skipped; their result entry
                // stays as created.
                IParameter param = _RequestParamater.ToList().Find(x => x.Name == item.Name);

                if (param == null)
                {
                    Log.Debug("BitIndexWriteCommand::Write: request parameter is null.");
                    continue;
                }

                if (!string.IsNullOrEmpty(param.ProcessItemName))
                {
                    // Because of the as cast, a process item that is not an FFParameter is treated
                    // as missing and the bit is skipped.
                    processItem = _RequestParamater.ToList().Find(x => x.Name == param.ProcessItemName) as FFParameter;

                    if (processItem != null)
                    {

                        // The first bit for a process item in this call starts from the device's
                        // current value; later bits build on the dictionary entry, so several bits
                        // of one process item combine into one value.
                        if (!dictionary.ContainsKey(processItem.Name))
                        {
                            ItemValueResultCollection resultValues = null;
                            DiagnosticInfoCollection diagnosicInfoCollection = null;
                            // Instantiate the collection to be read.
                            ItemCollection readCollection = new ItemCollection();
                            readCollection.Add(new Item(processItem.Name));
                            status = _FFDataSource.Read(context, readCollection, out resultValues, out diagnosicInfoCollection);
                            // A failed read ends the whole write at once with that status, before
                            // anything has been sent.
                            if (!StatusCode.IsGood(status))
                            {
                                return status;
                            }

                            // If the read succeeds but has no value for the process item, nothing
                            // is stored, and the next bit of the same process item triggers
                            // another read.
                            if (StatusCode.IsGood(status) && resultValues.Contains(processItem.Name))
                            {
                                _ProcessItemLength = processItem.Length * 8;
                                int processItemValue = 0;
                                // If the value read cannot be parsed as an int, this bit is
                                // skipped.
                                if (!int.TryParse(resultValues[processItem.Name].Value.ToString(), out processItemValue))
                                {
                                    Log.Error("BitIndexWriteCommand::Write: Failed to parse the process item value");
                                    continue;
                                }

                                // Positions count from the most significant bit of the process
                                // item. Example: Length 2 gives 16 bits, so Position 0 maps to bit
                                // 15 (value 32768) and Position 3 to bit 12 (4096).
                                int nPosition = _ProcessItemLength - 1 - param.Position;
                                // Only exactly 1 sets the bit; 0 and any other number clear it.
                                // Convert.ToInt16 throws on values it cannot convert.
                                int bitValue = Convert.ToInt16(item.Value);
                                if (bitValue == 1)
                                {
                                    processItemValue |= Convert.ToInt32(bitValue << nPosition);
                                    dictionary[processItem.Name] = processItemValue;
                                }
                                else
                                {
                                    // Clearing ANDs with the complement of the mask, e.g. 0xFFFF
                                    // with bit 15 cleared gives 0x7FFF, leaving all other bits as
                                    // they were.
                                    processItemValue &= ~(Convert.ToInt32(1 << nPosition));
                                    dictionary[processItem.Name] = processItemValue;
                                }
                            }
                        }
                        else
                        {
                            // Takes the bit width from this process item.
                            _ProcessItemLength = processItem.Length * 8;
                            // Same bit update as above, applied to the value already built for
                            // this process item earlier in this call.
                            int processItemValue = Convert.ToInt32(dictionary[processItem.Name]);
                            int nPosition = _ProcessItemLength - 1 - param.Position;
                            int bitValue = Convert.ToInt16(item.Value);
                            if (bitValue == 1)
                            {
                                processItemValue |= Convert.ToInt32(bitValue << nPosition);
                                dictionary[processItem.Name] = processItemValue;
                            }
                            else
                            {
                                processItemValue &= ~(Convert.ToInt32(1 << nPosition));
                                dictionary[processItem.Name] = processItemValue;
                            }
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
            }


            // Second pass: fills the value of every request parameter and queues those that were
            // neither written nor computed, so one read can fetch them.
            ItemCollection readItemCollection = new ItemCollection();


            foreach (IParameter param in _RequestParamater)
            {
                ItemValue item = null;
                IParameter itemPro = _RequestParamater.ToList().Find(x => x.Name == param.Name);

                if (itemsToWrite.Contains(param.Name))
                {
                    item = itemsToWrite[param.Name];
                    // If no ProcessItem then it's a single parameter
                    if (string.IsNullOrEmpty(param.ProcessItemName))
                    {
                        // A standalone parameter's value is parsed as an int; text that is not a
                        // whole number leaves 0, e.g. "12" gives 12 and "1.5" gives 0.
                        _ProcessItemLength = itemPro.Length * 8;
                        object tempValue = item.Value;
                        int intValue = 0;
                        int.TryParse(tempValue.ToString(), out intValue);
                        itemPro.Value = intValue;
                    }
                    else
                    {
                        // A bit parameter keeps the raw written value; its bit has already gone
                        // into the process item's packed value.
                        itemPro.Value = item.Value;
                    }
                }
                else
                {

                    Item readItem = new Item(new ItemIdentifier(param.Name));

                    // Unwritten parameters not built in the first pass are queued once each for
                    // the read below; process items built there take their packed value from
                    // dictionary.
                    if (!dictionary.ContainsKey(param.Name) && !readItemCollection.Contains(readItem))
                    {
                        readItemCollection.Add(readItem);
                    }
                    else
                    {
                        itemPro.Value = dictionary[param.Name];
                        if (string.IsNullOrEmpty(itemPro.ProcessItemName))
                        {
                            object bit_value = itemPro.Value;
                            itemPro.Value = bit_value;

                        }
                    }
                }

                // Bit parameters leave _Requests, so only whole process items and standalone
                // parameters are read back and sent.
                if (!String.IsNullOrEmpty(param.ProcessItemName))
                {
                    _Requests.Remove(param);
                }
            }

            // One read fetches every queued parameter, and results are matched by name onto the
            // remaining requests. A failed read leaves its status, which a later command execution
            // replaces.
            if (readItemCollection.Count > 0)
            {
                ItemValueResultCollection readResultCollection = null;
                DiagnosticInfoCollection readDiagnosicInfoCollection = null;

                status = _FFDataSource.Read(context, readItemCollection, out readResultCollection, out readDiagnosicInfoCollection);

                if (StatusCode.IsGood(status))
                {
                    foreach (IParameter param in _Requests)
                    {
                        if (readResultCollection.Contains(param.Name))
                        {
                            param.Value = readResultCollection[param.Name].Value;
                        }
                    }
                }
            }
            //Added the code to process the write command using OPC Channel
            if (_FFDataSource != null && _FFDataSource.ConnectionProperties != null && _FFDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE") && _FFDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.DortaTro.Fieldbus")
            {
                // On this connection type, every written item that has a write DD name gets its
                // own OPC write, keyed by item name with the DD name as value.
                Dictionary<string, string> wrDDList = new Dictionary<string, string>();
                foreach (ItemValue item in itemsToWrite)
                {
                    // _FFDataSource is non-null inside this branch, so this check only requires a
                    // device configuration; without one the item is not sent.
                    if (_FFDataSource == null || _FFDataSource.FFDeviceConfiguration != null)
                    {
                        // The request that holds the written item supplies its write DD name: its
                        // process item, or the parameter itself when standalone.
                        IParameter param = GetWriteRequest(item.Name);
                        if (param != null)
                        {
                            // The DD name is looked up by the request's name, so every bit of one
                            // process item maps to that process item's DD parameter; an empty name
                            // means the item is not sent.
                            string wrItemName = _FFDataSource.FFDeviceConfiguration.GetWriteDDParameter(param.Name);
                            if (!String.IsNullOrEmpty(wrItemName))
                            {
                                wrDDList.Add(item.Name, wrItemName);
                            }
                        }
                    }

                }
                // Two bits of the same process item make two entries and so two writes of the same
                // packed value. The status of the last write is returned, replacing earlier ones.
                foreach (var ddItm in wrDDList)
                {
                    // The foreach variable cannot be passed by ref, so a local copy is made.
                    var t_rem = ddItm;
                    // Each OPC write sends the value of the request that holds the item. For a
                    // packed item, that is the value with the changed bits.
                    IParameter param = GetWriteRequest(ddItm.Key);
                    if (param != null)
                    {
                        var opcGr = AddWriteOPCGroup(ref t_rem, param.Value);
                        status = ExecuteCommand(ref opcGr, AccessType.Write);
                    }
                }

            }
            else
                status = this.ExecuteCommand();
            return status;
        }

        /// <summary>
        /// This function returns the reverse of the bits in the 32bit data
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetWriteReverseData(object value)
        {
            // Mirrors the bit order of a value over _ProcessItemLength bits, so that field must be
            // set first. Example: with one byte, value 1 gives "128"; with four bytes, value 1
            // gives "2147483648". Text that is not a uint returns an empty string.
            string _processItemValue = string.Empty;

            uint _value = 0;

            if (!uint.TryParse(value.ToString(), out _value))
            {
                Log.Error("BitIndexWriteCommand::GetReverseData:Failed to parse the result value");
                return _processItemValue;
            }

            int bytelength = this._ProcessItemLength / 8;
            byte[] AllBytes = new byte[bytelength];
            // Takes the low bytelength bytes from BitConverter, which come low byte first on
            // little-endian machines.
            Array.Copy(BitConverter.GetBytes(_value), AllBytes, bytelength);

            BitArray bits = new BitArray(AllBytes);
            BitArray bits2 = new BitArray(bits.Length);

            int bit_count = bits.Length;

            for (int i = bit_count - 1; i >= 0; i--)
            {
                // Bit i moves to bit count-1-i; BitArray numbers bits from the lowest bit of the
                // first byte.
                bits2[bit_count - i - 1] = bits[i];
            }

            byte[] ReverseBits = new byte[Math.Abs(bits2.Count / 8)];
            bits2.CopyTo(ReverseBits, 0);
            // A four-byte result is rebuilt as a uint; a single byte is returned directly.
            if (bytelength != 1)
            {
                _processItemValue = Convert.ToUInt32(BitConverter.ToUInt32(ReverseBits, 0).ToString()).ToString();
            }
            else
            {
                _processItemValue = Convert.ToUInt32(ReverseBits[0].ToString()).ToString();
            }
            return _processItemValue;
        }

        /// <summary>
        /// Returns the remaining request that holds the given written item.
        /// </summary>
        private IParameter GetWriteRequest(string itemName)
        {
            IParameter itemParam = _RequestParamater.ToList().Find(x => x.Name == itemName);
            if (itemParam == null)
                return null;
            // A bit parameter resolves to its process item and a standalone parameter to itself.
            // Example: a bit in process item P returns P's request, which holds the packed value.
            string requestName = string.IsNullOrEmpty(itemParam.ProcessItemName) ? itemParam.Name : itemParam.ProcessItemName;
            // Returns null if the request is absent from _Requests or is not an FFParameter.
            return _Requests.FirstOrDefault(x => x.Name == requestName) as FFParameter;
        }
        #endregion
        /// <summary>
        /// Reading is not offered by this command, and every call throws.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }
    }
}
