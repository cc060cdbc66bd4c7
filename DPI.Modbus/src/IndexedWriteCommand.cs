/*
 * Writes a value through an index/value register pair. It looks up the item's
 * IndexCommandDefinition and follows its DataItem element to a base definition. That definition's
 * ReadItem and WriteItem elements name two further definitions. It writes the index to the
 * WriteItem target and, only if that succeeds, writes the value to the ReadItem target. Each write
 * overwrites the result status and diagnostic, and a ConfigurationException is logged and reported
 * through them.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using System.Reflection;
using System.Threading;
using SOLRELIO.Definitions;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class IndexedWriteCommand : WriteCommand
    {
        public IndexedWriteCommand(IModbusDataSource dataSource) : base(dataSource)
        {
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Everything starts as Bad so an exit before any write reports failure.
            var statusCode = StatusCode.Bad;
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), FDAStatusCodes.Bad);
            diagnosticInfo = new DiagnosticInfo(FDAStatusCodes.Bad);
            try
            {
                var definition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as IndexCommandDefinition;

                var dataItemDefinition = definition.GetElement("DataItem") as ElementDefinition;

                var baseDataItemDefinition = (ConfigurationElement)_DataSource.ModbusConfiguration.GetDataItemDefinition(dataItemDefinition.Value);

                var readItemDefinition = baseDataItemDefinition.GetElement("ReadItem") as ElementDefinition;

                var writeItemDefinition = baseDataItemDefinition.GetElement("WriteItem") as ElementDefinition;

                var readIndex = _DataSource.ModbusConfiguration.GetDataItemDefinition(readItemDefinition.Value);

                var writeIndex = _DataSource.ModbusConfiguration.GetDataItemDefinition(writeItemDefinition.Value);

                ModbusItemResult modbusResult = null;

                //W R I T E   T H E   I N D E X
                statusCode = _DataSource.Write(context, new ModbusItemValue(writeIndex, definition.Index), out modbusResult, out diagnosticInfo);

                // The item result takes the Modbus result's status, while statusCode keeps the
                // data source's own return value; the two can differ.
                result.StatusCode = modbusResult.StatusCode;

                // The value is written only after a good index write, so it never lands under an
                // index that was not set.
                if (StatusCode.IsGood(modbusResult.StatusCode))
                {
                    //W R I T E   T H E    V A L U E
                    statusCode = _DataSource.Write(context, new ModbusItemValue(readIndex, itemToWrite.Value), out modbusResult, out diagnosticInfo);
                    result.StatusCode = modbusResult.StatusCode;
                }

            }
            catch (ConfigurationException ex)
            {
                // The log source is built as assembly name, declaring type and method name, tagged
                // with the current thread id.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, "" + Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name + "", "Configuration Exception in Write", ex);
                // statusCode is not touched here, so it stays Bad if the exception came before the
                // first write.
                result.StatusCode = ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }
            // The return value reflects the last write attempted, not necessarily
            // result.StatusCode.
            return statusCode;
        }
    }
}
