/*
 * Declares a disposable transfer controlled through Start and Stop, with IsInProgress showing
 * whether it runs, and reporting its start, progress, completion and failure through four events.
 */
namespace SOLRELIO.Client
{
    using System;

    /// <summary>
    /// Transfers data between the application and a device.
    /// </summary>
    public interface IDeviceDataTransfer : IDisposable
    {
        void Start();

        void Stop();

        bool IsInProgress { get; }

        int GetItemsToTransfer();

        event DataTransferStartedDelegate DataTransferStarted;

        event DataTransferStatusDelegate DataTransferStatus;

        event DataTransferCompletedDelegate DataTransferCompleted;

        event DataTransferErrorDelegate DataTransferError;
    }
}
