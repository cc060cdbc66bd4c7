// Stand-in for the wcl Bluetooth library (wcl.dll): a synchronous RFCOMM client. The link to a device
// is carried over TCP to 127.0.0.1 at the port that the setting gives for the device address.
// Setting: appSettings key "BluetoothStandInDevices" or else the environment variable
// BLUETOOTH_STANDIN_DEVICES, entries "ADDRESS|Name|Port" separated by ';' (ADDRESS in hex, 12 digits).
using System;
using System.Configuration;
using System.Globalization;
using System.Net.Sockets;

namespace wcl
{
    public delegate void wclConnectEventHandler(object sender, wclConnectEventArgs e);

    public class wclConnectEventArgs : EventArgs
    {
        public wclConnectEventArgs(int error)
        {
            Error = error;
        }

        public int Error { get; private set; }
    }

    /// <summary>
    /// A local Bluetooth radio.
    /// </summary>
    public class wclBluetoothRadio
    {
    }

    public static class wclUUIDs
    {
        public static readonly Guid SerialPortServiceClass_UUID = new Guid("00001101-0000-1000-8000-00805f9b34fb");
    }

    public enum wclTransport
    {
        trRFCOMM
    }

    public enum wclClientState
    {
        csDisconnected,
        csConnecting,
        csConnected
    }

    public static class wclErrors
    {
        public const int WCL_E_SUCCESS = 0;
        public const int WCL_E_DEVICE_NOT_FOUND = 1;
        public const int WCL_E_CONNECTION_FAILED = 2;
        public const int WCL_E_NOT_CONNECTED = 3;
        public const int WCL_E_TIMEOUT = 4;
        public const int WCL_E_READ_FAILED = 5;
        public const int WCL_E_WRITE_FAILED = 6;

        public static string wclGetErrorMessage(int error)
        {
            switch (error)
            {
                case WCL_E_SUCCESS: return "Success";
                case WCL_E_DEVICE_NOT_FOUND: return "Device not found";
                case WCL_E_CONNECTION_FAILED: return "Connection failed";
                case WCL_E_NOT_CONNECTED: return "Not connected";
                case WCL_E_TIMEOUT: return "Timeout";
                case WCL_E_READ_FAILED: return "Read failed";
                case WCL_E_WRITE_FAILED: return "Write failed";
                default: return "Unknown error " + error.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    public class wclBluetoothParams
    {
        public string Address { get; set; }

        public wclBluetoothRadio Radio { get; set; }

        public bool Authentication { get; set; }

        public Guid Service { get; set; }
    }

    public class wclSyncClient
    {
        private TcpClient m_client;

        public wclSyncClient()
        {
            BluetoothParams = new wclBluetoothParams();
            State = wclClientState.csDisconnected;
        }

        public event wclConnectEventHandler OnConnect;

        public event EventHandler OnDisconnect;

        public wclBluetoothParams BluetoothParams { get; private set; }

        public wclTransport Transport { get; set; }

        public wclClientState State { get; private set; }

        public bool DataAvailable
        {
            get { return m_client != null && m_client.Client.Available > 0; }
        }

        public uint DataSize
        {
            get { return m_client == null ? 0u : (uint)m_client.Client.Available; }
        }

        /// <summary>
        /// Connects to the device whose address the parameters give; returns 0 or an error code.
        /// </summary>
        public int Connect()
        {
            int port = FindPort(BluetoothParams.Address);
            if (port <= 0)
            {
                return wclErrors.WCL_E_DEVICE_NOT_FOUND;
            }
            try
            {
                State = wclClientState.csConnecting;
                m_client = new TcpClient();
                m_client.Connect("127.0.0.1", port);
                m_client.NoDelay = true;
                State = wclClientState.csConnected;
            }
            catch (SocketException)
            {
                m_client = null;
                State = wclClientState.csDisconnected;
                return wclErrors.WCL_E_CONNECTION_FAILED;
            }
            if (OnConnect != null)
            {
                OnConnect(this, new wclConnectEventArgs(wclErrors.WCL_E_SUCCESS));
            }
            return wclErrors.WCL_E_SUCCESS;
        }

        public int Disconnect()
        {
            if (m_client == null)
            {
                return wclErrors.WCL_E_NOT_CONNECTED;
            }
            m_client.Close();
            m_client = null;
            State = wclClientState.csDisconnected;
            if (OnDisconnect != null)
            {
                OnDisconnect(this, EventArgs.Empty);
            }
            return wclErrors.WCL_E_SUCCESS;
        }

        /// <summary>
        /// Reads up to size bytes, waiting at most timeout ms for the first; size returns the count read.
        /// </summary>
        public int Read(ref byte[] data, ref uint size, uint timeout)
        {
            if (m_client == null)
            {
                return wclErrors.WCL_E_NOT_CONNECTED;
            }
            try
            {
                if (!m_client.Client.Poll((int)Math.Min(timeout, int.MaxValue / 1000) * 1000, SelectMode.SelectRead))
                {
                    size = 0;
                    return wclErrors.WCL_E_TIMEOUT;
                }
                int read = m_client.GetStream().Read(data, 0, (int)Math.Min(size, (uint)data.Length));
                size = (uint)read;
                return read > 0 ? wclErrors.WCL_E_SUCCESS : wclErrors.WCL_E_READ_FAILED;
            }
            catch (Exception)
            {
                size = 0;
                return wclErrors.WCL_E_READ_FAILED;
            }
        }

        public int Write(byte[] data, uint size)
        {
            if (m_client == null)
            {
                return wclErrors.WCL_E_NOT_CONNECTED;
            }
            try
            {
                m_client.GetStream().Write(data, 0, (int)size);
                return wclErrors.WCL_E_SUCCESS;
            }
            catch (Exception)
            {
                return wclErrors.WCL_E_WRITE_FAILED;
            }
        }

        private static int FindPort(string address)
        {
            long wanted;
            if (string.IsNullOrEmpty(address)
                || !long.TryParse(address.Replace(":", string.Empty).Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out wanted))
            {
                return 0;
            }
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
            if (string.IsNullOrEmpty(setting))
            {
                return 0;
            }
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = entry.Split('|');
                long address2;
                int port;
                if (parts.Length == 3
                    && long.TryParse(parts[0].Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out address2)
                    && address2 == wanted
                    && int.TryParse(parts[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out port))
                {
                    return port;
                }
            }
            return 0;
        }
    }
}
