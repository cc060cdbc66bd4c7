// Stand-in for 32feet.NET InTheHand.Net.Sockets.BluetoothClient: RFCOMM client over the Windows stack.
// The stand-in reaches a device over TCP on 127.0.0.1 at the port its setting gives (StandInDevices.cs),
// so a device stand-in listening there answers as the remote serial-port service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using InTheHand.Net.Bluetooth;

namespace InTheHand.Net.Sockets
{
    public class BluetoothClient : IDisposable
    {
        private TcpClient _Tcp;

        public BluetoothClient()
        {
        }

        /// <summary>
        /// Whether the link asks for authentication (kept; the stand-in link needs none).
        /// </summary>
        public bool Authenticate { get; set; }

        /// <summary>
        /// Bytes received and not yet read.
        /// </summary>
        public int Available
        {
            get { return _Tcp != null && _Tcp.Client != null ? _Tcp.Available : 0; }
        }

        /// <summary>
        /// Sets the PIN used when the link is authenticated (kept; the stand-in link needs none).
        /// </summary>
        public void SetPin(string pin)
        {
            _Pin = pin;
        }

        private string _Pin;

        public bool Connected
        {
            get { return _Tcp != null && _Tcp.Connected; }
        }

        /// <summary>
        /// Lists the devices the stack knows. The stand-in's devices are all paired and remembered,
        /// so they are listed when remembered or authenticated devices are asked for.
        /// </summary>
        public BluetoothDeviceInfo[] DiscoverDevices(int maxDevices, bool authenticated, bool remembered, bool unknown, bool discoverableOnly)
        {
            List<BluetoothDeviceInfo> result = new List<BluetoothDeviceInfo>();
            if (!(authenticated || remembered || unknown))
            {
                return result.ToArray();
            }
            // Devices come only from the setting and discoverableOnly is ignored, whereas 32feet
            // searches for devices in range when unknown ones are asked for.
            foreach (StandInDevice device in StandInDevices.Load())
            {
                if (result.Count >= maxDevices)
                {
                    break;
                }
                result.Add(new BluetoothDeviceInfo(device.Address));
            }
            return result.ToArray();
        }

        /// <summary>
        /// Starts connecting to the service on the device; the callback runs when the attempt ends.
        /// </summary>
        public IAsyncResult BeginConnect(BluetoothAddress address, Guid service, AsyncCallback requestCallback, object state)
        {
            StandInDevice device = address == null ? null : StandInDevices.Find(address);
            if (device == null)
            {
                throw new SocketException((int)SocketError.HostNotFound);
            }
            _Tcp = new TcpClient();
            return _Tcp.BeginConnect(IPAddress.Loopback, device.Port, requestCallback, state);
        }

        public NetworkStream GetStream()
        {
            if (!Connected)
            {
                throw new InvalidOperationException("The client is not connected.");
            }
            return _Tcp.GetStream();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_Tcp != null)
            {
                _Tcp.Close();
                _Tcp = null;
            }
        }
    }
}
