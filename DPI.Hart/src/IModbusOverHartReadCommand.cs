using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads Modbus items carried over HART, one at a time or as a collection.
    /// </summary>
    public interface IModbusOverHartReadCommand : IDisposable
    {
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo);
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
        /// <summary>
        /// Maps the requested items to the Modbus-over-HART items used to build request frames.
        /// </summary>
        ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead);
        /// <summary>
        /// Hands in the register results read for the frames built from GetReadCommandParameters;
        /// Read converts them afterwards, so this must be called before Read.
        /// </summary>
        void SetReadResult(ModbusOverHartItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection);
    }
}
