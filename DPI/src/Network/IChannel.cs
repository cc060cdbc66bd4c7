/*
 * Disposable contract for a communication channel: it connects with a status code and diagnostic
 * info, runs queries either asynchronously through IAsyncResult or synchronously returning a
 * response, and is started, stopped and shut down. Data sources request and release the channel,
 * and requests can be cancelled per session Guid. Traffic, device status and DTM command events
 * are raised.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Localization;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Interface <see cref="IChannel"/>
    /// </summary>
    public interface IChannel : IDisposable
    {
        StatusCode Connect(out DiagnosticInfo diagnosticInfo);

        IAsyncResult ExecuteQuery(IChannelQuery query);

        /// <summary>
        /// Free-frame variants mirror ExecuteQuery and ExecuteQuerySync with the same query type
        /// and return types.
        /// </summary>
        IAsyncResult ExecuteFreeFrameQuery(IChannelQuery query);

        IChannelResponse ExecuteQuerySync(IChannelQuery query);

        IChannelResponse ExecuteFreeFrameQuerySync(IChannelQuery query);

        void Shutdown();


        NamedProperties ConnectionProperties { get; set; }

        string Name { get; set; }

        bool IsRunning { get; set; }


        void RequestChannel(IDataSource dataSource);

        void ReleaseChannel(IDataSource dataSource);

        void Initialize(NamedProperties connectionProperties);

        void CancelRequests(Guid sessionID);

        void Start();
      

        void Stop();
       

        void DisposeRequestQueue();

        /// <summary>
        /// Traffic Updated delegate.
        /// </summary>
        event OnTrafficUpdateDelegate OnTrafficUpdatedEvent;

        /// <summary>
        /// Device Updated delegate.
        /// </summary>
        event OnDeviceUpdateDelegate OnDeviceStatusUpdateEvent;

        /// <summary>
        /// DTM Execute Commnad delegate.
        /// </summary>
        event OnDTMExecuteCommandDelegate OnDTMExecuteCommandEvent;
    }
}
