/*
 * Writes an integer value across bit fields of one or more registers. Each bit item definition
 * takes Size consecutive bits of the value and places them from bit Index upward in the register
 * named by its Number. Write gathers the referenced registers through GetXTERS232ItemCollection
 * and reads them in one call. It rebuilds each register from its read bytes through
 * ConvertToInteger and overwrites the field bits in definition order. It then writes the registers
 * back as one block or one at a time, depending on IsContinuous, so bits outside the configured
 * fields keep their read values.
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
    public class CompositeIntegerWriteCommand : WriteCommand
    {
        public CompositeIntegerWriteCommand(IXTERS232DataSource dataSource)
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
                // The out diagnosticInfo replaces the default with the helper's status info. That
                // info is S_OK unless a ConfigurationException was caught for one of the
                // referenced registers.
                XTERS232ItemCollection itemCollection = GetXTERS232ItemCollection(itemToWrite, out values, out diagnosticInfo);
                DiagnosticInfoCollection diagnosticInfos = (DiagnosticInfoCollection)null;
                XTERS232ItemValueResultCollection results = (XTERS232ItemValueResultCollection)null;
                // All referenced registers are read in one call before any change, and the read
                // values become the base for the write back.
                statusCode = _DataSource.Read(context, itemCollection, out results, out diagnosticInfos);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }

                // BitConverter uses the platform byte order and BitArray counts from the low bit
                // of the first byte, so on a little-endian platform bitArray.Get(n) is bit n of
                // the value.
                byte[] bytes = BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value));
                BitArray bitArray = new BitArray(bytes);
                // index is the next value bit to use. It runs on across all fields, so the fields
                // take the value's low bits in order, and their sizes together must not exceed 32.
                int index = 0;
                List<XTERS232ItemValue> itemValues = new List<XTERS232ItemValue>();
                // A missing BitItemDefinitions list is handled the same way as a missing or
                // wrongly typed definition.
                if (!(_DataSource.XTERS232Configuration.GetDataItemDefinition(itemToWrite.Name) is CompositeIntegerCommandDefinition definition) || definition.BitItemDefinitions == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerWriteCommand::Write: XTERS232CompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }

                foreach (BitItemDefinition bitItemDefinition in definition.BitItemDefinitions)
                {
                    // Number names the register's definition. Its string form is also the Tag name
                    // used below to match pending values and read results.
                    XTERS232CommandDefinition dataItemDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(bitItemDefinition.Number.ToString());
                    // Several fields can sit in the same register. Reusing the pending value lets
                    // their changes build on each other instead of restarting from the read value.
                    XTERS232ItemValue xters232ItemValue = itemValues.Where<XTERS232ItemValue>((Func<XTERS232ItemValue, bool>)(I => ((ConfigurationElement)I.Tag).Name == bitItemDefinition.Number.ToString())).FirstOrDefault<XTERS232ItemValue>();
                    if (xters232ItemValue == null)
                    {
                        xters232ItemValue = new XTERS232ItemValue(dataItemDefinition);
                        itemValues.Add(xters232ItemValue);
                        XTERS232ItemValueResult xters232ItemValueResult = results.Where<XTERS232ItemValueResult>((Func<XTERS232ItemValueResult, bool>)(RC => ((ConfigurationElement)RC.Tag).Name == bitItemDefinition.Number.ToString())).FirstOrDefault<XTERS232ItemValueResult>();
                        // A register with no read result ends the whole write with Bad before
                        // anything is written, because that register would have no base value.
                        if (xters232ItemValueResult == null)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerWriteCommand::Write: Read result is not found for {0}.", bitItemDefinition.Number.ToString()));
                            statusCode = StatusCode.Bad;
                            return statusCode;
                        }
                        byte[] data = xters232ItemValueResult.Value as byte[];
                        xters232ItemValue.Value = ConvertToInteger(data);
                    }
                    // The loop covers bits Index to Index + Size - 1, and a Size of zero or less
                    // uses no value bits. Example: value 6 (binary 110), a field with Index 4 and
                    // Size 3, and a register read as 0. Bit 4 is cleared and bits 5 and 6 are set,
                    // giving 96 (0x60), and the next field starts at value bit 3.
                    for (int i = bitItemDefinition.Index; i - bitItemDefinition.Index < bitItemDefinition.Size; ++i)
                    {
                        int bitMask = 1 << i;
                        // The register value is read again on each pass, so each bit change builds
                        // on the one before it.
                        int registerValue = Convert.ToInt32(xters232ItemValue.Value);
                        xters232ItemValue.Value = Convert.ToBoolean(bitArray.Get(index)) ? (registerValue | bitMask) : (registerValue & ~bitMask);
                        ++index;
                    }
                }
                // Continuous registers go out in one block write. Otherwise each is written alone,
                // and the returned status and result come from the first failed write, or from the
                // last write when all succeed.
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
                        StatusCode itemStatus = _DataSource.Write(context, itemValue, out singleResult, out DiagnosticInfo itemDiagnostic);
                        // The Read status held here is good when the loop starts, so the first
                        // write always sets statusCode, result and diagnosticInfo. Every register
                        // is written even after an earlier write fails.
                        if (StatusCode.IsGood(statusCode))
                        {
                            statusCode = itemStatus;
                            result.StatusCode = (MessageId)singleResult.StatusCode;
                            diagnosticInfo = itemDiagnostic;
                        }
                    }
                }
                if (!StatusCode.IsGood(statusCode))
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception Captured:", ex);
                // A ConfigurationException thrown anywhere in the try block becomes the returned
                // status, the result's status and the diagnostic instead of propagating.
                statusCode = (StatusCode)ex.StatusCode;
                result.StatusCode = (MessageId)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return statusCode;
        }

        /// <summary>
        /// Lists one XTERS232Item per distinct register named by the definition's bit item
        /// children. Children without a register definition are logged at debug level and left out.
        /// values receives a single entry for the requested item, carrying its client and server
        /// handles.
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
            foreach (BitItemDefinition child in (IEnumerable<IConfigurationElement>)((ConfigurationElement)dataItemDefinition).GetChildren())
            {
                // Each child is guarded on its own, so one failed lookup does not stop the others
                // from being listed. The caught status and diagnostic go into the single values
                // entry and the out diagnosticInfo, and the last failure wins.
                try
                {
                    XTERS232CommandDefinition registerDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(child.Number.ToString());
                    if (registerDefinition != null)
                    {
                        XTERS232Item itemdata = new XTERS232Item(registerDefinition);
                        // An item is added only if no collected item has a Tag equal to it by ==.
                        // This keeps a register shared by several fields to a single read entry.
                        if (itemCollection.Find((Predicate<XTERS232Item>)(p => p.Tag == itemdata.Tag)) == null)
                            itemCollection.Add(itemdata);
                    }
                    else
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerWriteCommand::GetXTERS232ItemCollection. XTERS232DataItemDefinition is not found for {0} ", child.Number.ToString()));
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Write:CompositeIntegerWriteCommand", ex);
                    itemValueResult.StatusCode = (MessageId)ex.StatusCode;
                    statusInfo = ex.DiagnosticInfo;
                }
            }
            values.Add(itemValueResult);
            diagnosticInfo = statusInfo;
            return itemCollection;
        }

        /// <summary>
        /// Folds the bytes big-endian: [0x00, 0x00, 0x01, 0x00] gives 256. An empty array gives 0,
        /// and with a fifth byte the first byte is shifted out of the int.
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
