using System;
using System.Collections.Generic;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Franson.BlueTools;

namespace Belreto.Lantavo.SEHAManager.Mediators.Bluetooth
{
    /// <summary>
    /// Searches the actuators in range over the Bluetooth stack (Franson BlueTools): devices whose
    /// name is a valid actuator name, each with its serial port service.
    /// </summary>
    public class BluetoothManager : IDisposable
    {
        /// <summary>
        /// Volatile, so a StopSearch call from another thread is seen by the search loop without a
        /// lock.
        /// </summary>
        private volatile bool searchStopped;

        /// <summary>
        /// Internal, so instances come from BluetoothManagerFactory.Current.
        /// </summary>
        internal BluetoothManager()
        {
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Returns the actuators found; a device without a serial port service is left out. A search
        /// stopped by StopSearch returns what was found until then.
        /// </summary>
        public IList<BaseBluetoothDevice> Search()
        {
            // The configured framework must equal "FRANSON" exactly, case included. Any other
            // value, null too, throws before the stack is touched.
            if (!"FRANSON".Equals(ActuatorConfigurationManager.BtFramework))
            {
                throw new NotSupportedException("Bluetooth search needs the FRANSON framework.");
            }

            // Reset on entry, so a StopSearch made before Search starts is forgotten.
            searchStopped = false;
            List<BaseBluetoothDevice> result = new List<BaseBluetoothDevice>();
            // Only the first network is searched. With no network the result is empty.
            Network[] networks = Manager.GetManager().Networks;
            if (networks.Length == 0)
            {
                return result;
            }

            foreach (Device device in networks[0].DiscoverDevices())
            {
                // Checked between devices, so the service lookup of the device in hand always
                // completes.
                if (searchStopped)
                {
                    break;
                }
                RemoteDevice remoteDevice = device as RemoteDevice;
                if (remoteDevice == null || !Domain.Actuator.Actuator.IsAValidBluetoothName(remoteDevice.Name))
                {
                    continue;
                }
                Service[] services = remoteDevice.DiscoverServices(ServiceType.SerialPort);
                if (services.Length == 0)
                {
                    continue;
                }
                result.Add(new BaseBluetoothDevice
                {
                    DeviceName = Domain.Actuator.Actuator.ParseBluetoothDeviceName(remoteDevice.Name),
                    ConnectionType = "SPP",
                    RawDevice = services[0],
                    BluetoothDeviceAddress = remoteDevice.Address.ToString()
                });
            }
            return result;
        }

        public void StopSearch()
        {
            searchStopped = true;
        }

        /// <summary>
        /// Stops any search first. Later calls skip the Manager dispose because IsDisposed is
        /// already set.
        /// </summary>
        public void Dispose()
        {
            StopSearch();
            if (!IsDisposed)
            {
                IsDisposed = true;
                Manager.GetManager().Dispose();
            }
        }
    }
}
