namespace Belreto.Lantavo.SEHAManager.Mediators.Bluetooth
{
    /// <summary>
    /// A Bluetooth device found by the search. RawDevice is the object of the Bluetooth framework in
    /// use (a Franson RemoteService for the serial port profile); BluetoothDeviceAddress is the
    /// decimal 64-bit address of a BLE device.
    /// </summary>
    public class BaseBluetoothDevice
    {
        public string DeviceName { get; set; }

        /// <summary>
        /// Search sets this to "SPP" for every device it returns.
        /// </summary>
        public string ConnectionType { get; set; }

        public object RawDevice { get; set; }

        public string BluetoothDeviceAddress { get; set; }
    }
}
