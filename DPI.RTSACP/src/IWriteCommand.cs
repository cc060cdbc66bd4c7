/*
 * Writes a generic value collection and returns RTSACP results and diagnostics. GetParameters
 * turns generic values into RTSACP item values.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.RTSACP
{
    public interface IWriteCommand
    {
        StatusCode WriteAll(SOLRELIO.Common.OperationContext context, ItemValueCollection itemToWrite, out RTSACPItemResultCollection temResultCollection, out DiagnosticInfoCollection diagnosticInfo);
        RTSACPItemValueCollection GetParameters(ItemValueCollection itemsToWrite);
    }
}
