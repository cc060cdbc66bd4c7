using System;
using System.IO.Ports;

namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// The serial (RS-485) port of the multiplexer, with the message of the last failure on it.
    /// </summary>
    public class MuxPort
    {
        /// <summary>
        /// Handshake and buffer sizes keep the SerialPort defaults. HartMuxDriver sets ReadTimeout
        /// before each byte it reads.
        /// </summary>
        internal MuxPort(string portName, int baudRate)
        {
            // HART over RS-485 multiplexers use 8 data bits, odd parity, 1 stop bit.
            SerialPort = new SerialPort(portName, baudRate, Parity.Odd, 8, StopBits.One);
        }

        internal SerialPort SerialPort { get; private set; }

        /// <summary>
        /// Message of the last exception the port raised; empty while the port works.
        /// </summary>
        public string ExceptionMessage { get; internal set; } = string.Empty;
    }
}
