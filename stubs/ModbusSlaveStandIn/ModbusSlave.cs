// Stand-in for a Modbus slave device (a valve actuator with a CCM bootloader): registers, coils and file
// records held in memory, answered over Modbus TCP (MBAP) and over raw RTU frames carried on a TCP stream
// (what the Bluetooth stand-in's serial-port link delivers). Function codes 1-6, 15, 16, 20 (file record,
// reference type 6) and 100 (CCM firmware download: message ids 1, 3, 5 answered with 2, 4, 6).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ModbusSlaveStandIn
{
    public class ModbusSlave : IDisposable
    {
        private readonly object _Lock = new object();
        private readonly bool[] _Coils = new bool[65536];
        private readonly bool[] _DiscreteInputs = new bool[65536];
        private readonly ushort[] _HoldingRegisters = new ushort[65536];
        private readonly ushort[] _InputRegisters = new ushort[65536];
        private readonly Dictionary<int, ushort[]> _Files = new Dictionary<int, ushort[]>();
        private readonly List<TcpListener> _Listeners = new List<TcpListener>();
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private volatile bool _Stopped;

        /// <summary>
        /// Unit ids the slave answers; empty answers every id.
        /// </summary>
        public HashSet<byte> UnitIds { get; private set; }

        /// <summary>
        /// Addresses from this one up are not mapped: reads and writes there get exception 2.
        /// </summary>
        public int MappedRegisters { get; set; }

        /// <summary>
        /// Firmware image written by CCM load blocks, by address.
        /// </summary>
        public SortedDictionary<int, byte> Firmware { get; private set; }

        /// <summary>
        /// Highest firmware address the CCM reports (final address).
        /// </summary>
        public int FirmwareFinalAddress { get; set; }

        /// <summary>
        /// Number of requests answered (with data or an exception).
        /// </summary>
        public int RequestCount;

        public ModbusSlave()
        {
            UnitIds = new HashSet<byte>();
            MappedRegisters = 65536;
            Firmware = new SortedDictionary<int, byte>();
            FirmwareFinalAddress = 0x1000;
        }

        #region memory

        public ushort GetHoldingRegister(int address) { lock (_Lock) return _HoldingRegisters[address]; }
        public void SetHoldingRegister(int address, ushort value) { lock (_Lock) _HoldingRegisters[address] = value; }
        public void SetInputRegister(int address, ushort value) { lock (_Lock) _InputRegisters[address] = value; }
        public bool GetCoil(int address) { lock (_Lock) return _Coils[address]; }
        public void SetCoil(int address, bool value) { lock (_Lock) _Coils[address] = value; }
        public void SetDiscreteInput(int address, bool value) { lock (_Lock) _DiscreteInputs[address] = value; }

        /// <summary>
        /// Puts text into holding registers from address on, two characters a register, high byte first.
        /// </summary>
        public void SetHoldingString(int address, string text, int registers)
        {
            lock (_Lock)
            {
                for (int i = 0; i < registers; i++)
                {
                    int hi = 2 * i < text.Length ? text[2 * i] : 0;
                    int lo = 2 * i + 1 < text.Length ? text[2 * i + 1] : 0;
                    _HoldingRegisters[address + i] = (ushort)((hi << 8) | lo);
                }
            }
        }

        public void SetFileRecords(int fileNumber, ushort[] records) { lock (_Lock) _Files[fileNumber] = records; }

        #endregion

        #region transport

        /// <summary>
        /// Listens for Modbus TCP (MBAP) on 127.0.0.1; port 0 takes a free port. Returns the port.
        /// </summary>
        public int StartTcp(int port)
        {
            return Start(port, true);
        }

        /// <summary>
        /// Listens on 127.0.0.1 for a stream that carries RTU frames (with CRC). Returns the port.
        /// </summary>
        public int StartRtu(int port)
        {
            return Start(port, false);
        }

        private int Start(int port, bool tcp)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (_Listeners) _Listeners.Add(listener);
            var thread = new Thread(() => AcceptLoop(listener, tcp)) { IsBackground = true, Name = "ModbusSlave " + (tcp ? "TCP" : "RTU") };
            thread.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private void AcceptLoop(TcpListener listener, bool tcp)
        {
            while (!_Stopped)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_Clients) _Clients.Add(client);
                var thread = new Thread(() => Serve(client, tcp)) { IsBackground = true };
                thread.Start();
            }
        }

        private void Serve(TcpClient client, bool tcp)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var pending = new List<byte>();
                    var buffer = new byte[1024];
                    while (!_Stopped)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        if (n <= 0) return;
                        for (int i = 0; i < n; i++) pending.Add(buffer[i]);
                        while (true)
                        {
                            byte[] reply = tcp ? TakeTcp(pending) : TakeRtu(pending);
                            if (reply == null) break;
                            if (reply.Length > 0) stream.Write(reply, 0, reply.Length);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (_Clients) _Clients.Remove(client);
            }
        }

        /// <summary>
        /// Takes one MBAP request off the pending bytes; null while it is incomplete, empty when
        /// the unit is not answered.
        /// </summary>
        private byte[] TakeTcp(List<byte> pending)
        {
            if (pending.Count < 7) return null;
            int length = (pending[4] << 8) | pending[5];
            if (pending.Count < 6 + length) return null;
            byte[] adu = pending.GetRange(0, 6 + length).ToArray();
            pending.RemoveRange(0, 6 + length);
            byte[] pdu = new byte[length];
            Array.Copy(adu, 6, pdu, 0, length);
            byte[] answer = Answer(pdu);
            if (answer == null) return new byte[0];
            var ms = new MemoryStream();
            ms.WriteByte(adu[0]); ms.WriteByte(adu[1]); ms.WriteByte(0); ms.WriteByte(0);
            ms.WriteByte((byte)(answer.Length >> 8)); ms.WriteByte((byte)answer.Length);
            ms.Write(answer, 0, answer.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// Takes one RTU request off the pending bytes; null while it is incomplete. A frame with a
        /// bad CRC is dropped without an answer, as on a serial line.
        /// </summary>
        private byte[] TakeRtu(List<byte> pending)
        {
            int length = RtuRequestLength(pending);
            if (length < 0 || pending.Count < length) return null;
            byte[] frame = pending.GetRange(0, length).ToArray();
            pending.RemoveRange(0, length);
            int crc = Crc16(frame, 0, length - 2);
            if (frame[length - 2] != (byte)(crc & 0xFF) || frame[length - 1] != (byte)(crc >> 8)) return new byte[0];
            byte[] pdu = new byte[length - 2];
            Array.Copy(frame, pdu, length - 2);
            byte[] answer = Answer(pdu);
            if (answer == null) return new byte[0];
            byte[] reply = new byte[answer.Length + 2];
            Array.Copy(answer, reply, answer.Length);
            crc = Crc16(answer, 0, answer.Length);
            reply[answer.Length] = (byte)(crc & 0xFF);
            reply[answer.Length + 1] = (byte)(crc >> 8);
            return reply;
        }

        /// <summary>
        /// Length of the RTU request at the head of the bytes, CRC included; -1 while unknown.
        /// </summary>
        private static int RtuRequestLength(List<byte> b)
        {
            if (b.Count < 2) return -1;
            switch (b[1])
            {
                case 1: case 2: case 3: case 4: case 5: case 6: return 8;
                case 15: case 16: return b.Count < 7 ? -1 : 9 + b[6];
                case 20: return b.Count < 3 ? -1 : 5 + b[2];
                case 100:
                    if (b.Count < 8) return -1;
                    if (b[7] == 1) return 12;
                    if (b[7] == 3) return 11;
                    if (b[7] == 5) return b.Count < 19 ? -1 : 21 + b[18];
                    return 10;
                // An unknown code takes every pending byte as one frame, since its length cannot
                // be told; a Modbus RTU line ends a frame by a silence of 3.5 character times.
                default: return b.Count;
            }
        }

        #endregion

        #region requests

        /// <summary>
        /// Answers one request PDU (unit id first, no CRC); null when the unit is not answered.
        /// </summary>
        public byte[] Answer(byte[] pdu)
        {
            byte unit = pdu[0];
            // Unit 0 is answered like any other id, even over RTU, where the Modbus serial line
            // treats it as broadcast and sends no reply.
            if (UnitIds.Count > 0 && !UnitIds.Contains(unit)) return null;
            byte fc = pdu[1];
            Interlocked.Increment(ref RequestCount);
            try
            {
                lock (_Lock)
                {
                    switch (fc)
                    {
                        case 1: return ReadBits(pdu, _Coils);
                        case 2: return ReadBits(pdu, _DiscreteInputs);
                        case 3: return ReadRegisters(pdu, _HoldingRegisters);
                        case 4: return ReadRegisters(pdu, _InputRegisters);
                        case 5:
                            {
                                int address = Word(pdu, 2), value = Word(pdu, 4);
                                if (address >= MappedRegisters) return Exception(pdu, 2);
                                if (value != 0xFF00 && value != 0x0000) return Exception(pdu, 3);
                                _Coils[address] = value == 0xFF00;
                                return Copy(pdu, 6);
                            }
                        case 6:
                            {
                                int address = Word(pdu, 2);
                                if (address >= MappedRegisters) return Exception(pdu, 2);
                                _HoldingRegisters[address] = (ushort)Word(pdu, 4);
                                return Copy(pdu, 6);
                            }
                        case 15:
                            {
                                // Quantity and byte count are not checked here as they are for
                                // function 16; the Modbus standard answers exception 3 for a
                                // quantity outside 1 to 1968.
                                int address = Word(pdu, 2), quantity = Word(pdu, 4);
                                if (address + quantity > MappedRegisters) return Exception(pdu, 2);
                                for (int i = 0; i < quantity; i++) _Coils[address + i] = (pdu[7 + i / 8] & (1 << (i % 8))) != 0;
                                return Copy(pdu, 6);
                            }
                        case 16:
                            {
                                int address = Word(pdu, 2), quantity = Word(pdu, 4);
                                if (address + quantity > MappedRegisters) return Exception(pdu, 2);
                                if (pdu[6] != quantity * 2) return Exception(pdu, 3);
                                for (int i = 0; i < quantity; i++) _HoldingRegisters[address + i] = (ushort)Word(pdu, 7 + 2 * i);
                                return Copy(pdu, 6);
                            }
                        case 20: return ReadFileRecord(pdu);
                        case 100: return Ccm(pdu);
                        default: return Exception(pdu, 1);
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                return Exception(pdu, 3);
            }
        }

        private byte[] ReadBits(byte[] pdu, bool[] bits)
        {
            int address = Word(pdu, 2), quantity = Word(pdu, 4);
            if (quantity < 1 || quantity > 2000) return Exception(pdu, 3);
            if (address + quantity > MappedRegisters) return Exception(pdu, 2);
            int count = (quantity + 7) / 8;
            byte[] reply = new byte[3 + count];
            reply[0] = pdu[0]; reply[1] = pdu[1]; reply[2] = (byte)count;
            for (int i = 0; i < quantity; i++)
                if (bits[address + i]) reply[3 + i / 8] |= (byte)(1 << (i % 8));
            return reply;
        }

        private byte[] ReadRegisters(byte[] pdu, ushort[] registers)
        {
            int address = Word(pdu, 2), quantity = Word(pdu, 4);
            if (quantity < 1 || quantity > 125) return Exception(pdu, 3);
            if (address + quantity > MappedRegisters) return Exception(pdu, 2);
            byte[] reply = new byte[3 + 2 * quantity];
            reply[0] = pdu[0]; reply[1] = pdu[1]; reply[2] = (byte)(2 * quantity);
            for (int i = 0; i < quantity; i++)
            {
                reply[3 + 2 * i] = (byte)(registers[address + i] >> 8);
                reply[4 + 2 * i] = (byte)registers[address + i];
            }
            return reply;
        }

        /// <summary>
        /// Function code 20 with one sub-request of reference type 6: the records as registers.
        /// </summary>
        private byte[] ReadFileRecord(byte[] pdu)
        {
            // Only the first sub-request is answered; Modbus allows several sub-requests in one
            // function 20 request.
            if (pdu[3] != 6) return Exception(pdu, 2);
            int file = Word(pdu, 4), record = Word(pdu, 6), length = Word(pdu, 8);
            ushort[] records;
            if (!_Files.TryGetValue(file, out records) || record + length > records.Length) return Exception(pdu, 2);
            var ms = new MemoryStream();
            ms.WriteByte(pdu[0]); ms.WriteByte(20);
            ms.WriteByte((byte)(2 + 2 * length)); ms.WriteByte((byte)(1 + 2 * length)); ms.WriteByte(6);
            for (int i = 0; i < length; i++) { ms.WriteByte((byte)(records[record + i] >> 8)); ms.WriteByte((byte)records[record + i]); }
            return ms.ToArray();
        }

        /// <summary>
        /// CCM bootloader (function code 100): the reply echoes slave, code, unlock key and the flag
        /// byte, then the reply message id and its fields (little-endian). Status request 1 → 2
        /// (mode, sizes, part id, build stamps), start program 3 → 4, load block 5 → 6 (final,
        /// previous and next address, status 0 when the block CRC matched, else 1).
        /// </summary>
        private byte[] Ccm(byte[] pdu)
        {
            var ms = new MemoryStream();
            ms.Write(pdu, 0, 7);
            byte messageId = pdu[7];
            switch (messageId)
            {
                case 1:
                    ms.WriteByte(2);
                    Le(ms, 1, 4);                        // mode status: bootloader mode
                    Le(ms, 0x0800, 4);                   // bootloader size
                    Le(ms, FirmwareFinalAddress, 4);     // application size
                    Le(ms, 0x1234, 4);                   // part id
                    Text(ms, "Jan 01 2026", 13); Text(ms, "Jan 01 2026", 13);
                    Text(ms, "12:00:00", 10); Text(ms, "12:00:00", 10);
                    break;
                case 3:
                    ms.WriteByte(4);
                    break;
                case 5:
                    {
                        int blockCrc = pdu[8] | (pdu[9] << 8) | (pdu[10] << 16) | (pdu[11] << 24);
                        int next = pdu[12] | (pdu[13] << 8) | (pdu[14] << 16) | (pdu[15] << 24);
                        int length = pdu[18];
                        int crc = Crc16(pdu, 19, length);
                        int expected = ((crc & 0xFF) << 8) | (crc >> 8);
                        bool good = expected == blockCrc;
                        if (good && pdu[16] == 0)
                        {
                            for (int i = 0; i < length; i++) Firmware[next + i] = pdu[19 + i];
                        }
                        ms.WriteByte(6);
                        Le(ms, FirmwareFinalAddress, 4);
                        Le(ms, next, 4);
                        Le(ms, good ? next + length : next, 4);
                        ms.WriteByte((byte)(good ? 0 : 1));
                        break;
                    }
                default:
                    return Exception(pdu, 3);
            }
            return ms.ToArray();
        }

        private static void Le(Stream s, int value, int count)
        {
            for (int i = 0; i < count; i++) s.WriteByte((byte)(value >> (8 * i)));
        }

        private static void Text(Stream s, string text, int count)
        {
            for (int i = 0; i < count; i++) s.WriteByte(i < text.Length ? (byte)text[i] : (byte)0);
        }

        private static byte[] Exception(byte[] pdu, byte code)
        {
            return new byte[] { pdu[0], (byte)(pdu[1] | 0x80), code };
        }

        private static byte[] Copy(byte[] pdu, int count)
        {
            byte[] reply = new byte[count];
            Array.Copy(pdu, reply, count);
            return reply;
        }

        private static int Word(byte[] b, int index)
        {
            return (b[index] << 8) | b[index + 1];
        }

        /// <summary>
        /// CRC-16 of Modbus RTU (sent low byte first).
        /// </summary>
        public static int Crc16(byte[] buffer, int index, int count)
        {
            int crc = 0xFFFF;
            for (int i = index; i < index + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }

        #endregion

        public void Dispose()
        {
            _Stopped = true;
            lock (_Listeners) { foreach (var l in _Listeners) l.Stop(); _Listeners.Clear(); }
            lock (_Clients) { foreach (var c in _Clients.ToArray()) c.Close(); _Clients.Clear(); }
        }
    }
}
