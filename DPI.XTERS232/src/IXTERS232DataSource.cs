using SOLRELIO.Common;
using SOLRELIO.Network;
using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// <para>
    /// Interface for an IconRS232 data source.
    /// </para>
    /// </summary>
    public interface IXTERS232DataSource : IDataSource, IDisposable
    {
        /// <summary>
        /// Reads the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="item">The item to read.</param>
        /// <param name="result">The result of the read.</param>
        /// <param name="info">Diagnostic info.</param>
        /// <returns>StatusCode</returns>
        StatusCode Read(OperationContext context, XTERS232Item item, out XTERS232ItemValueResult result, out DiagnosticInfo info);

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="item">The item to write.</param>
        /// <param name="result">The result of the write.</param>
        /// <param name="info">Diagnostic info.</param>
        /// <returns>StatusCode</returns>
        StatusCode Write(OperationContext context, XTERS232ItemValue item, out XTERS232ItemResult result, out DiagnosticInfo info);
        
        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="item">The item to write.</param>
        /// <param name="result">The result of the write.</param>
        /// <param name="info">Diagnostic info.</param>
        /// <param name="addressToWrite">The address to write.</param>
        /// <returns>StatusCode</returns>
        StatusCode Write(OperationContext context, XTERS232ItemValue item, out XTERS232ItemResult result, out DiagnosticInfo info, int addressToWrite);

        /// <summary>
        /// Reads the specified item collection.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemCollection">The item collection to read.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="infoCollection">The info collection.</param>
        /// <returns>StatusCode</returns>
        StatusCode Read(OperationContext context, XTERS232ItemCollection itemCollection, out XTERS232ItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);

        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemCollection">The item collection to write.</param>
        /// <param name="resultCollection">The result collection.</param>
        /// <param name="infoCollection">The info collection.</param>
        /// <returns>StatusCode</returns>
        StatusCode Write(OperationContext context, XTERS232ItemValueCollection itemCollection, out XTERS232ItemResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);

        /// <summary>
        /// Reads the specified frame.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="reqFrame">The request frame.</param>
        /// <param name="resFrame">The response frame.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns>StatusCode</returns>
        StatusCode Read(OperationContext context, XTERS232Frame reqFrame, out XTERS232Frame resFrame, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Writes the specified frame.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="reqFrame">The request frame.</param>
        /// <param name="resFrame">The response frame.</param>
        /// <param name="diagnosticInfo">The diagnostic information.</param>
        /// <returns>StatusCode</returns>
        StatusCode Write(OperationContext context, XTERS232Frame reqFrame, out XTERS232Frame resFrame, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Gets the host to device converter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A host converter</returns>
        IHostToDeviceConverter GetHostToDeviceConvertor(string name);

        /// <summary>
        /// Gets the device to host converter.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A device converter</returns>
        IDeviceToHostConverter GetDeviceToHostConvertor(string name);

        /// <summary>
        /// Gets the read command.
        /// </summary>
        /// <param name="name">The read command name</param>
        /// <returns>A read command</returns>
        IReadCommand GetReadCommand(string name);

        /// <summary>
        /// Gets the write command.
        /// </summary>
        /// <param name="name">The write command name</param>
        /// <returns>A write command</returns>
        IWriteCommand GetWriteCommand(string name);

        /// <summary>Gets the configuration info.</summary>
        /// <value>The configuration info.</value>
        IXTERS232DeviceConfiguration XTERS232Configuration { get; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        int Address { get; set; }

        /// <summary>
        /// Gets or sets the name of the calling source.
        /// </summary>
        /// <value>
        /// The name of the calling source.
        /// </value>
        CallingSource CallingSourceName { get; set; }

        /// <summary>
        /// Initialize method to set the live connection
        /// </summary>
        DiagnosticInfo Initialize();
    }
}
