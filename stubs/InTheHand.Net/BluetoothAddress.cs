// Stand-in for 32feet.NET (InTheHand.Net.Personal) InTheHand.Net.BluetoothAddress: a 48-bit radio address.
// Only the members the callers use. See StandInDevices.cs for how the Bluetooth stand-in reaches devices.
using System;

namespace InTheHand.Net
{
    /// <summary>
    /// A Bluetooth device address (48 bits held in a long).
    /// </summary>
    public sealed class BluetoothAddress : IEquatable<BluetoothAddress>
    {
        private readonly long _Address;

        public BluetoothAddress(long address)
        {
            _Address = address & 0xFFFFFFFFFFFFL;
        }

        public long ToInt64()
        {
            return _Address;
        }

        /// <summary>
        /// Twelve upper-case hex digits with no separators, as 32feet prints it.
        /// </summary>
        public override string ToString()
        {
            return _Address.ToString("X12");
        }

        public bool Equals(BluetoothAddress other)
        {
            return !ReferenceEquals(other, null) && other._Address == _Address;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as BluetoothAddress);
        }

        public override int GetHashCode()
        {
            return _Address.GetHashCode();
        }
    }
}
