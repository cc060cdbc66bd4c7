/*
 * Reads generic items, singly or as a collection, and returns status and diagnostics. It also
 * turns a generic item collection into an RTSACP item collection, and SetReadResult takes RTSACP
 * results with their diagnostics back in.
 */
using SOLRELIO.Common;
using SOLRELIO.Data;
using System;
namespace SOLRELIO.RTSACP
{
    public interface IReadCommand : IDisposable
    {
        StatusCode Read(SOLRELIO.Common.OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo);
        StatusCode Read(SOLRELIO.Common.OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection);
        RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead);
        void SetReadResult(RTSACPItemValueResultCollection rtsACPResultcollection, DiagnosticInfoCollection readDiagInfoCollection);
    }
}
