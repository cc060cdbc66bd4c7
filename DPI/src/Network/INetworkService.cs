using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Configuration;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Delegate to invoke when value for Item(s) are updated
    /// </summary>
    /// <param name="itemValueResult">ItemValue Results to be sent to client</param>
    public delegate void ItemValueResultUpdateDelegate(ItemValueResult[] itemValueResult);

    /// <summary>
    /// Delegate to invoke when a variable value
    /// </summary>
    /// <param name="connectionProperties">Connection Properties for a device</param>
    /// <param name="bufferData">Buffered data</param>
    public delegate void TrafficUpdateDelegate(NamedProperties connectionProperties, DataAccess.IOBuffer bufferData);

    /// <summary>
    /// Delegate to invoke when Value for a tag is changed
    /// </summary>
    /// <param name="name">Name of the Item</param>
    /// <param name="value">Value of the Item</param>
    public delegate void ValueChangeDelegate(string name, object value);

    /// <summary>
    /// Maintains the communication channel and synchronization between the UI and the Device
    /// </summary>
    public interface INetworkService
    {
        #region IPC Service Interfaces

        /// <summary>
        /// Checks if port is available for the network connection 
        /// </summary>
        /// <param name="connectionString">Connection Properties</param>        
        /// <returns>Error code</returns>
        DiagnosticInfo IsComPortFree(string connectionString);

        /// <summary>
        /// User preference settings read by the network service.
        /// </summary>
        IPreferenceSettingModel   PreferenceSettingModel { get; }
        /// <summary>
        /// Returns the device id of a device
        /// </summary>
        /// <param name="connectionString">Connection information</param>
        /// <returns>ID of the device</returns>
        List<string> GetPolledDeviceList(string connectionString = "");

        /// <summary>
        /// Initializes a finder object which is used to find devices for a given connection information
        /// </summary>
        /// <param name="connectionString">Connection information</param>
        /// <param name="finder">Device finder instance</param>
        /// <returns>Error code</returns>
        DiagnosticInfo Poll(string connectionString, ref IDeviceFinder finder);

        /// <summary>
        /// Initiates a given connection 
        /// </summary>
        /// <param name="connectionString">Connection information</param>
        /// <param name="deviceConnection">Connection instance</param>
        /// <returns>Error code</returns>
        DiagnosticInfo ConnectDevice(string connectionString, ref IDataSourceConnector deviceConnection);

        /// <summary>
        /// Re-establishes the connection without arguments, so it depends on state held by the
        /// service.
        /// </summary>
        void ReConnect();
        
        /// <summary>
        /// To reset the device to default values
        /// </summary>
        /// <param name="connectionString">ConnectionProperty</param>
        /// <param name="finder">finder</param>
        /// <returns></returns>
        DiagnosticInfo Reset(string connectionString, ref IDeviceFinder finder);

        /// <summary>
        /// Disconnects the device with the given ID
        /// </summary>
        /// <param name="deviceID"></param>
        void DisconnectDevice(string deviceID);

        /// <summary>
        /// Notification Service interfaces
        /// </summary>        
        void DisconnectClient(string userID);
        /// <summary>
        /// Registers a client for notifications by user name. DisconnectClient removes it by user
        /// ID.
        /// </summary>
        void RegisterCallback(string userName, bool isDTM = false);

        /// <summary>
        /// Checks whether the device is available or not
        /// <para>If success returns true</para>
        /// </summary>
        /// <returns></returns>
        bool? IsDeviceAvailable(string userName, bool? isDTM);
        #endregion

        /// <summary>
        /// Events the service raises to clients: traffic, value changes, notifications, device
        /// status, item results and DTM commands.
        /// </summary>
        event TrafficUpdateDelegate OnTrafficUpdatedEvent;
        event ValueChangeDelegate OnValueChangeNotification;
        event ClientNotificationDelegate OnClientNotification;
        event ClientActiveDelegate OnClientActiveNotification;
        event DeviceStatusUpdateDelegate OnDeviceStatusNotification;
        event ItemValueResultUpdateDelegate OnItemValueResultNotification;
        event DTMExecuteCommandDelegate OnDTMExecuteCommandNotification;
    }
}
