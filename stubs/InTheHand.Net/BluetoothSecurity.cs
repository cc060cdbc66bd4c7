// Stand-in for 32feet.NET InTheHand.Net.Bluetooth.BluetoothSecurity: pairing with a device.
// A device listed in the stand-in setting (see StandInDevices.cs) pairs; any other address does not.
namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothSecurity
    {
        /// <summary>
        /// Pairs with the device; true when the device is known to the stand-in stack.
        /// </summary>
        public static bool PairRequest(BluetoothAddress device, string pin)
        {
            // Ignores the pin; 32feet pairs using it.
            return device != null && StandInDevices.Find(device) != null;
        }

        /// <summary>
        /// Removes the pairing; true when the device was known.
        /// </summary>
        public static bool RemoveDevice(BluetoothAddress device)
        {
            return device != null && StandInDevices.Find(device) != null;
        }
    }
}
