/*
 * Carries one channel query at a time through an FDT data-exchange transaction. ExecuteRequest
 * takes _CurrentRequest, hex-encodes its payload in GetCommandData, fills a DataExchangeRequest
 * template in PrepareTransactionRequestXml, and passes the XML to TransactionRequest under the
 * query's session ID. HandleTransactionResponse parses the reply and either resends through
 * ExecuteRequest (timeout, communication status, delayed response) or writes status and data into
 * the query's AsyncQueryResult, marks it completed and sets _TransactionEvent. Resends reuse the
 * same query and its RetryCount. A DelayedResponseManager is created on demand; its
 * DRRequestExecution callback resends while the manager is active and completes the query as dead
 * otherwise.
 */
using System;
using System.Linq;
using C5;

using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.Network;

namespace SOLRELIO.HartDTM
{
    /// <summary>
    /// This class is responsible for packet processing like response timeout, packet retification etc..., 
    /// </summary>
    public class HartTransactionManager : TransactionManager
    {        
        /// <summary>
        /// Created on the first busy, initiate or running reply and released by
        /// DisposeDelayedResponse once a final reply arrives, a dead state is reported, or Dispose
        /// runs.
        /// </summary>
        private IDelayedResponseManager _DRResponseManager;
        /// <summary>
        /// Read-request packets of at least LongPacketLength bytes are trimmed as long packets and
        /// those of at least ShortPacketLength bytes as short ones; see GetCommandData.
        /// </summary>
        private const int ShortPacketLength = 10;
        private const int LongPacketLength = 14;

        /// <summary>
        /// Initializes a new instance of the transaction manager class.
        /// </summary>   
        public HartTransactionManager(GlobalInterfaceTableManger git) 
            : base(git)
        {                                       
            // Assigned after the base constructor has run, so this value wins over any set there.
            _TransactionTimeout = 600000;
        }

    #region Protected Methods

        /// <summary>
        /// Returns true only when TransactionRequest accepts the XML; the query then stays open
        /// until HandleTransactionResponse or the delayed-response callback completes it. Every
        /// false return except the two null checks first marks the query completed with a Bad
        /// status and no data.
        /// </summary>
        protected override bool ExecuteRequest()
        {
            var isTransactionRequestSucceeded = false;
            if (_CurrentRequest == null)
            {
                Log.Error("HartTransactionManager::ExecuteRequest: IChannelQuery pointer is Null.");
                return isTransactionRequestSucceeded;
            }

            var queryResponse = _CurrentRequest.AsyncResult as AsyncQueryResult;
            if (queryResponse == null)
            {
                Log.Error("HartTransactionManager::ExecuteRequest: AsyncResult pointer is Null.");
                return isTransactionRequestSucceeded;
            }

            /// Get the command number to execute the transaction
            short commandNumber = _CurrentRequest.CommandNumber;
            // -1 is the only command number rejected here; neither the payload nor the XML is
            // built for it.
            if (commandNumber == -1)
            {
                Log.Error("HartTransactionManager::ExecuteRequest: Unable to get the commandNumber, Failed to execute the transaction");
                queryResponse.IsCompleted = true;
                queryResponse.Response.StatusCode = (uint)Status.BadNotWritable;
                queryResponse.Response.Data = null;
                return isTransactionRequestSucceeded;
            }

            string commandData = GetCommandData();            
            /// Prepare dataExchangeRequestXml           
            string dataExchangeRequestXml = PrepareTransactionRequestXml(commandNumber, commandData);
            
            Log.Debug(string.Format("HartTransactionManager::ExecuteRequest:Request Data for command number {0} and request data {1}", commandNumber, dataExchangeRequestXml));

            // An empty XML covers a missing template file and an empty _CommunicationReference
            // alike, and both are reported as BadCommunicationError.
            if (string.IsNullOrEmpty(dataExchangeRequestXml))
            {
                Log.Error(string.Format("HartTransactionManager::ExecuteRequest:Failed to execute the command {0}.Unable to get the transaction request xml.", commandNumber));
                queryResponse.Response.Data = null;
                queryResponse.Response.StatusCode = (uint)Status.BadCommunicationError;
                queryResponse.IsCompleted = true;
                return isTransactionRequestSucceeded;
            }
            
            // The session ID is the invoke ID, so every resend of a query uses the same ID.
            string invokeId                                         = _CurrentRequest.Context.SessionID.ToString();
            /// Trigger the transaction request
            isTransactionRequestSucceeded                           = TransactionRequest(invokeId, dataExchangeRequestXml);
            if (!isTransactionRequestSucceeded)
            {
                Log.Error(string.Format("HartTransactionManager::ExecuteCommand:Communication pointer is rejecting transaction request for the command no {0}", commandNumber));
                queryResponse.IsCompleted = true;
                queryResponse.Response.Data                         = null;
                queryResponse.Response.StatusCode                   = (uint)Status.BadCommunicationError;
            }
            return isTransactionRequestSucceeded;
        }

        /// <summary>
        /// Produces the payload as uppercase hex without separators, so bytes 0x0A and 0xFF give
        /// "0AFF"; a missing request or non-byte[] data gives an empty string.
        /// </summary>
        private string GetCommandData()
        {
            string commandData                                      = string.Empty;
            if (_CurrentRequest == null || _CurrentRequest.Data == null)            
            {
                Log.Error("HartTransactionManager :: GetPacketData: Unable to get packet data. Channel query is Null");
                return commandData;
            }
            
            byte[] packetData                                       = new byte[0];
            var packetInformation                                   = _CurrentRequest.Data as byte[];
            if (packetInformation == null)
            {
                return commandData;
            }

            if (_CurrentRequest.IsWriteRequest == false)
            {
                // Read requests are trimmed by length: a 20-byte packet gives 6 bytes copied from
                // indexes 13 to 18, a 12-byte packet gives 2 bytes from indexes 9 and 10, and
                // anything under 10 bytes gives no payload. In both cases the last byte of the
                // packet is left out.
                if (packetInformation.Length >= LongPacketLength)
                {
                    packetData                                      = new byte[packetInformation.Length - LongPacketLength];
                    Buffer.BlockCopy(packetInformation, 13, packetData, 0, packetData.Length);
                }
                else if (packetInformation.Length >= ShortPacketLength)
                {
                    packetData                                      = new byte[packetInformation.Length - ShortPacketLength];
                    Buffer.BlockCopy(packetInformation, 9, packetData, 0, packetData.Length);
                }
            }
            else
            {
                //Write Command - get the data alone
                packetData                                          = packetInformation;
            }
            commandData                                             = BitConverter.ToString(packetData);
            commandData                                             = commandData.Replace("-", string.Empty);
            return commandData;
        }

        private string PrepareTransactionRequestXml(short commndNumber, string data)
        {
            string dataExchangeRequestXml                           = string.Empty;
            // A missing resource name is only logged; loading is still attempted with just the
            // fixed folder prefix.
            string resourcePath                                     = GetResourcePath("GetDataExchangeRequest");
            if (string.IsNullOrEmpty(resourcePath))
            {
                Log.Error(string.Format("HartTransactionManager::PrepareTransactionRequestXml: Resource {0} is not defined in the package", "GetDataExchangeRequest"));
            }
            resourcePath                                            = "036D1498-387B-11D4-86E1-00E0987270B9\\" + resourcePath;
            var dataExchangeRequest                                 = new DataExchangeRequest(_SchemaPath);
            if (dataExchangeRequest.LoadFromFile(resourcePath))
            {
                // Without a communication reference no XML is built and the empty string is
                // returned, even though the template loaded.
                if (string.IsNullOrEmpty(_CommunicationReference))
                {
                    return dataExchangeRequestXml;
                }
                Log.Debug(string.Format("HartTransactionManager::PrepareTransactionRequestXml:Send Command Request xml for Command number {0} and xml {1}", commndNumber, dataExchangeRequestXml));
                // Command number, hex data and communication reference are written into the loaded
                // template before Build serialises it.
                dataExchangeRequest.SetCommandNumber(commndNumber);
                dataExchangeRequest.SetData(data);
                dataExchangeRequest.SetCommunicationReference(_CommunicationReference);
                dataExchangeRequestXml                              = dataExchangeRequest.Build();
            }
            else
            {
                Log.Error(string.Format("HartTransactionManager::PrepareTransactionRequestXml: Failed to load Resource {0} from the package", "GetDataExchangeRequest"));
            }
            return dataExchangeRequestXml;
        }
        
        /// <summary>
        /// Apart from the parse-failure exit, which completes and signals on its own, each branch
        /// either returns after starting a resend or a delayed-response cycle, leaving the query
        /// open and the event unset, or falls through to the end, which marks the query completed
        /// and sets _TransactionEvent.
        /// </summary>
        public override void HandleTransactionResponse(string invokeId, string responseXml)
        {
            if (_CurrentRequest == null)
            {
                Log.Error("HartTransactionManager::HandleTransactionResponse: Failed to handle transaction response.Current request is null");
                return;
            }
            // queryResponse is used without a null check, so the current request must carry an
            // AsyncQueryResult.
            var queryResponse = _CurrentRequest.AsyncResult as AsyncQueryResult;
            var responseParser                                      = new DataExchangeResponse(_SchemaPath);
            if (!responseParser.LoadXml(responseXml))
            {
                queryResponse.Response.StatusCode = (uint)StatusCode.Bad;
                queryResponse.Response.Data = null;
                queryResponse.IsCompleted = true;
                Log.Error(string.Format("HartTransactionManager::HandleTransactionResponse: Failed to load Xml response {0}, Failed to parse the response data", responseXml));
                if (_TransactionEvent != null)
                {
                    _TransactionEvent.Set();
                }
                return;
            }
            Log.Debug(string.Format("HartTransactionManager::HandleTransactionResponse:Response xml for command number {0} and {1} ==>", responseParser.GetCommandNumber(), responseXml));
            
            string communicationError                               = responseParser.GetCommunicationError();
            CommunicationErrorType commnErrorType                   = CommunicationErrorType.noError;
            if (!string.IsNullOrEmpty(communicationError))
            {
                Log.Error("HartDeviceDTMBase::GetCommunicationErrorType: Communication Error");                
                // The error text is matched to CommunicationErrorType by name, ignoring case; a
                // text that names no member makes Enum.Parse throw ArgumentException.
                commnErrorType                                      = (CommunicationErrorType)Enum.Parse(typeof(CommunicationErrorType),communicationError,true);
            }
            if (commnErrorType.Equals(CommunicationErrorType.timeout))
            {
                Log.Error("HartTransactionManager::HandleTransactionResponse: Bad Timeout");
                // Inform transactiondata
                var query                                           = _CurrentRequest.AsyncResult as AsyncQueryResult;
                // A timeout is resent until RetryCount reaches NumberOfRetry, and each resend that
                // is sent returns without signalling the event.
                if (query.RetryCount < _CurrentRequest.Context.NumberOfRetry)
                {
                    query.RetryCount++;
                    // If the resend itself fails, ExecuteRequest has already completed the query,
                    // so only the event is set here.
                    if (!ExecuteRequest() && _TransactionEvent != null)
                    {
                        _TransactionEvent.Set();
                    }
                    return; // Transaction is executed one more time                                
                }

                queryResponse.Response.StatusCode = (uint)Status.BadTimeout;
                queryResponse.Response.Data = null;
                queryResponse.Response.DiagnosticInfo = new DiagnosticInfo { StatusCode = (uint)Status.BadTimeout, AdditionalInfo = "BadTimeout" };
            }
            else if (commnErrorType.Equals(CommunicationErrorType.noError))
            {
                // A busy, initiate or running reply leaves the query open; the delayed-response
                // manager is created once, subscribed to OnDRRequestExecution, and asked to
                // schedule another cycle.
                if (IsRetryRequired(responseParser))
                {
                    if (_DRResponseManager == null)
                    {
                        _DRResponseManager                          = new DelayedResponseManager();                        
                        _DRResponseManager.DRRequestExecution       += OnDRRequestExecution;
                    }
                    _DRResponseManager.SetDRExecutionCycle();
                    return;
                }
                // A dead delayed response completes the query with no data and ends the
                // delayed-response cycle.
                if (IsDRDead(responseParser))
                {
                    queryResponse.Response.Data = null;
                    queryResponse.Response.StatusCode = (uint)Status.BadCommunicationError;
                    queryResponse.Response.StatusCode = (uint)responseParser.GetCommandResposne();
                    queryResponse.Response.DiagnosticInfo = new DiagnosticInfo { StatusCode = (uint)Status.BadCommunicationError, AdditionalInfo = "Delayed Response Dead" };
                    queryResponse.IsCompleted = true;
                    DisposeDelayedResponse();
                }
                else if (responseParser.GetCommunicationStatus() != -1)
                {
                    AsyncQueryResult query                          = _CurrentRequest.AsyncResult as AsyncQueryResult;
                    // Equality ends the retries: with NumberOfRetry 2, counts 0 and 1 resend, and
                    // the reply seen at count 2 completes the query with BadCommunicationError.
                    if (_CurrentRequest.Context.NumberOfRetry == query.RetryCount)
                    {
                        query.RetryCount++;
                        queryResponse.Response.Data = null;
                        queryResponse.Response.StatusCode = (uint)Status.BadCommunicationError;
                        queryResponse.Response.DiagnosticInfo = new DiagnosticInfo { StatusCode = (uint)Status.BadCommunicationError, AdditionalInfo = "Communication status error" };
                        queryResponse.IsCompleted = true;                        
                    }
                    else
                    {
                        query.RetryCount++;
                        if (!ExecuteRequest() && _TransactionEvent != null)
                        {
                            _TransactionEvent.Set();
                        }
                        return; // Transaction is executed one more time 
                    }
                }
                else
                {
                    // No communication error, no pending or dead delayed response, and a
                    // communication status of -1 lead to normal processing of the reply data.
                    ProcessResponseData(responseParser);
                    DisposeDelayedResponse();
                }
            }
            else
            {
                Log.Error("HartTransactionManager::HandleTransactionResponse: Bad Timeout");
                // Any other communication error type is reported as BadUnknownResponse with no
                // data.
                queryResponse.Response.StatusCode = (uint)Status.BadUnknownResponse;
                queryResponse.Response.Data = null;
                queryResponse.Response.DiagnosticInfo = new DiagnosticInfo { StatusCode = (uint)Status.BadTimeout, AdditionalInfo = "BadUnknownResponse" };
            }
            queryResponse.IsCompleted = true;
            if (_TransactionEvent != null)
            {
                _TransactionEvent.Set();
            }
        }

        private void DisposeDelayedResponse()
        {
            if (_DRResponseManager != null)
            {
                // Unsubscribing first detaches this instance's handler before the manager is
                // disposed, and clearing the field lets the next busy reply create a fresh
                // manager.
                _DRResponseManager.DRRequestExecution   -= OnDRRequestExecution;
                _DRResponseManager.Dispose();
                _DRResponseManager                          = null;
            }
        }

        /// <summary>
        /// True only for the Busy, Initiate and Running delayed-response codes; a null parser gives
        /// false.
        /// </summary>
        private bool IsRetryRequired(DataExchangeResponse responseParser)
        {
            bool isRetryRequired                                    = false;
            if (responseParser == null)
            {
                return isRetryRequired;
            }
            int commandResponse = responseParser.GetCommandResposne();
            if (commandResponse == (int)DelayedResponse.Busy || commandResponse == (int)DelayedResponse.Initiate || commandResponse == (int)DelayedResponse.Running)
            {
                isRetryRequired                                     = true;
            }
            return isRetryRequired;
        }

        /// <summary>
        /// True only for the Dead code; a null parser gives false.
        /// </summary>
        private bool IsDRDead(DataExchangeResponse responseParser)
        {
            bool isDRDead = false;
            if (responseParser == null)
            {
                return isDRDead;
            }

            int commandResponse = responseParser.GetCommandResposne();
            if (commandResponse == (int)DelayedResponse.Dead)
            {
                isDRDead                                            = true;
            }
            return isDRDead;
        }

        /// <summary>
        /// Runs on each DRRequestExecution cycle. While the manager is active the request is sent
        /// again, and a failed send ends the cycle and sets the event, since ExecuteRequest has
        /// already completed the query. Once the manager is inactive, the query is completed as
        /// dead.
        /// </summary>
        private void OnDRRequestExecution()
        {
            if (_DRResponseManager != null)
            {
                if (_DRResponseManager.IsDRActive)
                {
                    if (!ExecuteRequest())
                    {
                        DisposeDelayedResponse();
                        if (_TransactionEvent != null)
                        {
                            _TransactionEvent.Set();
                        }
                    }
                    return;
                }
                if (_CurrentRequest == null)
                {
                    Log.Error("HartTransactionManager::HandleTransactionResponse: Failed to handle transaction response.Current request is null");
                    return;
                }
                var queryResponse = _CurrentRequest.AsyncResult as AsyncQueryResult;
                queryResponse.Response.Data = null;
                queryResponse.Response.StatusCode = (uint)Status.BadCommunicationError;
                queryResponse.Response.StatusCode = (uint)DelayedResponse.Dead;
                queryResponse.Response.DiagnosticInfo = new DiagnosticInfo { StatusCode = (uint)Status.BadCommunicationError, AdditionalInfo = "Delayed Response Dead" };
                queryResponse.IsCompleted = true;
                DisposeDelayedResponse();

                if (_TransactionEvent != null)
                {
                    _TransactionEvent.Set();
                }
                return;
            }
        }
        
        /// <summary>
        /// Marks the query completed with the reply's data; when GetTransactionResponse returns
        /// null, the Data property is left as it was.
        /// </summary>
        private void ProcessResponseData(DataExchangeResponse responseParser)
        {
            if (responseParser == null)
            {
                return;
            }

            if (_CurrentRequest == null || _CurrentRequest.AsyncResult == null)
            {
                Log.Error("HartTransactionManager :: ProcessResponseData: Failed to process response data. Channel query is Null");
                return;
            }
            var queryResponse = _CurrentRequest.AsyncResult as AsyncQueryResult;
            queryResponse.Response.StatusCode = (uint)Status.Good;
            byte[] responseData = responseParser.GetTransactionResponse();
            if (responseData != null)
            {
                queryResponse.Response.Data = responseData;
            }
            else
            {
                queryResponse.Response.StatusCode = (uint)Status.Bad;
            }
            queryResponse.Response.StatusCode = (uint)responseParser.GetCommandResposne();
            queryResponse.IsCompleted = true;                      
        }

        #endregion

        #region IDisposable Members

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // The delayed-response manager is released before the base class disposes its own
                // state.
                DisposeDelayedResponse();
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
