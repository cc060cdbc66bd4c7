/*
 * Writes an integer value into single register bits, where configuration maps each bit of the
 * value to one bit of some register. Write first calls GetXTERS232ItemCollection to list the
 * distinct registers named in the item's tree of OR expressions and bit-equal expressions. It
 * reads all of them in one call. It then walks the same tree in order, starting each register from
 * its read bytes through ConvertToInteger and setting or clearing one register bit per value bit.
 * The changed registers are written back either as one block or one at a time. The class derives
 * from CompositeIntegerWriteCommand but replaces its Write and keeps its own private helpers.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    public class BitCompositeIntegerWriteCommand : CompositeIntegerWriteCommand
    {
        public BitCompositeIntegerWriteCommand(IXTERS232DataSource dataSource)
          : base(dataSource)
        {
        }

        public override StatusCode Write(
          OperationContext context,
          ItemValue itemToWrite,
          out ItemResult result,
          out DiagnosticInfo diagnosticInfo)
        {
            // These defaults are Bad and S_BAD, so result still reports S_BAD on every early
            // return below.
            StatusCode statusCode = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), MessageId.S_BAD);
            diagnosticInfo = new DiagnosticInfo(MessageId.S_BAD);
            ItemValueResultCollection values = new ItemValueResultCollection();
            XTERS232ItemResult singleResult = null;
            try
            {
                // The out diagnosticInfo replaces the S_BAD default with the helper's status info.
                // That info is S_OK unless a ConfigurationException was caught while looking up
                // one of the referenced registers.
                XTERS232ItemCollection itemCollection = GetXTERS232ItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfos = null;
                XTERS232ItemValueResultCollection results = null;
                // All referenced registers are read before anything is changed, so the bits this
                // item does not map are written back with their current values.
                statusCode = _DataSource.Read(context, itemCollection, out results, out diagnosticInfos);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }
                // The value is converted to a 32-bit int and split into bits. BitConverter uses
                // the platform byte order and BitArray counts from the low bit of the first byte,
                // so on a little-endian platform bitArray.Get(n) is bit n of the value. For
                // example, 5 gives Get(0)=true, Get(1)=false and Get(2)=true.
                byte[] bytes = BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value));
                BitArray bitArray = new BitArray(bytes);
                // index counts bit-equal expressions in tree order and picks the bit of the value
                // that feeds the next expression. It must stay below 32, the length of bitArray.
                int index = 0;
                List<XTERS232ItemValue> itemValues = new List<XTERS232ItemValue>();
                // The definition is checked only after the read, so a failed read is reported
                // before a missing or wrongly typed definition.
                if (!(_DataSource.XTERS232Configuration.GetDataItemDefinition(itemToWrite.Name) is BitCompositeIntegerCommandDefinition definition))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: XTERS232CompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }
                foreach (OrExprDefinition orExprDefinition in (IEnumerable<IConfigurationElement>)definition.Children)
                {
                    foreach (BitEqualExpressionDefinition bitItemDefinition in (IEnumerable<IConfigurationElement>)orExprDefinition.Children)
                    {
                        // Number names the register's own data item definition. Its string form is
                        // also the Tag name used below to match pending values and read results.
                        XTERS232CommandDefinition dataItemDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(((ComparisionExpressionDefinition)bitItemDefinition).Number.ToString());
                        if (dataItemDefinition == null)
                        {
                            // index still advances when a register has no definition, so later
                            // expressions stay aligned with their bits of the value. The value bit
                            // for this expression is simply dropped.
                            ++index;
                            continue;
                        }
                        // Several expressions can target the same register. An existing pending
                        // value is reused, so each bit change builds on the earlier ones instead
                        // of starting again from the read value.
                        XTERS232ItemValue xters232ItemValue = itemValues.Where<XTERS232ItemValue>((Func<XTERS232ItemValue, bool>)(I => ((ConfigurationElement)I.Tag).Name == ((ComparisionExpressionDefinition)bitItemDefinition).Number.ToString())).FirstOrDefault<XTERS232ItemValue>();
                        if (xters232ItemValue == null)
                        {
                            xters232ItemValue = new XTERS232ItemValue(dataItemDefinition);
                            itemValues.Add(xters232ItemValue);
                            // A new pending value starts from that register's entry in results,
                            // the collection filled by the Read call above, matched by Tag name.
                            XTERS232ItemValueResult xters232ItemValueResult = results.Where<XTERS232ItemValueResult>((Func<XTERS232ItemValueResult, bool>)(RC => ((ConfigurationElement)RC.Tag).Name == ((ComparisionExpressionDefinition)bitItemDefinition).Number.ToString())).FirstOrDefault<XTERS232ItemValueResult>();
                            byte[] data = xters232ItemValueResult.Value as byte[];
                            xters232ItemValue.Value = ConvertToInteger(data);
                        }
                        // Example: a register read as 0x0102 (258) with expression Index 3 gives
                        // bitMask 8. A set value bit yields 258 | 8 = 266 (0x010A), and a clear
                        // one yields 258 & ~8 = 258.
                        int bitMask = 1 << ((ComparisionExpressionDefinition)bitItemDefinition).Index;
                        int registerValue = Convert.ToInt32(xters232ItemValue.Value);
                        xters232ItemValue.Value = !Convert.ToBoolean(bitArray.Get(index)) ? (registerValue & ~bitMask) : (registerValue | bitMask);
                        ++index;
                    }
                }
                // Continuous registers go out in one block write. Otherwise each register is
                // written alone, and result and statusCode keep the first failing write's
                // outcome.
                if (definition.IsContinuous)
                {
                    XTERS232ItemValueCollection writeValues = new XTERS232ItemValueCollection();
                    XTERS232ItemResultCollection writeResults = null;
                    DiagnosticInfoCollection diagnosticInfoCollection = null;
                    foreach (XTERS232ItemValue xters232ItemValue in itemValues)
                        writeValues.Add(xters232ItemValue);
                    // The block write returns one status for all registers, and that status is
                    // also copied into result. Only the first diagnostic of the returned
                    // collection is passed out.
                    statusCode = _DataSource.Write(context, writeValues, out writeResults, out diagnosticInfoCollection);
                    result.StatusCode = (MessageId)statusCode.Code;
                    diagnosticInfo = diagnosticInfoCollection[0];
                }
                else
                {
                    foreach (XTERS232ItemValue itemValue in itemValues)
                    {
                        DiagnosticInfo itemDiagnosticInfo;
                        StatusCode itemStatusCode = _DataSource.Write(context, itemValue, out singleResult, out itemDiagnosticInfo);
                        // statusCode still holds the good Read status when this loop starts, so
                        // the first write's outcome is always taken. Every register is still
                        // written even after an earlier write fails.
                        if (StatusCode.IsGood(statusCode))
                        {
                            statusCode = itemStatusCode;
                            result.StatusCode = (MessageId)singleResult.StatusCode;
                            diagnosticInfo = itemDiagnosticInfo;
                        }
                    }
                }
                if (!StatusCode.IsGood(statusCode))
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "BitCompositeIntegerWriteCommand::Write Item {0} is failed" + itemToWrite.Name, ex);
                // A ConfigurationException thrown anywhere in the try block becomes the returned
                // status, the result's status and the diagnostic instead of propagating. Other
                // exception types are not caught here.
                statusCode = (StatusCode)ex.StatusCode;
                result.StatusCode = (MessageId)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return statusCode;
        }

        /// <summary>
        /// Builds the read list for Write: one XTERS232Item per distinct register referenced by the
        /// bit-equal expressions. values receives a single entry for the requested item, carrying
        /// its client and server handles, with S_OK unless a lookup throws.
        /// </summary>
        private XTERS232ItemCollection GetXTERS232ItemCollection(
          ItemValue itemToRead,
          out ItemValueResultCollection values,
          out DiagnosticInfo diagnosticInfo)
        {
            XTERS232ItemCollection itemCollection = new XTERS232ItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            XTERS232CommandDefinition dataItemDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(itemToRead.Name);
            ItemValueResult itemValueResult = new ItemValueResult(new ItemIdentifier(itemToRead.Name), MessageId.S_OK)
            {
                ClientHandle = itemToRead.ClientHandle,
                ServerHandle = itemToRead.ServerHandle
            };
            DiagnosticInfo statusInfo = new DiagnosticInfo(MessageId.S_OK);
            // The children are walked two levels deep, OR expressions and then their bit-equal
            // expressions, the same order Write uses when it assigns value bits.
            foreach (OrExprDefinition orExprDefinition in (IEnumerable<IConfigurationElement>)((ConfigurationElement)dataItemDefinition).GetChildren())
            {
                foreach (BitEqualExpressionDefinition bitItemDefinition in (IEnumerable<IConfigurationElement>)orExprDefinition.GetChildren())
                {
                    // A ConfigurationException for one expression is recorded and the loop goes
                    // on, so the other registers are still listed. If several lookups fail, the
                    // last exception's status and diagnostic are the ones kept.
                    try
                    {
                        XTERS232CommandDefinition registerDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                        if (registerDefinition != null)
                        {
                            XTERS232Item itemdata = new XTERS232Item(registerDefinition);
                            // An item is added only if no collected item has a Tag equal to it by
                            // ==. This keeps a register referenced by several bits to a single
                            // read entry.
                            if (itemCollection.Find((Predicate<XTERS232Item>)(p => p.Tag == itemdata.Tag)) == null)
                                itemCollection.Add(itemdata);
                        }
                        else
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::GetXTERS232ItemCollection. XTERS232DataItemDefinition is not found for {0} ", bitItemDefinition.Number.ToString()));
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "BitCompositeIntegerWriteCommand::GetXTERS232ItemCollection. XTERS232DataItemDefinition is not found for {0} " + bitItemDefinition.Number.ToString(), ex);
                        itemValueResult.StatusCode = (MessageId)ex.StatusCode;
                        statusInfo = ex.DiagnosticInfo;
                    }
                }
            }
            values.Add(itemValueResult);
            diagnosticInfo = statusInfo;
            return itemCollection;
        }

        /// <summary>
        /// Folds the bytes big-endian, with the first byte most significant: [0x01, 0x02] gives
        /// 0x0102 = 258. An empty array gives 0, and with more than four bytes the leading ones are
        /// shifted out of the int.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int integer = 0;
            for (int index = 0; index < ((IEnumerable<byte>)data).Count<byte>(); ++index)
            {
                integer <<= 8;
                integer |= (int)data[index];
            }
            return integer;
        }
    }
}
