/*
 * Parses Modbus RTU response frames for a serial master channel, one state per call, using the
 * buffer, cursor, frame start, current state and response frame held by the base class.
 * ProcessIncomingData takes its state order from ModbusFrameStateMap enumerators: first a generic
 * start pattern, then a pattern chosen by the response function code. ProcessFC100 instead walks a
 * fixed, hand-coded layout that branches on a message ID byte. Each call returns a status such as
 * More, NotEnoughData, Error or Completed, and leaves the state saved so the next call resumes
 * where this one stopped. ValidateIncomingModbusFrame then replays the pattern over the finished
 * frame to compare it with the request, and IsValidRequest checks an outgoing request's length and
 * trailing CRC.
 */
using System;
using System.Reflection;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Network;
using InTheHand.Net;
using System.Threading;
using System.IO.Ports;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// RTU variant of the serial master channel. It overrides response parsing, the check of a
    /// parsed response against its request, and request checking. Initialize also forces the
    /// transmission mode to RTU.
    /// </summary>
    public class ModbusSerialRTUChannel : ModbusSerialChannelMaster
    {
        /// <summary>
        /// Keeps the properties object passed to the constructor or to Initialize, whichever ran
        /// last.
        /// </summary>
        NamedProperties connectionPropertiesForBluetooth;
        
        /// <summary>
        /// Hands the properties to the base constructor and keeps the same reference in this class.
        /// </summary>
        public ModbusSerialRTUChannel(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
            connectionPropertiesForBluetooth = connectionProperties;
        }

        /// <summary>
        /// Leaves configuration to a later call to Initialize.
        /// </summary>
        public ModbusSerialRTUChannel()
            : base()
        {
        }

        public override void Initialize(NamedProperties connectionProperties)
        {
            // The mode is set before base.Initialize runs, so it is already RTU during the base
            // setup.
            _TransmissionMode = ModbusTransmissionMode.Rtu;

            base.Initialize(connectionProperties);
            // Overwrites any reference stored by the constructor, so the field follows the most
            // recent Initialize call.
            connectionPropertiesForBluetooth = connectionProperties;
        }

        /// <summary>
        /// Hand-coded layout: slave address, function code, four one-byte unlock keys, a one-byte
        /// device address and a one-byte message ID. This 8-byte header is followed by a body
        /// chosen by the ID and then a 2-byte CRC. Body sizes traced from the states below: 0x02
        /// gives 4+4+4+4+13+13+10+10 = 62 bytes, 0x0d gives 2+2+2+2 = 8, 0x06 gives 4+4+4+1 = 13,
        /// and 0x04 has no body. A whole 0x04 frame is therefore 8 + 2 = 10 bytes.
        /// </summary>
        protected override FrameProcessStatus ProcessFC100()
        {
            switch (_FrameState)
            {
                // No byte is consumed here; the state only moves to SlaveAddress, so the first
                // byte is read on the next call.
                case ModbusFrameState.None:
                    _FrameState = ModbusFrameState.SlaveAddress;
                    return FrameProcessStatus.More;

                case ModbusFrameState.SlaveAddress:

                    if (HasRequiredData(1))
                    {
                        // The frame start is recorded at the slave address so that the CRC in
                        // CheckByte covers every byte from here up to the checksum.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;

                        _FrameState = ModbusFrameState.FunctionCode;
                        return FrameProcessStatus.More;

                    }
                    // Returning NotEnoughData leaves both the state and the cursor unchanged, so
                    // the same field is tried again once more bytes are buffered.
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.FunctionCode:

                    if (HasRequiredData(1))
                    {
                        // The function code is only stored here; it is compared with the request's
                        // function code in CheckByte, after the whole frame is in.
                        var fc = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.FunctionCode = fc;
                        _ProcessCursorPosition++;

                        _FrameState = ModbusFrameState.Unlock_key_1; // currently byte

                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                // The four unlock key states each take exactly one byte and store it, in order,
                // into UNLOCK_KEY_1 to UNLOCK_KEY_4.
                case ModbusFrameState.Unlock_key_1:

                    if (HasRequiredData(1))
                    {
                        var fc = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.UNLOCK_KEY_1 = fc;
                        _ProcessCursorPosition++;

                        _FrameState = ModbusFrameState.Unlock_key_2; // currently byte

                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Unlock_key_2:

                    if (HasRequiredData(1))
                    {
                        var fc = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.UNLOCK_KEY_2 = fc;
                        _ProcessCursorPosition++;

                        _FrameState = ModbusFrameState.Unlock_key_3; // currently byte

                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Unlock_key_3:

                    if (HasRequiredData(1))
                    {
                        var fc = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.UNLOCK_KEY_3 = fc;
                        _ProcessCursorPosition++;

                        _FrameState = ModbusFrameState.Unlock_key_4; // currently byte

                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Unlock_key_4:

                    if (HasRequiredData(1))
                    {
                        var fc = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.UNLOCK_KEY_4 = fc;
                        _ProcessCursorPosition++;

                        // After the fourth key the layout goes on to the device address, not to a
                        // length or data field.
                        _FrameState = ModbusFrameState.DeviceAddress; // currently byte

                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;
                    
                    // In this layout the device address is a single byte. ProcessIncomingData
                    // fills the same Address field from two bytes.
                    case ModbusFrameState.DeviceAddress:

                    if (HasRequiredData(1))
                    {
                        var add = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.Address = add;
                        _ProcessCursorPosition++;

                        _FrameState = ModbusFrameState.MessagID;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.MessagID:

                    if (HasRequiredData(1))
                    {
                        var id = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.MessageID = id;
                        _ProcessCursorPosition++;

                        // The ID picks the body: 0x02 goes to the mode and size block, 0x0d to the
                        // four CRC fields, 0x04 straight to the checksum, and 0x06 to the address
                        // block. The byte is consumed before the branch in every case.
                        if (id == 0x02)
                        {
                            _FrameState = ModbusFrameState.ModeStatus;
                        }
                        else if (id == 0x0d)
                        {
                            _FrameState = ModbusFrameState.BootloaderHeaderCRC;
                        }
                        else if (id == 0x04)
                        {
                            _FrameState = ModbusFrameState.CheckByte;
                        }
                        else if (id == 0x06)
                        {
                            _FrameState = ModbusFrameState.FinalAddress;
                        }

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ModeStatus:

                    // Mode status, the two sizes and the part ID are each 4-byte values converted
                    // by ModbusHelper.ConvertByteDataToInt starting at the cursor.
                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.ModeStatus = (short)ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;

                        _FrameState = ModbusFrameState.BootloaderSize;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.BootloaderSize:

                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.BootloaderSize = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;

                        _FrameState = ModbusFrameState.ApplicationSize;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ApplicationSize:

                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.ApplicationSize = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;
                        _FrameState = ModbusFrameState.PartID;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.PartID:

                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.PartID = (ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4));
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;
                        _FrameState = ModbusFrameState.ApplicationBuildDate;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ApplicationBuildDate:

                    // The build date is kept as 13 raw bytes copied into a new array with LINQ
                    // Skip and Take; nothing here decodes it.
                    if (HasRequiredData(13))
                    {
                        _ResponseFrame.ApplicationBuildDate = _DataBuffer.Skip(_ProcessCursorPosition).Take(13).ToArray();
                        _ProcessCursorPosition = _ProcessCursorPosition + 13;
                        _FrameState = ModbusFrameState.BootloaderBuildDate;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.BootloaderBuildDate:

                    if (HasRequiredData(13))
                    {
                        _ResponseFrame.BootloaderBuildDate = _DataBuffer.Skip(_ProcessCursorPosition).Take(13).ToArray();
                        _ProcessCursorPosition = _ProcessCursorPosition + 13;
                        _FrameState = ModbusFrameState.ApplicationBuildTime;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ApplicationBuildTime:

                    // The build times are 10 raw bytes each and are copied the same way as the
                    // dates.
                    if (HasRequiredData(10))
                    {
                        _ResponseFrame.ApplicationBuildTime = _DataBuffer.Skip(_ProcessCursorPosition).Take(10).ToArray();
                        _ProcessCursorPosition = _ProcessCursorPosition + 10;
                        _FrameState = ModbusFrameState.BootloaderBuildTime;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.BootloaderBuildTime:

                    if (HasRequiredData(10))
                    {
                        _ResponseFrame.BootloaderBuildTime = _DataBuffer.Skip(_ProcessCursorPosition).Take(10).ToArray();
                        _ProcessCursorPosition = _ProcessCursorPosition + 10;
                        // Once the bootloader build time is read, the 0x02 body is complete and
                        // the next state reads the checksum.
                        _FrameState = ModbusFrameState.CheckByte;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;
                // In the 0x0d body, four 2-byte values follow in the order bootloader header,
                // bootloader computed, application header and application computed, then the
                // checksum.
                case ModbusFrameState.BootloaderHeaderCRC:
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.BootloaderHeaderCRC = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition = _ProcessCursorPosition + 2;

                        _FrameState = ModbusFrameState.BootloaderComputedCRC;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.BootloaderComputedCRC:
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.BootloaderComputedCRC = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition = _ProcessCursorPosition + 2;
                        _FrameState = ModbusFrameState.ApplicationHeaderCRC;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ApplicationHeaderCRC:

                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.ApplicationHeaderCRC = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition = _ProcessCursorPosition + 2;

                        _FrameState = ModbusFrameState.ApplicationComputedCRC;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ApplicationComputedCRC:
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.ApplicationComputedCRC = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition = _ProcessCursorPosition + 2;
                        _FrameState = ModbusFrameState.CheckByte;

                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                // In the 0x06 body, three 4-byte addresses are followed by a one-byte load block
                // status.
                case ModbusFrameState.FinalAddress:

                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.FinalAddress = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;

                        _FrameState = ModbusFrameState.PreviousAddress;

                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.PreviousAddress:
                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.PreviousAddress = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;

                        _FrameState = ModbusFrameState.NextLoadBlockAddress;

                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.NextLoadBlockAddress:
                    if (HasRequiredData(4))
                    {
                        _ResponseFrame.NextLoadBlockAddress = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ProcessCursorPosition = _ProcessCursorPosition + 4;

                        _FrameState = ModbusFrameState.LoadBlockStatus;

                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.LoadBlockStatus:
                    if (HasRequiredData(1))
                    {
                        // The status is converted through ConvertByteDataToInt with a length of 1,
                        // giving the single byte at the cursor as an int.
                        _ResponseFrame.LoadBlockStatus = ModbusHelper.ConvertByteDataToInt(_DataBuffer, _ProcessCursorPosition, 1);
                        _ProcessCursorPosition = _ProcessCursorPosition + 1;

                        _FrameState = ModbusFrameState.CheckByte;

                        return FrameProcessStatus.More;
                    }

                    return FrameProcessStatus.NotEnoughData;

                // Waits for the 2 checksum bytes. For a 0x04 frame the CRC covers the 8 header
                // bytes, and the checksum occupies bytes 8 and 9.
                case ModbusFrameState.CheckByte:

                    if (HasRequiredData(2))
                    {
                        // The CRC is computed before the cursor moves past the checksum, so the
                        // length _ProcessCursorPosition - _FrameStart excludes the checksum bytes
                        // themselves.
                        int computedCheckSum = ModbusHelper.ModbusComputeRTUCRC(_DataBuffer, _FrameStart, _ProcessCursorPosition - _FrameStart);
                        _ResponseFrame.CheckSum = ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);

                        _ProcessCursorPosition = _ProcessCursorPosition + 2;
                        // Byte 1 of the request data is its function code. A mismatch returns
                        // Error before the CRC is compared, and in that path _FrameState stays at
                        // CheckByte.
                        var FunctionCodeInRequestFrame = (((byte[])CurrentRequest.Data)[1]);
                        if (FunctionCodeInRequestFrame != _ResponseFrame.FunctionCode)
                        {
                            return FrameProcessStatus.Error;
                        }
                        // A CRC mismatch marks the state Error. A match marks it Ready and reports
                        // Completed, which ends the frame.
                        if (computedCheckSum != _ResponseFrame.CheckSum)
                        {
                            _FrameState = ModbusFrameState.Error;
                            return (FrameProcessStatus.Error);  // Check Sum failed
                        }
                        else
                        {
                            _FrameState = ModbusFrameState.Ready;

                            return (FrameProcessStatus.Completed);
                        }
                    }

                    return FrameProcessStatus.NotEnoughData;

                // Any state not part of this layout, including Ready or Error after a finished
                // frame, throws a plain Exception instead of returning a status.
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Generic RTU response parser. Each successful step advances _FrameEnum and takes its
        /// Current value as the next state, so the field order comes entirely from the pattern in
        /// ModbusFrameStateMap. The start pattern covers the slave address and function code. The
        /// function code then swaps in the pattern for that code, so the remaining fields depend on
        /// it. Data bytes are skipped, not copied, and stay in _DataBuffer.
        /// </summary>
        protected override FrameProcessStatus ProcessIncomingData()
        {
            switch (_FrameState)
            {
                case ModbusFrameState.None:
                    // The first MoveNext positions the new enumerator on its first state. No byte
                    // is consumed, so that state is handled on the next call.
                    _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericRtuStartPattern);
                    _FrameEnum.MoveNext();
                    _FrameState = _FrameEnum.Current;
                    return FrameProcessStatus.More;

                case ModbusFrameState.SlaveAddress:

                    if (HasRequiredData(1))
                    {
                        // The frame start is taken at the slave address; CheckByte computes the
                        // CRC from here.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.FunctionCode:

                    if (HasRequiredData(1))
                    {
                        byte fc = _DataBuffer[_ProcessCursorPosition];
                        _ResponseFrame.FunctionCode = fc;
                        _ProcessCursorPosition++;
                        try
                        {
                            // The enumerator from the start pattern is replaced by the one for
                            // this function code. A code the map does not handle throws
                            // NotImplementedException, which is logged together with the whole
                            // buffer in hex and returned as Error.
                            _FrameEnum = ModbusFrameStateMap.GetEnumerator(fc);
                        }
                        catch (NotImplementedException e)
                        {
                            // The log source is built as assembly name, declaring type and method
                            // name, joined with dots.
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid modbus function code " + e.Message + " .Frame: " + BitConverter.ToString(_DataBuffer));
                            return FrameProcessStatus.Error;
                        }
                        // Single write responses echo an address and a 2-byte value with no byte
                        // count field, so DataCount is fixed at 2 for the Data state to skip that
                        // value.
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister)
                        {
                            _ResponseFrame.DataCount = 0x02;
                        }

                        // For the four write error codes, the exception code byte is peeked at the
                        // cursor without advancing. Only SlaveDeviceBusy stops parsing early with
                        // its own status; other exception codes carry on through the pattern.
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteSingleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteSingleRegister || _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteMultipleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorWriteMultipleRegister)
                        {
                            byte ExceptionCode = _DataBuffer[_ProcessCursorPosition];
                            if (ExceptionCode == ModbusExceptions.SlaveDeviceBusy)
                            {
                                _ResponseFrame.ErrorCode = ExceptionCode;
                                return FrameProcessStatus.SlaveDeviceBusy;
                            }
                        }

                        // The same peek is done for the holding register read error, where only
                        // IllegalDataAddress returns early, as its own status.
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.ErrorReadHoldingRegisters)
                        {
                            byte ExceptionCode = _DataBuffer[_ProcessCursorPosition];
                            if (ExceptionCode == ModbusExceptions.IllegelDataAddress)
                            {
                                _ResponseFrame.ErrorCode = ExceptionCode;
                                return FrameProcessStatus.IllegalDataAddress;
                            }
                        }

                        // MoveNext on the freshly obtained function-code enumerator yields the
                        // state to handle on the next call.
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Address:

                    if (HasRequiredData(2))
                    {
                        // The address is two bytes read with ConvertRtuToInt and stored as a
                        // short; ValidateIncomingModbusFrame casts it back to ushort before
                        // comparing it with the request.
                        ushort address = (ushort)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ResponseFrame.Address = (short)address;
                        _ProcessCursorPosition = _ProcessCursorPosition + 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.RegisterCount:

                    if (HasRequiredData(2))
                    {
                        // The register count is stored in Quantity and is not checked against the
                        // request anywhere in this class.
                        _ResponseFrame.Quantity = (short)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition = _ProcessCursorPosition + 2;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;
                    
                // The cursor is not moved here. DataCount is set to 1 so that a Data state, which
                // uses DataCount as its length, consumes the one exception code byte.
                case ModbusFrameState.Exception:

                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                // DataCount, ByteCount and SubRequestLength all store one byte into DataCount,
                // which sets how many bytes the Data state skips.
                case ModbusFrameState.DataCount:

                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition = _ProcessCursorPosition + 1;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.ByteCount:

                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition = _ProcessCursorPosition + 1;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                // Waits until DataCount bytes are buffered, then only moves the cursor past them.
                // For a read of 2 holding registers, ByteCount 4 makes this skip 4 bytes.
                case ModbusFrameState.Data:

                    if (HasRequiredData(_ResponseFrame.DataCount))
                    {
                        // The payload stays in _DataBuffer between the frame start and the
                        // checksum, so the CRC below still covers it.
                        _ProcessCursorPosition = _ProcessCursorPosition + _ResponseFrame.DataCount;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.MessageResponseLength:

                    if (HasRequiredData(1))
                    {
                        // MessageResponseLength is kept in its own field and does not change
                        // DataCount.
                        _ResponseFrame.MessageResponseLength = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition = _ProcessCursorPosition + 1;
                        
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.SubRequestLength:

                    if (HasRequiredData(1))
                    {
                        _ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition = _ProcessCursorPosition + 1;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;

                    }
                    return FrameProcessStatus.NotEnoughData;

                // Same checksum handling as in ProcessFC100. For a read of 2 holding registers,
                // the slave address, function code, byte count 4 and four data bytes make 7 bytes
                // under the CRC, followed by the 2 checksum bytes.
                case ModbusFrameState.CheckByte:

                    if (HasRequiredData(2))
                    {
                        int computedCheckSum = ModbusHelper.ModbusComputeRTUCRC(_DataBuffer, _FrameStart, _ProcessCursorPosition - _FrameStart);
                        _ResponseFrame.CheckSum = ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);

                        _ProcessCursorPosition = _ProcessCursorPosition + 2;
                        // Byte 1 of the request data is its function code. A mismatch returns
                        // Error before the CRC is compared, with _FrameState left at CheckByte.
                        var FunctionCodeInRequestFrame = (((byte[])CurrentRequest.Data)[1]);
                        if (FunctionCodeInRequestFrame != _ResponseFrame.FunctionCode)
                        {
                            return FrameProcessStatus.Error;
                        }
                        if (computedCheckSum != _ResponseFrame.CheckSum)
                        {
                            _FrameState = ModbusFrameState.Error;
                            return (FrameProcessStatus.Error);  // Check Sum failed
                        }
                        else
                        {
                            _FrameState = ModbusFrameState.Ready;

                            return (FrameProcessStatus.Completed);
                        }
                    }

                    return FrameProcessStatus.NotEnoughData;

                // States outside the generic patterns, including Ready and Error, throw a plain
                // Exception.
                default:
                    throw new Exception();
            }
        }

        /// <summary>
        /// Runs in a single call over a response that is already parsed, reading no buffer bytes.
        /// It walks the same patterns and compares fields with the request bytes: slave address at
        /// index 0, function code at 1, start address at 2 and 3, and quantity at 4 and 5. It
        /// reuses _FrameState and _FrameEnum, so it overwrites the parser's saved state.
        /// </summary>
        protected override FrameProcessStatus ValidateIncomingModbusFrame(ModbusFrame ResponseFrame, IChannelQuery RequestFrame)
        {
            FrameProcessStatus status = FrameProcessStatus.None;
            // Resetting to None makes the walk start at the generic start pattern, whatever state
            // parsing ended in.
            _FrameState = ModbusFrameState.None;
            do
            {
                switch (_FrameState)
                {
                    case ModbusFrameState.None:
                        // This step is the same as the parser's None case, so both walks follow
                        // the same state order.
                        _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericRtuStartPattern);
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        status = FrameProcessStatus.More;

                        break;

                    case ModbusFrameState.SlaveAddress:
                        // The response's slave address must equal byte 0 of the request.
                        if (((byte[])RequestFrame.Data)[0] != ResponseFrame.SlaveAddress)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid address in response frame. Address:" + ResponseFrame.SlaveAddress.ToString());
                            _FrameState = ModbusFrameState.Error;
                            status = FrameProcessStatus.Error;

                            break;
                        }
                        else
                        {
                            _FrameEnum.MoveNext();
                            _FrameState = _FrameEnum.Current;
                            status = FrameProcessStatus.More;

                            break;
                        }

                    case ModbusFrameState.FunctionCode:
                        {
                            int requestFunctionCode = ((byte[])RequestFrame.Data)[1];
                            try
                            {
                                // The enumerator is fetched before the function codes are
                                // compared. An unknown response code therefore throws and is
                                // logged as an invalid code, not as a mismatch.
                                _FrameEnum = ModbusFrameStateMap.GetEnumerator(ResponseFrame.FunctionCode);

                                if (requestFunctionCode != ResponseFrame.FunctionCode)
                                {
                                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid function code in response frame");
                                    _FrameState = ModbusFrameState.Error;
                                    status = FrameProcessStatus.Error;

                                    break;
                                }
                                else
                                {
                                    _FrameEnum.MoveNext();
                                    _FrameState = _FrameEnum.Current;
                                    status = FrameProcessStatus.More;

                                    break;
                                }
                            }
                            catch (NotImplementedException e)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid modbus function code " + e.Message);
                                // This path leaves _FrameState unchanged; the Error status alone
                                // ends the loop.
                                status = FrameProcessStatus.Error;

                                break;
                            }
                        }

                    case ModbusFrameState.Address:
                        // For the four write codes, the echoed start address must equal request
                        // bytes 2 and 3. The response address is cast to ushort, so a value stored
                        // as a negative short compares in its unsigned form.
                        if (ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil)
                        {
                            int requestAddress = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 2, 2);
                            int responseAddress = (ushort)ResponseFrame.Address;
                            if (requestAddress != responseAddress)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 05. Invalid Coil written by device.");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else if (ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister)
                        {
                            int requestAddress = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 2, 2);
                            int responseAddress = (ushort)ResponseFrame.Address;
                            if (requestAddress != responseAddress)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 06. Invalid address written by device.");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else if (ResponseFrame.FunctionCode == ModbusFunctionCode.WriteMultipleCoils)
                        {
                            int requestAddress = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 2, 2);
                            int responseAddress = (ushort)ResponseFrame.Address;
                            if (requestAddress != responseAddress)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 15. Invalid first coil addrees written by device.");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else if (ResponseFrame.FunctionCode == ModbusFunctionCode.WriteMultipleRegisters)
                        {
                            int requestAddress = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 2, 2);
                            int responseAddress = (ushort)ResponseFrame.Address;
                            if (requestAddress != responseAddress)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 16. Invalid first address written by device.");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Modbus frame pattern is not available. Unable to validate the Modbus response frame.");
                            _FrameEnum.MoveNext();
                            _FrameState = _FrameEnum.Current;
                            status = FrameProcessStatus.More;

                            break;
                        }

                    // Register count, exception and data count states are not checked here; the
                    // walk only advances past them.
                    case ModbusFrameState.RegisterCount:
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        status = FrameProcessStatus.More;

                        break;

                    case ModbusFrameState.Exception:
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        status = FrameProcessStatus.More;

                        break;

                    case ModbusFrameState.DataCount:
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        status = FrameProcessStatus.More;

                        break;

                    case ModbusFrameState.ByteCount:
                        // Register reads expect two bytes per register. A request for 3 registers
                        // in bytes 4 and 5 expects a byte count of 6.
                        if (ResponseFrame.FunctionCode == ModbusFunctionCode.ReadHoldingRegisters)
                        {
                            int expectedByteCount = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 4, 2) * 2;
                            int responseByteCount = ResponseFrame.DataCount;
                            if (expectedByteCount != responseByteCount)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 03. Invalid length of data in response frame");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else if (ResponseFrame.FunctionCode == ModbusFunctionCode.ReadCoils)
                        {
                            // Coil and discrete input reads expect one bit per item, rounded up to
                            // whole bytes. A request for 10 gives (10+7)/8 = 2, and 17 gives 3.
                            // Any count up to 8, including 0, expects exactly 1 byte.
                            int expectedByteCount = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 4, 2);
                            if (expectedByteCount <= 8)
                            {
                                expectedByteCount = 1;
                            }
                            else
                            {
                                expectedByteCount = (expectedByteCount + 7) / 8;
                            }
                            int responseByteCount = ResponseFrame.DataCount;
                            if (expectedByteCount != responseByteCount)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 01. Invalid length of data in response frame");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else if (ResponseFrame.FunctionCode == ModbusFunctionCode.ReadDiscreteInputs)
                        {
                            int expectedByteCount = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 4, 2);
                            if (expectedByteCount <= 8)
                            {
                                expectedByteCount = 1;
                            }
                            else
                            {
                                expectedByteCount = (expectedByteCount + 7) / 8;
                            }
                            int responseByteCount = ResponseFrame.DataCount;
                            if (expectedByteCount != responseByteCount)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 02. Invalid length of data in response frame");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else if (ResponseFrame.FunctionCode == ModbusFunctionCode.ReadInputRegisters)
                        {
                            int expectedByteCount = ModbusHelper.ConvertRtuToInt(((byte[])RequestFrame.Data), 4, 2) * 2;
                            int responseByteCount = ResponseFrame.DataCount;
                            if (expectedByteCount != responseByteCount)
                            {
                                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Invalid Response from device for Function Code 04. Invalid length of data in response frame");
                                _FrameState = ModbusFrameState.Error;
                                status = FrameProcessStatus.Error;

                                break;
                            }
                            else
                            {
                                _FrameEnum.MoveNext();
                                _FrameState = _FrameEnum.Current;
                                status = FrameProcessStatus.More;

                                break;
                            }
                        }
                        else
                        {
                            _FrameEnum.MoveNext();
                            _FrameState = _FrameEnum.Current;
                            status = FrameProcessStatus.More;

                            break;
                        }

                    // Data bytes are not inspected here.
                    case ModbusFrameState.Data:
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        status = FrameProcessStatus.More;

                        break;

                    // Reaching the checksum state means every earlier comparison passed. The CRC
                    // is not compared again in this method.
                    case ModbusFrameState.CheckByte:
                        _FrameState = ModbusFrameState.Ready;
                        status = FrameProcessStatus.Completed;

                        break;

                    default:
                        // States with no case here, such as MessageResponseLength or
                        // SubRequestLength, throw rather than return a status.
                        throw new Exception("Invalid Frame received");
                }
            } while (status != FrameProcessStatus.Error && status != FrameProcessStatus.Completed);
            return status;
        }

        /// <summary>
        /// Accepts a request only if it is a byte array of 4 to 256 bytes whose last two bytes
        /// match the CRC of the rest. For an 8-byte request, the CRC over bytes 0 to 5 must equal
        /// (data[6] &lt;&lt; 8) | data[7], with byte 6 as the high byte.
        /// </summary>
        protected override bool IsValidRequest(IChannelQuery query)
        {
            // Because of the as cast, Data that is not a byte array also becomes null and is
            // rejected by the next check.
            byte[] data = query.Data as byte[];
            if (data == null || data.Length == 0 || data.Length < 4 || data.Length > 256)  //assume that if frame is less than 4 bytes or more than 256 bytes, then it is invalid
            {
                return false;
            }
            // This will compute the checksum of a  frame excluding the last 2 bytes.
            // The last 2 bytes contains the checksum itself.
            int cksum = ModbusHelper.ModbusComputeRTUCRC(data, 0, data.Length - 2);
            if (((data[data.Length - 2]) << 8 | data[data.Length - 1]) != cksum)
            {
                return false;
            }
            return true;
        }
    }
}
