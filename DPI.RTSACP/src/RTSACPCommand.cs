/*
 * Base class for RTSACP device commands. It turns a command's configuration into request and reply
 * parameter lists, sends one query through a channel or the data source, and waits until the query
 * completes or a timer expires. It then slices the reply bytes into the response parameters. It
 * also evaluates extension-reply expressions: configuration expression nodes become LINQ
 * expression trees whose leaves hold values read while the tree is built, and the tree is then
 * compiled and run. The field _Responses links these steps: GetDependyParameterNameCollection
 * assigns it, Unpack writes values into its parameters, and the expression builders read them,
 * while SetReadResult supplies fallback bit values. Initialize sets the command number that
 * ExecuteCommand and Unpack read, so it belongs before them.
 */
using System;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using System.Linq;
using SOLRELIO.Common;
using System.Linq.Expressions;
using System.Threading;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    public abstract class RTSACPCommand : SOLRELIO.Core.Command
    {
        /// <summary>
        /// Starts at 0 and is set by Initialize. Values above 255 make Unpack drop the first two
        /// bytes of each reply, and only the low byte is placed in the ChannelQuery.
        /// </summary>
        protected ushort _CommandNumber = 0;

        public ushort CommandNumber
        {
            get { return _CommandNumber; }
            set { _CommandNumber = value; }
        }

        /// <summary>
        /// ExecuteCommand sends through this channel. When it is null and
        /// CurrentApplicationType.ISDTM is set, the data source sends instead, and the wait loop
        /// then ends only on completion or timeout.
        /// </summary>
        protected IChannel _Channel = null;
        protected IRTSACPDeviceConfiguration _RTSACPConfiguration = null;
        /// <summary>
        /// Within this class it is only released, in Dispose.
        /// </summary>
        protected ConfigurationElement _CommandStatus = null;
        protected RTSACPCommandDefinition _CommandDefinition = null;
        /// <summary>
        /// Holds the read delay, retry delay, connection properties and communication status that
        /// ExecuteCommand uses.
        /// </summary>
        protected RTSACPDataSource _RTSACPDataSource = null;
        /// <summary>
        /// Copied into every ChannelQuery that ExecuteCommand builds, and cleared on dispose.
        /// </summary>
        protected OperationContext _Context = null;
        /// <summary>
        /// Assigned by SetReadResult and consulted by GetBitValue when a bit is not found among the
        /// response parameters.
        /// </summary>
        protected ItemValueResultCollection _ItemResultCollection = null;

		/// <summary>
		/// The as-cast means a data source of any other type leaves _RTSACPDataSource null rather
		/// than throwing.
		/// </summary>
		public RTSACPCommand(IDataSource dataSource) 
		{
            _RTSACPDataSource = dataSource as RTSACPDataSource;           
        }

		/// <summary>
		/// Chains to the single-argument constructor, so the data-source cast happens first. The
		/// channel, configuration and definition are kept by reference, and Dispose later disposes
		/// them.
		/// </summary>
		public RTSACPCommand(IDataSource dataSource, RTSACPCommandDefinition commandDefinition,
			IRTSACPDeviceConfiguration RTSACPConfiguration, IChannel channel) :
			this(dataSource)
        {

            this._Channel = channel;
            this._RTSACPConfiguration = RTSACPConfiguration;
            this._CommandDefinition = commandDefinition;
        }

        /// <summary>
        /// Sets the common data depending on the command number for both Read and Write commands
        /// </summary>
		/// <returns>True if the Number conversion is successful; else false</returns>
		public virtual bool Initialize()
        {
            bool status = false;
            // Without a definition, _CommandNumber keeps its current value and false is returned.
            if (_CommandDefinition == null)
            {
                Log.Error("RTSACPCommand :: Initialize : Command Definition is null, failed to initialize");
                return status;
            }

            // Parsing the text form accepts any Number whose string is a whole number from 0 to
            // 65535: "300" gives 300, while "70000" or "-1" fails. On failure TryParse sets
            // _CommandNumber to 0.
            status = UInt16.TryParse(_CommandDefinition.Number.ToString(), out _CommandNumber);
            if (!status)
            {
                Log.Error("RTSACPCommand :: Initialize : Unable to parse the command number, returning false");
            }

            return status;
        }

        /// <summary>
        /// Derived commands implement the collection and single-item forms of read and write.
        /// </summary>
        public abstract StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);

        public abstract StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);
        public abstract StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Returns an empty collection when the transaction is null or has no usable Reply element.
        /// It returns null when any Reply child is not an RTSACPParamDefinition, because
        /// GetParameterCollection clears and nulls the collection through its ref argument.
        /// </summary>
        public ResponseParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            ResponseParameterCollection replyParameters = new ResponseParameterCollection();

            if (transaction == null)
            {
                Log.Error("RTSACPCommand :: GetReplyParameters : Failed to get reply parameters , Transaction Element is Null");
                return replyParameters;
            }

            GetParameterCollection(transaction, "Reply", ref replyParameters);

            return replyParameters;
        }

        /// <summary>
        /// Works on the caller's collection through ref, so the null it assigns on a bad child
        /// reaches GetReplyParameters directly. Null children are skipped, and the first bad child
        /// stops the loop and discards the parameters already added.
        /// </summary>
        private ResponseParameterCollection GetParameterCollection(ConfigurationElement transaction, string mode,
            ref ResponseParameterCollection parameterCollection)
        {
            IConfigurationElement element = transaction.GetElement(mode);
            if (element == null)
            {
                Log.Error(string.Format("RTSACPCommand :: GetParameterCollection : Failed to get parameter collection, reply tag is not part of transaction {0}.", transaction.Name));
                return parameterCollection;
            }

            var reply = element as ConfigurationElement;
            if (reply == null)
            {
                Log.Error(string.Format("RTSACPCommand :: GetParameterCollection : Failed to get Reply parameters for transaction {0}, Reply tag is Null", transaction.Name));
                return parameterCollection;
            }

            foreach (ConfigurationElement paramDef in reply.Children)
            {
                if (paramDef == null)
                    continue;
                RTSACPParamDefinition t = paramDef as RTSACPParamDefinition;
                if (t == null)
                {
                    Log.Error(string.Format("RTSACPCommand :: GetParameterCollection : Parameter definition {0} is not RTSACP parameter definition.", paramDef.Name));
                    parameterCollection.Clear();
                    parameterCollection = null;
                    break;
                }
                else
                    parameterCollection.Add(this.AddParameter(t));
            }
            return parameterCollection;
        }

        /// <summary>
        /// Builds a new Parameter from the definition's name, type and length, then copies index,
        /// value, position, constant flag, bit position and process item name, so each reply entry
        /// gets its own Parameter object.
        /// </summary>
        private IParameter AddParameter(RTSACPParamDefinition parameterDefinition)
        {
             var P = new Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
             {
                 Index = parameterDefinition.Index,
                 Value = parameterDefinition.Value,
                 Position = parameterDefinition.Position,
                 IsConstantParam = parameterDefinition.IsConstantParam,
                 BitPosition = parameterDefinition.BitPosition,
                 ProcessItemName = parameterDefinition.ProcessItemName
             };
            return P;
        }
        /// <summary>
        /// This routine accepts the tranasction element and checks for the request tag of the transaction,if the request tag does not exist then it returns an empty collection,
        /// else holds the request parameters and returns the request parameter collection
        /// </summary>
        protected RequestParameterCollection GetRequestParameters(ConfigurationElement transaction)
        {
            // Gives an empty collection when the transaction is null or lacks a Request element.
            // It gives null when a Request child is not an RTSACPParamDefinition, after clearing
            // any parameters already built. Nothing is logged on this path.
            RequestParameterCollection requestParameters = new RequestParameterCollection();
            if(transaction==null)
                return requestParameters;

              IConfigurationElement requestCmd = transaction.GetElement("Request");

              if(requestCmd == null)
                return requestParameters;

              ConfigurationElement request = transaction.GetElement("Request") as ConfigurationElement;

              if (request == null)
                return requestParameters;

              foreach (ConfigurationElement reqParam in request.Children)
              {
                  if (reqParam == null)
                      continue;

                  
                  RTSACPParamDefinition t =reqParam as RTSACPParamDefinition;
                  if (t==null)
                  {
                      requestParameters.Clear();
                      requestParameters = null;
                      break;
                  }
                  // Same field copy as AddParameter; reqParam and t are the same object, so the
                  // name matches the definition's.
                  Parameter p = new Parameter(reqParam.Name, t.DataType, t.Length)
                  {
                      Index = t.Index,
                      Value = t.Value,
                      Position = t.Position,
                      IsConstantParam = t.IsConstantParam,
                      BitPosition = t.BitPosition,
                      ProcessItemName = t.ProcessItemName
                  };

                  requestParameters.Add(p);
              }
              return requestParameters;
        }

        /// <summary>
        /// This routine accepts the parameter name and on the basis of the parameter name retrieves the all the child request parameter
        /// names
        /// </summary>
        public ItemCollection GetDependyParameterNameCollection(string parameterName)
        {
            // Walks each transaction that has an ExtensionReply and reloads _Responses from that
            // transaction's Reply. It collects the names that the expression under parameterName
            // needs but the reply does not carry. The search returns null, not an empty
            // collection, at the first such transaction whose ExtensionReply is not a
            // ConfigurationElement or has no child named parameterName. Names are appended without
            // removing duplicates.
            ItemCollection itemsToRead = new ItemCollection();
            ConfigurationElementCollection transactionCollection = GetTransactionCollection();
            ItemCollection depParamCollection = new ItemCollection();
            foreach (ConfigurationElement transaction in transactionCollection)
            {
                if (transaction == null)
                    continue;
                IConfigurationElement extReply = transaction.GetElement("ExtensionReply");
                if (extReply == null)
                    continue;
                var reply = extReply as ConfigurationElement;
                if (reply == null)
                    return null;

                // _Responses is overwritten on every matching transaction, so after the call it
                // holds the Reply parameters of the last one visited. Unpack, GetValue and
                // GetBitValue all read this same field.
                _Responses = GetReplyParameters(transaction);
                var parameter = reply.Children.Where(d => d.Name == parameterName).FirstOrDefault();
                if (parameter == null)
                    return null;

                // Only the first child of the named parameter is treated as its expression.
                var expression = parameter.Children.FirstOrDefault() as ExpressionDefinition;

                if (expression.Children.Count < 0)
                {
                    return null;
                }


				//Since there is no proper design implemented with expression and parameter collection, we need to 
				//go with the current managed design.

				foreach (ExpressionDefinition childExpression in expression.Children)
				{
					// Bit-equal, operand and AND nodes count as leaves: the node's own name is the
					// dependency, and an AND node's children are not inspected. Example: with
					// Reply parameters A and B, leaves named A and C add only C.
					if (childExpression is BitEqualExpressionDefinition || childExpression is OperandExpressionDefinition || childExpression is AndExprDefinition)
					{
						if (_Responses.Where(p => p.Name == childExpression.Name).FirstOrDefault() == null)
						{
							itemsToRead.Add(new Item() { Name = childExpression.Name });
						}
					}
					else
					{
						// Every other node kind, such as Add or Conditional, is walked
						// recursively. depParamCollection is replaced on each pass, and only its
						// items are appended to the result.
						depParamCollection = GetDependencyParameters(childExpression);
						if(childExpression.Children.Count < 0)
						{
							Log.Info(string.Format("RTSACPCommand :: GetDependyParameterNameCollection : Expression Definition {0} is null or children is empty", childExpression.Name));
						}
						if (depParamCollection == null || depParamCollection.Count <= 0)
						{
							Log.Info("RTSACPCommand :: GetDependyParameterNameCollection : No dependency parameters were defined");
						}
						else
						{
							// A nested expression's dependencies are added to the items gathered so
							// far.
							foreach (Item depItem in depParamCollection)
								itemsToRead.Add(depItem);
						}
					}
				}
            }
            // Empty when no transaction has an ExtensionReply or when every needed name is already
            // a reply parameter.
            return itemsToRead;
        }
        /// <summary>
        /// This routine accepts the expreesion and traverse the expression children and checks for there is no corresponing 
        /// response parameter was defined,if not then it adds them into the item collection which is used for adjustment purpose 
        /// and returns the collection.
        /// </summary>
        private ItemCollection GetDependencyParameters(ExpressionDefinition expression)
        {
            // Depth-first walk with the same leaf rule as the caller. Example: children Operand A
            // and Multiply(Operand B, Constant), with only A in _Responses, give [B]. A is found;
            // Multiply recurses, where B is missing; Constant recurses into its own children and
            // adds nothing when it has none.
            ItemCollection itemColl = new ItemCollection();

            foreach (ExpressionDefinition expressionDefinition in expression.Children)
            {

                if (expressionDefinition is BitEqualExpressionDefinition || expressionDefinition is OperandExpressionDefinition || expressionDefinition is AndExprDefinition)
                {
                    if (_Responses.Where(p => p.Name == expressionDefinition.Name).FirstOrDefault() == null)
                    {
                        itemColl.Add(new Item() { Name = expressionDefinition.Name });
                    }
                }
                else
                {
                    if (expression.Children.Count < 0)
                    {
                        Log.Info(string.Format("RTSACPCommand :: GetDependencyParameters : Expression definition {0} does not have children available",expression.Name));
                        continue;
                    }

                    // Names under a nested expression are added, and later siblings are still
                    // visited.
                    foreach (Item nestedItem in GetDependencyParameters(expressionDefinition))
                        itemColl.Add(nestedItem);
                }

            }


            return itemColl;

        }

        /// <summary>
        /// Keeps a reference to the caller's collection as GetBitValue's fallback, so call this
        /// before RunExpression when bit values come from an earlier read. Dispose later clears and
        /// disposes this same collection.
        /// </summary>
        public virtual void SetReadResult(ItemValueResultCollection RTSACPResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            _ItemResultCollection = RTSACPResultcollection;
        }

        /// <summary>
        /// Keeps, in definition order, the direct children of the command definition that are
        /// ConfigurationElements holding a Reply or a Request element. Null children, other element
        /// types and elements with neither tag are skipped. A null definition gives an empty
        /// collection.
        /// </summary>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            ConfigurationElementCollection transactionCollection = new ConfigurationElementCollection();
            if (_CommandDefinition == null)
            {
                Log.Error("RTSACPCommand :: GetTransactionCollection : Failed to get transaction collection. RTSACP Command tag is Null");
                return transactionCollection;
            }

            foreach (IConfigurationElement ele in _CommandDefinition.Children)
            {
                if (ele == null)
                    continue;

                // first we want to check if this is a ConfigurationElement or not
                var transactionElement = ele as ConfigurationElement;
                if (transactionElement == null)
                {
                    Log.Error(string.Format("RTSACPCommand :: GetTransactionCollection : Failed to typecast transaction element {0} to configuration element definition , transactionElement defintion is Null", ele.Name));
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
        /// Sends one query, waits for it and maps the outcome to a StatusCode. A timeout without a
        /// connection type, a missing response or data, an unreachable status and an unpack failure
        /// each set the data source's communication status to 1. Good comes back only when data
        /// arrived and Unpack succeeded.
        /// </summary>
        protected virtual StatusCode ExecuteCommand()
        {
            StatusCode status = StatusCode.Good;
            ChannelQuery q = new ChannelQuery()
            {
                CommandNumber = (byte)_CommandNumber,
                Delay = _RTSACPDataSource.ReadDelay,
                RetryDelay = _RTSACPDataSource.RetryDelay,
                Context = _Context,
                IsWriteRequest = (this._CommandDefinition.Access.ToLower().Equals("read") ? 0 : 1) != 0
            };
            // Setting the communication Reference to the channel query
            if (CurrentApplicationType.ISDTM &&
                _RTSACPDataSource.ConnectionProperties != null && _RTSACPDataSource.ConnectionProperties.Count > 0 &&
                _RTSACPDataSource.ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE"))
            {
                // The reference is copied only when CurrentApplicationType.ISDTM is set and the
                // key exists; otherwise the query goes without one.
                q.DTMCommunicaitonReference = _RTSACPDataSource.ConnectionProperties["COMMUNICATIONREFERENCE"];
            }
			// The timer bounds the wait loop below. Its limit is the channel definition's
			// TimeoutDelay for the connection type, or 20000 when there are no connection
			// properties at all.
			HiPerfTimer expireTimer = new HiPerfTimer();

            if (_RTSACPDataSource.ConnectionProperties != null)
            {
                ChannelDefinition Channel = DeviceRegistry.Configuration.GetChannelDefinition(_RTSACPDataSource.ConnectionProperties["CONNECTIONTYPE"]);
                if (Channel != null && !string.IsNullOrEmpty(Channel.TimeoutDelay))
                    expireTimer.Start(Int32.Parse(Channel.TimeoutDelay));
            }
            else
            {
                expireTimer.Start(20000); // default;
            }
			AsyncQueryResult result = new AsyncQueryResult();
            // The initial AsyncQueryResult is replaced on both paths by whatever the sender
            // returns.
            if (CurrentApplicationType.ISDTM && _Channel == null)
            {
                result = _RTSACPDataSource.ExecuteCommand(q) as AsyncQueryResult;
            }
            else
            {
                result = _Channel.ExecuteQuery(q) as AsyncQueryResult;
            }

			// asyncResult is used for timeout
            while (result.IsCompleted == false && expireTimer.IsExpired == false && (_Channel == null || _Channel.IsRunning))
            {
                Thread.Sleep(10); // start off fast for timing
            }

            // Entered only when the timer ran out and there is still no data. With a
            // CONNECTIONTYPE entry, the result is CommDeviceTimeout, written onto the response if
            // one exists, and the communication status is not changed.
            if (expireTimer.IsExpired && (result.Response == null || result.Response.Data == null))
            {
                if (_RTSACPDataSource.ConnectionProperties != null && _RTSACPDataSource.ConnectionProperties.ContainsKey("CONNECTIONTYPE"))
                {
                    status = (StatusCode)(uint)StatusCodeType.CommDeviceTimeout;
                    if (result.Response != null)
                        result.Response.StatusCode = status;
                    return status;
                }

                // Without a connection type, the failure is first recorded on the data source. A
                // response flagged ExtendedStatusCodeDataFieldEmpty keeps that code and falls
                // through to the checks below; any other case returns Bad.
                this._RTSACPDataSource.SetCommunicationStatus(1);
                if (result.Response != null && result.Response.StatusCode != null && result.Response.StatusCode == (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty)
                {
                    status = result.Response.StatusCode;
                }
                else if (result.Response == null || result.Response.Data == null)
                {
                    // in this else we need to set the bad message but this shared command
                    // does not seem to have access to look into guard
                    status.Message = "No Response from the device";
                    status = (result.Response != null && result.Response.Data != null) ?
                        result.Response.StatusCode : StatusCode.Bad;

                    return status;
                }
                else
                {
                    status = StatusCode.Bad;
                    status.Message = "Timeout error occurred";
                    result.IsCompleted = true;
                    return status;
                }
            }

            // An unreachable status is recorded but does not end the call, so any data that came
            // with it is still unpacked.
            if (result.Response != null && result.Response.StatusCode != null && result.Response.StatusCode.Code == (uint)StatusCodeType.CommUnreachable)
            {
                this._RTSACPDataSource.SetCommunicationStatus(1);
            }

            // No response or no data: ExtendedStatusCodeDataFieldEmpty is passed back unchanged,
            // and every other case returns Bad.
            if (result.Response == null || result.Response.Data == null)
            {
                this._RTSACPDataSource.SetCommunicationStatus(1);
                status.Message = "No Response from the device";
                if (result.Response != null && result.Response.StatusCode != null && result.Response.StatusCode.Code == (uint)StatusCodeType.ExtendedStatusCodeDataFieldEmpty)
                {
                        status = result.Response.StatusCode;
                }
                else
                {
                    status = (result.Response != null && result.Response.Data != null) ?
                        result.Response.StatusCode : StatusCode.Bad;
                }
                return status;
            }

            // Unpack writes into the shared _Responses. On failure the response's own status code
            // is returned and the communication status is set.
            if (result.Response.Data != null &&
                    Unpack(result.Response.Data) != true)
            {
                // set the internal status code
                status = result.Response.StatusCode;
                this._RTSACPDataSource.SetCommunicationStatus(1);
            }

            return status;
        }

        /// <summary>
        /// This routine holds the response data of the corresponding device and unpacks the response bytes with 
        /// response parameters definition and prepare the unpacked data and return
        /// </summary>
        protected virtual bool Unpack(Byte[] dataBuffer)
        {
            // Fills each response parameter from its slice of the reply. It returns false for a
            // null _Responses, a buffer that is null or shorter than two bytes, a parameter that
            // does not fit, or an exception while copying or decoding. Parameters processed before
            // a failure keep their new values.
            StatusCode status = StatusCode.Good;
            if (_Responses == null || dataBuffer == null)
            {
                Log.Error("RTSACPCommand :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return false;
            }
            // The two-byte minimum ensures the trim below leaves zero or more bytes, so the copy
            // length is never negative.
            if (dataBuffer == null || dataBuffer.Length < 2)
            {
                return false;
            }

			// build a RTSACP packet from the data
            RTSACPFrame fr = new RTSACPFrame();
            byte[] data = null;
            int dataLength = 2;
            // Numbers above 255 carry two extra leading bytes, which are cut off before positions
            // apply. Example: a 10-byte reply for command 300 leaves 8 bytes, and Position 0 then
            // reads the third byte received.
            if (_CommandNumber > 255)
            {
                data = new byte[dataBuffer.Length - dataLength];
                System.Array.Copy(dataBuffer, dataLength, data, 0, data.Length);
            }
            else
            {
                data = dataBuffer;
            }

            foreach (Parameter rParam in _Responses)
            {
                if (rParam == null)
                    continue;

				// Parameters with a negative Position are skipped and keep their current value.
				if (rParam.Position < 0)
					continue;

                // create a new array to avoid contention during a multi-use case
                byte[] src = new byte[rParam.Length];

                // what happens in the case of OEM who claim they do not have contigious packets
                // though they are
                if (data.Length < rParam.Length + rParam.Position)
                {
                    // Example: Position 6 with Length 4 needs at least 10 bytes; a shorter buffer
                    // fails the whole unpack.
                    return false;
                }

                // When two more bytes fit after the slice, the read is shifted by 2 minus the
                // first response parameter's Position; otherwise the plain Position is used.
                // Example: first Position 2 and a parameter at Position 4, Length 2, in 10 bytes
                // reads from index 4, or from index 6 if the first Position were 0. In 6 bytes the
                // same parameter reads from index 4.
                try
                {
                    // DT8880-22434 Since we are adding 2 bytes to the expected response Transaction Parameter position because CCHeader is 
                    // there in the firmware dispatcher, while checking ChannelFraming if the command number is greater than 255 then send 
                    // block is deleted and added while unpacking data here.
                    if (!(data.Length >= rParam.Position + 2 + rParam.Length))
                    {
                        System.Array.Copy(data, rParam.Position, src, 0, rParam.Length);
                    }
                    else
                    {
                        // FirstOrDefault takes the first response parameter in collection order,
                        // including one with a negative Position.
                        int pos = _Responses.FirstOrDefault().Position;
                        if (pos != 0)
                        {
                            System.Array.Copy(data, (rParam.Position + 2) - pos, src, 0, rParam.Length);
                        }
                        else
                        {
                            System.Array.Copy(data, rParam.Position + 2, src, 0, rParam.Length);
                        }
                    }

                    // Each parameter decodes its own slice. An exception here is logged with the
                    // parameter name and command number, and the unpack fails.
                    rParam.Unpack(src);
                }
                catch (Exception ex)
                {
                    Log.WriteExceptionMessage(String.Format("RTSACPCommand:: Unpack:Exception thrown while unpacking the response data for the parameter {0} of command number {1}", rParam.Name, _CommandNumber));
                    return false;
                }
            }
            return true;
        }

        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");
            bool success = false;
            {
                success = true;
            }
            return success;
        }

        /// <summary>
        /// This routine is for getting the parameter value from the request or response collection depending on
        /// process item name defined in the parameter.
        /// </summary>
        private byte PackProcessItemValues(Parameter parameter)
        {
            // Finds the request parameter in _Requests whose name equals this parameter's
            // ProcessItemName, copies its value into ProcessItemValue, packs, and returns
            // ProcessItemValue as a byte. Text outside 0 to 255, such as "300", is logged and
            // gives 0. The matching request parameter's Value is then set to the ProcessItemValue.
            byte processValue = 0;
            if (parameter == null)
                return processValue;

            var p = _Requests.Where(P => P.Name.Equals(parameter.ProcessItemName)).FirstOrDefault();

            if (p!=null && p.Value != null)
            {
                parameter.ProcessItemValue = p.Value;
            }
            parameter.Pack();
            if (parameter.ProcessItemValue == null)
            {
                Log.Debug(string.Format("RTSACPCommand :: PackProcessItemValues : Unable to pack the data, ProcessItemValue is null for the parameter {0}", parameter.Name));
                return processValue;
            }

            bool status = byte.TryParse(parameter.ProcessItemValue.ToString(), out processValue);
            if (status == false)
            {
                Log.Debug(string.Format("RTSACPCommand :: PackProcessItemValues : Failed to parse the ProcessItemValue for the parameter {0}", parameter.Name));
            }
            // Updating the request value with the value in ProcessItem,if request contains the process item value
            p.Value = parameter.ProcessItemValue;

            return processValue;
        }

		/// <summary>
		/// The arithmetic, comparison, AND and OR builders require at least two children. With
		/// fewer, this logs and they return null, which reaches the parent node.
		/// </summary>
		protected bool IsValidExpression(ExpressionDefinition expressionDefinition)
		{
			if (expressionDefinition.Children.Count < 2)
			{
				Log.Error(string.Format("RTSACPCommand :: IsValidExpression : ExpressionDefinition {0}, should have atleast two parameters", expressionDefinition.Name));
				return false;
			}

			return true;
		}

		/// <summary>
        ///  This routine takes the addExprDefinition, build the child expressions and return the complete expression to be 
		///   evaluted.
        /// </summary>
		private System.Linq.Expressions.Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            // Folds children left to right: children 1, 2 and 3 give (1 + 2) + 3 = 6. Operand and
            // constant leaves are doubles, and Expression.Add needs both sides to be of a numeric
            // type.
            System.Linq.Expressions.Expression expression = null;

            if (!IsValidExpression(addExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.Add(BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
               BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (addExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < addExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.Add(expression, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }


		/// <summary>
		///  This routine takes the subtractExprDefinition, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateSubtractExpression(SubtractExprDefinition subtractExprDefinition)
        {
            // Left fold: children 10, 3 and 2 give (10 - 3) - 2 = 5, not 10 - (3 - 2) = 9, so the
            // child order in the configuration decides the result.
            System.Linq.Expressions.Expression expression = null;
            if (!IsValidExpression(subtractExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.Subtract(BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),                
                BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (subtractExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < subtractExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.Subtract(expression, BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }

		/// <summary>
		///  This routine takes the multiplyExprDefinition, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprDefinition)
        {
            // Left fold over all children: 2, 3 and 4 give 24.
            System.Linq.Expressions.Expression expression = null;
            if (!IsValidExpression(multiplyExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.Multiply(BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));


            if (multiplyExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < multiplyExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.Multiply(expression, BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }

		/// <summary>
		///  This routine takes the divideExprDefinition, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateDivideExpression(DivideExprDefinition divideExprDefinition)
        {
            // Left fold on doubles: 100, 5 and 2 give (100 / 5) / 2 = 10. A zero divisor does not
            // throw; it yields Infinity, or NaN for 0 / 0, and RunExpression turns only the NaN
            // case into 0.
            System.Linq.Expressions.Expression expression = null;
            if (!IsValidExpression(divideExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.Divide(BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                 BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (divideExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < divideExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.Divide(expression, BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }

        
        private System.Linq.Expressions.Expression CreateOperandExpression(OperandExpressionDefinition operandExpressionDefinition)
        {
            object value = GetValue(operandExpressionDefinition);
            if (value == null)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateOperandExpression : OperandExpressionDefinition {0} value is null", operandExpressionDefinition.Number.ToString()));
            }
			// Pls do not change this ToDouble to something else, since this will have to support both bit values or normal int values.
			// If needed add for this case only ToInt at CreateBitEqualExpression as this compared with bit values, not anything else.
            double val = Convert.ToDouble(value);
            return System.Linq.Expressions.Expression.Constant(val);
        }

		/// <summary>
		///  This routine takes the constantExprDefinition, build the child expressions and return the complete expression to be 
		///  evaluted.
		/// </summary>
		protected virtual System.Linq.Expressions.Expression CreateConstantExpression(ConstantExprDefinition constantExprDefinition)
        {
            // Derived commands may override this. A null ConstantValue is logged and then becomes
            // 0.0.
            if (constantExprDefinition.ConstantValue == null)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateConstantExpression : CreateConstantExpression {0} value is null", constantExprDefinition.Name));
            }

            double val = Convert.ToDouble(constantExprDefinition.ConstantValue);
            return System.Linq.Expressions.Expression.Constant(val);

        }

		/// <summary>
		///  This routine takes the greaterThanExprn, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            // A null left or right child returns null here instead of reaching
            // Expression.GreaterThan. With two double children the node is a bool; for example, 5
            // > 3 gives true.
            System.Linq.Expressions.Expression expression = null;

            if (!IsValidExpression(greaterThanExprn)) return expression;
            System.Linq.Expressions.Expression leftExpression = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            if (leftExpression == null) return null ;
            System.Linq.Expressions.Expression rightExpresssion = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition);
            if (rightExpresssion == null) return null;
            expression = System.Linq.Expressions.Expression.GreaterThan(leftExpression, rightExpresssion);
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanExprn.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.GreaterThan(expression, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
            
        }

		/// <summary>
		///  This routine takes the greaterThanorEqualtoExprDefinition, build the child expressions and return the complete expression to be 
		///  evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprDefinition)
        {
            // Compares the first two children; with doubles, 3 >= 3 gives true.
            System.Linq.Expressions.Expression expression = null;
            if (!IsValidExpression(greaterThanorEqualtoExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
               BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
             if (greaterThanorEqualtoExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < greaterThanorEqualtoExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.GreaterThanOrEqual(expression, BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;

        }

		/// <summary>
		///  The routine takes the expressionDefinition and builds the node expression for the corresponding class type.
		///   1)OperandExpressionDefinition
		///   2)AddExprDefinition
		///   3)ConstantExprDefinition
		///   4)SubtractExprDefinition
		///   5)MultiplyExprDefinition
		///   6)DivideExprDefinition
		///   7)GreaterThanorEqualtoExprDefinition
		///   8)GreaterThanExprDefinition
		///   9)BitEqualExpressionDefinition
		///   10)AndExprDefinition
		///   11)OrExprDefinition
		///   12)NotExprDefinition
		///   13)ConditionalExprDefinition
		///   14)TestExprDefinition
		///   15)TrueExprDefinition
		///   16)FalseExprDefinition
		///   17)VariableReadStatusExpressionDefinition
		///   18)AbsExprDefinition
		/// </summary>
		protected System.Linq.Expressions.Expression BuildExpression(ExpressionDefinition expressionDefinition)
        {
            // Dispatches on the node's runtime type in the listed order and returns null for a
            // null node or any other type. A null passed to a LINQ factory such as Expression.Add
            // throws ArgumentNullException, which RunExpression catches and reports as Bad.
            System.Linq.Expressions.Expression ret_expr = null;

            if (expressionDefinition is OperandExpressionDefinition)
            {
                ret_expr = CreateOperandExpression(expressionDefinition as OperandExpressionDefinition);

            }
            else if (expressionDefinition is ConstantExprDefinition)
            {
                ret_expr = CreateConstantExpression(expressionDefinition as ConstantExprDefinition);

            }
            else if (expressionDefinition is AddExprDefinition)
            {
                ret_expr = CreateAddExpression(expressionDefinition as AddExprDefinition);

            }
            else if (expressionDefinition is SubtractExprDefinition)
            {
                ret_expr = CreateSubtractExpression(expressionDefinition as SubtractExprDefinition);
                
            }
            else if (expressionDefinition is MultiplyExprDefinition)
            {
                ret_expr = CreateMultiplyExpression(expressionDefinition as MultiplyExprDefinition);
                
            }
            else if (expressionDefinition is DivideExprDefinition)
            {
                ret_expr = CreateDivideExpression(expressionDefinition as DivideExprDefinition);
                
            }
            else if (expressionDefinition is GreaterThanExprDefinition)
            {
                ret_expr = CreateGreaterThanExpression(expressionDefinition as GreaterThanExprDefinition);
                
            }
            else if (expressionDefinition is GreaterThanorEqualtoExprDefinition)
            {
                ret_expr = CreateGreaterThanorEqualtoExprDefinition(expressionDefinition as GreaterThanorEqualtoExprDefinition);
                
            }
            else if (expressionDefinition is BitEqualExpressionDefinition)
            {
                ret_expr = CreateBitEqualExpression(expressionDefinition as BitEqualExpressionDefinition);
                
            }
            else if (expressionDefinition is AndExprDefinition)
            {
                ret_expr = CreateAndExpression(expressionDefinition as AndExprDefinition);
                
            }
            else if (expressionDefinition is OrExprDefinition)
            {
                ret_expr = CreateOrExpression(expressionDefinition as OrExprDefinition);
                
            }
            else if (expressionDefinition is NotExprDefinition)
            {
                ret_expr = CreateNotExpression(expressionDefinition as NotExprDefinition);
                
            }
            else if (expressionDefinition is ConditionalExpressionDefinition)
            {
                ret_expr = CreateConditionalExpression(expressionDefinition as ConditionalExpressionDefinition);
                
            }
            else if (expressionDefinition is TestExpressionDefinition)
            {
                ret_expr = CreateTestExpression(expressionDefinition as TestExpressionDefinition);
                
            }
            else if (expressionDefinition is TrueExpresionDefinition)
            {
                ret_expr = CreateTrueExpression(expressionDefinition as TrueExpresionDefinition);
                
            }
            else if (expressionDefinition is FalseExpressionDefinition)
            {
                ret_expr = CreateFalseExpression(expressionDefinition as FalseExpressionDefinition);
                
            }
            else if (expressionDefinition is VariableReadStatusExpressionDefinition)
            {
                ret_expr = CreateVariableStatusExpression(expressionDefinition as VariableReadStatusExpressionDefinition);
                
            }
            else if (expressionDefinition is AbsExprDefinition)
            {
                ret_expr = CreateAbsExpression(expressionDefinition as AbsExprDefinition);
                
            }

            return ret_expr;
        }

		/// <summary>
		///  This routine takes the operandExpressionDefinition and based on the exsitance of the corresponding response paramter
		///   returns the corresponding value for the paramater.
		/// </summary>
        protected virtual object GetValue(OperandExpressionDefinition operandExpressionDefinition)
        {
			// Matches by name within _Responses, so it sees whichever Reply set was loaded there
			// last; the first parameter with that name wins.
			IParameter parameter = _Responses.Where(I => I.Name == operandExpressionDefinition.Name).FirstOrDefault();
			if (parameter == null || parameter.Value == null)
			{
				Log.Error(string.Format("RTSACPCommand :: GetValue : Failed to parameter value {0} ", operandExpressionDefinition.Name));
			}
			return parameter.Value;

		}

		/// <summary>
		/// This routine as a pure virtual routine and used for the further purpose of the if required during the 
		///   standard implementation of the derived command class implmentation.
		/// </summary>
		protected virtual object GetValue(ComparisionExpressionDefinition operandExprn)
        {
            throw new System.NotImplementedException();
        }
		
		/// <summary>
		/// This routine takes the parameter name,locates the corresponding extension reply parameter element 
		///   retrieves the child element which is nothing but the expression and returns the corresponding item.
		/// </summary>
		public virtual ItemValueResult RunExpression(string paramName)
        {
            // Finds the expression under the named extension-reply parameter, builds it, boxes it
            // to object, then compiles and calls a parameterless lambda once. Because leaves were
            // fixed while building, the call only combines constants. Returns null when no
            // expression is found or the expression has no children.
            ExpressionDefinition expression = GetExpressionFromExtensionReply(paramName);
            if (expression == null || expression.Children == null || expression.Children.Count <= 0)
                return null;

			// Starts as Good with a local DateTime.Now timestamp. A failure only switches the code
			// to Bad and leaves Value unset.
			ItemValueResult expValue = new ItemValueResult() { Name = paramName, StatusCode = StatusCode.Good.Code, Timestamp = DateTime.Now, TimestampSpecified = true, QualitySpecified = false };
            try
            {
                var expr = BuildExpression(expression);
                var newExpr = Expression.Convert(expr, typeof(object));

                var lambda = Expression.Lambda<Func<object>>(newExpr);
                // The tree is compiled again on every call; nothing is cached.
                Func<object> getter = lambda.Compile();
                expValue.Value = getter();
				// NaN, for instance from 0 / 0, is reported as 0 by comparing its text form. Bool
				// and Infinity results are kept.
				if (expValue.Value != null && expValue.Value.ToString() == "NaN")
					expValue.Value = (object)0;
            }
            catch (Exception ex)
            {
                Log.ErrorException("RTSACPCommand :: RunExpression : Error occurred in Build or Run Expression :", ex);
				expValue.StatusCode = StatusCode.Bad.Code;
            }

            return expValue;
        }

		/// <summary>
		///  This routine takes the andExprDefinition, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		protected System.Linq.Expressions.Expression CreateAndExpression(AndExprDefinition andExprDefinition)
        {
            // Uses Expression.And rather than AndAlso, so on bool children such as bit-equal nodes
            // every child is part of the result; children true, true and false give false.
            // Children must produce bool, because Expression.And rejects double operands.
            System.Linq.Expressions.Expression expression = null;
            if (!IsValidExpression(andExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.And(BuildExpression(andExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(andExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));


            if (andExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < andExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.And(expression, BuildExpression(andExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }

		/// <summary>
		///  This routine takes the orExprDefinition, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		protected System.Linq.Expressions.Expression CreateOrExpression(OrExprDefinition orExprDefinition)
        {
            // Same left fold as CreateAndExpression but with Expression.Or: children false, false
            // and true give true. Children must again produce bool.
            System.Linq.Expressions.Expression expression = null;
            if (!IsValidExpression(orExprDefinition))
                return expression;

            expression = System.Linq.Expressions.Expression.Or(BuildExpression(orExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(orExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (orExprDefinition.Children.Count > 2)
            {
                for (int index = 2; index < orExprDefinition.Children.Count; index++)
                {
                    expression = System.Linq.Expressions.Expression.Or(expression, BuildExpression(orExprDefinition.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }
            return expression;
        }
		/// <summary>
		/// Negates only the first child and ignores any others. A bool child gives logical
		/// negation, and a missing child becomes a null argument that LINQ rejects.
		/// </summary>
		protected System.Linq.Expressions.Expression CreateNotExpression(NotExprDefinition notExprDefinition)
        {
            if (notExprDefinition.Children.Count < 1)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateNotExpression : Expression Definition {0} has only one parameter", notExprDefinition.Name));
            }
            return System.Linq.Expressions.Expression.Not(BuildExpression(notExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }

        /// <summary>
        /// The bit is read now and embedded as a constant. Without a PreCondition the bit is
        /// returned directly. Otherwise it is compared with PreCondition converted through
        /// Convert.ToBoolean, so a false bit with a precondition that converts to false yields
        /// true.
        /// </summary>
        protected System.Linq.Expressions.Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            bool bitValue = false;
            System.Linq.Expressions.Expression bitExpr = null;

             bitValue = GetBitValue(bitEqualExprn);
             // This required to verify the condition whether the bit returned is as expected or not.
             if (bitEqualExprn.PreCondition == null)
                 return System.Linq.Expressions.Expression.Constant(bitValue);

             
            bitExpr = System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Constant(bitValue),
                 System.Linq.Expressions.Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));

            return bitExpr;
        }

		/// <summary>
		///  This routine takes the testExprs, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateTestExpression(TestExpressionDefinition testExprn)
        {
            // Returns the first child's node unchanged; CreateConditionalExpression uses this node
            // type to pick the test.
            if (testExprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateTestExpression : Expression definition {0} is null", testExprn.Name));
            }
            return BuildExpression(testExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }

		/// <summary>
		///  This routine takes the trueExprn, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateTrueExpression(TrueExpresionDefinition trueExprn)
        {
            // Returns the first child's node unchanged, for use as the branch taken when the test
            // holds.
            if (trueExprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateTrueExpression : Expression definition {0} is null", trueExprn.Name));
            }
            return BuildExpression(trueExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }

		/// <summary>
		///  This routine takes the falseExprn, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateFalseExpression(FalseExpressionDefinition falsexprn)
        {
            // Returns the first child's node unchanged, for use as the branch taken when the test
            // fails.
            if (falsexprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateFalseExpression : Expression definition {0} is null", falsexprn.Name));
            }
            return BuildExpression(falsexprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }

		/// <summary>
		///  This routine takes the conditionalExprn, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateConditionalExpression(ConditionalExpressionDefinition conditionalExprn)
        {
            // Picks the Test, True and False children by type, with the last of each kind winning,
            // and builds Expression.Condition. Both branches are built, so operand values are read
            // for the branch not chosen too. LINQ requires a bool test and branches of one type,
            // such as two doubles; a missing part reaches LINQ as null and throws.
            ExpressionDefinition testExpression = null;
            ExpressionDefinition trueExpression = null;
            ExpressionDefinition falseExpression = null;

            if (conditionalExprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateConditionalExpression : Expression Definition {0} is null", conditionalExprn.Name));
            }

            foreach (ExpressionDefinition expression in conditionalExprn.Children)
            {
                if (expression is TestExpressionDefinition)
                {
                    testExpression = expression;
                }
                else if (expression is TrueExpresionDefinition)
                {
                    trueExpression = expression;
                }
                else if (expression is FalseExpressionDefinition)
                {
                    falseExpression = expression;
                }
            }

            if (testExpression == null || trueExpression == null || falseExpression == null)
            {
                Log.Error("RTSACPCommand :: CreateConditionalExpression : testExpression or trueExpression or falseExpression is null");
            }
            return System.Linq.Expressions.Expression.Condition(BuildExpression(testExpression), BuildExpression(trueExpression), BuildExpression(falseExpression));
        }


		/// <summary>
		///  This routine takes the statusExprn, build the child expressions and return the complete expression to be 
		///   evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            // Compares text forms, so a read status of 0 matches a Status whose string is "0". The
            // comparison is fixed while the tree is built.
            object value = GetVaribleReadStatus(statusExprn);
            if (value == null)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateVariableStatusExpression : ComparisionExpressionDefinition {0} value is null", (statusExprn).Number.ToString()));
            }
            return System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Constant(Convert.ToString(value)),
                System.Linq.Expressions.Expression.Constant(Convert.ToString(statusExprn.Status)));
        }
        /// <summary>
        /// The base version throws NotImplementedException, so variable-status nodes evaluate only
        /// in commands that override it; otherwise RunExpression reports Bad.
        /// </summary>
        public virtual uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition operandExprn)
        {
            throw new System.NotImplementedException();
        }

		/// <summary>
		///  This routine takes the bitExprn and retrieves the bit value if corresponding response was defined, 
		///   else tries to retrnieve from the internal mapping collection.
		/// </summary>
		protected virtual bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {

            // Looks in _Responses first and falls back to the collection given to SetReadResult
            // when the parameter is missing or has no value. Boolean.TryParse accepts True or
            // False in any case, so "true" gives true while "1" gives false. A name missing from
            // both places also gives false.
            bool status = false;
			IParameter parameter = _Responses.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
			if (parameter == null || parameter.Value == null)
			{
				ItemValueResult value = _ItemResultCollection.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
				if (value == null || value.Value == null)
				{
					Log.Error(string.Format("RTSACPCommand :: GetBitValue : Failed to get the parameter value {0} ", bitExprn.Name));
				}
				if (value != null)
				{
					Boolean.TryParse(value.Value.ToString(), out status);
					return status;
				}
				
			}
			else
			{
				Boolean.TryParse(parameter.Value.ToString(), out status);
				return status;
			}

			return status;
		}

		/// <summary>
		/// This routine takes the collection of transaction within the command element and returns 
		///  the corresponding expression definition mentioned within the extended reply.
		/// </summary>
		private ExpressionDefinition GetExpressionFromExtensionReply(string paramName)
        {
            // Only the first child named Transaction that holds an ExtensionReply is searched; a
            // later transaction that carries the parameter is never reached. The matching child
            // must be an RTSACPParamDefinition, and its first child is returned, or null if that
            // child is not an ExpressionDefinition.
            foreach (IConfigurationElement ele in _CommandDefinition.Children)
            {
                if (ele.Name.Equals("CommandStatus"))
                {
                    continue;
                }
                if (ele.Name.Equals("Transaction") && ele.ContainsElement("ExtensionReply"))
                {
                    IConfigurationElement extReply = ele.Children.Where(p => p.Name.Equals("ExtensionReply")).FirstOrDefault();

                    if (extReply == null || extReply.Children == null || extReply.Children.Count == 0)
                    {
                        Log.Error(string.Format("RTSACPCommand :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children does not exist", paramName));
                    }

                    var extensionReply = extReply.Children.Where(exParam => exParam.Name.Equals(paramName)).FirstOrDefault();
                    RTSACPParamDefinition t = extensionReply as RTSACPParamDefinition;
                    if (t == null)
                    {
                        Log.Error(string.Format("RTSACPCommand :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children is empty", paramName));
                        return null;
                    }
                    ExpressionDefinition expression = t.Children.FirstOrDefault() as ExpressionDefinition;
                    return expression;
                }
            }
            return null;
        }

		/// <summary>
		///  This routine takes the absExprDefinition, build the child expressions and return the complete expression to be 
		///  evaluted.
		/// </summary>
		private System.Linq.Expressions.Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            // Allows at most one child and throws otherwise. The child is compiled and evaluated
            // immediately to learn its sign. A negative value wraps the node in a multiply by -1
            // converted to the child's type, so -3.5 becomes -3.5 * -1.0 = 3.5, while zero and
            // positive values pass through unchanged.
            if (absExprDefinition.Children.Count > 1)
            {
                throw new System.Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }
            System.Linq.Expressions.Expression expression = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            System.Linq.Expressions.Expression expr = Expression.Convert(expression, typeof(object));
            var lambda = Expression.Lambda<Func<object>>(expr);
            Func<object> getter = lambda.Compile();
            object value = getter();

            // only if it under zero
            if (Convert.ToDouble(value) < 0)
            {
                System.Linq.Expressions.Expression val = System.Linq.Expressions.Expression.Constant(-1);
                expression = Expression.Multiply(expression, (System.Linq.Expressions.Expression) Expression.Convert(val, expression.Type));
            }

            return expression;
        }

        /// <summary>
        /// Disposes the configuration, command status, definition, data source and channel given to
        /// this command, so callers must not keep using them afterwards. The collection passed to
        /// SetReadResult is cleared and disposed, which empties the caller's collection too; the
        /// context is only released. Each field is set to null, so a second call disposes nothing
        /// here before reaching the base.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_RTSACPConfiguration != null)
                {
                    _RTSACPConfiguration.Dispose();
                    _RTSACPConfiguration = null;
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

                if (_RTSACPDataSource != null)
                {
                    _RTSACPDataSource.Dispose();
                    _RTSACPDataSource = null;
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

            base.Dispose(isDisposable);
        }     
    }

}
