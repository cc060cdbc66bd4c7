/*
 * Writes a boolean item by changing one bit of a register. The item's bit-index definition names
 * the register definition through its DataItem element. Write reads that register, turns its bytes
 * into an int with ConvertToInteger, sets or clears the bit at BitPosition, and writes the whole
 * register back. Missing configuration ends the write early with a Bad status and an S_BAD result.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    public class BitwiseIndexWriteCommand : WriteCommand
    {
        public BitwiseIndexWriteCommand(IXTERS232DataSource dataSource)
          : base(dataSource)
        {
        }

        public override StatusCode Write(
          OperationContext context,
          ItemValue itemToWrite,
          out ItemResult result,
          out DiagnosticInfo diagnosticInfo)
        {
            // Each early return below hands back these Bad and S_BAD defaults unchanged.
            StatusCode statusCode = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), MessageId.S_BAD);
            diagnosticInfo = new DiagnosticInfo(MessageId.S_BAD);
            XTERS232ItemValueResult sItemResult = null;
            XTERS232ItemResult singleResult = null;
            try
            {
                if (!(_DataSource.XTERS232Configuration.GetDataItemDefinition(itemToWrite.Name) is BitIndexCommandDefinition definition))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: XTERS232BitIndexCommandDefinition is not defined for {0}", itemToWrite.Name));
                    return statusCode;
                }
                // The DataItem child element's Value is the name of the register's data item
                // definition, which is looked up next.
                if (!(((ConfigurationElement)definition).GetElement("DataItem") is ElementDefinition element))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", (object)definition));
                    return statusCode;
                }
                XTERS232CommandDefinition dataItemDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(element.Value);
                if (dataItemDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: XTERS232CommandDefinition is not defined for {0}", (object)element.Value));
                    return statusCode;
                }
                XTERS232Item sItem = new XTERS232Item(dataItemDefinition);
                // The register is read first so that its other bits are written back unchanged.
                statusCode = _DataSource.Read(context, sItem, out sItemResult, out diagnosticInfo);
                // The item's own status decides whether to write. If it is bad or the value is
                // null, nothing is written, result stays S_BAD, and the method returns whatever
                // Read returned.
                if (StatusCode.IsGood(sItemResult.StatusCode) && sItemResult.Value != null)
                {
                    byte[] data = sItemResult.Value as byte[];
                    int integer = ConvertToInteger(data);
                    // Example: register bytes [0x00, 0x11] give 17. With BitPosition 2 the mask is
                    // 4, so a true value writes 17 | 4 = 21 and a false value writes 17 & ~4 = 17.
                    // Convert.ToBoolean treats any nonzero number as true and parses "True" and
                    // "False" strings.
                    int bitMask = 1 << definition.BitPosition;
                    XTERS232ItemValue itemdata = new XTERS232ItemValue(dataItemDefinition);
                    itemdata.Value = !Convert.ToBoolean(itemToWrite.Value) ? (integer & ~bitMask) : (integer | bitMask);
                    statusCode = _DataSource.Write(context, itemdata, out singleResult, out diagnosticInfo);
                    // result takes the item-level write status, while the method returns the
                    // overall status of the call.
                    result.StatusCode = (MessageId)singleResult.StatusCode;
                    if (!StatusCode.IsGood(statusCode))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", ((ConfigurationElement)definition).Name));
                    }
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", ((ConfigurationElement)definition).Name));
                }
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Read:BitwiseIndexWriteCommand", ex);
                // A ConfigurationException is turned into the returned status, the result's status
                // and the diagnostic. Other exception types pass through.
                statusCode = (StatusCode)ex.StatusCode;
                result.StatusCode = (MessageId)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return statusCode;
        }

        /// <summary>
        /// Shifts each byte in below the earlier ones, so the first byte ends up most significant;
        /// [0x00, 0x11] gives 17.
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
