using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Service implementation of <see cref="IReadCommand"/> for reading the device specific details which holds logical expression components.
    /// </summary>
    public class BitCompositeIntegerReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        /// Constructor to create BitCompositeIntegerReadCommand with the Instrument datasource
        /// </summary>
        /// <param name="dataSource">Data Source</param>
        public BitCompositeIntegerReadCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
            
        }

        /// <summary>
        /// Parses the RTSACPConfiguration and finds the deviceitems such as RTSACPCommandDefinition,
        /// child elements(like BitEqual or And or Or) which the current CompositeIntegerDataItem definition is rely on 
        /// to get the CompositeIntegerDataItem number[eg.256] masked value. This item collection is added in ReadCommandParameters
        /// </summary>
        /// <param name="itemsToRead">Item Collection</param>
        /// <returns>Returns ReadCommandParameters</returns>
        public override RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The parameter collection is shared state, so it is cleared first. Tags from a
            // previous request must not be read again.
            _ReadCommandParameters.Clear();

            foreach (Item item in itemsToRead)
            {
                RTSACPCommandDefinition dataItemDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);
                // An item with no definition queues no tags. Read later reports it Bad, because
                // its own definition lookup also yields null there.
                if(dataItemDef == null)
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, 
                        string.Format("BitCompositeIntegerReadCommand::GetRTSACPItemCollection. RTSACPCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                //Get the child nodes of CompositeIntegerDataItemDefinition
                foreach (ExpressionDefinition compositeIntDataItemDef in dataItemDef.Children)
                {
                    // Only the tags referenced by comparison expressions are gathered here, and
                    // Read later looks up their results by tag name.
                    ParseExprnAndAddRTSACPItem(compositeIntDataItemDef);
                }


            }
            // The same collection instance is returned on every call and cleared at the start of
            // the next one, so a caller must finish with it before calling again.
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Creates <see cref="ItemValueResultCollection"/> for RTSACPConfiguration which are the type of CompositeIntDataInfo using the latest values obtained for the DataItems specified in itemsToRead
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="itemsToRead">ItemCollection</param>
        /// <param name="values">ItemValueResultCollection which has values for the  ItemCollection</param>
        /// <param name="diagnosticInfoCollection">DiagnosticInfoCollection</param>
        /// <returns>Statuscode of corrosponding item</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var totalStatusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (var item in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                var diagInfo = new DiagnosticInfo
                {
                    StatusCode = StatusCode.Bad
                };

                // Get the ItemDefinition for the RTSACPCommand
                try
                {
                    // A definition that is missing or has another type becomes null here and the
                    // item is reported Bad.
                    var dataItemDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) as BitCompositeIntegerCommandDefinition;
                    itemValueResult = dataItemDef != null ? GetItemValueResult(dataItemDef) : new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = item.Name };

                    // The diagnostic entry mirrors the item's own status.
                    diagInfo.StatusCode =  itemValueResult.StatusCode;
                    // The total status keeps the last error seen, not the first.
                    if (StatusCode.IsError(itemValueResult.StatusCode))
                        totalStatusCode = itemValueResult.StatusCode;
                }
                catch (ConfigurationException e)
                {
                    // The diagnostic entry is replaced by the one carried by the exception, so its
                    // status comes from the configuration error rather than the Bad default.
                    diagInfo = e.DiagnosticInfo;
                    itemValueResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = item.Name };
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred while reading BitCompositeIntegerReadCommand", e);
                }
                finally
                {
                    // The finally block runs even when a ConfigurationException is caught, so
                    // values and diagnostics always get exactly one entry per requested item, in
                    // request order.
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagInfo);
                }
            }

            // With an empty itemsToRead both collections stay empty and Good is returned.
            return totalStatusCode;
        }

        /// <summary>
        /// Create ItemValueResult with the values obtained through Read from Instrument and a logical expression used to calculate composite value
        /// </summary>
        /// <param name="compositeIntDataItemDef">BitCompositeIntegerDataItemDefinition</param>
        /// <returns>ItemValueResult which is having CompositeIntDataInfo</returns>
        private ItemValueResult GetItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // The list is replaced before the try, so it is reset even when evaluation later
            // fails. After an early Bad return it holds only the bits collected before the failing
            // child.
            ItemValueResult itemValueResult = null;
            // The list is rebuilt on every read so that bits from an earlier read never mix into
            // this one. The definition object is shared, so this call mutates configuration state.
            compositeIntDataItemDef.BitItemDefinitions = new List<BitItemDefinition>();
            try
            {
                #region Run expression and get bit values from data item's expression at top level parent.
                //Run through each expressions and read the data items listed in configurationfiles and fill the BitItemDefinitions in current BitCompositeIntegerDataItemDefinition.
                foreach (ExpressionDefinition CompositeIntDataItemDef in compositeIntDataItemDef.Children)
                {
                    // Children whose evaluation fails return a null Value, and the whole item is
                    // then reported Bad.
                    itemValueResult = RunExpression(CompositeIntDataItemDef);
                    if (itemValueResult != null && itemValueResult.Value != null)
                    {
                        var bitItemDefinition = new BitItemDefinition();
                        bitItemDefinition.Name = CompositeIntDataItemDef.Name;
                        // RunExpression as written here stores a bool, and its ToString gives
                        // "True" or "False". GetCompositeDataItemValueResult parses that text back
                        // with Convert.ToBoolean. Child order sets bit order, so the first child
                        // becomes bit 0.
                        bitItemDefinition.Value = itemValueResult.Value.ToString();
                        compositeIntDataItemDef.BitItemDefinitions.Add(bitItemDefinition);
                    }
                    else
                    {
                        return new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = compositeIntDataItemDef.Name };
                    }
                }
                #endregion
                #region Build the composite value and apply the mask
                // Build the composite value from the bit values
                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);

                // Apply the mask value when one is configured
                if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    // Convert the composite value to an integer
                    var responseValue = Convert.ToInt32(itemValueResult.Value);

                    // Mask the value with the configured mask
                    itemValueResult.Value = responseValue & compositeIntDataItemDef.MaskValue;
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any failure is logged here and the item is reported Bad.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
                // This catch also takes a FormatException from Convert.ToBoolean or
                // Convert.ToInt32 and an exception from BitArray.CopyTo, so none of them reaches
                // Read.
                itemValueResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = compositeIntDataItemDef.Name };
            }

            // When MaskValue is positive the composite is ANDed with it. For example, a composite
            // of 11 (0b1011) with a mask of 3 gives 3. A mask of zero or less leaves the composite
            // as built.
            return itemValueResult;
        }

        /// <summary>
        /// Builds the composite integer value from the bit values of the definition
        /// </summary>
        /// <param name="compositeIntDataItemDef">ConfigurationDefinition</param>
        /// <returns>ItemValueResult for the corrosponding CompositeIntegerInfo</returns>
        private ItemValueResult GetCompositeDataItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // DateTime.Now gives local time, not UTC.
            ItemValueResult itemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            // The count equals the number of children, since GetItemValueResult returns before
            // this call if any child fails.
            int totalExpressions = compositeIntDataItemDef.BitItemDefinitions.Count;
            // The byte count must cover every collected bit, because CopyTo throws when the target
            // array is shorter than the packed bits.
            int byteCount = this.GetBytesCount(totalExpressions);

            // Nine bits with only the last one set pack to {0x00, 0x01} and are reversed to {0x01,
            // 0x00}. A converter that reads the most significant byte first then yields 0x0100 =
            // 256.
            var maskingArray = new byte[byteCount];
            var index = 0;

            // Each entry holds one bit value, so the array is as long as the number of collected
            // bits. Entries whose value string is empty stay false, and later bits shift down by
            // one for each skipped entry.
            bool[] temp = new bool[totalExpressions];
            foreach (BitItemDefinition item in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (!String.IsNullOrEmpty(item.Value))
                {
                    // Convert.ToBoolean accepts only "True" or "False", ignoring case and
                    // surrounding white space. Any other text throws FormatException.
                    temp[index] = Convert.ToBoolean(item.Value);
                    index++;
                }
            }

            // BitArray packs bit 0 into the least significant bit of byte 0, so the first
            // collected bit ends up as the lowest bit of the first byte. For example, nine bits
            // give two bytes; bit 8 lands in bit 0 of byte 1.
            var bitArray = new BitArray(temp);
            // For example, the three bits true, false, true pack into the single byte 0x05.
            bitArray.CopyTo(maskingArray, 0);

            // Reversing the byte order in the byte array
            if (maskingArray.Length > 1)
            {
                // After the reversal the byte holding the highest bits comes first. For example,
                // bits 0..8 packed as {0x01, 0x01} become {0x01, 0x01} in swapped order, so byte 1
                // is read as the high byte. A single byte is left as it is.
                maskingArray = maskingArray.Reverse().ToArray();
            }
           
            // The byte order handed to the converter must match the reversal above. Changing
            // either one alone changes the resulting integer.
            itemValueResult.Value = GetHostValue(maskingArray, compositeIntDataItemDef.DeviceToHostConverter);  
            return itemValueResult;
        }

        /// <summary>
        /// Builds the expression tree based on the child expressions of the CompositeIntDataItem
        /// </summary>
        /// <param name="elementDefinition">current ExpressionDefinition</param>
        /// <returns>Returns an expression</returns>
         protected virtual System.Linq.Expressions.Expression BuildExpression(ExpressionDefinition elementDefinition)
        {
            // An unrecognised definition type yields null. And, Or, Not or Lambda then throw
            // ArgumentNullException, and RunExpression reports the item Bad.
            Expression ex = null;
            if (elementDefinition is BitEqualExpressionDefinition)
            {
                ex = CreateBitEqualExpression(elementDefinition as BitEqualExpressionDefinition);
            }
            else if (elementDefinition is AndExprDefinition)
            {
                ex = CreateAndExpression(elementDefinition as AndExprDefinition); 
            }
            else if(elementDefinition is OrExprDefinition)
            {
                ex = CreateOrExpression(elementDefinition as OrExprDefinition);
            }
            else if (elementDefinition is NotExprDefinition)
            {
                ex = CreateNotExpression(elementDefinition as NotExprDefinition);
            }

            return ex;
        }

        /// <summary>
        /// Given the And collection of expressions, creates an AND expression
        /// </summary>
        /// <param name="andExprn">and clause</param>
        /// <returns>Expression created from child expressions</returns>
        private Expression CreateAndExpression(AndExprDefinition andExprn)
        {
            Expression ex = null;

            // Every child is built before the And node exists, and building reads each bit at
            // once. One unreadable bit therefore fails the whole AND, even when another operand is
            // false.
            try
            {
                if (!IsValidExpression(andExprn))
                {
                    return ex;
                }

                // At least two children are guaranteed by IsValidExpression, which throws rather
                // than returning false. Further children are folded left, so (a AND b) AND c.
                ex = Expression.And(this.BuildExpression(andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                                    this.BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

                if (andExprn.Children.Count > 2)
                {
                    for (int index = 2; index < andExprn.Children.Count; index++)
                    {
                        ex = Expression.And(ex, this.BuildExpression(andExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                    }
                }
            }
            catch(Exception e)
            {
                Log.ErrorException( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
                // The exception is rethrown after logging, so RunExpression logs it a second time
                // and reports the item Bad.
                throw;
            }
           

            return ex;
        }

        /// <summary>
        /// Given the OR collection of  expressions, creates an OR  expression
        /// </summary>
        /// <param name="orExprn">or clause</param>
        /// <returns>Expression created from cildren expressions</returns>
        private Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            Expression ex = null;
            if (!IsValidExpression(orExprn))
            {
                return ex;
            }
          
            // The OR expression uses the same left fold as the AND expression. Unlike the AND
            // path, exceptions here are not logged locally; they reach RunExpression and are logged there.
            ex = Expression.Or(this.BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition), this.BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (orExprn.Children.Count > 2)
            {
                for (int index = 2; index < orExprn.Children.Count; index++)
                {
                    ex = Expression.Or(ex, this.BuildExpression(orExprn.Children.ElementAtOrDefault(index) as ExpressionDefinition));
                }
            }

            return ex;
        }

        /// <summary>
        /// Given a not clause with a single child expression, creates the negated expression
        /// </summary>
        /// <param name="notExprn">not clause</param>
        /// <returns>Expression created from children expressions</returns>
        private Expression CreateNotExpression(NotExprDefinition notExprn)
        {
            // Exactly one child is required, so both zero children and several children throw.
            if (notExprn.Children.Count < 1 || notExprn.Children.Count > 1)
            {
                // Throwing here fails only this item, because RunExpression catches the exception.
                throw new Exception(string.Format("LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {0}, should have only one parameter"
                                        , notExprn.Name));
            }

            // Expression.Not on a bool operand is logical negation, not a bitwise complement.
            return Expression.Not(this.BuildExpression(notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition)); ;
        }

        /// <summary>
        /// Creates the expression for bit equal logic
        /// </summary>
        /// <param name="bitEqualExprn">bitEqualExpression</param>
        /// <returns>Returns created expression for bitwise logic</returns>
        private Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            // Get the bit value 1 or 0
            bool isBitEqual = GetBitValue(bitEqualExprn);

            // With no precondition the read bit is used directly. With a precondition the result
            // is true only when the bit equals the configured boolean. For example, a precondition
            // of "False" is true exactly when the bit is clear.
            if (bitEqualExprn.PreCondition == null)
            {
                // A bool constant lets this node combine with And, Or and Not and satisfy the
                // Func<bool> lambda.
                return Expression.Constant(isBitEqual);
            }
            else
            {
                // PreCondition must convert to a boolean, such as "True" or "False". Anything else
                // makes Convert.ToBoolean throw, and the item is reported Bad.
                return Expression.Equal(Expression.Constant(isBitEqual), Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            }
        }

        /// <summary>
        /// Read the value for BitValue item, this function returns the value for particular ComparisionExpressionDefinition
        /// </summary>
        /// <param name="bitExprn">BitEqualExpressionDefinition</param>
        /// <returns>the value of the bit at the configured index</returns>
        private bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            // Get the BitValue 
            bool isBitEqual = false;            
            // The response is matched by tag name equal to the expression's Number. This works
            // only if AddRTSACPItem queued the same number during GetReadCommandParameters.
            RTSACPItemValueResult bitvalueObject = _RTSACPItemResultCollection.Where(I => I.Tag.Name == bitExprn.Number.ToString()).FirstOrDefault();
            
            // A tag that was not queued, or that was read without a value, fails the item rather
            // than defaulting the bit to false.
            if (bitvalueObject == null || bitvalueObject.Value == null)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::GetBitValue: Failed to read Object {0} ", bitExprn.Number.ToString()));
            }

            // A value that is not a byte array gives null here. Reverse then throws
            // ArgumentNullException, which also fails the item.
            byte[] baBitValue = (bitvalueObject.Value as byte[]);
            // The response bytes are reversed so that bit index 0 is the least significant bit of
            // the last response byte. For example, response {0x80, 0x01} becomes bits where index
            // 0 is set and index 15 is set.
            var hexaToBitValue = new BitArray(baBitValue.Reverse().ToArray());

            // An index beyond the response length throws ArgumentOutOfRangeException, which
            // RunExpression then turns into a Bad result.
            isBitEqual = hexaToBitValue.Get(bitExprn.Index);

            // Valid indexes run from 0 to eight times the response length minus one. With a
            // two-byte response, index 8 is the lowest bit of the first response byte.
            return isBitEqual;
        }

        /// <summary>
        /// Checks if the given expression is a valid one
        /// </summary>
        /// <param name="exprn">expressionDefinition</param>
        /// <returns> isValid ? true: False</returns>
        private bool IsValidExpression(ExpressionDefinition exprn)
        {
            // Only a count below two is rejected. No upper bound applies.
            if (exprn.Children.Count < 2)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {0}, should have atleast two parameters"
                                        , exprn.Name));
            }

            return true;
        }

        /// <summary>
        /// Parses the child expressions (leaf expression - ComparisionExpressionDefinition)
        /// </summary>
        /// <param name="expressionDefinition">CompositeIntegerDataItemDefinition</param>
        protected virtual void ParseExprnAndAddRTSACPItem(ExpressionDefinition expressionDefinition)
        {
            // A comparison root is queued itself, and its children are still walked below.
            if(expressionDefinition is ComparisionExpressionDefinition)
            {
                AddRTSACPItem(expressionDefinition  as ComparisionExpressionDefinition);
            }
            // Direct comparison children are added here. For any other child only its own children
            // are recursed into, so that child itself is never tested as a comparison.
            expressionDefinition.Children.ToList().ForEach(C =>
            {
                if (C is ComparisionExpressionDefinition)
                {
                    // Every comparison node in the tree is still reached. Each grandchild is
                    // passed back to this method, which checks it and then walks its own children.
                    AddRTSACPItem(C as ComparisionExpressionDefinition);
                }
                else
                {
                    C.Children.ToList().ForEach(E =>
                    {
                        ParseExprnAndAddRTSACPItem(E as ExpressionDefinition);
                     });
                }
            });
        }

        /// <summary>
        /// Adds the RTSACP item whose definition name is the number of the given comparison expression
        /// to the read command parameters, once per tag.
        /// </summary>
        /// <param name="bitExpression"><see cref="ComparisionExpressionDefinition"/></param>
        protected void AddRTSACPItem(ComparisionExpressionDefinition bitExpression)
        {
            RTSACPItem rtsACPItem = null;

            // Get the RTSACPDataItemDefinition
            RTSACPCommandDefinition dataItemDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitExpression.Number.ToString());
            if (dataItemDef != null)
            {
                rtsACPItem = new RTSACPItem(dataItemDef);
            }
            else
            {
                // No definition is configured for this number
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                    string.Format("LogicalExpressionReadCommand::AddRTSACPItem: RTSACPDataItemDefinition is not found for {0}", bitExpression.Number.ToString()));
                // Nothing is queued for this number, so any BitEqual expression that uses it finds
                // no queued read and fails the item in GetBitValue.
                return;
            }

            // Each tag is queued only once, even when several expressions reference the same
            // number.
            if (_ReadCommandParameters.Find(p => p.Tag == rtsACPItem.Tag) == null)
            {
                // Tags keep the order in which they first appear in the expression tree.
                _ReadCommandParameters.Add(rtsACPItem);
            }
        }

        /// <summary>
        /// Runs the given expression tree
        /// </summary>
        /// <param name="expressionDefinition">CompositeIntegerDataItemDefinition</param>
        /// <returns><see cref="ItemValueResult"/></returns>
        protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            // The status becomes Good only after the delegate runs. Any failure while building,
            // compiling or running leaves it Bad with a null Value, which GetItemValueResult
            // treats as a failed child.
            var itemValueResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code };
            try
            {
                var bodyExpr = BuildExpression(expressionDefinition);
                // The body must be a boolean expression. If BuildExpression returns null for an
                // unknown definition type, Lambda throws, and the result stays Bad with a null
                // Value.
                var lambdaExpr = Expression.Lambda<Func<bool>>(bodyExpr);

                // The expression is compiled on every evaluation. The bit values are captured as
                // constants at build time, so the delegate is not reusable across reads.
                var boolResult = lambdaExpr.Compile();
                itemValueResult.Value = boolResult();

                itemValueResult.StatusCode = StatusCode.Good.Code;
                itemValueResult.Timestamp = DateTime.Now;
                itemValueResult.TimestampSpecified = true;
                itemValueResult.QualitySpecified = false;
            }
            catch (Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception occurred in RunExpression", e);
            }
            return itemValueResult;
        }
    }
}
