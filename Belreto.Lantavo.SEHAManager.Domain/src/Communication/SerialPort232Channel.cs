/*
 * Channel over a System.IO.Ports.SerialPort built once in the constructor from the port name, baud
 * rate, parity, data bits and stop bits. The port has RTS and DTR raised, no handshake, and
 * infinite read and write timeouts. OpenChannel and CloseChannel open and close that same port and
 * keep m_boIsOpen in step with it. SendData discards both buffers, waits FlushWaitingTime and
 * writes; ReceiveData returns 0 at once when nothing is waiting. Errors are rethrown as
 * ChannelBase's channel exceptions with localized text.
 */
using Belreto.Lantavo.SEHAManager.Domain.Language;
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public class SerialPort232Channel : ChannelBase
    {
        private SerialPort Sp;

        public SerialPort232Channel(int iFlushWaitingTime,
                                     int iReadWaitingTime,
                                     int iWriteWaitingTime,
                                     int iChannelTimeout,
                                     string strPortName,
                                     int iBaudRate,
                                     Parity parity,
                                     int iDataBits,
                                     StopBits stopBits,
                                     bool hasTimer)
            : base(  iFlushWaitingTime,
                     iReadWaitingTime,
                     iWriteWaitingTime,
                     iChannelTimeout,
                     hasTimer)
        {
            Sp = new SerialPort(strPortName, iBaudRate, parity, iDataBits, stopBits);
            Sp.RtsEnable = true;
            Sp.DtrEnable = true;
            Sp.Handshake = Handshake.None;
            // With infinite timeouts a read or write waits until it completes, which is why
            // ReceiveData checks BytesToRead before reading.
            Sp.WriteTimeout = SerialPort.InfiniteTimeout;
            Sp.ReadTimeout = SerialPort.InfiniteTimeout;
            // currentSpeed reports the configured baud rate.
            m_lChannelSpeed = Sp.BaudRate;
        }

        /// <summary>
        /// Close the open serial port.
        /// </summary>
        public override void CloseChannel()
        {
            if (m_boIsOpen)
            {
                try
                {
                    Sp.Close();
                    m_boIsOpen = false;
                }

                catch (Exception ex)
                {
                    throw new ChannelClosingException(LanguageManager.GetString(LanguageManager.Message.ErrorClosing, ex.Message));
                }
            }

            else
            {
                throw new ChannelClosingException(LanguageManager.GetString(LanguageManager.Message.NotOpened, Sp.PortName));
            }
        }

        /// <summary>
        /// Opens a new serial port connection.
        /// </summary>
        public override void OpenChannel(IDeviceInfo device)
        {
            // The open check asks the port itself, whereas CloseChannel tests m_boIsOpen.
            if (!Sp.IsOpen)
            {
                try
                {
                    Sp.Open();
                    // Copies the port's actual state rather than assuming Open succeeded.
                    m_boIsOpen = Sp.IsOpen;
                }

                catch (FileNotFoundException)
                {
                    // FileNotFoundException gets a message naming the port; any other failure
                    // reports the exception text.
                    throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.PortNotFound, Sp.PortName));
                }

                catch (Exception ex)
                {
                    throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.ErrorOpening, ex.Message));
                }
            }

            else
            {
                throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.AlreadyOpened, Sp.PortName));
            }
        }

        /// <summary>
        /// Reads the available bytes from the serial port into the buffer.
        /// </summary>
        /// <returns>
        /// the number of bytes read
        /// </returns>
        public override int ReceiveData(
            byte[] bRxBuffer,
            int iOffset,
            int iNumByte)
        {
            // Returning 0 here keeps the infinite ReadTimeout from blocking the caller while the
            // input buffer is empty.
            if (Sp.BytesToRead == 0)
                return 0;

            int         iNumByteReceived = 0;

            try
            {
                iNumByteReceived = 0;
                // Read copies up to iNumByte of the bytes available, so the result can be smaller.
                // For example, 3 bytes waiting and 8 requested gives 3.
                iNumByteReceived = Sp.Read(bRxBuffer, iOffset, iNumByte);
            }

            catch (Exception ex)
            {
                throw new ChannelReceivingException(LanguageManager.GetString(LanguageManager.Message.ErrorReceiving, ex.Message));
            }

            return iNumByteReceived;
        }

        /// <summary>
        /// Used by write in order to send bytes to serial port.
        /// </summary>
        public override void SendData(byte[] bTxBuffer, int iNumByte)
        {
            try
            {
                // Unread input and unsent output are dropped before each write, so a reply read
                // afterwards belongs to this request; the pause comes after the discard.
                Sp.DiscardInBuffer();
                Sp.DiscardOutBuffer();
                Thread.Sleep(FlushWaitingTime);
                Sp.Write(bTxBuffer, 0, iNumByte);
            }

            catch (Exception ex)
            {
                throw new ChannelSendingException(LanguageManager.GetString(LanguageManager.Message.ErrorSending, ex.Message));
            }
        }
    }
}
