/*
 * Builds, sends and parses framed request/reply messages over a ChannelBase to read and write
 * device objects held as LowLevelObject instances. Each public read or write takes the static
 * syncRoot lock and builds a frame: 0x02, 0x00, an option byte, a 2-byte length, a 2-byte ID, an
 * optional payload, a 2-byte CRC and 0x03. It sends the frame, then polls the channel with sleeps
 * until the expected reply bytes arrive or Channel_Timeout elapses, making up to three attempts.
 * Fixed-length objects come back in one reply; other objects arrive as a series of packets,
 * requested again and again until the data ends with two 0x0A bytes. Replies are checked by
 * ProcessReadMessage or ProcessWrittenMessage and then copied into the object, and during reads a
 * device byte 0x07 raises WaitingForObjectEvent before a 5-second pause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;

using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Extensions;
using Belreto.Lantavo.SEHAManager.Domain.Tracker;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Communication;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol
{
    // Funtions to communicate with the TA device
    
    public class ActuatorProtocol
    {
        /// <summary>
        /// Static, so one lock is shared by every ActuatorProtocol instance: only one exchange runs
        /// at a time in the process, even across different channels.
        /// </summary>
        private static object syncRoot = new object();
        
        /// <summary>
        /// Handler signature for WaitingForObjectEvent; it receives the ID of the object whose read
        /// the device has asked to wait for.
        /// </summary>
        public delegate void WaitingForObjectEventHandler(int id);

        /// <summary>
        /// Sizes the fixed-length reply (7 + Length + 3) and gives the leading bytes that
        /// SetObjectValue and SetObjectWithoutFixedLenghtValue skip in each packet.
        /// </summary>
        private const int READ_TRAILER_BYTES_LENGHT = 7; //the first byte of '<0x02><0x00>' + objTypeOption + lenMSB + lenLSB + idMSB + idLSB
        /// <summary>
        /// Prefix of replies to additional-byte reads; it is two bytes longer because the request
        /// carries an index, and SetObjectAdditionalValue strips it.
        /// </summary>
        private const int READ_TRAILER_I_BYTES_LENGHT = 7 + 2; //the first byte of '<0x02><0x00>' + objTypeOption + lenMSB + lenLSB + idMSB + idLSB + indexMSB + indexLSB
        private const int READ_ENDING_BYTES_LENGHT = 3; //the first byte of '<CRCMSB><CRCLSB><0x03>'
        /// <summary>
        /// Channel for all sends and receives; its ReadWaitingTime, WriteWaitingTime and
        /// Channel_Timeout drive the polling loops.
        /// </summary>
        private ChannelBase m_commChannel;

        /// <summary>
        /// Rejects a null channel so that every later exchange has one to use.
        /// </summary>
        public ActuatorProtocol(ChannelBase communictionChannel)
        {
            if (communictionChannel == null)
                throw new ArgumentNullException("communictionChannel");

            m_commChannel = communictionChannel;
        }

        public event WaitingForObjectEventHandler WaitingForObjectEvent;

        /// <summary>
        /// Replaces the channel used by later exchanges; unlike the constructor, it has no null
        /// check.
        /// </summary>
        public void SetCommChannel(ChannelBase commCh)
        {
            m_commChannel = commCh;
        }

        /// <summary>
        /// Read content of Low level object.
        /// </summary>
        /// <param name="objToRead">Object in wich must be stored received data</param>
        public void ReadObject(LowLevelObject objToRead)
        {
            ReadObject(objToRead, ReadWriteObjectOptions.R);
        }

        /// <summary>
        /// Read content of Low level object.
        /// </summary>
        /// <param name="objToRead">Object in wich must be stored received data</param>
        public void ReadObject(LowLevelObject objToRead, ReadWriteObjectOptions readOption)
        {
            // Held across the whole request and reply, so no other read or write interleaves bytes
            // on the channel.
            lock (syncRoot)
            {
                byte[] TXBuf;

                // Fixed-length objects use readOption as given and expect one reply of exactly 7 +
                // Length + 3 bytes.
                if (objToRead.HasFixedLength)
                {
                    TXBuf = CreateRequestCommandForRead(objToRead, readOption);

                    byte[] RXBuf = ReadObjectWithFixedLenght(objToRead, TXBuf);

                    if (ProcessReadMessage(RXBuf))
                    {
                        SetObjectValue(objToRead, RXBuf);
                    }
                    else
                    {
                        throw new ProcessReadException(LanguageManager.GetString(LanguageManager.Message.InvalidResponseOrInvalidCRCAfterReading), objToRead.ID);
                    }
                }
                else
                {
                    // Variable-length objects ignore readOption: the first packet is requested
                    // with ReadWriteObjectOptions.r and each following one with
                    // ReadWriteObjectOptions.R. The 5 is the number of header bytes read to reach
                    // the 2-byte data length.
                    TXBuf = CreateRequestCommandForRead(objToRead, ReadWriteObjectOptions.r);

                    byte[] TXBufNext = CreateRequestCommandForRead(objToRead, ReadWriteObjectOptions.R);

                    List<byte[]> RXBuffers = ReadObjectWithoutFixedLenght(objToRead, TXBuf, READ_TRAILER_BYTES_LENGHT, READ_ENDING_BYTES_LENGHT, 5, TXBufNext);

                    // Every packet must pass the header check; one bad packet fails the whole
                    // read, and nothing is stored in the object.
                    if (ProcessReadMessage(RXBuffers))
                    {
                        SetObjectWithoutFixedLenghtValue(objToRead, RXBuffers);

                    }
                    else
                    {
                        throw new ProcessReadException(LanguageManager.GetString(LanguageManager.Message.InvalidResponseOrInvalidCRCAfterReading), objToRead.ID);
                    }
                }
            }
        }

        /// <summary>
        /// Reads indexed extra data of an object with the I/i options. It uses the 9-byte reply
        /// prefix and the configured Read_ADS_WaitingTime instead of the channel or object waiting
        /// time, and stores the joined result with SetAdditionalBytes under index. The option check
        /// runs before the null check and outside the lock.
        /// </summary>
        public void ReadObjectAdditionalBytes(LowLevelObject objToRead, ReadWriteObjectOptions firstReadOption, ReadWriteObjectOptions nextReadOption, int index)
        {
            if (!((firstReadOption == ReadWriteObjectOptions.I || firstReadOption == ReadWriteObjectOptions.i) &&
                (nextReadOption == ReadWriteObjectOptions.I || nextReadOption == ReadWriteObjectOptions.i)))
            {
                throw new ArgumentException("ReadObjectAdditionalBytes only support ReadObjectOptions.I or ReadObjectOptions.i");
            }

            if (objToRead == null)
            {
                throw new ArgumentNullException("objToRead");
            }

            lock (syncRoot)
            {
                // Both requests carry the same ID and index; only the option byte differs between
                // the first packet and the rest.
                byte[] TXBuf = CreateRequestCommandForAdditionalBytes(objToRead.ID, index, firstReadOption);
                byte[] TXBufNext = CreateRequestCommandForAdditionalBytes(objToRead.ID, index, nextReadOption);

                List<byte[]> RXBuffers = ReadObjectWithoutFixedLenght(objToRead, TXBuf, READ_TRAILER_I_BYTES_LENGHT, READ_ENDING_BYTES_LENGHT, 5, TXBufNext, ActuatorConfigurationManager.Read_ADS_WaitingTime);

                if (ProcessReadMessage(RXBuffers))
                {
                    SetObjectAdditionalValue(objToRead, RXBuffers, index);

                }
                else
                {
                    throw new ProcessReadException(LanguageManager.GetString(LanguageManager.Message.InvalidResponseOrInvalidCRCAfterReading), objToRead.ID);
                }
            }
        }

        private byte[] ReadObjectWithFixedLenght(LowLevelObject objToRead, byte[] bTxBuffer)
        {
            return this.ReadObjectWithFixedLenght(objToRead, bTxBuffer, objToRead.Length);
        }

        /// <summary>
        /// Sends the request and collects one reply of 7 + bytesToRead + 3 bytes in up to three
        /// attempts, returning the raw frame with prefix, CRC and end byte. Example: bytesToRead 4
        /// gives a 14-byte buffer. A 0x15 first byte is rethrown at once without retry; other
        /// failures on the third attempt are wrapped in ProcessReadException.
        /// </summary>
        private byte[] ReadObjectWithFixedLenght(LowLevelObject objToRead, byte[] bTxBuffer, int bytesToRead)
        {
            int iMessageLength = 0;
            int iAttemptToRead = 0;
            byte[] RXBuff = new byte[10];

            #region Attempts

            // The object's own ReadWaitingTime overrides the channel's when it is non-zero; it is
            // both the sleep before each poll and the amount added to the elapsed-time counter.
            int iReadWaitingTime = m_commChannel.ReadWaitingTime;

            if (objToRead.ReadWaitingTime != 0)
            {
                iReadWaitingTime = objToRead.ReadWaitingTime;
            }

            while (iAttemptToRead < 3)
            {
                try
                {
                    iAttemptToRead += 1;

                    //Invio la richiesta
                    m_commChannel.SendData(bTxBuffer, bTxBuffer.GetLength(0));


                    // Recomputed on every attempt because the receive loop counts it down to zero
                    // as bytes arrive.
                    iMessageLength = READ_TRAILER_BYTES_LENGHT + bytesToRead + READ_ENDING_BYTES_LENGHT;
                    RXBuff = new byte[iMessageLength];

                    int iCurrentAttempt = 0;
                    int iCurrBuffLen = 0;
                    int iWaitingTime = 0;

                    bool continueFlag = true;

                    bool received_ac_signal = false;

                    // Polling loop: the first byte is read alone until something arrives, then the
                    // rest is requested in one call per poll. iMessageLength holds the bytes still
                    // missing and iCurrBuffLen the write offset in RXBuff.
                    while (iWaitingTime < m_commChannel.Channel_Timeout)
                    {
                        if (iMessageLength == 0)
                            break; // Uscita immediata dal ciclo in presenza dell'intero messaggio

                        System.Threading.Thread.Sleep(iReadWaitingTime);
                        iWaitingTime += iReadWaitingTime;

                        if (continueFlag)
                        {
                            iCurrentAttempt = m_commChannel.ReceiveData(RXBuff, iCurrBuffLen, 1);
                            if (iCurrentAttempt == 0)
                                continue;
                            if (RXBuff[0] == Convert.ToByte(0x15))  // message "NACK" obj not supported from device
                                throw new ObjectNotSupportedException(objToRead.ID);

                            // On the 0x07 byte the elapsed time is reset and the byte is not kept,
                            // because iCurrBuffLen does not move, so the next poll reads the first
                            // byte again into RXBuff[0]. The reset lets a slow object take longer
                            // than Channel_Timeout in total.
                            if (RXBuff[0] == Convert.ToByte(0x07))  // message "ACK" waiting time from device to set a new timeout
                            {
                                RaiseWaitingForObjectEvent(objToRead.ID);
                                received_ac_signal = true;
                                iWaitingTime = 0;
                                Thread.Sleep(5000);
                            }
                            else
                            {

                                // The first real byte is counted, and continueFlag is switched off
                                // so that later polls only read the remainder.
                                iMessageLength -= iCurrentAttempt;
                                iCurrBuffLen += iCurrentAttempt;

                                continueFlag = false;

                                // no more ACK
                                received_ac_signal = false;
                            }
                        }

                        // Skipped right after a 0x07 byte, so the remainder is not requested
                        // before the real first byte has arrived.
                        if (!received_ac_signal)
                        {
                            iCurrentAttempt = m_commChannel.ReceiveData(RXBuff, iCurrBuffLen, iMessageLength);

                            iMessageLength -= iCurrentAttempt;
                            iCurrBuffLen += iCurrentAttempt;
                        }
                    }

                    // A reply of 10 bytes or fewer has nothing beyond the 7 leading and 3 ending
                    // bytes, so it counts as a bad buffer; the throw is caught below and retried
                    // until the third attempt.
                    if (iCurrBuffLen <= 10)
                        throw new Exception(LanguageManager.GetString(LanguageManager.Message.BufferNotCorrect));

                    // A wait that ends with bytes still missing is treated as a timeout.
                    if (iMessageLength > 0 || iWaitingTime > m_commChannel.Channel_Timeout)
                    {
                        // Attempts 1 and 2 resend the request; on the third, the timeout exception
                        // goes to the catch, which wraps it in ProcessReadException.
                        if (iAttemptToRead == 3)
                            throw new Exception(LanguageManager.GetString(LanguageManager.Message.Timeout));
                        continue;
                    }


                    break;
                }
                catch (ObjectNotSupportedException)
                {
                    // Not-supported replies are final, so they bypass the retry handling below.
                    throw;
                }
                catch (Exception exWr)
                {
                    // Errors in attempts 1 and 2 are swallowed, and the loop resends the request.
                    if (iAttemptToRead == 3)
                    {
                        throw new ProcessReadException(exWr.Message, objToRead.ID);
                    }
                }
            }

            #endregion Attempts

            return RXBuff;
        }
        /// <summary>
        /// Picks the poll interval as the fixed-length read does (the object's value when non-zero,
        /// else the channel's) and delegates.
        /// </summary>
        private List<byte[]> ReadObjectWithoutFixedLenght(LowLevelObject objToRead, byte[] bTxBuffer, int readTrailerBytesLenght, int readEndingBytesLength, int byteToReadForLength, byte[] bTxBufferForNextPackets)
        {
            int iReadWaitingTime = m_commChannel.ReadWaitingTime;

            if (objToRead.ReadWaitingTime != 0)
            {
                iReadWaitingTime = objToRead.ReadWaitingTime;
            }

            return ReadObjectWithoutFixedLenght(objToRead, bTxBuffer, readTrailerBytesLenght, readEndingBytesLength, byteToReadForLength, bTxBufferForNextPackets, iReadWaitingTime);
        }

        /// <summary>
        /// Collects a multi-packet reply. Each pass sends a request (the first one, then
        /// bTxBufferForNextPackets) and reads a header of byteToReadForLength bytes, whose last two
        /// give the data length. It then reads that many data bytes plus the ending bytes and adds
        /// the packet to the returned list, until the data ends with two 0x0A bytes. Example:
        /// length bytes 0x00 0x10 give 16 data bytes and a 5 + 16 + 3 = 24-byte packet.
        /// </summary>
        private List<byte[]> ReadObjectWithoutFixedLenght(LowLevelObject objToRead, byte[] bTxBuffer, int readTrailerBytesLenght, int readEndingBytesLength, int byteToReadForLength, byte[] bTxBufferForNextPackets, int readWaitingTime)
        {
            List<byte[]> RXBuffers = new List<byte[]>();

            // Concatenated data sections of all packets so far; used only to detect the two
            // trailing 0x0A bytes.
            byte[] dataBuffer = new byte[0];

            int iAttemptToRead = 0;
            int iPackets = 0;

            // Most recent accepted packet; it stays null until one arrives, which also decides
            // whether a retry starts over from the first request.
            byte[] lastRXBuffer = null;

            while (iAttemptToRead < 3)
            {
                try
                {
                    DateTime startDateTime = DateTime.Now;

                    TimeSpan elapsedTime = new TimeSpan(0);

                    bool retryFlag = false;

                    iAttemptToRead += 1;

                    // Loops while no packet has been accepted or the last one's data does not end
                    // with 0x0A 0x0A just before the ending bytes. Once it does, this condition
                    // stays false, so later passes of the outer loop only count up attempts and
                    // the method returns the list.
                    while (lastRXBuffer == null || (lastRXBuffer.GetLength(0) <= readTrailerBytesLenght + readEndingBytesLength || lastRXBuffer[lastRXBuffer.GetLength(0) - readEndingBytesLength - 1] != 0x0A || lastRXBuffer[lastRXBuffer.GetLength(0) - readEndingBytesLength - 2] != 0x0A))
                    {

                        // After a 0x07 reply, the packet count is stepped back so the first
                        // request is sent again, and the overall timer restarts.
                        if (retryFlag)
                        {
                            // 1 step back
                            iPackets--;

                            startDateTime = DateTime.Now;

                            retryFlag = false;
                        }

                        // iPackets counts requested packets; from the second one on, the follow-up
                        // request replaces bTxBuffer.
                        iPackets++;

                        //Invio la richiesta
                        if (iPackets > 1)
                            bTxBuffer = bTxBufferForNextPackets;

                        m_commChannel.SendData(bTxBuffer, bTxBuffer.GetLength(0));

                        // Gives the device time to answer before the first poll.
                        Thread.Sleep(readWaitingTime);

                        // read only first byte to check response "ACK", "NACK" or "message length"
                        byte[] buf = new byte[byteToReadForLength];
                        SequentialRead(readWaitingTime, 1, buf);

                        // NACK and the 0x07 wait signal are recognized only on the first packet;
                        // on later packets this byte is taken as the start of a header.
                        if (iPackets == 1 && buf[0] == Convert.ToByte(0x15))  // message "NACK" obj not supported from device
                            throw new ObjectNotSupportedException(objToRead.ID);

                        if (iPackets == 1 && buf[0] == Convert.ToByte(0x07))  // message "ACK" waiting time from device to set a new timeout
                        {
                            RaiseWaitingForObjectEvent(objToRead.ID);
                            retryFlag = true;
                            System.Threading.Thread.Sleep(5000);
                        }


                        if (!retryFlag)
                        {
                            // Reads the rest of the header into buf after the first byte; with
                            // byteToReadForLength 5 these are bytes 1 to 4, and bytes 3 and 4 hold
                            // the data length.
                            SequentialRead(readWaitingTime, byteToReadForLength - 1, 1, buf);

                            if (buf.GetLength(0) != byteToReadForLength)
                                throw new Exception(LanguageManager.GetString(LanguageManager.Message.BufferNotCorrect));

                            // Example: header bytes 0x01 0x2C give 300, so 303 more bytes (data
                            // plus 3 ending bytes) are read next.
                            int dataLength = (int)GetUnsignedInt(buf[byteToReadForLength - 2], buf[byteToReadForLength - 1]);

                            byte[] dataToRead = new byte[dataLength + readEndingBytesLength];
                            SequentialRead(readWaitingTime, readEndingBytesLength + dataLength, dataToRead);

                            if (dataToRead.GetLength(0) != dataLength + readEndingBytesLength)
                                throw new Exception(LanguageManager.GetString(LanguageManager.Message.BufferNotCorrect));

                            int bufferLength = byteToReadForLength + dataLength + readEndingBytesLength;

                            // The data read here starts with the ID bytes (and, for indexed reads,
                            // the index), so a packet is accepted only when its length field
                            // exceeds 2 with the 7-byte prefix or 4 with the 9-byte prefix.
                            if (bufferLength > readTrailerBytesLenght + readEndingBytesLength)
                            {
                                byte[] fullBuffer = new byte[bufferLength];
                                System.Array.Copy(buf, 0, fullBuffer, 0, byteToReadForLength);
                                System.Array.Copy(dataToRead, 0, fullBuffer, byteToReadForLength, dataLength + readEndingBytesLength);

                                // The assembled packet keeps the 5 header bytes, the data and the
                                // ending bytes, which is the layout the Set*Value methods strip.
                                lastRXBuffer = fullBuffer;

                                RXBuffers.Add(fullBuffer);

                                //elimino il fine pacchetto
                                byte[] tmpData = new byte[dataLength];
                                // Only the data part is appended; the CRC and end byte are left
                                // out, so the end check looks at data bytes.
                                System.Array.Copy(dataToRead, 0, tmpData, 0, dataLength);

                                //appendo i dati al buffer
                                dataBuffer = DataTypeExtension.AppendByteArray(dataBuffer, tmpData);

                                //check fine pacchetto
                                if (dataBuffer.GetLength(0) > 1 && dataBuffer[dataBuffer.GetLength(0) - 1] == 0x0A && dataBuffer[dataBuffer.GetLength(0) - 2] == 0x0A)
                                    break;
                            }
                            else
                                throw new Exception(LanguageManager.GetString(LanguageManager.Message.BufferNotCorrect));

                            // Elapsed time is measured across all packets from the start of the
                            // attempt, or from the last 0x07 restart, not per packet.
                            elapsedTime = DateTime.Now - startDateTime;

                            if (elapsedTime.TotalMilliseconds > ActuatorConfigurationManager.Read_NoFixedLenghtObject_Timeout)
                            {
                                // Forcing the count to 3 makes the catch wrap this timeout in
                                // ProcessReadException at once instead of retrying.
                                iAttemptToRead = 3;
                                throw new Exception(LanguageManager.GetString(LanguageManager.Message.Timeout));
                            }
                        }
                    }
                }
                catch (ObjectNotSupportedException)
                {
                    throw;
                }
                catch (Exception exWr)
                {
                    // A failure before any packet was accepted restarts from the first request.
                    // After that, collected packets stay in the list and the next attempt sends
                    // the follow-up request.
                    if (lastRXBuffer == null)
                        iPackets = 0;

                    if (iAttemptToRead == 3)
                    {
                        throw new ProcessReadException(exWr.Message, objToRead.ID);
                    }
                }
            }

            return RXBuffers;
        }

        /// <summary>
        /// Reads into the start of the buffer.
        /// </summary>
        private void SequentialRead(int readWaitingTime, int expectedByteCount, byte[] bRxBuffer)
        {
            SequentialRead(readWaitingTime, expectedByteCount, 0, bRxBuffer);
        }

        /// <summary>
        /// Polls the channel, sleeping readWaitingTime before each ReceiveData, until
        /// expectedByteCount bytes sit in the buffer from offset onward or the summed sleeps reach
        /// Channel_Timeout; a shortfall throws. Example: a waiting time of 50 and a timeout of 1000
        /// allow up to 20 polls.
        /// </summary>
        private void SequentialRead(int readWaitingTime, int expectedByteCount, int offset, byte[] bRxBuffer)
        {
            int waitingTime = 0;
            int remainBytesToRead = expectedByteCount;
            int readOffset = offset;
            int readBytes = 0;

            while (waitingTime < m_commChannel.Channel_Timeout)
            {
                if (remainBytesToRead == 0)
                    break;

                System.Threading.Thread.Sleep(readWaitingTime);
                waitingTime += readWaitingTime;

                readBytes = m_commChannel.ReceiveData(bRxBuffer, readOffset, remainBytesToRead);

                remainBytesToRead -= readBytes;
                readOffset += readBytes;
            }

            // If the loop stops on the timeout with bytes still missing, a timeout exception is
            // raised.
            if (remainBytesToRead > 0 || waitingTime > m_commChannel.Channel_Timeout)
                throw new Exception(LanguageManager.GetString(LanguageManager.Message.Timeout));
        }

        private byte[] CreateRequestCommandForRead(LowLevelObject objToRead, ReadWriteObjectOptions readOption)
        {
            return CreateRequestCommandForRead(objToRead.ID, readOption);
        }

        /// <summary>
        /// Builds the 10-byte read request: 0x02, 0x00, the option byte, a length of 2 (the two ID
        /// bytes), the ID high and low bytes, a CRC over the first 7 bytes, then 0x03. Example: ID
        /// 300 gives ID bytes 0x01 0x2C.
        /// </summary>
        private byte[] CreateRequestCommandForRead(int id, ReadWriteObjectOptions readOption)
        {
            byte[] TXBuff = new byte[10];

            const int COM_READ_MSG_INDEX2 = 0;

            const byte COM_START = 0x02; //Start di ogni trama
            const byte COM_END = 0x03; //End di ogni trama

            TXBuff[0] = COM_START;
            TXBuff[1] = COM_READ_MSG_INDEX2;
            TXBuff[2] = (byte)readOption;
            TXBuff[3] = GetIntegerMSB(2);
            TXBuff[4] = GetIntegerLSB(2);

            TXBuff[5] = GetIntegerMSB(id);

            // legge all'oggetto informazioni sulla lunghezza
            TXBuff[6] = GetIntegerLSB(id);

            // creo la CRC
            byte[] buffer = new byte[7];
            for (int index = 0; index <= 6; index++)
                buffer[index] = TXBuff[index];

            int outH, outL;
            CrcModbus.CalculateCRC(buffer, out outH, out outL);

            TXBuff[7] = (byte)outH;
            TXBuff[8] = (byte)outL;
            TXBuff[9] = COM_END;

            return TXBuff;
        }

        /// <summary>
        /// Same frame as the read request with a 2-byte index after the ID, so the length field is
        /// 4, the CRC covers 9 bytes and the frame is 12 bytes long. Any bits of the ID or index
        /// above 16 are dropped by GetIntegerMSB/LSB.
        /// </summary>
        private byte[] CreateRequestCommandForAdditionalBytes(int id, int index, ReadWriteObjectOptions readObjectOptions)
        {
            byte[] TXBuff = new byte[12];

            const int COM_READ_MSG_INDEX2 = 0;

            const byte COM_START = 0x02; //Start di ogni trama
            const byte COM_END = 0x03; //End di ogni trama

            TXBuff[0] = COM_START;
            TXBuff[1] = COM_READ_MSG_INDEX2;
            TXBuff[2] = (byte)readObjectOptions;
            TXBuff[3] = GetIntegerMSB(4);
            TXBuff[4] = GetIntegerLSB(4);

            TXBuff[5] = GetIntegerMSB(id);

            // legge all'oggetto informazioni sulla lunghezza
            TXBuff[6] = GetIntegerLSB(id);

            // set index bytes
            TXBuff[7] = GetIntegerMSB(index);
            TXBuff[8] = GetIntegerLSB(index);

            // creo la CRC
            byte[] buffer = new byte[9];
            for (int i = 0; i <= 8; i++)
                buffer[i] = TXBuff[i];

            int outH, outL;
            CrcModbus.CalculateCRC(buffer, out outH, out outL);

            TXBuff[9] = (byte)outH;
            TXBuff[10] = (byte)outL;
            TXBuff[11] = COM_END;

            return TXBuff;
        }

        public void WriteObject(LowLevelObject objToWrite)
        {
            WriteObject(objToWrite, ReadWriteObjectOptions.W);
        }

        /// <summary>
        /// Sends the write frame and expects a single reply byte, which ProcessWrittenMessage
        /// requires to be 0x06. It makes up to three attempts, and a failure on the third is
        /// wrapped in ProcessWrittenException.
        /// </summary>
        public void WriteObject(LowLevelObject objToWrite, ReadWriteObjectOptions option)
        {

            lock (syncRoot)
            {
                int iMessageLength;

                byte[] TXBuff = CreateRequestCommandForWrite(objToWrite, option, out iMessageLength);

                byte[] RXBuff = null;

                int iAttemptToWrite = 0;

                // The object's WriteWaitingTime overrides the channel's when it is non-zero; it
                // paces the polls for the reply byte.
                int iWriteWaitingTime = m_commChannel.WriteWaitingTime;

                if (objToWrite.WriteWaitingTime != 0)
                {
                    iWriteWaitingTime = objToWrite.WriteWaitingTime;
                }

                while (iAttemptToWrite < 3)
                {
                    try
                    {
                        iAttemptToWrite += 1;

                        //Invio la richiesta
                        m_commChannel.SendData(TXBuff, iMessageLength);

                        // Sized like the request, though only RXBuff[0] is filled and checked.
                        RXBuff = new byte[iMessageLength];

                        int iBytesRead = 0;

                        int iWaitingTime = 0;

                        // Unlike the read loops, this one polls first and sleeps afterwards, so a
                        // reply already waiting is taken without delay.
                        while (iWaitingTime < m_commChannel.Channel_Timeout)
                        {

                            iBytesRead = m_commChannel.ReceiveData(RXBuff, 0, 1);

                            if (iBytesRead == 1)
                                break;

                            if (iBytesRead > 1)
                                throw new Exception(LanguageManager.GetString(LanguageManager.Message.BufferNotCorrect));

                            System.Threading.Thread.Sleep(iWriteWaitingTime);
                            iWaitingTime += iWriteWaitingTime;
                        }

                        // If the wait ends with no byte but the counter has not exceeded
                        // Channel_Timeout, the loop still breaks; RXBuff[0] is then 0, and the
                        // check below rejects it.
                        if (iWaitingTime > m_commChannel.Channel_Timeout)
                        {
                            if (iAttemptToWrite == 3)
                                throw new Exception(LanguageManager.GetString(LanguageManager.Message.Timeout));
                            continue;
                        }

                        break;
                    }
                    catch (Exception exWr)
                    {
                        if (iAttemptToWrite == 3)
                        {
                            throw new ProcessWrittenException(exWr.Message, objToWrite.ID);
                        }
                    }
                }

                // Runs after the retry loop, so a wrong reply byte is not retried: it fails the
                // write directly.
                if (!this.ProcessWrittenMessage(RXBuff))
                {
                    throw new ProcessWrittenException(LanguageManager.GetString(LanguageManager.Message.InvalidResponseAfterWriting), objToWrite.ID);
                }
            }
        }

        /// <summary>
        /// Writes with option P and reads back a data reply. It returns false without retry when
        /// the first reply byte is 0x15. Otherwise it reads a 5-byte header, takes the data length
        /// from the header's last two bytes, and reads that many bytes plus the 3 ending bytes. It
        /// then returns true with the data minus its first two bytes in resultBytes. Example: a
        /// length of 6 yields 4 result bytes.
        /// </summary>
        public bool WriteObject_WithP(LowLevelObject objToWrite, out byte[] resultBytes)
        {
            lock (syncRoot)
            {
                int iMessageLength;
                byte[] TXBuff = CreateRequestCommandForWrite(objToWrite, ReadWriteObjectOptions.P, out iMessageLength);
                byte[] RXBuff = null;
                byte[] secondRXBuff = null;
                resultBytes = null;

                const int secondBufferLength = 5;

                int iAttemptToWrite = 0;
                
                int iWriteWaitingTime = m_commChannel.WriteWaitingTime;

                if (objToWrite.WriteWaitingTime != 0)
                {
                    iWriteWaitingTime = objToWrite.WriteWaitingTime;
                }

                while (iAttemptToWrite < 3)
                {
                    try
                    {
                        iAttemptToWrite += 1;

                        //Invio la richiesta
                        m_commChannel.SendData(TXBuff, iMessageLength);

                        Thread.Sleep(iWriteWaitingTime);

                        secondRXBuff = new byte[secondBufferLength];

                        // The first reply byte is read alone, so a one-byte NACK (still running) is
                        // told apart from the start of the 5-byte block.
                        SequentialRead(iWriteWaitingTime, 1, secondRXBuff);

                        if(secondRXBuff[0] == 0x15)
                        {
                            return false;
                        }

                        // Header bytes 1 to 4 follow the first byte; bytes 3 and 4 are the length.
                        SequentialRead(iWriteWaitingTime, secondBufferLength - 1, 1, secondRXBuff);
                        int returnLength = (int)GetUnsignedInt(secondRXBuff[secondBufferLength - 2], secondRXBuff[secondBufferLength - 1]);

                        RXBuff = new byte[returnLength];

                        SequentialRead(iWriteWaitingTime, returnLength, RXBuff);
                        // The ending bytes are read and discarded without being validated.
                        SequentialRead(iWriteWaitingTime, READ_ENDING_BYTES_LENGHT, new byte[READ_ENDING_BYTES_LENGHT]);
                        // returnLength below 2 gives a negative array size, and the resulting
                        // exception is handled as a failed attempt.
                        resultBytes = new byte[returnLength - 2];
                        System.Array.Copy(RXBuff, 2, resultBytes, 0, returnLength - 2);

                        return true;
                    }
                    catch (Exception exWr)
                    {
                        if (iAttemptToWrite == 3)
                        {
                            throw new ProcessWrittenException(exWr.Message, objToWrite.ID);
                        }
                    }
                }
                
                return false;
            }
        }

        /// <summary>
        /// Builds the write frame: 7 leading bytes, the Length value bytes from GetValue(0,
        /// Length), a CRC over everything before it, then 0x03; iMessageLength returns the total of
        /// 10 + Length. Example: Length 4 gives a 14-byte frame with a length field of 6 and the
        /// CRC at bytes 11 and 12.
        /// </summary>
        private byte[] CreateRequestCommandForWrite(LowLevelObject objToWrite, ReadWriteObjectOptions writeOption, out int iMessageLength)
        {
            iMessageLength = 7 + objToWrite.Length + 3;
            byte[] TXBuff = new byte[iMessageLength];

            const int COM_WRITE_MSG_INDEX2 = 0;

            const byte COM_START = 0x02; //Start di ogni trama
            const byte COM_END = 0x03; //End di ogni trama

            TXBuff[0] = COM_START;
            TXBuff[1] = COM_WRITE_MSG_INDEX2;
            TXBuff[2] = (byte)(writeOption);
            TXBuff[3] = GetIntegerMSB(2 + objToWrite.Length);
            TXBuff[4] = GetIntegerLSB(2 + objToWrite.Length);

            // passa l'oggetto al quale andranno scritti i RX
            TXBuff[5] = GetIntegerMSB(objToWrite.ID);
            TXBuff[6] = GetIntegerLSB(objToWrite.ID);

            System.Array.Copy(objToWrite.GetValue(0, objToWrite.Length), 0, TXBuff, 7, objToWrite.Length);

            byte[] byBuffer = new byte[7 + objToWrite.Length];
            for (int i = 0; i < byBuffer.GetLength(0); i++)
            {
                byBuffer[i] = TXBuff[i];
            }

            // crea la CRC
            int H, L;
            CrcModbus.CalculateCRC(byBuffer, out H, out L);

            TXBuff[7 + objToWrite.Length] = (byte)H;
            TXBuff[8 + objToWrite.Length] = (byte)L;
            TXBuff[9 + objToWrite.Length] = COM_END;

            return TXBuff;
        }

        /// <summary>
        /// Bits 8 to 15 of value; any higher bits are dropped. Example: 0x1234 gives 0x12.
        /// </summary>
        public static byte GetIntegerMSB(Int32 value)
        {
            return (byte)((value >> 8) & 0xff);
        }

        /// <summary>
        /// Low 8 bits of value. Example: 0x1234 gives 0x34.
        /// </summary>
        public static byte GetIntegerLSB(Int32 value)
        {
            return (byte)(value & 0xff);
        }

        /// <summary>
        /// Rebuilds a 16-bit value from its two bytes, the inverse of the two methods above.
        /// Example: 0x01 and 0x2C give 300.
        /// </summary>
        public static uint GetUnsignedInt(byte msb, byte lsb)
        {
            uint tmpLowByte = (uint)lsb;
            uint tmpHiByte = (uint)msb;

            return ((tmpHiByte << 8) | (tmpLowByte & 0xff));
        }

        /// <summary>
        /// Returns true only when RXBuf begins with every byte of TXBuf; if RXBuf is shorter and
        /// all bytes so far match, the indexing throws.
        /// </summary>
        private bool IsObjNotSupported(byte[] TXBuf, byte[] RXBuf)
        {
            int Top = TXBuf.GetUpperBound(0);

            int iCount;
            for (iCount = 0; iCount <= Top; iCount++)
            {
                if (TXBuf[iCount] != RXBuf[iCount])
                    break;
            }

            if (iCount <= Top)
                return false;

            return true;
        }

        private bool ProcessReadMessage(byte[] buffer)
        {
            /*Controllo dell'identificativo di messaggio*/
            if (buffer[0] == 0x02 && buffer[1] == 0x00 && buffer[2] == 'R')
            {
                /*
                 * il messaggio e' una risposta ad una richiesta di lettura
                */
                return true;
            }
            else if (buffer[0] == 0x02 && buffer[1] == 0x00 && buffer[2] == 'r')
            {
                return true;
            }
            else if (buffer[0] == 0x02 && buffer[1] == 0x00 && buffer[2] == 'I')
            {
                return true;
            }
            else if (buffer[0] == 0x02 && buffer[1] == 0x00 && buffer[2] == 'i')
            {
                return true;
            }
            
             return false;
            
        }

        /// <summary>
        /// An empty list passes, because the loop never sets the result to false.
        /// </summary>
        private bool ProcessReadMessage(List<byte[]> buffers)
        {
            var retValue = true;

            foreach (byte[] buffer in buffers)
            {
                if (!ProcessReadMessage(buffer))
                {
                    retValue = false;
                    break;
                }
            }

            return retValue;
        }

        /// <summary>
        /// A write counts as successful only when the first reply byte is 0x06; an empty buffer
        /// fails.
        /// </summary>
        private bool ProcessWrittenMessage(byte[] rxBuffer)
        {
            if (rxBuffer.GetLength(0) == 0)
                return false;
            if (rxBuffer[0] != 0x06)
                return false;
            return true;
        }

        /// <summary>
        /// Copies Length bytes, starting after the 7-byte prefix, into the object at offset 0.
        /// </summary>
        private void SetObjectValue(LowLevelObject objToRead, byte[] bRxBuffer)
        {
            objToRead.SetValue(bRxBuffer, READ_TRAILER_BYTES_LENGHT, 0, objToRead.Length);
        }

        /// <summary>
        /// Strips the 7 leading and 3 ending bytes from each packet and concatenates the rest in
        /// order. Example: packets of 24 and 12 bytes contribute 14 and 2 bytes, 16 in total.
        /// </summary>
        private void SetObjectWithoutFixedLenghtValue(LowLevelObject objToRead, List<byte[]> bRxBuffers)
        {
            byte[] totalBuffer = new byte[0];

            bRxBuffers.ForEach(buf =>
            {
                int startIndex = totalBuffer.GetLength(0);

                Array.Resize(ref totalBuffer, totalBuffer.GetLength(0) + (buf.GetLength(0) - READ_TRAILER_BYTES_LENGHT - READ_ENDING_BYTES_LENGHT));

                System.Array.Copy(buf, READ_TRAILER_BYTES_LENGHT, totalBuffer, startIndex, buf.GetLength(0) - READ_TRAILER_BYTES_LENGHT - READ_ENDING_BYTES_LENGHT);
            });

            objToRead.SetValue(totalBuffer, 0, 0, totalBuffer.GetLength(0));
        }

        /// <summary>
        /// Works like SetObjectWithoutFixedLenghtValue but with the 9-byte prefix of indexed
        /// replies; the joined data goes to SetAdditionalBytes under index.
        /// </summary>
        private void SetObjectAdditionalValue(LowLevelObject objToRead, List<byte[]> bRxBuffers, int index)
        {
            byte[] totalBuffer = new byte[0];

            bRxBuffers.ForEach(buf =>
            {
                int startIndex = totalBuffer.GetLength(0);

                Array.Resize(ref totalBuffer, totalBuffer.GetLength(0) + (buf.GetLength(0) - READ_TRAILER_I_BYTES_LENGHT - READ_ENDING_BYTES_LENGHT));

                System.Array.Copy(buf, READ_TRAILER_I_BYTES_LENGHT, totalBuffer, startIndex, buf.GetLength(0) - READ_TRAILER_I_BYTES_LENGHT - READ_ENDING_BYTES_LENGHT);
            });

            objToRead.SetAdditionalBytes(index, totalBuffer);
        }

        /// <summary>
        /// Notifies subscribers, with the object ID, that the device sent the 0x07 wait byte; the
        /// read loops call it just before their 5-second pause.
        /// </summary>
        protected void RaiseWaitingForObjectEvent(int id)
        {
            if (WaitingForObjectEvent != null)
            {
                WaitingForObjectEvent(id);
            }
        }
    }

    /// <summary>
    /// Thrown when the device answers a read with 0x15; its message text is localized and built
    /// from ObjID on each access.
    /// </summary>
    public class ObjectNotSupportedException : Exception
    {
        private int mObjID;

        public ObjectNotSupportedException(int ObjID)
        {
            mObjID = ObjID;
        }

        public int ObjID
        {
            get { return mObjID; }
        }

        public override string Message
        {
            get { return LanguageManager.GetString(LanguageManager.Message.ObjNotSupported, this.mObjID.ToString()); }
        }
    }

    /// <summary>
    /// Starts with the localized reading error for the object number; the second form appends ": "
    /// and the cause message, as the read retry loops use it.
    /// </summary>
    public class ProcessReadException : Exception
    {

        public ProcessReadException(int iObjNumber)
            : base(LanguageManager.GetString(LanguageManager.Message.ErrorReadingObject, iObjNumber.ToString()))
        { }

        public ProcessReadException(string strErrorMessage, int iObjNumber)
            : base(LanguageManager.GetString(LanguageManager.Message.ErrorReadingObject, iObjNumber.ToString()) + ": " + strErrorMessage)
        { }
    }

    /// <summary>
    /// Starts with the localized writing error for the object number; the second form appends ": "
    /// and the cause message from the failed write attempt.
    /// </summary>
    public class ProcessWrittenException : Exception
    {

        public ProcessWrittenException(int iObjNumber) 
            : base(LanguageManager.GetString(LanguageManager.Message.ErrorWritingObject, iObjNumber.ToString()))
        { }

        public ProcessWrittenException(string strErrorMessage, int iobjNumber) 
            : base(LanguageManager.GetString(LanguageManager.Message.ErrorWritingObject, iobjNumber.ToString()) + ": " + strErrorMessage)
        { }
    }
}
