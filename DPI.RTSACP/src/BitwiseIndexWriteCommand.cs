/*
 * Sets or clears one bit of a single device register on behalf of a boolean item. The item's
 * BitIndexCommandDefinition supplies the bit position and, through its DataItem element, the name
 * of the register definition. The register is read, the bit at BitPosition is forced to the client
 * value, and the whole register is written back. A missing definition ends the call with Bad, and
 * a ConfigurationException replaces status, result and diagnostics with the exception's values.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.RTSACP
{
    public class BitwiseIndexWriteCommand : WriteCommand
    {
        public BitwiseIndexWriteCommand(IRTSACPDataSource dataSource)
            :base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // These defaults are set before the try so that the early returns below hand back Bad
            // along with populated out values.
            StatusCode statusCode = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 0x80000000u);
            diagnosticInfo = new DiagnosticInfo(0x80000000u);

            RTSACPItemValueResult rtsacpCommandResult = null;
            RTSACPItemResult rtsacpItemResult = null;

            try
            {
                BitIndexCommandDefinition bitIndexCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitIndexCommandDefinition;

                if(bitIndexCommandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: RTSACPBitIndexCommandDefinition is not defined for {0}", itemToWrite.Name));
                    return statusCode;
                }

                // The Value of the DataItem element holds the name under which the target
                // register's definition is configured.
                ElementDefinition elementDefinition = bitIndexCommandDefinition.GetElement("DataItem") as ElementDefinition;
                if (elementDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", bitIndexCommandDefinition));
                    return statusCode;
                }
                RTSACPCommandDefinition rtsacpCommandDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(elementDefinition.Value);
                if (rtsacpCommandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: RTSACPCommandDefinition is not defined for {0}", elementDefinition.Value));
                    return statusCode;
                }

                RTSACPItem rtsacpItem = new RTSACPItem(rtsacpCommandDefinition);
                //Read The Master Register
                statusCode = this._DataSource.Read(context, rtsacpItem, out rtsacpCommandResult, out diagnosticInfo);
                // Success is judged from the per-item result rather than from the status the call
                // returns. On failure the method logs and returns whatever status Read returned,
                // leaving result at its initial code.
                if (StatusCode.IsGood(rtsacpCommandResult.StatusCode) && rtsacpCommandResult.Value != null)
                {
                    var value = rtsacpCommandResult.Value as byte[];
                    int newValue = ConvertToInteger(value);
                    // BitPosition 0 gives mask 1, and BitPosition 7 gives 128.
                    int bitMask = 1 << bitIndexCommandDefinition.BitPosition;
                    RTSACPItemValue rtsacpItemValue = new RTSACPItemValue(rtsacpCommandDefinition);
                    // Convert.ToBoolean treats any nonzero number as true. Example: a register
                    // holding 0x0F with BitPosition 4 becomes 0x1F for true, and with BitPosition
                    // 0 and false it becomes 0x0E.
                    rtsacpItemValue.Value = Convert.ToBoolean(itemToWrite.Value) ? newValue | bitMask : newValue & ~bitMask;
                    statusCode = _DataSource.Write(context, rtsacpItemValue, out rtsacpItemResult, out diagnosticInfo);
                    // result carries the device's per-item status, while the returned value is the
                    // status of the write call itself.
                    result.StatusCode = rtsacpItemResult.StatusCode;
                    if (!StatusCode.IsGood(statusCode))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", bitIndexCommandDefinition.Name));
                    }
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", bitIndexCommandDefinition.Name));
                }
            }
            catch (SOLRELIO.Definitions.ConfigurationException ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Configuration Exception in Read:BitwiseIndexWriteCommand", ex);
                statusCode = (StatusCode)ex.StatusCode;
                result.StatusCode = (StatusCode)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            return statusCode;
        }

        /// <summary>
        /// Big-endian fold of the register bytes: {0x12, 0x34} gives 0x1234. An empty array gives
        /// 0, and only the last four bytes of a longer array survive.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int value = 0;
            for(int i=0;i<data.Count();i++)
            {
                value <<= 8;
                value |= data[i];
            }
            return value;
        }
    }
}
