// Stand-in for a SEHA electric actuator reached over Bluetooth: the link. Listens on 127.0.0.1 and
// answers each connection's request frames from the actuator's memory (see FrameProtocol).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SehaActuatorStandIn
{
    public sealed class ActuatorServer : IDisposable
    {
        private readonly FrameProtocol m_protocol;
        private readonly TcpListener m_listener;
        private readonly List<TcpClient> m_clients = new List<TcpClient>();
        private volatile bool m_stopped;

        /// <summary>
        /// Loads the memory file and listens on the port (0: any free port, see Port).
        /// </summary>
        public ActuatorServer(string memoryPath, int port)
        {
            m_protocol = new FrameProtocol(ActuatorMemory.Load(memoryPath));
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public int Port { get; private set; }

        /// <summary>
        /// Writes each answered request to this writer when set.
        /// </summary>
        public TextWriter Log { get; set; }

        private void Accept()
        {
            while (!m_stopped)
            {
                TcpClient client;
                try
                {
                    client = m_listener.AcceptTcpClient();
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                lock (m_clients)
                {
                    m_clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                try
                {
                    byte[] frame;
                    while (!m_stopped && (frame = FrameProtocol.ReadFrame(stream)) != null)
                    {
                        byte[] reply = m_protocol.Answer(frame);
                        TextWriter log = Log;
                        if (log != null)
                        {
                            log.WriteLine("{0} {1} -> {2} bytes", (char)frame[2], (short)((frame[5] << 8) | frame[6]), reply.Length);
                        }
                        stream.Write(reply, 0, reply.Length);
                    }
                }
                catch (IOException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public void Dispose()
        {
            m_stopped = true;
            m_listener.Stop();
            lock (m_clients)
            {
                foreach (TcpClient client in m_clients)
                {
                    client.Close();
                }
            }
        }
    }
}
