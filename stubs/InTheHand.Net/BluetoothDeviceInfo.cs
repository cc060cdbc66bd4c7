// Stand-in for 32feet.NET InTheHand.Net.Sockets.BluetoothDeviceInfo: what the stack knows of one device.
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public class BluetoothDeviceInfo
    {
        private readonly BluetoothAddress _Address;
        private string _Name;
        private bool _Authenticated;

        public BluetoothDeviceInfo(BluetoothAddress address)
        {
            _Address = address;
            Refresh();
        }

        public BluetoothAddress DeviceAddress
        {
            get { return _Address; }
        }

        /// <summary>
        /// The device name; the address text when the stack does not know the device.
        /// </summary>
        public string DeviceName
        {
            get { return _Name; }
            set { _Name = value; }
        }

        /// <summary>
        /// True when the device is paired (listed in the stand-in setting).
        /// </summary>
        public bool Authenticated
        {
            get { return _Authenticated; }
        }

        public bool Remembered
        {
            // Same value as Authenticated here; 32feet reports remembered and paired devices
            // separately.
            get { return _Authenticated; }
        }

        /// <summary>
        /// Reads the device's name and pairing state again.
        /// </summary>
        public void Refresh()
        {
            StandInDevice device = _Address == null ? null : StandInDevices.Find(_Address);
            _Name = device != null ? device.Name : (_Address != null ? _Address.ToString() : string.Empty);
            _Authenticated = device != null;
        }
    }
}
