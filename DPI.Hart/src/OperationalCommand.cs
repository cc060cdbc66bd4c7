/*
 * Runs HART command transactions for writes and reads against a device. For a write, each
 * transaction's request parameters take the caller's value when one is supplied under the same
 * name. Parameters without a supplied value are read through the data source and filled from that
 * result. Reply parameters are then collected and the command is executed. For a read, each
 * transaction's request parameters are converted to integers, its reply parameters become the
 * responses, and the command runs. Any reply whose name matches a requested item is returned with
 * that transaction's status. Both paths fill the shared _Requests and _Responses members before
 * each ExecuteCommand call.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using SOLRELIO.Definitions;
using SOLRELIO.Core;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
namespace SOLRELIO.HART
{
    /// <summary>
    /// This command decodes the operational HART command or custom HART command. It can decodes and generates response/request
    /// Parameters
    /// </summary>
    public  class OperationalCommand:HartCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="hartCommandDefinition"></param>
        /// <param name="hartDeviceConfiguration"></param>
        /// <param name="channel"></param>
        public OperationalCommand(IDataSource dataSource,HartCommandDefinition hartCommandDefinition,IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel )
            : base(dataSource,hartCommandDefinition ,hartDeviceConfiguration ,channel )
        {
        }
        /// <summary>
        /// Writes the specified data to the device
        /// </summary>
        /// <param name="context">contains request id which is used to track exceptions if required</param>
        /// <param name="itemsToWrite">Tag names and values which must be written to device</param>
        /// <param name="results">results correspinding to tagnames sent in input</param>
        /// <param name="diagnosticInfo">diagnonistic info corresponding to individual tags</param>
        /// <returns></returns>
        public override SOLRELIO.Common.StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            StatusCode status = StatusCode.Good;
            results =  new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            foreach (var item in itemsToWrite)
            {
                // One result per input item is created up front, in input order, carrying only its
                // name; the single-item Write depends on index 0 being its item.
                ItemResult temp = new ItemResult(new ItemIdentifier(item.Name)) { };
                results.Add(temp);
            }
            // This collection is created once outside the transaction loop, so names missing from
            // itemsToWrite accumulate across transactions and are read again for each later
            // transaction.
            ItemCollection readCollection = new ItemCollection();
            ConfigurationElementCollection transactionCollection = GetTransactionCollection();
            foreach (ConfigurationElement transaction in transactionCollection)
            {
                if (transaction == null)
                {
                     continue;
                }
                // Every request parameter is added to _Requests whether or not a write value was
                // found; those without one get their value later from the data source read.
                var requestParameterCollection = GetRequestParameters(transaction);
                if (requestParameterCollection.Count > 0)
                {
                    foreach (var reqParam in requestParameterCollection)
                    {//validate write parameters and prepare data to write
                        object writeValue = null;
                        // Matching is by name; for request parameters A and B with only A in
                        // itemsToWrite, A takes the caller's value and B is queued for reading.
                        if (itemsToWrite.Contains(reqParam.Name))
                        {
                            writeValue = itemsToWrite[reqParam.Name].Value;
                        }
                        else
                        {
                            Item temp = new Item(new ItemIdentifier(reqParam.Name));
                            readCollection.Add(temp);
                        }
                        // A supplied null value leaves the parameter's existing value in place and
                        // does not queue it for reading.
                        if (writeValue != null)
                        {
                            reqParam.Value = writeValue;
                        }
                        _Requests.Add(reqParam);  
                    }
                   
                }

                if (readCollection.Count > 0)
                {
                    //fecth register values
                    ItemValueResultCollection itemResult = null;
                    DiagnosticInfoCollection diagInfo = null;

                    status = _HartDataSource.Read(context, readCollection, out itemResult, out diagInfo);
                    // If the read fails, the read-only parameters keep their earlier values and
                    // the command below still runs.
                    if (StatusCode.IsGood(status))
                    {
                        foreach (Core.Parameter param in _Requests)
                        {
                            if (param == null)
                            {
                                continue;
                            }
                            // Only parameters present in the read result are updated; the loop
                            // walks all of _Requests, including entries added for earlier
                            // transactions.
                            if (itemResult.Contains(param.Name))
                            {
                                param.Value = itemResult[param.Name].Value;
                            }
                        }
                    }
                }
                //prepare response write values
                var responseParameterCollection = GetReplyParameters(transaction);
                // Null reply parameters are skipped; the others are appended to _Responses, which
                // also keeps entries from earlier transactions.
                foreach(var reqParams in responseParameterCollection)
                {
                    if (reqParams == null)
                    {
                        continue;
                    }
                    _Responses.Add(reqParams );
                }
                status = ExecuteCommand();
            }
            // Good when there are no transactions; otherwise the status of the last
            // ExecuteCommand, so an earlier failed transaction is not reflected here, and the
            // per-item results are returned without a status.
            return status ;
        }
        /// <summary>
        /// Writes one item: the collection write with that item alone.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            itemsToWrite.Add(itemToWrite);
            ItemResultCollection results;
            DiagnosticInfoCollection diagnostics;
            StatusCode status = Write(context, itemsToWrite, out results, out diagnostics);
            // The collection held one item, so index 0 is its result; it takes the overall status,
            // and the diagnostic carries only that status code.
            result = results.ElementAt(0);
            result.StatusCode = status;
            diagnosticInfo = new DiagnosticInfo(status.Code);
            return status;
        }
        /// <summary>
        /// Specifies the date to be read from the device
        /// </summary>
        /// <param name="context">contains request id which is used to track exceptions if required</param>
        /// <param name="itemsToRead">requested tagnames for reading values</param>
        /// <param name="values">returns only isgood statuscode and values</param>
        /// <param name="diagnosticInfo">always returned as null</param>
        /// <returns></returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();
            // diagnosticInfo stays null on every path of this method.
            diagnosticInfo = null ;
            ConfigurationElementCollection transactionCollection = GetTransactionCollection();
            foreach (ConfigurationElement transaction in transactionCollection)
            {
                // ProcessTransaction sets _Responses again from the same transaction, so the list
                // searched below holds this transaction's replies after the command has run.
                _Responses = GetReplyParameters(transaction);
                status = ProcessTransaction(transaction);
                // Items are matched by exact name against this transaction's replies; an item with
                // no match gets no entry, so values can be shorter than itemsToRead, and a name
                // found in several transactions gives one entry per transaction.
                foreach (Item item in itemsToRead)
                {
                    IParameter hartParameter = _Responses
                    .Where(P => P.Name.Equals(item.Name))
                    .FirstOrDefault();
                      if (hartParameter != null)
                      {
                          ItemValueResult result = new ItemValueResult();
                          result.Name = hartParameter.Name;
                          result.Value = hartParameter.Value;
                          // Each entry carries the status of the transaction that produced it, not
                          // the overall result.
                          result.StatusCode = (StatusCode )status.Code;
                          values.Add(result);
                      }
                }
            }
            // Good when there are no transactions; otherwise the status of the last transaction
            // processed.
            StatusCode retVal = status;
            return retVal; ;
        }
        /// <summary>
        /// Process the particular transaction
        /// </summary>
        /// <param name="transactionDefinition"></param>
        /// <returns></returns>
        private StatusCode ProcessTransaction(ConfigurationElement transactionDefinition)
        {
            // A null transaction returns Bad without executing any command.
            StatusCode retVal = StatusCode.Bad;
            if (transactionDefinition == null)
            {
                Log.Error("OperationalCommand :: ProcessTransaction : Transaction Defintion is null");
               return retVal;
            }
            RequestParameterCollection requestCollection = GetRequestParameters(transactionDefinition);
            // _Requests is only replaced when request parameters exist; otherwise it keeps
            // whatever it already held when the command runs.
            if (requestCollection.Count > 0)
            {
                CalculateDataToWrite(requestCollection);
            }
            _Responses = GetReplyParameters(transactionDefinition);
            retVal = ExecuteCommand();
            return retVal;
        }
        /// <summary>
        /// Performs calculation on parameters before sending it
        /// for eg. if the constant if supposed to specified with a scaling factor
        /// </summary>
        /// <param name="requestCollection"></param>
        void CalculateDataToWrite(RequestParameterCollection requestCollection)
        {
            RequestParameterCollection readCollection = new RequestParameterCollection();
           foreach (Parameter param in requestCollection)
            {
                if (param == null)
                {
                    continue;
                }
                // Every parameter ends with an int value. A constant whose value parses gives that
                // number; for example, "25" gives 25. A non-constant parameter, a null value, or
                // text that int.TryParse rejects, such as "2.5", gives 0; the null case is not
                // logged.
                int value = 0;
                if (param.IsConstantParam)
                {
                    if (param.Value != null)
                    {
                        bool result = int.TryParse(param.Value.ToString(), out value);
                        if (!result)
                        {
                            Log.Error(string.Format("OperationalCommand :: CalculateDataToWrite : Failed to parse the request value for the parameter {0}", param.Name));
                        }
                    }
                }
                else
                {
                    Log.Error(string.Format("OperationalCommand :: CalculateDataToWrite : hartparameter is not a constant parameter {0}", param.Name));
                }
                param.Value = value;
            
                readCollection.Add((Parameter)param);
            }
            // The rebuilt collection, without null entries and with integer values, replaces
            // _Requests for the command that follows.
            _Requests = readCollection;  
        }
    } 
}
