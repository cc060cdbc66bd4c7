/*
 * Read contract for Modbus-over-FF: reads one item or a collection and returns status, results and
 * diagnostics. It also maps generic items to Modbus-over-FF read parameters and accepts decoded
 * results.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.FF
{
    public interface IModbusOverFFReadCommand : IDisposable
    {
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo);
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
        ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead);
        void SetReadResult(ModbusOverFFItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection);
    }
}
