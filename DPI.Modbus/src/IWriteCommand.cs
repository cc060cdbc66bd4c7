namespace SOLRELIO.Modbus
{
    #region using directives

    using SOLRELIO.Common;
    using SOLRELIO.Data;

    #endregion

    /// <summary>
    /// The interface exposed by all types that are able to 
    /// write items to a Modbus device.
    /// </summary>
    public interface IWriteCommand
    {
        /// <summary>
        /// Writes the value, quality and timestamp of a modbus address.
        /// </summary>
        /// <param name="context">The OperationContext.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result of operation.</param>
        /// <param name="diagnosticInfo">Diagnostic information if error occurred.</param>
        /// <returns>The overall operation status.</returns>
        StatusCode Write(
            OperationContext context,
            ItemValue itemToWrite,
            out ItemResult result,
            out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Writes an array of addresses to a Modbus device.
        /// </summary>
        /// <param name="context">The OperationContext.</param>
        /// <param name="itemToWrite">The items to write.</param>
        /// <param name="result">The result of operation.</param>
        /// <param name="diagnosticInfo">Diagnostic information if error occurred.</param>
        /// <returns>The overall operation status.</returns>
        StatusCode Write(
            OperationContext context,
            ItemValueCollection itemToWrite,
            out ItemResultCollection result,
            out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Converts item values to a modbus item values.
        /// </summary>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <returns>The modbus item values.</returns>
        ModbusItemValueCollection GetParameters(ItemValueCollection itemsToWrite);
    }
}
