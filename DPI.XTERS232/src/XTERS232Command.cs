using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Implements the <see cref="SOLRELIO.XTERS232.XTERS232Command"/> class
    /// </summary>
    public abstract partial class XTERS232Command : Command
    {
        #region Instance Variables
        protected ushort _CommandNumber;
        /// <summary>
        /// Must be set unless running as DTM, because ExecuteCommand otherwise calls ExecuteQuery
        /// on it directly.
        /// </summary>
        protected IChannel _Channel = null;
        protected IXTERS232DeviceConfiguration _XTERS232Configuration = null;
        protected ConfigurationElement _CommandStatus = null;
        /// <summary>
        /// ExecuteCommand and GetExpressionFromExtensionReply read this without a null check.
        /// Initialize and GetTransactionCollection log and return when it is null.
        /// </summary>
        protected XTERS232CommandDefinition _CommandDefinition = null;
        /// <summary>
        /// ExecuteCommand takes the delays and connection properties from this object.
        /// </summary>
        protected XTERS232DataSource _XTERS232DataSource = null;
        protected OperationContext _Context = null;
        protected ItemValueResultCollection _ItemResultCollection = null;
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes The new instance of the <see cref="SOLRELIO.XTERS232.XTERS232Command"/> class
        /// </summary>
        /// <param name="dataSource">The instance of the XTERS232 data source</param>
        public XTERS232Command(SOLRELIO.Network.IDataSource dataSource)
        {
            // The cast yields null when the data source is not an XTERS232DataSource;
            // ExecuteCommand and Dispose then dereference or skip it, so callers must pass that
            // type.
            _XTERS232DataSource = dataSource as XTERS232DataSource;
        }

        /// <summary>
        /// Initializes The new instance of the <see cref="SOLRELIO.XTERS232.XTERS232Command"/> class
        /// </summary>
        /// <param name="dataSource">The instance of the XTERS232 data source</param>
        /// <param name="commandDefinition">The instance of the <see cref="SOLRELIO.XTERS232.XTERS232CommandDefinition"/></param>
        /// <param name="XTERS232Configuration">The instance of the <see cref="SOLRELIO.XTERS232.IXTERS232DeviceConfiguration"/></param>
        /// <param name="channel">The instance of the <see cref="SOLRELIO.Network.IChannel"/></param>
        public XTERS232Command(SOLRELIO.Network.IDataSource dataSource, XTERS232CommandDefinition commandDefinition, IXTERS232DeviceConfiguration XTERS232Configuration, SOLRELIO.Network.IChannel channel)
            : this(dataSource)
        {
            // The one-argument constructor leaves channel, configuration and definition null, so
            // those paths need this form.
            _Channel = channel;
            _XTERS232Configuration = XTERS232Configuration;
            _CommandDefinition = commandDefinition;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the instance of <see cref="SOLRELIO.XTERS232.XTERS232Command"/>  command number
        /// </summary>
        public ushort CommandNumber
        {
            get { return _CommandNumber; }
            // Setting this after Initialize replaces the parsed number. Only its low byte reaches
            // the channel query.
            set { _CommandNumber = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes the collection of items to the device
        /// </summary>
        /// <param name="context">The operation context</param>
        /// <param name="itemsToWrite">The items to be written</param>
        /// <param name="results">The write results</param>
        /// <param name="diagnosticInfo">The diagnostic information</param>
        /// <returns>Returns the status code of the write operation</returns>
        public abstract StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Reads the collection of items from the device
        /// </summary>
        /// <param name="context">The operation context</param>
        /// <param name="itemsToRead">The items to be read</param>
        /// <param name="values">The read values</param>
        /// <param name="diagnosticInfo">The diagnostic information</param>
        /// <returns>Returns the status code of the read operation</returns>
        public abstract StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Writes a single item to the device
        /// </summary>
        /// <param name="context">The operation context</param>
        /// <param name="itemsToWrite">The item to be written</param>
        /// <param name="results">The write result</param>
        /// <param name="diagnosticInfo">The diagnostic information</param>
        /// <returns>Returns the status code of the write operation</returns>
        public abstract StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Initialize the command for execution  
        /// </summary>
        /// <returns>Returns true if the initializtion is successfull , else false</returns>
        public virtual bool Initialize()
        {
            // Returns false when the definition is missing or its number is not a valid ushort;
            // the command should not be run then.
            bool retValue = false;

            // On this early return _CommandNumber keeps whatever value it held before.
            if (_CommandDefinition == null)
            {
                Log.Error("XTERS232Command :: Initialize : Command Definition is null, failed to initialize");
                return retValue;
            }

            // The number goes through ToString and is parsed as ushort, so any value outside 0 to
            // 65535 or non-numeric makes initialization fail and leaves _CommandNumber at 0.
            retValue = ushort.TryParse(_CommandDefinition.Number.ToString(), out _CommandNumber);

            if (!retValue)
            {
                Log.Error("XTERS232Command :: Initialize : Unable to parse the command number, returning false");
            }

            return retValue;
        }

        /// <summary>
        /// Gets the instance of the <see cref="SOLRELIO.Core.ResponseParameterCollection"/> for a transaction element
        /// </summary>
        /// <param name="transaction">The instance of <see cref="SOLRELIO.Configuration.ConfigurationElement"/></param>
        /// <returns>Returns the instance of <see cref="SOLRELIO.Core.ResponseParameterCollection"/></returns>
        public ResponseParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            // On a null transaction an empty collection is returned, never null.
            ResponseParameterCollection replyParameters = new ResponseParameterCollection();

            if (transaction == null)
            {
                Log.Error("XTERS232Command :: GetReplyParameters : Failed to get reply parameters , Transaction Element is Null");
                return replyParameters;
            }

            // The returned value is ignored; only the ref argument is used, so a null set inside
            // GetParameterCollection reaches the caller.
            GetParameterCollection(transaction, "Reply", ref replyParameters);

            return replyParameters;
        }

        /// <summary>
        /// Gets the parameter collection by form its child elements for a particular reply 
        /// </summary>
        /// <param name="transaction">The instance of <see cref="SOLRELIO.Configuration.ConfigurationElement"/></param>
        /// <param name="mode">"Either Reply or Request" for which the parameter collection is required</param>
        /// <param name="parameterCollection">The instance of the <see cref="SOLRELIO.Core.ResponseParameterCollection"/> that is build</param>
        /// <returns>Returns the instance of the <see cref="SOLRELIO.Core.ResponseParameterCollection"/></returns>
        private ResponseParameterCollection GetParameterCollection(ConfigurationElement transaction, string mode, ref ResponseParameterCollection parameterCollection)
        {
            IConfigurationElement element = transaction.GetElement(mode);

            if (element == null)
            {
                // The caller's collection is left unchanged, which is empty when called from
                // GetReplyParameters.
                Log.Error(string.Format("XTERS232Command :: GetParameterCollection : Failed to get parameter collection, reply tag is not part of transaction {0}.", transaction.Name));
                return parameterCollection;
            }

            ConfigurationElement configurationElement = element as ConfigurationElement;

            if (configurationElement == null)
            {
                Log.Error(string.Format("XTERS232Command :: GetParameterCollection : Failed to get Reply parameters for transaction {0}, Reply tag is Null", transaction.Name));
                return parameterCollection;
            }

            // Null children are skipped; a child of any other type aborts the build and turns the
            // collection into null.
            foreach (ConfigurationElement element2 in configurationElement.Children)
            {
                if (element2 == null)
                {
                    continue;
                }

                // Only XTERS232ParamDefinition children become parameters, added in child order.
                // When GetReplyParameters fills _Responses, Unpack takes its first position from
                // this order.
                XTERS232ParamDefinition param = element2 as XTERS232ParamDefinition;

                if (param == null)
                {
                    Log.Error(string.Format("XTERS232Command :: GetParameterCollection : Parameter definition {0} is not XTERS232 parameter definition.", element2.Name));
                    // Clearing first empties the caller's instance too, since the same object is
                    // passed by reference before the local is set to null.
                    parameterCollection.Clear();
                    parameterCollection = null;
                    // The loop stops at the first foreign child, so later children are not
                    // examined.
                    break;
                }

                // Parameters with the same name are all added. Name lookups such as GetValue use
                // FirstOrDefault, so only the first of them is ever read.
                parameterCollection.Add(AddParameter(param));
            }

            return parameterCollection;
        }

        /// <summary>
        /// Adds the parameter for the <see cref="SOLRELIO.Core.IParameter"/>
        /// </summary>
        /// <param name="parameterDefinition">The instance of <see cref="SOLRELIO.XTERS232.XTERS232ParamDefinition"/> that desrives the <see cref="SOLRELIO.XTERS232.XTERS232Parameter"/></param>
        /// <returns>Returns the instance of <see cref="SOLRELIO.XTERS232.XTERS232Parameter"/></returns>
        private IParameter AddParameter(XTERS232ParamDefinition parameterDefinition)
        {
            // Copies every field of the definition into a fresh Parameter, so unpacking into it
            // does not change the configuration.
            Parameter xterS232Parameter;

            xterS232Parameter = new Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
            {
                Index = parameterDefinition.Index,
                Value = parameterDefinition.Value,
                Position = parameterDefinition.Position,
                IsConstantParam = parameterDefinition.IsConstantParam,
                BitPosition = parameterDefinition.BitPosition,
                ProcessItemName = parameterDefinition.ProcessItemName
            };

            return xterS232Parameter;
        }

        /// <summary>
        /// Gets the request parameters for the required transaction
        /// </summary>
        /// <param name="transaction">The instance of the <see cref="SOLRELIO.Configuration.ConfigurationElement"/></param>
        /// <returns>Returns the instance of the <see cref="SOLRELIO.Core.RequestParameterCollection"/></returns>
        protected RequestParameterCollection GetRequestParameters(ConfigurationElement transaction)
        {
            // An empty collection is returned for a missing transaction or Request element; a
            // child that is not a parameter definition returns null instead.
            RequestParameterCollection requestParameters = new RequestParameterCollection();
            // Unlike GetReplyParameters, these early returns log nothing.
            if (transaction == null)
            {
                return requestParameters;
            }
            IConfigurationElement Requestelement = transaction.GetElement("Request");

            if (Requestelement == null)
            {
                return requestParameters;
            }
            // The element is looked up a second time to cast it; both lookups use the same Request
            // name.
            ConfigurationElement element = transaction.GetElement("Request") as ConfigurationElement;
            if (element == null)
            {
                return requestParameters;
            }
            foreach (ConfigurationElement element2 in element.Children)
            {
                if (element2 == null)
                {
                    continue;
                }
                XTERS232ParamDefinition param = element2 as XTERS232ParamDefinition;
                if (param == null)
                {
                    // Parameters added before the foreign child are cleared, so none of them reach
                    // the caller.
                    requestParameters.Clear();
                    requestParameters = null;
                    break;
                }
                Parameter requestParameter;

                // This uses the same field-by-field copy as AddParameter, so request and reply
                // lists both hold new Parameter objects.
                requestParameter = new Parameter(param.Name, param.DataType, param.Length)
                {
                    Index = param.Index,
                    Value = param.Value,
                    Position = param.Position,
                    IsConstantParam = param.IsConstantParam,
                    BitPosition = param.BitPosition,
                    ProcessItemName = param.ProcessItemName
                };

                requestParameters.Add(requestParameter);
            }
            return requestParameters;

        }

        /// <summary>
        /// Gets the collection of dependant parameter name for a particular process item
        /// </summary>
        /// <param name="parameterName">The name of the extension reply parameter</param>
        /// <returns>Returns the collection of dependant parameter names</returns>
        public ItemCollection GetDependyParameterNameCollection(string parameterName)
        {
            // Names from every transaction go into one list without removing duplicates, so the
            // same name can appear more than once.
            ItemCollection dependencyParamNameColl = new ItemCollection();

            // Every transaction is visited; one without ExtensionReply is skipped, but a missing
            // entry for the name ends the whole search with null.
            ConfigurationElementCollection transactionCollection = GetTransactionCollection();

            ItemCollection dependantparamNames = new ItemCollection();
            foreach (ConfigurationElement transaction in transactionCollection)
            {
                if (transaction == null)
                {
                    continue;
                }

                // Transactions come from GetTransactionCollection, so only those holding a Reply
                // or a Request reach this point.
                IConfigurationElement extReply = transaction.GetElement("ExtensionReply");

                if (extReply == null)
                {
                    continue;
                }
                ConfigurationElement reply = extReply as ConfigurationElement;

                if (reply == null)
                {
                    continue;
                }

                // _Responses is replaced with this transaction's reply parameters, which later
                // operand and bit lookups read.
                _Responses = GetReplyParameters(transaction);

                // Only the first child with a matching name is used.
                IConfigurationElement parameter = reply.Children.Where(d => d.Name == parameterName).FirstOrDefault();
                if (parameter == null)
                {
                    // Returning null here also discards the names already gathered from earlier
                    // transactions.
                    return null;
                }

                // Only the first child of the named entry is taken as the root expression; a
                // non-expression child gives null and the next line throws.
                ExpressionDefinition expressionDefinition = parameter.Children.FirstOrDefault() as ExpressionDefinition;

                if (expressionDefinition.Children.Count < 0)
                {
                    return null;
                }
                // Only the direct children of the root are walked here. Deeper levels go through
                // GetDependencyParameters.
                foreach (ExpressionDefinition expression in expressionDefinition.Children)
                {
                    // Operand, bit and AND nodes are leaves here: their names are dependencies
                    // only when no reply parameter carries them.
                    if (expression is BitEqualExpressionDefinition || expression is OperandExpressionDefinition || expression is AndExprDefinition)
                    {
                        if (_Responses.Where(p => p.Name == expression.Name).FirstOrDefault() == null)
                        {
                            dependencyParamNameColl.Add(new Item(){ Name = expression.Name});
                        }
                    }
                    else
                    {
                        // This result is replaced for each child, so only the current child's
                        // names are merged below.
                        dependantparamNames = GetDependencyParameters(expression);
                        if (expression.Children.Count < 0)
                        {
                            Log.Info(string.Format("XTERS232Command :: GetDependyParameterNameCollection : Expression Definition {0} is null or children is empty", expression.Name));
                        }
                        if (dependantparamNames == null || dependantparamNames.Count <= 0)
                        {
                            Log.Info("XTERS232Command :: GetDependyParameterNameCollection : No dependency parameters were defined");
                        }
                        else
                        {
                            // The nested result is added to the collection built so far.
                            foreach (Item item in dependantparamNames)
                            {
                                dependencyParamNameColl.Add(item);
                            }
                        }
                    }
                }
            }

            return dependencyParamNameColl;
        }

        /// <summary>
        /// Gets the dependant parameter name for the expression element
        /// </summary>
        /// <param name="expression">The instance of the <see cref="SOLRELIO.Definitions.ExpressionDefinition"/></param>
        /// <returns>Returns dependency item value for the expression</returns>
        private ItemCollection GetDependencyParameters(ExpressionDefinition expression)
        {
            ItemCollection dependencyParamNameColl = new ItemCollection();

            // Each non-leaf child is searched recursively and its dependencies are added to the
            // collection.
            foreach (ExpressionDefinition expressionDefinition in expression.Children)
            {
                if (expressionDefinition is BitEqualExpressionDefinition || expressionDefinition is OperandExpressionDefinition || expressionDefinition is AndExprDefinition)
                {
                    // _Responses holds whatever GetDependyParameterNameCollection last assigned,
                    // which is the current transaction's reply parameters.
                    if (_Responses.Where(p => p.Name == expressionDefinition.Name).FirstOrDefault() == null)
                    {
                        dependencyParamNameColl.Add(new Item(){ Name = expressionDefinition.Name});
                    }
                }
                else
                {
                    if (expression.Children.Count < 0)
                    {
                        Log.Info (string.Format("XTERS232Command :: GetDependencyParameters : Expression definition {0} does not have children available", expression.Name));
                    }
                    else
                    {
                       // Recursion stops at the three leaf types. A non-leaf node with no children
                       // adds nothing.
                       foreach (Item item in GetDependencyParameters(expressionDefinition))
                       {
                           dependencyParamNameColl.Add(item);
                       }
                    }
                }
            }
            return dependencyParamNameColl;
        }

        /// <summary>
        /// Sets the read result  
        /// </summary>
        public virtual void SetReadResult(ItemValueResultCollection XTERS232Resultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            // The stored results are the fallback source for bit values when the reply lacks them;
            // the diagnostic collection is not kept.
            _ItemResultCollection = XTERS232Resultcollection;
        }

        /// <summary>
        /// Gets the configuration element command collection from the command definition of the command
        /// </summary>
        /// <returns>Returns the instance of <see cref="SOLRELIO.Configuration.ConfigurationElementCollection"/></returns>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            // Only children holding a Reply or a Request are returned as transactions; others,
            // such as a status element, are skipped.
            ConfigurationElementCollection transactionCollection = new ConfigurationElementCollection();

            if (_CommandDefinition == null)
            {
                Log.Error("XTERS232Command :: GetTransactionCollection : Failed to get transaction collection. XTERS232 Command tag is Null");
                return transactionCollection;
            }

            // Children keep their definition order, and later searches visit transactions in that
            // order.
            foreach (IConfigurationElement element in _CommandDefinition.Children)
            {
                if (element == null)
                {
                    continue;
                }

                ConfigurationElement transactionElement = element as ConfigurationElement;
                if (transactionElement == null)
                {
                    Log.Error(string.Format("XTERS232Command :: GetTransactionCollection : Failed to typecast transaction element {0} to configuration element definition , transactionElement defintion is Null", element.Name));
                    continue;
                }
                if (!transactionElement.ContainsElement("Reply") && !transactionElement.ContainsElement("Request"))
                {
                    continue;
                }
                transactionCollection.Add(transactionElement);
            }
            return transactionCollection;
        }


        /// <summary>
        /// Executes the command.Communicates with the Device and updates the command status.
        /// </summary>
        /// <returns>Returns the status code of the command execution.</returns>
        protected virtual StatusCode ExecuteCommand()
        {

            // Each failure path below either replaces this Good value or returns a different one.
            StatusCode retValue = StatusCode.Good;

            // CommandNumber is cast to byte, which keeps only the low eight bits; for example
            // 0x0123 becomes 0x23. Any Access value other than "read", in any letter case, marks
            // the query as a write, and a null Access throws here.
            ChannelQuery query = new ChannelQuery()
            {
                CommandNumber = (byte)_CommandNumber,
                Delay = _XTERS232DataSource.ReadDelay,
                RetryDelay = _XTERS232DataSource.RetryDelay,
                Context = this._Context,
                IsWriteRequest = _CommandDefinition.Access.ToLower().Equals("read") ? false : true
            };

            // A communication reference is only passed through when the application runs as DTM
            // and the connection properties carry it.
            if (CurrentApplicationType.ISDTM && _XTERS232DataSource.ConnectionProperties != null && _XTERS232DataSource.ConnectionProperties.Count > 0)
            {
                if (_XTERS232DataSource.ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE"))
                {
                    query.DTMCommunicaitonReference = _XTERS232DataSource.ConnectionProperties["COMMUNICATIONREFERENCE"];
                }
            }

            HiPerfTimer commandExecutionTimer = new HiPerfTimer();

            if (_XTERS232DataSource.ConnectionProperties != null && _XTERS232DataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE"))
            {
                // The channel definition is looked up by the CONNECTIONTYPE key.
                SOLRELIO.Common.ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(_XTERS232DataSource.ConnectionProperties["CONNECTIONTYPE"]);
                if (channelDefinition != null)
                {
                    // With no channel definition or an empty timeout delay, the timer is never
                    // started; the wait loop then relies on the reply completing or the channel
                    // stopping.
                    if (!string.IsNullOrEmpty(channelDefinition.TimeoutDelay))
                    {
                        // The timeout delay text must be a valid integer, otherwise Int32.Parse
                        // throws here.
                        commandExecutionTimer.Start(Int32.Parse(channelDefinition.TimeoutDelay));
                    }
                }
            }
            else
            {
                // Without connection properties or a connection type the wait is limited to 20000,
                // in the timer's own units.
                commandExecutionTimer.Start(20000);
            }
            // This instance is always replaced by the result of one of the two branches. The data
            // source or channel must return an AsyncQueryResult, otherwise the cast gives null.
            AsyncQueryResult result = new AsyncQueryResult();
            // In DTM mode without a channel, the query goes through the data source instead of a
            // channel.
            if (SOLRELIO.Common.CurrentApplicationType.ISDTM && this._Channel == null)
            {
                result = _XTERS232DataSource.ExecuteCommand(query) as SOLRELIO.Network.AsyncQueryResult;

            }
            else
            {
                result = _Channel.ExecuteQuery(query) as AsyncQueryResult;
            }
            
            // Polls every 10 ms until the reply completes, the timer expires or the channel stops.
            // On the DTM path without a channel only completion and the timer end the wait.
            while (!result.IsCompleted && !commandExecutionTimer.IsExpired && (_Channel == null || _Channel.IsRunning))
            {
                // The calling thread stays blocked for the whole wait, so ExecuteCommand does not
                // return until the loop ends.
                Thread.Sleep(10);
            }

            // This block runs only when the timer expired with no usable reply data.
            if (commandExecutionTimer.IsExpired && (result.Response == null || result.Response.Data == null))
            {
                // With a known connection type the timeout returns this fixed status at once,
                // before the communication status is set; it is stored on the Response when one
                // exists.
                if (_XTERS232DataSource.ConnectionProperties != null && _XTERS232DataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE"))
                {
                    retValue = (StatusCode)0x80AC0000u;
                    if (result.Response != null)
                    {
                        result.Response.StatusCode = retValue;
                    }
                    return retValue;
                }

                // Communication status 1 is set on each failure path below: timeout, status code
                // 35, missing data and failed unpack.
                _XTERS232DataSource.SetCommunicationStatus(1);

                // A reply status of 0x80AE0000 is passed through as the result instead of a plain
                // Bad.
                if (result.Response != null && result.Response.StatusCode != null && result.Response.StatusCode.Code == 0x80AE0000u)
                {
                    // This branch does not return. With no reply data, the block further down sets
                    // communication status 1 a second time and returns this same status.
                    retValue = result.Response.StatusCode;
                }
                else if (result.Response == null || result.Response.Data == null)
                {
                    // The message is set on the Good value and then replaced by Bad, so the
                    // message does not travel with the returned status.
                    retValue.Message = "No Response from the device";
                    retValue = result.Response == null || result.Response.Data == null ? SOLRELIO.Common.StatusCode.Bad : result.Response.StatusCode;
                    return retValue;
                }
                else
                {
                    retValue = SOLRELIO.Common.StatusCode.Bad;
                    retValue.Message = "Timeout error occurred";
                    result.IsCompleted = true;
                    return retValue;
                }
            }
            // Status code 35 only sets communication status 1; processing continues and the reply
            // may still be unpacked.
            if (result.Response != null && result.Response.StatusCode != null && result.Response.StatusCode.Code == 35u)
            {
                _XTERS232DataSource.SetCommunicationStatus(1);
            }

            // Missing reply data always ends the command here, after setting communication status
            // 1.
            if (result.Response == null || result.Response.Data == null)
            {
                _XTERS232DataSource.SetCommunicationStatus(1);
                retValue.Message = "No Response from the device";
                if (result.Response != null && result.Response.StatusCode != null && result.Response.StatusCode.Code == 0x80AE0000u)
                {
                    retValue = result.Response.StatusCode;
                }
                else
                {
                    retValue = result.Response == null || result.Response.Data == null ? SOLRELIO.Common.StatusCode.Bad : result.Response.StatusCode;
                }
                return retValue;
            }

            if (result.Response.Data != null)
            {
                // A failed unpack returns the reply's own status code, which may itself be Good.
                if (!(Unpack(result.Response.Data)))
                {
                    retValue = result.Response.StatusCode;
                    _XTERS232DataSource.SetCommunicationStatus(1);
                }
            }

            return retValue;
        }

        /// <summary>
        /// Unpacks data buffer ,extracts and sets the values for all the parameters in the response collection
        /// </summary>
        /// <param name="dataBuffer">The data buffer (byte array) which needs to be unpacked</param>
        /// <returns>Returns true if the data buffer is unpacked, else false</returns>
        protected virtual bool Unpack(byte[] dataBuffer)
        {
            StatusCode retValue = StatusCode.Good;

            // _Responses must be filled before unpacking, for example by GetReplyParameters.
            if (_Responses == null || dataBuffer == null)
            {
                Log.Error("XTERS232Command :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return false;
            }

            if (dataBuffer == null || dataBuffer.Length < 2)
            {
                // Replies of zero or one byte are rejected without logging.
                return false;
            }

            XTERS232Frame outputFrame = new XTERS232Frame();
            byte[] inputBuffer = null;

            // The first two bytes of the reply are skipped; replies shorter than two bytes were
            // already rejected above.
            int startOffset = 2;

            // When the command number exceeds 0xFF the reply is shifted into a copy; for numbers
            // up to 0xFF the reply is used as it is.
            if (_CommandNumber > 0xFF)
            {
                // The copy keeps the original length, so the last two bytes of inputBuffer stay
                // zero after the shift by startOffset.
                inputBuffer = new byte[dataBuffer.Length];
                Array.Copy(dataBuffer, startOffset, inputBuffer, 0, dataBuffer.Length - startOffset);
            }
            else
            {
                // Here inputBuffer is the caller's own array, not a copy.
                inputBuffer = dataBuffer;
            }

            // Parameters are unpacked in _Responses order, and each one is read from its own
            // slice.
            foreach (Parameter parameter in _Responses)
            {
                // Parameters with a negative position are not taken from the reply, for example
                // values filled in later by expressions.
                if (parameter == null || parameter.Position <0)
                {
                    continue;
                }
                // A negative Length throws here, before the try block, so the exception leaves
                // Unpack instead of producing false.
                var paramData = new byte[parameter.Length];

                // A parameter that does not fit in the buffer makes the whole unpack fail, and
                // parameters unpacked before it keep their new values.
                if (inputBuffer.Length < parameter.Length + parameter.Position)
                {
                    return false;
                }

                try
                {
                    // When the buffer extends past Position + 2, the slice is read two bytes
                    // further on and shifted back by the first response parameter's position.
                    // Example: first parameter at 4, this one at 6, length 2 gives a copy from
                    // index 6 + 2 - 4 = 4.
                    if (inputBuffer.Length > parameter.Position + 2)
                    {
                        // The offset always comes from the first entry of _Responses, so the reply
                        // parameter order in configuration decides every slice.
                        var startIndex = _Responses.FirstOrDefault().Position;
                        // A first position of zero means the two-byte shift is applied unchanged.
                        if (startIndex != 0)
                        {
                            Array.Copy(inputBuffer, parameter.Position + 2 - startIndex, paramData, 0, parameter.Length);
                        }
                        else
                        {
                            // The size check above tests only Position + Length, without the
                            // two-byte shift. Example: a 6-byte buffer with a parameter at
                            // position 3 and length 2 passes both checks, but indices 5 and 6 run
                            // past the end, so Array.Copy throws and the catch returns false.
                            Array.Copy(inputBuffer, parameter.Position + 2, paramData, 0, parameter.Length);
                        }
                    }
                    else
                    {
                        // Near the end of the buffer the position is used as an absolute index
                        // with no two-byte shift.
                        Array.Copy(inputBuffer, parameter.Position, paramData, 0, parameter.Length);
                    }
                    
                    parameter.Unpack(paramData);
                }
                catch (Exception)
                {
                    // Only the parameter name and command number are logged, not the exception
                    // itself.
                    Log.WriteExceptionMessage(string.Format("XTERS232Command:: Unpack:Exception thrown while unpacking the response data for the parameter {0} of command number {1}",parameter.Name,_CommandNumber));
                    return false;
                }

            }

            return true;
        }
        #endregion

        #region methods
        /// <summary>
        ///<para>
        ///checks the status of the frame response; the response is always treated as good
        /// </para>
        /// </summary>
        /// <param name="response">The response byte</param>
        /// <returns> returns true</returns>
        protected bool IsResponseStatusGood(byte response)
        {
            // A byte is a value type, so this guard never fails; the method always reports a good
            // status.
            Guard.ArgumentNotNull(response, "response");
            bool retvalue = false;
            retvalue = true;
            return retvalue;
        }

        /// <summary>
        ///<para>
        ///methods sets the processitem value also to  parameter.Which will used to store dependant paramters value
        ///in which the current paramter for write operation is dependant. For e.g setpoint type paramter is dependant wiith setpoint no.
        ///and setpoint value
        /// </para>
        /// </summary>
        /// <param name="parameter">The parameter to be packed</param>
        /// <returns>Returns the process item value as a byte</returns>
        private byte PackProcessItemValues(Parameter parameter)
        {
            // Zero is returned for a null parameter, a missing value or an unparsable one, so a
            // zero result cannot be told apart from these cases.
            byte retValue = 0;
            if (parameter == null)
            {
                return retValue;
            }

            // Looks up the request parameter whose name matches ProcessItemName; this requires
            // _Requests to be filled first.
            SOLRELIO.Core.IParameter processItem = _Requests.Where(P => P.Name.Equals(parameter.ProcessItemName)).FirstOrDefault();

            if ((processItem != null) && (processItem.Value != null))
            {
                // Only a non-null request value overwrites ProcessItemValue. Otherwise the
                // parameter keeps its earlier value.
                parameter.ProcessItemValue = processItem.Value;
            }

            // The parameter is packed before the value is checked, so packing runs even when no
            // process item value exists.
            parameter.Pack();

            if (parameter.ProcessItemValue == null)
            {
                Log.Debug(string.Format("XTERS232Command :: PackProcessItemValues : Unable to pack the data, ProcessItemValue is null for the parameter {0}", parameter.Name));
                return retValue;
            }

            // Only values that parse as 0 to 255 give a nonzero byte; anything else returns 0
            // after logging.
            bool success = byte.TryParse(parameter.ProcessItemValue.ToString(), out retValue);

            // On failure retValue holds 0, as written by TryParse, and execution continues.
            if (!success)
            {
                Log.Debug(string.Format("XTERS232Command :: PackProcessItemValues : Failed to parse the ProcessItemValue for the parameter {0}", parameter.Name));
            }

            // The value is written back to the request parameter; with no matching request
            // parameter, processItem is null here.
            processItem.Value = parameter.ProcessItemValue;

            return retValue;

        }

        /// <summary>
        /// Validates the expression
        /// </summary>
        /// <param name="expressionDefinition">The instance of teh exprssion defninition being vlidated</param>
        /// <returns>Returns true if the exprssion is valid, else false.</returns>
        protected bool IsValidExpression(ExpressionDefinition expressionDefinition)
        {
            // Binary operators need at least two children; with fewer, null is returned and the
            // parent operator that receives it throws.
            if (expressionDefinition.Children.Count < 2)
            {
                Log.Error(string.Format("XTERS232Command :: IsValidExpression : ExpressionDefinition {0}, should have atleast two parameters", expressionDefinition.Name));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates the linq dynamic expression for addition
        /// </summary>
        /// <param name="addExprDefinition">The instance of <see cref="SOLRELIO.Definitions.AddExprDefinition"/> that defines the addition expression</param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            Expression retValue = null;

            if (!IsValidExpression(addExprDefinition))
            {
                return retValue;
            }

            // Extra children fold from the left. Example: children 10, 3, 2 give (10 + 3) + 2 =
            // 15.
            retValue = Expression.Add(BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (addExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < addExprDefinition.Children.Count; index++)
                {
                    // Each extra child must also build to a double. A bool child, such as a
                    // comparison, makes Expression.Add throw.
                    retValue = Expression.Add(retValue, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the linq dynamic expression for subtraction
        /// </summary>
        /// <param name="subtractExprDefinition">The instance of <see cref="SOLRELIO.Definitions.SubtractExprDefinition"/> that defines the subtraction expression</param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExprDefinition)
        {
            Expression retValue = null;

            if (!IsValidExpression(subtractExprDefinition))
            {
                return retValue;
            }

            // Folds from the left. Example: children 10, 3, 2 give (10 - 3) - 2 = 5.
            retValue = Expression.Subtract(BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (subtractExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < subtractExprDefinition.Children.Count; index++)
                {
                    retValue = Expression.Subtract(retValue, BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the linq dynamic expression for multiplication
        /// </summary>
        /// <param name="multiplyExprDefinition">The instance of <see cref="SOLRELIO.Definitions.MultiplyExprDefinition"/> that defines the multiplication expression</param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprDefinition)
        {
            Expression retValue = null;

            if (!IsValidExpression(multiplyExprDefinition))
            {
                return retValue;
            }

            // Folds from the left. Example: children 2, 3, 4 give (2 * 3) * 4 = 24.
            retValue = Expression.Multiply(BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (multiplyExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < multiplyExprDefinition.Children.Count; index++)
                {
                    retValue = Expression.Multiply(retValue, BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the linq dynamic expression for division
        /// </summary>
        /// <param name="divideExprDefinition">The instance of <see cref="SOLRELIO.Definitions.DivideExprDefinition"/> that defines the division expression</param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateDivideExpression(DivideExprDefinition divideExprDefinition)
        {
            Expression retValue = null;

            if (!IsValidExpression(divideExprDefinition))
            {
                return retValue;
            }

            // Folds from the left on doubles. Example: children 100, 5, 2 give (100 / 5) / 2 = 10;
            // a zero divisor yields infinity or NaN, not an exception.
            retValue = Expression.Divide(BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (divideExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < divideExprDefinition.Children.Count; index++)
                {
                    retValue = Expression.Divide(retValue, BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the operand expression
        /// </summary>
        /// <param name="operandExpressionDefinition">The instance of <see cref="SOLRELIO.Definitions.OperandExpressionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExpressionDefinition)
        {
            // GetValue is virtual, so derived commands can resolve operands from a source other
            // than _Responses.
            object value = GetValue(operandExpressionDefinition);

            if (value == null)
            {
                Log.Error(string.Format("XTERS232Command :: CreateOperandExpression : OperandExpressionDefinition {0} value is null", operandExpressionDefinition.Number.ToString()));
            }
            // A null value converts to 0.0, so a missing operand is evaluated as zero after the
            // error is logged.
            double doubleValue = Convert.ToDouble(value);

            // All operands become double constants, so arithmetic nodes always work on doubles.
            return Expression.Constant(doubleValue);
        }

        /// <summary>
        /// Creates the constant expression
        /// </summary>
        /// <param name="constantExprDefinition">The instance of <see cref="SOLRELIO.Definitions.ConstantExprDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        protected virtual System.Linq.Expressions.Expression CreateConstantExpression(ConstantExprDefinition constantExprDefinition)
        {

            if (constantExprDefinition.ConstantValue == null)
            {
                Log.Error(string.Format("XTERS232Command :: CreateConstantExpression : CreateConstantExpression {0} value is null", constantExprDefinition.Name));
            }
            // A null constant also converts to 0.0.
            double doubleValue = Convert.ToDouble(constantExprDefinition.ConstantValue);

            return Expression.Constant(doubleValue);
        }

        /// <summary>
        /// Creates the linq dynamic expression for 'greater than'
        /// </summary>
        /// <param name="greaterThanExprn">The instance of <see cref="SOLRELIO.Definitions.GreaterThanExprDefinition"/> that defines the 'greater than' expression</param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            Expression retValue = null;

            if (!IsValidExpression(greaterThanExprn)) return retValue;

            // Unlike the other binary operators, null operands are checked here and give null at
            // this level instead of an exception.
            Expression left = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            if (left == null) return null;

            Expression right = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition);
            if (right == null) return null;

            // The result is bool; chaining a third child would compare bool with double, which
            // Expression.GreaterThan rejects with an exception.
            retValue = Expression.GreaterThan(left, right);

            if (greaterThanExprn.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanExprn.Children.Count; index++)
                {
                    retValue = Expression.GreaterThan(retValue, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the linq dynamic expression for 'greater than or equalto'
        /// </summary>
        /// <param name="greaterThanorEqualtoExprDefinition">The instance of <see cref="SOLRELIO.Definitions.GreaterThanorEqualtoExprDefinition"/> that defines the 'greater than or equalto' expression</param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprDefinition)
        {
            Expression retValue = null;

            if (!IsValidExpression(greaterThanorEqualtoExprDefinition))
            {
                return retValue;
            }

            // As with greater-than, only two children build; a third makes a bool-to-double
            // comparison that throws.
            retValue = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (greaterThanorEqualtoExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanorEqualtoExprDefinition.Children.Count; index++)
                {
                    retValue = Expression.GreaterThanOrEqual(retValue, BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Builds the linq expression using its children
        /// </summary>
        /// <param name="expressionDefinition">The instance of <see cref="SOLRELIO.Definitions.ExpressionDefinition"/> expression to be built</param>
        /// <returns>Returns the linq dynamic expresssion</returns>
        protected Expression BuildExpression(ExpressionDefinition expressionDefinition)
        {
            // Unknown expression types fall through and return null, which makes the enclosing
            // operator throw.
            Expression retValue = null;

            // A null definition matches none of these tests and also yields null.
            if (expressionDefinition is OperandExpressionDefinition)
            {
                retValue = CreateOperandExpression(expressionDefinition as OperandExpressionDefinition);
            }

            else if (expressionDefinition is ConstantExprDefinition)
            {
                retValue = CreateConstantExpression(expressionDefinition as ConstantExprDefinition);
            }

            else if (expressionDefinition is AddExprDefinition)
            {
                retValue = CreateAddExpression(expressionDefinition as AddExprDefinition);
            }

            else if (expressionDefinition is SubtractExprDefinition)
            {
                retValue = CreateSubtractExpression(expressionDefinition as SubtractExprDefinition);
            }
            else if (expressionDefinition is MultiplyExprDefinition)
            {
                retValue = CreateMultiplyExpression(expressionDefinition as MultiplyExprDefinition);
            }
            else if (expressionDefinition is DivideExprDefinition)
            {
                retValue = CreateDivideExpression(expressionDefinition as DivideExprDefinition);
            }

            else if (expressionDefinition is GreaterThanExprDefinition)
            {
                retValue = CreateGreaterThanExpression(expressionDefinition as GreaterThanExprDefinition);
            }

            else if (expressionDefinition is GreaterThanorEqualtoExprDefinition)
            {
                retValue = CreateGreaterThanorEqualtoExprDefinition(expressionDefinition as GreaterThanorEqualtoExprDefinition);
            }

            else if (expressionDefinition is BitEqualExpressionDefinition)
            {
                retValue = CreateBitEqualExpression(expressionDefinition as BitEqualExpressionDefinition);
            }

            else if (expressionDefinition is AndExprDefinition)
            {
                retValue = CreateAndExpression(expressionDefinition as AndExprDefinition);
            }

            else if (expressionDefinition is OrExprDefinition)
            {
                retValue = CreateOrExpression(expressionDefinition as OrExprDefinition);
            }

            else if (expressionDefinition is NotExprDefinition)
            {
                retValue = CreateNotExpression(expressionDefinition as NotExprDefinition);
            }

            else if (expressionDefinition is ConditionalExpressionDefinition)
            {
                retValue = CreateConditionalExpression(expressionDefinition as ConditionalExpressionDefinition);
            }

            else if (expressionDefinition is TestExpressionDefinition)
            {
                retValue = CreateTestExpression(expressionDefinition as TestExpressionDefinition);
            }

            else if (expressionDefinition is TrueExpresionDefinition)
            {
                retValue = CreateTrueExpression(expressionDefinition as TrueExpresionDefinition);
            }

            else if (expressionDefinition is FalseExpressionDefinition)
            {
                retValue = CreateFalseExpression(expressionDefinition as FalseExpressionDefinition);
            }

            else if (expressionDefinition is VariableReadStatusExpressionDefinition)
            {
                retValue = CreateVariableStatusExpression(expressionDefinition as VariableReadStatusExpressionDefinition);
            }
            else if (expressionDefinition is AbsExprDefinition)
            {
                retValue = CreateAbsExpression(expressionDefinition as AbsExprDefinition);
            }
            return retValue;
        }

        /// <summary>
        /// Gets the value for the prescribed operand expression
        /// </summary>
        /// <param name="operandExpressionDefinition">The instance of <see cref="SOLRELIO.Definitions.OperandExpressionDefinition"/> whose value is required</param>
        /// <returns>Returns the operand value defined as part of the instance</returns>
        protected virtual object GetValue(OperandExpressionDefinition operandExpressionDefinition)
        {
            // Operands are resolved by name in _Responses only, unlike bit values which also fall
            // back to stored read results.
            IParameter response = _Responses.Where(I => I.Name == operandExpressionDefinition.Name).FirstOrDefault();

            if (response == null || response.Value == null)
            {
                Log.Error(string.Format("XTERS232Command :: GetValue : Failed to parameter value {0} ", operandExpressionDefinition.Name));
            }

            // When no reply parameter matches, response is null and this line throws; the error
            // log above does not stop it.
            return response.Value;
        }

        /// <summary>
        /// Runs the dynamic expression built using its children
        /// </summary>
        /// <param name="paramName">The parameter name of the extension reply tag</param>
        /// <returns>Returns the instance of <see cref="SOLRELIO.Data.ItemValueResult"/></returns>
        public virtual ItemValueResult RunExpression(string paramName)
        {
            ExpressionDefinition expression = GetExpressionFromExtensionReply(paramName);

            // A root with no children, such as a bare operand or constant, is not evaluated and
            // also yields null.
            if (expression != null && expression.Children != null && expression.Children.Count > 0)
            {
                // The timestamp is local time from DateTime.Now.
                ItemValueResult read = new ItemValueResult() { Name = paramName, StatusCode = StatusCode.Good.Code };
                read.Timestamp = DateTime.Now;
                read.TimestampSpecified = true;
                read.QualitySpecified = false;

                try
                {
                    // The tree is built anew on each run, so operands see the current reply values
                    // as constants.
                    Expression convert = this.BuildExpression(expression);
                    // Boxing the result to object lets one delegate type return both bool and
                    // double results.
                    convert = System.Linq.Expressions.Expression.Convert(convert, typeof(Object));
                    Expression<Func<object>> convertcomparer = Expression.Lambda<Func<object>>(convert, new ParameterExpression[] { });
                    // Compilation runs on every call because the tree is rebuilt each time.
                    Func<object> convertfun = convertcomparer.Compile();
                    read.Value = convertfun();
                    // A NaN result, for example 0 divided by 0, is reported as 0.
                    if ((read.Value != null) && (read.Value.ToString() == "NaN"))
                    {
                        // Only NaN is replaced. A nonzero value divided by zero gives Infinity,
                        // which is returned unchanged.
                        read.Value = 0;
                    }
                }
                catch (Exception error)
                {
                    // Any build or evaluation failure leaves the result in place with a Bad status
                    // instead of throwing.
                    Log.ErrorException("XTERS232Command :: RunExpression : Error occurred in Build or Run Expression :", error);
                    // Value is left as it stood when the failure happened.
                    read.StatusCode = StatusCode.Bad.Code;
                }

                return read;
            }

            // Null means no expression is configured for this name, not a failed evaluation.
            return null;
        }

        /// <summary>
        /// Creates the linq dynamic expression for logical 'AND'
        /// </summary>
        /// <param name="andExprDefinition">The instance of <see cref="SOLRELIO.Definitions.AndExprDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        protected System.Linq.Expressions.Expression CreateAndExpression(AndExprDefinition andExprDefinition)
        {
            System.Linq.Expressions.Expression retValue = null;

            if (!IsValidExpression(andExprDefinition))
            {
                return retValue;
            }

            // Expression.And is bitwise on integers and non-short-circuit logical AND on bools;
            // both operands are always evaluated.
            retValue = Expression.And(BuildExpression(andExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(andExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (andExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < andExprDefinition.Children.Count; index++)
                {
                    retValue = Expression.And(retValue, BuildExpression(andExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the linq dynamic expression for logical 'OR'
        /// </summary>
        /// <param name="orExprDefinition">The instance of <see cref="SOLRELIO.Definitions.OrExprDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        protected System.Linq.Expressions.Expression CreateOrExpression(OrExprDefinition orExprDefinition)
        {
            System.Linq.Expressions.Expression retValue = null;

            if (!IsValidExpression(orExprDefinition))
            {
                return retValue;
            }

            // Expression.Or is likewise non-short-circuit, so every child is built and evaluated.
            retValue = Expression.Or(BuildExpression(orExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(orExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (orExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < orExprDefinition.Children.Count; index++)
                {
                    retValue = Expression.Or(retValue, BuildExpression(orExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return retValue;
        }

        /// <summary>
        /// Creates the linq dynamic expression for logical 'NOT'
        /// </summary>
        /// <param name="notExprDefinition">The instance of <see cref="SOLRELIO.Definitions.NotExprDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        protected System.Linq.Expressions.Expression CreateNotExpression(NotExprDefinition notExprDefinition)
        {
            // Operand and constant children build to double, for which Expression.Not throws, so
            // the child must build to bool.
            if (notExprDefinition.Children.Count < 1)
            {
                Log.Error(string.Format("XTERS232Command :: CreateNotExpression : Expression Definition {0} has only one parameter", notExprDefinition.Name));
            }

            // With no children the child is null and Expression.Not throws.
            return Expression.Not(BuildExpression(notExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }

        /// <summary>
        /// Creates the linq dynamic expression for bit expressions.
        /// </summary>
        /// <param name="bitEqualExprn">The instance of <see cref="SOLRELIO.Definitions.BitEqualExpressionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        protected System.Linq.Expressions.Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            bool value = false;

            System.Linq.Expressions.Expression bit = null;

            value = GetBitValue(bitEqualExprn);

            // Without a precondition the bit value itself is the result; otherwise the result is
            // true when the bit equals the precondition.
            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(value);
            }

            // Convert.ToBoolean accepts only values such as "True" or "False" in text, or numbers;
            // other text throws.
            bit = Expression.Equal(System.Linq.Expressions.Expression.Constant(value), System.Linq.Expressions.Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            return bit;
        }

        /// <summary>
        /// Creates the linq dynamic expression for 'test' expression.
        /// </summary>
        /// <param name="testExprn">The instance of <see cref="SOLRELIO.Definitions.TestExpressionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private System.Linq.Expressions.Expression CreateTestExpression(TestExpressionDefinition testExprn)
        {
            if (testExprn.Children.Count < 0)
            {
                Log.Error(string.Format("XTERS232Command :: CreateTestExpression : Expression definition {0} is null", testExprn.Name));
            }

            // Only the first child is built and any others are ignored. With no children, null is
            // returned.
            return BuildExpression(testExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }

        /// <summary>
        /// Creates the linq dynamic expression for 'true' expression.
        /// </summary>
        /// <param name="trueExprn">The instance of <see cref="SOLRELIO.Definitions.TrueExpresionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private System.Linq.Expressions.Expression CreateTrueExpression(TrueExpresionDefinition trueExprn)
        {
            if (trueExprn.Children.Count < 0)
            {
                Log.Error(string.Format("XTERS232Command :: CreateTrueExpression : Expression definition {0} is null", trueExprn.Name));
            }

            // The same single-child rule applies as for the test part.
            return BuildExpression(trueExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }

        /// <summary>
        /// Creates the linq dynamic expression for 'fasle' expression.
        /// </summary>
        /// <param name="falsexprn">The instance of <see cref="SOLRELIO.Definitions.FalseExpressionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private System.Linq.Expressions.Expression CreateFalseExpression(FalseExpressionDefinition falsexprn)
        {
            if (falsexprn.Children.Count < 0)
            {
                Log.Error(string.Format("XTERS232Command :: CreateFalseExpression : Expression definition {0} is null", falsexprn.Name));
            }

            return BuildExpression(falsexprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }

        /// <summary>
        /// Creates the linq dynamic expression for 'if' condition.
        /// </summary>
        /// <param name="conditionalExprn">The instance of <see cref="SOLRELIO.Definitions.ConditionalExpressionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private System.Linq.Expressions.Expression CreateConditionalExpression(ConditionalExpressionDefinition conditionalExprn)
        {
            SOLRELIO.Definitions.ExpressionDefinition testExpr = null;
            SOLRELIO.Definitions.ExpressionDefinition trueExpr = null;
            SOLRELIO.Definitions.ExpressionDefinition falseExpr = null;

            if (conditionalExprn.Children.Count < 0)
            {
                Log.Error(string.Format("XTERS232Command :: CreateConditionalExpression : Expression Definition {0} is null", conditionalExprn.Name));
            }

            // When several children are of the same kind, the last one wins.
            foreach (ExpressionDefinition expression in conditionalExprn.Children)
            {
                if (expression is TestExpressionDefinition)
                {
                    testExpr = expression;
                }
                else if (expression is TrueExpresionDefinition)
                {
                    trueExpr = expression;
                }
                else if (expression is FalseExpressionDefinition)
                {
                    falseExpr = expression;
                }
            }

            if (testExpr == null || trueExpr == null || falseExpr == null)
            {
                Log.Error("XTERS232Command :: CreateConditionalExpression : testExpression or trueExpression or falseExpression is null");
            }

            // All three parts must be present; a null part makes Condition throw. True and false
            // branches must have the same type.
            return System.Linq.Expressions.Expression.Condition(BuildExpression(testExpr), BuildExpression(trueExpr), BuildExpression(falseExpr));
        }

        /// <summary>
        /// Creates the linq dynamic expression for the read status.
        /// </summary>
        /// <param name="statusExprn">The instance of <see cref="SOLRELIO.Definitions.VariableReadStatusExpressionDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private System.Linq.Expressions.Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            // Status values are compared as text, so a status of 5 matches a configured "5" but
            // not "05".
            object statusValue = GetVaribleReadStatus(statusExprn);

            if (statusValue == null)
            {
                Log.Error(string.Format("XTERS232Command :: CreateVariableStatusExpression : ComparisionExpressionDefinition {0} value is null", statusExprn.Number.ToString()));
            }

            // Compares text forms, so the status matches only when both values print identically;
            // a null status value prints as an empty string.
            return Expression.Equal(System.Linq.Expressions.Expression.Constant(Convert.ToString(statusValue)), System.Linq.Expressions.Expression.Constant(Convert.ToString(statusExprn.Status)));
        }

        /// <summary>
        /// Gets the bit value for the corresponding expression
        /// </summary>
        /// <param name="bitExprn">The instance of the <see cref="SOLRELIO.Definitions.BitEqualExpressionDefinition"/></param>
        /// <returns>Returns the bit vlaue</returns>
        protected virtual bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            bool value = false;

            // Only the first parameter with this name is consulted.
            IParameter parameter = _Responses.Where(I => I.Name == bitExprn.Name).FirstOrDefault();

            // When the reply lacks the value, stored read results are used instead;
            // _ItemResultCollection must be set through SetReadResult first.
            if (parameter == null || parameter.Value == null)
            { // if responses are not available and if the read command has available parameters for building the expression, we will use read command parameters.
                var response = _ItemResultCollection.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
                if (response == null || response.Value == null)
                {
                    Log.Error(string.Format("XTERS232Command :: GetBitValue : Failed to get the parameter value {0} ", bitExprn.Name));
                }
                if (response != null)
                {
                    // Values that are not "True" or "False" text parse to false.
                    bool.TryParse(response.Value.ToString(), out value);
                    return value;
                }
            }
            else
            {             // if responses are available for the read command
                // Parsing is case-insensitive but accepts only True or False text, so a reply
                // value of "1" gives false.
                bool.TryParse(parameter.Value.ToString(), out value);
                return value;
            }
            // This is reached only when neither source has the value, and the bit is then false.
            return value;
        }

        /// <summary>
        /// Gets the expression buit for the particular extension reply item.
        /// </summary>
        /// <param name="paramName">The name of the extension replt item</param>
        /// <returns>Returns the instance of <see cref="SOLRELIO.Definitions.ExpressionDefinition"/></returns>
        private ExpressionDefinition GetExpressionFromExtensionReply(string paramName)
        {
            
            // Only children named Transaction that hold an ExtensionReply are searched; the first
            // such transaction decides the result, even without a match.
            foreach (IConfigurationElement element in _CommandDefinition.Children)
            {
                if (element.Name.Equals("CommandStatus"))
                {
                    continue;
                }
                else if (element.Name.Equals("Transaction") && element.ContainsElement("ExtensionReply"))
                {
                    // Only the first ExtensionReply child is searched.
                    IConfigurationElement transaction = element.Children.Where(p => p.Name.Equals("ExtensionReply")).FirstOrDefault();
                    if (transaction == null || transaction.Children == null || !(transaction.Children.Count > 0))
                    {
                        Log.Error(string.Format("XTERS232Command :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children does not exist", paramName));
                    }
                    // After the logged error above, a null transaction is still dereferenced here.
                    XTERS232ParamDefinition expression = transaction.Children.Where(exParam => exParam.Name.Equals(paramName)).FirstOrDefault() as XTERS232ParamDefinition;

                    // An entry with the right name that is not a parameter definition also counts
                    // as no match, because the as cast gives null.
                    if (expression == null)
                    {
                        Log.Error(string.Format("XTERS232Command :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children is empty", paramName));
                        return null;
                    }

                    // The first child of the matching entry is returned, and RunExpression treats
                    // it as the root.
                    return expression.Children.FirstOrDefault() as ExpressionDefinition;
                }
            }

            return null;
        }
        /// <summary>
        /// Creates the linq dynamic expression for arithmetic abs expression.
        /// </summary>
        /// <param name="absExprDefinition">The instance of <see cref="SOLRELIO.Definitions.AbsExprDefinition"/></param>
        /// <returns>Returns the linq dynamic expression</returns>
        private Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            // Abs takes at most one child; more children throw instead of returning null.
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }

            // The child is compiled and run once here to test its sign, and again later when the
            // whole tree runs.
            Expression childExpr = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            Expression convert = System.Linq.Expressions.Expression.Convert(childExpr, typeof(Object));
            System.Linq.Expressions.Expression<Func<object>> comparer = System.Linq.Expressions.Expression.Lambda<Func<object>>(convert, new ParameterExpression[] { });
            // This compilation runs once for each Abs node on every build, in addition to the
            // compilation in RunExpression.
            Func<object> fun = comparer.Compile();
            object value = fun();

            if (Convert.ToDouble(value) < 0)
            {
                // Negation multiplies by -1 converted to the child's type. Example: -4.5 becomes
                // -4.5 * -1 = 4.5.
                Expression one = System.Linq.Expressions.Expression.Constant(-1);
                childExpr = System.Linq.Expressions.Expression.Multiply(childExpr, System.Linq.Expressions.Expression.Convert(one, childExpr.Type));
            }
            // Positive or zero values return the child unchanged; for example, a child of 3 stays
            // 3.
            return childExpr;
        }

        /// <summary>
        /// Disposes the instance of <see cref="SOLRELIO.XTERS232.XTERS232Command"/>
        /// </summary>
        /// <param name="isDisposable">Indicates whether to clear resources</param>
        protected override void Dispose(bool isDisposable)
        {
            // Fields are released in declaration order: configuration, status, definition, data
            // source, channel, context, then the result collection.
            if (isDisposable)
            {
                // Disposing the command also disposes the shared configuration, definition, data
                // source and channel passed in, so other users of these objects lose them.
                if (_XTERS232Configuration != null)
                {
                    _XTERS232Configuration.Dispose();
                    _XTERS232Configuration = null;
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

                if (_XTERS232DataSource != null)
                {
                    _XTERS232DataSource.Dispose();
                    _XTERS232DataSource = null;
                }

                if (_Channel != null)
                {
                    _Channel.Dispose();
                    _Channel = null;
                }

                if (_Context != null)
                {
                    // The context is only released, not disposed.
                    _Context = null;
                }

                if (_ItemResultCollection != null)
                {
                    // Clearing before disposal leaves the collection empty for any other holder of
                    // the same reference.
                    _ItemResultCollection.Clear();
                    _ItemResultCollection.Dispose();
                    _ItemResultCollection = null;
                }
            }

            // Base disposal always runs last, including when isDisposable is false.
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
