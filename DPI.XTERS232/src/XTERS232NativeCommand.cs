/*
 * Turns a command definition taken from configuration into request and reply parameter lists, and
 * computes derived reply values from expression trees. The constructors store the data source,
 * definition, device configuration and channel, and Initialize parses the definition's number into
 * CommandNumber. GetTransactionCollection picks out the transactions, and GetReplyParameters and
 * GetRequestParameters map each transaction's Reply or Request children onto Core.Parameter
 * objects. GetDependyParameterNameCollection loads the reply parameters into _Responses and lists
 * the names that an ExtensionReply expression needs but the reply lacks. SetReadResult stores
 * values read for those names. RunExpression then builds the tree through BuildExpression and
 * compiles and runs it, with leaves reading _Responses first and the stored results second.
 */
using System;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Network;

namespace SOLRELIO.XTERS232 
{
	public abstract partial class XTERS232NativeCommand : Command
    {

        #region Private Data Members
        /// <summary>
        /// The _Command Number
        /// </summary>
        protected ushort _CommandNumber;
        #endregion
        #region Properties
        /// <summary>
        /// Gets or sets the command number.
        /// </summary>
        /// <value>
        /// The command number.
        /// </value>
        public ushort CommandNumber
        {
            get
            {
                return _CommandNumber;
            }
            set
            {
                // Initialize overwrites this field from the definition, so a value set here before
                // Initialize is replaced.
                _CommandNumber = value;
            }
        }
        #endregion
        #region Protected Data Members
        /// <summary>
        /// Channel
        /// </summary>
        protected IChannel _Channel = null;
        /// <summary>
        /// XTERS232Configuration
        /// </summary>
        protected IXTERS232DeviceConfiguration _XTERS232DeviceConfiguration = null;
        /// <summary>
        /// Command Status Tag
        /// </summary>
        protected ConfigurationElement _CommandStatus = null;
        /// <summary>
        /// Command definition
        /// </summary>
        protected XTERS232CommandDefinition _XTERS232CommandDefinition = null;
        /// <summary>
        /// XTERS232DataSource
        /// </summary>
        protected XTERS232DataSource _XTERS232DataSource = null;
        /// <summary>
        /// _Context
        /// </summary>
        protected SOLRELIO.Common.OperationContext _Context = null;
        /// <summary>
        /// ItemResultCollection
        /// </summary>
        protected SOLRELIO.Data.ItemValueResultCollection _ItemResultCollection = null;
        #endregion
        #region Constructor
        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="dataSource"></param>
        public XTERS232NativeCommand(SOLRELIO.Network.IDataSource dataSource)
        {
            // The as cast does not throw; it leaves _XTERS232DataSource null when the given source
            // is some other IDataSource implementation.
            _XTERS232DataSource = dataSource as XTERS232DataSource;
        }

        /// <summary>
        ///  Constructor
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="commandDefinition"></param>
        /// <param name="XTERS232Configuration"></param>
        /// <param name="channel"></param>
        public XTERS232NativeCommand(SOLRELIO.Network.IDataSource dataSource, XTERS232CommandDefinition commandDefinition, IXTERS232DeviceConfiguration XTERS232Configuration, SOLRELIO.Network.IChannel channel)
            : this(dataSource)
        {
            // Dispose later disposes the channel, configuration and definition stored here, along
            // with the data source, so this command takes ownership of them.
            _Channel = channel;
            _XTERS232DeviceConfiguration = XTERS232Configuration;
            _XTERS232CommandDefinition = commandDefinition;
        }

        #endregion
        #region Public Functions
        /// <summary>
        /// Write 
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToWrite"></param>
        /// <param name="results"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public abstract SOLRELIO.Common.StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValueCollection itemsToWrite,
            out SOLRELIO.Data.ItemResultCollection results, out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Read
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemsToRead"></param>
        /// <param name="values"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public abstract SOLRELIO.Common.StatusCode Read(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemCollection itemsToRead, out SOLRELIO.Data.ItemValueResultCollection values,
            out SOLRELIO.Common.DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Single-item form of Write: one value in, with one result and one diagnostic returned
        /// through out parameters.
        /// </summary>
        public abstract SOLRELIO.Common.StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValue itemsToWrite,
                     out SOLRELIO.Data.ItemResult results, out SOLRELIO.Common.DiagnosticInfo diagnosticInfo);
        public virtual bool Initialize()
        {
            // Returns false when no definition was supplied, which is the case after the
            // single-argument constructor, and leaves _CommandNumber untouched.
            bool isCommandNumber = false;
            if (_XTERS232CommandDefinition == null)
            {
                Log.Error("XTERS232Command :: Initialize : Command Definition is null, failed to initialize");
                return isCommandNumber;
            }

            // Number is formatted as text and parsed as ushort, so only whole values from 0 to
            // 65535 pass. For example, 42 gives CommandNumber 42. For 70000 or -1, TryParse fails
            // and writes 0 into _CommandNumber, and the method returns false.
            isCommandNumber = ushort.TryParse(_XTERS232CommandDefinition.Number.ToString(), out _CommandNumber);
            if (!isCommandNumber)
            {
                Log.Error("XTERS232Command :: Initialize : Unable to parse the command number, returning false");
            }
            return isCommandNumber;
        }

        /// <summary>
        /// Gets the Response Parameter Collection
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public Core.ResponseParameterCollection GetReplyParameters(ConfigurationElement transaction)
        {
            // A new collection is made on each call, so callers never share one. A null
            // transaction gets it back empty.
            var responseParameterCollection = new Core.ResponseParameterCollection();
            if (transaction == null)
            {
                Log.Error("XTERS232Command :: GetReplyParameters : Failed to get reply parameters , Transaction Element is Null");
                return responseParameterCollection;
            }

            // The local is passed by ref. If GetParameterCollection meets a child that is not an
            // XTERS232ParamDefinition, it sets this variable to null and the method returns null
            // instead of a partial list. A transaction without a Reply element returns the empty
            // collection.
            GetParameterCollection(transaction, "Reply", ref responseParameterCollection);
            return responseParameterCollection;
        }

        /// <summary>
        /// Sets the Read Response Parameter Collection
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        private Core.ResponseParameterCollection GetParameterCollection(ConfigurationElement transaction,string mode, ref Core.ResponseParameterCollection parameterCollection)
        {
            // mode names the child element to read; within this file only Reply is passed.
            IConfigurationElement replytag = transaction.GetElement(mode);
            if (replytag == null)
            {
                Log.Error($"XTERS232Command :: GetParameterCollection : Failed to get parameter collection, reply tag is not part of transaction {transaction.Name}.");
                return parameterCollection;
            }

            // GetElement yields the interface, but the children loop needs the concrete
            // ConfigurationElement, so any other implementation is treated like a missing tag.
            var ReplyTag = replytag as ConfigurationElement;
            if (ReplyTag == null)
            {
                Log.Error($"XTERS232Command :: GetParameterCollection : Failed to get Reply parameters for transaction {transaction.Name}, Reply tag is Null");
                return parameterCollection;
            }

            // Parameters are added in configuration order, and null children are skipped.
            foreach (ConfigurationElement parameterElement in ReplyTag.Children)
            {
                if (parameterElement == null)
                {
                    continue;
                }

                // A single child of the wrong type discards the whole list. The list is cleared,
                // the caller's reference is nulled and the loop stops, so no caller sees a partial
                // reply layout.
                if (!(parameterElement is XTERS232ParamDefinition xt232ParamDefinition))
                {
                    Log.Error($"XTERS232Command :: GetParameterCollection : Parameter definition {parameterElement.Name} is not XTERS232 parameter definition.");
                    parameterCollection.Clear();
                    parameterCollection = null;
                    break;

                }

                parameterCollection.Add(AddParameter(xt232ParamDefinition));

            }

            return parameterCollection;
        }

        /// <summary>
        /// Gets the XTERS232 Parameter
        /// </summary>
        /// <param name="parameterDefinition"></param>
        /// <returns></returns>
        private Core.IParameter AddParameter(XTERS232ParamDefinition parameterDefinition)
        {
            // Name, data type and length go through the constructor. Index, value, position, the
            // constant flag, bit position and process item name are copied by initializer, so each
            // Core.Parameter mirrors its definition field for field.
            return new Core.Parameter(parameterDefinition.Name, parameterDefinition.DataType, parameterDefinition.Length)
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
        /// Gets the Request Parameter Collection
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        protected Core.RequestParameterCollection GetRequestParameters(ConfigurationElement transaction)
        {
            // Unlike the reply path, each early exit here returns the empty collection without
            // writing to the log.
            var requestParameterCollection = new Core.RequestParameterCollection();

            if (transaction == null)
            {
                return requestParameterCollection;
            }

            IConfigurationElement requesttag = transaction.GetElement("Request");
            if (requesttag == null)
            {
                return requestParameterCollection;
            }

            var RequestTag = transaction.GetElement("Request") as ConfigurationElement;
            if (RequestTag == null)
            {
                return requestParameterCollection;
            }

            // Children become parameters in configuration order, and null entries are skipped.
            foreach (ConfigurationElement parameterElement in RequestTag.Children)
            {
                if (parameterElement == null)
                {
                    continue;
                }

                // A non-parameter child clears and nulls the local, so the method returns null.
                // Callers must tell null, meaning a bad layout, apart from empty, meaning no
                // Request.
                if (!(parameterElement is XTERS232ParamDefinition parameterDefinition))
                {
                    requestParameterCollection.Clear();
                    requestParameterCollection = null;
                    break;
                }

                // Uses the same field mapping as AddParameter.
                var parameter = new Core.Parameter(parameterDefinition.Name,
                                                       parameterDefinition.DataType,
                                                              parameterDefinition.Length)
                {
                    Index = parameterDefinition.Index,
                    Value = parameterDefinition.Value,
                    Position = parameterDefinition.Position,
                    IsConstantParam = parameterDefinition.IsConstantParam,
                    BitPosition = parameterDefinition.BitPosition,
                    ProcessItemName = parameterDefinition.ProcessItemName
                };

                requestParameterCollection.Add(parameter);

            }

            return requestParameterCollection;
        }

        /// <summary>
        /// Get dependency parameter names from response expression
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public Data.ItemCollection GetDependyParameterNameCollection(string parameterName)
        {
            // This collection is returned. The names found in each nested expression below are
            // merged into it, across all transactions.
            Data.ItemCollection parameterCollection = new Data.ItemCollection();
            // Only transactions that hold a Reply or a Request are visited. Each one must also
            // have an ExtensionReply containing parameterName; otherwise the whole method returns
            // null, even if earlier transactions already produced names.
            var transactionCollection = GetTransactionCollection();
            var dependencyParameterNameCollection = new Data.ItemCollection();
            foreach (ConfigurationElement transactionElement in transactionCollection)
            {
                if (transactionElement == null)
                {
                    continue;
                }
                IConfigurationElement tag = transactionElement.GetElement("ExtensionReply");
                if (tag == null)
                {
                    return null;
                }

                var extensionTag = tag as ConfigurationElement;

                if (extensionTag == null)
                {
                    return null;
                }

                // _Responses is replaced with this transaction's reply parameters. The leaf checks
                // below and the later GetValue and GetBitValue calls read it, so after the loop it
                // holds the last transaction's replies. A bad reply layout makes it null.
                _Responses = GetReplyParameters(transactionElement);
                // Find Parameter and create expression for that parameter
                var parameter = extensionTag.Children.Where(d => d.Name == parameterName).FirstOrDefault();

                if (parameter == null)
                {
                    return null;
                }

                // The first child of the named ExtensionReply entry is the root expression. Names
                // are gathered from the root's children, never from the root itself.
                var expression = parameter.Children.FirstOrDefault() as Definitions.ExpressionDefinition;
                var expressionCount = expression.Children.Count;

                if (expressionCount < 0)
                {
                    return null;
                }

                // Only the root's direct children are visited here; deeper levels are reached
                // through GetDependencyParameters.
                foreach (Definitions.ExpressionDefinition expressionDefinition in expression.Children)
                {
                    // Bit, operand and AND nodes count as leaves: their own Name is listed when no
                    // reply parameter carries it, and an AND node's children are not searched. For
                    // example, root children Operand A (present in the reply) and Operand B
                    // (absent) give just B.
                    if (expressionDefinition is Definitions.BitEqualExpressionDefinition || expressionDefinition is Definitions.OperandExpressionDefinition || expressionDefinition is Definitions.AndExprDefinition)
                    {
                        if (_Responses.Where(p => p.Name == expressionDefinition.Name).FirstOrDefault() == null)
                        {
                            parameterCollection.Add(new Data.Item { Name = expressionDefinition.Name });
                        }
                        continue;
                    }
                    // The nested result is computed here, tested for emptiness and merged below.
                    dependencyParameterNameCollection = GetDependencyParameters(expressionDefinition);
                    if (expressionDefinition.Children.Count < 0)
                    {
                        Log.Info($"XTERS232Command :: GetDependyParameterNameCollection : Expression Definition {expressionDefinition.Name} is null or children is empty");
                    }
                    // A null or empty nested result is logged and the loop moves on to the next
                    // child; it does not abort the search.
                    if (dependencyParameterNameCollection == null || dependencyParameterNameCollection.Count <= 0)
                    {
                        Log.Info("XTERS232Command :: GetDependyParameterNameCollection : No dependency parameters were defined");
                        continue;
                    }

                    // The nested names are added to those collected so far.
                    foreach (Data.Item dependencyItem in dependencyParameterNameCollection)
                    {
                        // Names are appended in walk order without a duplicate check, so a name
                        // used in two branches appears twice.
                        parameterCollection.Add(dependencyItem);
                    }
                }
            }

            return parameterCollection;
        }
        /// <summary>
        /// Walks the children of an expression. Leaf names (bit, operand, AND) not found in
        /// _Responses are collected, and the names found under each non-leaf child are added to
        /// them. Requires _Responses to have been set.
        /// </summary>
        private Data.ItemCollection GetDependencyParameters(Definitions.ExpressionDefinition expression)
        {
            // Worked case: Add(Operand X, Multiply(Operand Y, Constant 2)) with neither X nor Y in
            // _Responses gives X, then Y. The walk is depth-first in child order, and a child with
            // no children of its own adds nothing.
            var parameterCollection = new Data.ItemCollection();
            foreach (Definitions.ExpressionDefinition expressionDefinition in expression.Children)
            {
                if (expressionDefinition is Definitions.BitEqualExpressionDefinition || expressionDefinition is Definitions.OperandExpressionDefinition || expressionDefinition is Definitions.AndExprDefinition)
                {
                    if (_Responses.Where(p => p.Name == expressionDefinition.Name).FirstOrDefault() == null)
                    {
                        parameterCollection.Add(new Data.Item { Name = expressionDefinition.Name });
                    }
                    continue;
                }
                if (expression.Children.Count < 0)
                {
                    Log.Info($"XTERS232Command :: GetDependencyParameters : Expression definition {expression.Name} does not have children available");
                    continue;
                }
                // Each non-leaf child is searched with the same rules, and its names are appended
                // after those found so far at this level.
                foreach (Data.Item dependencyItem in GetDependencyParameters(expressionDefinition))
                {
                    parameterCollection.Add(dependencyItem);
                }
            }
            return parameterCollection;
        }

        /// <summary>
        /// Sets the result of Dependy Read commands
        /// </summary>
        /// <param name="XTERS232Resultcollection"></param>
        /// <param name="readDiagInfoCollection"></param>
        public virtual void SetReadResult(Data.ItemValueResultCollection XTERS232Resultcollection, Common.DiagnosticInfoCollection readDiagInfoCollection)
        {
            // GetBitValue falls back to these values when a bit is missing from the reply. Dispose
            // clears and disposes this collection, so the caller hands it over.
            _ItemResultCollection = XTERS232Resultcollection;
        }

        /// <summary>
        /// Gets the transaction collection from the current command
        /// </summary>
        /// <returns></returns>
        protected ConfigurationElementCollection GetTransactionCollection()
        {
            // A null definition is logged and gives an empty collection, never null.
            var transactionCollection = new ConfigurationElementCollection();

            if (_XTERS232CommandDefinition == null)
            {
                Log.Error("XTERS232Command :: GetTransactionCollection : Failed to get transaction collection. XTERS232 Command tag is Null");
                return transactionCollection;
            }

            foreach (IConfigurationElement transaction in _XTERS232CommandDefinition.Children)
            {
                if (transaction == null)
                {
                    continue;
                }

                // Children of another IConfigurationElement type are logged and skipped rather
                // than ending the scan.
                var transactionElement = transaction as ConfigurationElement;
                if (transactionElement == null)
                {
                    Log.Error($"XTERS232Command :: GetTransactionCollection : Failed to typecast transaction element {transaction.Name} to configuration element definition , transactionElement defintion is Null");
                    continue;
                }
                // Only children that hold a Reply or a Request are kept, in definition order.
                // Later lookups such as GetDependyParameterNameCollection see only these.
                if (!transactionElement.ContainsElement("Reply") && !transactionElement.ContainsElement("Request"))
                {
                    continue;
                }

                transactionCollection.Add(transactionElement);
            }

            return transactionCollection;
        }

        /// <summary>
        /// Executes the XTERS232 command
        /// </summary>
        /// <returns></returns>
        protected virtual Common.StatusCode ExecuteCommand()
        {
            // The base version exchanges nothing and reports Good. It is virtual, so a subclass
            // can replace it.
            var statusCode = Common.StatusCode.Good;
            return statusCode;
        }

        /// <summary>
        /// Determines whether [is response status good] [the specified response].
        /// </summary>
        /// <param name="response">The response.</param>
        /// <returns>
        ///   <c>true</c> if [is response status good] [the specified response]; otherwise, <c>false</c>.
        /// </returns>
        protected bool IsResponseStatusGood(byte response)
        {
            Util.Guard.ArgumentNotNull(response, "response");
            bool good = false;
            good = true;
            return good;
        }

        /// <summary>
        /// Checks if the expression is valid based on the number of child elements, which is atleast two
        /// </summary>
        /// <param name="expressionDefinition">Expression definition to evaluate</param>
        /// <returns></returns>
        protected bool IsValidExpression(Definitions.ExpressionDefinition expressionDefinition)
        {
            // This is the shared guard for the binary builders (arithmetic, comparisons, AND, OR).
            // With fewer than two children it logs and returns false, and the builder then returns
            // a null expression.
            if (expressionDefinition.Children.Count < 2)
            {
                Log.Error($"XTERS232Command :: IsValidExpression : ExpressionDefinition {expressionDefinition.Name}, should have atleast two parameters");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates addition expression
        /// </summary>
        /// <param name="addExprDefinition"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateAddExpression(Definitions.AddExprDefinition addExprDefinition)
        {
            // Children are combined as a left fold in order: 2, 3, 4 gives (2 + 3) + 4 = 9.
            // Operand and constant leaves are doubles, so the node adds doubles.
            System.Linq.Expressions.Expression addExpression = null;

            if (!IsValidExpression(addExprDefinition))
            {
                return addExpression;
            }

            // A child that is not an ExpressionDefinition, or whose type BuildExpression does not
            // know, becomes null here. Expression.Add then throws, and RunExpression reports Bad.
            addExpression = System.Linq.Expressions.Expression.Add(
                                                                 BuildExpression(addExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                                 BuildExpression(addExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            // Children beyond the second are folded in one at a time onto the running node.
            if (addExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < addExprDefinition.Children.Count; i++)
                {
                    addExpression = System.Linq.Expressions.Expression.Add(addExpression,
                         BuildExpression(addExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return addExpression;
        }

        /// <summary>
        /// Creates Subtract Expression
        /// </summary>
        /// <param name="subtractExprDefinition"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateSubtractExpression(Definitions.SubtractExprDefinition subtractExprDefinition)
        {
            // The left fold makes order matter: 10, 3, 2 gives (10 - 3) - 2 = 5, not 10 - (3 - 2)
            // = 9.
            System.Linq.Expressions.Expression subtractExpression = null;

            if (!IsValidExpression(subtractExprDefinition))
            {
                return subtractExpression;
            }

            subtractExpression = System.Linq.Expressions.Expression.Subtract(
                                                                  BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                                  BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            if (subtractExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < subtractExprDefinition.Children.Count; i++)
                {
                    subtractExpression = System.Linq.Expressions.Expression.Subtract(subtractExpression,
                         BuildExpression(subtractExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return subtractExpression;
        }

        /// <summary>
        /// Creates Multiply Expression
        /// </summary>
        /// <param name="multiplyExprDefinition"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateMultiplyExpression(Definitions.MultiplyExprDefinition multiplyExprDefinition)
        {
            // Left fold over the children: 2, 3, 4 gives (2 * 3) * 4 = 24.
            System.Linq.Expressions.Expression multiplyExpression = null;

            if (!IsValidExpression(multiplyExprDefinition))
            {
                return multiplyExpression;
            }

            multiplyExpression = System.Linq.Expressions.Expression.Multiply(
                                                          BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                          BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            if (multiplyExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < multiplyExprDefinition.Children.Count; i++)
                {
                    multiplyExpression = System.Linq.Expressions.Expression.Multiply(multiplyExpression,
                         BuildExpression(multiplyExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return multiplyExpression;
        }

        /// <summary>
        /// Creates Divide Expression
        /// </summary>
        /// <param name="divideExprDefinition"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateDivideExpression(Definitions.DivideExprDefinition divideExprDefinition)
        {
            // Left fold: 100, 5, 2 gives (100 / 5) / 2 = 10. Because the operands are doubles,
            // dividing by zero gives infinity, or NaN for 0 / 0, instead of throwing;
            // RunExpression turns NaN into 0.
            System.Linq.Expressions.Expression divideExpression = null;

            if (!IsValidExpression(divideExprDefinition))
            {
                return divideExpression;
            }

            divideExpression = System.Linq.Expressions.Expression.Divide(
                                                                 BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                                 BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            if (divideExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < divideExprDefinition.Children.Count; i++)
                {
                    divideExpression = System.Linq.Expressions.Expression.Divide(divideExpression,
                         BuildExpression(divideExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return divideExpression;
        }

        /// <summary>
        /// Creates Operand Expression
        /// </summary>
        /// <param name="operandExpressionDefinition"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateOperandExpression(Definitions.OperandExpressionDefinition operandExpressionDefinition)
        {
            // The value comes from the reply parameter of the same name in _Responses, via the
            // overridable GetValue.
            var value = GetValue(operandExpressionDefinition);
            if (value == null)
            {
                Log.Error($"XTERS232Command :: CreateOperandExpression : OperandExpressionDefinition {operandExpressionDefinition.Number.ToString()} value is null");
            }

            double numberValue = Convert.ToDouble(value);

            return System.Linq.Expressions.Expression.Constant(numberValue);
        }

        /// <summary>
        /// Creates Constant Expression
        /// </summary>
        /// <param name="constantExprDefinition"></param>
        /// <returns></returns>
        protected virtual System.Linq.Expressions.Expression CreateConstantExpression(Definitions.ConstantExprDefinition constantExprDefinition)
        {
            // A null ConstantValue is only logged and then converts to 0.0, the same as a missing
            // operand.
            if (constantExprDefinition.ConstantValue == null)
            {
                Log.Error($"XTERS232Command :: CreateConstantExpression : CreateConstantExpression {constantExprDefinition.Name} value is null");
            }
            // Every constant is stored as a double so that it matches operand leaves inside
            // arithmetic and comparison nodes.
            double constantValue = Convert.ToDouble(constantExprDefinition.ConstantValue);

            return System.Linq.Expressions.Expression.Constant(constantValue);
        }

        /// <summary>
        /// Creates GreaterThan Expression
        /// </summary>
        /// <param name="greaterThanExprn"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateGreaterThanExpression(Definitions.GreaterThanExprDefinition greaterThanExprn)
        {
            // Unlike the arithmetic builders, this one returns null as soon as either of the first
            // two operands fails to build.
            System.Linq.Expressions.Expression greaterThanexpression = null;

            if (!IsValidExpression(greaterThanExprn))
                return greaterThanexpression;

            var firstExpr = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition);
            if (firstExpr == null)
                return null;

            var secondExpr = BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition);
            if (secondExpr == null)
                return null;

            // The comparison gives a bool node, so 7 > 5 is true; the result can serve as a Test
            // branch or as an AND or OR operand.
            greaterThanexpression = System.Linq.Expressions.Expression.GreaterThan(firstExpr, secondExpr);

            if (greaterThanExprn.Children.Count > 2)
            {
                for (int i = 2; i < greaterThanExprn.Children.Count; i++)
                {
                    greaterThanexpression = System.Linq.Expressions.Expression.GreaterThan(greaterThanexpression,
                         BuildExpression(greaterThanExprn.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));
                }
            }

            return greaterThanexpression;
        }

        /// <summary>
        /// Creates GreaterThanOrEqualTo Expression
        /// </summary>
        /// <param name="greaterThanorEqualtoExprDefinition"></param>
        /// <returns></returns>
        private System.Linq.Expressions.Expression CreateGreaterThanorEqualtoExprDefinition(Definitions.GreaterThanorEqualtoExprDefinition greaterThanorEqualtoExprDefinition)
        {
            // Built like the greater-than case but without the per-operand null checks: 5 >= 5
            // gives true and 4 >= 5 gives false.
            System.Linq.Expressions.Expression greaterThanOrEqualExpression = null;

            if (!IsValidExpression(greaterThanorEqualtoExprDefinition))
            {
                return greaterThanOrEqualExpression;
            }

            greaterThanOrEqualExpression = System.Linq.Expressions.Expression.GreaterThanOrEqual(
                                                                     BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                                     BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            if (greaterThanorEqualtoExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < greaterThanorEqualtoExprDefinition.Children.Count; i++)
                {
                    greaterThanOrEqualExpression = System.Linq.Expressions.Expression.GreaterThanOrEqual(greaterThanOrEqualExpression,
                         BuildExpression(greaterThanorEqualtoExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return greaterThanOrEqualExpression;
        }
        /// <summary>
        /// Builds expression based on definition
        /// </summary>
        /// <param name="expressionDefinition"></param>
        /// <returns></returns>
        protected System.Linq.Expressions.Expression BuildExpression(Definitions.ExpressionDefinition expressionDefinition)
        {
            // Dispatches on the runtime type of the definition, testing types in the order below;
            // the first match wins, which matters if one definition type derives from another.
            // Nested nodes recurse back through here.
            System.Linq.Expressions.Expression buildExpression = null;

            if (expressionDefinition is Definitions.OperandExpressionDefinition)
            {
                buildExpression = CreateOperandExpression(expressionDefinition as Definitions.OperandExpressionDefinition);
            }

            else if (expressionDefinition is Definitions.ConstantExprDefinition)
            {
                buildExpression = CreateConstantExpression(expressionDefinition as Definitions.ConstantExprDefinition);
            }

            else if (expressionDefinition is Definitions.AddExprDefinition)
            {
                buildExpression = CreateAddExpression(expressionDefinition as Definitions.AddExprDefinition);
            }

            else if (expressionDefinition is Definitions.SubtractExprDefinition)
            {
                buildExpression = CreateSubtractExpression(expressionDefinition as Definitions.SubtractExprDefinition);
            }

            else if (expressionDefinition is Definitions.MultiplyExprDefinition)
            {
                buildExpression = CreateMultiplyExpression(expressionDefinition as Definitions.MultiplyExprDefinition);
            }

            else if (expressionDefinition is Definitions.DivideExprDefinition)
            {
                buildExpression = CreateDivideExpression(expressionDefinition as Definitions.DivideExprDefinition);
            }

            else if (expressionDefinition is Definitions.GreaterThanExprDefinition)
            {
                buildExpression = CreateGreaterThanExpression(expressionDefinition as Definitions.GreaterThanExprDefinition);
            }

            else if (expressionDefinition is Definitions.GreaterThanorEqualtoExprDefinition)
            {
                buildExpression = CreateGreaterThanorEqualtoExprDefinition(expressionDefinition as Definitions.GreaterThanorEqualtoExprDefinition);
            }
            else if (expressionDefinition is Definitions.BitEqualExpressionDefinition)
            {
                buildExpression = CreateBitEqualExpression(expressionDefinition as Definitions.BitEqualExpressionDefinition);
            }
            else if (expressionDefinition is Definitions.AndExprDefinition)
            {
                buildExpression = CreateAndExpression(expressionDefinition as Definitions.AndExprDefinition);
            }
            else if (expressionDefinition is Definitions.OrExprDefinition)
            {
                buildExpression = CreateOrExpression(expressionDefinition as Definitions.OrExprDefinition);
            }
            else if (expressionDefinition is Definitions.NotExprDefinition)
            {
                buildExpression = CreateNotExpression(expressionDefinition as Definitions.NotExprDefinition);
            }
            else if (expressionDefinition is Definitions.ConditionalExpressionDefinition)
            {
                buildExpression = CreateConditionalExpression(expressionDefinition as Definitions.ConditionalExpressionDefinition);
            }
            else if (expressionDefinition is Definitions.TestExpressionDefinition)
            {
                buildExpression = CreateTestExpression(expressionDefinition as Definitions.TestExpressionDefinition);
            }
            else if (expressionDefinition is Definitions.TrueExpresionDefinition)
            {
                buildExpression = CreateTrueExpression(expressionDefinition as Definitions.TrueExpresionDefinition);
            }
            else if (expressionDefinition is Definitions.FalseExpressionDefinition)
            {
                buildExpression = CreateFalseExpression(expressionDefinition as Definitions.FalseExpressionDefinition);
            }
            else if (expressionDefinition is Definitions.VariableReadStatusExpressionDefinition)
            {
                buildExpression = CreateVariableStatusExpression(expressionDefinition as Definitions.VariableReadStatusExpressionDefinition);
            }
            else if (expressionDefinition is Definitions.AbsExprDefinition)
            {
                buildExpression = CreateAbsExpression(expressionDefinition as Definitions.AbsExprDefinition);
            }
            // A null input or an unlisted type returns null. A builder that hands this null to an
            // Expression factory makes the factory throw, which RunExpression reports as Bad.
            return buildExpression;
        }

        /// <summary>
        /// Gets Value
        /// </summary>
        /// <returns></returns>
        protected virtual object GetValue(Definitions.OperandExpressionDefinition operandExpressionDefinition)
        {
            // find the paramter value in the response collection whose name is same as operandExpressionDefinition name
            var param = _Responses.Where(I => I.Name == operandExpressionDefinition.Name).FirstOrDefault();
            // A missing parameter is only logged, and null is returned for it.
            if (param == null || param.Value == null)
            {
                Log.Error($"XTERS232Command :: GetValue : Failed to parameter value {operandExpressionDefinition.Name} ");
            }
            // If a name repeats in the reply, the first match supplies the value. _Responses must
            // already be set, or the Where call throws on a null source.
            return param?.Value;
        }

        /// <summary>
        /// Run Expression function based on name
        /// </summary>
        /// <param name="paramName">Name of Parameter</param>
        /// <returns></returns>
        public virtual Data.ItemValueResult RunExpression(string paramName)
        {
            // A missing expression, or a root with no children, returns null rather than a result,
            // so callers must handle null. Operand and bit leaves read _Responses, which must
            // already hold this command's reply values, as GetDependyParameterNameCollection
            // leaves it.
            Definitions.ExpressionDefinition expressionDefinition = GetExpressionFromExtensionReply(paramName);

            if (expressionDefinition == null || expressionDefinition.Children == null || expressionDefinition.Children.Count <= 0)
            {
                return null;
            }

            // The result starts as Good with a local timestamp. Only an exception turns it Bad, so
            // failed lookups that are merely logged leave it Good, with a 0 or false contribution
            // from that leaf.
            Data.ItemValueResult tempResult = new Data.ItemValueResult { Name = paramName, StatusCode = Common.StatusCode.Good.Code };
            tempResult.Timestamp = DateTime.Now;
            tempResult.TimestampSpecified = true;
            tempResult.QualitySpecified = false;
            try
            {

                System.Linq.Expressions.Expression expression = BuildExpression(expressionDefinition);
                // Boxing to object gives every tree, numeric or bool, the same return type, so one
                // Func<dynamic> can run any of them. A null tree makes Convert throw, and the
                // catch below handles it.
                expression = System.Linq.Expressions.Expression.Convert(expression, typeof(object));

                System.Linq.Expressions.Expression<Func<dynamic>> lambdaExpression = System.Linq.Expressions.Expression.Lambda<Func<dynamic>>(expression);

                // The tree is compiled on every call. Leaf values were captured as constants while
                // it was built, so each run reflects _Responses and the stored read results as
                // they were at that moment.
                Func<dynamic> compileExpression = lambdaExpression.Compile();
                tempResult.Value = compileExpression();
                // A NaN outcome, for example from 0 / 0 in a Divide node, is reported as 0.
                // Infinities and other values pass through unchanged.
                if (tempResult.Value != null && tempResult.Value.ToString() == "NaN")
                {
                    tempResult.Value = 0;
                }
            }

            catch (Exception ex)
            {
                // Any failure, from a missing child to an operand that cannot be parsed, is logged
                // and marked Bad, and Value is left unset.
                Log.ErrorException("XTERS232Command :: RunExpression : Error occurred in Build or Run Expression :", ex);
                tempResult.StatusCode = Common.StatusCode.Bad.Code;
            }
            return tempResult;
        }

        /// <summary>
        /// Creates And Expression
        /// </summary>
        /// <param name="andExprDefinition"></param>
        /// <returns></returns>
        protected System.Linq.Expressions.Expression CreateAndExpression(Definitions.AndExprDefinition andExprDefinition)
        {
            // With bool operands such as bit, comparison or status nodes, Expression.And is a
            // logical AND that evaluates both sides. More children fold as ((a & b) & c), so true,
            // true, false gives false.
            System.Linq.Expressions.Expression andExpression = null;

            if (!IsValidExpression(andExprDefinition))
            {
                return andExpression;
            }

            andExpression = System.Linq.Expressions.Expression.And(
                                                                 BuildExpression(andExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                                 BuildExpression(andExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            if (andExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < andExprDefinition.Children.Count; i++)
                {
                    andExpression = System.Linq.Expressions.Expression.And(andExpression,
                         BuildExpression(andExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return andExpression;
        }

        /// <summary>
        /// Creates Or Expression
        /// </summary>
        /// <param name="orExprDefinition"></param>
        /// <returns></returns>
        protected System.Linq.Expressions.Expression CreateOrExpression(Definitions.OrExprDefinition orExprDefinition)
        {
            // With bool operands Expression.Or is a logical OR that evaluates both sides: false,
            // false, true folds to (false | false) | true = true.
            System.Linq.Expressions.Expression orExpression = null;

            if (!IsValidExpression(orExprDefinition))
            {
                return orExpression;
            }

            orExpression = System.Linq.Expressions.Expression.Or(
                                                                 BuildExpression(orExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition),
                                                                 BuildExpression(orExprDefinition.Children.ElementAtOrDefault(1) as Definitions.ExpressionDefinition));
            if (orExprDefinition.Children.Count > 2)
            {
                for (int i = 2; i < orExprDefinition.Children.Count; i++)
                {
                    orExpression = System.Linq.Expressions.Expression.Or(orExpression,
                         BuildExpression(orExprDefinition.Children.ElementAtOrDefault(i) as Definitions.ExpressionDefinition));

                }
            }

            return orExpression;
        }

        /// <summary>
        /// Creates Not Expression
        /// </summary>
        /// <param name="notExprDefinition"></param>
        /// <returns></returns>
        protected System.Linq.Expressions.Expression CreateNotExpression(Definitions.NotExprDefinition notExprDefinition)
        {
            // Only the first child is used, and any extra children are ignored.
            if (notExprDefinition.Children.Count < 1)
            {
                Log.Error($"XTERS232Command :: CreateNotExpression : Expression Definition {notExprDefinition.Name} has only one parameter");
            }
            // With no child, BuildExpression(null) returns null, so Expression.Not throws and
            // RunExpression reports Bad.
            return System.Linq.Expressions.Expression.Not(BuildExpression(notExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition));
        }

        /// <summary>
        /// Creates Boolean Bit expression
        /// </summary>
        /// <param name="bitEqualExprn"></param>
        /// <returns></returns>
        protected System.Linq.Expressions.Expression CreateBitEqualExpression(Definitions.BitEqualExpressionDefinition bitEqualExprn)
        {
            // The bit's value is read first, from the reply or else from the stored read results.
            // Without a PreCondition, that value is the whole node.
            bool value = false;
            System.Linq.Expressions.Expression bitExpression = null;
            value = GetBitValue(bitEqualExprn);
            if (bitEqualExprn.PreCondition == null)
            {
                return System.Linq.Expressions.Expression.Constant(value);
            }
            // With a PreCondition the node tests the bit against it after Convert.ToBoolean. A set
            // bit with a PreCondition that converts to false gives false, and a clear bit with the
            // same PreCondition gives true.
            bitExpression = System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Constant(value), System.Linq.Expressions.Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            return bitExpression;
        }

        /// <summary>
        /// Creates Test Expression
        /// </summary>
        /// <param name="testExprn">TestCondition Expression Definition</param>
        /// <returns>System.Linq.Expressions.Expression</returns>
        private System.Linq.Expressions.Expression CreateTestExpression(Definitions.TestExpressionDefinition testExprn)
        {
            // Test, True and False nodes are wrappers: each builds only its first child, and
            // CreateConditionalExpression places them.
            if (testExprn.Children.Count < 0)
            {
                Log.Error($"XTERS232Command :: CreateTestExpression : Expression definition {testExprn.Name} is null");
            }
            // An empty wrapper yields null, which makes the Expression.Condition call that uses it
            // throw.
            return BuildExpression(testExprn.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition);
        }

        /// <summary>
        /// Creates True Expression
        /// </summary>
        /// <param name="trueExprn">True Condition Expression Definition</param>
        /// <returns>System.Linq.Expressions.Expression</returns>
        private System.Linq.Expressions.Expression CreateTrueExpression(Definitions.TrueExpresionDefinition trueExprn)
        {
            // Builds the branch taken when the test is true; any children after the first are
            // ignored.
            if (trueExprn.Children.Count < 0)
            {
                Log.Error($"XTERS232Command :: CreateTrueExpression : Expression definition {trueExprn.Name} is null");
            }
            return BuildExpression(trueExprn.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition);
        }

        /// <summary>
        /// Creates False Expression
        /// </summary>
        /// <param name="falsexprn">False Condition Expression Definition</param>
        /// <returns>System.Linq.Expressions.Expression</returns>
        private System.Linq.Expressions.Expression CreateFalseExpression(Definitions.FalseExpressionDefinition falsexprn)
        {
            // Builds the branch taken when the test is false; any children after the first are
            // ignored.
            if (falsexprn.Children.Count < 0)
            {
                Log.Error($"XTERS232Command :: CreateFalseExpression : Expression definition {falsexprn.Name} is null");
            }
            return BuildExpression(falsexprn.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition);
        }

        /// <summary>
        /// Creates Conditional Expression
        /// </summary>
        /// <param name="conditionalExprn">Conditional Expression Definition</param>
        /// <returns>System.Linq.Expressions.Expression</returns>
        private System.Linq.Expressions.Expression CreateConditionalExpression(Definitions.ConditionalExpressionDefinition conditionalExprn)
        {
            Definitions.ExpressionDefinition testExpression = null;
            Definitions.ExpressionDefinition trueExpression = null;
            Definitions.ExpressionDefinition falseExpression = null;

            if (conditionalExprn.Children.Count < 0)
            {
                Log.Error($"XTERS232Command :: CreateConditionalExpression : Expression Definition {conditionalExprn.Name} is null");
            }

            // Children are sorted by wrapper type. If two of one kind appear, the later one wins,
            // and children of other types are ignored.
            foreach (Definitions.ExpressionDefinition childDefinition in conditionalExprn.Children)
            {
                if (childDefinition is Definitions.TestExpressionDefinition)
                {
                    testExpression = childDefinition;
                }
                else if (childDefinition is Definitions.TrueExpresionDefinition)
                {
                    trueExpression = childDefinition;
                }
                else if (childDefinition is Definitions.FalseExpressionDefinition)
                {
                    falseExpression = childDefinition;
                }
            }

            // Missing branches are only logged. The null then reaches Expression.Condition, which
            // throws, and RunExpression reports Bad.
            if (testExpression == null || trueExpression == null || falseExpression == null)
            {
                Log.Error("XTERS232Command :: CreateConditionalExpression : testExpression or trueExpression or falseExpression is null");
            }

            // Expression.Condition needs a bool test and two branches of the same type. For
            // example, Test(Bit A), True(Constant 1), False(Constant 0) gives 1.0 when A is set
            // and 0.0 otherwise.
            return System.Linq.Expressions.Expression.Condition(BuildExpression(testExpression), BuildExpression(trueExpression), BuildExpression(falseExpression));

        }

        /// <summary>
        /// Create variableStatusExpression
        /// </summary>
        /// <param name="statusExprn">Read/WriteStatus Expression Definition</param>
        /// <returns>System.Linq.Expressions.Expression</returns>
        private System.Linq.Expressions.Expression CreateVariableStatusExpression(Definitions.VariableReadStatusExpressionDefinition statusExprn)
        {
            // The read status for this definition comes from GetVaribleReadStatus; a null result
            // is only logged.
            object returnStatusValue = GetVaribleReadStatus(statusExprn);
            if (returnStatusValue == null)
            {
                Log.Error($"XTERS232Command :: CreateVariableStatusExpression : ComparisionExpressionDefinition {statusExprn.Number.ToString()} value is null");
            }
            // Both sides are compared as strings, so the node is true only when their text forms
            // match exactly, including case.
            return System.Linq.Expressions.Expression.Equal(System.Linq.Expressions.Expression.Constant(Convert.ToString(returnStatusValue)), System.Linq.Expressions.Expression.Constant(Convert.ToString(statusExprn.Status)));
        }

        /// <summary>
        /// Get the bool value for the parameter
        /// </summary>
        /// <param name="bitExprn">Bit Expression Definition</param>
        /// <returns>bool</returns>
        protected virtual bool GetBitValue(Definitions.BitEqualExpressionDefinition bitExprn)
        {
            // Lookup order is the reply parameters in _Responses first, then the values stored by
            // SetReadResult. A name found in neither place is logged and gives false.
            bool returnValue = false;
            var param = _Responses.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
            if (param == null || param.Value == null)
            {
                // This fallback is reached only when the reply lacks the bit or its value, so
                // SetReadResult must have supplied _ItemResultCollection beforehand.
                var paramValue = _ItemResultCollection.Where(I => I.Name == bitExprn.Name).FirstOrDefault();
                if (paramValue == null || paramValue.Value == null)
                {
                    Log.Error($"XTERS232Command :: GetBitValue : Failed to get the parameter value {bitExprn.Name} ");
                }
                if (paramValue != null)
                {
                    // The text must parse as a bool: "True" or "true" give true, while "1" fails
                    // TryParse and gives false.
                    bool.TryParse(paramValue.Value.ToString(), out returnValue);
                    return returnValue;
                }

            }
            else
            {
                // The reply value takes priority; the same parsing rule applies, so a numeric 1 in
                // the reply reads as false.
                bool.TryParse(param.Value.ToString(), out returnValue);
                return returnValue;
            }
            return returnValue;

        }

        /// <summary>
        /// GetExpression from ExtensionReply based on Name
        /// </summary>
        /// <param name="paramName"> Expression Definition Name</param>
        /// <returns>Definitions.ExpressionDefinition</returns>
        private Definitions.ExpressionDefinition GetExpressionFromExtensionReply(string paramName)
        {
            // Scans the definition's children in order, skipping the element named CommandStatus.
            foreach (IConfigurationElement cfgElem in _XTERS232CommandDefinition.Children)
            {
                if (cfgElem.Name.Equals("CommandStatus"))
                {
                    continue;
                }

                // Only an element named Transaction that contains an ExtensionReply is considered.
                // The first such transaction settles the answer: if it lacks paramName, null is
                // returned and later transactions are not searched.
                if (cfgElem.Name.Equals("Transaction") && cfgElem.ContainsElement("ExtensionReply"))
                {
                    var extensionTag = cfgElem.Children.Where(p => p.Name.Equals("ExtensionReply")).FirstOrDefault();

                    if (extensionTag == null || extensionTag.Children == null || extensionTag.Children.Count <= 0)
                    {
                        Log.Error($"XTERS232Command :: GetExpressionFromExtensionReply : Expression Definition {paramName} is null or children does not exist");
                        return null;
                    }

                    // The named entry must be an XTERS232ParamDefinition; an entry of any other
                    // type counts as not found.
                    var param = extensionTag.Children.Where(exParam => exParam.Name.Equals(paramName)).FirstOrDefault() as XTERS232ParamDefinition;

                    if (param == null)
                    {
                        Log.Error($"XTERS232Command :: GetExpressionFromExtensionReply : Expression Definition {paramName} is null or children is empty");
                        return null;
                    }

                    // The entry's first child, if it is an ExpressionDefinition, becomes the root
                    // that RunExpression builds; otherwise the result is null.
                    return param.Children.FirstOrDefault() as Definitions.ExpressionDefinition;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates Abs Expression
        /// </summary>
        /// <param name="absExprDefinition">AbsExpression Definition </param>
        /// <returns>System.Linq.Expressions.Expression</returns>
        private System.Linq.Expressions.Expression CreateAbsExpression(Definitions.AbsExprDefinition absExprDefinition)
        {
            // At most one child is allowed, and more throws at once; RunExpression catches the
            // exception and reports Bad.
            if (absExprDefinition.Children.Count > 1)
            {
                throw new Exception($"ArithmeticExpressionReadCommand::CreateAbsExpression: absExprDefinition {absExprDefinition.Name}, must have atmost one parameter");
            }
            // The child tree is built, then compiled and run once here at build time, only to
            // learn its sign.
            var expr = BuildExpression(absExprDefinition.Children.ElementAtOrDefault(0) as Definitions.ExpressionDefinition);
            System.Linq.Expressions.Expression convertedExpression = System.Linq.Expressions.Expression.Convert(expr, typeof(Object));

            System.Linq.Expressions.Expression<Func<dynamic>> lambda = System.Linq.Expressions.Expression.Lambda<Func<dynamic>>(convertedExpression);

            Func<dynamic> func = lambda.Compile();

            var res = func();

            // A negative result wraps the tree in a multiply by -1, converted to the child's type.
            // A child evaluating to -3.5 becomes (-3.5) * -1.0 = 3.5, while 2 or 0 is returned
            // unchanged.
            if (Convert.ToDouble(res) < 0)
            {
                System.Linq.Expressions.Expression constInt = System.Linq.Expressions.Expression.Constant(-1);
                expr = System.Linq.Expressions.Expression.Multiply(expr, System.Linq.Expressions.Expression.Convert(constInt, expr.Type));
            }
            return expr;
        }
        #endregion
        #region Dispose
        protected override void Dispose(bool isDisposable)
        {
            // Each owned object is disposed and its field nulled, so a second call finds only
            // nulls and goes straight to base.Dispose. The data source, channel, configuration and
            // definition from the constructor are disposed too, so callers must not use them
            // afterwards.
            if (isDisposable)
            {
                if (_XTERS232DeviceConfiguration != null)
                {
                    _XTERS232DeviceConfiguration.Dispose();
                    _XTERS232DeviceConfiguration = null;
                }
                if (_CommandStatus != null)
                {
                    _CommandStatus.Dispose();
                    _CommandStatus = null;
                }
                if (_XTERS232CommandDefinition != null)
                {
                    _XTERS232CommandDefinition.Dispose();
                    _XTERS232CommandDefinition = null;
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
                // The operation context is only dropped here, not disposed.
                if (_Context != null)
                {
                    _Context = null;
                }
                if (_ItemResultCollection != null)
                {
                    // The collection handed in through SetReadResult is cleared before disposal,
                    // so the caller's object is emptied as well.
                    _ItemResultCollection.Clear();
                    _ItemResultCollection.Dispose();
                    _ItemResultCollection = null;

                }
            }
            // base.Dispose runs last, after this class has released its own fields.
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
