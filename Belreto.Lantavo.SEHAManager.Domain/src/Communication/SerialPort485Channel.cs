/*
 * RS-485 channel that reuses SerialPort232Channel unchanged. The constructor passes every argument
 * straight to the base, so opening, closing, sending and receiving behave exactly as on RS-232.
 * The only difference comes from ChannelFactory, which passes Baud_Rate_485 and a constant read
 * waiting time.
 */
using System.IO.Ports;

namespace Belreto.Lantavo.SEHAManager.Domain.Communication
{
    public class SerialPort485Channel : SerialPort232Channel
    {
        public SerialPort485Channel(int iFlushWaitingTime,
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
                     strPortName,
                     iBaudRate,
                     parity,
                     iDataBits,
                     stopBits,
                     hasTimer)
        {
        }
    }
}
