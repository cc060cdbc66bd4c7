/*
 * Holds what is known about a discovered Bluetooth device: the remote-service object, name,
 * connection type and address, all set at construction with getters only. ChannelFactory reads
 * ConnectionType and BLEDeviceAddress from it and passes getInfo() on to the channel constructors.
 */
using Franson.BlueTools;
using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public class BluetoothDeviceInfo : IDeviceInfo
    {
        /// <summary>
        /// Kept as object; ChannelFactory casts it to the type its configured framework expects.
        /// </summary>
        private object m_RemoteService;
        private string m_DeviceName;
        private string m_ConnectionType;
        private string m_BLEDeviceAddress;

        public BluetoothDeviceInfo(object remoteService, string deviceName, string connectionType, string bluetoothDeviceAddress)
        {
            // Every instance gets a new Guid, even for the same device, so Id tells instances
            // apart rather than devices.
            Id = Guid.NewGuid();
            m_RemoteService = remoteService;
            m_DeviceName = deviceName;
            m_ConnectionType = connectionType;
            m_BLEDeviceAddress = bluetoothDeviceAddress;
        }

        public object RemoteService
        {
            get
            {
                return m_RemoteService;
            }
        }

        public string ConnectionType
        {
            get
            {
                return m_ConnectionType;
            }
        }

        public string BLEDeviceAddress
        {
            get
            {
                return m_BLEDeviceAddress;
            }
        }

        public Guid Id { get; private set; }

        /// <summary>
        /// Returns the same object as RemoteService; this is the IDeviceInfo route ChannelFactory
        /// uses.
        /// </summary>
        public object getInfo()
        {
            return m_RemoteService;
        }

        public string DeviceName
        {
            get
            {
                return m_DeviceName;
            }
        }
    }
}
