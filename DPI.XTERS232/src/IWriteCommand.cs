using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Strategy chosen by name through GetWriteCommand; each implementation decides how one host
    /// item becomes one or more device writes.
    /// </summary>
    public interface IWriteCommand
    {
        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result item.</param>
        /// <param name="diagnosticInfo">The diagnostic information item</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result item.</param>
        /// <param name="diagnosticInfo">The diagnostic information item</param>
        /// <returns>
        /// StatusCode
        /// <param name="addressToWrite">Optional to pass the address handle to which value has to be written in the register.</param>
        /// </returns>
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo, int addressToWrite);
        
        /// <summary>
        /// Writes the specified items.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToWrite">The items to write.</param>
        /// <param name="result">The result items.</param>
        /// <param name="diagnosticInfo">The diagnostic information collection</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        StatusCode Write(OperationContext context, ItemValueCollection itemToWrite, out ItemResultCollection result, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Gets the parameter data and stores it in IRS232Item.
        /// </summary>
        /// <param name="itemsToWrite">ItemsToWrite from the command.</param>
        /// <returns>Collection of IIconRS232Item</returns>
        XTERS232ItemValueCollection GetParameters(ItemValueCollection itemsToWrite);
    }
}
