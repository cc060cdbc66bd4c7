/*
 * Reads bit parameters that are packed into larger process values, plus standalone parameters, and
 * returns one result per requested item in request order. On the connection type checked in Read,
 * each item's process item is fetched through its own OPC read group, and the value is stored on
 * the process item's response parameter; on other connections the base ExecuteCommand runs. Each
 * bit is then extracted from the process item's value once GetReverseData has turned it into a
 * 32-bit decimal string, while a standalone parameter returns that decimal string itself. Writing
 * is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Represents a class that implements BitIndexCommand
    /// </summary>
    public class BitstringBitwiseReadCommand : FFCommand
    {
        #region Variables

        /// <summary>
        /// Length in bytes times 8 of the parameter last decoded; Read sets it before each
        /// GetReverseData call.
        /// </summary>
        int _ProcessItemLength;
        /// <summary>
        /// Packed value as a decimal string. It is worked out again for each bit from that bit's
        /// own process item.
        /// </summary>
        string _ProcessItemValue = string.Empty;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes the new instance of the <BitIndexCommand> class
        /// </summary>
        public BitstringBitwiseReadCommand(SOLRELIO.Network.IDataSource dataSource, FFCommandDefinition tag, IFFDeviceConfiguration config, SOLRELIO.Network.IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // Read looks up every requested item and its process item in this collection and
            // stores their values there.
            _Responses = GetResponseParameterCollection();
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Called when a read request is processed.
        /// </summary>
        /// <param name="context">An optional context passed by calling client.</param>
        /// <param name="itemsToRead">List of items to be read.</param>
        /// <param name="values">The values read for the items.</param>
        /// <param name="diagnosticInfo">Optional field containing detailed diagnostic information. May be null.</param>
        /// <returns>Returns true if the read was successful or not.</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            StatusCode sc = StatusCode.Good;
            // Results are created up front in request order, so an early return still leaves one
            // entry per item, possibly without a value.
            values = new ItemValueResultCollection();
            diagnosticInfo = null;
            _Context = context;

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = new ItemValueResult(new ItemIdentifier(item.Name));
                values.Add(itemValueResult);
            }
            if (_FFDataSource != null && _FFDataSource.ConnectionProperties != null && _FFDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE") && _FFDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.DortaTro.Fieldbus")
            {
                // Maps each requested item name to the read DD name of its process item; items
                // whose response or DD name is missing get no OPC read.
                Dictionary<string, string> rdDDList = new Dictionary<string, string>();

                foreach (Item item in itemsToRead)
                {
                    if (_FFDataSource == null || _FFDataSource.FFDeviceConfiguration != null)
                    {
                        FFParameter param = _Responses.ToList().Find(x => x.Name == item.Name) as FFParameter;
                        if (param != null)
                        {
                            // The DD name comes from the process item name, so bits sharing a
                            // process item each make their own read of the same DD parameter.
                            string rdItemName = _FFDataSource.FFDeviceConfiguration.GetReadDDParameter(param.ProcessItemName);
                            if (!String.IsNullOrEmpty(rdItemName))
                            {
                                rdDDList.Add(item.Name, rdItemName);
                            }
                        }
                    }

                }

                foreach (var grpName in rdDDList)
                {
                    KeyValuePair<string, string> t_rem = grpName;
                    // The foreach variable cannot be passed by ref, so a local copy is made.
                    OPCClientGroup opcGr = AddReadOPCGroup(ref t_rem);
                    // The group takes its data type and length from the item's response; the
                    // fallbacks of an empty type and length 10 apply only when no response has
                    // that name.
                    opcGr.DataType = _Responses.ToList().Where(x => x.Name == grpName.Key).ToList().FirstOrDefault() != null ? _Responses[grpName.Key].DataType : String.Empty;
                    opcGr.Length = _Responses.ToList().Where(x => x.Name == grpName.Key).ToList().FirstOrDefault() != null ? _Responses[grpName.Key].Length : 10;
                    // A Bad status or a connection failure stops the remaining reads, but the
                    // decoding loop below still fills results from whatever values are present.
                    sc = ExecuteCommand(ref opcGr, AccessType.Read);
                    if (sc == StatusCode.Bad.Code)
                        break;
                    else if (sc == 0x80050000) //Failed to connect to OPC server
                        break;
                    // The value read for a bit item is stored on its process item's response,
                    // where the decoding loop below picks it up.
                    foreach (OPCClientSideItem currentOpcItem in opcGr.ItemCollection)
                    {
                        if (itemsToRead.Contains(currentOpcItem.Name))
                        {
                            IParameter processItem;
                            IParameter ffPara = _Responses.ToList().FindAll(x => x.Name == currentOpcItem.Name).ToList().FirstOrDefault();
                            ffPara = _Responses.ToList().FindAll(x => x.Name == currentOpcItem.Name).ToList().FirstOrDefault();
                            processItem = _Responses.ToList().FindAll(x => x.Name == ffPara.ProcessItemName).ToList().FirstOrDefault();

                            if (processItem != null)
                            {
                                processItem.Value = currentOpcItem.Value;
                            }

                        }
                    }
                }
            }
            else
                sc = this.ExecuteCommand();


            // Decoding pass: fills each requested result from the response values and copies the
            // command status into it.
            foreach (ItemValueResult valueResult in values)
            {
                IParameter param;
                IParameter processParam = null;

                if (itemsToRead.Contains(valueResult.Name))
                {
                    param = _Responses.ToList().FindAll(x => x.Name == valueResult.Name).ToList().FirstOrDefault();

                    if (param == null)
                    {
                        Log.Debug("BitStringBitwiseReadCommand::Read: parameter is null.");
                        continue;
                    }

                    if (!String.IsNullOrEmpty(param.ProcessItemName))
                    {
                        processParam = _Responses.ToList().Find(x => x.Name == param.ProcessItemName);
                        // The packed value is worked out for each bit from its own process item.
                        _ProcessItemValue = string.Empty;
                        if (String.IsNullOrEmpty(_ProcessItemValue))
                        {
                            _ProcessItemLength = processParam.Length * 8;
                            _ProcessItemValue = GetReverseData(processParam.Value);
                        }
                        long temp_value;

                        // If the packed value is not a number, as when GetReverseData returned
                        // empty for a null value, Read returns at once and later results keep no
                        // value.
                        if (!long.TryParse(_ProcessItemValue, out temp_value))
                        {
                            Log.Debug("BitStringBitwiseReadCommand::Read:Failed to parse the ProcessItem value");
                            return sc;
                        }


                        // Keeps only the low 32 bits.
                        temp_value = 4294967295 & temp_value;

                        // Shift binds tighter than &, so only the bit at Position is kept, counted
                        // from the least significant bit. Example: packed 5 (binary 101) with
                        // Position 2 gives 4, and with Position 1 gives 0.
                        temp_value = temp_value & 1 << param.Position;

                        // Bool parameters get true for any set bit; other types get the bit's
                        // weight, e.g. 4 rather than 1 for Position 2.
                        if (param.DataType == "Bool")
                        {
                            param.Value = (temp_value == 0) ? false : true;
                            valueResult.Value = param.Value;
                            if (sc != null)
                                valueResult.StatusCode = sc.Code;
                        }
                        else
                        {
                            param.Value = temp_value;
                            valueResult.Value = param.Value;
                            if (sc != null)
                                valueResult.StatusCode = sc.Code;
                        }
                    }
                    else
                    {
                        // A standalone parameter returns the decimal string of its whole value,
                        // not a number; e.g. bytes {0x01, 0x02} give "513".
                        _ProcessItemValue = string.Empty;
                        if (String.IsNullOrEmpty(_ProcessItemValue))
                        {
                            _ProcessItemLength = param.Length * 8;
                            _ProcessItemValue = GetReverseData(param.Value);
                        }

                        valueResult.Value = _ProcessItemValue;
                        if (sc != null)
                            valueResult.StatusCode = sc.Code;
                    }
                }
            }
            return sc;
        }

        /// <summary>
        /// This function returns the reverse of the bits in the 32bit data
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetReverseData(object value)
        {
            // The empty string returned here makes Read's parse fail and stop decoding.
            if (value == null)
                return string.Empty;

            byte[] AllBytes = new byte[4];

            // Up to the first four bytes are used, with the first byte as the lowest. Text is
            // read as a whole number.
            byte[] valData = value as byte[];

            if (valData == null)
            {
                uint tempVal;
                // Text that is not a whole number from 0 to 4294967295 leaves the value at 0,
                // which gives "0".
                if (uint.TryParse(value.ToString(), out tempVal))
                {
                    // BitConverter gives the bytes in machine order, low byte first on
                    // little-endian machines, so converting back returns the parsed number.
                    AllBytes = BitConverter.GetBytes(tempVal);
                }
            }
            else
            {
                Array.Copy(valData, AllBytes, Math.Min(valData.Length, 4));
            }

            // Missing high bytes stay zero. For example, a single byte 0xA5 gives "165".
            return BitConverter.ToUInt32(AllBytes, 0).ToString();
        }

        #endregion
        /// <summary>
        /// Writing is not offered by this read command; both Write overloads throw.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }

        public override StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();
        }
    }

}
