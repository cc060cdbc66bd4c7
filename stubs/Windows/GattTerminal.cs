// Stand-in for the Windows Runtime GATT client API (Windows.Devices.Bluetooth.GenericAttributeProfile, Windows.winmd)
// and for the peripheral side of the Terminal I/O (serial over GATT) service the callers use: bytes written to the
// UART RX data characteristic go out on the device link; bytes arriving on the link are notified on the UART TX data
// characteristic (in pieces of the MTU), once notification is enabled. Enabling the TX credit indication grants the
// host credits and enabling the TX MTU indication announces the MTU, as a Terminal I/O peripheral does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Devices.Bluetooth.GenericAttributeProfile
{
    public enum GattCommunicationStatus
    {
        Success = 0,
        Unreachable = 1,
        ProtocolError = 2,
        AccessDenied = 3
    }

    public enum GattClientCharacteristicConfigurationDescriptorValue
    {
        None = 0,
        Notify = 1,
        Indicate = 2
    }

    public sealed class GattDeviceServicesResult
    {
        internal GattDeviceServicesResult(GattCommunicationStatus status, IReadOnlyList<GattDeviceService> services)
        {
            Status = status;
            Services = services;
        }

        public GattCommunicationStatus Status { get; private set; }

        public IReadOnlyList<GattDeviceService> Services { get; private set; }
    }

    public sealed class GattCharacteristicsResult
    {
        internal GattCharacteristicsResult(GattCommunicationStatus status, IReadOnlyList<GattCharacteristic> characteristics)
        {
            Status = status;
            Characteristics = characteristics;
        }

        public GattCommunicationStatus Status { get; private set; }

        public IReadOnlyList<GattCharacteristic> Characteristics { get; private set; }
    }

    public sealed class GattWriteResult
    {
        internal GattWriteResult(GattCommunicationStatus status)
        {
            Status = status;
        }

        public GattCommunicationStatus Status { get; private set; }
    }

    public sealed class GattValueChangedEventArgs
    {
        internal GattValueChangedEventArgs(IBuffer value)
        {
            CharacteristicValue = value;
            Timestamp = DateTimeOffset.Now;
        }

        public IBuffer CharacteristicValue { get; private set; }

        public DateTimeOffset Timestamp { get; private set; }
    }

    public sealed class GattDeviceService : IDisposable
    {
        private readonly GattTerminal _Terminal;

        internal GattDeviceService(Guid uuid, GattTerminal terminal)
        {
            Uuid = uuid;
            _Terminal = terminal;
        }

        public Guid Uuid { get; private set; }

        /// <summary>
        /// The characteristic of the service with the UUID; none when the service has no such characteristic.
        /// </summary>
        public Task<GattCharacteristicsResult> GetCharacteristicsForUuidAsync(Guid characteristicUuid)
        {
            // The service UUID is not consulted, so every service object of this terminal finds
            // the same characteristics. Windows looks only within that service.
            List<GattCharacteristic> characteristics = new List<GattCharacteristic>();
            GattCharacteristic characteristic = _Terminal.GetCharacteristic(characteristicUuid);
            if (characteristic != null)
            {
                characteristics.Add(characteristic);
            }
            GattCommunicationStatus status = _Terminal.IsOpen ? GattCommunicationStatus.Success : GattCommunicationStatus.Unreachable;
            return Task.FromResult(new GattCharacteristicsResult(status, characteristics));
        }

        /// <summary>
        /// Nothing is released here. In Windows, disposing a service closes the service object.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class GattCharacteristic
    {
        private readonly GattTerminal _Terminal;

        internal GattCharacteristic(Guid uuid, GattTerminal terminal)
        {
            Uuid = uuid;
            _Terminal = terminal;
        }

        public Guid Uuid { get; private set; }

        public event TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> ValueChanged;

        internal GattClientCharacteristicConfigurationDescriptorValue Configuration { get; private set; }

        public Task<GattCommunicationStatus> WriteValueAsync(IBuffer value)
        {
            return Task.FromResult(_Terminal.Write(this, value.ToArray()));
        }

        public Task<GattWriteResult> WriteValueWithResultAsync(IBuffer value)
        {
            return Task.FromResult(new GattWriteResult(_Terminal.Write(this, value.ToArray())));
        }

        public Task<GattCommunicationStatus> WriteClientCharacteristicConfigurationDescriptorAsync(GattClientCharacteristicConfigurationDescriptorValue clientCharacteristicConfigurationDescriptorValue)
        {
            if (!_Terminal.IsOpen)
            {
                return Task.FromResult(GattCommunicationStatus.Unreachable);
            }
            Configuration = clientCharacteristicConfigurationDescriptorValue;
            // Indications that answer this write are raised on the calling thread before the task
            // is returned. Windows raises ValueChanged on a background thread.
            _Terminal.OnConfigured(this);
            return Task.FromResult(GattCommunicationStatus.Success);
        }

        internal void Raise(byte[] value)
        {
            TypedEventHandler<GattCharacteristic, GattValueChangedEventArgs> handler = ValueChanged;
            if (handler != null && Configuration != GattClientCharacteristicConfigurationDescriptorValue.None)
            {
                handler(this, new GattValueChangedEventArgs(value.AsBuffer()));
            }
        }
    }

    /// <summary>
    /// The Terminal I/O service of one device over its link.
    /// </summary>
    internal sealed class GattTerminal
    {
        internal static readonly Guid ServiceUuid = new Guid("0000fefb-0000-1000-8000-00805f9b34fb");
        private static readonly Guid RxDataUuid = new Guid("00000001-0000-1000-8000-008025000000");
        private static readonly Guid TxDataUuid = new Guid("00000002-0000-1000-8000-008025000000");
        private static readonly Guid RxCreditUuid = new Guid("00000003-0000-1000-8000-008025000000");
        private static readonly Guid TxCreditUuid = new Guid("00000004-0000-1000-8000-008025000000");
        private static readonly Guid RxMtuUuid = new Guid("00000009-0000-1000-8000-008025000000");
        private static readonly Guid TxMtuUuid = new Guid("0000000A-0000-1000-8000-008025000000");
        private const byte CreditGrant = 64;
        private const int Mtu = 155;

        private readonly TcpClient _Link;
        private readonly Action _Closed;
        private readonly Dictionary<Guid, GattCharacteristic> _Characteristics = new Dictionary<Guid, GattCharacteristic>();
        private readonly Thread _Reader;
        private volatile bool _Open = true;

        internal GattTerminal(TcpClient link, Action closed)
        {
            _Link = link;
            _Closed = closed;
            foreach (Guid uuid in new[] { RxDataUuid, TxDataUuid, RxCreditUuid, TxCreditUuid, RxMtuUuid, TxMtuUuid })
            {
                _Characteristics[uuid] = new GattCharacteristic(uuid, this);
            }
            _Reader = new Thread(ReadLink) { IsBackground = true, Name = "GattTerminal reader" };
            _Reader.Start();
        }

        internal bool IsOpen
        {
            get { return _Open; }
        }

        internal GattCharacteristic GetCharacteristic(Guid uuid)
        {
            GattCharacteristic characteristic;
            return _Characteristics.TryGetValue(uuid, out characteristic) ? characteristic : null;
        }

        /// <summary>
        /// A write by the host: data characteristic bytes go out on the link; credit and MTU writes are accepted.
        /// </summary>
        internal GattCommunicationStatus Write(GattCharacteristic characteristic, byte[] value)
        {
            if (!_Open)
            {
                return GattCommunicationStatus.Unreachable;
            }
            if (characteristic.Uuid == RxDataUuid)
            {
                try
                {
                    _Link.GetStream().Write(value, 0, value.Length);
                }
                catch (Exception)
                {
                    Close();
                    return GattCommunicationStatus.Unreachable;
                }
                return GattCommunicationStatus.Success;
            }
            if (characteristic.Uuid == RxCreditUuid || characteristic.Uuid == RxMtuUuid)
            {
                return GattCommunicationStatus.Success;
            }
            return GattCommunicationStatus.AccessDenied;
        }

        internal void OnConfigured(GattCharacteristic characteristic)
        {
            if (characteristic.Uuid == TxCreditUuid)
            {
                characteristic.Raise(new[] { CreditGrant });
            }
            else if (characteristic.Uuid == TxMtuUuid)
            {
                characteristic.Raise(new[] { (byte)(Mtu & 0xFF), (byte)(Mtu >> 8) });
            }
        }

        internal void Close()
        {
            if (_Open)
            {
                _Open = false;
                _Link.Close();
                _Closed();
            }
        }

        private void ReadLink()
        {
            byte[] buffer = new byte[1024];
            try
            {
                NetworkStream stream = _Link.GetStream();
                while (_Open)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        break;
                    }
                    for (int offset = 0; offset < count; offset += Mtu)
                    {
                        _Characteristics[TxDataUuid].Raise(buffer.Skip(offset).Take(Math.Min(Mtu, count - offset)).ToArray());
                    }
                }
            }
            catch (Exception)
            {
            }
            Close();
        }
    }
}
