using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Belreto.Lantavo.SEHAManager.Domain.Actuator;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
using Belreto.Lantavo.SEHAManager.Domain.Communication;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Tracker;
using Xunit;

namespace Belreto.Lantavo.SEHAManager.Tests
{
    public class ProtocolFramingTests
    {
        public ProtocolFramingTests()
        {
            LanguageManager.LanguageID = LanguageManager.Language.English;
        }

        [Fact]
        public void CrcIsTheModbusCrcHighByteFirst()
        {
            int high, low;
            CrcModbus.CalculateCRC(Encoding.ASCII.GetBytes("123456789"), out high, out low);
            Assert.Equal(new[] { 0x4B, 0x37 }, new[] { high, low });
        }

        [Fact]
        public void FixedReadSendsTheFrameAndTakesTheValueFromTheReply()
        {
            ScriptedChannel channel = new ScriptedChannel();
            channel.Replies.Enqueue(Frame('R', 10, new byte[] { 0x01, 0xF4 }));
            LowLevelObject obj = LowLevelObject.Create(10, true, 2, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T");

            new ActuatorProtocol(channel).ReadObject(obj);

            byte[] request = channel.Sent.Single();
            Assert.Equal(new byte[] { 0x02, 0x00, (byte)'R', 0x00, 0x02, 0x00, 0x0A }, request.Take(7).ToArray());
            Assert.Equal(Crc(request, 7), request.Skip(7).Take(2).ToArray());
            Assert.Equal(0x03, request[9]);
            Assert.Equal(new byte[] { 0x01, 0xF4 }, obj.Bytes);
        }

        [Fact]
        public void VariableReadGoesOnPacketByPacketUntilTwoLineFeeds()
        {
            ScriptedChannel channel = new ScriptedChannel();
            channel.Replies.Enqueue(Frame('r', -5, Encoding.ASCII.GetBytes("A\tB\n")));
            channel.Replies.Enqueue(Frame('R', -5, Encoding.ASCII.GetBytes("x\ty\n\n")));
            LowLevelObject obj = LowLevelObject.Create(-5, false, null, AdsBlockParamType.TABLE, "R", "PSW_0", "", "");

            new ActuatorProtocol(channel).ReadObject(obj);

            Assert.Equal(new[] { (byte)'r', (byte)'R' }, channel.Sent.Select(f => f[2]).ToArray());
            Assert.Equal("A\tB\nx\ty\n\n", Encoding.ASCII.GetString(obj.Bytes));
        }

        [Fact]
        public void NackMeansObjectNotSupportedAndWriteNeedsAck()
        {
            ScriptedChannel channel = new ScriptedChannel();
            channel.Replies.Enqueue(new byte[] { 0x15 });
            LowLevelObject obj = LowLevelObject.Create(99, true, 2, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T");
            Assert.Throws<ObjectNotSupportedException>(() => new ActuatorProtocol(channel).ReadObject(obj));

            channel.Replies.Enqueue(new byte[] { 0x15 });
            obj.Bytes = new byte[] { 0x12, 0x34 };
            Assert.Throws<ProcessWrittenException>(() => new ActuatorProtocol(channel).WriteObject(obj));
            byte[] write = channel.Sent.Last();
            Assert.Equal(new byte[] { 0x02, 0x00, (byte)'W', 0x00, 0x04, 0x00, 0x63, 0x12, 0x34 }, write.Take(9).ToArray());
        }

        [Fact]
        public void ShortReplyIsATimeoutAndAFailedFirstPacketIsAskedForAgain()
        {
            ScriptedChannel channel = new ScriptedChannel();
            for (int i = 0; i < 3; i++) channel.Replies.Enqueue(Frame('R', 10, new byte[] { 0x01, 0xF4 }).Take(11).ToArray());
            LowLevelObject obj = LowLevelObject.Create(10, true, 2, AdsBlockParamType.PARAM, "RW", "PSW_1", "B", "T");
            Assert.Throws<ProcessReadException>(() => new ActuatorProtocol(channel).ReadObject(obj));

            channel.Replies.Enqueue(new byte[] { 0x02, 0x00, (byte)'r' });
            channel.Replies.Enqueue(Frame('r', -5, Encoding.ASCII.GetBytes("A\tB\n\n")));
            LowLevelObject table = LowLevelObject.Create(-5, false, null, AdsBlockParamType.TABLE, "R", "PSW_0", "", "");
            new ActuatorProtocol(channel).ReadObject(table);
            Assert.Equal(new[] { (byte)'r', (byte)'r' }, channel.Sent.Skip(3).Select(f => f[2]).ToArray());
        }

        [Fact]
        public void PCommandPollTellsARunningCommandFromItsReplyAndReadsTheWholeReply()
        {
            ScriptedChannel channel = new ScriptedChannel();
            LowLevelObject command = LowLevelObject.Create(31, true, 1, AdsBlockParamType.CMD, "W", "PSW_1", "B", "T");
            command.Bytes = new byte[] { 0x01 };
            ActuatorProtocol protocol = new ActuatorProtocol(channel);
            byte[] reply;
            channel.Replies.Enqueue(new byte[] { 0x15 });
            Assert.False(protocol.WriteObject_WithP(command, out reply));

            channel.Replies.Enqueue(Frame('P', 31, Encoding.ASCII.GetBytes("Done")));
            Assert.True(protocol.WriteObject_WithP(command, out reply));
            Assert.Equal("Done", Encoding.ASCII.GetString(reply));
            Assert.Equal(0, channel.Unread);
        }

        private static byte[] Crc(byte[] frame, int count)
        {
            int high, low;
            CrcModbus.CalculateCRC(frame.Take(count).ToArray(), out high, out low);
            return new[] { (byte)high, (byte)low };
        }

        private static byte[] Frame(char op, int id, byte[] data)
        {
            List<byte> frame = new List<byte> { 0x02, 0x00, (byte)op, (byte)((data.Length + 2) >> 8), (byte)(data.Length + 2), (byte)(id >> 8), (byte)id };
            frame.AddRange(data);
            frame.AddRange(Crc(frame.ToArray(), frame.Count));
            frame.Add(0x03);
            return frame.ToArray();
        }

        [Fact]
        public void BleChannelSendsOnlyTheByteCountItIsGiven()
        {
            TcpListener device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            string devices = Environment.GetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES");
            Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", "00A0B1C2D3E6|LANTAVO SEHA BLE|" + ((IPEndPoint)device.LocalEndpoint).Port);
            BLEChannel channel = new BLEChannel(Convert.ToUInt64("00A0B1C2D3E6", 16).ToString(), 0, 1, 1, 200, false);
            try
            {
                channel.OpenChannel(null);
                Assert.True(channel.isOpen);
                // The stand-in raises no connection status change, which marks a device's link connected.
                typeof(BLEChannel).GetField("_isDeviceConnected", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(channel, true);
                using (TcpClient link = device.AcceptTcpClient())
                {
                    channel.SendData(new byte[] { 1, 2, 3, 4, 5, 6 }, 4);
                    Thread.Sleep(300);
                    byte[] received = new byte[16];
                    int count = 0;
                    while (link.GetStream().DataAvailable)
                    {
                        count += link.GetStream().Read(received, count, received.Length - count);
                    }
                    Assert.Equal(new byte[] { 1, 2, 3, 4 }, received.Take(count).ToArray());
                }
            }
            finally
            {
                channel.CloseChannel();
                Environment.SetEnvironmentVariable("BLUETOOTH_STANDIN_DEVICES", devices);
                device.Stop();
            }
        }

        /// <summary>
        /// A channel that answers each sent frame with the next scripted reply.
        /// </summary>
        private sealed class ScriptedChannel : ChannelBase
        {
            private readonly Queue<byte> pending = new Queue<byte>();

            public ScriptedChannel() : base(0, 1, 1, 200, false)
            {
                m_boIsOpen = true;
            }

            public Queue<byte[]> Replies { get; } = new Queue<byte[]>();

            public List<byte[]> Sent { get; } = new List<byte[]>();

            public int Unread => pending.Count;

            public override void OpenChannel(IDeviceInfo device)
            {
            }

            public override void CloseChannel()
            {
            }

            public override void SendData(byte[] bTxBuffer, int iNumByte)
            {
                Sent.Add(bTxBuffer.Take(iNumByte).ToArray());
                pending.Clear();
                if (Replies.Count > 0)
                {
                    foreach (byte b in Replies.Dequeue()) pending.Enqueue(b);
                }
            }

            public override int ReceiveData(byte[] bRxBuffer, int iOffset, int iNumByte)
            {
                int count = 0;
                while (count < iNumByte && pending.Count > 0)
                {
                    bRxBuffer[iOffset + count++] = pending.Dequeue();
                }
                return count;
            }
        }
    }
}
