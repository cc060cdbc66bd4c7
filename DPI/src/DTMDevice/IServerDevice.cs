using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Client;
using SOLRELIO.Feature;
namespace SOLRELIO.DTMDevice
{
    /// <summary>
    /// Interface to implement the public methods to be implemented by a server device 
    /// </summary>
    public interface IServerDevice : IDeviceBase
    {
        #region Properties

        /// <summary>
        /// Gets the IDataSource instance .
        /// </summary>
        /// <value>The data source.</value>
        IDataSource DataSource { get; }

        #endregion

        /// <summary>
        /// Closes the link to the device's data source.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Reads the values.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToRead">The list of addresses of VariableID and PropertyID to read.</param>
        /// <param name="values">The values read.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Reads the value.
        /// </summary>
        /// <returns>StatusCode</returns>
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Writes the list of values.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToWrite">The list of items to write.</param>
        /// <param name="results">The list of results.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The result.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);
    }
}
