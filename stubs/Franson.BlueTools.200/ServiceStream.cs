// Stand-in for Franson BlueTools 2.0 ServiceStream: the byte stream of a serial-port-profile link,
// carried over TCP to 127.0.0.1 at the device's port. Length is the count of bytes waiting.
using System;
using System.IO;
using System.Net.Sockets;

namespace Franson.BlueTools
{
    public class ServiceStream : Stream
    {
        private readonly TcpClient m_client;
        private readonly NetworkStream m_stream;

        internal ServiceStream(int port)
        {
            m_client = new TcpClient();
            m_client.Connect("127.0.0.1", port);
            m_client.NoDelay = true;
            m_stream = m_client.GetStream();
        }

        internal bool IsClosed { get; private set; }

        public override bool CanRead { get { return !IsClosed; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return !IsClosed; } }

        /// <summary>
        /// The number of received bytes not yet read.
        /// </summary>
        public override long Length
        {
            get { return m_client.Client.Available; }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
            m_stream.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return m_stream.Read(buffer, offset, count);
        }

        public override int ReadByte()
        {
            return m_stream.ReadByte();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_stream.Write(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Close()
        {
            if (!IsClosed)
            {
                IsClosed = true;
                m_stream.Close();
                m_client.Close();
            }
            base.Close();
        }
    }
}
