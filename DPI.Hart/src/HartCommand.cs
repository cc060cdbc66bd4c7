/*
 * Packs a command's configured request parameters into a frame, sends it through a channel or the
 * data source, waits for the reply and copies the reply bytes into response parameters. It also
 * turns expression definitions from the command configuration into compiled expression trees that
 * derive values from those responses. The constructor and Initialize set the channel, definition,
 * frame type and command number. ExecuteCommand then runs Pack, the query, status mapping and
 * Unpack or DTMUnpack in that order. The _Requests and _Responses collections are shared by
 * packing, unpacking and expression evaluation, so replies must be unpacked into _Responses before
 * RunExpression reads values from them.
 */
#region Using Directives
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.MUXDriver;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

#endregion Using Directives

namespace SOLRELIO.HART
{
    /// <summary>
    ///  HartCommand is base class. Defines basic functionality to 
    ///   Read AND Write the hart commands
    /// </summary>
    public abstract partial class HartCommand : Command
    {
        #region Protected data members

        /// <summary>
        /// Channel that receives ExecuteQuery. It is bypassed only when
        /// CurrentApplicationType.ISDTM is set and no channel was given; the data source then runs
        /// the query. Dispose disposes it, so the command owns it.
        /// </summary>
        protected IChannel _Channel = null;
        /// <summary>
        /// Converts the definition's frame type text to a HartFrameType in the four-argument
        /// constructor. It must be non-null whenever the definition names a frame type, and it is
        /// disposed with the command.
        /// </summary>
        protected IHartDeviceConfiguration _HartConfiguration = null;
        /// <summary>
        /// Disposed and cleared in Dispose.
        /// </summary>
        protected ConfigurationElement _CommandStatus = null;
        /// <summary>
        /// Filled by Initialize or the CommandNumber setter. Pack and ExecuteCommand cast it to
        /// byte, so a number above 255 keeps only its low byte there; for example, 1024 becomes 0.
        /// Unpack and DTMUnpack use the full value to pick the layout that skips two leading bytes.
        /// </summary>
        protected ushort _CommandNumber;
        protected HartCommandDefinition _CommandDefinition = null;
        /// <summary>
        /// Set by an as-cast in the constructor, so it is null when the supplied data source is
        /// some other type. It supplies delays, master type, connection properties and device
        /// identity to Pack and ExecuteCommand, and receives SetCommunicationStatus calls on
        /// failures.
        /// </summary>
        protected HartDataSource _HartDataSource = null;
        /// <summary>
        /// Passed as the query context. Dispose only drops the reference and does not dispose it.
        /// </summary>
        protected OperationContext _Context = null;
        /// <summary>
        /// Results stored by SetReadResult. GetBitValue looks bit values up here when they are
        /// absent or have no value in _Responses.
        /// </summary>
        protected ItemValueResultCollection _ItemResultCollection = null; 

        #endregion Protected data members

        #region Private data members

        /// <summary>
        /// Short frame unless the four-argument constructor or the FrameType setter chooses
        /// otherwise. Pack uses it to pick the delimiter and the addressing fields.
        /// </summary>
        private HartFrameType _FrameType = HartFrameType.Short;

        /// <summary>
        /// Returned by ExecuteCommand when the wait times out on the multiplexer RS-485 connection
        /// type. It is also written into the response's StatusCode when a response object exists.
        /// </summary>
        private const uint TimeoutStatusCode = 0x80AC0000;
        /// <summary>
        /// On the no-data paths of ExecuteCommand, a response carrying this code is passed back
        /// unchanged instead of being turned into Bad.
        /// </summary>
        private const uint QueryQueueFullStatusCode = 0x80AE0000;

        #endregion Private data members

        #region Abstract Functions

        /// <summary>
        /// Derived commands write a batch of items and report per-item results and diagnostics
        /// through the out parameters.
        /// </summary>
        public abstract StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Derived commands read the requested items and return values, status and diagnostics
        /// through the out parameters.
        /// </summary>
        public abstract StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Single-item form of the write, with one result and one diagnostic.
        /// </summary>
        public abstract StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo);

        #endregion Abstract Functions

        #region Public Properties

        /// <summary>
        /// Used as the frame command byte and to choose the unpack layout. Setting it here skips
        /// the parsing that Initialize does.
        /// </summary>
        public ushort CommandNumber
        {
            get { return _CommandNumber; }
            set { _CommandNumber = value; }
        }

        /// <summary>
        /// Changing it after construction changes the header that Pack builds on its next call.
        /// </summary>
        public HartFrameType FrameType
        {
            get
            {
                return _FrameType;
            }
            set
            {
                _FrameType = value;
            }
        }
        #endregion Public Properties

        #region Constructor(s)      

        /// <summary>
        /// Keeps the data source only if it is a HartDataSource. The other fields stay null, so a
        /// command built this way has no definition, channel or configuration until a derived class
        /// sets them.
        /// </summary>
        public HartCommand(IDataSource dataSource) : base()
        {
            _HartDataSource = dataSource as HartDataSource;
        }

        /// <summary>
        /// Chains to the single-argument constructor first, so the data source is stored before the
        /// other references. The definition must be non-null because its FrameType is read here. A
        /// null FrameType means a short frame; otherwise the configuration converts the text.
        /// </summary>
        public HartCommand(IDataSource dataSource, HartCommandDefinition commandDefinition, IHartDeviceConfiguration hartConfiguration, IChannel channel) :this(dataSource)            
        {
            _Channel = channel;
            _HartConfiguration = hartConfiguration;
            _CommandDefinition = commandDefinition;
            _FrameType = (_CommandDefinition.FrameType == null) ? HartFrameType.Short :
                                                   _HartConfiguration.GetFrameType(_CommandDefinition.FrameType);
        } 
        #endregion

        #region Public Functions

        /// <summary>
        /// Must run before Pack or ExecuteCommand, which use _CommandNumber. The definition's
        /// Number is parsed through its string form, so a numeric or a text value both work.
        /// Anything outside 0 to 65535 fails, such as 70000; TryParse then leaves _CommandNumber at
        /// 0 and Initialize returns false.
        /// </summary>
        public virtual bool Initialize()
        {
            bool success = false;
            if (_CommandDefinition == null)
            {
                Log.Error("HartCommand :: Initialize : Command Definition is null, failed to initialize");
                return success;
            }

            success = ushort.TryParse(_CommandDefinition.Number.ToString(), out _CommandNumber);
            if (!success)
            {
                Log.Error("HartCommand :: Initialize : Unable to parse the command number, returning false");
            }
            return success;
        }

        /// <summary>
        /// Get command reply information such as Response header and Command specific data
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>Reply Parameter Collection</returns>
        public ResponseParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            // Created up front so that a null transaction yields an empty collection.
            // GetParameterCollection can replace it with null through the ref argument, so callers
            // may get null back when a reply child is not a HartParamDefinition.
            ResponseParameterCollection responses = new ResponseParameterCollection();
            if (transaction == null)
            {
                Log.Error("HartCommand :: GetReplyParameters : Failed to get reply parameters , Transaction Element is Null");
                return responses;
            }

            // Passed by ref so that the null assignment for a bad child reaches the returned
            // variable. The return value itself is not used.
            GetParameterCollection(transaction, "Reply", ref responses);

            return responses;

        } // End GetReplyParameters

        #endregion Public Functions

        #region private functions

        /// <summary>
        /// Get the command reply information as per transaction
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="mode"></param>
        /// <param name="parameterCollection"></param>
        /// <returns>Response Register Collection</returns>
        private ResponseParameterCollection GetParameterCollection(ConfigurationElement transaction, string mode, ref ResponseParameterCollection parameterCollection)
        {
            // mode is the child element name to read, such as Reply. A missing element leaves the
            // collection as it was.
            IConfigurationElement reply = transaction.GetElement(mode);
            if (reply == null)
            {
                Log.Error(string.Format("HartCommand :: GetParameterCollection : Failed to get parameter collection, reply tag is not part of transaction {0}.", transaction.Name));
                return parameterCollection;
            }

            ConfigurationElement replyElement = reply as ConfigurationElement;
            if (replyElement == null)
            {
                Log.Error(string.Format("HartCommand :: GetParameterCollection : Failed to get Reply parameters for transaction {0}, Reply tag is Null", transaction.Name));
                return parameterCollection;
            }

            // Children are added in configuration order, which is the order Unpack walks. Null
            // children are skipped.
            foreach (ConfigurationElement paramDef in replyElement.Children)
            {
                if (paramDef == null)
                    continue;

                HartParamDefinition hartElement = paramDef as HartParamDefinition;
                if (hartElement == null)
                {
                    Log.Error(string.Format("HartCommand :: GetParameterCollection : Parameter definition {0} is not hart parameter definition.", paramDef.Name));
                    // One child of another type discards the whole collection. Entries already
                    // added are cleared and the caller's reference becomes null, so no partial
                    // parameter list is returned.
                    parameterCollection.Clear();
                    parameterCollection = null;
                    break;
                }

                parameterCollection.Add(AddParameter(hartElement));
            }
            return parameterCollection;
        }

        private IParameter AddParameter(HartParamDefinition parameterDefinition)
        {
            // Copies the full layout from the definition into a new Parameter: index, bit mask,
            // shifts, group, position, bit position and length. It also copies the value, the
            // constant and dynamic flags and the process item name.
            return new Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
            {
                Index = parameterDefinition.Index,
                Bitmask = parameterDefinition.Bitmask,
                ShiftLeft = parameterDefinition.ShiftLeft,
                ShiftRight = parameterDefinition.ShiftRight,
                Value = parameterDefinition.Value,
                Group = parameterDefinition.Group,
                Position = parameterDefinition.Position,
                IsConstantParam = parameterDefinition.IsConstantParam,
                IsDynamicParam = parameterDefinition.IsDynamicParam,
                BitPosition = parameterDefinition.BitPosition,
                BitLength = parameterDefinition.BitLength,
                ProcessItemName = parameterDefinition.ProcessItemName
            };

        }


        /// <summary>
        /// Mirrors GetReplyParameters for the Request element but logs nothing. A null transaction
        /// or a missing Request yields an empty collection; a child that is not a
        /// HartParamDefinition yields null.
        /// </summary>
        protected RequestParameterCollection GetRequestParameters(ConfigurationElement transaction)
        {
            RequestParameterCollection requests = new RequestParameterCollection();
            if (transaction == null)
            {
                return requests;
            }

            IConfigurationElement request = transaction.GetElement("Request");
            if (request == null)
            {
                return requests;
            }

            // The element is looked up again and cast. A Request element that is not a
            // ConfigurationElement also yields the empty collection.
            ConfigurationElement requestElement = transaction.GetElement("Request") as ConfigurationElement;
            if (requestElement == null)
            {
                return requests;
            }

            foreach (ConfigurationElement paramDef in requestElement.Children)
            {
                if (paramDef == null)
                    continue;

                HartParamDefinition hartElement = paramDef as HartParamDefinition;
                if (hartElement == null)
                {
                    // Same all-or-nothing rule as for replies: one foreign child empties the list
                    // and returns null.
                    requests.Clear();
                    requests = null;
                    break;
                }
                // Takes the same fields that AddParameter copies, so request and reply parameters
                // share one layout model that Pack and Unpack read.
                Parameter param = new Parameter(hartElement.Name, hartElement.DataType, hartElement.Length)
                {
                    Index = hartElement.Index,
                    Bitmask = hartElement.Bitmask,
                    ShiftLeft = hartElement.ShiftLeft,
                    ShiftRight = hartElement.ShiftRight,
                    Value = hartElement.Value,
                    Group = hartElement.Group,
                    Position = hartElement.Position,
                    IsConstantParam = hartElement.IsConstantParam,
                    IsDynamicParam = hartElement.IsDynamicParam,
                    BitPosition = hartElement.BitPosition,
                    BitLength = hartElement.BitLength,
                    ProcessItemName = hartElement.ProcessItemName
                };

                requests.Add(param);
            }
            return requests;
        }

        /// <summary>
        /// Get the Dependency parameter collection for the given parameter in the extension reply
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public ItemCollection GetDependyParameterNameCollection(string parameterName)
        {
            // Collects the names that the ExtensionReply expression for parameterName depends on
            // but that the reply does not provide. For each transaction it reloads _Responses from
            // that transaction's reply and finds the named ExtensionReply child. It takes that
            // child's first child as the root and walks the root's children. Example: children
            // BitEqual A (a reply parameter), Operand B (not in the reply) and an Add subtree
            // yield B, plus the names the Add subtree yields.
            ItemCollection parameters = new ItemCollection();
            // Only transactions that contain a Reply or a Request element are visited.
            ConfigurationElementCollection transactions = GetTransactionCollection();

            ItemCollection Params = new ItemCollection();
            foreach (ConfigurationElement transaction in transactions)
            {

                if (transaction == null)
                    continue;

                IConfigurationElement extensionReply = transaction.GetElement("ExtensionReply");
                if (extensionReply == null)
                {
                    // Returns null at once when any visited transaction lacks an ExtensionReply
                    // element, dropping the names gathered from earlier transactions.
                    return null;
                }

                ConfigurationElement exReplyElement = extensionReply as ConfigurationElement;
                if (exReplyElement == null)
                {
                    return null;
                }
                // Overwrites the shared _Responses with fresh definitions, replacing any values an
                // earlier Unpack stored there. Unpack, GetValue and GetBitValue all read this
                // collection afterwards.
                _Responses = GetReplyParameters(transaction);

                // Exact, case-sensitive name match. No matching child means null is returned.
                IConfigurationElement hartParameter = exReplyElement.Children.Where(d => d.Name == parameterName).FirstOrDefault();
                if (hartParameter == null)
                {
                    return null;
                }
                ExpressionDefinition rootExpression = hartParameter.Children.FirstOrDefault() as ExpressionDefinition;
                if (rootExpression.Children.Count < 0)
                {
                    return null;
                }
                foreach (ExpressionDefinition expression in rootExpression.Children)
                {
                    // Bit, operand and And nodes are treated as leaves: their own Name is the
                    // dependency and their children are not visited.
                    if ((
                        (expression is BitEqualExpressionDefinition) || (expression is OperandExpressionDefinition) || (expression is AndExprDefinition)
                          )
                        )
                    {
                        // Names already defined in the reply are skipped because Unpack fills
                        // them. Duplicates are not removed, so a name used twice appears twice.
                        if (_Responses.Where(p => p.Name == expression.Name).FirstOrDefault() == null)
                        {
                            parameters.Add(new Item() { Name = expression.Name });
                        }
                    }
                    else
                    {
                        // Any other node type is walked by GetDependencyParameters. Its names are
                        // appended after the leaves found so far.
                        Params = GetDependencyParameters(expression);
                        if (expression.Children.Count < 0)
                        {
                            Log.Info(string.Format("HartCommand :: GetDependyParameterNameCollection : Expression Definition {0} is null or children is empty", expression.Name));
                        }
                        // An empty result from a subtree skips only that subtree; its siblings are
                        // still visited.
                        if (Params == null || !(Params.Count > 0))
                        {
                            Log.Info("HartCommand :: GetDependyParameterNameCollection : No dependency parameters were defined");
                            continue;
                        }
                        // Each nested subtree's dependencies are added to those collected so far.
                        foreach (Item dependencyItem in Params)
                        {
                            parameters.Add(dependencyItem);
                        }
                    }

                }
            }
            return parameters;
        }



        /// <summary>
        /// Get the Dependency parameter collection for the given parameter
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private ItemCollection GetDependencyParameters(ExpressionDefinition expression)
        {
            // Recursive helper that applies the same leaf rule one level down. Bit, operand and
            // And children contribute their own Name when it is not a reply parameter; other
            // children are recursed into. It relies on _Responses having been loaded by the
            // caller. Example: a Multiply node over Operand X and a constant yields X when X is
            // not in the reply. The constant adds only what its own children add, which is nothing
            // if it has none.
            ItemCollection dependencyParameters = new ItemCollection();
            foreach (ExpressionDefinition expressionDefinition in expression.Children)
            {
                if ((
                        (expressionDefinition is BitEqualExpressionDefinition) ||
                        (expressionDefinition is OperandExpressionDefinition) ||
                        (expressionDefinition is AndExprDefinition)
                      )
                    )
                {
                    if (_Responses.Where(p => p.Name == expressionDefinition.Name).FirstOrDefault() == null)
                    {
                        dependencyParameters.Add(new Item() { Name = expressionDefinition.Name });
                    }
                    // continue keeps leaf nodes from being recursed into.
                    continue;
                }
                if (expression.Children.Count < 0)
                {
                    Log.Info(string.Format("HartCommand :: GetDependencyParameters : Expression definition {0} does not have children available", expression.Name));
                    continue;
                }
                // A non-leaf child's dependencies are added to those collected so far, and later
                // siblings are still visited.
                foreach (Item nestedItem in GetDependencyParameters(expressionDefinition))
                {
                    dependencyParameters.Add(nestedItem);
                }


            }

            return dependencyParameters;
        }


        /// <summary>
        /// Extracts the response parameters from the data buffer
        /// and sets read response collection
        /// </summary>
        /// <param name="modbusResultcollection"></param>
        /// <param name="readDiagInfoCollection"></param>
        public virtual void SetReadResult(SOLRELIO.Data.ItemValueResultCollection modbusResultcollection, SOLRELIO.Common.DiagnosticInfoCollection readDiagInfoCollection)
        {
            // Keeps only the result collection, as a lookup source for GetBitValue. The
            // diagnostics argument is not stored, and derived classes can override this method.
            _ItemResultCollection = modbusResultcollection;     
        }

        /// <summary>
        /// Get the transaction collection from command definition
        /// </summary>
        /// <returns></returns>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            // Returns the command definition's children that have a Reply or a Request element, in
            // definition order. Null entries and entries that are not ConfigurationElement are
            // left out. A null definition gives an empty collection rather than null.
            ConfigurationElementCollection transactions = new ConfigurationElementCollection();
            if (_CommandDefinition == null)
            {
                Log.Error("HartCommand :: GetTransactionCollection : Failed to get transaction collection. Hart Command tag is Null");
                return transactions;
            }

            foreach (IConfigurationElement transactionElement in _CommandDefinition.Children)
            {

                if (transactionElement == null)
                    continue;

                ConfigurationElement configurationElement = transactionElement as ConfigurationElement;
                if (configurationElement == null)
                {
                    Log.Error(string.Format("HartCommand :: GetTransactionCollection : Failed to typecast transaction element {0} to configuration element definition , transactionElement defintion is Null", transactionElement.Name));
                    continue;
                }


                // An element with neither a Reply nor a Request, such as a status table, is
                // skipped.
                if (!configurationElement.ContainsElement("Reply") && !configurationElement.ContainsElement("Request"))
                {
                    continue;
                }
                transactions.Add(configurationElement);
            }
            return transactions;
        }

        /// <summary>
        /// Send command to channel and get the response if command is executed successfully
        /// </summary>
        /// <returns></returns>
        protected virtual StatusCode ExecuteCommand()
        {
            // Starts Good and stays Good unless a timeout, missing data, a mapped error status or
            // an unpack failure changes it.
            StatusCode result = StatusCode.Good;
            // The request is packed first because the packed bytes become the query data. In ISDTM
            // write mode these are raw parameter bytes without a frame.
            byte[] data = Pack();
            // IsWriteRequest is false only when Access equals read, ignoring case; any other text,
            // such as Write, marks a write. FrameType here carries the master type as an int, not
            // _FrameType.
            ChannelQuery query = 
                                    new ChannelQuery
                                    {
                                        CommandNumber = (byte)_CommandNumber,
                                        Delay = _HartDataSource.ReadDelay,
                                        RetryDelay = _HartDataSource.RetryDelay,
                                        Context = _Context,
                                        FrameType = (int)_HartDataSource.MasterType,
                                        IsWriteRequest = _CommandDefinition.Access.ToLower().Equals("read") ? false : true,
                                        Data = data,
                                        ConnectionProperties = _HartDataSource.ConnectionProperties
                };

           // In ISDTM mode, the COMMUNICATIONREFERENCE connection property is copied onto the
           // query when present.
           if( SOLRELIO.Common.CurrentApplicationType.ISDTM && _HartDataSource.ConnectionProperties != null && _HartDataSource.ConnectionProperties.Count > 0 &&
                    _HartDataSource.ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE") )
            {
                query.DTMCommunicaitonReference = _HartDataSource.ConnectionProperties["COMMUNICATIONREFERENCE"];
                       
            }
            // Bounds the wait for the asynchronous reply below.
            HiPerfTimer cmdTimer = new HiPerfTimer();

            // The timeout comes from the channel definition registered for the CONNECTIONTYPE
            // property. When that definition is missing or has no TimeoutDelay, the timer is not
            // started here. Without connection properties, a fixed 40000 is used. A TimeoutDelay
            // that is not an integer makes int.Parse throw out of ExecuteCommand.
            if (_HartDataSource.ConnectionProperties != null)
            {
                var channelDef = DeviceRegistry.Configuration.GetChannelDefinition(_HartDataSource.ConnectionProperties["CONNECTIONTYPE"]);
                if (channelDef != null && !String.IsNullOrEmpty(channelDef.TimeoutDelay))
                {
                    cmdTimer.Start(int.Parse(channelDef.TimeoutDelay));
                }
            }
            else
            {
                cmdTimer.Start(40000);
            }
            AsyncQueryResult asyncResult = new AsyncQueryResult();
            // In ISDTM mode with no channel, the data source runs the query; otherwise the channel
            // does. Either result is cast to AsyncQueryResult.
            if (SOLRELIO.Common.CurrentApplicationType.ISDTM && (_Channel == null))
            {
                 asyncResult = _HartDataSource.ExecuteCommand(query) as AsyncQueryResult;
            }
            else
            {
                asyncResult = _Channel.ExecuteQuery(query) as AsyncQueryResult;
            }
            
            // Blocks the calling thread, checking every 10 milliseconds, until the query completes
            // or the timer expires.
            while (!asyncResult.IsCompleted && !cmdTimer.IsExpired)
            {
                Thread.Sleep(10);
            }
            
            
            // Expired with no usable data. A multiplexer channel returns the timeout code at once.
            // Every other case sets communication status 1 and returns Bad, unless the response
            // carries the queue-full code.
            if (cmdTimer.IsExpired && (asyncResult.Response == null || asyncResult.Response.Data == null))
            {
                // Applies only when CONNECTIONTYPE is the multiplexer RS-485 string and the
                // channel is a HartMultiplexerChannelMaster. DisposeDelayedResponse is called on
                // that channel before the timeout code is returned.
                if ((_HartDataSource.ConnectionProperties != null) && 
                     (_HartDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE")) &&
                     (_HartDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.multiplexer.rs485") &&
                     (_Channel is HartMultiplexerChannelMaster) )
                {
                    (_Channel as HartMultiplexerChannelMaster).DisposeDelayedResponse();
                    result = TimeoutStatusCode;
                    if (asyncResult.Response != null)
                    {
                        asyncResult.Response.StatusCode = result;
                    }
                    return result;
                   
                }
                // Same status value that the no-data and unpack-failure paths below set.
                _HartDataSource.SetCommunicationStatus(1);
                // A queue-full status is kept and execution falls through; the no-data block
                // further down then returns that same status.
                if (asyncResult.Response != null && asyncResult.Response.StatusCode != null && 
                    (asyncResult.Response.StatusCode == QueryQueueFullStatusCode)) 
                {
                    result = asyncResult.Response.StatusCode;
                }
                else
                {
                    // Returns StatusCode.Bad for the remaining timed-out cases.
                    if ((asyncResult.Response == null) || (asyncResult.Response.Data == null))
                    {
                        result.Message = "No Response from the device";
                        result = (asyncResult.Response != null && asyncResult.Response.Data != null) ? asyncResult.Response.StatusCode : StatusCode.Bad;
                        return result;
                    }
                    else
                    {
                        result = SOLRELIO.Common.StatusCode.Bad;
                        result.Message = "Timeout error occurred";
                        asyncResult.IsCompleted = true;
                        return result;
                    }
                }
            }
            // Data that arrived only after expiry is still treated as a timeout on the multiplexer
            // channel. On other connection types, processing continues below as if the data had
            // arrived in time.
            if ( cmdTimer.IsExpired && (asyncResult.Response != null) && (asyncResult.Response.Data != null) &&
                 (_HartDataSource.ConnectionProperties != null) &&
                 (_HartDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE")) &&
                 (_HartDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.multiplexer.rs485") &&
                 (_Channel is HartMultiplexerChannelMaster) 
                ) 
            {
                (_Channel as HartMultiplexerChannelMaster).DisposeDelayedResponse();
                asyncResult.Response.StatusCode = result = TimeoutStatusCode;
                return result;

            }

            // A busy status sets communication status 1 but does not stop processing.
            if ((asyncResult.Response != null) && (asyncResult.Response.StatusCode != null) &&
                        (asyncResult.Response.StatusCode.Code == (uint)CommCommandStatusCode.Busy))
            {
                _HartDataSource.SetCommunicationStatus(1);
            }


            // No response or no data: returns the queue-full status when the response carries it,
            // otherwise Bad.
            if ((asyncResult.Response == null) || (asyncResult.Response.Data == null))
            {
                _HartDataSource.SetCommunicationStatus(1);
                result.Message = "No Response from the device";
                if (asyncResult.Response != null && asyncResult.Response.StatusCode != null &&
                asyncResult.Response.StatusCode.Code == QueryQueueFullStatusCode)
                {
                    result = asyncResult.Response.StatusCode;
                }
                else
                {
                    result = (asyncResult.Response != null && asyncResult.Response.Data != null) ? asyncResult.Response.StatusCode : StatusCode.Bad;
                }
                return result;
            }
            // Maps the response code through the definition's CommandStatus table. A found entry
            // classified Error becomes that error status, and any other classification, such as
            // Warning, counts as Good. A code not in the table leaves result unchanged.
            ErrorDefinition errorDefinition = null;
            if (_CommandDefinition != null && _CommandDefinition.CommandStatus != null &&
                asyncResult.Response.StatusCode != null &&
                _CommandDefinition.CommandStatus.TryGetValue(asyncResult.Response.StatusCode.Code, out errorDefinition))
            {
                result =  new StatusCode(errorDefinition);
                if (result.Classification != "Error")
                {
                    result = StatusCode.Good;
                }
            }

            // In ISDTM mode the reply is unpacked only when the response status is good, and
            // DTMUnpack reads it as bare payload. Otherwise Unpack parses a full frame whatever
            // the status. A failed unpack replaces result, including any mapped status, with the
            // raw response status.
            if (SOLRELIO.Common.CurrentApplicationType.ISDTM)
            {
                if (StatusCode.IsGood(asyncResult.Response.StatusCode) && asyncResult.Response.Data != null && !DTMUnpack(asyncResult.Response.Data))
                {
                    result = asyncResult.Response.StatusCode;
                    _HartDataSource.SetCommunicationStatus(1);
                }
            }
            else
            {
                if (asyncResult.Response.Data != null && !Unpack(asyncResult.Response.Data))
                {
                    result = asyncResult.Response.StatusCode;
                    _HartDataSource.SetCommunicationStatus(1);
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the raw reply as a frame and copies each response parameter's bytes out of the
        /// frame data. Any length problem or unpack exception returns false. Parameters with a
        /// negative Position are not read from the reply, and _Responses must be loaded first.
        /// </summary>
        protected virtual bool Unpack(byte[] dataBuffer)
        {
            StatusCode status = StatusCode.Good;

            if ((_Responses == null) || (dataBuffer == null))
            {
                Log.Error("HartCommand :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return false;
            }

            // Buffers shorter than two bytes are rejected before frame parsing.
            if (dataBuffer == null || dataBuffer.Length < 2)
            {
                //HARTPackError              
                return false;
            }

            HartFrame frame = new HartFrame();
            frame.Unpack(dataBuffer);
            byte[] data = null;

            // For command numbers above 255 the frame data is not used; the raw buffer minus its
            // first two bytes becomes the data.
            int startIndex = 2;
            if (_CommandNumber > 255)
            {
                data = new byte[dataBuffer.Length - startIndex];
                Array.Copy(dataBuffer, startIndex, data, 0, data.Length);
            }
            else
            {
                data = frame.Data;
            }
            // Parameters are read in collection order, and the first failure stops the loop, so
            // later parameters keep their previous values.
            foreach (Parameter parameter in _Responses)
            {
                if (parameter == null || parameter.Position < 0)
                {
                    continue;
                }
                byte[] val = new byte[parameter.Length];

                // The bounds check covers the two-byte skip, rebased as the read below is, so a
                // parameter the reply is too short for fails here instead of being read at
                // Position from the wrong bytes.
                if (data.Length < (parameter.Length + parameter.Position + 2 - _Responses.FirstOrDefault().Position))
                {
                    //HARTPackError
                    return false;
                }

                try
                {
                    // Offsets are shifted by two and rebased on the first parameter's Position.
                    // Example: with the first Position 2, a parameter at Position 5 of length 4 is
                    // read from data[5..8]. With the first Position 0, a parameter at Position 3
                    // of length 2 is read from data[5..6].
                    if (data.Length > (parameter.Position + 2))
                    {
                        int firstParamPosition = (_Responses.FirstOrDefault().Position);
                        if (firstParamPosition != 0)
                            Array.Copy(data, parameter.Position + 2 - firstParamPosition, val, 0, parameter.Length);
                        else
                            Array.Copy(data, parameter.Position + 2, val, 0, parameter.Length);
                    }
                    else
                        Array.Copy(data, parameter.Position, val, 0, parameter.Length);
                    // Each parameter unpacks only its own slice of Length bytes.
                    parameter.Unpack(val);
                }
                catch (Exception exception)
                {
                    // An exception from copying or unpacking is logged and turns the whole reply
                    // into false.
                    Log.WriteExceptionMessage(string.Format("HartCommand:: Unpack:Exception thrown while unpacking the response data for the parameter {0} of command number {1}",
                        parameter.Name, _CommandNumber));
                    return false;
                }

            }
            return true;
        }

        /// <summary>
        /// Method to verify whether the response from the device is good.
        /// </summary>
        /// <param name="response"></param>
        /// <returns>True if response is good else returns false</returns>
        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");

            bool result = false;
            if (CommErrorCode.ERR_NONE == response || CommErrorCode.ERR_INVALID_SELECTION == response)
            {
                result = true;
            }

            return result;
        }       

        /// <summary>
        /// Builds the frame header from _FrameType and the addressing data, then fills a data area
        /// from _Requests. Parameters that share a Position are folded into one carrier slot, and
        /// the frame is packed for the data source's master type. In ISDTM mode, a non-read command
        /// returns only the data area.
        /// </summary>
        protected virtual byte[] Pack()
        {

            byte[] bytes = null;
            HartFrame frame = new HartFrame();
            frame.Command = (byte)_CommandNumber;
            frame.FrameType = _FrameType;

            // Short frames use the polling address from the POLLINGADDRESS property. It is
            // converted to Int16 and then to byte, so 3 stays 3 while 300 becomes 44.
            if (_FrameType.Equals(HartFrameType.Short))
            {
                frame.Delimiter = HartDelimiter.MasterToSlave;

                if (_HartDataSource != null && _HartDataSource.ConnectionProperties != null &&
                    _HartDataSource.ConnectionProperties.ContainsKey("POLLINGADDRESS"))
                {
                    frame.PollingAddress =
                        (byte)Convert.ToInt16(_HartDataSource.ConnectionProperties["POLLINGADDRESS"]);
                }
            }
            else if (_HartDataSource.ConnectionProperties!=null && _HartDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE") &&
        _HartDataSource.ConnectionProperties["CONNECTIONTYPE"] == "solrelio.multiplexer.rs485" && (_CommandNumber==42 || _CommandNumber == 106))
            {
                // Long frames on the multiplexer RS-485 connection type use the Mux identity
                // fields for command numbers 42 and 106. Other long frames use the device identity
                // below.
                frame.Delimiter = HartDelimiter.MasterToSlaveLong;
                frame.DeviceTypeCode = (byte)_HartDataSource.Identity.MuxDeviceTypeCode;
                frame.ManufactureID = (byte)_HartDataSource.Identity.MuxManufacturerID;
                frame.DeviceID = Convert.ToInt64(_HartDataSource.Identity.MuxHartDeviceID);
            }
            else if ((_HartDataSource.Identity != null) && (_HartDataSource.Identity.DeviceTypeCode != -1))
            {
                // Used only when an identity exists and its DeviceTypeCode is not -1. Otherwise
                // the delimiter and address keep the frame's defaults.
                frame.Delimiter = HartDelimiter.MasterToSlaveLong;
                frame.DeviceTypeCode = (byte)_HartDataSource.Identity.DeviceTypeCode;
                frame.ManufactureID = (byte)_HartDataSource.Identity.ManufacturerID;
                frame.DeviceID = Convert.ToInt64(_HartDataSource.Identity.HartDeviceID);
            }

            if (_HartDataSource != null)
            {
                // The master type is set on the frame here and is also passed to frame.Pack below.
                frame.MasterType = _HartDataSource.MasterType;
            }

            // First pass sizes the data area. A parameter adds its Length only when its Position
            // differs from the previous one, so sub-items that share a carrier's Position take no
            // space. Example: A at Position 0 length 2, B at 2 length 1, then B1 and B2 at 2 give
            // 3 bytes. Only neighbours are merged, so Positions 0, 2, 0 count all three.
            int requestDataLength = 0;
            int previousPos = -1;
         
            
            foreach (SOLRELIO.Core.IParameter request in _Requests)
            {
                if (request.Position != previousPos)
                {
                    requestDataLength += request.Length;
                    previousPos = request.Position;
                }
            }
            int count = 0;
            
            bytes = new byte[requestDataLength];
            previousPos = -1;
            int i = 0;
            int j = 0, pos = 0;
            // Holds the values of the current carrier's Byte sub-items, and is resized each time a
            // new Position starts.
            int[] processvalueArray = new int[j];
            foreach (Parameter param in _Requests)
            {
                if (param == null)
                {
                    continue;
                }
                try
                {
                    // A new Position marks a carrier or plain parameter: its packed bytes are
                    // copied at count. j becomes the number of requests whose ProcessItemName
                    // names it, that is, the sub-items to fold in. pos records the end of its
                    // slot.
                    if (param.Position != previousPos)
                    {
                        byte[] buff = param.Pack();
                        Array.Copy(buff, 0, bytes, count, param.Length);
                        count += param.Length;
                        previousPos = param.Position;
                        j = _Requests.ToList().FindAll(P => P.ProcessItemName.Equals(param.Name)).Count;
                        processvalueArray = new int[j];
                        pos = count;
                    }
                    else
                    {
                        // A parameter at the same Position as the previous one is a sub-item.
                        // Sub-items must directly follow their carrier and share its Position. The
                        // counter i, shared across carriers, counts them until it reaches j and is
                        // reset only when a carrier completes.
                        if (param.DataType == "Byte")
                        {
                            byte pValue = PackProcessItemValues(param);
                            processvalueArray[i] = pValue;
                            i++;
                            if (j == i)
                            {
                                // All Byte sub-item values are ORed together and written into the
                                // last byte of the carrier's slot, with any leading bytes zeroed.
                                // Example: sub-items giving 0x01 and 0x04 for a two-byte carrier
                                // write 00 05.
                                byte combinedByte = 0;
                                foreach (int subValue in processvalueArray)
                                {
                                    combinedByte |= (byte)(subValue);
                                }

                                IParameter procParam = _Requests.Where(P => P.Name.Equals(param.ProcessItemName)).FirstOrDefault();
                                if (procParam != null)
                                {
                                    // Subtracting the carrier's Length from the slot end returns
                                    // to the start of the carrier's slot.
                                    pos -= procParam.Length;
                                    byte[] buff = new byte[procParam.Length];
                                    buff[(procParam.Length - 1)] = combinedByte;
                                    Array.Copy(buff, 0, bytes, pos, procParam.Length);

                                }
                                i = 0;
                            }

                        }
                        else if (param.DataType == "Bit")
                        {
                            // The parsed byte is not used here, but the call still matters:
                            // PackProcessItemValues writes the sub-item's value back into the
                            // carrier's Value. After the last sub-item, that Value is parsed as a
                            // byte and written into the last byte of the slot.
                            byte pValue = PackProcessItemValues(param);
                            i++;
                            if (j == i)
                            {

                                byte carrierByte = 0;
                                IParameter procParam = _Requests.Where(P => P.Name.Equals(param.ProcessItemName)).FirstOrDefault();
                                if (procParam != null)
                                {
                                    pos -= procParam.Length;
                                    // If the carrier value is not a byte-sized integer, TryParse
                                    // leaves carrierByte at 0 and the slot is written as zeros.
                                    Byte.TryParse(procParam.Value.ToString(), out carrierByte);
                                    byte[] buff = new byte[procParam.Length];
                                    buff[(procParam.Length - 1)] = carrierByte;
                                    Array.Copy(buff, 0, bytes, pos, procParam.Length);

                                }
                                i = 0;
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    // A parameter that throws while packing is logged and skipped. Its bytes stay
                    // zero and count does not advance for it.
                    Log.ErrorException(string.Format("HartCommand :: Pack : Failed to pack the parameter {0}", param.Name), e);
                    continue;
                }
            }

            // frame.Data is set before the ISDTM check, but only the framed path below uses the
            // frame.
            frame.Data = bytes;
            // In ISDTM mode, an Access other than read (ignoring case) returns the bare data area.
            // Reads, and every command outside ISDTM mode, get a full frame.
            if (CurrentApplicationType.ISDTM && _CommandDefinition!=null)
            {
              if(_CommandDefinition.Access.ToLower().Equals("read") ? false : true)
                {
                    return bytes;
                }

            }



            byte[] buffer = null;
            // Without a data source, the frame is packed as primary master.
            if (_HartDataSource != null)
            {
                buffer = frame.Pack(_HartDataSource.MasterType);
            }
            else
            {
                buffer = frame.Pack(HartMasterType.PrimaryMaster);
            }
            return buffer;
        }


        /// <summary>
        /// Unpacks a reply that holds payload only, without frame parsing, and reads each response
        /// parameter at its absolute Position. Example: Position 4 with Length 4 needs at least 8
        /// bytes and reads data[4..7]. Command numbers above 255 drop the first two bytes.
        /// </summary>
        protected virtual bool DTMUnpack(byte[] dataBuffer)
        {
            if ((_Responses == null) || (dataBuffer == null))
            {
                Log.Error("HartCommand :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return false;
            }

            
            byte[] data = null;
            int startIndex = 2;

           if (_CommandNumber > 255)
            {
                data = new byte[dataBuffer.Length - startIndex];
                Array.Copy(dataBuffer, startIndex, data, 0, data.Length);
            }
            else
            {
                data = dataBuffer;
                if (_CommandNumber == 90)
                {
                    //Command 90 expects a leading byte before the response data.
                    //A placeholder byte is prepended here so that the parameter positions
                    //in the response collection match the received data
                    byte[] tempbuffer = new byte[dataBuffer.Length + 1];
                    Array.Copy(dataBuffer, 0, tempbuffer, 1, dataBuffer.Length);
                    data = tempbuffer;

                }

            }
                
            // Negative Positions are skipped. The first too-short buffer or unpack exception makes
            // the whole call return false.
            foreach (Parameter parameter in _Responses)
            {
                if (parameter == null || parameter.Position < 0)
                {
                    continue;
                }
                byte[] val = new byte[parameter.Length];

                if (data.Length < (parameter.Length + parameter.Position))
                {
                    //HARTPackError
                    return false;
                }

                try
                {
                    if (data.Length > parameter.Position)
                    {
                        Array.Copy(data, parameter.Position, val, 0, (parameter.Length));
                    }
                    else
                        Array.Copy(data, parameter.Position, val, 0, parameter.Length);
                    parameter.Unpack(val);
                }
                catch (Exception exception)
                {
                    Log.WriteExceptionMessage(string.Format("HartCommand:: Unpack:Exception thrown while unpacking the response data for the parameter {0} of command number {1}",
                        parameter.Name, _CommandNumber));
                    return false;

                }

            }       
            return true;
        }

        /// <summary>
        /// Packs the process item value for the parameters
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        private byte PackProcessItemValues(Parameter parameter)
        {
            byte procVal = 0;
            if (parameter == null)
            {
                return procVal;
            }

            IParameter procParam = _Requests.Where(P => P.Name.Equals(parameter.ProcessItemName)).FirstOrDefault();

            if (procParam != null && procParam.Value != null)
            {
                parameter.ProcessItemValue = procParam.Value;
            }

            parameter.Pack();

            if (parameter.ProcessItemValue == null)
            {
                Log.Debug(string.Format("HartCommand :: PackProcessItemValues : Unable to pack the data, ProcessItemValue is null for the parameter {0}",
                     parameter.Name));
                return procVal;
            }

            bool result = Byte.TryParse(parameter.ProcessItemValue.ToString(), out procVal);

            if (!result)
            {
                Log.Debug(string.Format("HartCommand :: PackProcessItemValues : Failed to parse the ProcessItemValue for the parameter {0}",
                   parameter.Name));
            }
            procParam.Value = parameter.ProcessItemValue;     
            return procVal;
        }



        /// <summary>
        /// Checks that the expression definition has at least two operands
        /// </summary>
        /// <param name="expressionDefinition"></param>
        /// <returns>true if expression is valid else returns false</returns>
        protected bool IsValidExpression(ExpressionDefinition expressionDefinition)
        {
            if (expressionDefinition.Children.Count < 2)
            {
                Log.Error(string.Format("HartCommand :: IsValidExpression : ExpressionDefinition {0}, should have atleast two parameters", expressionDefinition.Name));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Create the Add Expression  
        /// </summary>
        /// <param name="addExprDefinition"></param>
        /// <returns>Add Expression</returns>
        private Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            Expression expression = null;
            if (!IsValidExpression(addExprDefinition))
            {
                return expression;
            }
            //Create add expression for first two expression 
            expression = Expression.Add(BuildExpression(addExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                                        BuildExpression(addExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));


            //Create add expression for rest of the expressions
            if (addExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < addExprDefinition.Children.Count; k++)
                {
                    expression = Expression.Add(expression, BuildExpression(addExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// Create the Subtract Expression  
        /// </summary>
        /// <param name="subtractExprDefinition"></param>
        /// <returns> Subtract Expression</returns>
        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExprDefinition)
        {
            Expression expression = null;

            if (!IsValidExpression(subtractExprDefinition))
            {
                return expression;
            }

            expression = Expression.Subtract(BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                    BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));

            if (subtractExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < subtractExprDefinition.Children.Count; k++)
                {
                    expression = Expression.Subtract(expression,
                        BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// Create the Multiply Expression  
        /// </summary>
        /// <param name="multiplyExprDefinition"></param>
        /// <returns>Multiply Expression</returns>
        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprDefinition)
        {
            Expression expression = null;
            if (!IsValidExpression(multiplyExprDefinition))
            {
                return expression;
            }

            expression = Expression.Multiply(BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                 BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));

            if (multiplyExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < multiplyExprDefinition.Children.Count; k++)
                {
                    expression = Expression.Multiply(expression,
                        BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// Create the Divide Expression  
        /// </summary>
        /// <param name="divideExprDefinition"></param>
        /// <returns>Divide Expression</returns>
        private Expression CreateDivideExpression(DivideExprDefinition divideExprDefinition)
        {
            Expression expression = null;
            if (!IsValidExpression(divideExprDefinition))
            {
                return expression;
            }

            expression = Expression.Divide(BuildExpression(divideExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                  BuildExpression(divideExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));


            if (divideExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < divideExprDefinition.Children.Count; k++)
                {
                    expression = Expression.Divide(expression,
                        BuildExpression(divideExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// create The Operand Expression
        /// </summary>
        /// <param name="operandExpressionDefinition"></param>
        /// <returns>Constant expression</returns>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExpressionDefinition)
        {
            object value = GetValue(operandExpressionDefinition);
            if (value == null)
            {
                Log.Error(string.Format("HartCommand :: CreateOperandExpression : OperandExpressionDefinition {0} value is null", operandExpressionDefinition.Register));
            }
            double val = Convert.ToDouble(value);
            return Expression.Constant(val);
        }

        /// <summary>
        /// Create the Constant expression
        /// </summary>
        /// <param name="constantExprDefinition"></param>
        /// <returns>Constant Expression</returns>
        protected virtual Expression CreateConstantExpression(ConstantExprDefinition constantExprDefinition)
        {
            // A null ConstantValue is logged and then converts to 0. The constant is always built
            // as a double.
            if (constantExprDefinition.ConstantValue == null)
            {
                Log.Error(string.Format("HartCommand :: CreateConstantExpression : CreateConstantExpression {0} value is null", constantExprDefinition.Name));
            }
            double constantValue = Convert.ToDouble(constantExprDefinition.ConstantValue);
            return Expression.Constant(constantValue);
        }

        /// <summary>
        /// Create the Greater Than  Expression
        /// </summary>
        /// <param name="greaterThanExprn"></param>
        /// <returns>GreaterThan Expression</returns>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            // With two operands this yields a bool comparison of two doubles. A child that builds
            // to null makes this method return null instead of throwing here.
            Expression expression = null;
            if (!IsValidExpression(greaterThanExprn))
                return expression;
            Expression first = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition);
            if (first == null)
                return null;
            Expression second = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition);
            if (second == null)
                return null;

            expression = Expression.GreaterThan(first, second);
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int k = 2; k < greaterThanExprn.Children.Count; k++)
                {
                    expression = Expression.GreaterThan(expression, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;

        }

        /// <summary>
        /// Create the GreaterThanorEqualto Expression
        /// </summary>
        /// <param name="greaterThanorEqualtoExprDefinition"></param>
        /// <returns>GreaterThanorEqualto Expression</returns>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprDefinition)
        {
            // Greater-or-equal over the first two children, built the same way as the arithmetic
            // creators.
            Expression expression = null;
            if (!IsValidExpression(greaterThanorEqualtoExprDefinition))
            {
                return expression;
            }

            expression = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                     BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));

            if (greaterThanorEqualtoExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < greaterThanorEqualtoExprDefinition.Children.Count; k++)
                {
                    expression = Expression.GreaterThanOrEqual(expression,
                        BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// Create an Expression based on the Expression Type
        /// </summary>
        /// <param name="expressionDefinition"></param>
        /// <returns>Expression</returns>
        protected Expression BuildExpression(ExpressionDefinition expressionDefinition)
        {
            // Dispatches on the definition's runtime type to its creator. A null definition or an
            // unlisted type yields null, which the enclosing factory method rejects with
            // ArgumentNullException.
            Expression expression = null;
            if (expressionDefinition is OperandExpressionDefinition)
            {
                expression = CreateOperandExpression(expressionDefinition as OperandExpressionDefinition);
            }
            else if (expressionDefinition is ConstantExprDefinition)
            {
                expression = CreateConstantExpression(expressionDefinition as ConstantExprDefinition);
            }
            else if (expressionDefinition is AddExprDefinition)
            {
                expression = CreateAddExpression(expressionDefinition as AddExprDefinition);
            }
            else if (expressionDefinition is SubtractExprDefinition)
            {
                expression = CreateSubtractExpression(expressionDefinition as SubtractExprDefinition);
            }
            else if (expressionDefinition is MultiplyExprDefinition)
            {
                expression = CreateMultiplyExpression(expressionDefinition as MultiplyExprDefinition);
            }
            else if (expressionDefinition is DivideExprDefinition)
            {
                expression = CreateDivideExpression(expressionDefinition as DivideExprDefinition);
            }
            else if (expressionDefinition is GreaterThanExprDefinition)
            {
                expression = CreateGreaterThanExpression(expressionDefinition as GreaterThanExprDefinition);
            }
            else if (expressionDefinition is GreaterThanorEqualtoExprDefinition)
            {
                expression = CreateGreaterThanorEqualtoExprDefinition(expressionDefinition as GreaterThanorEqualtoExprDefinition);
            }
            else if (expressionDefinition is BitEqualExpressionDefinition)
            {
                expression = CreateBitEqualExpression(expressionDefinition as BitEqualExpressionDefinition);
            }
            else if (expressionDefinition is AndExprDefinition)
            {
                expression = CreateAndExpression(expressionDefinition as AndExprDefinition);
            }
            else if (expressionDefinition is OrExprDefinition)
            {
                expression = CreateOrExpression(expressionDefinition as OrExprDefinition);
            }
            else if (expressionDefinition is NotExprDefinition)
            {
                expression = CreateNotExpression(expressionDefinition as NotExprDefinition);
            }
            else if (expressionDefinition is ConditionalExpressionDefinition)
            {
                expression = CreateConditionalExpression(expressionDefinition as ConditionalExpressionDefinition);
            }
            else if (expressionDefinition is TestExpressionDefinition)
            {
                expression = CreateTestExpression(expressionDefinition as TestExpressionDefinition);
            }
            else if (expressionDefinition is TrueExpresionDefinition)
            {
                expression = CreateTrueExpression(expressionDefinition as TrueExpresionDefinition);
            }
            else if (expressionDefinition is FalseExpressionDefinition)
            {
                expression = CreateFalseExpression(expressionDefinition as FalseExpressionDefinition);
            }
            else if (expressionDefinition is VariableReadStatusExpressionDefinition)
            {
                expression = CreateVariableStatusExpression(expressionDefinition as VariableReadStatusExpressionDefinition);
            }
            else if (expressionDefinition is AbsExprDefinition)
            {
                expression = CreateAbsExpression(expressionDefinition as AbsExprDefinition);
            }
            return expression;
        }

        /// <summary>
        /// Get the value for a given Operand expression
        /// </summary>
        /// <param name="operandExpressionDefinition"></param>
        /// <returns>value as Object</returns>
        protected virtual object GetValue(OperandExpressionDefinition operandExpressionDefinition)
        {
            // Looks the operand up by Name in _Responses, so the reply must have been unpacked or
            // loaded first.
            IParameter Values = _Responses.Where(I => I.Name == operandExpressionDefinition.Name).FirstOrDefault();
            if (Values == null || Values.Value == null)
            {
                Log.Error(string.Format("HartCommand :: GetValue : Failed to parameter value {0} ", operandExpressionDefinition.Name));
            }
            return Values.Value;
        }

        /// <summary>
        /// Build an expression from an expression definition, Compile the expression for the given 
        /// expression definition subtree
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public virtual ItemValueResult RunExpression(string paramName)
        {

            // Evaluates the ExtensionReply expression for paramName. Leaf values are read while
            // the tree is built and stored as constants, so the result reflects _Responses at this
            // call. A missing or childless root returns null rather than a Bad result. Example: an
            // Add root over operand A holding 2.5 and constant 4 gives 6.5 with status Good.
            ExpressionDefinition expressionDefinition = GetExpressionFromExtensionReply(paramName);

            if (expressionDefinition == null || expressionDefinition.Children == null || !(expressionDefinition.Children.Count > 0))
            {
                return null;
            }
            // Status starts Good and the timestamp uses local time. Only an exception while
            // building, compiling or running turns it Bad.
            ItemValueResult itemResult = new ItemValueResult() { Name = paramName, StatusCode = StatusCode.Good.Code };
            {
                itemResult.Timestamp = DateTime.Now;
            };
            itemResult.TimestampSpecified = true;
            itemResult.QualitySpecified = false;
            try
            {
                Expression objectExpression = BuildExpression(expressionDefinition);
                // Boxing to object lets double and bool trees share one Func<object> signature.
                objectExpression = Expression.Convert(objectExpression, typeof(object));
                //Get the lambda expression
                Expression<Func<object>> le = Expression.Lambda<Func<object>>(objectExpression);
                // Compile the lambda expression. Now we will have the functional representation of a given lambda expression
                Func<object> evaluate = le.Compile();
                // Run the compiled Expression
                itemResult.Value = evaluate.Invoke();
                // A NaN result, whose string form is NaN, is reported as 0.
                if (itemResult.Value != null && itemResult.Value.ToString() == "NaN")
                {
                    itemResult.Value = 0;
                }
            }
            catch (Exception e)
            {
                // Any build or evaluation failure ends here, including null children that reached
                // an Expression factory.
                Log.ErrorException("HartCommand :: RunExpression : Error occurred in Build or Run Expression :", e);
                itemResult.StatusCode = StatusCode.Bad.Code;             
            }
            return itemResult;
        }

        /// <summary>
        /// Create the And Expression  
        /// </summary>
        /// <param name="andExprDefinition"></param>
        /// <returns>And Expression</returns>
        protected Expression CreateAndExpression(AndExprDefinition andExprDefinition)
        {
            // Combines the children with Expression.And from left to right. For bool operands,
            // such as bit checks, this is a logical AND that evaluates every operand: true, true,
            // false gives false.
            Expression expression = null;
            if (!IsValidExpression(andExprDefinition))
            {
                return expression;
            }
            //Create And expression for first two expression 
            expression = Expression.And(BuildExpression(andExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                BuildExpression(andExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));


            //Create And expression for rest of the expressions
            if (andExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < andExprDefinition.Children.Count; k++)
                {
                    expression = Expression.And(expression, BuildExpression(andExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// Create the Or Expression  
        /// </summary>
        /// <param name="orExprDefinition"></param>
        /// <returns>Or Expression</returns>
        protected Expression CreateOrExpression(OrExprDefinition orExprDefinition)
        {
            // Same fold with Expression.Or: false, false, true gives true.
            Expression expression = null;
            if (!IsValidExpression(orExprDefinition))
            {
                return expression;
            }
            //Create Or expression for first two expression 
            expression = Expression.Or(BuildExpression(orExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition),
                                        BuildExpression(orExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(1) as ExpressionDefinition));


            //Create Or expression for rest of the expressions
            if (orExprDefinition.Children.Count > 2)
            {
                for (int k = 2; k < orExprDefinition.Children.Count; k++)
                {
                    expression = Expression.Or(expression, BuildExpression(orExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(k) as ExpressionDefinition));
                }
            }
            return expression;
        }

        /// <summary>
        /// Create the Not Expression  
        /// </summary>
        /// <param name="notExprDefinition"></param>
        /// <returns>Not Expression</returns>
        protected Expression CreateNotExpression(NotExprDefinition notExprDefinition)
        {
            // Negates the first child. With no children, a null child reaches Expression.Not,
            // which throws and is caught by RunExpression.
            if (notExprDefinition.Children.Count < 1)
            {
                Log.Error(string.Format("HartCommand :: CreateNotExpression : Expression Definition {0} has only one parameter", notExprDefinition.Name));
            }
            return Expression.Not(BuildExpression(notExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition));
        }

        /// <summary>
        ///  Create the CreateBitEqualExpression
        /// </summary>
        /// <param name="bitEqualExprn"></param>
        /// <returns>Equal expression</returns>
        protected Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            // The bit is read now, at build time, and stored as a constant. Without a PreCondition
            // the constant itself is the result; with one, the result is whether the bit equals
            // the PreCondition converted to bool. When PreCondition holds text, only true or false
            // in any case converts; other text throws FormatException.
            bool bitValue = false;
            Expression expression = null;
           
                bitValue = GetBitValue(bitEqualExprn);
           
            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(bitValue);
            }
            expression = Expression.Equal(Expression.Constant(bitValue), Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            return expression;
        }

        /// <summary>
        /// Create the Test Expression
        /// </summary>
        /// <param name="testExprn"></param>
        /// <returns>Test Expression</returns>
        private Expression CreateTestExpression(TestExpressionDefinition testExprn)
        {
            // Unwraps its first child for use as the test part of a conditional.
            if (testExprn.Children.Count < 0)
            {
                Log.Error(string.Format("HartCommand :: CreateTestExpression : Expression definition {0} is null", testExprn.Name));
            }
            return BuildExpression(testExprn.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition);
        }

        /// <summary>
        /// Create the True Expression
        /// </summary>
        /// <param name="trueExprn"></param>
        /// <returns>True Expression</returns>
        private Expression CreateTrueExpression(TrueExpresionDefinition trueExprn)
        {
            // Unwraps the first child for the true branch of a conditional.
            if (trueExprn.Children.Count < 0)
            {
                Log.Error(string.Format("HartCommand :: CreateTrueExpression : Expression definition {0} is null", trueExprn.Name));
            }
            return BuildExpression(trueExprn.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition);
        }

        /// <summary>
        /// Create the False Expression
        /// </summary>
        /// <param name="falsexprn"></param>
        /// <returns>False Expression</returns>
        private Expression CreateFalseExpression(FalseExpressionDefinition falsexprn)
        {
            // Unwraps the first child for the false branch of a conditional.
            if (falsexprn.Children.Count < 0)
            {
                Log.Error(string.Format("HartCommand :: CreateFalseExpression : Expression definition {0} is null", falsexprn.Name));
            }
            return BuildExpression(falsexprn.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition);
        }

        /// <summary>
        /// Create Conditional Expression
        /// </summary>
        /// <param name="conditionalExprn"></param>
        /// <returns>Conditional Expression</returns>
        private Expression CreateConditionalExpression(ConditionalExpressionDefinition conditionalExprn)
        {

            // Picks the test, true and false parts from the children by type; if a type appears
            // twice, the last one wins. Expression.Condition needs a bool test and branches of the
            // same type. A missing part reaches it as null and throws, and RunExpression reports
            // that as Bad.
            ExpressionDefinition testExpression = null;
            ExpressionDefinition trueExpression = null;
            ExpressionDefinition falseExpression = null;
            if (conditionalExprn.Children.Count < 0)
            {
                Log.Error(string.Format("HartCommand :: CreateConditionalExpression : Expression Definition {0} is null", conditionalExprn.Name));
            }
            foreach (ExpressionDefinition expressionList in conditionalExprn.Children)
            {
                if (expressionList is TestExpressionDefinition)
                {
                    testExpression = expressionList;
                }
                else if (expressionList is TrueExpresionDefinition)
                {
                    trueExpression = expressionList;
                }
                else if (expressionList is FalseExpressionDefinition)
                {
                    falseExpression = expressionList;
                }
            }
            if (testExpression == null || trueExpression == null || falseExpression == null)
            {
                Log.Error("HartCommand :: CreateConditionalExpression : testExpression or trueExpression or falseExpression is null");
            }
            return Expression.Condition(BuildExpression(testExpression), BuildExpression(trueExpression), BuildExpression(falseExpression));
        }

        /// <summary>
        /// create the Variable status Expression
        /// </summary>
        /// <param name="statusExprn"></param>
        /// <returns>Variable Status Expression</returns>
        private Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            // Compares the string forms of the read status and the expected Status, so the node
            // yields a bool. A null status converts to an empty string.
            object val = GetVaribleReadStatus(statusExprn);
            if (val == null)
            {
                Log.Error(string.Format("HartCommand :: CreateVariableStatusExpression : ComparisionExpressionDefinition {0} value is null", statusExprn.Register));
            }
            return Expression.Equal(Expression.Constant(Convert.ToString(val)), Expression.Constant(Convert.ToString(statusExprn.Status)));
        }

        /// <summary>
        /// Get the Bit value for a given operand
        /// </summary>
        /// <param name="bitExprn"></param>
        /// <returns>value as bool</returns>
        protected virtual bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            // Looks in _Responses first and falls back to _ItemResultCollection when the parameter
            // is missing or has no value. Values are parsed with Boolean.TryParse, so only true or
            // false text in any case counts; a value of 1 gives false. A name found in neither
            // place gives false after logging.
            bool bitParameterValue  = false;
            IParameter bitValue = _Responses.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
            if (bitValue == null || bitValue.Value == null)
            {
                var values = _ItemResultCollection.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
                if ((values == null) || (values.Value == null))
                {
                    Log.Error(string.Format("HartCommand :: GetBitValue : Failed to get the parameter value {0} ", bitExprn.Name));
                }
                if (values != null)
                {
                    Boolean.TryParse(values.Value.ToString(), out bitParameterValue);
                    return bitParameterValue;
                }
            }
            else
            {
                Boolean.TryParse(bitValue.Value.ToString(), out bitParameterValue);
                return bitParameterValue;
            }
            return bitParameterValue;
        }

        /// <summary>
        /// Get the root expression defintion from the 
        /// extension reply with a given param name
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns>Expression Defintion</returns>
        private ExpressionDefinition GetExpressionFromExtensionReply(string paramName)
        {

            // Examines only the first child named Transaction that contains an ExtensionReply, and
            // returns from inside the loop whether or not paramName is found there. The root
            // expression is the named parameter's first child, or null when that child is not an
            // ExpressionDefinition.
            foreach (IConfigurationElement transactionElement in _CommandDefinition.Children)
            {
                if (transactionElement.Name.Equals("CommandStatus"))
                {
                    continue;
                }
                if (transactionElement.Name.Equals("Transaction") && transactionElement.ContainsElement("ExtensionReply"))
                {
                    IConfigurationElement extensionReply =
                        transactionElement.Children.Where(p => p.Name.Equals("ExtensionReply")).FirstOrDefault();
                    if (extensionReply == null || extensionReply.Children == null || !(extensionReply.Children.Count > 0))
                    {
                        Log.Error(string.Format("HartCommand :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children does not exist", paramName));
                    }
                    HartParamDefinition hartParam = extensionReply.Children.Where(exParam => exParam.Name.Equals(paramName)).FirstOrDefault() as HartParamDefinition;
                    if (hartParam == null)
                    {
                        Log.Error(string.Format("HartCommand :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children is empty", paramName));
                        return null;
                    }
                    ExpressionDefinition rootExpression = hartParam.Children.FirstOrDefault() as ExpressionDefinition;
                    return rootExpression;
                }
            }
            return null;
        }

       
        /// <summary>
        /// Creates appropriate Hart Message based on the Message Code
        /// </summary>
        /// <param name="code">
        /// Message Code
        /// </param>
        /// <returns>
        /// Message text for the code
        /// </returns>
        protected string GetErrorMessage(uint code)
        {
            // Codes not listed, such as 1, 8, 11 to 15 and anything above 16, map to Undefined.
            string strErrorMsg = String.Empty;
            switch (code)
            {
                case 0:
                    strErrorMsg = "No Command-Specific Errors";
                    break;

                case 2:
                    strErrorMsg = "Invalid Selection";
                    break;

                case 3:
                    strErrorMsg = "Passed Parameter Too Large";
                    break;

                case 4:
                    strErrorMsg = "Passed Parameter Too Small";
                    break;

                case 5:
                    strErrorMsg = "Too Few Data Bytes Received";
                    break;

                case 6:
                    strErrorMsg = "Field Device Specific Error";
                    break;

                case 7:
                    strErrorMsg = "In Write Protect Mode";
                    break;

                case 9:
                    strErrorMsg = "Internal Device Peripherals’ Communication Error ";
                    break;

                case 10:
                    strErrorMsg = "Slave in Manual Mode";
                    break;

                case 16:
                    strErrorMsg = "Access Restricted";
                    break;

                default:
                    strErrorMsg = "Undefined";
                    break;
            }

            return strErrorMsg;
        }

        /// <summary>
        /// Creation of Abs Expression
        /// </summary>
        /// <param name="absExprDefinition"></param>
        /// <returns>absolute value</returns>
        private Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            // Accepts at most one child. The child tree is compiled and run once here to learn its
            // sign; a negative value makes the tree multiply by -1 converted to the child's type.
            // So -3.5 becomes (-3.5) * (-1.0) = 3.5. Because leaves are build-time constants, this
            // sign check matches what RunExpression computes later.
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }

            Expression absExpression = BuildExpression(absExprDefinition.Children.ElementAtOrDefault<IConfigurationElement>(0) as ExpressionDefinition);

            Expression convertExpression = Expression.Convert(absExpression, typeof(object));

            Expression<Func<object>> le = Expression.Lambda<Func<object>>(convertExpression);

            Func<object> evaluate = le.Compile();
            object rootValue = evaluate.Invoke();
            if (Convert.ToDouble(rootValue) < 0)
            {
                Expression constant2Expression = Expression.Constant(-1);
                absExpression = Expression.Multiply(absExpression, Expression.Convert(constant2Expression, absExpression.Type));
            }
            return absExpression;
        }

        #endregion private functions

        /// <summary>
        /// Handle the dispose calls
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            // When disposing managed state, this disposes the configuration, command status,
            // definition, data source and channel, and clears then disposes the result collection.
            // Objects handed to the constructor should therefore not be shared with commands still
            // in use. The context is only dereferenced.
            if (isDisposable)
            {
                if (_HartConfiguration != null)
                {
                    _HartConfiguration.Dispose();
                    _HartConfiguration = null;
                }

                if (_CommandStatus != null)
                {
                    _CommandStatus.Dispose();
                    _CommandStatus = null;
                }

                if (_CommandDefinition != null)
                {
                    _CommandDefinition.Dispose();
                    _CommandDefinition = null;
                }

                if (_HartDataSource != null)
                {
                    _HartDataSource.Dispose();
                    _HartDataSource = null;
                }

                if (_Channel != null)
                {
                    _Channel.Dispose();
                    _Channel = null;
                }

                if (_Context != null)
                {
                    _Context = null;
                }

                if (_ItemResultCollection != null)
                {
                    _ItemResultCollection.Clear();
                    _ItemResultCollection.Dispose();
                    _ItemResultCollection = null;
                }
            }

            // Call the base class dispose.
            base.Dispose(isDisposable);
        }
    }
}
