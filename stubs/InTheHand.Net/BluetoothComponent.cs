// Stand-in for 32feet.NET InTheHand.Net.Bluetooth.BluetoothComponent (async discovery component). The
// callers only construct it over a client; no event is raised by the stand-in.
using InTheHand.Net.Sockets;

namespace InTheHand.Net.Bluetooth
{
    public class BluetoothComponent : System.ComponentModel.Component
    {
        private readonly BluetoothClient _Client;

        public BluetoothComponent(BluetoothClient cli)
        {
            _Client = cli;
        }
    }
}
