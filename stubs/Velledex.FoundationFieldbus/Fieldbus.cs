// Stand-in for the service side of the Velledex 770 USB Fieldbus Interface SDK
// (Velledex.FoundationFieldbus.dll): the Fieldbus root, the live list and the 770 service
// control. Instead of a USB interface and the 770FieldbusService.exe service, StartServices
// brings up an in-process link: one host, one segment and one device (FF770_STUB_DEVICE_ID,
// default "564100 0001 VAFF0001", at node FF770_STUB_NODE_ADDRESS, default 20) whose transducer
// block answers Modbus RTU requests written to RESERVED_A (index 1296) on the next read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velledex.FoundationFieldbus
{
    /// <summary>
    /// Root of the live tree: its children are the hosts (770 interfaces).
    /// </summary>
    public class Fieldbus : Node
    {
        private static readonly Fieldbus _Instance = new Fieldbus();
        private bool _Started;

        private Fieldbus()
            : base("Fieldbus")
        {
        }

        public static Fieldbus Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Connects to the interface once; the host, segment and device then appear in the tree
        /// and are announced on the live list.
        /// </summary>
        public void StartServices()
        {
            lock (this)
            {
                if (_Started)
                    return;
                _Started = true;
            }

            Host host = Add(new Host("770-0001"));
            Segment segment = host.Add(new Segment("770-0001-S1", 0x10));
            LiveList.Instance.Raise(segment, ChangeType.Add);

            string deviceId = Setting("FF770_STUB_DEVICE_ID", "564100 0001 VAFF0001");
            int address = int.Parse(Setting("FF770_STUB_NODE_ADDRESS", "20"));
            Device device = segment.Add(new Device(deviceId, address));
            device.Add(new Vfd("MIB"));
            Vfd vfd = device.Add(new Vfd("VA_FBAP"));

            Block rb = vfd.Add(new Block("RB_VA", BlockType.Resource, 400));
            rb.AddParameter(1, new Parameter("ST_REV", ParameterType.Unsigned16, 3));
            rb.AddParameter(4, new Parameter("ALERT_KEY", ParameterType.Unsigned8, 1));

            ModbusSlave slave = new ModbusSlave(Environment.GetEnvironmentVariable("FF770_STUB_MODBUS_INIT"));
            Block tb = vfd.Add(new Block("TB_VA", BlockType.Transducer, 1200));
            tb.AddParameter(1, new Parameter("ST_REV", ParameterType.Unsigned16, 7));
            tb.AddParameter(10, new ParameterRecord("PRIMARY_VALUE", new Parameter("STATUS", ParameterType.Unsigned8, 0x80), new Parameter("VALUE", ParameterType.Float, 50.0f)));
            tb.AddParameter(11, new Parameter("FINAL_VALUE_SP", ParameterType.Float, 10.0f));
            tb.AddParameter(96, new ParameterArray("RESERVED_A", ParameterType.Unsigned8, 118, slave.Answer));

            Block ai = vfd.Add(new Block("AI_VA", BlockType.Function, 1500));
            ai.AddParameter(1, new Parameter("ST_REV", ParameterType.Unsigned16, 1));

            LiveList.Instance.Raise(device, ChangeType.Add);
        }

        /// <summary>
        /// The live device with the FF device id, or null.
        /// </summary>
        public Device FindDeviceById(string deviceId)
        {
            return Children.SelectMany(H => H.Children).SelectMany(S => S.Children)
                           .OfType<Device>().FirstOrDefault(D => D.DeviceId == deviceId);
        }

        private static string Setting(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }

    public enum ChangeType
    {
        Add,
        Remove
    }

    public class LiveListEventArgs : EventArgs
    {
        public LiveListEventArgs(Node changedDevice, ChangeType change)
        {
            ChangedDevice = changedDevice;
            Change = change;
        }

        public Node ChangedDevice { get; private set; }

        public ChangeType Change { get; private set; }
    }

    /// <summary>
    /// Announces objects that come onto or leave the link.
    /// </summary>
    public class LiveList
    {
        private static readonly LiveList _Instance = new LiveList();

        public static LiveList Instance
        {
            get { return _Instance; }
        }

        public event EventHandler<LiveListEventArgs> LiveListChanges;

        internal void Raise(Node changed, ChangeType change)
        {
            EventHandler<LiveListEventArgs> handler = LiveListChanges;
            if (handler != null)
                handler(this, new LiveListEventArgs(changed, change));
        }
    }

    public class CmdResult
    {
        public CmdResult(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; private set; }
    }

    /// <summary>
    /// Control of the 770 service; here the service is the in-process link, which is "running"
    /// once started.
    /// </summary>
    public static class Cfg770
    {
        private const string ServiceExe = "770FieldbusService.exe";
        private static bool _Running;

        public static bool Is770ServerRunning()
        {
            return _Running;
        }

        /// <summary>
        /// The service folder, ending with a separator.
        /// </summary>
        public static string Get770ServerPath(string defaultPath)
        {
            if (string.IsNullOrEmpty(defaultPath))
                return defaultPath;
            return defaultPath.EndsWith("\\") || defaultPath.EndsWith("/") ? defaultPath : defaultPath + "\\";
        }

        public static CmdResult Start770Server(string servicePath)
        {
            bool isService = servicePath != null && servicePath.EndsWith(ServiceExe, StringComparison.OrdinalIgnoreCase);
            if (isService)
                _Running = true;
            return new CmdResult(isService);
        }

        public static void Restart770Server()
        {
            _Running = true;
        }

        /// <summary>
        /// Visitor node addresses of an H1 link (0xF8 to 0xFB).
        /// </summary>
        public static bool IsVisitorAddress(int nodeAddress)
        {
            return nodeAddress >= 0xF8 && nodeAddress <= 0xFB;
        }
    }

    /// <summary>
    /// The Modbus RTU slave behind RESERVED_A: coils, discrete inputs, input and holding
    /// registers, loaded from a file of "holding|input|coil|discrete address value" lines.
    /// </summary>
    internal class ModbusSlave
    {
        private readonly ushort[] _Holding = new ushort[65536];
        private readonly ushort[] _Input = new ushort[65536];
        private readonly bool[] _Coils = new bool[65536];
        private readonly bool[] _Discretes = new bool[65536];

        public ModbusSlave(string initFile)
        {
            if (string.IsNullOrEmpty(initFile) || !File.Exists(initFile))
                return;
            foreach (string line in File.ReadAllLines(initFile))
            {
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                int address, value;
                if (parts.Length != 3 || !int.TryParse(parts[1], out address) || !int.TryParse(parts[2], out value) || address < 0 || address > 65535)
                    continue;
                switch (parts[0])
                {
                    case "holding": _Holding[address] = (ushort)value; break;
                    case "input": _Input[address] = (ushort)value; break;
                    case "coil": _Coils[address] = value != 0; break;
                    case "discrete": _Discretes[address] = value != 0; break;
                }
            }
        }

        /// <summary>
        /// Takes the bytes written to RESERVED_A (request and CRC, then old contents) and returns
        /// what the parameter holds afterwards: the reply with its CRC, zero padded; nothing when
        /// the request's CRC is wrong.
        /// </summary>
        public byte[] Answer(byte[] written)
        {
            lock (this)
            {
                int length = RequestLength(written);
                if (length == 0 || length + 2 > written.Length || !CrcMatches(written, length))
                    return new byte[0];

                byte function = written[1];
                int address = (written[2] << 8) | written[3];
                int quantity = (written[4] << 8) | written[5];
                List<byte> reply = new List<byte> { written[0], function };
                int exception = 0;
                switch (function)
                {
                    case 1:
                    case 2:
                        if (quantity < 1 || quantity > 2000 || address + quantity > 65536) { exception = 2; break; }
                        byte[] bits = new byte[(quantity + 7) / 8];
                        for (int i = 0; i < quantity; i++)
                            if ((function == 1 ? _Coils : _Discretes)[address + i])
                                bits[i / 8] |= (byte)(1 << (i % 8));
                        reply.Add((byte)bits.Length);
                        reply.AddRange(bits);
                        break;
                    case 3:
                    case 4:
                        if (quantity < 1 || quantity > 56 || address + quantity > 65536) { exception = 2; break; }
                        reply.Add((byte)(2 * quantity));
                        for (int i = 0; i < quantity; i++)
                        {
                            ushort value = (function == 3 ? _Holding : _Input)[address + i];
                            reply.Add((byte)(value >> 8));
                            reply.Add((byte)value);
                        }
                        break;
                    case 5:
                        if (quantity != 0xFF00 && quantity != 0) { exception = 3; break; }
                        _Coils[address] = quantity == 0xFF00;
                        reply.AddRange(written.Skip(2).Take(4));
                        break;
                    case 6:
                        _Holding[address] = (ushort)quantity;
                        reply.AddRange(written.Skip(2).Take(4));
                        break;
                    case 15:
                        if (quantity < 1 || address + quantity > 65536 || written[6] != (quantity + 7) / 8) { exception = 3; break; }
                        for (int i = 0; i < quantity; i++)
                            _Coils[address + i] = ((written[7 + i / 8] >> (i % 8)) & 1) != 0;
                        reply.AddRange(written.Skip(2).Take(4));
                        break;
                    case 16:
                        if (quantity < 1 || address + quantity > 65536 || written[6] != 2 * quantity) { exception = 3; break; }
                        for (int i = 0; i < quantity; i++)
                            _Holding[address + i] = (ushort)((written[7 + 2 * i] << 8) | written[8 + 2 * i]);
                        reply.AddRange(written.Skip(2).Take(4));
                        break;
                    default:
                        exception = 1;
                        break;
                }
                if (exception != 0)
                    reply = new List<byte> { written[0], (byte)(function | 0x80), (byte)exception };
                ushort crc = Crc(reply.ToArray(), reply.Count);
                reply.Add((byte)crc);
                reply.Add((byte)(crc >> 8));
                return reply.ToArray();
            }
        }

        private static int RequestLength(byte[] frame)
        {
            if (frame.Length < 2)
                return 0;
            switch (frame[1])
            {
                case 1: case 2: case 3: case 4: case 5: case 6: return 6;
                case 15: case 16: return frame.Length >= 7 ? 7 + frame[6] : 0;
                default:
                    for (int length = 2; length + 2 <= frame.Length; length++)
                        if (CrcMatches(frame, length))
                            return length;
                    return 0;
            }
        }

        private static bool CrcMatches(byte[] frame, int length)
        {
            ushort crc = Crc(frame, length);
            return frame[length] == (byte)crc && frame[length + 1] == (byte)(crc >> 8);
        }

        private static ushort Crc(byte[] data, int count)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }
    }
}
