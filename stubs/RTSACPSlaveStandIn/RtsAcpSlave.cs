// Stand-in for an RTS actuator answering the RTS-ACP protocol (the device behind the Bluetooth serial link).
// It listens on 127.0.0.1 (the Bluetooth stand-in connects there) and answers from an in-memory register map:
//   request/reply: slave, function, count (2 bytes big-endian, words; bit 15 = data enciphered), data, CRC-32
//   (STM32: polynomial 04C11DB7, initial FFFFFFFF, over 32-bit little-endian words, sent most significant byte first).
//   0 version, 1 read block, 2 write block, 3 read random, 4 write random, 5 reset, 6 key exchange,
//   7 get user level, 8 set user level (password), 9 change password.
// Once a session is up every reply's data is enciphered (bit 15 set); a new link starts without a session.
// Exception replies: slave, function|0x80, code; the replies to 5, 6, 8 and 9 end there (then the CRC), the others
// carry an empty length field (two zero bytes) before the CRC.
// Firmware frames (bootloader, slave A5): A5, length (2 bytes big-endian, data + 5), function, data, CRC-32 least
// significant byte first; answered with the function | 0x80: bootloader and application information (x1, xF) with the
// stored text, application blocks (x2) and starts (x4) with the data echoed; the blocks are kept in FirmwareReceived.
// The session after the key exchange: NIST P-256 ECDH; reply = device public key X||Y + 64-byte nonce; key =
// SHA-256(Z || nonce); data enciphered with AES-256-CTR starting at the counter block nonce[0..16] for every frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Asn1.X9;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;

namespace RTSACPSlaveStandIn
{
    public sealed class RtsAcpSlave : IDisposable
    {
        public const byte ErrorIllegalFunction = 0x01;
        public const byte ErrorIllegalAddress = 0x02;
        public const byte ErrorAccessDenied = 0x03;
        public const byte ErrorNoSession = 0x04;
        public const byte FirmwareSlave = 0xA5;

        private readonly Dictionary<int, ushort> _Registers = new Dictionary<int, ushort>();
        private readonly object _Lock = new object();
        private TcpListener _Listener;
        private Thread _AcceptThread;
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private volatile bool _Running;
        private byte[] _SessionKey;
        private byte[] _CounterBlock;

        public RtsAcpSlave()
        {
            ProtocolVersion = "2.0";
            FirmwareInformation = "BL 1.04";
            Password = "ABC123";
            MaxUserLevel = 6;
        }

        /// <summary>Answer to function 0 (ASCII, NUL-padded to whole words).</summary>
        public string ProtocolVersion { get; set; }

        /// <summary>Password accepted by function 8 (packed as the host packs it).</summary>
        public string Password { get; set; }

        /// <summary>Highest user level function 8 grants.</summary>
        public byte MaxUserLevel { get; set; }

        /// <summary>User level of the current session (0 until a login).</summary>
        public byte UserLevel { get; private set; }

        /// <summary>True after a key exchange.</summary>
        public bool SessionStarted
        {
            get { return _SessionKey != null; }
        }

        /// <summary>Answer to the firmware information requests (functions x1 and xF).</summary>
        public string FirmwareInformation { get; set; }

        /// <summary>Application bytes received in firmware blocks, in order.</summary>
        public List<byte> FirmwareReceived { get; } = new List<byte>();

        /// <summary>Number of firmware start requests received.</summary>
        public int FirmwareStarts { get; private set; }

        /// <summary>Frames answered so far.</summary>
        public int FramesAnswered { get; private set; }

        public int Port { get; private set; }

        public void SetRegister(int address, ushort value)
        {
            lock (_Lock)
            {
                _Registers[address] = value;
            }
        }

        /// <summary>
        /// Stores bytes into consecutive registers from the address, two bytes per register, high byte first (a last odd byte is padded with 0).
        /// </summary>
        public void SetBytes(int address, byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i += 2)
            {
                SetRegister(address + i / 2, (ushort)((bytes[i] << 8) | (i + 1 < bytes.Length ? bytes[i + 1] : 0)));
            }
        }

        public ushort GetRegister(int address)
        {
            lock (_Lock)
            {
                return _Registers[address];
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1 (port 0: any free port) and returns the port.
        /// </summary>
        public int Start(int port = 0)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            _Running = true;
            _AcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "RTS-ACP slave" };
            _AcceptThread.Start();
            return Port;
        }

        public void Stop()
        {
            _Running = false;
            if (_Listener != null)
            {
                _Listener.Stop();
            }
            lock (_Clients)
            {
                foreach (TcpClient client in _Clients)
                {
                    client.Close();
                }
                _Clients.Clear();
            }
            if (_AcceptThread != null)
            {
                _AcceptThread.Join(2000);
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void AcceptLoop()
        {
            while (_Running)
            {
                TcpClient client;
                try
                {
                    client = _Listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                lock (_Clients)
                {
                    _Clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true, Name = "RTS-ACP slave link" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            // A new link starts without a session.
            lock (_Lock)
            {
                _SessionKey = null;
                UserLevel = 0;
            }
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[2048];
            try
            {
                NetworkStream stream = client.GetStream();
                while (_Running)
                {
                    int count = stream.Read(buffer, 0, buffer.Length);
                    if (count <= 0)
                    {
                        return;
                    }
                    pending.AddRange(buffer.Take(count));
                    byte[] request;
                    while ((request = TakeFrame(pending)) != null)
                    {
                        byte[] reply = Answer(request);
                        if (reply != null)
                        {
                            stream.Write(reply, 0, reply.Length);
                            FramesAnswered++;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Cuts one whole request off the front of the pending bytes; null while it is incomplete.
        /// </summary>
        private static byte[] TakeFrame(List<byte> pending)
        {
            if (pending.Count < 4)
            {
                return null;
            }
            int words = ((pending[2] << 8) | pending[3]) & 0x1FF;
            int length = pending[0] == FirmwareSlave ? ((pending[1] << 8) | pending[2]) + 3 : 4 + words * 2 + 4;
            if (pending.Count < length)
            {
                return null;
            }
            byte[] frame = pending.Take(length).ToArray();
            pending.RemoveRange(0, length);
            return frame;
        }

        /// <summary>
        /// The reply to one request; null when the checksum is wrong (the device stays silent).
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            if (request[0] == FirmwareSlave)
            {
                return AnswerFirmware(request);
            }
            byte[] body = request.Take(request.Length - 4).ToArray();
            if (!Crc32Stm32(body).SequenceEqual(request.Skip(request.Length - 4)))
            {
                return null;
            }
            byte slave = request[0];
            byte function = request[1];
            bool enciphered = (request[2] & 0x80) != 0;
            byte[] data = body.Skip(4).ToArray();

            lock (_Lock)
            {
                if (enciphered && data.Length > 0)
                {
                    if (!SessionStarted)
                    {
                        return Exception(slave, function, ErrorNoSession);
                    }
                    data = Transform(data);
                }

                switch (function)
                {
                    case 0x00:
                        return Reply(slave, function, PadToWords(Encoding.ASCII.GetBytes(ProtocolVersion)), SessionStarted);
                    case 0x01:
                        return ReadBlock(slave, function, data, enciphered);
                    case 0x02:
                        return WriteBlock(slave, function, data, enciphered);
                    case 0x03:
                        return ReadRandom(slave, function, data, enciphered);
                    case 0x04:
                        return WriteRandom(slave, function, data, enciphered);
                    case 0x05:
                        _SessionKey = null;
                        UserLevel = 0;
                        return Reply(slave, function, new byte[0], false);
                    case 0x06:
                        return KeyExchange(slave, function, data);
                    case 0x07:
                        return Reply(slave, function, new byte[] { 0x00, UserLevel }, SessionStarted);
                    case 0x08:
                        return Login(slave, function, data, enciphered);
                    default:
                        return Exception(slave, function, ErrorIllegalFunction);
                }
            }
        }

        private byte[] AnswerFirmware(byte[] request)
        {
            byte[] body = request.Take(request.Length - 4).ToArray();
            if (!Crc32Stm32(body).Reverse().SequenceEqual(request.Skip(request.Length - 4)))
            {
                return null;
            }
            byte function = body[3];
            byte[] data = body.Skip(4).ToArray();
            byte[] answer;
            lock (_Lock)
            {
                switch (function & 0x0F)
                {
                    case 0x01:
                    case 0x0F:
                        answer = PadToWords(Encoding.ASCII.GetBytes(FirmwareInformation));
                        break;
                    case 0x02:
                        FirmwareReceived.AddRange(data);
                        answer = data;
                        break;
                    case 0x04:
                        FirmwareStarts++;
                        answer = data;
                        break;
                    default:
                        answer = new byte[0];
                        break;
                }
            }
            int length = answer.Length + 5;
            List<byte> frame = new List<byte> { FirmwareSlave, (byte)(length >> 8), (byte)length, (byte)(function | 0x80) };
            frame.AddRange(answer);
            frame.AddRange(Crc32Stm32(frame.ToArray()).Reverse());
            return frame.ToArray();
        }

        private byte[] ReadBlock(byte slave, byte function, byte[] data, bool enciphered)
        {
            if (data.Length < 4)
            {
                return Exception(slave, function, ErrorIllegalAddress);
            }
            int address = (data[0] << 8) | data[1];
            int quantity = (data[2] << 8) | data[3];
            List<byte> reply = new List<byte> { data[0], data[1] };
            for (int i = 0; i < quantity; i++)
            {
                ushort value;
                if (!_Registers.TryGetValue(address + i, out value))
                {
                    return Exception(slave, function, ErrorIllegalAddress);
                }
                reply.Add((byte)(value >> 8));
                reply.Add((byte)value);
            }
            return Reply(slave, function, reply.ToArray(), enciphered);
        }

        private byte[] ReadRandom(byte slave, byte function, byte[] data, bool enciphered)
        {
            List<byte> reply = new List<byte>();
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                int address = (data[i] << 8) | data[i + 1];
                ushort value;
                if (!_Registers.TryGetValue(address, out value))
                {
                    return Exception(slave, function, ErrorIllegalAddress);
                }
                reply.AddRange(new[] { data[i], data[i + 1], (byte)(value >> 8), (byte)value });
            }
            return Reply(slave, function, reply.ToArray(), enciphered);
        }

        private byte[] WriteBlock(byte slave, byte function, byte[] data, bool enciphered)
        {
            if (UserLevel == 0)
            {
                return Exception(slave, function, ErrorAccessDenied);
            }
            int address = (data[0] << 8) | data[1];
            for (int i = 2; i + 1 < data.Length; i += 2)
            {
                if (!_Registers.ContainsKey(address + (i - 2) / 2))
                {
                    return Exception(slave, function, ErrorIllegalAddress);
                }
            }
            for (int i = 2; i + 1 < data.Length; i += 2)
            {
                _Registers[address + (i - 2) / 2] = (ushort)((data[i] << 8) | data[i + 1]);
            }
            return Reply(slave, function, data, enciphered);
        }

        private byte[] WriteRandom(byte slave, byte function, byte[] data, bool enciphered)
        {
            if (UserLevel == 0)
            {
                return Exception(slave, function, ErrorAccessDenied);
            }
            for (int i = 0; i + 3 < data.Length; i += 4)
            {
                if (!_Registers.ContainsKey((data[i] << 8) | data[i + 1]))
                {
                    return Exception(slave, function, ErrorIllegalAddress);
                }
            }
            for (int i = 0; i + 3 < data.Length; i += 4)
            {
                _Registers[(data[i] << 8) | data[i + 1]] = (ushort)((data[i + 2] << 8) | data[i + 3]);
            }
            return Reply(slave, function, data, enciphered);
        }

        private byte[] KeyExchange(byte slave, byte function, byte[] hostPublicKey)
        {
            if (hostPublicKey.Length != 64)
            {
                return Exception(slave, function, ErrorIllegalAddress);
            }
            X9ECParameters curve = NistNamedCurves.GetByName("P-256");
            ECDomainParameters domain = new ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
            ECKeyPairGenerator generator = new ECKeyPairGenerator();
            SecureRandom random = new SecureRandom();
            generator.Init(new ECKeyGenerationParameters(domain, random));
            AsymmetricCipherKeyPair deviceKeys = generator.GenerateKeyPair();

            ECPublicKeyParameters hostKey = new ECPublicKeyParameters(curve.Curve.DecodePoint(new byte[] { 0x04 }.Concat(hostPublicKey).ToArray()), domain);
            ECDHBasicAgreement agreement = new ECDHBasicAgreement();
            agreement.Init(deviceKeys.Private);
            byte[] secret = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(hostKey));

            byte[] nonce = new byte[64];
            random.NextBytes(nonce);
            Sha256Digest digest = new Sha256Digest();
            digest.BlockUpdate(secret, 0, secret.Length);
            digest.BlockUpdate(nonce, 0, nonce.Length);
            _SessionKey = new byte[32];
            digest.DoFinal(_SessionKey, 0);
            _CounterBlock = nonce.Take(16).ToArray();
            UserLevel = 0;

            byte[] devicePublicKey = ((ECPublicKeyParameters)deviceKeys.Public).Q.GetEncoded(false).Skip(1).ToArray();
            return Reply(slave, function, devicePublicKey.Concat(nonce).ToArray(), false);
        }

        private byte[] Login(byte slave, byte function, byte[] data, bool enciphered)
        {
            if (data.Length < 12 || data[1] == 0 || data[1] > MaxUserLevel || !data.Skip(2).Take(10).SequenceEqual(PackPassword(Password)))
            {
                return Exception(slave, function, ErrorAccessDenied);
            }
            UserLevel = data[1];
            return Reply(slave, function, new byte[] { 0x00, UserLevel }, enciphered);
        }

        private byte[] Reply(byte slave, byte function, byte[] data, bool enciphered)
        {
            byte[] payload = enciphered && SessionStarted ? Transform(data) : data;
            int words = payload.Length / 2 | (enciphered ? 0x8000 : 0);
            List<byte> frame = new List<byte> { slave, function, (byte)(words >> 8), (byte)words };
            frame.AddRange(payload);
            frame.AddRange(Crc32Stm32(frame.ToArray()));
            return frame.ToArray();
        }

        private static byte[] Exception(byte slave, byte function, byte code)
        {
            List<byte> frame = new List<byte> { slave, (byte)(function | 0x80), code };
            if (function != 0x05 && function != 0x06 && function != 0x08 && function != 0x09)
            {
                frame.AddRange(new byte[] { 0x00, 0x00 });
            }
            frame.AddRange(Crc32Stm32(frame.ToArray()));
            return frame.ToArray();
        }

        private byte[] Transform(byte[] data)
        {
            IBufferedCipher cipher = CipherUtilities.GetCipher("AES/CTR/NoPadding");
            cipher.Init(true, new ParametersWithIV(new KeyParameter(_SessionKey), _CounterBlock));
            return cipher.DoFinal(data);
        }

        private static byte[] PadToWords(byte[] bytes)
        {
            return bytes.Length % 2 == 0 ? bytes : bytes.Concat(new byte[] { 0 }).ToArray();
        }

        /// <summary>
        /// The 10-byte password form: up to 15 characters (upper case) as symbols ('/'..'9' = 0..10,
        /// letters from 11), three symbols per 16-bit base-37 word, high byte first.
        /// </summary>
        public static byte[] PackPassword(string password)
        {
            byte[] symbols = new byte[15];
            byte[] text = Encoding.ASCII.GetBytes(password.ToUpperInvariant());
            for (int i = 0; i < symbols.Length && i < text.Length; i++)
            {
                symbols[i] = (byte)(text[i] >= 0x2F && text[i] <= 0x39 ? text[i] - 0x2F : text[i] - 0x36);
            }
            byte[] packed = new byte[10];
            for (int word = 0; word < 5; word++)
            {
                int value = symbols[word * 3] * 37 * 37 + symbols[word * 3 + 1] * 37 + symbols[word * 3 + 2];
                packed[word * 2] = (byte)(value >> 8);
                packed[word * 2 + 1] = (byte)value;
            }
            return packed;
        }

        /// <summary>
        /// STM32 CRC-32 of the bytes (32-bit little-endian words, a short last word zero-padded), most significant byte first.
        /// </summary>
        public static byte[] Crc32Stm32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < bytes.Length; i += 4)
            {
                uint word = 0;
                for (int b = 0; b < 4 && i + b < bytes.Length; b++)
                {
                    word |= (uint)bytes[i + b] << (8 * b);
                }
                crc ^= word;
                for (int bit = 0; bit < 32; bit++)
                {
                    crc = (crc & 0x80000000) != 0 ? (crc << 1) ^ 0x04C11DB7 : crc << 1;
                }
            }
            return new[] { (byte)(crc >> 24), (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc };
        }
    }
}
