/*
 * Acts as a client-side device data source that forwards every read, write, task, polling and
 * status request for one connection to a pipe proxy held by a shared network service. Each call
 * converts the caller's local types into their Wcf counterparts and checks that the service is
 * running. It then invokes the matching proxy method with the connection ID and converts the reply
 * back. Exceptions are logged and swallowed, so callers see failure only as a Bad status, an empty
 * or default result, null, zero or false. The constructor stores the service and the connection
 * ID, which every later call relies on.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.WCFCore;
using System;
using System.Reflection;
using System.Threading;


namespace SOLRELIO.WCFClient
{
    /// <summary>
    /// Keeps no cached device data: every member asks the proxy afresh, so the same value read
    /// twice may differ between calls.
    /// </summary>
    public class WcfDataSource : DataSource, IDataSource, IDisposable
    {
        /// <summary>
        /// Key sent as the first argument of every proxy call except the widget-name update; it is
        /// set once in the constructor and never changed afterwards.
        /// </summary>
        private string _ConnectionID;

        /// <summary>
        /// Shared service whose IsServiceRunning flag gates each call and whose PipeProxy carries
        /// it; this class only reads it and never starts or stops it.
        /// </summary>
        private WcfNetworkService _WcfNetworkService;

        public WcfDataSource(WcfNetworkService wcfNetworkService, string connectionID, NamedProperties connectionProperties)
        {
            this._WcfNetworkService = wcfNetworkService;
            this._ConnectionID = connectionID;
            // ConnectionProperties must be assigned before Identity, because the identity is
            // parsed from its ToString() text on the next line.
            base.ConnectionProperties = connectionProperties;
            // DeviceIdentity.Split turns that text into the identity whose DeviceTag names the
            // device in the log entry below.
            base.Identity = DeviceIdentity.Split(base.ConnectionProperties.ToString());
            // The source tag is built from the running assembly's name, the declaring type and the
            // method name, e.g. "<assembly>.WcfDataSource..ctor" here; most log calls in this
            // class use the same pattern.
            Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Initializing the DataSource for {0}", base.Identity.DeviceTag));
        }

        /// <summary>
        /// Cancels the session's requests locally first and then on the service side.
        /// </summary>
        public override void CancelRequests(Guid sessionID)
        {
            try
            {
                // The base cancellation runs before the running check, so the local side is
                // cancelled even when the service is down; if it throws, the remote cancel is
                // skipped and only the log entry remains.
                base.CancelRequests(sessionID);
                if (this._WcfNetworkService.IsServiceRunning)
                {
                    // Both the connection ID and the session ID are sent, so the request names
                    // this channel and this session together.
                    this._WcfNetworkService.PipeProxy.CancelChannelRequests(this._ConnectionID, sessionID);
                }
            }
            catch (Exception exception1)
            {
                // Any failure in either cancel step is logged and not rethrown, so a caller cannot
                // learn from this method whether cancellation reached the service.
                Exception exception = exception1;
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, exception.Message);
            }
        }

        /// <summary>
        /// Returns the remote channel's status code, or 0 when the service is not running or the
        /// call throws, so a caller cannot tell a real 0 from no answer.
        /// </summary>
        public override int GetCommunicationStatus()
        {
            int communicationStatus = 0;
            try
            {
                if (this._WcfNetworkService.IsServiceRunning)
                {
                    communicationStatus = this._WcfNetworkService.PipeProxy.GetCommunicationStatus(this._ConnectionID);
                }
            }
            catch (Exception exception)
            {
                // Uses the shorter Log.Error overload with only the message, so this entry carries
                // no thread ID or method tag.
                Log.Error(exception.Message);
            }
            return communicationStatus;
        }

        /// <summary>
        /// Pushes a status value to the remote channel; when the service is down the value is
        /// dropped with no log entry, since only exceptions are logged.
        /// </summary>
        public override void SetCommunicationStatus(int status)
        {
            try
            {
                if (this._WcfNetworkService.IsServiceRunning)
                {
                    this._WcfNetworkService.PipeProxy.SetCommunicationStatus(this._ConnectionID, status);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception.Message);
            }
        }

        /// <summary>
        /// Asks the service to disconnect the device behind this connection ID; nothing local is
        /// reset, and a stopped service makes this a silent no-op.
        /// </summary>
        public override void Disconnect()
        {
            Exception exception;
            try
            {
                if (this._WcfNetworkService.IsServiceRunning)
                {
                    this._WcfNetworkService.PipeProxy.DisconnectDevice(this._ConnectionID);
                }
            }
            catch (Exception exception1)
            {
                exception = exception1;
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, exception.Message);
            }
        }

        #region Synchronous Functions

        /// <summary>
        /// Reads an object-item collection through the proxy; the status starts as Bad and only
        /// changes when the proxy actually answers.
        /// </summary>
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ObjectItemCollection objectItemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode _StatusCode = StatusCode.Bad;
            // Inputs are converted to their Wcf forms before the try block, so an exception thrown
            // during conversion reaches the caller instead of being logged.
            WcfObjectItemCollection _wcfObjectItemsToRead = WcfObjectItemCollection.CloneWcfObjectItemCollection(objectItemsToRead);
            // Both reply holders stay null until the proxy fills them; the finally block tests for
            // null to choose between converting the reply and handing back an empty collection.
            WcfItemValueResultCollection wcfItemValueResultCollection = null;
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // The reply's Code is cast straight to StatusCode, so the numeric values on
                    // both sides must line up.
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.Read(_ConnectionID, _WcfOperationContext, _wcfObjectItemsToRead, out wcfItemValueResultCollection, out wcfDiagnosticInfoCollection).Code;
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // The finally block runs on success, skip and exception alike, which guarantees
                // both out parameters are assigned; e.g. with the service stopped the caller gets
                // Bad plus two empty collections, never null.
                values = (wcfItemValueResultCollection != null) ? wcfItemValueResultCollection.CloneToItemValueCollection() : new SOLRELIO.Data.ItemValueResultCollection();
                diagnosticInfoCollection = (wcfDiagnosticInfoCollection != null) ? wcfDiagnosticInfoCollection.CloneToDiagnosticInfoCollection() : new DiagnosticInfoCollection();
            }

            return _StatusCode;
        }

        //!
        //!Reads objects.
        //!
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Follows the same steps as the object-item read, but for plain items: convert, check
            // the service, call, convert back, with Bad and empty collections as the fallback.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemCollection _wcfItemsToRead = WcfItemCollection.CloneWcfItemCollection(itemsToRead);
            WcfItemValueResultCollection wcfItemValueResultCollection = null;
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // The proxy overload is picked by the Wcf collection type passed, here the
                    // item collection rather than the object-item one.
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.Read(_ConnectionID, _WcfOperationContext, _wcfItemsToRead, out wcfItemValueResultCollection, out wcfDiagnosticInfoCollection).Code;
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // Entries come back in whatever order the proxy returned them; nothing here
                // matches them back to the requested items.
                values = (wcfItemValueResultCollection != null) ? wcfItemValueResultCollection.CloneToItemValueCollection() : new SOLRELIO.Data.ItemValueResultCollection();
                diagnosticInfoCollection = (wcfDiagnosticInfoCollection != null) ? wcfDiagnosticInfoCollection.CloneToDiagnosticInfoCollection() : new DiagnosticInfoCollection();
            }

            return _StatusCode;
        }

        //!
        //!Reads objects.
        //!
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection, int addressToRead)
        {
            // Adds addressToRead, which is passed through unchanged as the last proxy argument;
            // this class neither validates nor interprets it.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemCollection _wcfItemsToRead = WcfItemCollection.CloneWcfItemCollection(itemsToRead);
            WcfItemValueResultCollection wcfItemValueResultCollection = null;
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // Only the address argument differs from the plain item-collection read, and
                    // the fallback values are the same.
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.Read(_ConnectionID, _WcfOperationContext, _wcfItemsToRead, out wcfItemValueResultCollection, out wcfDiagnosticInfoCollection, addressToRead).Code;
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                values = (wcfItemValueResultCollection != null) ? wcfItemValueResultCollection.CloneToItemValueCollection() : new SOLRELIO.Data.ItemValueResultCollection();
                diagnosticInfoCollection = (wcfDiagnosticInfoCollection != null) ? wcfDiagnosticInfoCollection.CloneToDiagnosticInfoCollection() : new DiagnosticInfoCollection();
            }

            return _StatusCode;
        }

        //!
        //!Reads objects.
        //!
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
        {
            // Returns plain arrays instead of collections; on a missing reply the arrays are sized
            // to the request rather than left empty.
            StatusCode _StatusCode = StatusCode.Bad;
            // itemsToRead is used twice: it is converted here for the request, and its Count sizes
            // the fallback arrays in the finally block.
            WcfItemCollection _wcfItemsToRead = WcfItemCollection.CloneWcfItemCollection(itemsToRead);
            WcfItemValueResult[] wcfItemValueResult = null;
            WcfDiagnosticInfo[] wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.Read(_ConnectionID, _WcfOperationContext, _wcfItemsToRead, out wcfItemValueResult, out wcfDiagnosticInfo).Code;
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // Example: reading 3 items with the service stopped returns Bad and two arrays of
                // length 3 holding only default entries, so index i still lines up with requested
                // item i.
                values = (wcfItemValueResult != null) ? WcfItemValueResultCollection.CloneToItemValueResultArray(wcfItemValueResult) : new SOLRELIO.Data.ItemValueResult[itemsToRead.Count];
                // The received diagnostics array is wrapped in a WcfDiagnosticInfoCollection only
                // to reuse its conversion, then turned back into an array with ToArray.
                diagnosticInfos = (wcfDiagnosticInfo != null) ? (new WcfDiagnosticInfoCollection(wcfDiagnosticInfo).CloneToDiagnosticInfoCollection()).ToArray() : new DiagnosticInfo[itemsToRead.Count];
            }

            return _StatusCode;
        }

        //!
        //!Reads a object.
        //!
        public override StatusCode Read(OperationContext context, SOLRELIO.Data.Item itemToRead, out SOLRELIO.Data.ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            // Reads one item; the fallback values are built from the request, so the caller always
            // receives a result object.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItem _wcfItemToRead = WcfItem.CloneToWcfItem(itemToRead);
            WcfItemValueResult wcfItemValueResult = null;
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.Read(_ConnectionID, _WcfOperationContext, _wcfItemToRead, out wcfItemValueResult, out wcfDiagnosticInfo).Code;
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // Without a reply, the result carries only the requested item's Name, so the
                // caller can still tell which item failed.
                resultValue = (wcfItemValueResult == null) ? new SOLRELIO.Data.ItemValueResult { Name = itemToRead.Name } : wcfItemValueResult.CloneToItemValueResult();
                // The fallback diagnostic is marked Bad, matching the Bad status returned, so both
                // outputs agree when no reply arrived.
                diagnosticInfo = (wcfDiagnosticInfo == null) ? new DiagnosticInfo() { StatusCode = StatusCode.Bad } : wcfDiagnosticInfo.CloneDiagnosticInfo();
            }

            return _StatusCode;
        }

        //!
        //!Writes objects.
        //!
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ObjectItemCollection objectItemsToWrite, out SOLRELIO.Data.ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Writes an object-item collection and returns per-item results and diagnostics in the
            // same shape as the collection reads, with the same Bad and empty-collection fallback.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfObjectItemCollection _wcfObjectItemsToWrite = WcfObjectItemCollection.CloneWcfObjectItemCollection(objectItemsToWrite);
            WcfItemValueResultCollection wcfItemValueResultCollection = null;
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // Calls the proxy's Write rather than Read, but the reply handling is
                    // identical, including the direct cast of Code to StatusCode.
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.Write(_ConnectionID, _WcfOperationContext, _wcfObjectItemsToWrite, out wcfItemValueResultCollection, out wcfDiagnosticInfoCollection).Code;
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                values = (wcfItemValueResultCollection != null) ? wcfItemValueResultCollection.CloneToItemValueCollection() : new SOLRELIO.Data.ItemValueResultCollection();
                diagnosticInfoCollection = (wcfDiagnosticInfoCollection != null) ? wcfDiagnosticInfoCollection.CloneToDiagnosticInfoCollection() : new DiagnosticInfoCollection();
            }

            return _StatusCode;
        }

        //!
        //!Writes objects values.
        //!
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValueCollection itemsToWrite, ref SOLRELIO.Data.ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Here results and diagnosticInfos are ref, so the caller's arrays are sent across and
            // replaced by whatever comes back.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemValueCollection _wcfItemValuesToWrite = WcfItemValueCollection.CloneWcfItemValueCollection(itemsToWrite);
            // The caller's existing results are converted so they can travel as ref arguments,
            // which the proxy may update or replace.
            WcfItemResult[] wcfItemResult = WcfItemResultCollection.CloneToWcfItemResultArray(results);
            // diagnosticInfos is wrapped in a DiagnosticInfoCollection first, because the
            // conversion helper takes a collection.
            WcfDiagnosticInfo[] wcfDiagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // Unlike the collection overloads, the reply status is converted with
                    // CloneToStatusCode rather than by casting Code.
                    _StatusCode = _WcfNetworkService.PipeProxy.Write(_ConnectionID, _WcfOperationContext, _wcfItemValuesToWrite, ref wcfItemResult, ref wcfDiagnosticInfo).CloneToStatusCode();
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // The arrays are always converted back, so with the service stopped the caller
                // receives its own inputs after a round trip through the Wcf types, not empty
                // arrays.
                results = WcfItemResultCollection.CloneToItemResultArray(wcfItemResult);
                diagnosticInfos = (new WcfDiagnosticInfoCollection(wcfDiagnosticInfo).CloneToDiagnosticInfoCollection()).ToArray();
            }

            return _StatusCode;
        }

        //!
        //!Writes objects values.
        //!
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValueCollection itemsToWrite, ref SOLRELIO.Data.ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos, int addressToWrite)
        {
            // Same flow as the previous write, with addressToWrite appended unchanged to the proxy
            // call.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemValueCollection _wcfItemValuesToWrite = WcfItemValueCollection.CloneWcfItemValueCollection(itemsToWrite);
            WcfItemResult[] wcfItemResult = WcfItemResultCollection.CloneToWcfItemResultArray(results);
            WcfDiagnosticInfo[] wcfDiagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.Write(_ConnectionID, _WcfOperationContext, _wcfItemValuesToWrite, ref wcfItemResult, ref wcfDiagnosticInfo, addressToWrite).CloneToStatusCode();
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                results = WcfItemResultCollection.CloneToItemResultArray(wcfItemResult);
                diagnosticInfos = (new WcfDiagnosticInfoCollection(wcfDiagnosticInfo).CloneToDiagnosticInfoCollection()).ToArray();
            }

            return _StatusCode;
        }

        //!
        //!Writes objects values.
        //!
        public override StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref SOLRELIO.Data.FWDResponseResult results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Sends a request identified by RequestMsgId and ProgramType; results travels by ref
            // in its local type with no conversion step, so it comes back as the proxy left it.
            StatusCode _StatusCode = StatusCode.Bad;
            // Only the diagnostics need a Wcf conversion here, because FWDResponseResult is handed
            // to the proxy as it is.
            WcfDiagnosticInfo[] wcfDiagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // If the service is down, results is never touched and keeps the caller's
                    // values, while the diagnostics still make the round trip in the finally
                    // block.
                    _StatusCode = _WcfNetworkService.PipeProxy.WriteFC100(_ConnectionID, _WcfOperationContext, RequestMsgId, ProgramType, ref results, ref wcfDiagnosticInfo).CloneToStatusCode();
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                diagnosticInfos = (new WcfDiagnosticInfoCollection(wcfDiagnosticInfo).CloneToDiagnosticInfoCollection()).ToArray();
            }

            return _StatusCode;
        }

        //!
        //!Writes objects values.
        //!
        public override StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref SOLRELIO.Data.FWDResponseResult results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Forwards one block of upgrade data: loadBlock, nextAddress, dummyOperation and
            // IsApplicationupgrade are passed through unchanged, and the bytes are not split,
            // checked or counted here.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfDiagnosticInfo[] wcfDiagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // The argument order must match the proxy's WriteFC100Upgrade signature
                    // exactly, since several share the int or bool type and a swap would still
                    // compile.
                    _StatusCode = _WcfNetworkService.PipeProxy.WriteFC100Upgrade(_ConnectionID, _WcfOperationContext, RequestMsgId, loadBlock, nextAddress, dummyOperation, IsApplicationupgrade, ref results, ref wcfDiagnosticInfo).CloneToStatusCode();
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                diagnosticInfos = (new WcfDiagnosticInfoCollection(wcfDiagnosticInfo).CloneToDiagnosticInfoCollection()).ToArray();
            }

            return _StatusCode;
        }

        //!
        //!Writes objects values.
        //!
        public override StatusCode Write128Byte(OperationContext context, int RequestMsgId, int ProgramType, ref SOLRELIO.Data.FWDResponseResult results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Takes the same arguments as the array-form WriteFC100 and sends them through the
            // proxy's WriteFC100 call, so its conversions and fallbacks match that method.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfDiagnosticInfo[] wcfDiagnosticInfo = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.WriteFC100(_ConnectionID, _WcfOperationContext, RequestMsgId, ProgramType, ref results, ref wcfDiagnosticInfo).CloneToStatusCode();
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                diagnosticInfos = (new WcfDiagnosticInfoCollection(wcfDiagnosticInfo).CloneToDiagnosticInfoCollection()).ToArray();
            }

            return _StatusCode;
        }

        //!
        //!Writes an object.
        //!
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Writes one item value; the try block assigns the out values and the finally block
            // assigns them again, so the finally values are what the caller sees.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemValue _wcfItemToWrite = WcfItemValue.CloneToWcfItemValue(itemToWrite);
            WcfItemResult wcfItemResult = null;
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.Write(_ConnectionID, _WcfOperationContext, _wcfItemToWrite, out wcfItemResult, out wcfDiagnosticInfo).CloneToStatusCode();
                }

                result = wcfItemResult.CloneToItemResult();
                diagnosticInfo = wcfDiagnosticInfo.CloneDiagnosticInfo();
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // With no reply, the result carries only the item's Name and the diagnostic is
                // Bad, mirroring the single-item read.
                result = (wcfItemResult == null) ? new SOLRELIO.Data.ItemResult { Name = itemToWrite.Name } : wcfItemResult.CloneToItemResult();
                diagnosticInfo = (wcfDiagnosticInfo == null) ? new DiagnosticInfo { StatusCode = StatusCode.Bad } : wcfDiagnosticInfo.CloneDiagnosticInfo();
            }

            return _StatusCode;
        }

        //!
        //!Writes an object.
        //!
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out DiagnosticInfo diagnosticInfo, int addressToWrite)
        {
            // Same as the single-item write, with addressToWrite passed through unchanged as the
            // last proxy argument.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemValue _wcfItemToWrite = WcfItemValue.CloneToWcfItemValue(itemToWrite);
            WcfItemResult wcfItemResult = null;
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.Write(_ConnectionID, _WcfOperationContext, _wcfItemToWrite, out wcfItemResult, out wcfDiagnosticInfo, addressToWrite).CloneToStatusCode();
                }

                result = wcfItemResult.CloneToItemResult();
                diagnosticInfo = wcfDiagnosticInfo.CloneDiagnosticInfo();
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                result = (wcfItemResult == null) ? new SOLRELIO.Data.ItemResult { Name = itemToWrite.Name } : wcfItemResult.CloneToItemResult();
                diagnosticInfo = (wcfDiagnosticInfo == null) ? new DiagnosticInfo { StatusCode = StatusCode.Bad } : wcfDiagnosticInfo.CloneDiagnosticInfo();
            }

            return _StatusCode;
        }

        //!
        //!Writes an object.
        //!
        public override StatusCode Write(OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out byte[] result, out DiagnosticInfo diagnosticInfo)
        {
            // Writes one item and receives raw bytes instead of an ItemResult.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfItemValue _wcfItemToWrite = WcfItemValue.CloneToWcfItemValue(itemToWrite);
            // result is set to null first because it is an out parameter handed straight to the
            // proxy; if the service is down, the caller gets null.
            result = null;
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.Write(_ConnectionID, _WcfOperationContext, _wcfItemToWrite, out result, out wcfDiagnosticInfo).CloneToStatusCode();
                }

                diagnosticInfo = wcfDiagnosticInfo.CloneDiagnosticInfo();
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // Only the diagnostic has a fallback; no empty byte array is substituted, so
                // callers must check result for null.
                diagnosticInfo = (wcfDiagnosticInfo == null) ? new DiagnosticInfo() { StatusCode = StatusCode.Bad } : wcfDiagnosticInfo.CloneDiagnosticInfo();
            }

            return _StatusCode;
        }

        //!
        //!Writes an object.
        //!
        public override StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref SOLRELIO.Data.FWDResponseResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Single-diagnostic form of WriteFC100: the diagnostic comes back as one out value
            // instead of an array, and only the context is converted before the call.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.WriteFC100(_ConnectionID, _WcfOperationContext, RequestMsgId, ProgramType, ref result, out wcfDiagnosticInfo).CloneToStatusCode();
                }

                diagnosticInfo = wcfDiagnosticInfo.CloneDiagnosticInfo();
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // A missing reply yields a new Bad diagnostic, while result keeps whatever value
                // it had on entry, since it is ref.
                diagnosticInfo = (wcfDiagnosticInfo == null) ? new DiagnosticInfo() { StatusCode = StatusCode.Bad } : wcfDiagnosticInfo.CloneDiagnosticInfo();
            }

            return _StatusCode;
        }

        //!
        //!Writes an object.
        //!
        public override StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref SOLRELIO.Data.FWDResponseResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Single-diagnostic form of the upgrade write; the same upgrade arguments are
            // forwarded unchanged and the same Bad fallback applies.
            StatusCode _StatusCode = StatusCode.Bad;
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _StatusCode = _WcfNetworkService.PipeProxy.WriteFC100Upgrade(_ConnectionID, _WcfOperationContext, RequestMsgId, loadBlock, nextAddress, dummyOperation, IsApplicationupgrade, ref result, out wcfDiagnosticInfo).CloneToStatusCode();
                }

                diagnosticInfo = wcfDiagnosticInfo.CloneDiagnosticInfo();
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                diagnosticInfo = (wcfDiagnosticInfo == null) ? new DiagnosticInfo() { StatusCode = StatusCode.Bad } : wcfDiagnosticInfo.CloneDiagnosticInfo();
            }

            return _StatusCode;
        }

        /// <summary>
        /// Writes a register block to one slave: slaveAddress, startReg, numOfReg and regData are
        /// forwarded as given, and only a diagnostics collection comes back.
        /// </summary>
        public override StatusCode WriteFWDownloadItems(OperationContext context, byte slaveAddress, short startReg, byte numOfReg, int[] regData, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode _StatusCode = StatusCode.Bad;
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            WcfOperationContext _WcfOperationContext = WcfOperationContext.CloneToWcfOperationContext(context);

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // The status comes from a cast of Code, as in the collection reads, rather
                    // than from CloneToStatusCode.
                    _StatusCode = (StatusCode)_WcfNetworkService.PipeProxy.WriteFWDownloadItems(_ConnectionID, _WcfOperationContext, slaveAddress, startReg, numOfReg, regData, out wcfDiagnosticInfoCollection).Code;
                }

            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }
            finally
            {
                // Same null-to-empty rule as the reads, so the caller never receives a null
                // diagnostics collection.
                diagnosticInfoCollection = (wcfDiagnosticInfoCollection != null) ? wcfDiagnosticInfoCollection.CloneToDiagnosticInfoCollection() : new DiagnosticInfoCollection();
            }

            return _StatusCode;
        }

        /// <summary>
        /// Passes dataValueArray and dataType to the service for this connection and returns
        /// whatever object it sends back, or null if the service is down or the call throws.
        /// </summary>
        public override object GetRegisterValue(byte[] dataValueArray, String dataType)
        {
            object register = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    register = _WcfNetworkService.PipeProxy.GetRegisterValue(_ConnectionID, dataValueArray, dataType);
                }

            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return register;
        }

        #endregion


        #region Executor Functions

        //!
        //!Execute a task through executor.
        //!
        public override DiagnosticInfo ExecuteTask(string taskName)
        {
            // Starts the named task on the service side, with three possible outcomes: the
            // converted reply, a new Bad diagnostic carrying the exception message, or null when
            // the service is not running.
            DiagnosticInfo diagnosticInfo = null;

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.ExecuteTask(_ConnectionID, taskName).CloneDiagnosticInfo();
                }
            }
            catch (Exception _Exception)
            {
                // Unlike most methods here, a failure is reported to the caller and not only
                // logged: the message goes into AdditionalInfo of a Bad diagnostic.
                diagnosticInfo = new DiagnosticInfo(StatusCode.Bad);
                diagnosticInfo.AdditionalInfo = _Exception.Message;
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return diagnosticInfo;
        }

        //!
        //!Execute a task through executor.
        //!
        public override DiagnosticInfo ExecuteTask(string taskName, string exportFile)
        {
            // Passes exportFile along with the task name; this overload goes through the proxy's
            // TaskExecute method rather than ExecuteTask, but has the same three outcomes.
            DiagnosticInfo diagnosticInfo = null;

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.TaskExecute(_ConnectionID, taskName, exportFile).CloneDiagnosticInfo();
                }
            }
            catch (Exception _Exception)
            {
                diagnosticInfo = new DiagnosticInfo(StatusCode.Bad);
                diagnosticInfo.AdditionalInfo = _Exception.Message;
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return diagnosticInfo;
        }

        //!
        //!Execute a task through executor.
        //!
        public override DiagnosticInfo ExecuteTask(string taskName, bool IsExtractDeviceInfo)
        {
            // Forwards IsExtractDeviceInfo to the proxy's ExecuteTask; error handling matches the
            // other two ExecuteTask overloads.
            DiagnosticInfo diagnosticInfo = null;

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    diagnosticInfo = _WcfNetworkService.PipeProxy.ExecuteTask(_ConnectionID, taskName, IsExtractDeviceInfo).CloneDiagnosticInfo();
                }
            }
            catch (Exception _Exception)
            {
                diagnosticInfo = new DiagnosticInfo(StatusCode.Bad);
                diagnosticInfo.AdditionalInfo = _Exception.Message;
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return diagnosticInfo;
        }

        //!
        //!Gets the data.
        //!
        public override object GetData(string taskID)
        {
            // Returns the service's data for a task ID as a plain object; the caller must know its
            // runtime type, and null covers no data, a stopped service and a failed call alike.
            object _Data = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _Data = _WcfNetworkService.PipeProxy.GetData(_ConnectionID, taskID);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return _Data;
        }

        //!
        //!Gets the part of data based on provided index and length.
        //!
        public override object GetData(string taskID, int startingIndex, int Length)
        {
            // Fetches a slice: startingIndex and Length go straight through, so their bounds are
            // set by the service. It pairs with GetDataLength, e.g. a length of 1000 read in
            // chunks of 256 means starts 0, 256, 512 and 768, with 232 left for the last.
            object _Data = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _Data = _WcfNetworkService.PipeProxy.GetData(_ConnectionID, taskID, startingIndex, Length);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return _Data;
        }

        //!
        //!Gets the data length.
        //!
        public override int GetDataLength(string taskID)
        {
            // Returns 0 both for an empty result and for a stopped service or failed call.
            int _DataLength = 0;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _DataLength = _WcfNetworkService.PipeProxy.GetDataLength(_ConnectionID, taskID);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return _DataLength;
        }

        //!
        //!Gets the task status.
        //!
        public override SOLRELIOTaskStatus GetTaskStatus(string taskID)
        {
            // Starts as the default value of SOLRELIOTaskStatus, which is also what a stopped
            // service or a failed call returns.
            SOLRELIOTaskStatus taskStatus = default(SOLRELIOTaskStatus);
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    // The service's status value is mapped to the local SOLRELIOTaskStatus by
                    // WcfStatus.
                    taskStatus = WcfStatus.SOLRELIOTaskStatus(_WcfNetworkService.PipeProxy.GetTaskStatus(_ConnectionID, taskID));
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return taskStatus;
        }

        //!
        //!Gets the Task.
        //!
        public override DPITask GetTask(string taskID)
        {
            // Stays null unless the proxy answers and its reply is converted with
            // CloneToSOLRELIOTask.
            DPITask DPITask = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    DPITask = _WcfNetworkService.PipeProxy.GetTask(_ConnectionID, taskID).CloneToSOLRELIOTask();
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return DPITask;
        }

        //!
        //!Stops the task.
        //!
        public override bool StopTask(string taskID)
        {
            // Returns the service's answer directly from inside the try; a stopped service or an
            // exception falls through to false.
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    return _WcfNetworkService.PipeProxy.StopTask(_ConnectionID, taskID);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return false;
        }

        //!
        //!Closes the task.
        //!
        public override bool CloseTask(string taskID)
        {
            // Same shape as StopTask: the service's answer when reachable, otherwise false.
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    return _WcfNetworkService.PipeProxy.CloseTask(_ConnectionID, taskID);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, _Exception.Message);
            }

            return false;
        }

        #endregion


        #region Polling Functions

        //!
        //! Pause Polling for Connected Clients
        //!
        public override void PausePolling()
        {
            // Pauses polling for this connection on the service side; failures are logged with a
            // "PausePolling function" prefix and nothing is returned.
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _WcfNetworkService.PipeProxy.PausePolling(_ConnectionID);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "PausePolling function " + _Exception.Message);
            }
        }

        //!
        //! Update Auto Stop Status for Connected Clients.
        //!
        public override void UpdateAutoStopStatus(bool isAutoStopAfterOneCompleteRead)
        {
            // Forwards the auto-stop flag for this connection; the flag is not kept locally, only
            // the service receives it.
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _WcfNetworkService.PipeProxy.UpdateAutoStopStatus(_ConnectionID, isAutoStopAfterOneCompleteRead);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "UpdateConnectionStatus function " + _Exception.Message);
            }
        }

        /// <summary>
        /// Sends userName, widgetType and widgetName to the proxy's UpdateWidgetName; this is the
        /// only proxy call in the class made without the connection ID.
        /// </summary>
        public override void UpdateWidgetInfo(string userName, WidgetType widgetType, string widgetName)
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _WcfNetworkService.PipeProxy.UpdateWidgetName(userName, widgetType, widgetName);
                }
            }
            catch (Exception _Exception)
            {
                // Logged through the short overload with a fixed "WcfDataSource ::" prefix and no
                // thread ID.
                Log.Error("WcfDataSource :: UpdateWidgetName function " + _Exception.Message);
            }
        }

        /// <summary>
        /// Reports to the service whether the one-time read has completed for this connection;
        /// nothing is stored locally.
        /// </summary>
        public override void UpdateOneTimeReadStatus(bool isOneTimeReadCompleted)
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _WcfNetworkService.PipeProxy.UpdateOneTimeReadStatus(_ConnectionID, isOneTimeReadCompleted);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "UpdateConnectionStatus function " + _Exception.Message);
            }
        }

        //!
        //! Start Polling for Connected Clients
        //!
        public override bool StartPolling(string widgetName)
        {
            // Starts polling under widgetName and returns the service's success flag; false also
            // covers a stopped service and a thrown exception.
            bool _Status = false;

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _Status = _WcfNetworkService.PipeProxy.StartPolling(_ConnectionID, widgetName);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred at WcfDataSource::StartPolling " + _Exception.Message);
            }

            return _Status;
        }

        /// <summary>
        /// Stops the polling for all tasks.
        /// </summary>
        public override void StopPolling()
        {
            // Sends only the connection ID, so which tasks stop is decided on the service side.
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _WcfNetworkService.PipeProxy.StopPolling(_ConnectionID);
                }
            }
            catch (Exception _Exception)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred at WcfDataSource::StopPolling " + _Exception.Message);
            }
        }
        #endregion
    }
}
