namespace SOLRELIO.RTSACP
{
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using System;
    using SOLRELIO.Definitions;
    using System.Reflection;
    using System.Threading;

    /// <summary>
    /// Indexed item.
    /// </summary>
    public class IndexedWriteCommand : WriteCommand
    {
        /// <summary>
        /// Create instance for Indexed write command.
        /// </summary>
        /// <param name="dataSource">Reference to DataSource</param>
        public IndexedWriteCommand(IRTSACPDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// This command works with the following logic:
        /// 1. It writes the index into the documented address
        /// 2. it (over)writes the value to the write address
        /// 
        /// There is no checking of the written values, if the values are successfully written. 
        /// Logic to check if the values are written should be added in the CLF in the corresponding formula
        /// or in the OPC client.
        /// </summary>
        /// <param name="context">Operation context</param>
        /// <param name="itemToWrite">Item value would be written to all member of the string item</param>
        /// <param name="result">Result of RTS-ACP Item written.</param>
        /// <param name="diagnosticInfo">Diagnostic information</param>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnStatus = StatusCode.Bad;

            result = new ItemResult(
                        new ItemIdentifier(itemToWrite.Name),
                        (uint)StatusCode.Bad);
            diagnosticInfo = new DiagnosticInfo((uint)StatusCode.Bad);

            try
            {
                // A missing definition or element makes the casts yield null and the next access
                // throw a NullReferenceException, which is not caught here.
                IndexCommandDefinition indexedCommand = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(itemToWrite.Name) as IndexCommandDefinition;
                SOLRELIO.Configuration.ElementDefinition dataItemDef = indexedCommand.GetElement("DataItem") as SOLRELIO.Configuration.ElementDefinition;
                RTSACPCommandDefinition rtsACPDataItemDefinition = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(dataItemDef.Value);
                SOLRELIO.Configuration.ElementDefinition readItemDef = rtsACPDataItemDefinition.GetElement("ReadItem") as SOLRELIO.Configuration.ElementDefinition;
                SOLRELIO.Configuration.ElementDefinition writeItemDef = rtsACPDataItemDefinition.GetElement("WriteItem") as SOLRELIO.Configuration.ElementDefinition;

                RTSACPCommandDefinition readCommand = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(readItemDef.Value);
                RTSACPCommandDefinition writeCommand = this._DataSource.RTSACPConfiguration.GetDataItemDefinition(writeItemDef.Value);

                RTSACPItemResult rtsItemResult = null;
                // The index goes to the item named WriteItem and the value to ReadItem; swapping
                // these changes which device address receives which.
                returnStatus = this._DataSource.Write(
                                context, 
                                new RTSACPItemValue(writeCommand, indexedCommand.Index),
                                out rtsItemResult, 
                                out diagnosticInfo);

                // The first write's result is reported if the value write is skipped.
                result.StatusCode = (StatusCode)rtsItemResult.StatusCode;

                if (StatusCode.IsGood(rtsItemResult.StatusCode))
                {
                    returnStatus = this._DataSource.Write(
                                context,
                                new RTSACPItemValue(readCommand, itemToWrite.Value),
                                out rtsItemResult,
                                out diagnosticInfo);

                    result.StatusCode = (StatusCode)rtsItemResult.StatusCode;
                }
            }
            catch (ConfigurationException ex)
            {
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Configuration Exception in Write",
                    ex);
                returnStatus = (StatusCode)ex.StatusCode;
                result.StatusCode = (StatusCode)ex.StatusCode;
                diagnosticInfo = ex.DiagnosticInfo;
            }

            return returnStatus;
        }
    }
}
