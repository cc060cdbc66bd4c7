// Stand-in for the Windows Runtime Bluetooth LE API (Windows.Devices.Bluetooth.BluetoothLEDevice, Windows.winmd).
// A device is reached over TCP on 127.0.0.1 at the port its setting gives: appSettings key
// "BluetoothStandInDevices" or else the environment variable BLUETOOTH_STANDIN_DEVICES, entries
// "ADDRESS|Name|Port" separated by ';' (ADDRESS in hex). See GattTerminal.cs for the GATT side.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Foundation;

namespace Windows.Devices.Bluetooth
{
    public enum BluetoothConnectionStatus
    {
        Disconnected = 0,
        Connected = 1
    }

    public sealed class BluetoothLEDevice : IDisposable
    {
        private readonly GattTerminal _Terminal;

        private BluetoothLEDevice(ulong address, string name, TcpClient link)
        {
            BluetoothAddress = address;
            Name = name;
            _Terminal = new GattTerminal(link, OnLinkClosed);
        }

        public ulong BluetoothAddress { get; private set; }

        public string Name { get; private set; }

        public BluetoothConnectionStatus ConnectionStatus
        {
            get { return _Terminal.IsOpen ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected; }
        }

        /// <summary>
        /// Raised only when the link closes, never when it opens, unlike Windows, which raises it
        /// on every change of ConnectionStatus.
        /// </summary>
        public event TypedEventHandler<BluetoothLEDevice, object> ConnectionStatusChanged;

        /// <summary>
        /// The device with the address, connected; null when the device is not known or does not answer.
        /// </summary>
        public static Task<BluetoothLEDevice> FromBluetoothAddressAsync(ulong bluetoothAddress)
        {
            return Task.Run(() =>
            {
                foreach (KeyValuePair<ulong, Tuple<string, int>> device in LoadDevices())
                {
                    if (device.Key != bluetoothAddress)
                    {
                        continue;
                    }
                    TcpClient link = new TcpClient();
                    try
                    {
                        link.Connect(IPAddress.Loopback, device.Value.Item2);
                    }
                    catch (SocketException)
                    {
                        link.Close();
                        return null;
                    }
                    return new BluetoothLEDevice(bluetoothAddress, device.Value.Item1, link);
                }
                return (BluetoothLEDevice)null;
            });
        }

        /// <summary>
        /// The services of the device with the UUID (the device offers the Terminal I/O service only).
        /// </summary>
        public Task<GattDeviceServicesResult> GetGattServicesForUuidAsync(Guid serviceUuid)
        {
            List<GattDeviceService> services = new List<GattDeviceService>();
            if (serviceUuid == GattTerminal.ServiceUuid)
            {
                services.Add(new GattDeviceService(serviceUuid, _Terminal));
            }
            GattCommunicationStatus status = _Terminal.IsOpen ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
            return Task.FromResult(new GattDeviceServicesResult(status, services));
        }

        public void Dispose()
        {
            _Terminal.Close();
        }

        private void OnLinkClosed()
        {
            TypedEventHandler<BluetoothLEDevice, object> handler = ConnectionStatusChanged;
            if (handler != null)
            {
                handler(this, null);
            }
        }

        private static Dictionary<ulong, Tuple<string, int>> LoadDevices()
        {
            string setting = null;
            try
            {
                setting = ConfigurationManager.AppSettings["BluetoothStandInDevices"];
            }
            catch (ConfigurationErrorsException)
            {
            }
            if (string.IsNullOrEmpty(setting))
            {
                setting = Environment.GetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES");
            }
            Dictionary<ulong, Tuple<string, int>> devices = new Dictionary<ulong, Tuple<string, int>>();
            if (string.IsNullOrEmpty(setting))
            {
                return devices;
            }
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                ulong address;
                int port;
                if (parts.Length == 3
                    && ulong.TryParse(parts[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address)
                    && int.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
                {
                    devices[address] = Tuple.Create(parts[1], port);
                }
            }
            return devices;
        }
    }
}
