using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Driver of a HART multiplexer on an RS-485 line. The multiplexer passes HART frames through:
    /// Send writes a whole request frame (preambles included) and returns the reply frame the
    /// addressed device sends back.
    /// </summary>
    public class HartMuxDriver
    {
        /// <summary>
        /// Wait for a reply when the constructor gets no read timeout.
        /// </summary>
        private const int DefaultReadTimeout = 1000;

        private const byte Preamble = 0xFF;

        private readonly int _ReadTimeout;

        /// <param name="portName">Serial port of the multiplexer, e.g. COM3.</param>
        /// <param name="baudRate">Baud rate of the RS-485 line.</param>
        /// <param name="readTimeout">Milliseconds to wait for a reply; 0 takes the default.</param>
        public HartMuxDriver(string portName, int baudRate, int readTimeout)
        {
            // Zero or a negative value falls back to 1000 ms.
            _ReadTimeout = readTimeout > 0 ? readTimeout : DefaultReadTimeout;
            Port = new MuxPort(portName, baudRate);
        }

        public MuxPort Port { get; private set; }

        public OpenResult Open()
        {
            try
            {
                if (!Port.SerialPort.IsOpen)
                {
                    Port.SerialPort.Open();
                }

                // An earlier failure message is cleared on success, also when the port was already
                // open.
                Port.ExceptionMessage = string.Empty;
                return OpenResult.Success;
            }
            catch (Exception ex)
            {
                Port.ExceptionMessage = ex.Message;
                return OpenResult.Failure;
            }
        }

        public CloseResult Close()
        {
            try
            {
                if (Port.SerialPort.IsOpen)
                {
                    Port.SerialPort.Close();
                }

                return CloseResult.Success;
            }
            catch (Exception ex)
            {
                Port.ExceptionMessage = ex.Message;
                return CloseResult.Failure;
            }
        }

        /// <summary>
        /// Writes the request frame and reads the reply to the given command.
        /// </summary>
        /// <param name="command">HART command number of the request.</param>
        /// <param name="frame">The whole request frame.</param>
        /// <returns>The reply frame from its delimiter on in Data, or null Data when no complete
        /// reply came in time (a failure of the port itself also sets Port.ExceptionMessage).</returns>
        public CommandResult Send(byte command, byte[] frame)
        {
            CommandResult result = new CommandResult();
            try
            {
                // Bytes left over from an earlier exchange are dropped, so they can't be read as
                // this reply.
                Port.SerialPort.DiscardInBuffer();
                Port.SerialPort.Write(frame, 0, frame.Length);
                result.Data = ReadReply(command);
            }
            catch (TimeoutException)
            {
                result.Data = null;
            }
            catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is UnauthorizedAccessException)
            {
                Port.ExceptionMessage = ex.Message;
                result.Data = null;
            }

            return result;
        }

        /// <summary>
        /// Reads one reply frame: preambles (skipped), delimiter, address (5 bytes when the
        /// delimiter has bit 7 set, else 1), command, byte count, data and check byte.
        /// </summary>
        private byte[] ReadReply(byte command)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The timeout covers the whole exchange, including frames that are passed over. Each
            // pass reads one frame.
            while (watch.ElapsedMilliseconds < _ReadTimeout)
            {
                List<byte> reply = new List<byte>();
                byte delimiter;
                do
                {
                    // A line that sends only preambles keeps this loop going until ReadByte times
                    // out.
                    delimiter = ReadByte(watch);
                }
                while (delimiter == Preamble);

                reply.Add(delimiter);

                int addressLength = (delimiter & 0x80) != 0 ? 5 : 1;
                for (int i = 0; i < addressLength; i++)
                {
                    reply.Add(ReadByte(watch));
                }

                byte replyCommand = ReadByte(watch);
                reply.Add(replyCommand);
                byte byteCount = ReadByte(watch);
                reply.Add(byteCount);
                // Using <= reads byteCount data bytes plus the check byte, so a count of 3 reads 4
                // bytes.
                for (int i = 0; i <= byteCount; i++)
                {
                    reply.Add(ReadByte(watch));
                }

                // Only a slave's reply (ACK delimiter) to this command answers it; the echo of the
                // request on the two-wire line and late replies to other commands are passed over.
                if ((delimiter & 0x07) == 0x06 && replyCommand == command)
                {
                    return reply.ToArray();
                }
            }

            return null;
        }

        private byte ReadByte(Stopwatch watch)
        {
            // Each read waits only for the time left. With a 1000 ms timeout and 700 ms gone, the
            // port waits at most 300 ms.
            int remaining = _ReadTimeout - (int)watch.ElapsedMilliseconds;
            if (remaining <= 0)
            {
                // Throwing ends the whole reply at once; Send catches it and returns null Data.
                throw new TimeoutException();
            }

            Port.SerialPort.ReadTimeout = remaining;
            return (byte)Port.SerialPort.ReadByte();
        }
    }
}
