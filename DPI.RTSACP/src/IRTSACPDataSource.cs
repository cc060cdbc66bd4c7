/*
 * Contract for a device data source that reads and writes at three levels: raw frames, single
 * items and item collections. Each returns a StatusCode and gives diagnostics through out
 * parameters. It also hands out converters and read or write commands looked up by name. It
 * exposes the device configuration, a settable address and the calling source, and it carries
 * initialization, encryption-start and user-level steps that report through DiagnosticInfo.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using System;

namespace SOLRELIO.RTSACP
{
    public interface IRTSACPDataSource : IDataSource, IDisposable
    {
        // Delegation of requests to the member data members
        StatusCode Read(SOLRELIO.Common.OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo);
        StatusCode Read(SOLRELIO.Common.OperationContext context, RTSACPItem item, out RTSACPItemValueResult result, out DiagnosticInfo info);
        StatusCode Read(SOLRELIO.Common.OperationContext context, RTSACPItemCollection itemCollection, out RTSACPItemValueResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);

        StatusCode Write(SOLRELIO.Common.OperationContext context, RTSACPFrame reqFrame, out RTSACPFrame resFrame, out DiagnosticInfo diagnosticInfo);
        StatusCode Write(SOLRELIO.Common.OperationContext context, RTSACPItemValue item, out RTSACPItemResult result, out DiagnosticInfo info);
        StatusCode Write(SOLRELIO.Common.OperationContext context, RTSACPItemValueCollection itemCollection, out RTSACPItemResultCollection resultCollection, out DiagnosticInfoCollection infoCollection);
        

        IHostToDeviceConverter GetHostToDeviceConvertor(string name);
        IDeviceToHostConverter GetDeviceToHostConvertor(string name);

        IReadCommand GetReadCommand(string name);
        IWriteCommand GetWriteCommand(string name);

        // Initialization methods
        DiagnosticInfo Initialize();
        DiagnosticInfo StartEncryption();
        DiagnosticInfo SetCurrentUserLevel();

        IRTSACPDeviceConfiguration RTSACPConfiguration { get; }
        // Properties
        int Address { set; get; }

        CallingSource CallingSourceName { get; set; }

        /// <summary>
        /// Get-only here, so callers can check the state but cannot change it through this
        /// interface.
        /// </summary>
        bool EncryptionStarted { get; }
    }
}
