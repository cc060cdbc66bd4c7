/*
 * Writes an integer whose bits are spread across bits of several device registers. The registers
 * named by the item's bit expressions are read first. Then each expression, in definition order,
 * takes the next bit of the client value and sets or clears its mask bit in that register's
 * current value. Registers named by several expressions share one pending value, so their changes
 * add up. The updated registers are then written either in one batch or one at a time, depending
 * on the definition's IsContinuous flag.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
namespace SOLRELIO.RTSACP
{
    public class BitCompositeIntegerWriteCommand : CompositeIntegerWriteCommand
    {
        public BitCompositeIntegerWriteCommand(IRTSACPDataSource dataSource)
            :base(dataSource)
        {
        }

        /// <summary>
        /// This is read-modify-write: the initial read supplies the register bits that no
        /// expression covers, so they are written back unchanged. The method returns the read
        /// status on a failed read and Bad when the definition is missing. Otherwise it returns the
        /// status of the write stage or of a caught ConfigurationException.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {


            StatusCode statusCode = StatusCode.Bad;
            // The out values are set before the try so that every return, including the early
            // ones, hands back a populated result and diagnostic.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0x80000000u);
            diagnosticInfo = new DiagnosticInfo(0x80000000u);


            //Read The Master Register:
            ItemValueResultCollection values = new ItemValueResultCollection();
            RTSACPItemResult rtsacpCommandResult = null;

            try
            {
                // Collects each distinct register that the bit expressions refer to, so a register
                // shared by several bits is read only once.
                RTSACPItemCollection rtsacpItemCollection = GetRTSACPItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfoCollection = null;


                //Read
                RTSACPItemValueResultCollection rtsacpItemValueResultCollection = null;
                // All registers are read in one call, and their current contents become the
                // starting values that the client's bits are merged into.
                statusCode = _DataSource.Read(context, rtsacpItemCollection, out rtsacpItemValueResultCollection, out diagnosticInfoCollection);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }

                //Convert to bit array:
                byte[] bytes = BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value));
                BitArray bitValues = new BitArray(bytes);
                // Position in bitValues. It advances once per bit expression, so the n-th
                // expression in definition order receives bit n of the client value.
                int bitVarIndex = 0;

                //Holder to track client updated Items
                List<RTSACPItemValue> rtsacpItemValueCollection = new List<RTSACPItemValue>();

                // The definition is looked up again and cast to
                // BitCompositeIntegerCommandDefinition. A definition of any other type yields null
                // and a Bad return, after the read has already been made.
                BitCompositeIntegerCommandDefinition rtsacpBitCompositeIntegerCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitCompositeIntegerCommandDefinition;
                if (rtsacpBitCompositeIntegerCommandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: RTSACPCompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }


                foreach (OrExprDefinition orExprDefinition in rtsacpBitCompositeIntegerCommandDefinition.Children)
                {
                    foreach (BitEqualExpressionDefinition bitItemDefinition in orExprDefinition.Children)
                    {
                        //Find the RTSACPCommandDefinition from Configuration
                        RTSACPCommandDefinition tempDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                        if (tempDef == null)
                        {
                            // The index still advances for an unresolved register so that later
                            // expressions stay aligned with their bit positions in the client
                            // value.
                            bitVarIndex++;
                            continue;
                        }

                        //If there is already such item, update it. Otherwise add a new item.
                        RTSACPItemValue rtsacpItemValue = rtsacpItemValueCollection.Where(I => I.Tag.Name == bitItemDefinition.Number.ToString()).FirstOrDefault();
                        if (rtsacpItemValue == null)
                        {
                            rtsacpItemValue = new RTSACPItemValue(tempDef);
                            rtsacpItemValueCollection.Add(rtsacpItemValue);

                            //Need to update current values of Items
                            RTSACPItemValueResult rtsacpItemValueResult = rtsacpItemValueResultCollection.Where(RC => RC.Tag.Name == bitItemDefinition.Number.ToString()).FirstOrDefault();
                            var data = rtsacpItemValueResult.Value as byte[];
                            rtsacpItemValue.Value = ConvertToInteger(data);
                        }
                        // Example: Index 3 gives mask 8. A register holding 0x10 becomes 0x18 when
                        // the client bit is set and stays 0x10 when the bit is clear.
                        int bitMask = 1 << bitItemDefinition.Index;
                        int itemvalue = Convert.ToInt32(rtsacpItemValue.Value);

                        rtsacpItemValue.Value = Convert.ToBoolean(bitValues[bitVarIndex]) ? itemvalue | bitMask : itemvalue & ~bitMask;

                        //Update the bit index.
                        bitVarIndex++;
                    }
                }

                //Before Writing, update Items in IsContinuousProperty in DataItemDefinition
                if (rtsacpBitCompositeIntegerCommandDefinition.IsContinuous)
                {
                    //Update RTSACPCollection
                    RTSACPItemValueCollection writeValues = new RTSACPItemValueCollection();
                    RTSACPItemResultCollection writeResults = null;
                    DiagnosticInfoCollection writeDiagnostics = null;
                    foreach (RTSACPItemValue itemValue in rtsacpItemValueCollection)
                    {
                        writeValues.Add(itemValue);
                    }

                    // With IsContinuous, every changed register goes out in a single write
                    // request, and the batch status becomes both the return value and the result
                    // status.
                    statusCode = _DataSource.Write(context, writeValues, out writeResults, out writeDiagnostics);
                    result.StatusCode = (StatusCode)statusCode.Code;
                    // Only the first diagnostic of the batch is reported to the caller.
                    diagnosticInfo = writeDiagnostics[0];
                }
                else
                {
                    // Otherwise the registers are written one by one, in the order they were first
                    // referenced by the expressions.
                    foreach (RTSACPItemValue itemValue in rtsacpItemValueCollection)
                    {
                        // The first failing register's status is kept, so a later success does
                        // not hide it.
                        DiagnosticInfo itemDiagnosticInfo;
                        // Every register is written even after an earlier one fails; only the
                        // reported status stops changing.
                        StatusCode itemStatusCode = _DataSource.Write(context, itemValue, out rtsacpCommandResult, out itemDiagnosticInfo);
                        if (StatusCode.IsGood(statusCode))
                        {
                            statusCode = itemStatusCode;
                            result.StatusCode = rtsacpCommandResult.StatusCode;
                            diagnosticInfo = itemDiagnosticInfo;
                        }
                    }
                }

                // A failed write is only logged here, and the failing status is still what the
                // caller receives.
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (SOLRELIO.Definitions.ConfigurationException ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "BitCompositeIntegerWriteCommand::Write Item {0} is failed" + itemToWrite.Name, ex);
                statusCode = (StatusCode)ex.StatusCode;
                result.StatusCode = (StatusCode)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            // A configuration exception, such as a register write that cannot be framed after the
            // read succeeded, gives statusCode, result and diagnostics the exception's values.
            return statusCode;
        }

        /// <summary>
        /// Resolves the item's definition, walks its OR groups and bit expressions, and returns one
        /// RTSACPItem per distinct register. A register number with no definition is logged at
        /// debug level and skipped. A ConfigurationException for one expression is logged and
        /// stamps its status onto the returned ItemValueResult and diagnostic, with the last such
        /// exception winning, while the walk goes on to the next expression.
        /// </summary>
        private RTSACPItemCollection GetRTSACPItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            RTSACPItemCollection rtsacpItemCollection = new RTSACPItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            RTSACPCommandDefinition rtsacpCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToRead.Name);
            ItemValueResult itemValueResult = new ItemValueResult(new ItemIdentifier(itemToRead.Name), FDAStatusCodes.Good) { ClientHandle = itemToRead.ClientHandle, ServerHandle = itemToRead.ServerHandle };
            DiagnosticInfo statusInfo = new DiagnosticInfo(FDAStatusCodes.Good);
            foreach (OrExprDefinition orExprDefinition in rtsacpCommandDefinition.GetChildren())
            {
                foreach (BitEqualExpressionDefinition bitItemDefinition in orExprDefinition.GetChildren())
                {
                    try
                    {
                        RTSACPCommandDefinition registerDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                        if (registerDefinition != null)
                        {
                            RTSACPItem rtsacpItem = new RTSACPItem(registerDefinition);
                            // Duplicates are found by comparing Tag references, so the check
                            // relies on items built from the same register definition sharing one
                            // Tag object.
                            if (rtsacpItemCollection.Find(p => ReferenceEquals(p.Tag, rtsacpItem.Tag)) == null)
                                rtsacpItemCollection.Add(rtsacpItem);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::GetRTSACPItemCollection. RTSACPDataItemDefinition is not found for {0} ", bitItemDefinition.Number.ToString()));
                        }
                    }
                    catch (SOLRELIO.Definitions.ConfigurationException ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "BitCompositeIntegerWriteCommand::GetRTSACPItemCollection. RTSACPDataItemDefinition is not found for {0} " + bitItemDefinition.Number.ToString(), ex);
                        itemValueResult.StatusCode = (StatusCode)ex.StatusCode;
                        statusInfo = ex.DiagnosticInfo;
                    }
                }
            }
            values.Add(itemValueResult);
            diagnosticInfo = statusInfo;
            return rtsacpItemCollection;
        }

        /// <summary>
        /// Folds the bytes big-endian: {0x01, 0x02} gives 0x0102, which is 258. An empty array
        /// gives 0, and with more than four bytes the earlier ones are shifted out of the 32-bit
        /// result.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int value = 0;
            for (int i = 0; i < data.Count(); i++)
            {
                value <<= 8;
                value |= data[i];
            }
            return value;
        }
    }
}
