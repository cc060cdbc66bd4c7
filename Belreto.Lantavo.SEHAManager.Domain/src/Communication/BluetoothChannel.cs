/*
 * Bluetooth serial-style channel over a Franson BlueTools RemoteService. Opening takes the
 * service's ServiceStream, waits a configured setup time and drains any bytes already waiting, and
 * only then marks the channel open. Sending drains the same stream, flushes, pauses for
 * FlushWaitingTime and then writes. Receiving copies whatever bytes are available and does not
 * wait for the full count. The m_boIsOpen flag inherited from ChannelBase guards opening and
 * closing, and failures come out as ChannelBase's nested channel exceptions with localized text.
 */
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Franson.BlueTools;
using System;
using System.IO;
using System.Threading;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public class BluetoothChannel : ChannelBase
    {
        private ServiceStream m_stream;
        /// <summary>
        /// Its Stream is taken again on every OpenChannel; the service itself is set once in the
        /// constructor.
        /// </summary>
        private RemoteService m_SPP;

        public BluetoothChannel(RemoteService SPP,
                                int iFlushWaitingTime,
                                int iReadWaitingTime,
                                int iWriteWaitingTime,
                                int iChannelTimeout,
                                bool hasTimer)
            : base(  iFlushWaitingTime,
                     iReadWaitingTime,
                     iWriteWaitingTime,
                     iChannelTimeout,
                     hasTimer)
        {
            m_SPP = SPP;
            // Constant value reported through currentSpeed; nothing here reads it back from the
            // link.
            m_lChannelSpeed = 115200;
        }

        public override void CloseChannel()
        {
            if (m_boIsOpen)
            {
                try
                {
                    m_stream.Close();
                    m_boIsOpen = false;
                }
                catch (Exception ex)
                {
                    throw new ChannelClosingException(LanguageManager.GetString(LanguageManager.Message.ErrorClosing, ex.Message));
                }
            }
            else
            {
                throw new ChannelClosingException(LanguageManager.GetString(LanguageManager.Message.NotOpened, "Sp.PortName"));
            }
        }

        public override void OpenChannel(IDeviceInfo device)
        {
            if (!m_boIsOpen)
            {
                try
                {
                    m_stream = m_SPP.Stream;
                    // The configured pause comes before the drain, so bytes that arrive during
                    // setup are discarded rather than read later as a reply.
                    Thread.Sleep(ActuatorConfigurationManager.Bt_Conn_Setup_Time);
                    CleanOutBuffer();
                    m_boIsOpen = true;
                }
                catch (Exception ex)
                {
                    // CloseChannel skips a channel not marked open, so a stream already taken is closed here.
                    if (m_stream != null)
                        m_stream.Close();
                    throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.ErrorOpening, ex.Message));
                }
            }
            else
            {
                throw new ChannelOpeningException(LanguageManager.GetString(LanguageManager.Message.AlreadyOpened, "Sp.PortName"));
            }
        }

        public void CleanOutBuffer()
        {
            // Length is a long and is cast to int below. Pending bytes go into a scratch array
            // that is then dropped, and read errors surface as ChannelReceivingException.
            if (m_stream.Length > 0)
            {
                byte[] arr = new byte[m_stream.Length];
                ReceiveData(arr, 0, (int)m_stream.Length);
            }
        }

        public override int ReceiveData(byte[] bRxBuffer,
                                        int iOffset,
                                        int iNumByte)
        {
            int iNumByteReceived = 0;
            try
            {
                iNumByteReceived = 0;
                iNumByteReceived = Read(bRxBuffer, iOffset, iNumByte);
                
            }
            catch (Exception ex)
            {
                throw new ChannelReceivingException(LanguageManager.GetString(LanguageManager.Message.ErrorReceiving, ex.Message));
            }
            return iNumByteReceived;
        }

        /// <summary>
        /// Copies one byte at a time into bRxBuffer, starting at iOffset. It stops after iNumByte
        /// bytes, when Length is not positive, or when ReadByte returns -1. For example, asking for
        /// 10 when Length reads zero after 4 bytes returns 4, with bytes at iOffset to iOffset+3.
        /// </summary>
        private int Read(byte[] bRxBuffer,
                                        int iOffset,
                                        int iNumByte)
        {
            int iNumByteReceived;
            iNumByteReceived = 0;
            for (; iNumByteReceived < iNumByte; iNumByteReceived++)
            {
                if (m_stream.Length <= 0)
                    break;

                int readHex = m_stream.ReadByte();
                if (readHex < 0)
                    break;
                // readHex is 0 to 255 here, since -1 was handled above, so the conversion cannot
                // overflow.
                bRxBuffer[iNumByteReceived + iOffset] = Convert.ToByte(readHex);
            }
            return iNumByteReceived;
        } 

        public override void SendData(byte[] bTxBuffer, int iNumByte)
        {
            try
            {
                // Stale input is dropped first so the next ReceiveData sees only the answer to
                // this write; the flush and the FlushWaitingTime pause both come before the write.
                CleanOutBuffer();
                m_stream.Flush();
                Thread.Sleep(FlushWaitingTime);
                m_stream.Write(bTxBuffer, 0, iNumByte);
            }
            catch (Exception ex)
            {
                // Only the message text of the caught exception is kept, because the channel
                // exceptions take a single string.
                throw new ChannelSendingException(LanguageManager.GetString(LanguageManager.Message.ErrorSending, ex.Message));
            }
        }
    }
}
