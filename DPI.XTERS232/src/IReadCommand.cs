using SOLRELIO.Common;
using SOLRELIO.Data;
using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Read commands split a host item into device items with GetReadCommandParameters, and map
    /// device results back with SetReadResult.
    /// </summary>
    public interface IReadCommand : IDisposable
    {
        /// <summary>
        /// Reads the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemToRead">The item to read.</param>
        /// <param name="result">The result item.</param>
        /// <param name="diagnosticInfo">The diagnostic information item</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Reads the specified items.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic information collection</param>
        /// <returns>
        /// StatusCode
        /// </returns>
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
        
        /// <summary>
        /// Gets the RS232 read command parameters.
        /// </summary>
        /// <param name="itemsToRead">The items to read.</param>
        /// <returns>A collection of items to read from the device</returns>
        XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead);

        /// <summary>
        /// Sets the read result.
        /// </summary>
        /// <param name="iconRS232Resultcollection">The iconRS232 result collection.</param>
        /// <param name="readDiagInfoCollection">The read diag info collection.</param>
        void SetReadResult(XTERS232ItemValueResultCollection iconRS232Resultcollection, DiagnosticInfoCollection readDiagInfoCollection);
    }
}
