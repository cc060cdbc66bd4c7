/*
 * Runs one fieldbus command against a device and turns its reply into a status and parameter
 * values. A command holds a command definition, a device configuration and a channel.
 * ExecuteCommand packs the request parameters into an FFFrame and sends them as a ChannelQuery. It
 * then polls for completion against a timeout, maps the response status and unpacks the reply into
 * the response parameters. A second ExecuteCommand overload sends an OPC client group through an
 * IAMSChannel, whose registered groups the OPC helpers create and look up. BuildExpression turns
 * configured expression trees into System.Linq.Expressions trees fed by response values or the
 * read results stored by SetReadResult.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.FF.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace SOLRELIO.FF
{
    public abstract partial class FFCommand : Command
    {
        /// <summary>
        /// Channel that carries queries. In DTM mode it may be null, and ExecuteCommand then sends
        /// through the data source instead. The OPC helpers act on it only when it is an
        /// IAMSChannel.
        /// </summary>
        protected IChannel _Channel;
        /// <summary>
        /// Set by an "as" cast in the first constructor, so it is null when the data source passed
        /// in is not an FFDataSource. ExecuteCommand reads delays, connection properties and the
        /// communication status setter from it.
        /// </summary>
        protected FFDataSource _FFDataSource;
        /// <summary>
        /// Copied into every ChannelQuery. The OPC overload replaces a null context with a new
        /// high-priority one on the query only, and leaves this field unchanged.
        /// </summary>
        protected OperationContext _Context;
        /// <summary>
        /// Holds the read results passed to SetReadResult. GetBitValue falls back to it when a
        /// response parameter has no value. Dispose clears and disposes whatever is stored here.
        /// </summary>
        protected ItemValueResultCollection _ItemResultCollection = null;
        protected DeviceIdentity _DeviceIdentity;
        /// <summary>
        /// Supplies the request and response parameter lists, looked up by the command definition's
        /// Name.
        /// </summary>
        protected IFFDeviceConfiguration _FFConfiguration;
        /// <summary>
        /// Supplies index, subindex, access mode, DD parameter name, block type and directory index
        /// for each query. It also holds the CommandStatus map used by the OPC overload.
        /// </summary>
        protected FFCommandDefinition _CommandDefinition;

        #region Constructor
        /// <summary>
        /// Stores only the data source. Channel, configuration and definition stay null, so
        /// ExecuteCommand and the collection helpers need a derived class to set them first.
        /// </summary>
        public FFCommand(IDataSource dataSource)
        {
            this._FFDataSource = dataSource as FFDataSource;
        }
        
        /// <summary>
        /// Chains to the single-argument constructor, so _FFDataSource is assigned before channel,
        /// configuration and definition.
        /// </summary>
        public FFCommand(IDataSource dataSource, FFCommandDefinition commandDefinition, IFFDeviceConfiguration ffConfiguration, IChannel channel) :this(dataSource)
        {
            this._Channel = channel;
            this._FFConfiguration = ffConfiguration;
            this._CommandDefinition = commandDefinition;
        }
        #endregion Constructor

        #region Abstract Read and Write
        /// <summary>
        /// Implemented by each concrete command. The returned status is the overall result, and the
        /// out parameters carry results and diagnostics beside it.
        /// </summary>
        public abstract StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);
        public abstract StatusCode Write(OperationContext context, ItemValue itemsToWrite, out ItemResult results, out DiagnosticInfo diagnosticInfo);
        public abstract StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);

        #endregion Abstract Read and Write

        #region Virtual Initialize
        /// <summary>
        /// Does no work and returns true. Overrides can add setup and report failure by returning
        /// false.
        /// </summary>
        public virtual bool Initialize()
        {
            return true;
        }
        #endregion

        #region Command Execution
        /// <summary>
        /// Sends the packed request once and maps the reply to a status in a fixed order: build
        /// frame, build query, start timer, dispatch, poll, check response, then unpack. It returns
        /// Bad when there is no response, or on timeout outside DTM mode. An error response returns
        /// its own status, and a failed Unpack returns a fixed code. Otherwise it returns the
        /// response status, except that in DTM mode an error status with data present becomes Good.
        /// Successful unpacking leaves the values in _Responses.
        /// </summary>
        protected virtual StatusCode ExecuteCommand()
        {
            StatusCode status = StatusCode.Bad;
            FFFrame ffFrame = null;
            // Access is compared after ToLower, so "DTMReadWrite" also matches. The two FFFrame
            // constructors take the bool in different argument positions: second for dtmreadwrite,
            // third otherwise.
            if (this._CommandDefinition.Access.ToLower().Equals("dtmreadwrite"))
            {
                ffFrame = new FFFrame(this._CommandDefinition.Index, true, this._CommandDefinition.SubIndex);
            }
            else
            {
                ffFrame = new FFFrame(this._CommandDefinition.Index, this._CommandDefinition.SubIndex, false);
            }
            // Pack must run before ffFrame.Pack so the frame carries the request bytes. Pack
            // returns null when _Requests is null.
            ffFrame.Data = this.Pack();
            // The complete frame bytes become the query payload. Their length is tested again in
            // the non-DTM error branch.
            byte[] channelParameter = ffFrame.Pack();
            // IsWriteRequest is true for any Access other than "read" after ToLower, for example
            // "write" or "dtmreadwrite". ReadDelay and RetryDelay come from the data source on
            // every call.
            ChannelQuery query = new ChannelQuery
            {
                Context = this._Context,
                ParameterName = this._CommandDefinition.DDParameter,
                Data = channelParameter,
                Delay = (this._FFDataSource.ReadDelay),
                RetryDelay = (this._FFDataSource.RetryDelay),
                IsWriteRequest = !this._CommandDefinition.Access.ToLower().Equals("read"),
                Type = this._CommandDefinition.BlockType,
                DirectoryIndex = this._CommandDefinition.DirectoryIndex,
                ConnectionProperties = this._FFDataSource.ConnectionProperties
            };
            // The communication reference is copied only in DTM mode, and only when the
            // COMMUNICATIONREFERENCE key is present.
            if (CurrentApplicationType.ISDTM == true && this._FFDataSource.ConnectionProperties != null && this._FFDataSource.ConnectionProperties.Count > 0 && this._FFDataSource.ConnectionProperties.ContainsKey("COMMUNICATIONREFERENCE"))
            {
                query.DTMCommunicaitonReference = this._FFDataSource.ConnectionProperties["COMMUNICATIONREFERENCE"];
            }
            // How the deadline is set depends on connection properties. When they exist, the
            // channel definition for CONNECTIONTYPE supplies TimeoutDelay, and the timer is not
            // started here if that definition is missing or its delay is empty.
            HiPerfTimer TimeOutTimer = new HiPerfTimer();
            if (this._FFDataSource.ConnectionProperties != null)
            {
                ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(this._FFDataSource.ConnectionProperties["CONNECTIONTYPE"]);
                if (channelDefinition != null && !(string.IsNullOrEmpty(channelDefinition.TimeoutDelay)))
                { 
                    // int.Parse throws on text that is not a whole number, for example "5s" or
                    // "2.5".
                    TimeOutTimer.Start(int.Parse(channelDefinition.TimeoutDelay));

                }
            }
            else
            {
                // Without connection properties the default FFConstants.TransactionTimeOut is
                // used.
                TimeOutTimer.Start(FFConstants.TransactionTimeOut); 
            }
            // This instance is replaced right away by the cast result, and "as" gives null when
            // the returned object is not an AsyncQueryResult.
            AsyncQueryResult result = new AsyncQueryResult();
            // Only DTM mode with no channel goes through the data source; every other case calls
            // the channel.
            if (CurrentApplicationType.ISDTM == true && this._Channel == null)
            {
                result = this._FFDataSource.ExecuteCommand(query) as AsyncQueryResult;
            }
            else
            {
                result = this._Channel.ExecuteQuery(query) as AsyncQueryResult;
            }
            // Blocks the calling thread, checking every 10 ms until the result completes or the
            // timer expires.
            while (result.IsCompleted == false && TimeOutTimer.IsExpired == false)
            {
                System.Threading.Thread.Sleep(10);
            }
            // A missing response returns at once. On a timeout with a response present, the data
            // is cleared and the result is forced to completed. Outside DTM mode Bad is returned
            // at once; in DTM mode the empty-data checks below report the error.
            if (TimeOutTimer.IsExpired == true || result.Response == null)
            {
                if (result.Response == null)
                {
                    this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                    return StatusCode.Bad;
                }
                result.Response.Data = null;
                status = StatusCode.Bad;
                this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                result.IsCompleted = true;
                if (CurrentApplicationType.ISDTM == false)
                {
                    return status;
                }
            }
            // Null data does not always stop here. In DTM mode, a read whose index text ends in
            // "05" goes on to the later checks, and every other case returns the response status.
            // Outside DTM mode it returns only when the status is an error and DataValue is also
            // null; otherwise Unpack runs with DataValue or DataValues.
            if (result.Response.Data == null)
            {
                if (CurrentApplicationType.ISDTM == true)
                {
                    // For example, a read with Index 105 continues, while a read with Index 106,
                    // or any write, flags a communication error and returns the response status.
                    if (!this._CommandDefinition.Index.ToString().Trim().EndsWith("05")  || query.IsWriteRequest == true)
                    {
                        this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                        status = result.Response.StatusCode;
                        return status;
                    }
                }
                else
                {
                  // The communication error is raised only for writes or indices not ending in
                  // "05". The response status is returned in both cases.
                  if (StatusCode.IsError(result.Response.StatusCode) && result.Response.DataValue == null)
                  {
                    if (this._CommandDefinition.Index.ToString().Trim().EndsWith("05") == false || query.IsWriteRequest == true)
                    {
                        this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                    }
                    if (channelParameter.Length <= 8)
                    {
                        status = result.Response.StatusCode;
                        return status;
                    }
                    else
                    {
                        return result.Response.StatusCode;
                    }
                  }
                }
            }

            // In DTM mode an error status counts as failure here only when there is no data.
            // Outside DTM mode any error status returns at once with a communication error.
            if (CurrentApplicationType.ISDTM == true)
            {
                if (StatusCode.IsError(result.Response.StatusCode) && result.Response.Data == null)
                {
                    this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                    status = result.Response.StatusCode;
                    return status;
                }
            }
            else if (StatusCode.IsError(result.Response.StatusCode))
            {
                this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                status = result.Response.StatusCode;
                return status;
            }

            // Unpack takes raw bytes, a single value or a value array, chosen per parameter. It
            // fails when _Responses is null or the buffer is too short, and that failure returns
            // the fixed code below.
            if (!Unpack(result.Response.Data, result.Response.DataValue, result.Response.DataValues))
            {
                this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                status = (StatusCode)0x80890000;
                return status;
            }
            // For example, a DTM reply with an error status and 4 data bytes that unpacked returns
            // Good. A DTM reply with a good status returns that status unchanged.
            if (CurrentApplicationType.ISDTM == true)
            {
                if (StatusCode.IsError(result.Response.StatusCode) && result.Response.Data != null)
                {
                    status = StatusCode.Good;
                }
                else
                {
                    status = result.Response.StatusCode;
                }
            }
            else
            {
                status = result.Response.StatusCode;
            }
            return status;
        }
        /// <summary>
        /// Sends an OPC client group through the channel and maps the reply status. The
        /// opcClientGroup argument is replaced by the result's group only when data came back. Any
        /// exception is logged and the status held at that point is returned, which is Bad unless
        /// the mapping had already set it.
        /// </summary>
        protected StatusCode ExecuteCommand(ref OPCClientGroup opcClientGroup, AccessType accessType)
        {
            StatusCode status = StatusCode.Bad;
            try
            {
                OPCClientChannelData opcClientChannelData = new OPCClientChannelData();
                opcClientChannelData.OPCClientGroup = opcClientGroup;
                opcClientChannelData.AccessType = accessType;
                // The delay is fixed at 2000 here. The other overload uses the data source's
                // ReadDelay.
                ChannelQuery query = new ChannelQuery
                {
                    Context = this._Context,
                    ParameterName = this._CommandDefinition.DDParameter,
                    Data = opcClientChannelData,
                    IsWriteRequest = !this._CommandDefinition.Access.ToLower().Equals("read"),
                    Delay = 2000,
                    Type = this._CommandDefinition.BlockType,
                    DirectoryIndex = this._CommandDefinition.DirectoryIndex,
                    ConnectionProperties = this._FFDataSource.ConnectionProperties
                };
                // Only the query gets the new high-priority context; _Context stays null.
                if (query.Context == null)
                {
                    query.Context = new OperationContext();
                    query.Context.Priority = OpPriority.High;
                }
                // This overload always uses FFConstants.TransactionTimeOut and ignores the channel
                // definition's TimeoutDelay.
                HiPerfTimer TimeOutTimer = new HiPerfTimer();
                TimeOutTimer.Start(FFConstants.TransactionTimeOut); 
                this._Channel.ExecuteQuerySync(query);
                // ExecuteQuerySync leaves its result on the query. "as" gives null when that
                // result is not an AMSAsyncQueryResult.
                AMSAsyncQueryResult result = query.AsyncResult as AMSAsyncQueryResult;
                while (result.IsCompleted == false && TimeOutTimer.IsExpired == false)
                {
                    System.Threading.Thread.Sleep(10);
                }
                // A missing response or an expired timer both count as a communication error and
                // return Bad.
                if (result == null || result.Response == null || TimeOutTimer.IsExpired == true)
                {
                    this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                    return status;
                }

                // When CommandStatus has an entry for the response code, the status is built from
                // that ErrorDefinition. Any classification other than "Error" then has its code
                // replaced by Good's code, so a mapped warning becomes Good. Codes with no entry
                // become a new StatusCode from the raw code.
                ErrorDefinition responseStatus = null;
                if (_CommandDefinition != null && _CommandDefinition.CommandStatus != null && result.Response.StatusCode != null
                    && _CommandDefinition.CommandStatus.TryGetValue(result.Response.StatusCode.Code, out responseStatus))
                {
                    status = new StatusCode(responseStatus);
                    if (status.Classification != "Error")
                    {
                        status.Code = StatusCode.Good.Code;
                    }
                }
                else
                {
                    status = new StatusCode(result.Response.StatusCode.Code);
                }
                if (StatusCode.IsError(status))
                {
                    this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_ERROR);
                    return status;
                }
                // Without data the caller's group keeps the value it was passed.
                if (result.Response.Data != null)
                {
                    opcClientGroup = result.OPCClientGroup;
                }
                // Only this overload records communication success; the byte-frame ExecuteCommand
                // sets only the error state.
                this._FFDataSource.SetCommunicationStatus(CommunicationStatus.COMMUNICATION_SUCCESS);

            }
            catch (Exception ex)
            {
                Log.Error(string.Format("FFCommand->ExecuteCommand: Exception occurred {0}", ex));
            }
            return status;
        }
        #endregion

        #region Packing and Unpacking Command Parameters
        /// <summary>
        /// Concatenates each request parameter's packed bytes in list order. The buffer size is the
        /// sum of the request Lengths. If there are no requests it is the sum of the response
        /// Lengths, and the loop then writes nothing, so the buffer stays all zero.
        /// </summary>
        public virtual byte[] Pack()
        {
            byte[] dataBuffer = null;

            if (this._Requests == null)
            {
                Log.Debug("FFCommand :: Pack : Unable to pack data. Fieldbus Request is Null");
                return dataBuffer;
            }

            // For example, requests of length 2 and 4 give a 6-byte buffer. If the first has a
            // null Value it is skipped without advancing the offset, so the second lands at offset
            // 0 and bytes 4 and 5 stay zero.
            dataBuffer = new byte[this._Requests.Count > 0 ? this._Requests.Sum(P => P.Length) : _Responses.Sum(P => P.Length)];
            int byteCounter = 0;
            foreach (IParameter parameter in this._Requests)
            {
                if (parameter == null || parameter.Value == null)
                {
                    continue;
                }
                // Array.Copy throws when parameter.Pack returns fewer than Length bytes or the
                // offset passes the buffer end.
                Array.Copy(parameter.Pack(), 0, dataBuffer, byteCounter, parameter.Length);
                byteCounter += parameter.Length;
            }
            return dataBuffer;
        }

        /// <summary>
        /// Fills each response parameter from one of three sources. Raw bytes are used when
        /// ProcessItemName is empty and a buffer exists. Otherwise the single DataValue is used,
        /// and otherwise the DataValues array entry at SubIndex. A parameter with ProcessItemName
        /// set and neither value present is left as it was. Values unpacked before a failure are
        /// kept.
        /// </summary>
        public virtual bool Unpack(byte[] dataBuffer, object dataValue, object[] dataValues)
        {
            if (this._Responses == null)
            {
                Log.Debug("FFCommand :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return false;
            }
            foreach (IParameter parameter in this._Responses)
            {
                if (parameter == null)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(parameter.ProcessItemName) && dataBuffer != null)
                {
                    byte[] parameterData = new byte[parameter.Length];

                    // Each parameter reads Length bytes starting at Position. For example,
                    // Position 4 and Length 4 need at least 8 bytes, so a 6-byte buffer returns
                    // false.
                    if (dataBuffer.Length < parameter.Length + parameter.Position)
                    {
                        return false;
                    }

                    Array.Copy(dataBuffer, parameter.Position, parameterData, 0, parameter.Length);
                    if (CurrentApplicationType.ISDTM == true)
                    {
                        // In DTM mode, an index whose text ends in "05" is unpacked by
                        // FFParameter.DTMUnpack with the command definition. Any other index uses
                        // the plain Unpack.
                        if (this._CommandDefinition.Index.ToString().Trim().EndsWith("05"))
                        {
                            (parameter as FFParameter).DTMUnpack(parameterData, _CommandDefinition);
                        }
                        else
                        {
                            // We are assuming if the user is getting any requests other than read to be unpacked and we are unpacking them.
                            parameter.Unpack(parameterData);
                        }
                    }
                    else
                    {
                        parameter.Unpack(parameterData);
                    }
                }
                else if (dataValue != null)
                {
                    // The same single DataValue goes to every parameter that reaches this branch,
                    // with an empty second argument.
                    parameter.Unpack(dataValue, "");
                }
                else if (dataValues != null)
                {
                        // SubIndex selects the array element, so it must be below
                        // dataValues.Length or the array access throws. The trimmed index text is
                        // passed along.
                        parameter.Unpack(dataValues[parameter.SubIndex], this._CommandDefinition.Index.ToString().Trim());
                }
            }
            return true;
        }
        #endregion Packing and Unpacking Command Parameters

       
        #region ResponseParameters 
        /// <summary>
        /// Copies the configured response list for this command's Name into a new collection. It
        /// returns null when the configuration has no list and an empty collection when the list is
        /// empty.
        /// </summary>
        protected ResponseParameterCollection GetResponseParameterCollection()
        {
            ResponseParameterCollection responseParameterCollection = new ResponseParameterCollection();
            List<IParameter> parameters = _FFConfiguration.GetResponseCollection(_CommandDefinition.Name);
            if (parameters == null)
            {
                return null;
            }
            foreach(var parameter in parameters)
            {
                responseParameterCollection.Add(parameter);
            }

            return responseParameterCollection;
        }
        #endregion

        #region Mathematical Expression
        /// <summary>
        /// Looks up the request whose Name equals parameter.ProcessItemName and copies that
        /// request's value into ProcessItemValue before calling parameter.Pack. It then parses
        /// ProcessItemValue as a byte from 0 to 255 and writes it back to the matched request.
        /// </summary>
        private byte PackProcessItemValues(SOLRELIO.Core.Parameter parameter)
        {
            byte processItemValue = 0;
            if (parameter == null)
            {
                return processItemValue;
            }
            IParameter processItemParameter = _Requests.Where(P => P.Name.Equals(parameter.ProcessItemName)).FirstOrDefault();
            if (processItemParameter != null && processItemParameter.Value != null)
            {
                parameter.ProcessItemValue = processItemParameter.Value;
            }
            parameter.Pack();
            if (parameter.ProcessItemValue == null)
            {
                Log.Debug(string.Format("FFCommand :: PackProcessItemValues : Unable to pack the data, ProcessItemValue is null for the parameter {0}", parameter.Name));
                return processItemValue;
            }
            // For example, "200" gives 200, but "300" or "1.5" fails to parse, logs the failure
            // and returns 0.
            if (!byte.TryParse(parameter.ProcessItemValue.ToString(), out processItemValue))
            {
                Log.Debug(string.Format("FFCommand :: PackProcessItemValues : Failed to parse the ProcessItemValue for the parameter {0}", parameter.Name));
            }
            processItemParameter.Value = parameter.ProcessItemValue;
            return processItemValue;
        }

        
        /// <summary>
        /// Operator nodes need at least two children. With fewer, this logs and the caller returns
        /// a null expression.
        /// </summary>
        protected bool IsValidExpression(ExpressionDefinition expressionDefinition)
        {
            if (expressionDefinition.Children.Count < 2)
            {
                Log.Error(string.Format("FFCommand :: IsValidExpression : ExpressionDefinition {0}, should have atleast two parameters", expressionDefinition.Name));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Folds the children from the left, so children a, b, c give (a + b) + c. Operands and
        /// constants build as double, so mixing them is valid. A child that BuildExpression cannot
        /// handle yields null, and Expression.Add then throws.
        /// </summary>
        private Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            Expression addExpression=null;
            if (!IsValidExpression(addExprDefinition))
            {
                return addExpression;
            }

            addExpression = Expression.Add(BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (addExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < addExprDefinition.Children.Count; i++)
                {
                    addExpression = Expression.Add(addExpression, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));

                }
            }
            return addExpression;
        }
        /// <summary>
        /// Folds from the left. For example, children 10, 3 and 2 give (10 - 3) - 2 = 5.
        /// </summary>
        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExprDefinition)
        {
            Expression subtractExpression=null;
            if (!IsValidExpression(subtractExprDefinition))
            {
                return subtractExpression;
            }

            subtractExpression = Expression.Subtract(BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (subtractExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < subtractExprDefinition.Children.Count; i++)
                {
                    subtractExpression = Expression.Subtract(subtractExpression, BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));

                }
            }
            return subtractExpression;
        }
        /// <summary>
        /// Folds from the left. For example, children 2, 3 and 4 give (2 * 3) * 4 = 24.
        /// </summary>
        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprDefinition)
        {
            Expression multiplyExpression=null;
            if (!IsValidExpression(multiplyExprDefinition))
            {
                return multiplyExpression;
            }
            multiplyExpression = Expression.Multiply(BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (multiplyExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < multiplyExprDefinition.Children.Count; i++)
                {
                    multiplyExpression = Expression.Multiply(multiplyExpression, BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));

                }
            }
            return multiplyExpression;
        }
        /// <summary>
        /// Folds from the left. For example, children 100, 5 and 2 give (100 / 5) / 2 = 10.
        /// Operands are double, so dividing by 0 evaluates to infinity instead of throwing.
        /// </summary>
        private Expression CreateDivideExpression(DivideExprDefinition divideExprDefinition)
        {
            Expression divideExpression=null;
            if (!IsValidExpression(divideExprDefinition))
            {
                return divideExpression;
            }
            divideExpression = Expression.Divide(BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (divideExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < divideExprDefinition.Children.Count; i++)
                {
                    divideExpression = Expression.Divide(divideExpression, BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));

                }
            }
            return divideExpression;
        }
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExpressionDefinition)
        {
            object operandExprnValue = GetValue(operandExpressionDefinition);
            if (operandExprnValue == null)
            {
                Log.Error(string.Format("FFCommand :: CreateOperandExpression : OperandExpressionDefinition {0} value is null", operandExpressionDefinition.Register));
            }
            return Expression.Constant(Convert.ToDouble(operandExprnValue));
        }
        protected virtual Expression CreateConstantExpression(ConstantExprDefinition constantExprDefinition)
        {
            if (constantExprDefinition.ConstantValue == null)
            {
                Log.Error(string.Format("FFCommand :: CreateConstantExpression : CreateConstantExpression {0} value is null", constantExprDefinition.Name));
            }
            return Expression.Constant(Convert.ToDouble(constantExprDefinition.ConstantValue));
        }
        /// <summary>
        /// Returns null without throwing when either of the first two children cannot be built.
        /// Further children are chained onto the result the same way as the other folds.
        /// </summary>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            Expression greaterThanExpression = null;
            if (!IsValidExpression(greaterThanExprn))
            {
                return greaterThanExpression;
            }
            Expression leftExprn = BuildExpression((greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition));
            if (leftExprn == null)
            {
                return null;
            }
            Expression rightExprn = BuildExpression((greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (rightExprn == null)
            {
                return null;
            }
            greaterThanExpression = Expression.GreaterThan(leftExprn, rightExprn);
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int i = 2; i < greaterThanExprn.Children.Count; i++)
                {
                    greaterThanExpression = Expression.GreaterThan(greaterThanExpression, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }
            return greaterThanExpression;
        }
        /// <summary>
        /// Same fold as the greater-than case but without the null checks, so a child that cannot
        /// be built makes Expression.GreaterThanOrEqual throw.
        /// </summary>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprDefinition)
        {
            Expression greaterThanorEqualtoExpression = null;
            if (!IsValidExpression(greaterThanorEqualtoExprDefinition))
            {
                return greaterThanorEqualtoExpression;
            }
            greaterThanorEqualtoExpression = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (greaterThanorEqualtoExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < greaterThanorEqualtoExprDefinition.Children.Count; i++)
                {
                    greaterThanorEqualtoExpression = Expression.GreaterThanOrEqual(greaterThanorEqualtoExpression, BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));
                }
            }
            return greaterThanorEqualtoExpression;
        }
        /// <summary>
        /// Picks the builder by testing the definition's runtime type in a fixed order, and the
        /// first match wins. A null definition, or a type not listed, returns null, which is how
        /// the callers above receive null children.
        /// </summary>
        protected Expression BuildExpression(ExpressionDefinition expressionDefinition)
        {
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
            else if(expressionDefinition is AbsExprDefinition)
            {
                expression = CreateAbsExpression(expressionDefinition as AbsExprDefinition);
            }

            return expression;
        }

        /// <summary>
        /// Evaluates the child while building, by compiling and invoking a lambda. If that value is
        /// below zero, the node is multiplied by -1 converted to the child's type. For example, a
        /// child of -4.5 becomes -4.5 * -1 = 4.5. The sign decision is fixed at build time, and
        /// more than one child throws.
        /// </summary>
        private Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }
            Expression exprn = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            if (Convert.ToDouble((Expression.Lambda<Func<object>>(Expression.Convert(exprn, typeof(object)))).Compile().Invoke()) < 0)
            {
                var constantExprn = Expression.Constant(-1);
                exprn = Expression.Multiply(exprn, Expression.Convert(constantExprn, exprn.Type));

            }
            return exprn;
        }
        /// <summary>
        /// Takes the first response parameter whose Name matches. It returns null, after logging,
        /// when there is none, and logs when the match has a null value.
        /// </summary>
        protected virtual object GetValue(OperandExpressionDefinition operandExpressionDefinition)
        {
            IParameter parameter = _Responses.Where(I => I.Name == operandExpressionDefinition.Name).FirstOrDefault();
            if (parameter == null || parameter.Value == null)
            {
                Log.Error(string.Format("FFCommand :: GetValue : Failed to parameter value {0} ", operandExpressionDefinition.Name));
            }
            return parameter == null ? null : parameter.Value;
        }
        /// <summary>
        /// Expression.And evaluates both sides without short-circuiting and folds from the left. It
        /// suits the bool results of bit-equal nodes.
        /// </summary>
        protected Expression CreateAndExpression(AndExprDefinition andExprDefinition)
        {
            Expression andExpression = null;
            if (!IsValidExpression(andExprDefinition))
            {
                return andExpression;
            }

            andExpression = Expression.And(BuildExpression(andExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(andExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition)); 
            if (andExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < andExprDefinition.Children.Count; i++)
                {
                    andExpression = Expression.And(andExpression, BuildExpression(andExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));

                }
            }
            return andExpression;
        }
        /// <summary>
        /// Expression.Or evaluates both sides without short-circuiting and folds from the left,
        /// like the And builder.
        /// </summary>
        protected Expression CreateOrExpression(OrExprDefinition orExprDefinition)
        {
            Expression orExpression = null;
            if (!IsValidExpression(orExprDefinition))
            {
                return orExpression;
            }

            orExpression = Expression.Or(BuildExpression(orExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition), BuildExpression(orExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (orExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < orExprDefinition.Children.Count; i++)
                {
                    orExpression = Expression.Or(orExpression, BuildExpression(orExprDefinition.Children.ElementAtOrDefault(i) as ExpressionDefinition));

                }
            }
            return orExpression;
        }
        /// <summary>
        /// Only the first child is used; any extra children are ignored.
        /// </summary>
        protected Expression CreateNotExpression(NotExprDefinition notExprDefinition)
        {
            if (notExprDefinition.Children.Count < 1)
            {
                Log.Error(string.Format("FFCommand :: CreateNotExpression : Expression Definition {0} has only one parameter", notExprDefinition.Name));
            }

            return Expression.Not(BuildExpression(notExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }
        /// <summary>
        /// Reads the bit while building. Without a PreCondition the node is that constant. With
        /// one, the node compares it to Convert.ToBoolean(PreCondition): a bit of true with
        /// PreCondition "False" builds an Equal node that evaluates to false.
        /// </summary>
        protected Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            bool bitExpressionValue = false;

            bitExpressionValue = GetBitValue(bitEqualExprn);

            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(bitExpressionValue);
            }
            else
            {
                return Expression.Equal(Expression.Constant(bitExpressionValue), Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            }
        }
        /// <summary>
        /// Unwraps the single child, so a test node builds whatever its first child builds. Both
        /// Test and True are recognised as well by the conditional builder.
        /// </summary>
        private Expression CreateTestExpression(TestExpressionDefinition testExprn)
        {
            if (testExprn.Children.Count < 0)
            {
                Log.Error(string.Format("FFCommand :: CreateTestExpression : Expression definition {0} is null", testExprn.Name));
            }

            return BuildExpression(testExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }
        /// <summary>
        /// Unwraps the first child. It gives the value used when the conditional's test is true.
        /// </summary>
        private Expression CreateTrueExpression(TrueExpresionDefinition trueExprn)
        {
            if (trueExprn.Children.Count < 0)
            {
                Log.Error(string.Format("FFCommand :: CreateTrueExpression : Expression definition {0} is null", trueExprn.Name));
            }

            return BuildExpression(trueExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }
        /// <summary>
        /// Unwraps the first child. It gives the value used when the conditional's test is false.
        /// </summary>
        private Expression CreateFalseExpression(FalseExpressionDefinition falsexprn)
        {
            if (falsexprn.Children.Count < 0)
            {
                Log.Error(string.Format("FFCommand :: CreateFalseExpression : Expression definition {0} is null", falsexprn.Name));
            }

            return BuildExpression(falsexprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }
        /// <summary>
        /// Finds the Test, True and False children by type, ignoring their order, and the last
        /// child of each type wins. Expression.Condition needs a bool test and branches of one
        /// type. For example, a bit-equal test with constants 1.0 and 0.0 gives a double result. A
        /// missing part is logged, after which the build fails.
        /// </summary>
        private Expression CreateConditionalExpression(ConditionalExpressionDefinition conditionalExprn)
        {
            ExpressionDefinition testExpression = null;
            ExpressionDefinition trueExpression = null;
            ExpressionDefinition falseExpression = null;

            if (conditionalExprn.Children.Count < 0)
            {
                Log.Error(string.Format("FFCommand :: CreateConditionalExpression : Expression Definition {0} is null", conditionalExprn.Name));
            }
            foreach (ExpressionDefinition childExpresionDefinition in conditionalExprn.Children)
            {
                if (childExpresionDefinition is TestExpressionDefinition)
                {
                    testExpression = childExpresionDefinition;
                }
                else if (childExpresionDefinition is TrueExpresionDefinition)
                {
                    trueExpression = childExpresionDefinition;
                }
                else if (childExpresionDefinition is FalseExpressionDefinition)
                {
                    falseExpression = childExpresionDefinition;
                }
            }
            if ((testExpression == null) || (trueExpression == null) || (falseExpression == null))
            {
                Log.Error("FFCommand :: CreateConditionalExpression : testExpression or trueExpression or falseExpression is null");
            }
            return Expression.Condition(BuildExpression(testExpression), BuildExpression(trueExpression), BuildExpression(falseExpression));
        }
        /// <summary>
        /// Compares the string form of the read status with the string form of the expected Status
        /// as a constant Equal node, fixed at build time. Convert.ToString of null gives an empty
        /// string, so a missing status compares "" with the expected text.
        /// </summary>
        private Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            object statusExpressionValue = GetVaribleReadStatus(statusExprn);
            if (statusExpressionValue == null)
            {
                Log.Error(string.Format("FFCommand :: CreateVariableStatusExpression : ComparisionExpressionDefinition {0} value is null", statusExprn.Register));
            }
            return Expression.Equal(Expression.Constant(Convert.ToString(statusExpressionValue)), Expression.Constant(Convert.ToString(statusExprn.Status)));
        }
        /// <summary>
        /// Looks first in the response parameters, then in the stored read results, matching by
        /// Name. bool.TryParse accepts "True" or "false" in any case but not "1", so a value of "1"
        /// reads as false. Not finding a value also returns false.
        /// </summary>
        protected virtual bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            bool bitValue = false;
            IParameter parameter = _Responses.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
            if (parameter == null || parameter.Value == null)
            {
                ItemValueResult itemValueResult = _ItemResultCollection == null ? null : _ItemResultCollection.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
                if (itemValueResult == null || (itemValueResult).Value == null)
                {
                    Log.Error(string.Format("FFCommand :: GetBitValue : Failed to get the parameter value {0} ", bitExprn.Name));
                }
                if (itemValueResult != null && (itemValueResult).Value != null)
                {
                    bool.TryParse((itemValueResult).Value.ToString(), out bitValue);
                    return bitValue;

                }
            }
            else
            {
                bool.TryParse(parameter.Value.ToString(), out bitValue);
                return bitValue;
            }
            return bitValue;
        }
        #endregion
        #region Scaling Factor Calculation

        /// <summary>
        /// True only for a non-null parameter with non-empty ScalingFactor text. Unlike
        /// CalculateScalingFactor, it does not check Operation.
        /// </summary>
        protected bool IsParameterHasScalingFactor(IParameter parameter)
        {
            bool status = false;
            if (parameter != null && !string.IsNullOrEmpty(parameter.ScalingFactor))
            {
                status = true;
            }
            return status;
        }
        /// <summary>
        /// Mirrors GetResponseParameterCollection for requests: it returns null when the
        /// configuration has no list.
        /// </summary>
        protected RequestParameterCollection GetRequestParameterCollection()
        {
            RequestParameterCollection requestParameterCollection = new RequestParameterCollection();
            List<IParameter> parameters = _FFConfiguration.GetRequestCollection(_CommandDefinition.Name);
            if (parameters == null)
            {
                return null;
            }
            foreach (var parameter in parameters)
            {
                requestParameterCollection.Add(parameter);
            }
            return requestParameterCollection;
        }
        /// <summary>
        /// Uses ScalingFactor as the left operand. With ScalingFactor "10" and Value 4, Addition
        /// gives 14, Subtraction 6, Multiplication 40 and Division 2.5. An unknown Operation or a
        /// parse failure returns null. Both texts are parsed with the current culture, and a Value
        /// of 0 with Division gives infinity.
        /// </summary>
        protected object CalculateScalingFactor(IParameter parameter)
        {
            object calculatedValue =null;
            if (parameter != null && !string.IsNullOrEmpty(parameter.ScalingFactor) && !string.IsNullOrEmpty(parameter.Operation))
            {
                double value=0;
                if (!double.TryParse(parameter.Value.ToString(), out value))
                {
                    Log.Error(string.Format("FFCommand::CalculateScalingFactor:Failed to convert the parameter value for the parameter {0}", parameter.Name));
                    return calculatedValue;
                }
                double scalingFactor=0;
                if (!double.TryParse(parameter.ScalingFactor, out scalingFactor))
                {
                    Log.Error(string.Format("FFCommand::CalculateScalingFactor:Failed to convert the scalingFactor for the parameter {0}", parameter.Name));
                    return calculatedValue;
                }
                switch (parameter.Operation)
                {
                    case "Addition":
                        calculatedValue = scalingFactor + value;
                        break;
                    case "Subtraction":
                        calculatedValue = scalingFactor - value;
                        break;
                    case "Multiplication":
                        calculatedValue = scalingFactor * value;
                        break;
                    case "Division":
                        calculatedValue = scalingFactor / value;
                        break;
                }
            }
            return calculatedValue;
        }
        #endregion
        #region OPC Group
        /// <summary>
        /// Acts only when the channel is an IAMSChannel with a server; otherwise nothing happens.
        /// It creates a server group, adds one item named after the group with ddItem, and
        /// registers the group under grpName. The callers check IsOPCGroupExist first so the name
        /// is registered once.
        /// </summary>
        public void CreateOPCGroup(string grpName, string ddItem)
        {
            OPCClientGroup opcClientGroup = new OPCClientGroup();
            opcClientGroup.GroupName = grpName;
            opcClientGroup.ItemCollection = new List<OPCClientSideItem>();
            if (this._Channel != null && this._Channel is IAMSChannel && (this._Channel as IAMSChannel).Server != null)
            {
                opcClientGroup.Group = (this._Channel as IAMSChannel).Server.CreateGroup(grpName);
                opcClientGroup.ItemCollection.Add(new OPCClientSideItem(grpName, ddItem));
                (this._Channel as IAMSChannel).Server.AddItems(ref opcClientGroup);
                (this._Channel as IAMSChannel).OPCClientgroupCollection.Add(grpName, opcClientGroup);
            }
        }
        /// <summary>
        /// The key is the group and item name and the value is the DD item. The group is created on
        /// first use. The returned object shares the registered server Group but lists only the
        /// item whose Name equals the key. When no group is registered the result is an empty new
        /// OPCClientGroup, and grpName is written back unchanged.
        /// </summary>
        protected OPCClientGroup AddReadOPCGroup(ref KeyValuePair<string, string> grpName)
        {
            KeyValuePair<string, string> paramName = grpName;
            if (IsOPCGroupExist(paramName.Key) == false)
            {
                CreateOPCGroup(paramName.Key, paramName.Value);
            }
            OPCClientGroup currentOPCClientGrp = GetOPCGroup(paramName.Key);
            OPCClientGroup opcClientGroup = new OPCClientGroup();
            if (currentOPCClientGrp != null && currentOPCClientGrp.ItemCollection != null)
            {
                List<OPCClientSideItem> opcClientSideItems = new List<OPCClientSideItem>();
                OPCClientSideItem opcClientSideItem = currentOPCClientGrp.ItemCollection.Where(I => I.Name == paramName.Key).FirstOrDefault();
                if (opcClientSideItem != null)
                {
                    opcClientSideItems.Add(opcClientSideItem);    
                }
                opcClientGroup.Group  = currentOPCClientGrp.Group;
                opcClientGroup.GroupName = paramName.Key;
                opcClientGroup.ItemCollection = opcClientSideItems;
            }
            grpName = paramName;
            return opcClientGroup;
        }
        /// <summary>
        /// Works like AddReadOPCGroup but also sets the item's Value. The item is the registered
        /// object, so the value stays on it after the call.
        /// </summary>
        protected OPCClientGroup AddWriteOPCGroup(ref KeyValuePair<string, string> grpName, object value)
        {
            KeyValuePair<string, string> paramName = grpName;
            if (IsOPCGroupExist(paramName.Key) == false)
            {
                CreateOPCGroup(paramName.Key, paramName.Value);
            }
            OPCClientGroup currentOPCClientGrp = GetOPCGroup(paramName.Key);
            OPCClientGroup opcClientGroup = new OPCClientGroup();
            if (currentOPCClientGrp != null && currentOPCClientGrp.ItemCollection != null)
            {
                List<OPCClientSideItem> opcClientSideItems = new List<OPCClientSideItem>();
                OPCClientSideItem opcClientSideItem = currentOPCClientGrp.ItemCollection.Where(I => I.Name == paramName.Key).FirstOrDefault();
                if (opcClientSideItem != null) 
                {
                    var param = _Requests.ToList().FindAll(x => x.Name == paramName.Key).FirstOrDefault();
                    if (param != null && param.DataType == "Bool")
                    {
                        // For a request with DataType "Bool", "true" in any case becomes 1 and
                        // anything else 0. For example, True gives 1 and "yes" gives 0.
                        opcClientSideItem.Value = (value.ToString().ToLower() == "true"? 1 : 0);
                    }
                    else
                    {
                        opcClientSideItem.Value = value;
                    }
                    opcClientSideItems.Add(opcClientSideItem);
                }
                opcClientGroup.Group = currentOPCClientGrp.Group;
                opcClientGroup.GroupName = paramName.Key;
                opcClientGroup.ItemCollection = opcClientSideItems;
            }
            grpName = paramName;
            return opcClientGroup;
        }
        /// <summary>
        /// When the channel is not an IAMSChannel, or has no collection, a fresh empty group is
        /// returned. Otherwise the result is whatever TryGetValue yields for the name.
        /// </summary>
        protected OPCClientGroup GetOPCGroup(string CommandName)
        {
            OPCClientGroup opcClientGroup = new OPCClientGroup();
            if (this._Channel != null && this._Channel is IAMSChannel && (this._Channel as IAMSChannel).OPCClientgroupCollection != null)
            {
                (this._Channel as IAMSChannel).OPCClientgroupCollection.TryGetValue(CommandName, out opcClientGroup);
            }
            return opcClientGroup;
        }
        /// <summary>
        /// False whenever the channel is missing, is not an IAMSChannel, or has no group
        /// collection.
        /// </summary>
        protected bool IsOPCGroupExist(string grpName)
        {
            if (this._Channel == null || !(this._Channel is IAMSChannel) || (this._Channel as IAMSChannel).OPCClientgroupCollection == null)
            {
                return false;
            }
            return (this._Channel as IAMSChannel).OPCClientgroupCollection.ContainsKey(grpName);
        }
        #endregion

        #region DependencyParameters

        /// <summary>
        /// Collects the command definition's children that contain a Reply or Request element. Null
        /// children are skipped, and children that are not ConfigurationElement are logged and
        /// skipped. A null definition gives an empty collection.
        /// </summary>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            ConfigurationElementCollection transCollection = new ConfigurationElementCollection();
            if (_CommandDefinition == null)
            {
                Log.Error("FFCommand :: GetTransactionCollection : Failed to get transaction collection. FF Command tag is Null");
                return transCollection;
            }

            foreach (IConfigurationElement transactionElement in _CommandDefinition.Children)
            {
                if (transactionElement != null)
                {
                    ConfigurationElement transactionDefinition = transactionElement as ConfigurationElement;
                    if (transactionDefinition == null)
                    {
                        Log.Error(string.Format("FFCommand :: GetTransactionCollection : Failed to typecast transaction element {0} to configuration element definition , transactionElement defintion is Null", transactionElement.Name));
                        continue;
                    }
                    if (transactionDefinition.ContainsElement("Reply") || transactionDefinition.ContainsElement("Request"))
                    {
                        transCollection.Add(transactionDefinition);
                    }
                }
            }

            return transCollection;
        }
        public ItemCollection GetDependyParameterNameCollection(string parameterName)
        {
            ItemCollection dependencyParameterCollection = new ItemCollection();
            ConfigurationElementCollection transactionCollection = GetTransactionCollection();
            ItemCollection itemCollection = new ItemCollection();
            foreach (var transaction in transactionCollection)
            {
                ConfigurationElement replyConfigurationElement = (ConfigurationElement)transaction;
            }

            return dependencyParameterCollection;
        }
        /// <summary>
        /// Returns the DependencypParameters for an Item. Ex: A>B&C>D, For this expreson A,B,C and D willl returned as depenedency parameters.
        /// </summary>
        private ItemCollection GetDependencyParameters(ExpressionDefinition expression)
        {
            // Walks the direct children, and recurses into any child that is not a leaf.
            ItemCollection dependencyParameters = new ItemCollection();
            var childCollection = expression.Children;
            foreach (var child in childCollection)
            {
                ExpressionDefinition expressionChild = child as ExpressionDefinition;
                // Bit-equal, operand and And nodes are taken as names. A name is added only when
                // no response parameter has it, so values this command already reads are not
                // dependencies: A > B with A a response gives just B. Duplicates are kept.
                if (expressionChild is BitEqualExpressionDefinition || expressionChild is OperandExpressionDefinition || expressionChild is AndExprDefinition)
                {
                    if (_Responses.Where(p => p.Name == expressionChild.Name).FirstOrDefault() == null)
                    {
                        dependencyParameters.Add(new Item { Name = expressionChild.Name });
                    }

                }
                else
                {
                    if (expression.Children.Count < 0)
                    {
                        Log.Info(string.Format("FFCommand :: GetDependencyParameters : Expression definition {0} does not have children available", expression.Name));
                        continue;
                    }
                    // A non-leaf child's dependencies are added to those collected so far, and
                    // later siblings are still visited.
                    foreach (Item nestedItem in GetDependencyParameters(expressionChild))
                    {
                        dependencyParameters.Add(nestedItem);
                    }
                }
            }
            return dependencyParameters;
        }
        #endregion
        #region SetReadResult
        /// <summary>
        /// Only stores the collection; the diagnostics argument is not kept. GetBitValue reads it
        /// later.
        /// </summary>
        public virtual void SetReadResult(ItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            _ItemResultCollection = modbusResultcollection;
        }
        #endregion
        #region ResponseStatusCode
        /// <summary>
        /// Checks for the response code stating Command Successful.
        /// </summary>
        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");

            bool status = false;

            // Two codes count as good: ERR_NONE and ERR_INVALID_SELECTION. Any other byte gives
            // false.
            if ((CommErrorCode.ERR_NONE == response) || (CommErrorCode.ERR_INVALID_SELECTION == response))
            {
                status = true;
            }

            return status;
        }
        #endregion
        #region Create Response Parameters

        /// <summary>
        /// A null transaction gives an empty collection. The result is null when any Reply child is
        /// not an FFParamDefinition, because GetParameterCollection replaces the referenced
        /// collection with null.
        /// </summary>
        public ResponseParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            ResponseParameterCollection parameterCollection = new ResponseParameterCollection();
            if (transaction == null)
            {
                Log.Error("FFCommand :: GetReplyParameters : Failed to get reply parameters , Transaction Element is Null");
                return parameterCollection;
            }
            GetParameterCollection(transaction, "Reply", ref parameterCollection);
            return parameterCollection;
        }
        /// <summary>
        /// mode names the child element to read, here "Reply". One child that is not an
        /// FFParamDefinition clears the collection and sets it to null, discarding the parameters
        /// added before it. A missing element leaves the collection as passed.
        /// </summary>
        private ResponseParameterCollection GetParameterCollection(ConfigurationElement transaction, string mode, ref ResponseParameterCollection parameterCollection)
        {
            IConfigurationElement responseElement = transaction.GetElement(mode);
            if (responseElement == null)
            {
                Log.Error(string.Format("FFCommand :: GetParameterCollection : Failed to get parameter collection, reply tag is not part of transaction {0}.", transaction.Name));
                return parameterCollection;
            }
            ConfigurationElement reply = responseElement as ConfigurationElement;
            if (reply == null)
            {
                Log.Error(string.Format("FFCommand :: GetParameterCollection : Failed to get Reply parameters for transaction {0}, Reply tag is Null", transaction.Name));
                return parameterCollection;
            }
            foreach (ConfigurationElement parameterDefinition in reply.Children)
            {
                if (parameterDefinition == null)
                {
                    continue;
                }
                FFParamDefinition param = parameterDefinition as FFParamDefinition;
                if (param == null)
                {
                    Log.Error(string.Format("FFCommand :: GetParameterCollection : Parameter definition {0} is not FF parameter definition.", parameterDefinition.Name));
                    parameterCollection.Clear();
                    parameterCollection = null;
                    break;
                }
                parameterCollection.Add(AddParameter(param));
            }
            return parameterCollection;
        }
        /// <summary>
        /// Copies the definition's layout and value fields onto a new Parameter. Pack and Unpack
        /// later rely on Position, Length, SubIndex and ProcessItemName.
        /// </summary>
        private IParameter AddParameter(FFParamDefinition parameterDefinition)
        {            
            return new SOLRELIO.Core.Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
            {
                Bitmask = parameterDefinition.Bitmask,
                ShiftLeft = parameterDefinition.ShiftLeft,
                ShiftRight = parameterDefinition.ShiftRight,
                Value = parameterDefinition.Value,
                Group = parameterDefinition.Group,
                Position = parameterDefinition.Position,
                SubIndex = parameterDefinition.SubIndex,
                IsConstantParam = parameterDefinition.IsConstantParam,
                BitLength = parameterDefinition.BitLength,
                BitPosition = parameterDefinition.BitPosition,
                ProcessItemName = parameterDefinition.ProcessItemName,
                DDItemName = parameterDefinition.DDItemName
            };
        }
         /// <summary>
         /// Same rules as the reply side. A null transaction or a missing Request gives an empty
         /// collection, and a child that is not an FFParamDefinition gives null.
         /// </summary>
         protected RequestParameterCollection GetRequestParameters(ConfigurationElement transaction) 
         {
               RequestParameterCollection requestParameters = new RequestParameterCollection();
               if (transaction == null)
               {
                   return requestParameters;
               }
               if (transaction.GetElement("Request") == null)
               {
                   return requestParameters;
               }
               ConfigurationElement request = transaction.GetElement("Request") as ConfigurationElement;
               if (request == null)
               {
                   return requestParameters;
               }
               foreach (ConfigurationElement requestParameter in request.Children)
               {
                   if (requestParameter == null)
                   {
                       continue;
                   }
                   FFParamDefinition paramDef = requestParameter as FFParamDefinition;
                   if (paramDef == null)
                   {
                       requestParameters.Clear();
                       requestParameters = null;
                       break;
                   }
                   SOLRELIO.Core.Parameter parameter = new SOLRELIO.Core.Parameter(paramDef.Name, paramDef.DataType, paramDef.Length)
                   {
                       Bitmask = paramDef.Bitmask,
                       ShiftLeft = paramDef.ShiftLeft,
                       ShiftRight = paramDef.ShiftRight,
                       Value = paramDef.Value,
                       Group = paramDef.Group,
                       Position = paramDef.Position,
                       SubIndex = paramDef.SubIndex,
                       IsConstantParam = paramDef.IsConstantParam,
                       BitLength = paramDef.BitLength,
                       BitPosition = paramDef.BitPosition,
                       ProcessItemName = paramDef.ProcessItemName,
                       DDItemName=paramDef.DDItemName
                   };
                  
                  
                   requestParameters.Add(parameter);                   
               }
               return requestParameters;
         }
        #endregion
        #region Dispose

        /// <summary>
        /// Disposes the configuration, definition, data source, channel and device identity, even
        /// when they were passed in. Those objects can't be used elsewhere after this command is
        /// disposed. The context is only released, not disposed, and base.Dispose runs last.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_FFConfiguration != null)
                {
                    _FFConfiguration.Dispose();
                    _FFConfiguration = null;
                }
                if (_CommandDefinition != null)
                {
                    _CommandDefinition.Dispose();
                    _CommandDefinition = null;
                }
                if (_FFDataSource != null)
                {
                    _FFDataSource.Dispose();
                    _FFDataSource = null;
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
                if (_DeviceIdentity != null)
                {
                    _DeviceIdentity.Dispose();
                    _DeviceIdentity = null;
                }
            }
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
