/*
 * Reads item values for an FF command and returns them with one overall status. Read checks the
 * data source's CONNECTIONTYPE. On the fieldbus match, it maps each item to its read DD parameter,
 * builds and executes one OPC group per item, and converts each raw value by the response
 * parameter's DataType. Otherwise it runs each configured transaction against the device or loads
 * cached FF parameter values, then copies matching response parameter values into the results. The
 * _Responses list is shared state: the full constructor fills it and ReadFromCache replaces it per
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Read command with two paths: dortatro fieldbus connections read through OPC groups, and all
    /// other connections run the configured transactions against the device or the cache.
    /// </summary>
    public class ReadCommand : FFCommand
    {
        #region Fields
        /// <summary>
        /// Created empty by the four-argument constructor; the one-argument constructor leaves it
        /// unassigned.
        /// </summary>
        protected Dictionary<string,ConfigurationElement> _TransactionElements;
        #endregion

        #region Constructor
        /// <summary>
        /// Unlike the other constructor, this one neither loads _Responses nor creates
        /// _TransactionElements.
        /// </summary>
        public ReadCommand(IFFDataSource dataSource)
            :base(dataSource)
        { }

        public ReadCommand(IDataSource dataSource, FFCommandDefinition ffCommandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, ffCommandDefinition, ffDeviceConfiguration, channel)
        { 
            // Loaded once here; Read looks up each result's value, DataType, Length and bit layout
            // in this list by parameter name.
            _Responses = GetResponseParameterCollection();
            _TransactionElements = new Dictionary<string, ConfigurationElement>();
        }
        #endregion

    
        #region Public Methods
        /// <summary>
        /// Both output collections are new on every call, and the returned status is that of the
        /// last group or transaction run, not a combination of all of them.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection itemValueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Set before either branch, so the field always holds the context of the latest call.
            _Context = context;

            // Returned unchanged when nothing runs, for example on the OPC path when no item has a
            // read DD parameter.
            StatusCode statusCode = StatusCode.Good;
            itemValueResultCollection = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            // The value must equal this exact, case-sensitive string; a different value, a missing
            // key or a null data source takes the transaction path.
            if (_FFDataSource != null && _FFDataSource.ConnectionProperties != null && _FFDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE") && _FFDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.DortaTro.Fieldbus")
            {
                // Maps item name to read DD parameter name; Add throws ArgumentException if the
                // same item name with a non-empty DD parameter appears twice in itemsToRead.
                Dictionary<string, string> didtionaryItemGroupMap = new Dictionary<string, string>();
                foreach (Item item in itemsToRead)
                {
                    if (_FFDataSource != null && _FFDataSource.FFDeviceConfiguration != null)
                    {
                        // Items whose read DD parameter is null or empty are skipped here and get
                        // no result at all.
                        string itemGroup = _FFDataSource.FFDeviceConfiguration.GetReadDDParameter(item.Name);
                        if (!string.IsNullOrEmpty(itemGroup))
                        {
                            didtionaryItemGroupMap.Add(item.Name, itemGroup);
                        }
                    }
                }
                // One OPC group and one ExecuteCommand call per mapped item, so five items cause
                // five executions.
                foreach (KeyValuePair<string, string> grpName in didtionaryItemGroupMap)
                {
                    KeyValuePair<string, string> kvPair = grpName;
                    // The foreach variable is read-only and cannot be passed by ref, so it is
                    // copied into kvPair first.
                    OPCClientGroup grp = AddReadOPCGroup(ref kvPair);
                    // Without a response parameter of that name, DataType becomes empty and Length
                    // falls back to 10.
                    grp.DataType = _Responses.ToList().Where(x => x.Name == grpName.Key).FirstOrDefault() != null ? _Responses[grpName.Key].DataType : string.Empty;
                    grp.Length = _Responses.ToList().Where(x => x.Name == grpName.Key).FirstOrDefault() != null ? _Responses[grpName.Key].Length : 10;
                    // Overwritten for every group, so a Bad status from an earlier group is lost
                    // if a later one returns Good.
                    statusCode = ExecuteCommand(ref grp, AccessType.Read);
                    foreach (OPCClientSideItem item in grp.ItemCollection)
                    {
                        // When a name repeats across groups, the first result added is kept and
                        // later ones are ignored.
                        if (!itemValueResultCollection.Contains(item.Name))
                        {
                            ItemValueResult itemValueResult = new ItemValueResult();
                            itemValueResult.Name = item.Name;
                            IParameter _Parameter = _Responses.ToList().FindAll(x => x.Name == item.Name).FirstOrDefault();
                            if (_Parameter != null && _Parameter.DataType == "Bool")
                            {
                                // At bit 0 a raw 1 or 0 is used directly as true or false and
                                // added with its own status; any other raw value falls through to
                                // the bit extraction below.
                                if (_Parameter.BitPosition == 0)
                                {
                                    if (item.Value.ToString() == "1" || item.Value.ToString() == "0")
                                    {
                                        itemValueResult.Value = item.Value.ToString() == "1" ? true : false;
                                        itemValueResult.StatusCode = item.ResultID == Opc.ResultID.S_OK ? StatusCode.Good : StatusCode.Bad;
                                        itemValueResultCollection.Add(itemValueResult);
                                        continue;
                                    }
                                }
                                // Keeps the first Length bytes of the value's Int32 bytes.
                                // Example: value 6 with Length 1 gives byte 0x06, whose bits from
                                // index 0 are 0,1,1,0,..., so BitPosition 1 gives true. The (int)
                                // cast unboxes, so Value must be a boxed Int32. Length above 4
                                // makes Array.Copy throw, and BitPosition at or above Length*8
                                // makes the indexer throw.
                                byte[] ba = new byte[_Parameter.Length];
                                
                                Array.Copy(BitConverter.GetBytes((int)item.Value), ba, ba.Length);
                                // On little-endian hosts the bytes stay least significant first,
                                // so BitArray index 0 is the value's lowest bit.
                                if (!BitConverter.IsLittleEndian) Array.Reverse(ba);
                                BitArray bitArray = new BitArray(ba);
                                itemValueResult.Value = bitArray[_Parameter.BitPosition] ? true : false;
                                
                            }
                            else if (_Parameter != null && _Parameter.DataType == "Bits")
                            {
                                // Uses the same byte and bit layout as the Bool branch.
                                byte[] ba = new byte[_Parameter.Length];
                                Array.Copy(BitConverter.GetBytes((int)item.Value), ba, ba.Length);
                                if (!BitConverter.IsLittleEndian) Array.Reverse(ba);
                                BitArray bitArray = new BitArray(ba);
                                string Bits = string.Empty;
                                // Reads BitLength bits starting at BitPosition and writes them most
                                // significant first. Example: bits 1,0,1 give "101", which becomes 5. More
                                // than 16 bits overflow Int16.
                                for (int i = _Parameter.BitPosition; i - _Parameter.BitPosition < _Parameter.BitLength; i++)
                                {
                                    Bits = (bitArray[i] ? "1" : "0") + Bits;
                                }
                                itemValueResult.Value = Convert.ToInt16(Bits, 2);
                            }
                            else if (_Parameter != null && _Parameter.DataType == "BitStatus")
                            {
                                // Uses the same bit extraction as Bool but reports the text Active
                                // or Inactive instead of a boolean.
                                byte[] ba = new byte[_Parameter.Length];
                                Array.Copy(BitConverter.GetBytes((int)item.Value), ba, ba.Length);
                                if (!BitConverter.IsLittleEndian) Array.Reverse(ba);
                                BitArray bitArray = new BitArray(ba);
                                itemValueResult.Value = bitArray[_Parameter.BitPosition] ? "Active" : "Inactive";
                            }
                            else if (_Parameter != null && _Parameter.DataType == "Date")
                            {
                                // Gives month/day/year with two-digit month and day; in a custom
                                // format '/' is replaced by the current culture's date separator,
                                // and string inputs are parsed with the current culture.
                                itemValueResult.Value = Convert.ToDateTime(item.Value).ToString("MM/dd/yyyy");
                            }
                            else if (_Parameter != null && (_Parameter.DataType == "Time" || _Parameter.DataType == "TimeDiff"))
                            {
                                // Time and TimeDiff both keep only the time of day on a 24-hour
                                // clock; ':' is the culture's time separator.
                                itemValueResult.Value = Convert.ToDateTime(item.Value).ToString("HH:mm:ss");
                            }
                            else
                            {
                                // Other data types, and items with no response parameter of that
                                // name, pass the OPC value through unchanged.
                                itemValueResult.Value = item.Value;
                            }
                            // Status comes only from the OPC result code: anything other than S_OK
                            // is Bad, even when a value was converted.
                            itemValueResult.StatusCode = item.ResultID == Opc.ResultID.S_OK ? StatusCode.Good : StatusCode.Bad;
                            itemValueResultCollection.Add(itemValueResult);
                        }
                    }
                }
            }
            else
            {
                // Each transaction runs in turn and results are gathered after each one, so
                // statusCode ends as the status of the last transaction.
                foreach (ConfigurationElement transactionDefinition in GetTransactionCollection())
                {
                    // Only a Device source goes to the device; any other source reads cached FF
                    // parameter values instead.
                    if (context.Source == SOLRELIO.Common.Source.Device)
                    {
                        statusCode = ProcessTransaction(transactionDefinition);
                    }
                    else
                    {
                        statusCode = ReadFromCache(transactionDefinition);
                    }

                    // This runs once per transaction, so with several transactions Add is called
                    // once per transaction for each matching item, each time with its current
                    // value.
                    foreach (Item item in itemsToRead)
                    {
                        // After ReadFromCache, _Responses is this transaction's reply list, so the
                        // lookup sees the values just copied in.
                        Core.IParameter responseParameter = _Responses.Where(x => x.Name == item.Name).FirstOrDefault();
                        if (responseParameter != null)
                        {
                            ItemValueResult result = new ItemValueResult();
                            result.Name = responseParameter.Name;
                            result.Value = responseParameter.Value;
                            // Without a status object the result keeps the default StatusCode of a
                            // new ItemValueResult.
                            if (statusCode != null)
                            {
                                result.StatusCode = (SOLRELIO.Common.StatusCode) statusCode.Code;
                            }
                            itemValueResultCollection.Add(result);
                        }
                    }
                }
            }
            return statusCode;
        }
        #endregion

        /// <summary>
        /// Replaces _Responses with the transaction's reply parameters and fills each one from the
        /// data source's FF parameter of the same name; parameters with no stored value or a null
        /// value keep their current one. Returns Good on both paths, including a null definition.
        /// </summary>
        private StatusCode ReadFromCache(ConfigurationElement transactionDefinition)
        {
            StatusCode statusCode = SOLRELIO.Common.StatusCode.Good;
            if (transactionDefinition == null)
            {
                Log.Error("ReadCommand::ProcessTransaction:Transaction Defintion is null");
                return statusCode;
            }

            // This replaces the list Read uses for lookups, and it stays replaced for later calls
            // of Read.
            _Responses = GetReplyParameters(transactionDefinition);

            // foreach casts each entry to Parameter, so the reply list must hold Parameter objects
            // or an InvalidCastException follows.
            foreach (Parameter responseParameter in _Responses)
            {
                if (responseParameter != null)
                {
                    FFParameter param = _FFDataSource.GetFFParameter(responseParameter.Name);
                    if (param != null && param.Value != null)
                    {
                        responseParameter.Value = param.Value;
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Runs the base command once. The definition is only checked for null and is not passed to
        /// ExecuteCommand; a null definition returns Bad, otherwise ExecuteCommand's status is
        /// returned.
        /// </summary>
        private StatusCode ProcessTransaction(ConfigurationElement transactionDefinition)
        {
            StatusCode statusCode = SOLRELIO.Common.StatusCode.Bad;

            if (transactionDefinition == null)
            {
                Log.Error("ReadCommand::ProcessTransaction:Transaction Defintion is null");
                return statusCode;
            }
            
            statusCode = ExecuteCommand();

            return statusCode;
        }

        #region Not Supported
        /// <summary>
        /// The command only reads; both Write overloads throw NotSupportedException.
        /// </summary>
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValueCollection itemsToWrite, out SOLRELIO.Data.ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            throw new NotSupportedException();
        }

        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValue itemsToWrite, out SOLRELIO.Data.ItemResult results, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();
        }
        #endregion

        protected override void Dispose(bool disposable)
        {
            base.Dispose(disposable);
        }
    }
}
