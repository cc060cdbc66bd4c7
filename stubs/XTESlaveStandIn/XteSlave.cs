// Stand-in for an XTE actuator answering the XTE RS232 object protocol (the device behind the serial or Bluetooth
// link). It listens on 127.0.0.1 (the Bluetooth stand-ins connect there) and answers from an in-memory object map:
//   frame: STX 02, 00, operation ('R' 0x52 read, 'W' 0x57 write), length (object bytes + data), object MSB, object LSB,
//   data, checksum (sum of all previous bytes, low 8 bits), ETX 03.
//   A read is answered with the object's bytes, a write is echoed after storing the data. A write to a device
//   command (object MSB FF, LSB 9D..A2 or A4) is answered by a single ACK byte 06.
//   An unknown object or a bad length is answered with operation 'E' (0x45) and one data byte: the error code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace XTESlaveStandIn
{
    public sealed class XteSlave : IDisposable
    {
        public const byte Stx = 0x02;
        public const byte Etx = 0x03;
        public const byte Ack = 0x06;
        public const byte ReadOperation = 0x52;
        public const byte WriteOperation = 0x57;
        public const byte ErrorOperation = 0x45;
        public const byte ErrorUnknownObject = 0x01;
        public const byte ErrorBadLength = 0x02;

        private static readonly byte[] CommandObjects = { 0x9D, 0x9E, 0x9F, 0xA0, 0xA1, 0xA2, 0xA4 };

        private readonly Dictionary<int, byte[]> _Objects = new Dictionary<int, byte[]>();
        private readonly List<int> _Commands = new List<int>();
        private readonly object _Lock = new object();
        private readonly List<TcpClient> _Clients = new List<TcpClient>();
        private TcpListener _Listener;
        private Thread _AcceptThread;
        private volatile bool _Running;

        public int Port { get; private set; }

        /// <summary>Device commands received (object numbers), in order.</summary>
        public IList<int> Commands
        {
            get { lock (_Lock) { return _Commands.ToList(); } }
        }

        /// <summary>Number of reads answered.</summary>
        public int ReadsAnswered { get; private set; }

        public void SetObject(int number, byte[] value)
        {
            lock (_Lock)
            {
                _Objects[number] = value.ToArray();
            }
        }

        public byte[] GetObject(int number)
        {
            lock (_Lock)
            {
                return _Objects[number].ToArray();
            }
        }

        public int Start(int port = 0)
        {
            _Listener = new TcpListener(IPAddress.Loopback, port);
            _Listener.Start();
            Port = ((IPEndPoint)_Listener.LocalEndpoint).Port;
            _Running = true;
            _AcceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "XTE slave" };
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
                new Thread(() => Serve(client)) { IsBackground = true, Name = "XTE slave link" }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            List<byte> pending = new List<byte>();
            byte[] buffer = new byte[1024];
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
        /// Cuts one whole frame off the front of the pending bytes (bytes before an STX are dropped); null while incomplete.
        /// </summary>
        private static byte[] TakeFrame(List<byte> pending)
        {
            int start = pending.IndexOf(Stx);
            if (start < 0)
            {
                pending.Clear();
                return null;
            }
            pending.RemoveRange(0, start);
            if (pending.Count < 4)
            {
                return null;
            }
            int length = 4 + pending[3] + 2;
            if (pending.Count < length)
            {
                return null;
            }
            byte[] frame = pending.Take(length).ToArray();
            pending.RemoveRange(0, length);
            return frame;
        }

        /// <summary>
        /// The reply to one request; null when the checksum or the end byte is wrong (the device stays silent).
        /// </summary>
        public byte[] Answer(byte[] request)
        {
            int length = request[3];
            if (request.Length != 4 + length + 2 || request[request.Length - 1] != Etx
                || Checksum(request, request.Length - 2) != request[request.Length - 2] || length < 2)
            {
                return null;
            }
            byte operation = request[2];
            byte objectMsb = request[4];
            byte objectLsb = request[5];
            int number = (objectMsb << 8) | objectLsb;
            byte[] data = request.Skip(6).Take(length - 2).ToArray();

            lock (_Lock)
            {
                if (operation == WriteOperation && objectMsb == 0xFF && CommandObjects.Contains(objectLsb))
                {
                    _Commands.Add(number);
                    return new[] { Ack };
                }
                byte[] value;
                if (!_Objects.TryGetValue(number, out value))
                {
                    return Frame(ErrorOperation, objectMsb, objectLsb, new[] { ErrorUnknownObject });
                }
                if (operation == ReadOperation)
                {
                    ReadsAnswered++;
                    return Frame(ReadOperation, objectMsb, objectLsb, value);
                }
                if (operation == WriteOperation)
                {
                    if (data.Length != value.Length)
                    {
                        return Frame(ErrorOperation, objectMsb, objectLsb, new[] { ErrorBadLength });
                    }
                    _Objects[number] = data;
                    return Frame(WriteOperation, objectMsb, objectLsb, data);
                }
                return Frame(ErrorOperation, objectMsb, objectLsb, new[] { ErrorUnknownObject });
            }
        }

        private static byte[] Frame(byte operation, byte objectMsb, byte objectLsb, byte[] data)
        {
            List<byte> frame = new List<byte> { Stx, 0x00, operation, (byte)(data.Length + 2), objectMsb, objectLsb };
            frame.AddRange(data);
            frame.Add(Checksum(frame.ToArray(), frame.Count));
            frame.Add(Etx);
            return frame.ToArray();
        }

        /// <summary>
        /// Sum of the first count bytes, low 8 bits.
        /// </summary>
        public static byte Checksum(byte[] bytes, int count)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += bytes[i];
            }
            return (byte)sum;
        }
    }
}
