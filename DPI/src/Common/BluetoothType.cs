namespace SOLRELIO.Common
{
    /// <summary>
    /// Kind of Bluetooth link used by the device connection.
    /// </summary>
    public enum BluetoothType
    {
        /// <summary>
        /// Only Valid for BLUETOOTH
        /// </summary>
        Classic = 0,
        /// <summary>
        /// Only Valid for Telit BLE
        /// </summary>
        Telit_BLE = 1
    }
}
