/*
 * Computes one packed integer from several logical expressions over device bits.
 * GetReadCommandParameters walks each requested item's expression tree and queues the device items
 * its comparisons refer to, once per tag. Read then evaluates each top-level child expression of
 * the item's definition against the results read for those items. Each expression becomes a
 * System.Linq.Expressions tree of constants, which is compiled and run to a bool. The bools are
 * packed in order into bytes, converted to the host value and optionally masked.
 * GetReadCommandParameters must run, and its items must be read, before Read, because GetBitValue
 * throws when a referenced result is absent.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SOLRELIO.XTERS232
{
    //   Class holds the XTERS232 related information for read operation
    //   e.g. Properties:Command, response length, list of data items
    public class BitCompositeIntegerReadCommand : CompositeIntegerReadCommand
    {
        public BitCompositeIntegerReadCommand(IXTERS232DataSource dataSource) : base(dataSource)
        {
        }

        //   Gets SOLRELIO data item definition from configuration, gets XTERS232 data
        //   item definition from configuration using appropriate SOLRELIO->XTERS232
        //   data item definition stored in configuration
        public override XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The parameter list is shared state kept between calls, so it is emptied first;
            // otherwise items from an earlier request would remain in the returned list.
            _ReadCommandParameters.Clear();
            foreach (Item i in itemsToRead)
            {
                // Items without a definition are only logged at debug level and skipped, so they
                // add nothing here; Read later reports them Bad because the lookup yields null
                // there too.
                XTERS232CommandDefinition xTERS232DataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(i.Name);
                if (xTERS232DataItemDef == null)
                {
                    Log.Debug(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerReadCommand::GetXTERS232ItemCollection. XTERS232CommandDefinition is not found for {0} ", i.Name));
                    continue;
                }

                // Only top-level children are passed on; the recursion in
                // ParseExprnAndAddXTERS232Item reaches the comparisons nested below them.
                foreach (ExpressionDefinition exprnDef in xTERS232DataItemDef.Children)
                {
                    ParseExprnAndAddXTERS232Item(exprnDef);
                }
            }

            return _ReadCommandParameters;
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The overall status stays Good unless an item reports an error code, and then it is
            // the status of the last failing item.
            StatusCode status = StatusCode.Good;

            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item i in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                // The diagnostic starts Bad and takes the item's own status once evaluation
                // finishes, so a configuration fault leaves it replaced by the exception's
                // diagnostic instead.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    // The cast yields null for a definition of another type, and the item is
                    // then reported Bad.
                    BitCompositeIntegerCommandDefinition xTERS232DataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(i.Name) as BitCompositeIntegerCommandDefinition;

                    itemValueResult = xTERS232DataItemDef != null ? GetItemValueResult(xTERS232DataItemDef) : new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = i.Name };
                    diagnosticInfo.StatusCode = itemValueResult.StatusCode;

                    if (StatusCode.IsError(itemValueResult.StatusCode))
                        status = itemValueResult.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    // A configuration fault yields the exception's diagnostic and a Bad result
                    // named after the item, and the loop continues with the next item.
                    diagnosticInfo = ex.DiagnosticInfo;
                    itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = i.Name };
                    Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Exception occurred while reading BitCompositeIntegerReadCommand"), ex);
                }
                finally
                {
                    // Adding in the finally block keeps one result and one diagnostic per
                    // requested item, in request order, whichever path the item took.
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }
            return status;
        }

        private ItemValueResult GetItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;
            // The bit list lives on the definition object and is rebuilt on every call, so bits
            // from a previous read never mix with this one; the definition itself is changed in
            // place.
            compositeIntDataItemDef.BitItemDefinitions = new List<BitItemDefinition>();

            try
            {
                // Child order decides bit order: the first child lands in the lowest bit of the
                // lowest byte before packing, the second in the next bit, and so on.
                foreach (ExpressionDefinition expressionDef in compositeIntDataItemDef.Children)
                {
                    // An expression that fails yields a result with a null Value, and the whole
                    // item is then reported Bad.
                    itemValueResult = RunExpression(expressionDef);
                    {
                        if (itemValueResult != null && itemValueResult.Value != null)
                        {
                            BitItemDefinition bitItemDefinition = new BitItemDefinition();
                            bitItemDefinition.Name = expressionDef.Name;
                            // The bool is kept as its string form, "True" or "False", which
                            // Convert.ToBoolean turns back into a bool when the bits are packed.
                            bitItemDefinition.Value = itemValueResult.Value.ToString();
                            compositeIntDataItemDef.BitItemDefinitions.Add(bitItemDefinition);
                        }
                        else
                        {
                            return new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = compositeIntDataItemDef.Name };
                        }
                    }
                }

                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
                // A MaskValue of zero or less leaves the value unmasked; otherwise only the masked
                // bits remain, e.g. a packed value of 5 (binary 101) with mask 4 gives 4.
                if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    int state = Convert.ToInt32(itemValueResult.Value);
                    itemValueResult.Value = (state & compositeIntDataItemDef.MaskValue);
                }
            }
            catch (Exception ex)
            {
                // Any failure while packing, converting or masking is logged and turns the whole
                // item Bad.
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = compositeIntDataItemDef.Name };
            }
            return itemValueResult;
        }

        private ItemValueResult GetCompositeDataItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // Status starts Good because GetItemValueResult has already returned Bad if any
            // expression failed.
            ItemValueResult compositeIntValueResult = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            int count = compositeIntDataItemDef.BitItemDefinitions.Count;
            // The byte array must hold every bit, since BitArray.CopyTo throws when the target
            // array is too short.
            int byteCount = GetBytesCount(count);

            //Initiate bit array with Bytecount
            byte[] busIntegerBytes = new byte[byteCount];

            var index = 0;
            bool[] contactState = new bool[count];
            //get bit value of individual result
            foreach (var bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
            {
                // An empty value would be skipped without advancing the index, shifting later bits
                // down and leaving the tail false; values written by GetItemValueResult come from
                // bool.ToString and are never empty.
                if (!string.IsNullOrEmpty(bitItemDef.Value))
                {
                    contactState[index] = Convert.ToBoolean(bitItemDef.Value);
                    index++;
                }
            }

            // This bit array is created from the contact states
            BitArray bits = new BitArray(contactState);

            // This operation copies the contact states into the byte array
            bits.CopyTo(busIntegerBytes, 0);
            // CopyTo puts the first bits in byte 0, so with several bytes the array is reversed to
            // put the highest byte first, e.g. nine true bits give {0xFF, 0x01}, reversed to
            // {0x01, 0xFF}.
            if (busIntegerBytes.Length > 1)
            {
                busIntegerBytes = busIntegerBytes.Reverse().ToArray();
            }

            // The ordered bytes and the definition's DeviceToHostConverter go to GetHostValue,
            // whose result becomes the item's value.
            compositeIntValueResult.Value = GetHostValue(busIntegerBytes, compositeIntDataItemDef.DeviceToHostConverter);

            return compositeIntValueResult;
        }

        //Builds Logical expression equivalent
        //of data item definitions in configuration file
        //e.g. (0 = 12 && 0 = 13 && 0 = 15|| 0 = !11)
        //Expression engine computes truth value
        //of this expression. e.g. (0 = 12)
        protected virtual Expression BuildExpression(ExpressionDefinition elementDefinition)
        {
            // The returned node must be bool-typed, since RunExpression wraps it in a Func<bool>;
            // overrides that add node types must keep that.
            Expression binaryExpression = null;

            if (elementDefinition is BitEqualExpressionDefinition)
            {
                binaryExpression = CreateBitEqualExpression(elementDefinition as BitEqualExpressionDefinition);
            }
            else if (elementDefinition is AndExprDefinition)
            {
                binaryExpression = CreateAndExpression(elementDefinition as AndExprDefinition);
            }
            else if (elementDefinition is OrExprDefinition)
            {
                binaryExpression = CreateOrExpression(elementDefinition as OrExprDefinition);
            }
            else if (elementDefinition is NotExprDefinition)
            {
                binaryExpression = CreateNotExpression(elementDefinition as NotExprDefinition);
            }
            // Definitions of any other type yield null, which makes the enclosing Expression.And,
            // Or, Not or Lambda call throw, so RunExpression reports that expression Bad.
            return binaryExpression;
        }

        private Expression CreateAndExpression(AndExprDefinition andExprn)
        {
            Expression binaryExpression = null;

            try
            {
                // IsValidExpression throws instead of returning false, so an And node with fewer
                // than two children ends in the catch below, not in this early return.
                if (!IsValidExpression(andExprn))
                {
                    return binaryExpression;
                }

                // Children are folded left: for children a, b, c the tree is (a And b) And c;
                // Expression.And on bools is a logical AND that evaluates both sides.
                binaryExpression = Expression.And(BuildExpression((andExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition)),
                    BuildExpression(andExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

                if (andExprn.Children.Count > 2)
                {
                    for (int childIndex = 2; childIndex < andExprn.Children.Count; childIndex++)
                    {
                        binaryExpression = Expression.And(binaryExpression, BuildExpression(andExprn.Children.ElementAtOrDefault(childIndex) as ExpressionDefinition));
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the Or path, failures here are logged before they reach RunExpression,
                // which reports Bad.
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                // Rethrowing with throw; keeps the original stack trace for the handler in
                // RunExpression.
                throw;
            }
            return binaryExpression;
        }

        private Expression CreateOrExpression(OrExprDefinition orExprn)
        {
            Expression binaryExpression = null;
            // Same rules as the And path: at least two children, folded left, e.g. three children
            // give (a Or b) Or c; errors here are not logged and go straight to RunExpression.
            if (!IsValidExpression(orExprn))
            {
                return binaryExpression;
            }

            binaryExpression = Expression.Or(BuildExpression(orExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition),
                BuildExpression(orExprn.Children.ElementAtOrDefault(1) as ExpressionDefinition));

            if (orExprn.Children.Count > 2)
            {
                for (int childIndex = 2; childIndex < orExprn.Children.Count; childIndex++)
                {
                    binaryExpression = Expression.Or(binaryExpression, BuildExpression(orExprn.Children.ElementAtOrDefault(childIndex) as ExpressionDefinition));
                }
            }
            return binaryExpression;
        }

        private Expression CreateNotExpression(NotExprDefinition notExprn)
        {
            // Exactly one child is accepted; zero or several throw, which RunExpression turns into
            // a Bad result.
            if (notExprn.Children.Count < 1 || notExprn.Children.Count > 1)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::CreateNotExpression: ExpressionDefinition {0}, should have only one parameter",
                    notExprn.Name));
            }

            return Expression.Not(BuildExpression(notExprn.Children.ElementAtOrDefault(0) as ExpressionDefinition));
        }

        private Expression CreateBitEqualExpression(BitEqualExpressionDefinition bitEqualExprn)
        {
            // The bit is read while the tree is built, so the compiled lambda only combines
            // constants taken from the current results.
            bool isContactClosed = GetBitValue(bitEqualExprn);

            // Without a precondition the bit itself is the truth value; with one, the node is true
            // only when the bit equals it, e.g. a set bit with a precondition converting to false
            // gives false.
            if (bitEqualExprn.PreCondition == null)
            {
                return Expression.Constant(isContactClosed);
            }
            else
            {
                return Expression.Equal(Expression.Constant(isContactClosed), Expression.Constant(Convert.ToBoolean(bitEqualExprn.PreCondition)));
            }
        }

        private bool GetBitValue(BitEqualExpressionDefinition bitExprn)

        {
            bool state = false;

            // The result is matched by tag name against the comparison's Number as text, the same
            // key AddXTERS232Item used to queue it; a missing or unread result throws.
            XTERS232ItemValueResult itemValueResult = _XTERS232ItemResultCollection.Where(I => I.Tag.Name == bitExprn.Number.ToString()).FirstOrDefault();
            if (itemValueResult == null || itemValueResult.Value == null)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::GetBitValue: Failed to read Object {0} ", bitExprn.Number.ToString()));
            }

            // Any value that is not a byte array gives null here, and reversing it on the next
            // line then throws.
            byte[] resultvalue = itemValueResult.Value as byte[];

            //BitArray need bits as Little endian. In this bytes in array are in reverse order hence Array Should be reversed.
            BitArray bitArrayFromIntValue = new BitArray(resultvalue.Reverse<byte>().ToArray());

            // Index counts from the lowest bit of the last byte: bytes {0x01, 0x80}, reversed to
            // {0x80, 0x01}, have index 7 set (top bit of 0x80) and index 8 set (lowest bit of
            // 0x01); an index beyond the bit count throws.
            state = bitArrayFromIntValue.Get(bitExprn.Index);

            return state;
        }

        private bool IsValidExpression(ExpressionDefinition exprn)
        {
            // Never returns false: fewer than two children throws, otherwise the node is accepted.
            if (exprn.Children.Count < 2)
            {
                throw new Exception(string.Format("LogicalExpressionReadCommand::IsValidExpression: ExpressionDefinition {0}, should have atleast two parameters",
                    exprn.Name));
            }

            return true;
        }

        protected virtual void ParseExprnAndAddXTERS232Item(ExpressionDefinition expressionDefinition)
        {
            // The node, its direct children and, through recursion, every deeper level are
            // searched; a child that is not a comparison is not queued itself, but each of its
            // children is parsed as a node.
            if (expressionDefinition is ComparisionExpressionDefinition)
            {
                AddXTERS232Item(expressionDefinition as ComparisionExpressionDefinition);
            }

            expressionDefinition.Children.ToList().ForEach(C =>
            {
                if (C is ComparisionExpressionDefinition)
                {
                    AddXTERS232Item(C as ComparisionExpressionDefinition);
                }
                else
                {
                    C.Children.ToList().ForEach(E =>
                    {
                        ParseExprnAndAddXTERS232Item(E as ExpressionDefinition);
                    });
                }
            });
        }

        protected void AddXTERS232Item(ComparisionExpressionDefinition bitExpression)
        {
            XTERS232Item iconRS232Item = null;
            // Queued items are keyed by the comparison's Number as text, matching the lookup in
            // GetBitValue.
            XTERS232CommandDefinition XTERS232DataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(bitExpression.Number.ToString());
            if (XTERS232DataItemDef != null)
            {
                iconRS232Item = new XTERS232Item(XTERS232DataItemDef);
            }
            else
            {
                Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("LogicalExpressionReadCommand::AddXTERS232Item: XTERS232DataItemDefinition is not found for {0}", bitExpression.Number.ToString()));
                return;
            }

            // A tag already queued is not added again, so the list holds each tag once even when
            // several expressions use it; tags are compared with ==.
            if (_ReadCommandParameters.Find(p => (p.Tag == iconRS232Item.Tag)) == null)
            {
                _ReadCommandParameters.Add(iconRS232Item);
            }
        }

        protected virtual ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            // The result starts Bad with no Value, which is what callers see when building,
            // compiling or running the tree throws; GetItemValueResult treats that null Value as
            // failure.
            ItemValueResult itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code };
            try
            {
                Expression logExpr = BuildExpression(expressionDefinition);

                // The tree is wrapped in a parameterless lambda and compiled on every call, so it
                // reflects the bit values captured when it was built.
                Expression<Func<bool>> expression = Expression.Lambda<Func<bool>>(logExpr);

                Func<bool> fun = expression.Compile();
                itemValueResult.Value = fun();
                itemValueResult.StatusCode = StatusCode.Good.Code;
                itemValueResult.Timestamp = DateTime.Now;
                itemValueResult.TimestampSpecified = true;
                itemValueResult.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred in RunExpression", ex);
            }

            return itemValueResult;
        }
    }
}
