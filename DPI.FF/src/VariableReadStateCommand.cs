/*
 * Resolves an item to one of several named states by evaluating the state expressions in its
 * definition against register values that have already been read. GetReadCommandParameters gathers
 * the registers those expressions use into the shared _ModbusOverFFReadItemCollection. Read then
 * runs each state's first expression and takes the Value of the first state that evaluates true.
 * The overrides GetBitValue, GetValue and GetVaribleReadStatus supply operands by looking up
 * registers by name in _ItemResultCollection. A register missing there yields false, null or a
 * fixed default status.
 */
using System;
using System.Collections;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    public class VariableReadStateCommand : LogicalExpressionReadCommand
    {
        public VariableReadStateCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

         public VariableReadStateCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel):base(
            dataSource, commandDefinition, ffDeviceConfiguration, channel)
         {
                
         }

        public override ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Clearing first keeps registers from earlier calls out of this request.
            _ModbusOverFFReadItemCollection.Clear();
            foreach (Item itemToRead in itemsToRead)
            {
                // A configuration error on one item is logged, and the loop goes on to the
                // remaining items.
                try
                {
                    //Reading all the expressions for a Variable read state command and adding it to the ModbusOverFFReadItemCollection for reading
                    var variableReadStateDefinition = this._FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToRead.Name) as VariableReadStateCommandDefinition;
                    if (variableReadStateDefinition != null)
                    {
                        foreach (StateItemDefinition stateItem in variableReadStateDefinition.Children)
                        {
                            // Only the first child expression of each state is used to collect
                            // registers, which matches what Read evaluates.
                            ParseExprnAndAddModbusItem(stateItem.Children.ElementAt(0) as ExpressionDefinition);
                        }
                    }
                    else
                    {
                        Log.Error(string.Format("LogicalExpressionReadCommand :: GetReadCommandParameters : data item is not found for {0}", itemToRead.Name));
                    }
                }
                catch (ConfigurationException cEx)
                {
                    Log.ErrorException("Configuration Exception in GetReadCommandParameters", cEx);
                }
            }
            return _ModbusOverFFReadItemCollection;
        }

        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values,
           out DiagnosticInfoCollection diagnosticInfoCollection)
        {

            StatusCode operationStatusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            // Each item always adds exactly one diagnostic entry in the finally block, so entries
            // line up with itemsToRead by position.
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (var itemToRead in itemsToRead)
            {
                ItemValueResult varReadStatus = null;
                // The diagnostic entry starts as Bad and is upgraded only when a state matches. It
                // then takes that expression's status code.
                var diagnosticInfoCollectionResult = new DiagnosticInfo { StatusCode = StatusCode.Bad };
                try
                {
                    var varReadStatusDef = this._FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToRead.Name) as VariableReadStateCommandDefinition;
                    bool stateMatched = false;
                    if (varReadStatusDef != null)
                    {
                        // Order matters: the first true expression wins. If none is true, the item
                        // is returned as Bad with no value.
                        foreach (StateItemDefinition stateItem in varReadStatusDef.Children)
                        {
                            if (stateItem != null && stateItem.Children != null && stateItem.Children.Count > 0)
                            {
                                varReadStatus = RunExpression(stateItem.Children.ElementAt(0) as ExpressionDefinition);
                                if (varReadStatus != null && varReadStatus.Value != null && Convert.ToBoolean(varReadStatus.Value))
                                {
                                    // The boolean expression result is replaced by the state's
                                    // configured Value, which becomes the item's value.
                                    varReadStatus.Value = stateItem.Value;
                                    diagnosticInfoCollectionResult.StatusCode = varReadStatus.StatusCode;
                                    stateMatched = true;
                                    break;
                                }
                            }
                        }
                        if (!stateMatched)
                        {
                            // Any partial result from a false expression is discarded, so an
                            // unmatched item reports Bad with a null value.
                            varReadStatus = new ItemValueResult { StatusCode = StatusCode.Bad };
                        }
                        varReadStatus.Name = itemToRead.Name;
                    }
                    else
                    {
                        // Without a definition no value is added, and only the Bad diagnostic
                        // entry is recorded. Because of this, the item alone does not turn the
                        // overall status Bad.
                        Log.Error(string.Format("VariableReadStateCommand :: Read : VariableReadStateCommandDefinition is not defined for {0}", itemToRead.Name));
                    }
                }

                catch (ConfigurationException confEx)
                {
                    Log.ErrorException("VariableReadStateCommand :: Read : Configuration exception while reading VariableReadStateCommand :: Read ", confEx);
                    //If the corresponding state value is not available items are read as not available
                    if (varReadStatus != null)
                    {
                        // The status code is copied only if a result object already exists. A
                        // failed definition lookup leaves none.
                        varReadStatus.StatusCode = confEx.StatusCode;
                    }
                    // The exception's diagnostic entry is recorded in place of the default Bad
                    // entry.
                    diagnosticInfoCollectionResult = confEx.DiagnosticInfo;
                }
                catch (Exception ex)
                {
                    // For any other failure, the Bad diagnostic entry stays, and a result already
                    // produced by an expression is still added.
                    Log.ErrorException("VariableReadStateCommand :: Read : Exception while reading in VariableReadStateCommand ", ex);
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagnosticInfoCollectionResult);
                    if (varReadStatus != null)
                    {
                        values.Add(varReadStatus);
                    }

                    // All results gathered so far are rescanned after each item. Once any has an
                    // error status, the overall code stays Bad, because nothing resets it to Good.
                    foreach (ItemValueResult result in values)
                    {
                        if (StatusCode.IsError(result.StatusCode))
                        {
                            operationStatusCode = StatusCode.Bad;
                            break;
                        }
                    }

                }
            }
            return operationStatusCode;
        }

        protected override bool GetBitValue(BitEqualExpressionDefinition bitEqualExpressionDefinition)
        {
            //Null Check

            bool equalBit = false;
            var readParam =
                    _ItemResultCollection.Where(I => I.Name == bitEqualExpressionDefinition.Register).FirstOrDefault();

            if (readParam == null || readParam.Value == null) return equalBit;

            BitArray bitArray;

            if (readParam.Value is byte[])
            {
                // BitArray counts bit 0 as the lowest bit of the first byte, so reversing makes
                // index 0 the lowest bit of the last received byte. For example, {0x12,0x34}
                // becomes {0x34,0x12}, and index 2 reads bit 2 of 0x34, which is true.
                bitArray = new BitArray(((readParam).Value as byte[]).Reverse().ToArray());
            }
            else
            {
                // A non-array value is converted to UInt16, and BitConverter gives its bytes in
                // host order. On little-endian hosts, index 0 is the lowest bit, so 0x0001 gives
                // true for index 0.
                bitArray = new BitArray(BitConverter.GetBytes(Convert.ToUInt16(readParam.Value)));
            }


            equalBit = bitArray.Get(bitEqualExpressionDefinition.Index);
            return equalBit;

        }

        protected override object GetValue(OperandExpressionDefinition operandExpressionDefinition)
        {
            var readParam = this._ItemResultCollection.Where(I => I.Name == operandExpressionDefinition.Register).FirstOrDefault();
            if (readParam == null || readParam.Value == null) return null;
            // Only byte array values are decoded. Any other value type yields null.
            if (!(readParam.Value is byte[])) return null;
            // Lengths below 2 reverse the bytes, while longer lengths keep them in order. Copying
            // starts at byte Index. For example, with Length 1 and {0x12,0x34}, Index 0 gives 0x34
            // and Index 1 gives 0x12.
            byte[] data = operandExpressionDefinition.Length < 2 ? ((readParam.Value as byte[]).Reverse().ToArray()) : (readParam.Value as byte[]);
            byte[] value = new byte[operandExpressionDefinition.Length];
            uint offset = (uint)operandExpressionDefinition.Index;
            // Index plus Length must lie within the register bytes, or BlockCopy throws.
            Buffer.BlockCopy(data, (int)offset, value, 0, operandExpressionDefinition.Length);
            return GetHostValue(value, operandExpressionDefinition.Type);
        }

        public override uint GetVaribleReadStatus(VariableReadStatusExpressionDefinition operandExprn)
        {
            // This default is returned when no read result exists for the register. Otherwise the
            // register's own status code is returned.
            uint status = (uint)2147483648;
            var readParam = this._ItemResultCollection.Where(I => I.Name == operandExprn.Register).FirstOrDefault();
            if (readParam != null)
            {
                status = readParam.StatusCode.Code;
            }
            return status;
        }
    }
}
