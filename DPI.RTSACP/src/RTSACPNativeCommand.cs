/*
 * Serves as the abstract base for RTSACP device commands. It holds the channel, device
 * configuration, command definition and data source it is given, and reads the command number from
 * the definition. It turns the Request and Reply parameter definitions of each transaction into
 * parameter collections. It also evaluates the expression trees stored under a transaction's
 * ExtensionReply into computed item values. For one such value, GetDependyParameterNameCollection
 * fills _Responses with reply parameters and reports which names the expression still needs;
 * SetReadResult stores the values read for those names; RunExpression then finds the expression,
 * builds it recursively with BuildExpression into a System.Linq.Expressions tree of double and
 * bool constants, compiles it and runs it. Dispose releases the objects the command holds.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    #region  RTSACPNativeCommand Description
    /*********************************************************************
 *Class Name: RTSACPNativeCommand
 * 
 * Class Description: The Base class of all RTSACP commands.
 */
    #endregion
    /// <summary>
    /// Base class of all RTSACP command.
    /// </summary>
    public abstract class RTSACPNativeCommand : Command
    {
        /// <summary>
        /// RTSACP command number
        /// </summary>
        protected UInt16 _CommandNumber;
        #region Protected Attributes
        /// <summary>
        /// Channel instance.      
        /// </summary>
        protected IChannel _Channel = null;
        /// <summary>
        /// RTSACP device Configuration.
        /// </summary>
        protected IRTSACPDeviceConfiguration _RTSACPDeviceConfiguration = null;
        /// <summary>
        /// Command Staus manager instance
        /// </summary>
        protected ConfigurationElement _CommandStatus = null;
        /// <summary>
        /// RTSACP CommandDefition instance.
        /// </summary>
        protected RTSACPCommandDefinition _RTSACPCommandDefinition = null;
        /// <summary>
        /// RTSACP Data source instance.
        /// </summary>
        protected RTSACPDataSource _RTSACPDataSource = null;
        /// <summary>
        /// Operation context instance.
        /// </summary>
        protected OperationContext _Context = null;
        /// <summary>
        /// ItemResult Collection instance.
        /// </summary>
        protected ItemValueResultCollection _ItemResultCollection = null;
        #endregion
        #region Properties
        /// <summary>
        /// Property to get and set command Number.
        /// </summary>
        public UInt16 CommandNumber
        {
            get
            {
                return _CommandNumber;
            }
            set
            {
                _CommandNumber = value;
            }
        }
        #endregion
        #region Public Members
        #region Abstract Members
        /// <summary>
        /// Abstract method to write Items.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToWrite"></param>
        /// <param name="results"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public abstract StatusCode Write(OperationContext context,
            ItemValueCollection itemsToWrite,
            out ItemResultCollection results,
            out DiagnosticInfoCollection diagnosticInfo);
        /// <summary>
        /// Abstract method to read Items.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToRead"></param>
        /// <param name="values"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public abstract StatusCode Read(OperationContext context,
           ItemCollection itemsToRead,
           out ItemValueResultCollection values,
           out DiagnosticInfoCollection diagnosticInfo);
        /// <summary>
        /// Abstract method to write individual Item
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToWrite"></param>
        /// <param name="results"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public abstract StatusCode Write(OperationContext context,
            ItemValue itemsToWrite,
            out ItemResult results,
            out DiagnosticInfo diagnosticInfo);
        #endregion
        #endregion
        #region Protected Methods
        /// <summary>
        /// Constructor to initialize the RTSACP device data source.        
        /// </summary>
        /// <param name="dataSource">RTSACPDataSource</param>
        public RTSACPNativeCommand(IDataSource dataSource)
        {
            // The `as` cast means any data source that is not an RTSACPDataSource leaves
            // _RTSACPDataSource null, with no exception thrown.
            _RTSACPDataSource = dataSource as RTSACPDataSource;
        }
        /// <summary>
        /// Constructor  to initialize RTSACP Device Command defintion,Configuration and channel.        
        /// </summary>
        /// <param name="dataSource">IDataSource</param>
        /// <param name="commandDefinition">RTSACPCommandDefinition</param>
        /// <param name="RTSACPConfiguration">IRTSACPDeviceConfiguration</param>
        /// <param name="channel">IChannel</param>
        public RTSACPNativeCommand(IDataSource dataSource, RTSACPCommandDefinition commandDefinition, IRTSACPDeviceConfiguration RTSACPConfiguration, IChannel channel)
            : this(dataSource)
        {
            // The channel, configuration and definition are stored exactly as passed, without null
            // checks, and Dispose later disposes every one of them.
            _Channel = channel;
            _RTSACPDeviceConfiguration = RTSACPConfiguration;
            _RTSACPCommandDefinition = commandDefinition;
        }
        /// <summary>
        /// Method to initialize the command number from the command definition.
        /// </summary>
        /// <returns></returns>
        public virtual bool Initialize()
        {
            // Returns false when there is no command definition or when the definition's Number,
            // read through its string form, does not parse as a UInt16. Because TryParse writes
            // straight into _CommandNumber through its out argument, a failed parse also resets
            // CommandNumber to 0. For example, a Number of 70000 is above 65535, so the call
            // returns false and CommandNumber becomes 0, while 300 parses and is stored.
            bool status = false;
            if (this._RTSACPCommandDefinition == null)
            {
                Log.Error("RTSACPCommand :: Initialize : Command Definition is null, failed to initialize");
                return status;
            }
            //To get command number 
            status = UInt16.TryParse(_RTSACPCommandDefinition.Number.ToString(), out _CommandNumber);
            if (!status)
            {
                Log.Error("RTSACPCommand :: Initialize : Unable to parse the command number, returning false");
            }
            return status;
        }
        /// <summary>
        /// This Method is to get a Parameter Collection pertaining to Reply 
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public ResponseParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            // A fresh, empty collection is created on every call, so a null transaction gives the
            // caller an empty collection rather than null.
            ResponseParameterCollection parameterCollection = new ResponseParameterCollection();
            if (transaction == null)
            {
                Log.Error("RTSACPCommand :: GetReplyParameters : Failed to get reply parameters , Transaction Element is Null");
                return parameterCollection;
            }
            // The collection is passed by ref, so if GetParameterCollection nulls it because a
            // child is not an RTSACP parameter definition, this method returns null instead of a
            // partly filled list.
            GetParameterCollection(transaction, "Reply", ref parameterCollection);
            return parameterCollection;
        }

        /// <summary>
        /// Internal method to get a parameter collection from the command defintion.        
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="mode"></param>
        /// <param name="parameterCollection"></param>
        /// <returns parameterCollection="ResponseParameterCollection"></returns>
        private ResponseParameterCollection GetParameterCollection(ConfigurationElement transaction, string mode, ref ResponseParameterCollection parameterCollection)
        {
            // The mode names the child section to read. Here it is always "Reply", so a
            // transaction that has no Reply section leaves the collection empty.
            IConfigurationElement replyTag = transaction.GetElement(mode);
            if (replyTag == null)
            {
                Log.Error(string.Format("RTSACPCommand :: GetParameterCollection : Failed to get parameter collection,"
                    + " reply tag is not part of transaction {0}.", transaction.Name));
                return parameterCollection;
            }
            // GetElement hands back the interface type. The cast to ConfigurationElement is needed
            // to reach Children, and any other implementation is treated as having no reply.
            ConfigurationElement responseTag = replyTag as ConfigurationElement;
            if (responseTag == null)
            {
                Log.Error(string.Format("RTSACPCommand :: GetParameterCollection : Failed to get Reply parameters for transaction {0}, "
                    + "Reply tag is Null", transaction.Name));
                return parameterCollection;
            }
            // Null children are skipped, and every other child must be an RTSACPParamDefinition.
            // The parameters are added in the order the children appear.
            foreach (ConfigurationElement childElement in responseTag.Children)
            {
                if (childElement == null)
                {
                    continue;
                }
                RTSACPParamDefinition parameterDefinition = childElement as RTSACPParamDefinition;
                if (parameterDefinition == null)
                {
                    Log.Error(string.Format("RTSACPCommand :: GetParameterCollection : Parameter definition {0} is not RTSACP parameter definition.", childElement.Name));
                    // Any one foreign child throws away all the parameters collected so far and
                    // nulls the caller's variable through the ref argument, so the result is
                    // either complete or null, never partial.
                    parameterCollection.Clear();
                    parameterCollection = null;
                    break;
                }
                parameterCollection.Add(AddParameter(parameterDefinition));
            }
            return parameterCollection;
        }
        /// <summary>
        /// Internal method to create a parameter from a parameter definition.        
        /// </summary>
        /// <param name="parameterDefinition"></param>
        private IParameter AddParameter(RTSACPParamDefinition parameterDefinition)
        {
            // Copies every field the parameter definition carries, including the constant flag,
            // bit position and process item name, into a new Parameter. Later changes to the
            // parameter therefore do not touch the definition.
            return new Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
            {
                Index = parameterDefinition.Index,
                Value = parameterDefinition.Value,
                Position = parameterDefinition.Position,
                IsConstantParam = parameterDefinition.IsConstantParam,
                BitPosition = parameterDefinition.BitPosition,
                ProcessItemName = parameterDefinition.ProcessItemName
            };
        }
        /// <summary>
        /// This method is to get a Parameter Collection pertaining to Request 
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        protected RequestParameterCollection GetRequestParameters(ConfigurationElement transaction)
        {
            // Works like the Reply path, but with no logging. A null transaction, a missing
            // Request section or a Request that is not a ConfigurationElement each give an empty
            // collection.
            RequestParameterCollection requestParameters = new RequestParameterCollection();
            if (transaction == null)
            {
                return requestParameters;
            }
            IConfigurationElement requestTag = transaction.GetElement("Request");
            if (requestTag == null)
            {
                return requestParameters;
            }
            // The Request element is looked up a second time here so that it can be cast. The
            // first lookup only tests whether it exists.
            ConfigurationElement requestElement = transaction.GetElement("Request") as ConfigurationElement;
            if (requestElement == null)
            {
                return requestParameters;
            }
            // Children are processed in document order. Null entries are skipped, so a null child
            // does not end the loop the way a non-parameter child does.
            foreach (ConfigurationElement childElement in requestElement.Children)
            {
                if (childElement == null)
                {
                    continue;
                }
                RTSACPParamDefinition parameterDefinition = childElement as RTSACPParamDefinition;
                if (parameterDefinition == null)
                {
                    // As on the reply side, a single child that is not an RTSACP parameter
                    // definition clears the list and the method returns null rather than a partial
                    // collection.
                    requestParameters.Clear();
                    requestParameters = null;
                    break;
                }
                // Builds the Parameter with the same field-by-field copy that AddParameter uses
                // for replies.
                Parameter requestParameter = new Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
                {
                    Index = parameterDefinition.Index,
                    Value = parameterDefinition.Value,
                    Position = parameterDefinition.Position,
                    IsConstantParam = parameterDefinition.IsConstantParam,
                    BitPosition = parameterDefinition.BitPosition,
                    ProcessItemName = parameterDefinition.ProcessItemName
                };
                requestParameters.Add(requestParameter);
            }
            return requestParameters;
        }

        /// <summary>
        /// method to get dependency parmers of parametername supplied
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public ItemCollection GetDependyParameterNameCollection(string parameterName)
        {
            // Collects the names an ExtensionReply expression for parameterName needs that are not
            // already reply parameters. The caller can then read those names before RunExpression
            // evaluates the expression.
            ItemCollection items = new ItemCollection();
            // Only transactions that have a Reply or Request section are searched, because
            // GetTransactionCollection filters out the rest.
            ConfigurationElementCollection transactionCollection = GetTransactionCollection();
            ItemCollection dependecyParameters = new ItemCollection();

            foreach (ConfigurationElement transaction in transactionCollection)
            {
                if (transaction == null)
                {
                    continue;
                }


                // A transaction with no ExtensionReply contributes nothing.
                IConfigurationElement extensionReply = transaction.GetElement("ExtensionReply");

                if (extensionReply == null)
                {
                    // A transaction without an ExtensionReply is skipped, and the other
                    // transactions are still searched.
                    continue;
                }

                // An ExtensionReply that is not a ConfigurationElement aborts the whole search
                // with null, even if names were already collected from earlier transactions.
                ConfigurationElement extensionReplyElement = extensionReply as ConfigurationElement;
                if (extensionReplyElement == null)
                {
                    return null;
                }
                // Sets the shared _Responses from this transaction's Reply section.
                // GetDependencyParameters, GetValue and GetBitValue all read it, so in this class
                // it holds the reply parameters of the last transaction searched.
                _Responses = GetReplyParameters(transaction);
                   // The requested name must appear directly under ExtensionReply. In a
                   // transaction that has an ExtensionReply without that name, the method returns
                   // null and discards names gathered from earlier transactions.
                   IConfigurationElement definition = extensionReplyElement.Children.Where(d => d.Name == parameterName).FirstOrDefault();
                    if (definition == null)
                    {
                    return null;
                }
                // Only the first child of the parameter definition is used as the root expression.
                // Any further children are ignored.
                ExpressionDefinition expressionDefinition = definition.Children.FirstOrDefault() as ExpressionDefinition;
                if (expressionDefinition.Children.Count < 0)
                {
                    return null;
                }
                  
                // Walks the root's direct children. Operand, bit-equal and And nodes count as
                // leaves named by their own Name, and every other node type is searched below it.
                foreach (ExpressionDefinition expression in expressionDefinition.Children)
                {
                    
                    // A leaf is reported only when no reply parameter has the same name, because
                    // reply values come from _Responses at evaluation time. The same name can be
                    // added more than once, since nothing removes duplicates.
                    if ( expression is BitEqualExpressionDefinition || expression is OperandExpressionDefinition || expression is AndExprDefinition)
                    {
                        if (_Responses.Where(p => p.Name == expression.Name).FirstOrDefault() == null)
                        {
                            items.Add(new Item() {
                                Name = expression.Name });
                        }
                    }
                    else
                    {
                        // Non-leaf children such as Add or Conditional have their whole subtree
                        // searched, and each missing name found there is appended.
                        dependecyParameters = GetDependencyParameters(expression);
                        if (expression.Children.Count < 0)
                        {
                            Log.Info(string.Format("RTSACPCommand :: GetDependyParameterNameCollection : Expression Definition {0} is null or children is empty", expression.Name));
                        }
                        if (dependecyParameters == null || dependecyParameters.Count <= 0) 
                        {
                           Log.Info("RTSACPCommand :: GetDependyParameterNameCollection : No dependency parameters were defined");
                        }
                        else
                        {
                            // The names found for this child are added to those gathered earlier.
                            foreach (Item dependencyItem in dependecyParameters)
                            {
                                items.Add(dependencyItem);
                            }
                        }
                    }
                }
            }
                return items;
        }

        /// <summary>
        /// Searches one expression's children recursively with the same leaf rule as the caller.
        /// The result is in depth-first order and is never null, though it may be empty.
        /// </summary>
        private ItemCollection GetDependencyParameters(ExpressionDefinition expression)
        {
            ItemCollection dependencyItems = new ItemCollection();
            foreach (ExpressionDefinition expressionDefinition in expression.Children)
            {
                // The leaf set must match the one in GetDependyParameterNameCollection, or the two
                // levels would report different names for the same tree.
                if (expressionDefinition is BitEqualExpressionDefinition || expressionDefinition is OperandExpressionDefinition || expressionDefinition is AndExprDefinition)
                {
                    // Reads the shared _Responses, so it must be called only after
                    // GetDependyParameterNameCollection has assigned it.
                    if (_Responses.Where(p => p.Name == expressionDefinition.Name).FirstOrDefault() == null)
                    {
                        dependencyItems.Add(new Item() {
                            Name = expressionDefinition.Name
                        });
                    }
                }
                else
                {
                    if (expression.Children.Count < 0)
                    {
                        Log.Info(string.Format("RTSACPCommand :: GetDependencyParameters : Expression definition {0} does not have children available", expression.Name));
                    }
                    // Names found under a non-leaf child are added, and later siblings are still
                    // visited.
                    foreach (Item nestedItem in GetDependencyParameters(expressionDefinition))
                    {
                        dependencyItems.Add(nestedItem);
                    }
                }
            }
            return dependencyItems;
        }


        /// <summary>
        /// Method to set the processed values for all reads.
        /// </summary>
        /// <param name="RTSACPResultcollection"></param>
        /// <param name="readDiagInfoCollection"></param>
        public virtual void SetReadResult(ItemValueResultCollection RTSACPResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            // Stores the read results that GetBitValue falls back on when a bit name is not among
            // the reply parameters. The diagnostic collection is not kept.
            _ItemResultCollection = RTSACPResultcollection;
        }

        /// <summary>
        /// to get transactioncollection from rtsacp commanddefinition
        /// </summary>
        /// <returns></returns>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            // Returns a new collection on each call. A null command definition gives an empty
            // collection rather than null.
            ConfigurationElementCollection configElementCollection = new ConfigurationElementCollection();
            if (_RTSACPCommandDefinition == null) 
            {
                Log.Error("RTSACPCommand :: GetTransactionCollection : Failed to get transaction collection. RTSACP Command tag is Null");
                return configElementCollection; 
            }
            // Every direct child of the command definition is considered, in order, whatever its
            // name.
            foreach (IConfigurationElement transactionElement in _RTSACPCommandDefinition.Children)
            {
                if (transactionElement == null) 
                { 
                    continue; 
                }
                //typeCast IConfigurationElement to ConfigurationElement and continue.
                ConfigurationElement commandElement = transactionElement as ConfigurationElement;
                // A child that is not a ConfigurationElement is logged and skipped instead of
                // failing the whole list.
                if (commandElement == null)
                {
                    Log.Error(string.Format("RTSACPCommand :: GetTransactionCollection : Failed to typecast transaction element {0} to configuration element definition , transactionElement defintion is Null", transactionElement.Name));
                    continue;
                }
                else if (!commandElement.ContainsElement("Reply") && !commandElement.ContainsElement("Request"))
                {
                    // A child with neither a Reply nor a Request section, such as a pure status
                    // element, is not a transaction for this purpose.
                    continue;
                }
                configElementCollection.Add(commandElement);

            }
            return configElementCollection;
        }
       
        /// <summary>
        /// This method will execute each command API call and update all reply parameters
        /// to the command's parameter collection.
        /// </summary>
        /// <returns></returns>
        protected virtual StatusCode ExecuteCommand()
        {
            // The default does nothing and reports Good. Derived commands override it to perform
            // their exchange.
            StatusCode statusCode = StatusCode.Good;
            return statusCode;
        }
        /// <summary>
        /// To Check whether the response received for this transaction is correct or not based on the reply code present in received buffer
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");
            bool result = false;
          result= true;

            return result;
        }
        /// <summary>
        /// validate all Expression Definitions
        /// </summary>
        /// <param name="expressionDefinition"></param>
        /// <returns></returns>
        protected bool IsValidExpression(ExpressionDefinition expressionDefinition)
        {
            // Binary operators need two operands, so fewer than two children makes the caller's
            // Create method return null. A null result then propagates up to whoever called
            // BuildExpression.
            if (expressionDefinition.Children.Count < 2)
            {
                Log.Error(string.Format("RTSACPCommand :: IsValidExpression : ExpressionDefinition {0}, should have atleast two parameters", expressionDefinition.Name));
                return false;
            }
            return true;
        }
        /// <summary>
        /// create add expression definition
        /// </summary>
        /// <param name="addExprDefinition"></param>
        /// <returns></returns>
        private Expression CreateAddExpression(AddExprDefinition addExprDefinition)
        {
            // Operands are combined from the left. For children 2, 3 and 4 the tree is (2 + 3) +
            // 4, which gives 9.
            Expression expr = null;
            if (!IsValidExpression(addExprDefinition))
            {
                return expr;
            }
            // ElementAtOrDefault together with the `as` cast turns a child that is not an
            // ExpressionDefinition into null. BuildExpression then returns null for it.
            expr = Expression.Add(BuildExpression((addExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition)),
                BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (addExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < addExprDefinition.Children.Count; count++)
                {
                    expr = Expression.Add(expr, BuildExpression(addExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// create subtract expression definition
        /// </summary>
        /// <param name="subtractExprDefinition"></param>
        /// <returns></returns>
        private Expression CreateSubtractExpression(SubtractExprDefinition subtractExprDefinition)
        {
            Expression expr = null;
            if (!IsValidExpression(subtractExprDefinition))
            {
                return expr;
            }
            // Left-folded like Add. Children 10, 3 and 2 give (10 - 3) - 2 = 5, so the order of
            // the children in the definition decides the result.
            expr = Expression.Subtract(BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (subtractExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < subtractExprDefinition.Children.Count; count++)
                {
                    expr = Expression.Subtract(expr, BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// create multiply expression definition
        /// </summary>
        /// <param name="multiplyExprDefinition"></param>
        /// <returns></returns>
        private Expression CreateMultiplyExpression(MultiplyExprDefinition multiplyExprDefinition)
        {
            Expression expr = null;
            if (!IsValidExpression(multiplyExprDefinition))
            {
                return expr;
            }
            // Left-folded product. Children 2, 3 and 4 give (2 * 3) * 4 = 24.
            expr = Expression.Multiply(BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (multiplyExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < multiplyExprDefinition.Children.Count; count++)
                {
                    expr = Expression.Multiply(expr, BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// create divide expression
        /// </summary>
        /// <param name="divideExprDefinition"></param>
        /// <returns></returns>
        private Expression CreateDivideExpression(DivideExprDefinition divideExprDefinition)
        {
            Expression expr = null;
            if (!IsValidExpression(divideExprDefinition))
            {
                return expr;
            }
            // Operands are doubles, so a zero divisor gives Infinity or NaN instead of an
            // exception. Children 100, 5 and 2 give (100 / 5) / 2 = 10, and 0 / 0 gives NaN, which
            // RunExpression turns into 0.
            expr = Expression.Divide(BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (divideExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < divideExprDefinition.Children.Count; count++)
                {
                    expr = Expression.Divide(expr, BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// create operand expression
        /// </summary>
        /// <param name="operandExpressionDefinition"></param>
        /// <returns></returns>
        private Expression CreateOperandExpression(OperandExpressionDefinition operandExpressionDefinition)
        {
            // Reads the operand's value by name from _Responses through GetValue, which derived
            // commands may override.
            var operandValue = GetValue(operandExpressionDefinition);
            if (operandValue == null)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateOperandExpression : OperandExpressionDefinition {0} value is null", operandExpressionDefinition.Number.ToString()));
            }
            double value = Convert.ToDouble(operandValue);
            return Expression.Constant(value);
        }
        /// <summary>
        /// create constant expression
        /// </summary>
        /// <param name="constantExprDefinition"></param>
        /// <returns></returns>
        protected virtual Expression CreateConstantExpression(ConstantExprDefinition constantExprDefinition)
        {
            // The null check only logs. Evaluation still goes on with a value of 0.0.
            if (constantExprDefinition.ConstantValue == null)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateConstantExpression : CreateConstantExpression {0} value is null", constantExprDefinition.Name));
            }
            double value = Convert.ToDouble(constantExprDefinition.ConstantValue);
            return Expression.Constant(value);
        }
        /// <summary>
        /// create Greater than expression
        /// </summary>
        /// <param name="greaterThanExprn"></param>
        /// <returns></returns>
        private Expression CreateGreaterThanExpression(GreaterThanExprDefinition greaterThanExprn)
        {
            // Unlike the arithmetic builders, this one checks each side and returns null before
            // Expression.GreaterThan could be given a null operand.
            Expression expr = null;
            if (!IsValidExpression(greaterThanExprn)) 
            { return expr; }
            var leftExpresionDefintion = greaterThanExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition;
            var leftExpr = BuildExpression(leftExpresionDefintion);
            if (leftExpr == null) { return null; }
            var rightExpresionDefintion = greaterThanExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition;
            var rightExpr = BuildExpression(rightExpresionDefintion);
            if (rightExpr == null) { return null; }
            // Produces a bool node. With operands 5.0 and 3.0 it evaluates to true.
            expr = Expression.GreaterThan(leftExpr, rightExpr);
            if (greaterThanExprn.Children.Count > 2)
            {
                for (int count = 2; count < greaterThanExprn.Children.Count; count++)
                {
                    expr = Expression.GreaterThan(expr, BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// create Greater Than or Equalto expression definition
        /// </summary>
        /// <param name="greaterThanorEqualtoExprDefinition"></param>
        /// <returns></returns>
        private Expression CreateGreaterThanorEqualtoExprDefinition(GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprDefinition)
        {
            Expression expr = null;
            if (!IsValidExpression(greaterThanorEqualtoExprDefinition)) { return expr; }
            // Compares the first two children as doubles. For example, 3.0 against 3.0 gives true.
            expr = Expression.GreaterThanOrEqual(BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (greaterThanorEqualtoExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < greaterThanorEqualtoExprDefinition.Children.Count; count++)
                {
                    expr = Expression.GreaterThanOrEqual(expr, BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// Method to build the expression from definition
        /// </summary>
        /// <param name="expressionDefinition"></param>
        /// <returns></returns>
        protected Expression BuildExpression(ExpressionDefinition expressionDefinition)
        {
            // Dispatches on the runtime type of the definition, and the first matching branch
            // wins. A null definition, or a type with no branch, gives null, which callers either
            // check for or pass on to a factory that rejects it.
            Expression returnValue = null;
            if (expressionDefinition is OperandExpressionDefinition)
            {
                returnValue = CreateOperandExpression(expressionDefinition as OperandExpressionDefinition);
            }
            else if (expressionDefinition is ConstantExprDefinition)
            {
                returnValue = CreateConstantExpression(expressionDefinition as ConstantExprDefinition);
            }
            else if (expressionDefinition is AddExprDefinition)
            {
                returnValue = CreateAddExpression(expressionDefinition as AddExprDefinition);
            }
            else if (expressionDefinition is SubtractExprDefinition)
            {
                returnValue = CreateSubtractExpression(expressionDefinition as SubtractExprDefinition);
            }
            else if (expressionDefinition is MultiplyExprDefinition)
            {
                returnValue = CreateMultiplyExpression(expressionDefinition as MultiplyExprDefinition);

            }
            else if (expressionDefinition is DivideExprDefinition)
            {
                returnValue = CreateDivideExpression(expressionDefinition as DivideExprDefinition);

            }
            else if (expressionDefinition is GreaterThanExprDefinition)
            {
                returnValue = CreateGreaterThanExpression(expressionDefinition as GreaterThanExprDefinition);

            }
            else if (expressionDefinition is GreaterThanorEqualtoExprDefinition)
            {
                returnValue = CreateGreaterThanorEqualtoExprDefinition(expressionDefinition as GreaterThanorEqualtoExprDefinition);
            }
            else if (expressionDefinition is BitEqualExpressionDefinition)
            {
                returnValue = CreateBitEqualExpression(expressionDefinition as BitEqualExpressionDefinition);
            }
            else if (expressionDefinition is AndExprDefinition)
            {
                returnValue = CreateAndExpression(expressionDefinition as AndExprDefinition);
            }
            else if (expressionDefinition is OrExprDefinition)
            {
                returnValue = CreateOrExpression(expressionDefinition as OrExprDefinition);
            }
           
            else if (expressionDefinition is NotExprDefinition)
            {
                returnValue = CreateNotExpression(expressionDefinition as NotExprDefinition);
            }
            else if (expressionDefinition is ConditionalExpressionDefinition)
            {
                returnValue = CreateConditionalExpression(expressionDefinition as ConditionalExpressionDefinition);
            }
            else if (expressionDefinition is TestExpressionDefinition)
            {
               // A Test node just wraps its single child, so the conditional's test becomes
               // whatever that child builds, normally a bool comparison.
               returnValue = CreateTestExpression(expressionDefinition as TestExpressionDefinition);
            }
            else if (expressionDefinition is TrueExpresionDefinition)
            {
                returnValue = CreateTrueExpression(expressionDefinition as TrueExpresionDefinition);
            }
            else if (expressionDefinition is FalseExpressionDefinition)
            {
                returnValue = CreateFalseExpression(expressionDefinition as FalseExpressionDefinition);
            }
             else if (expressionDefinition is VariableReadStatusExpressionDefinition)
            {
                // The base GetVaribleReadStatus throws NotSupportedException. This branch
                // therefore only works in a command that overrides it, and otherwise RunExpression
                // catches the exception and reports Bad.
                returnValue = CreateVariableStatusExpression(expressionDefinition as VariableReadStatusExpressionDefinition);
            }
            else if (expressionDefinition is AbsExprDefinition) 
            {
                returnValue = CreateAbsExpression(expressionDefinition as AbsExprDefinition);
            }
            // Recursion depth follows the nesting of the definition tree. Each Create method calls
            // back into this method for its children.
            return returnValue;
        }
        /// <summary>
        /// Get parameter value
        /// </summary>
        /// <param name="operandExpressionDefinition"></param>
        /// <returns></returns>
        protected virtual object GetValue(OperandExpressionDefinition operandExpressionDefinition)
        {
            // The operand's Name must match a reply parameter in _Responses. A match whose Value
            // is null is logged and still returned, so the caller receives null.
            IParameter parameter = _Responses.Where(I => I.Name == operandExpressionDefinition.Name).FirstOrDefault();
            if (parameter == null || parameter.Value == null)
            {
                Log.Error(string.Format("RTSACPCommand :: GetValue : Failed to parameter value {0} ", operandExpressionDefinition.Name));
            }
            return parameter.Value;

        }
        /// <summary>
        /// Methods to get Values; not supported by the base command.
        /// </summary>
        /// <param name="operandExprn"></param>
        /// <returns></returns>
        protected virtual object GetValue(ComparisionExpressionDefinition operandExprn)
        {
            // Base commands cannot evaluate comparison operands. Derived commands that use them
            // must override this method.
            throw new NotSupportedException();
        }

        /// <summary>
        /// method to run expression and return result
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        public virtual ItemValueResult RunExpression(string paramName)
        {
            // Finds the root expression for paramName under the first Transaction that has an
            // ExtensionReply. With no expression, or one without children, there is nothing to
            // compute and the method returns null rather than a Bad result.
            ExpressionDefinition expressionDefinitionTag = GetExpressionFromExtensionReply(paramName);
            if (expressionDefinitionTag != null &&
                expressionDefinitionTag.Children != null && expressionDefinitionTag.Children.Count > 0)
            {
                // The result starts as Good with a local timestamp. It is set to Bad only if
                // building or running the expression throws.
                ItemValueResult itemvalue = new ItemValueResult()
                {
                    Name = paramName,
                    StatusCode = (StatusCode)StatusCode.Good.Code,
                    Timestamp = DateTime.Now,
                    TimestampSpecified = true,
                    QualitySpecified = false
                };
                #region Run computations using Expressions
                        try
                           {
                            // The tree is rebuilt on every call, so operand values are read fresh
                            // from _Responses and the read results at the time RunExpression is
                            // called.
                            var expressionEvaluated = BuildExpression(expressionDefinitionTag);
                            // Expression.Lambda<Func<object>> needs an object-typed body. The
                            // double or bool result is boxed here, so Add of 2.5 and 1.5 comes
                            // back as a boxed 4.0.
                            expressionEvaluated = Expression.Convert(expressionEvaluated, typeof(object));
                            var lambda = Expression.Lambda<Func<object>>(expressionEvaluated);
                            var lambdaCompiled = lambda.Compile();
                            // Compiling and invoking the lambda evaluates all operands at once.
                            // These are constants already captured while the tree was built.
                            itemvalue.Value = lambdaCompiled();
                        // A double NaN prints as "NaN", so this test replaces results such as 0 /
                        // 0 with 0 while leaving the status Good.
                        if (itemvalue.Value != null && itemvalue.Value.ToString() == "NaN")
                           {
                              itemvalue.Value = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                        // Any failure during build or run is caught here, including a null
                        // sub-expression rejected by an Expression factory, a
                        // NotSupportedException from a base lookup, or a failed conversion. The
                        // item is then returned with Bad status and no computed value.
                        Log.ErrorException("RTSACPCommand :: RunExpression : Error occurred in Build or Run Expression :", ex);
                        itemvalue.StatusCode = (StatusCode)StatusCode.Bad.Code;
                        }
                #endregion
                return itemvalue;
            }
            return null;
        }
        /// <summary>
        /// Method to create And Expression definition
        /// </summary>
        /// <param name="andExprDefinition"></param>
        /// <returns></returns>
        protected Expression CreateAndExpression(AndExprDefinition andExprDefinition)
        {
            Expression expr = null;
            if (!IsValidExpression(andExprDefinition))
            {
                return expr;
            }
            // Expression.And on bool operands is a logical AND that evaluates both sides, with no
            // short-circuit. For bit results true and false it gives false, and further children
            // are folded in from the left.
            expr = Expression.And(BuildExpression(andExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(andExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (andExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < andExprDefinition.Children.Count; count++)
                {
                    expr = Expression.And(expr, BuildExpression(andExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// Method to create Or Expression definition
        /// </summary>
        /// <param name="orExprDefinition"></param>
        /// <returns></returns>
        protected Expression CreateOrExpression(OrExprDefinition orExprDefinition)
        {
            Expression expr = null;
            if (!IsValidExpression(orExprDefinition))
            {
                return expr;
            }
            // Logical OR on bool operands, which also evaluates every side. Children false, false
            // and true give (false | false) | true = true.
            expr = Expression.Or(BuildExpression(orExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(orExprDefinition.Children.ElementAtOrDefault(1) as ExpressionDefinition));
            if (orExprDefinition.Children.Count > 2)
            {
                for (int count = 2; count < orExprDefinition.Children.Count; count++)
                {
                    expr = Expression.Or(expr, BuildExpression(orExprDefinition.Children.ElementAtOrDefault(count) as ExpressionDefinition));
                }
            }
            return expr;
        }
        /// <summary>
        /// Method to create Not Expression 
        /// </summary>
        /// <param name="notExprDefinition"></param>
        /// <returns></returns>
        protected Expression CreateNotExpression(NotExprDefinition notExprDefinition)
        {
            if (notExprDefinition.Children.Count < 1)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateNotExpression : Expression Definition {0} has only one parameter", notExprDefinition.Name));
            }
            // Negates the first child only. On a bool it is a logical NOT, so a bit value of true
            // becomes false.
            return Expression.Not(BuildExpression(notExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }
        /// <summary>
        /// Method to create Bit Equal Expression
        /// </summary>
        /// <param name="bitEqualExprn"></param>
        /// <returns></returns>
        protected Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        { 
            bool bitValue = false;
            Expression expression = null;
           
            // The bit's current value is read through GetBitValue, first from the reply parameters
            // and then from the stored read results.
            bitValue = GetBitValue(bitEqualExprn);
            // Without a precondition, the node is simply the bit's own value.
            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(bitValue);
            }
            // With a precondition, the node is true only when the bit matches it. For example, bit
            // true with precondition "false" gives false, and bit false with precondition "false"
            // gives true. The precondition is read by Convert.ToBoolean, so a string must be
            // "true" or "false".
            expression = Expression.Equal(Expression.Constant(bitValue), Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            return expression;
            }
             /// <summary>
        /// method to test expression definition value
        /// </summary>
        /// <param name="testExprn"></param>
        /// <returns></returns>
        
        private Expression CreateTestExpression(TestExpressionDefinition testExprn)
        {
            if (testExprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateTestExpression : Expression definition {0} is null", testExprn.Name));
            }
            // Test, True and False nodes are thin wrappers. Each builds only its first child, and
            // any further children are ignored.
            return BuildExpression(testExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }
        /// <summary>
        /// method to selct the true expression definition 
        /// </summary>
        /// <param name="trueExprn"></param>
        /// <returns></returns>                           
        private Expression CreateTrueExpression(TrueExpresionDefinition trueExprn)
        {
            if (trueExprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateTrueExpression : Expression definition {0} is null", trueExprn.Name));
            }
            return BuildExpression(trueExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }
        /// <summary>
        /// to selct the false expression definition
        /// </summary>
        /// <param name="falsexprn"></param>
        /// <returns></returns>
        private Expression CreateFalseExpression(FalseExpressionDefinition falsexprn)
        {
            if (falsexprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateFalseExpression : Expression definition {0} is null", falsexprn.Name));
            }
            return BuildExpression(falsexprn.Children.ElementAtOrDefault(0) as ExpressionDefinition);
        }
        /// <summary>
        ///  method to create conditional expression defintion
        /// </summary>
        /// <param name="conditionalExprn"></param>
        /// <returns></returns>        
        private Expression CreateConditionalExpression(ConditionalExpressionDefinition conditionalExprn)
        {
            // Children are sorted by type, not by position, so Test, True and False may appear in
            // any order. If one type occurs twice, the later child wins.
            ExpressionDefinition testExpression = null; ExpressionDefinition trueExpression = null; ExpressionDefinition falseExpression = null;
            if (conditionalExprn.Children.Count < 0)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateConditionalExpression : Expression Definition {0} is null", conditionalExprn.Name));
            }
            foreach (ExpressionDefinition ExpressionDefinition in conditionalExprn.Children)
            {
                if (ExpressionDefinition is TestExpressionDefinition)
                {
                    testExpression = ExpressionDefinition;
                }
                else if (ExpressionDefinition is TrueExpresionDefinition)
                {
                    trueExpression = ExpressionDefinition;
                }
                else if (ExpressionDefinition is FalseExpressionDefinition)
                {
                    falseExpression = ExpressionDefinition;
                }
            }
            if ((testExpression == null) || (trueExpression == null) || (falseExpression == null))
            {
                Log.Error("RTSACPCommand :: CreateConditionalExpression : testExpression or trueExpression or falseExpression is null");
            }
            // Expression.Condition requires a bool test and two branches of the same type. Numeric
            // branches are doubles, so a mix of a numeric branch and a bool branch throws, and
            // RunExpression reports Bad.
            return Expression.Condition(BuildExpression(testExpression), BuildExpression(trueExpression), BuildExpression(falseExpression));
        }
        /// <summary>
        /// method to create variable read status expression defintion
        /// </summary>
        /// <param name="statusExprn"></param>
        /// <returns></returns>
        private Expression CreateVariableStatusExpression(VariableReadStatusExpressionDefinition statusExprn)
        {
            // Relies on GetVaribleReadStatus, which a derived command must override to provide a
            // read status.
            object statusValue = GetVaribleReadStatus(statusExprn);
            if (statusValue == null)
            {
                Log.Error(string.Format("RTSACPCommand :: CreateVariableStatusExpression : ComparisionExpressionDefinition {0} value is null", statusExprn.Number.ToString()));
            }
            // Compares the status and the configured value as strings. A status of 0 matches a
            // configured Status only if it also converts to "0".
            return Expression.Equal(Expression.Constant(Convert.ToString(statusValue)),
                   Expression.Constant(Convert.ToString(statusExprn.Status)));
        }
        /// <summary>
        /// method to read variable status; not supported by the base command.
        /// </summary>
        /// <param name="operandExprn"></param>
        /// <returns></returns>
        public virtual uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition operandExprn)
        {
            // Derived commands that support variable read status expressions override this. In the
            // base class the exception stops evaluation, and RunExpression turns it into a Bad
            // result.
            throw new NotSupportedException();
        }
        /// <summary>
        /// method to get bit value
        /// </summary>
        /// <param name="bitExprn"></param>
        /// <returns></returns>

        protected virtual bool  GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            // Bits are looked up by name, first among the reply parameters and then among the
            // values set by SetReadResult, which must have been called before any bit is missing
            // from the replies.
            bool bitValue = false;
            // A reply parameter with a value takes precedence over a stored read result that has
            // the same name.
            IParameter parameter = _Responses.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
            if (parameter == null || parameter.Value == null)
            {
                // The fallback scans the collection stored by SetReadResult for a result with the
                // bit's name.
                ItemValueResult itemvalue = _ItemResultCollection.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
                if (itemvalue == null || itemvalue.Value == null)
                {
                    Log.Error(string.Format("RTSACPCommand :: GetBitValue : Failed to get the parameter value {0} ", bitExprn.Name));
                }
                // The value is parsed by bool.TryParse from its string form, so only "True" or
                // "False" in any letter case counts. Anything else, such as "1", leaves the bit
                // false.
                if (itemvalue != null)
                { bool.TryParse(itemvalue.Value.ToString(), out bitValue);
                    return bitValue; 
                }
            }
            else
            {
                // The same parse rule applies to a reply value. A Boolean true prints as "True"
                // and parses back to true.
                bool.TryParse(parameter.Value.ToString(), out bitValue);
                return bitValue;
            }      
            // Reached when neither source has the name, so an unknown bit is treated as false
            // after the error is logged.
            return bitValue;
            }
        

        #region run Expression Evaluations
        /// <summary>
        /// get extensionreply from commanddefinition
        /// </summary>
        /// <param name="paramName"></param>
        /// <returns></returns>
        private ExpressionDefinition GetExpressionFromExtensionReply(string paramName)
        {
            // Searches the command definition's direct children in order. Only the first
            // Transaction that contains an ExtensionReply is ever looked at.
            foreach (IConfigurationElement definition in this._RTSACPCommandDefinition.Children)
            {
                // The CommandStatus child is skipped explicitly. Any child not named Transaction
                // is passed over as well.
                if (definition.Name.Equals("CommandStatus"))
                {
                    continue;
                }
                else if (definition.Name.Equals("Transaction") && definition.ContainsElement("ExtensionReply"))
                {
                   // There may be several children named ExtensionReply, and only the first one is
                   // used.
                   IConfigurationElement extensionReplyElement = definition.Children.Where(p => p.Name.Equals("ExtensionReply")).FirstOrDefault();
                    if (extensionReplyElement == null || extensionReplyElement.Children == null || extensionReplyElement.Children.Count <= 0)
                    {
                        Log.Error(string.Format("RTSACPCommand :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children does not exist",paramName));
                    }
                    // The parameter must be an RTSACPParamDefinition named paramName. If it is not
                    // in this first ExtensionReply, null is returned without checking later
                    // transactions.
                    RTSACPParamDefinition parameterDefinition = extensionReplyElement.Children.Where(exParam => exParam.Name.Equals(paramName)).FirstOrDefault() as RTSACPParamDefinition;
                    if (parameterDefinition == null)
                    {
                        Log.Error(string.Format("RTSACPCommand :: GetExpressionFromExtensionReply : Expression Definition {0} is null or children is empty", paramName));
                        return null;
                    }
                   
                    // As in GetDependyParameterNameCollection, only the parameter's first child is
                    // the expression root. Something other than an ExpressionDefinition gives
                    // null, and RunExpression then returns null.
                    ExpressionDefinition operatorDefinition = parameterDefinition.Children.FirstOrDefault() as ExpressionDefinition;
                    return operatorDefinition;
                }
            }

            return null;
        }
        #endregion
        #region absexpression 
        /// <summary>
        /// method to convert inpur object value into absolute value.
        /// </summary>
        /// <param name="absExprDefinition"></param>
        /// <returns></returns>
        private Expression CreateAbsExpression(AbsExprDefinition absExprDefinition)
        {
            // Abs takes a single operand. More than one child throws here, and RunExpression
            // catches that and marks the item Bad.
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception(string.Format("ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {0}, must have atmost one parameter", absExprDefinition.Name));
            }
            // Builds the operand tree once. The same tree is both evaluated below and returned,
            // possibly negated.
            var expr = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as ExpressionDefinition);
            var exprdata = Expression.Convert(expr, typeof(object));
            var lambda = Expression.Lambda<Func<object>>(exprdata);
            var compiledExpression = lambda.Compile();
            // The operand is compiled and run during the build to learn its sign. This works
            // because its values are constants captured from the current replies.
            var value = compiledExpression();
            // A negative value is multiplied by -1, converted to the operand's own type so the
            // types line up. An operand of -4.5 becomes -4.5 * -1.0 = 4.5, while 4.5 or 0 is
            // returned unchanged.
            if (Convert.ToDouble(value) < 0)
            {
                Expression negativeNum = Expression.Constant(-1);
                expr = Expression.Multiply(expr, Expression.Convert(negativeNum, expr.Type));
            }
            return expr;
        }
        #endregion

        /// <summary>
        /// Override the dispose method
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            // Managed objects are released only on an explicit dispose. Each reference is nulled
            // after disposal so that a second Dispose call skips it.
            if (isDisposable)
            {
                // The command disposes the configuration, status element, definition, data source
                // and channel it holds, so callers must not go on using instances they passed in
                // after disposing the command.
                if (_RTSACPDeviceConfiguration != null)
                {
                    _RTSACPDeviceConfiguration.Dispose();
                    _RTSACPDeviceConfiguration = null;
                }

                if (_CommandStatus != null)
                {
                    _CommandStatus.Dispose();
                    _CommandStatus = null;
                }

                if (_RTSACPCommandDefinition != null)
                {
                    _RTSACPCommandDefinition.Dispose();
                    _RTSACPCommandDefinition = null;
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


                // The operation context is only dropped, not disposed.
                if (_Context != null)
                {
                    _Context = null;
                }

                if (_ItemResultCollection != null)
                {
                    // The read results are cleared before disposal, so anything still holding the
                    // same collection sees it empty.
                    _ItemResultCollection.Clear();
                    _ItemResultCollection.Dispose();
                    _ItemResultCollection = null;

                }
            }
            // The base disposal runs last, after this class has released its own objects.
            base.Dispose(isDisposable);
        }
    }
    #endregion
}
