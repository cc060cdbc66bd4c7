/*
 * Runs Modbus serial in ASCII mode: outgoing RTU requests are re-encoded as ASCII frames, and
 * incoming ASCII replies are decoded by a state machine. PreProcessRequest drops the request's two
 * trailing bytes, hex-encodes the rest and wraps it with ':', an LRC and CR LF; IsValidRequest
 * checks a request against that same layout. ProcessIncomingData takes one step per call through
 * states supplied by ModbusFrameStateMap, moving _ProcessCursorPosition through _DataBuffer and
 * filling _ResponseFrame. Once the function code is known, it switches to a state sequence for
 * that code. _FrameState, _FrameEnum, _FrameStart and the cursor persist between calls, so
 * decoding resumes where it stopped after a NotEnoughData return.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Implements a Modbus serial channel to read and write Modbus Serial ASCII transmission mode.
    /// </summary>
    public class ModbusSerialASCIIChannel : ModbusSerialChannelMaster
    {
        #region -- constructor / destructor / init --

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusSerialASCIIChannel"/> class.
        /// </summary>
        /// <param name="connectionProperties">The connection properties to initialize this channel concrete implementation with.</param>
        public ModbusSerialASCIIChannel(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusSerialASCIIChannel"/> class.
        /// </summary>
        public ModbusSerialASCIIChannel()
            : base()
        {
        }

        /// <summary>
        /// Initializes the channel connection and create the serial port according to the <paramref name="connectionProperties"/>
        /// </summary>
        /// <param name="connectionProperties">The connection properties which contain the settings to configure the serial connection.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            // The mode is set first so it is already Ascii when base.Initialize runs.
            // PreProcessRequest only re-encodes requests while the mode stays Ascii.
            _TransmissionMode = ModbusTransmissionMode.Ascii;
            base.Initialize(connectionProperties);
        }

        #endregion // constructor / destructor / init

        #region -- pre processing --

        /// <summary>
        /// Pre process the request, for ASCII, this builds a header/footer LRC and converts the request to ASCII HEX characters.
        /// </summary>
        /// <param name="query">The request frame.</param>
        protected override void PreProcessRequest(IChannelQuery query)
        {
            if (_TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                var originalRequest = query.Data as byte[];
                // The last two bytes are dropped (the write message builder puts its RTU CRC
                // there), since ASCII framing carries an LRC instead. Each remaining byte becomes
                // two hex characters.
                byte[] asciiRequest = ModbusHelper.ConvertRtuToAscii(originalRequest, 0, originalRequest.Length - 2);
                // The LRC is computed over the hex characters, not the raw bytes, and masked to
                // one byte.
                int lrc = ModbusHelper.ModbusComputeASCIILRC(asciiRequest, 0, asciiRequest.Length);
                lrc = lrc & 0xFF;

                // Example: RTU bytes 01 06 00 01 00 03 plus two CRC bytes become ':', then the
                // twelve characters 010600010003, then two LRC characters and CR LF, 17 bytes in
                // all.
                MemoryStream stream = new MemoryStream();

                // Load the preamble ':' character
                stream.WriteByte(0x3a);

                // Load the modbus packet
                stream.Write(asciiRequest, 0, asciiRequest.Length);

                // Load the lrc portion into the buffer
                stream.Write(ModbusHelper.ConvertRtuToAscii(new byte[] { (byte)(lrc & 0xFF) }, 0, 1), 0, 2);

                // CR LF (0x0d 0x0a) ends the frame, which matches what IsValidRequest and the CRLF
                // state expect.
                stream.WriteByte(0x0d);
                stream.WriteByte(0x0a);

                // write new request back
                query.Data = stream.ToArray();
            }
        }

        #endregion

        #region -- frame processing --

        /// <summary>
        /// Called when incoming data has been detected on the <see cref="ModbusChannelBase"/>.
        /// </summary>
        protected override FrameProcessStatus ProcessIncomingData()
        {
            // Each call handles only the current state. More means a step was taken, and
            // NotEnoughData leaves the state and the cursor as they were.
            switch (_FrameState)
            {
                // The start state consumes no input; it only loads the generic ASCII start pattern
                // and moves to that pattern's first state.
                case ModbusFrameState.None:

                    _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericAsciiStartPattern);
                    _FrameEnum.MoveNext();

                    _FrameState = _FrameEnum.Current;

                    return FrameProcessStatus.More;

                case ModbusFrameState.Delimiter:

                    if (HasRequiredData(1))
                    {
                        // The delimiter byte is skipped without checking its value. Its position
                        // is kept in _FrameStart so the LRC check can start right after it.
                        var b = _DataBuffer[_ProcessCursorPosition];
                        _FrameStart = _ProcessCursorPosition;
                        _ProcessCursorPosition += 1;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                //byte order high, low
                case ModbusFrameState.SlaveAddress:
                    // Two hex characters make one byte, so every one-byte field needs two
                    // characters of input.
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.SlaveAddress = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.FunctionCode:

                    if (HasRequiredData(2))
                    {
                        byte functionCode = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ResponseFrame.FunctionCode = functionCode;

                        _ProcessCursorPosition += 2;

                        // Single coil and single register write replies have no byte count, so
                        // DataCount is preset to 2 here. That makes a Data state skip four
                        // characters.
                        if ((_ResponseFrame.FunctionCode == ModbusConstants.ForceSingleCoilRegisterFC) || (_ResponseFrame.FunctionCode == ModbusConstants.PresetSingleHoldingRegisterFC))
                        {
                            _ResponseFrame.DataCount = 2;
                        }

                        // From here the state sequence depends on the function code, so the
                        // enumerator is replaced rather than advanced.
                        _FrameEnum = ModbusFrameStateMap.GetEnumerator(functionCode);
                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;

                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ByteCount:
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.DataCount = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Exception:
                    // The two characters are required but not consumed here. A DataCount of 1
                    // means a following Data state would skip exactly those two characters.
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    else
                    {
                        return FrameProcessStatus.NotEnoughData;
                    }

                case ModbusFrameState.Data:

                    //Skip but check if we have space available.
                    if (HasRequiredData(_ResponseFrame.DataCount * 2))
                    {
                        // Data characters are skipped, not decoded, and stay in _DataBuffer behind
                        // the cursor. With a DataCount of 4, the cursor moves 8 characters.
                        _ProcessCursorPosition += _ResponseFrame.DataCount * 2;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.RegisterCount:
                    if (HasRequiredData(4))
                    {
                        int value = ModbusHelper.ConvertASCIIToInt(_DataBuffer, _ProcessCursorPosition, 4);

                        // The count is read as two one-byte halves, high byte first. For "000A",
                        // 0x00 is shifted left by 8 and ORed with 0x0A, giving 10.
                        _ResponseFrame.Quantity = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition,
                                                                                  2);
                        _ProcessCursorPosition += 2;

                        _ResponseFrame.Quantity = (short)(_ResponseFrame.Quantity << 8);

                        _ResponseFrame.Quantity |= ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition,
                                                                                   2);
                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Address:
                    if (HasRequiredData(4))
                    {
                        int value = ModbusHelper.ConvertASCIIToInt(_DataBuffer, _ProcessCursorPosition, 4);

                        // The address is decoded like the register count, high byte then low, so
                        // "0100" gives 256.
                        _ResponseFrame.Address = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition,
                                                                                 2);
                        _ProcessCursorPosition += 2;

                        _ResponseFrame.Address = (short)(_ResponseFrame.Address << 8);

                        _ResponseFrame.Address |= ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition,
                                                                                  2);

                        _ProcessCursorPosition += 2;

                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.CheckByte:

                    if (HasRequiredData(4))
                    {
                        ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        // The LRC covers every character after the ':' up to the checksum, that is
                        // from _FrameStart + 1 to the current cursor.
                        int calcedLRC = ModbusHelper.ModbusComputeASCIILRC(_DataBuffer, _FrameStart + 1, _ProcessCursorPosition - _FrameStart - 1);
                        calcedLRC = calcedLRC & 0xFF;
                        _ResponseFrame.CheckSum = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        // The generic end pattern is loaded before the comparison, but on a
                        // mismatch the state is overwritten with Error.
                        _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericAsciiEndPattern);
                        _FrameEnum.MoveNext();

                        _FrameState = _FrameEnum.Current;
                        if (calcedLRC != _ResponseFrame.CheckSum)
                        {
                            _FrameState = ModbusFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        else
                        {
                            return FrameProcessStatus.More;
                        }
                    }

                    return FrameProcessStatus.NotEnoughData;


                case ModbusFrameState.CRLF:

                    if (HasRequiredData(2)) //looking for <cr><lf> (EOM) (0x0d 0x0a)
                    {
                        // Both terminator characters are consumed without checking that they are
                        // CR and LF.
                        var b = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition += 1;
                        b = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition += 1;

                        _FrameState = ModbusFrameState.Ready;
                        return FrameProcessStatus.Completed;
                    }

                    return FrameProcessStatus.NotEnoughData;
            }

            // States with no case here, including Ready and Error, end with this exception.
            throw new Exception("Invalid Frame received");
        }

        /// <summary>
        /// Function code 100 (CCM firmware) is carried by RTU frames only; an ASCII reply never
        /// takes this path, so it ends as an error.
        /// </summary>
        protected override FrameProcessStatus ProcessFC100()
        {
            return FrameProcessStatus.Error;
        }

        /// <summary>
        /// Validate the incoming response frame; the ASCII serial implementation accepts every frame, the LRC being checked while processing.
        /// </summary>
        /// <param name="ResponseFrame">The response frame.</param>
        /// <param name="RequestFrame">The request frame.</param>
        /// <returns>Always returns completed.</returns>
        protected override FrameProcessStatus ValidateIncomingModbusFrame(ModbusFrame ResponseFrame, IChannelQuery RequestFrame)
        {
            return FrameProcessStatus.Completed;
        }

        #endregion // frame processing

        #region -- request validation --

        /// <summary>
        /// Determines whether [is valid request] [the specified query].
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>
        ///   <c>true</c> if [is valid request] [the specified query]; otherwise, <c>false</c>.
        /// </returns>
        protected override bool IsValidRequest(IChannelQuery query)
        {
            // Checks the layout built by PreProcessRequest. A frame needs at least 5 bytes (':'
            // plus two LRC characters plus CR LF) and at most 513, a leading ':' and a trailing CR
            // LF.
            var data = query.Data as byte[];

            if (data == null) return false;

            if (data.Length == 0) return false;

            if (data.Length < 5 || data.Length > 513) return false;

            if (data[0] != 0x3a) return false;

            if (data[data.Length - 2] != 0x0d || data[data.Length - 1] != 0x0a) return false;

            // The LRC range skips the ':' at the front and the two LRC characters plus CR LF at
            // the back, hence Length - 5. For a 17-byte frame, it covers the 12 characters from
            // index 1.
            var calcedLRC = ModbusHelper.ModbusComputeASCIILRC(data, 1, data.Length - 5);
            calcedLRC &= 0xFF;

            // The stored LRC is the two characters just before CR LF, starting at Length - 4.
            if (ModbusHelper.ConvertASCIIToByte(data, (data.Length - 2 - 2), 2) != calcedLRC) return false;

            return true;
        }

        #endregion // request validation
    }
}
