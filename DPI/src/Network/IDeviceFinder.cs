/*
 * Describes how devices on a connection are scanned for: it is set up with connection properties,
 * then Find is run, and meanwhile the current poll address and device, the found device list and
 * the errors can be read.
 */
using System;
using SOLRELIO.Common;
namespace SOLRELIO.Network
{
    public interface IDeviceFinder : IDisposable
    {
        void Initialize(NamedProperties connectionProperties);

        /// <summary>
        /// Find Devices in the network
        /// </summary>
        void Find();
        void Reset ();
        void Stop();
        bool IsInProgress();
        NamedProperties ConnectionProperties { get; set; }
        int GetCurrentPollAddress();
        string GetCurrentPollDevice();
        DeviceIdentifierList GetDeviceList();
        DiagnosticInfoCollection GetErrors();
        IDataSource DataSource { get; }
        void RemoveDevices(string port);
        int GetMuxCount();
		void UpdateProgress(bool progress);
        void ReleaseInstance();
        /// <summary>
        /// Uses the OnTrafficUpdateDelegate signature, so handlers get the connection properties
        /// and an I/O buffer.
        /// </summary>
        event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
    }
}
