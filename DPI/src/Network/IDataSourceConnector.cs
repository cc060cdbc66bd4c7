using System;
using System.Collections.Generic;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    /// <summary>
    /// DataSource Connector
    /// The responsibility of this object is to initialize the communication channel
    /// and to make successful atttempt in connecting to the given device
    /// </summary>
    public interface IDataSourceConnector : IDisposable
    {
        /// <summary>
        /// Indicates if its connected to the Device
        /// </summary>
        bool IsConnected { get; set; }
        /// <summary>
        /// Upper bound on time for the connection attempt. The unit is fixed by the implementation.
        /// </summary>
        int MaxTime { get;}
        NamedProperties ConnectionProperties { get;}
        IDataSource DataSource { get; }
        DiagnosticInfo DiagnosticInfo { get; }
        DeviceIdentity Identity { get;}
        /// <summary>
        /// Typed as object, so the caller must know the concrete type stored in it.
        /// </summary>
        object SessionID { get; set; }
        /// <summary>
        /// Setup step run against this connector. IDeviceSetup.SetupDevice receives the connector
        /// itself.
        /// </summary>
        IDeviceSetup DeviceSetup { get; set;}
        string ConnectionID{ get; set; }
        List<String> LoggedInUsers { get; set;}

        /// <summary>
        /// True while a connection attempt is still running. Stop can end it.
        /// </summary>
        bool IsInProgress();
        /// <summary>
        /// Stops the connection process
        /// </summary>
        void Stop();

        /// <summary>
        /// Initializes variables to their default values and checks for errors.
        /// This function calls DataSource.SetConnectionParameters() and returns 
        /// IO error if one is encountered.
        /// </summary>
        /// <param name="connectionProperties">Properties object used for connection</param>
        /// <returns>Status Code object that contains DataSource.SetConnectionParameters() error</returns>
        StatusCode Initialize(NamedProperties connectionProperties);

        /// <summary>
        /// Opens a channel to the given device. Controls IO exceptions and retry mechanisms
        /// in case of IO error. 
        /// </summary>
        /// <returns>Diagnostic object that contains io errors</returns>
        DiagnosticInfo Connect();

        /// <summary>
        /// Collects the errors gathered during initialisation and connection, beyond the single
        /// DiagnosticInfo.
        /// </summary>
        DiagnosticInfoCollection GetErrors();

    }
}
