namespace SOLRELIO.Network
{
    using SOLRELIO.Common;
    using SOLRELIO.Data;

    /// <summary>
    /// The core write operations of a data source. Device sources override them; the base versions
    /// write nothing and return Bad, as the base reads do.
    /// </summary>
    public partial class DataSource
    {
        #region Synchronous Write Core Overloads

        /// <summary>
        /// Writes the specified items to device.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="results">The write results.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Bad tells callers that this source cannot write. The ref results and diagnostics are
            // left exactly as the caller passed them.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Writes the specified items to the device at the given address.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemsToWrite">The items to write.</param>
        /// <param name="results">The write results.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <param name="addressToWrite">The address to write.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos, int addressToWrite)
        {
            // Same as the overload above. The address is ignored, and nothing is sent.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Writes the specified item to device and returns the raw response bytes.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="itemToWrite">The item to write.</param>
        /// <param name="result">The response bytes.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Write(OperationContext context, ItemValue itemToWrite, out byte[] result, out DiagnosticInfo diagnosticInfo)
        {
            // Out parameters must be assigned on every path, so the base returns nulls. Callers
            // must check the status before reading result.
            result = null;
            diagnosticInfo = null;
            return StatusCode.Bad;
        }

        #endregion

        #region Firmware Download

        /// <summary>
        /// Sends a firmware download request (function code 100).
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="RequestMsgId">The request message id.</param>
        /// <param name="ProgramType">The program type.</param>
        /// <param name="results">The response.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // No request is sent. The ref response and diagnostics stay as the caller passed them,
            // so a caller that ignores Bad would read its own input.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Sends a firmware download request (function code 100), with the diagnostics as a collection.
        /// </summary>
        public virtual StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult results, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The collection is null, not empty, so callers must test the status or null before
            // enumerating it.
            diagnosticInfoCollection = null;
            return StatusCode.Bad;
        }

        /// <summary>
        /// Sends one firmware load block (function code 100).
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="RequestMsgId">The request message id.</param>
        /// <param name="loadBlock">The load block.</param>
        /// <param name="nextAddress">The next address.</param>
        /// <param name="dummyOperation">True for a dummy operation.</param>
        /// <param name="IsApplicationupgrade">True for an application upgrade.</param>
        /// <param name="results">The response.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref FWDResponseResult results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // No block is sent, so nextAddress and the upgrade flags have no effect here.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Sends one firmware load block (function code 100), with the diagnostics as a collection.
        /// </summary>
        public virtual StatusCode WriteFC100Upgrade(OperationContext context, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade, ref FWDResponseResult results, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            diagnosticInfoCollection = null;
            // Null, not an empty collection. The status must be checked before enumerating it.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Sends a 128-byte firmware request.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="RequestMsgId">The request message id.</param>
        /// <param name="ProgramType">The program type.</param>
        /// <param name="results">The response.</param>
        /// <param name="diagnosticInfos">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode Write128Byte(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult results, ref DiagnosticInfo[] diagnosticInfos)
        {
            // Nothing is sent, and the ref arguments stay unchanged.
            return StatusCode.Bad;
        }

        /// <summary>
        /// Writes numOfReg firmware registers starting at startReg on the slave.
        /// </summary>
        /// <param name="context">The operation context.</param>
        /// <param name="slaveAddress">The slave address.</param>
        /// <param name="startReg">The first register.</param>
        /// <param name="numOfReg">The number of registers.</param>
        /// <param name="regData">The register values.</param>
        /// <param name="diagnosticInfo">The diagnostic infos.</param>
        /// <returns>StatusCode</returns>
        public virtual StatusCode WriteFWDownloadItems(OperationContext context, byte slaveAddress, short startReg, byte numOfReg, int[] regData, out DiagnosticInfoCollection diagnosticInfo)
        {
            diagnosticInfo = null;
            // No registers are written, whatever startReg, numOfReg or regData hold. The
            // diagnostics come back null.
            return StatusCode.Bad;
        }

        #endregion
    }
}
