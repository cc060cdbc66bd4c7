using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Runs the operational transactions configured for this command. Each transaction fills
    /// _Requests and _Responses, and ExecuteCommand then sends them.
    /// </summary>
    public class OperationalCommand : FFCommand
    {
        /// <summary>
        /// Constructor for Write 
        /// </summary>
        /// <param name="dataSource">instance of DataSource</param>
        /// <param name="ffCommandDefinition">FFCommandDefinition</param>
        /// <param name="ffDeviceConfiguration">Instance of FFDeviceConfiguration</param>
        /// <param name="channel">The communication channel.</param>
        public OperationalCommand(IDataSource dataSource, FFCommandDefinition ffCommandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel):base(dataSource,ffCommandDefinition,ffDeviceConfiguration,channel)
        {
           
        }

        /// <summary>
        ///     Processes a set of requests to write values to the server. 
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToWrite">The set of items of items to write.</param>
        /// <param name="results">The result for each item to write.</param>
        /// <param name="diagnosticInfo">The set of StatusCodes with detailed information.</param>
        /// <returns>
        ///     The global status code if operation fails. If the operation succeeds, each StatusCode is returned result set by
        ///     the server.
        /// </returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            var statusCode = StatusCode.Good;
            // Both outputs are always non-null, even for an empty write set; diagnosticInfo is
            // never filled in this method.
            results = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            
            //Prepare a result for every item to write
            foreach (var itemValue in itemsToWrite) 
            {
                // Each result holds only the item name. The outcome of the write is carried by the
                // returned status code.
                var result =new ItemResult(new ItemIdentifier(itemValue.Name));
                // Results keep the order of itemsToWrite, one per item, including names that match
                // no request.
                results.Add(result);
            }

            // the list of items to read
            ItemCollection itemsToReadList = new ItemCollection();
            //If the transaction definition is not null, retreive the request and reply parameter
            foreach (ConfigurationElement transactionDefinition in GetTransactionCollection())
            {
                // A null transaction definition is skipped: nothing is read or sent and the status
                // is not changed.
                if (transactionDefinition != null)
                {
                    // With no requests, no values are taken from the write set, but the read of
                    // any queued items, the reply list and ExecuteCommand still run for this
                    // transaction.
                    var requests = GetRequestParameters(transactionDefinition);

                    //Continue if there is no any request to process
                    if (requests.Count > 0)
                    {
                        //Take the value to write for each request, or queue the item to be read
                        foreach (IParameter request in requests)
                        {
                            // Stays null for requests that are read, so their configured value is
                            // kept until the read below fills it.
                            object requestValue = null;
                            // A request named in the write set takes the caller's value. Any other
                            // request is queued for reading so that it goes out with the value
                            // read back.
                            if (itemsToWrite.Contains(request.Name))
                            {
                                // Only the value is taken from the caller's item; its other fields
                                // are not used.
                                requestValue = itemsToWrite[request.Name].Value;
                            }
                            else
                            {
                                var itemToRead = new Item(new ItemIdentifier(request.Name));
                                itemsToReadList.Add(itemToRead);
                            }

                            // A null write value leaves the request's configured value in place.
                            if (requestValue != null)
                            {
                                request.Value = requestValue;
                            }
                            // Every request is queued, whether its value was written or is still
                            // to be read. Read values are filled in below.
                            _Requests.Add(request);
                        }
                    }

                    //Read items
                    if (itemsToReadList.Count > 0)
                    {
                        // The read's diagnostics are discarded; they are not copied to
                        // diagnosticInfo.
                        ItemValueResultCollection valueResults;
                        DiagnosticInfoCollection diagnosticInfoResults;
                        // If this read is not Good, the queued requests keep their configured
                        // values. ExecuteCommand still runs, and its status replaces this one.
                        statusCode = _FFDataSource.Read(context, itemsToReadList, out valueResults, out diagnosticInfoResults);
                        if (StatusCode.IsGood(statusCode))
                        {
                            // The foreach casts each entry to Parameter, so a request of another
                            // IParameter type throws InvalidCastException here.
                            foreach (Parameter parameter in _Requests)
                            {
                                // Only parameters that came back from the read are overwritten.
                                // Values supplied by the caller are not in valueResults.
                                if (parameter != null && valueResults.Contains(parameter.Name))
                                {
                                    // The read result is cast to ItemValue; an entry of another
                                    // type throws.
                                    parameter.Value = ((ItemValue)valueResults[parameter.Name]).Value;
                                }
                            }
                        }
                    }


                    // Null reply entries are skipped, so ExecuteCommand only sees real response
                    // parameters.
                    var reply = GetReplyParameters(transactionDefinition);

                    foreach (IParameter item in reply)
                    {
                        if (item != null)
                        {
                            _Responses.Add(item);
                        }
                    }

                    // The status of each transaction overwrites the previous one, so the caller
                    // gets the status of the last transaction.
                    statusCode = ExecuteCommand();

                }
            }
            // Good when no non-null transaction was configured.
            return statusCode;
        }



        /// <summary>
        ///     Fetches a set of values from the server.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToRead">The list of items to read.</param>
        /// <param name="values">The list of read items with value and quality information (or status code).</param>
        /// <param name="diagnosticInfo">The set of StatusCodes with detailed information.</param>
        /// <returns>
        ///     The global status code if operation fails. If the operation succeeds, each StatusCode is returned result set by
        ///     the server.
        /// </returns>
        /// <remarks>
        ///     The list of items to read cannot be modified in the ReadCommands.
        /// </remarks>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
        {
            _Context = context;
            var statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            // No diagnostics are produced on read; callers get null.
            diagnosticInfo = null;
            //For each transaction get the responses and assign to the values of the corresponding read definition 
            foreach (ConfigurationElement transaction in GetTransactionCollection())
            {
                // ProcessTransaction assigns _Responses again after its null check, so this
                // assignment is the one matched against only when the definition is null.
                _Responses = GetReplyParameters(transaction);
                // No null check is made here; a null transaction gives Bad for the items it
                // matches, and a later transaction can overwrite that status.
                statusCode = ProcessTransaction(transaction);

                // Items with no reply of the same name (case-sensitive, first match) get no entry.
                // Each value carries its transaction's status.
                foreach (var item in itemsToRead)
                {
                    // A response with a null Name throws NullReferenceException here and ends the
                    // read.
                    var responseParam = _Responses.Where(P => P.Name.Equals(item.Name)).FirstOrDefault();
                    if (responseParam != null)
                    {
                        var result = new ItemValueResult{Name = responseParam.Name,Value = responseParam.Value,StatusCode = statusCode};
                        // An item that matches in several transactions gets one entry per
                        // transaction.
                        values.Add(result);
                    }
                }
            }

            // The status of the last transaction is returned, or Good when none is configured.
            return statusCode;
        }


        /// <summary>
        /// Process the transaction.
        /// </summary>
        /// <param name="transactionDefinition">Instance of OperationalTransaction.</param>
        /// <returns>StatusCode of the write operation.</returns>
        private StatusCode ProcessTransaction(ConfigurationElement transactionDefinition)
        {
            // A null definition returns Bad without sending anything.
            var statusCode = StatusCode.Bad;
            if (transactionDefinition == null)
            {
                Log.Debug("OperationalCommand :: ProcessTransaction : Transaction Defintion is null");
                return statusCode;
            }


            // Retreive all the request parameter
            var requests = GetRequestParameters(transactionDefinition);

            //Calculate request value based on the type
            if (requests.Count > 0)
            {
                // Replaces _Requests with integer request values before sending.
                CalculateDataToWrite(requests);
            }

            
            //Retreive all the response parameter
            _Responses = GetReplyParameters(transactionDefinition);

            //Send request and receive response
            statusCode = ExecuteCommand();

            return statusCode;
        }

        /// <summary>
        /// Calculates value of the requests based on the type.
        /// </summary>
        /// <param name="requestCollection">The request parameters.</param>
        private void CalculateDataToWrite(RequestParameterCollection requestCollection)
        {
            // Every non-null request is sent as an int. For example, a constant with value "12" is
            // sent as 12. A null value, an unparseable text or a non-constant parameter is sent as
            // 0.
            var ffparameterCollection = new RequestParameterCollection();
            // The foreach casts each entry to Parameter; another IParameter type throws
            // InvalidCastException.
            foreach (Parameter requestParam in requestCollection)
            {
                if (requestParam != null)
                {
                    // Int32.TryParse sets reqValue to 0 when it fails, so every fallback path
                    // sends 0.
                    int reqValue = 0;
                    if (requestParam.IsConstantParam)
                    {
                        // A null value skips the parse and is sent as 0 without any log entry.
                        if (requestParam.Value != null && !Int32.TryParse(requestParam.Value.ToString(), out reqValue))
                        {
                            Log.Error(string.Format("OperationalCommand :: CalculateDataToWrite : Failed to parse the request value for the parameter {0}", requestParam.Name));
                        }
                    }
                    else
                    {
                        Log.Error(string.Format("OperationalCommand :: CalculateDataToWrite : ffparameter is not a constant parameter {0}", requestParam.Name));
                    }
                    // The value is replaced on the parameter object itself, not on a copy.
                    requestParam.Value = reqValue;
                    // Only non-null requests reach the new collection, so null entries are dropped
                    // from _Requests.
                    ffparameterCollection.Add(requestParam);
                }
            }
            // Replaces _Requests instead of appending to it.
            _Requests = ffparameterCollection;
        }
        /// <summary>
        /// Single-item writes are not supported; callers must use the collection overload above.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo)
        {
            throw new NotSupportedException();
        }
    }
}
