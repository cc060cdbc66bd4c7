// Stand-in for a SEHA electric actuator: the framed request/reply protocol.
// Request: 02 00 <op> lenH lenL idH idL [indexH indexL | data] crcH crcL 03 (CRC-16/MODBUS, high
// byte first, over every byte before it). Replies: the same frame with the object data for a read
// ('R','r' variable objects in packets, 'I','i' additional bytes by index), ACK 06 for a write
// ('W'), NACK 15 for an unknown object or a bad frame. 'P' asks a P-command for its result: NACK
// while it runs, then a frame carrying the result text.
using System;
using System.Collections.Generic;
using System.IO;

namespace SehaActuatorStandIn
{
    public sealed class FrameProtocol
    {
        internal const byte ACK = 0x06;
        internal const byte NACK = 0x15;
        private const int PacketDataSize = 64;

        private readonly ActuatorMemory m_memory;
        private readonly object m_lock = new object();

        // Position of the next packet of a variable read, per object (and index).
        private readonly Dictionary<string, int> m_packetPositions = new Dictionary<string, int>();

        public FrameProtocol(ActuatorMemory memory)
        {
            m_memory = memory;
        }

        /// <summary>
        /// Reads one request frame from the stream; null at end of stream.
        /// </summary>
        public static byte[] ReadFrame(Stream stream)
        {
            int first;
            do
            {
                first = stream.ReadByte();
                if (first < 0)
                {
                    return null;
                }
            }
            while (first != 0x02);

            byte[] head = new byte[5];
            head[0] = 0x02;
            ReadExactly(stream, head, 1, 4);
            int length = (head[3] << 8) | head[4];
            byte[] frame = new byte[5 + length + 3];
            Array.Copy(head, frame, 5);
            ReadExactly(stream, frame, 5, length + 3);
            return frame;
        }

        private static void ReadExactly(Stream stream, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int read = stream.Read(buffer, offset, count);
                if (read <= 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
                count -= read;
            }
        }

        /// <summary>
        /// Answers one request frame.
        /// </summary>
        public byte[] Answer(byte[] frame)
        {
            lock (m_lock)
            {
                int length = frame.Length;
                int crcH, crcL;
                Crc16(frame, length - 3, out crcH, out crcL);
                if (frame[1] != 0x00 || frame[length - 1] != 0x03 || frame[length - 3] != crcH || frame[length - 2] != crcL || length < 10)
                {
                    return new[] { NACK };
                }

                char op = (char)frame[2];
                int id = (short)((frame[5] << 8) | frame[6]);
                MemoryObject obj;
                if (!m_memory.TryGet(id, out obj))
                {
                    return new[] { NACK };
                }

                switch (op)
                {
                    case 'R':
                    case 'r':
                        return Read(op, id, obj);
                    case 'I':
                    case 'i':
                        return ReadAdditional(op, frame, id, obj);
                    case 'W':
                        return Write(frame, obj);
                    case 'P':
                        return PollCommand(id, obj);
                    default:
                        return new[] { NACK };
                }
            }
        }

        private byte[] Read(char op, int id, MemoryObject obj)
        {
            if (obj.Fixed)
            {
                return BuildFrame(op, id, null, obj.Bytes);
            }
            return NextPacket(op, id.ToString(), id, null, obj.Bytes);
        }

        private byte[] ReadAdditional(char op, byte[] frame, int id, MemoryObject obj)
        {
            int index = (frame[7] << 8) | frame[8];
            byte[] data;
            if (!obj.Additional.TryGetValue(index, out data))
            {
                return new[] { NACK };
            }
            return NextPacket(op, id + "/" + index, id, new[] { frame[7], frame[8] }, data);
        }

        /// <summary>
        /// A lower-case request starts the object from its first packet; an upper-case one goes on
        /// with the next packet (and starts again after the last). Packets hold at most 64 data bytes.
        /// </summary>
        private byte[] NextPacket(char op, string key, int id, byte[] index, byte[] data)
        {
            int position;
            if (char.IsLower(op) || !m_packetPositions.TryGetValue(key, out position) || position >= data.Length)
            {
                position = 0;
            }
            int count = Math.Min(PacketDataSize, data.Length - position);
            // The reader ends on a packet whose data ends with two line feeds: the last packet
            // keeps both, and no earlier packet ends with them.
            if (data.Length - position - count == 1 || (position + count < data.Length && count > 1 && data[position + count - 1] == 0x0A && data[position + count - 2] == 0x0A))
            {
                count--;
            }
            byte[] packet = new byte[count];
            Array.Copy(data, position, packet, 0, count);
            m_packetPositions[key] = position + count;
            return BuildFrame(op, id, index, packet);
        }

        private static byte[] Write(byte[] frame, MemoryObject obj)
        {
            int dataLength = ((frame[3] << 8) | frame[4]) - 2;
            if (obj.Fixed && dataLength != obj.Bytes.Length)
            {
                return new[] { NACK };
            }
            byte[] value = new byte[dataLength];
            Array.Copy(frame, 7, value, 0, dataLength);
            obj.Bytes = value;
            if (obj.PReplyText != null)
            {
                obj.PollsLeft = obj.PReplyPolls;
            }
            return new[] { ACK };
        }

        private static byte[] PollCommand(int id, MemoryObject obj)
        {
            if (obj.PReplyText == null || obj.PollsLeft < 0)
            {
                return new[] { NACK };
            }
            if (obj.PollsLeft > 0)
            {
                obj.PollsLeft--;
                return new[] { NACK };
            }
            obj.PollsLeft = -1;
            return BuildFrame('P', id, null, ActuatorMemory.TextEncoding.GetBytes(obj.PReplyText));
        }

        private static byte[] BuildFrame(char op, int id, byte[] index, byte[] data)
        {
            int indexLength = index == null ? 0 : index.Length;
            int length = 2 + indexLength + data.Length;
            byte[] frame = new byte[5 + length + 3];
            frame[0] = 0x02;
            frame[1] = 0x00;
            frame[2] = (byte)op;
            frame[3] = (byte)(length >> 8);
            frame[4] = (byte)length;
            frame[5] = (byte)(id >> 8);
            frame[6] = (byte)id;
            if (index != null)
            {
                Array.Copy(index, 0, frame, 7, indexLength);
            }
            Array.Copy(data, 0, frame, 7 + indexLength, data.Length);
            int crcH, crcL;
            Crc16(frame, 5 + length, out crcH, out crcL);
            frame[5 + length] = (byte)crcH;
            frame[6 + length] = (byte)crcL;
            frame[7 + length] = 0x03;
            return frame;
        }

        /// <summary>
        /// CRC-16/MODBUS over the first count bytes.
        /// </summary>
        internal static void Crc16(byte[] buffer, int count, out int high, out int low)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            high = (crc >> 8) & 0xFF;
            low = crc & 0xFF;
        }
    }
}
