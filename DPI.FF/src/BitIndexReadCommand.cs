/*
 * Reads bit-packed values for a fieldbus device and hands each requested item either one bit or
 * the whole bit-reversed packed value. Read first fills its response parameters, either through
 * one read group per process data parameter for one connection type or through a single command
 * run otherwise. It then walks the results and unpacks bits with GetReverseData. Read and
 * GetReverseData share the _ProcessItemLength and _ProcessItemValue fields, so the length must be
 * set before GetReverseData runs. Writing is not supported.
 */
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SOLRELIO.FF
{
    [CLSCompliant(true)]
    public class BitIndexReadCommand : FFCommand
    {
        /// <summary>
        /// Holds the bit-reversed packed value as a decimal string; it is empty when no value has
        /// been computed or the reversal failed.
        /// </summary>
        private string _ProcessItemValue = string.Empty;
        /// <summary>
        /// Width of the packed value in bits (byte length times 8); GetReverseData reads it to know
        /// how many bytes to reverse.
        /// </summary>
        private int _ProcessItemLength;
        private RequestParameterCollection _RequestParamater;

        public BitIndexReadCommand(IDataSource dataSource, FFCommandDefinition tag, IFFDeviceConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            _Responses = GetResponseParameterCollection();
            _Requests = GetRequestParameterCollection();
            _RequestParamater = GetRequestParameterCollection();
        }

        #region ICommand Members

        /// <summary>
        /// Returns the last status from reading, and every result gets that same status code; a
        /// parse failure returns early and leaves later results without values.
        /// </summary>
        public override SOLRELIO.Common.StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            StatusCode result = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfo = null;

            _Context = context;

            foreach (var tmp in itemsToRead)
            {
                ItemValueResult output = new ItemValueResult(new ItemIdentifier(tmp.Name));
                values.Add(output);
            }

            // Only this connection type reads through per-parameter read groups; any other type
            // runs the command once for all items.
            if (_FFDataSource != null
                && _FFDataSource.ConnectionProperties != null
                && _FFDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE")
                && _FFDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.DortaTro.Fieldbus")
            {
                // Maps each requested item name to the DD parameter name that its packed process
                // item resolves to; items with no response parameter or no resolved name are
                // skipped.
                Dictionary<string, string> _ProcessDataParameters = new Dictionary<string, string>();
                foreach (var item in itemsToRead)
                {
                    if (_FFDataSource == null || _FFDataSource.FFDeviceConfiguration != null)
                    {
                        FFParameter _BitIndexStream = _Responses.ToList().Find(x => x.Name == item.Name) as FFParameter;

                        if (_BitIndexStream != null)
                        {
                            string ProcessItemName = _FFDataSource.FFDeviceConfiguration.GetReadDDParameter(_BitIndexStream.ProcessItemName);

                            if (!string.IsNullOrEmpty(ProcessItemName))
                            {
                                _ProcessDataParameters.Add(item.Name, ProcessItemName);
                            }
                        }
                    }
                }

                foreach (var pdParameter in _ProcessDataParameters)
                {
                    KeyValuePair<string, string> temp = pdParameter;
                    OPCClientGroup readGroup = AddReadOPCGroup(ref temp);
                    // Each process data parameter runs its own read group. The first failing
                    // status is kept.
                    StatusCode groupResult = ExecuteCommand(ref readGroup, AccessType.ByDevice);
                    if (result.Code.Equals(StatusCode.Good.Code))
                    {
                        result = groupResult;
                    }
                    // Results are copied into the response parameter named as the matched
                    // parameter's process item, so the packed value lands where the unpacking loop
                    // below reads it.
                    foreach (var item in readGroup.ItemCollection)
                    {
                        if (itemsToRead.Contains(item.Name))
                        {
                            IParameter ffParam = _Responses.ToList().FindAll(x => x.Name == item.Name).ToList().FirstOrDefault();
                            ffParam = _Responses.ToList().FindAll(x => x.Name == ffParam.ProcessItemName).ToList().FirstOrDefault();
                            if (ffParam != null)
                            {
                                ffParam.Value = item.Value;
                            }
                        }
                    }
                }
            }
            else
            {
                result = ExecuteCommand();
            }

            foreach (ItemValueResult valueResult in values)
            {
                FFParameter ffParam2 = null;
                // Resetting here means the packed value is read from the process item again for
                // each result.
                _ProcessItemValue = string.Empty;
                if (itemsToRead.Contains(valueResult.Name))
                {
                    IParameter param = _Responses.Where(x => x.Name == valueResult.Name).FirstOrDefault();

                    // A parameter with a process item is a single bit of that item; one without is
                    // reported as the whole packed value.
                    if (!string.IsNullOrEmpty(param.ProcessItemName))
                    {
                        ffParam2 = _Responses.Where(x => x.Name == param.ProcessItemName).FirstOrDefault() as FFParameter;
                        // The reversed packed value is kept in a field and computed again for
                        // each item.
                        if (string.IsNullOrEmpty(_ProcessItemValue))
                        {
                            // The length must be set before GetReverseData, which uses it to size
                            // its byte buffer.
                            _ProcessItemLength = ffParam2.Length * 8;
                            _ProcessItemValue = GetReverseData(ffParam2.Value);
                        }

                        long val;
                        // GetReverseData returns an empty string on null or unparseable input,
                        // which fails here too.
                        if (!long.TryParse(_ProcessItemValue, out val))
                        {
                            Log.Error("BitIndexReadCommand::Read:Failed to parse the ProcessItem value");
                            return result;
                        }

                        // Reversing the bits and then shifting by length minus position minus one
                        // gives the bit at that position counted from the least significant bit.
                        // For value 5 (00000101) with length 1, the reversed value is 160;
                        // position 0 shifts by 7 to get 1 and position 1 shifts by 6 to get 2,
                        // masked to 0.
                        long setValue = ((val >> (_ProcessItemLength - param.Position - 1)) & 1);
                        // A Bool parameter gets true or false; any other data type gets the bit as
                        // a long, 0 or 1.
                        if (param.DataType == "Bool")
                        {
                            param.Value = (setValue != 0);
                            valueResult.Value = param.Value;
                            valueResult.StatusCode = result.Code;
                        }
                        else
                        {
                            param.Value = setValue;
                            valueResult.Value = param.Value;
                            valueResult.StatusCode = result.Code;
                        }
                    }
                    else
                    {
                        // The packed parameter itself reports its reversed value as a decimal
                        // string.
                        if (string.IsNullOrEmpty(_ProcessItemValue))
                        {
                            _ProcessItemLength = param.Length * 8;
                            _ProcessItemValue = GetReverseData(param.Value);
                        }
                        valueResult.Value = _ProcessItemValue;
                        valueResult.StatusCode = result.Code;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the value as a uint, takes its low _ProcessItemLength/8 bytes (little-endian on a
        /// little-endian host), and mirrors the bits of that span.
        /// </summary>
        private string GetReverseData(object value)
        {
            string result = string.Empty;
            uint temp = 0;

            if (value == null)
            {
                Log.Error("BitIndexReadCommand::GetReverseData:Failed to parse the result value");
                return result;
            }
            if (!uint.TryParse(value.ToString(), out temp))
            {
                Log.Error("BitIndexReadCommand::GetReverseData:Failed to parse the result value");
                return result;
            }

            int count = _ProcessItemLength / 8;

            byte[] readBytes = new byte[count];
            // BitConverter.GetBytes of a uint gives 4 bytes.
            Array.Copy(BitConverter.GetBytes(temp), readBytes, count);

            BitArray bitArray = new BitArray(readBytes);
            BitArray bitArrayReverse = new BitArray(bitArray.Length);

            int length = bitArray.Length - 1;

            // BitArray numbers bits from the least significant bit of the first byte, so mirroring
            // index i to length minus i reverses the whole span. For one byte, bit 0 becomes bit
            // 7.
            for (int i = length; i >= 0; i--)
            {
                bitArrayReverse[length - i] = bitArray[i];
            }

            byte[] reverseBytes = new byte[Math.Abs(bitArrayReverse.Count / 8)];
            bitArrayReverse.CopyTo(reverseBytes, 0);

            // ToUInt32 needs 4 bytes, so two- and three-byte spans are padded with zero high bytes
            // before conversion; a single byte is returned directly.
            if (count != 1)
            {
                Array.Resize(ref reverseBytes, Math.Max(reverseBytes.Length, 4));
                result = BitConverter.ToUInt32(reverseBytes, 0).ToString();
            }
            else
            {
                result = reverseBytes[0].ToString();
            }

            return result;
        }

        #endregion
        /// <summary>
        /// Only reading is supported; both Write overloads throw NotSupportedException.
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
