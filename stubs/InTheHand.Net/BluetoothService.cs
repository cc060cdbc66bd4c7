// Stand-in for 32feet.NET InTheHand.Net.Bluetooth.BluetoothService: the service class ids the callers use.
using System;

namespace InTheHand.Net.Bluetooth
{
    public static class BluetoothService
    {
        /// <summary>
        /// Serial Port Profile (SPP), the Bluetooth base UUID with short id 0x1101.
        /// </summary>
        public static readonly Guid SerialPort = new Guid(0x00001101, 0x0000, 0x1000, 0x80, 0x00, 0x00, 0x80, 0x5F, 0x9B, 0x34, 0xFB);
    }
}
