namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Class of Modbus &amp; SOLRELIO Function Code
    /// </summary>
    public class ModbusFunctionCode
    {
        /// <summary>
        /// Modbus Fun Code for Read-Coils
        /// </summary>
        public const byte ReadCoils = 1;

        /// <summary>
        /// Modbus Fun code for Read-ReadDiscreteInputs
        /// </summary>
        public const byte ReadDiscreteInputs = 2;

        /// <summary>
        /// Modbus Fun code for Read-HoldingRegisters
        /// </summary>
        public const byte ReadHoldingRegisters = 3;

        /// <summary>
        /// Modbus Fun code for Read-ReadInputRegisters
        /// </summary>
        public const byte ReadInputRegisters = 4;

        /// <summary>
        /// Modbus Fun code for Write-Coils
        /// </summary>
        public const byte WriteSingleCoil = 5;
        
        /// <summary>
        /// Modbus Fun code for Write-SingleRegister
        /// </summary>
        public const byte WriteSingleRegister = 6;

        /// <summary>
        /// Modbus Function code for ReadExceptionStatus
        /// </summary>
        public const byte ReadExceptionStatus = 7;

        /// <summary>
        /// Modbus Function Code for Diagnostics
        /// </summary>
        public const byte Diagnostics = 8;

        /// <summary>
        /// Modbus Function Code for Write-Multiple Coils
        /// </summary>
        public const byte WriteMultipleCoils = 15;

        /// <summary>
        /// Modbus Fun code for Write-MultiipleRegisters
        /// </summary>
        public const byte WriteMultipleRegisters = 16;

        /// <summary>
        /// Modbus Function Code for Read-LANTAVOFileRecord
        /// </summary>
        public const byte ReadLANTAVOFileRecord = 20;

        /// <summary>
        /// Modbus Function Code for Read-Write Multiple Registers
        /// </summary>
        public const byte ReadWriteMultipleRegister = 23;

        /// <summary>
        /// Modbus Function Code for Error
        /// </summary>
        public const byte Error = 255;

        /// <summary>
        /// Exception - value of write-single-coil after an error
        /// </summary>
        public const byte ErrorWriteSingleCoil = 133;

        /// <summary>
        /// Exception - value of write-single-register after an error
        /// </summary>
        public const byte ErrorWriteSingleRegister = 134;

        /// <summary>
        /// Exception -value of write-multiple-coil after an error
        /// </summary>
        public const byte ErrorWriteMultipleCoil = 143;
        /// <summary>
        /// Exception - value of write-multiple-register after an error
        /// </summary>
        public const byte ErrorWriteMultipleRegister = 144;
        /// <summary>
        /// Exception - value of function code read-holding-register after an error
        /// </summary>
        public const byte ErrorReadHoldingRegisters = 131;

        /// <summary>
        /// SOLRELIO Function code for RTS read/Write.
        /// </summary>
        public const byte RWFrameToCCMFirmware = 100;
        /// <summary>
        /// Constant function code.
        /// </summary>
        public const byte FileBlock = 20;

    }

    /// <summary>
    /// Function codes the RDM slave channel answers, under its names (same values as
    /// ModbusFunctionCode).
    /// </summary>
    public static class FunctionCodes
    {
        /// <summary>
        /// Each alias is bound to a ModbusFunctionCode constant rather than a literal, so the
        /// values cannot drift apart. Being const, they are copied into calling assemblies at
        /// compile time, and those must be rebuilt after a change. Only the eight standard read and
        /// write codes have an alias here; 7, 8, 20, 23 and 100 do not. Read coil status is 1,
        /// decoded by the shared read list of ModbusFrameStateMap.
        /// </summary>
        public const byte ReadCoilStatus = ModbusFunctionCode.ReadCoils;
        /// <summary>
        /// Read input status is 2 and shares that read list; its exception reply arrives as 130 (2
        /// + 0x80) and is decoded by the exception pattern.
        /// </summary>
        public const byte ReadInputStatus = ModbusFunctionCode.ReadDiscreteInputs;
        /// <summary>
        /// Holding registers are 3; the exception reply is 131, the value of
        /// ErrorReadHoldingRegisters and of ModbusFrameErrorCodes.ReadHoldingRegistersError (0x83).
        /// </summary>
        public const byte ReadMultipleHoldingRegisters = ModbusFunctionCode.ReadHoldingRegisters;
        /// <summary>
        /// Same name and value (4) as the ModbusFunctionCode member; the exception reply 0x84
        /// matches ModbusFrameErrorCodes.ReadInputRegistersError.
        /// </summary>
        public const byte ReadInputRegisters = ModbusFunctionCode.ReadInputRegisters;
        /// <summary>
        /// Force single coil is 5; the reply echoes address and value, and the exception reply 133
        /// (0x85) equals ErrorWriteSingleCoil and ModbusFrameErrorCodes.WriteSingleCoilError.
        /// </summary>
        public const byte ForceSingleCoil = ModbusFunctionCode.WriteSingleCoil;
        /// <summary>
        /// Preset single register is 6 and shares the echo list of code 5; its exception reply is
        /// 134, the value of ErrorWriteSingleRegister.
        /// </summary>
        public const byte PresetSingleRegister = ModbusFunctionCode.WriteSingleRegister;
        /// <summary>
        /// Force multiple coils is 15; the reply echoes address and quantity, and the exception
        /// reply is 143 (15 + 0x80), the value of ErrorWriteMultipleCoil.
        /// </summary>
        public const byte ForceMultipleCoils = ModbusFunctionCode.WriteMultipleCoils;
        /// <summary>
        /// Preset multiple registers is 16 and shares the list of code 15, so the reply carries
        /// only address and count, not the written values. Its exception reply is 144, the value of
        /// ErrorWriteMultipleRegister.
        /// </summary>
        public const byte PresetMuliRegister = ModbusFunctionCode.WriteMultipleRegisters;
    }

    /// <summary>
    /// Class for Modbus Error Exceptions
    /// </summary>
    public class ModbusExceptions
    {
        ///<summary>
        /// Exception type - Modbus Function code not supported
        ///</summary>
        public static readonly byte FunctionCodeNotSupported = 1;

        ///<summary>
        /// Exception type - Illegel data address
        ///</summary>
        public static readonly byte IllegelDataAddress = 2;

        ///<summary>
        /// Exception type - start address invalid or starting address and quality is invalid
        ///</summary>
        public static readonly byte StartAddressOrQualityInputNotOK = 3;

        ///<summary>
        /// Exception type - read discrete input not performed OK
        ///</summary>
        public static readonly byte ReadDiscreateInputNotOK = 4;

        ///<summary>
        /// Exception type - Modbus device busy
        ///</summary> 
        public static readonly byte SlaveDeviceBusy = 6;
    }

    /// <summary>
    /// SOLRELIOConstant
    /// </summary>
    public class SOLRELIOConstant
    {
        /// <summary>
        /// Packet timeout 2000 milliseconds
        /// </summary>
        public const int PacketTimeout = 2000;
        /// <summary>
        /// Message id for status request
        /// </summary>
        public const byte StatusReuestMsgID = 1;
        /// <summary>
        /// Message id for start program
        /// </summary>
        public const byte StartProgramMsgID = 3;
        /// <summary>
        /// Message id for load block response
        /// </summary>
        public const byte LoadBlockResponseMsgID = 6;
        /// <summary>
        /// Message if for status response
        /// </summary>
        public const byte StatusResponseMsgID = 2;
        /// <summary>
        /// Message Id for compute crc response
        /// </summary>
        public const byte ComputeCRCresponseMsgID = 13;
        /// <summary>
        /// Message id for bootloader ready response
        /// </summary>
        public const byte BootloaderReadyresponseMsgID = 4;
        /// <summary>
        /// Load Block size
        /// </summary>
        public const byte LoadBlockSize = 128;
        /// <summary>
        /// Load block command value
        /// </summary>
        public const byte LoadBlockCommand = 5;
        /// <summary>
        /// Block CRC length
        /// </summary>
        public const byte BlockCRCLength = 4;
        /// <summary>
        /// Next address length
        /// </summary>
        public const byte NextAddressLength = 4;
        /// <summary>
        /// Buffer Length
        /// </summary>
        public const byte Bufferlength = 4;
        /// <summary>
        /// Final Address Length
        /// </summary>
        public const byte finalAddressLength = 3;
        /// <summary>
        /// Final Address Response Length
        /// </summary>
        public const byte finalAddressResponseLength = 4;
        /// <summary>
        /// Previous Address Length
        /// </summary>
        public const byte PreviousAddressLength = 4;
        /// <summary>
        /// Load block status Length
        /// </summary>
        public const byte LoadBlockStatusLength = 1;
        /// <summary>
        /// Mode status length
        /// </summary>
        public const byte ModeStatusLength = 3;
        /// <summary>
        /// Mode status response length
        /// </summary>
        public const byte ModeStatusResponseLength = 4;
        /// <summary>
        /// Bootloader size length
        /// </summary>
        public const byte BootloaderSizeLength = 4;
        /// <summary>
        /// Application size length
        /// </summary>
        public const byte ApplicationSizeLength = 4;
        /// <summary>
        /// Part Id Length
        /// </summary>
        public const byte PartIDLength = 4;
        /// <summary>
        /// Application build date length
        /// </summary>
        public const byte ApplicationBuildDateLength = 13;
        /// <summary>
        /// Bootloader build date length
        /// </summary>
        public const byte BootloaderBuildDateLength = 13;
        /// <summary>
        /// Application build time length
        /// </summary>
        public const byte ApplicationBuildTimeLength = 10;
        /// <summary>
        /// Bootloader build time length
        /// </summary>
        public const byte BootloaderBuildTimeLength = 10;
        /// <summary>
        /// Bootloader header CRC length
        /// </summary>
        public const byte BootloaderHeaderCRCLength = 1;
        /// <summary>
        /// Bootloader header CRC response length
        /// </summary>
        public const byte BootloaderHeaderCRCResponseLength = 2;
        /// <summary>
        /// Bootloader computed CRC length
        /// </summary>
        public const byte BootloaderComputedCRCLength = 2;
        /// <summary>
        /// Application header CRC length
        /// </summary>
        public const byte ApplicationHeaderCRCLength = 2;
        /// <summary>
        /// Application computed CRC length
        /// </summary>
        public const byte ApplicationComputedCRCLength = 2;
        /// <summary>
        /// fc100StandardPacketlength
        /// </summary>
        public const byte FC100StandardPacketlength = 8;
        /// <summary>
        /// Frame crc length 2 bytes
        /// </summary>
        public const byte FrameCRCLength = 2;
        /// <summary>
        /// Function Code Offset
        /// </summary>
        public const byte FunctionCodeIndex = 1;
        /// <summary>
        /// CCM - Function Code
        /// </summary>
        public const byte CCMFunctionCode = 100;
        /// <summary>
        /// Default
        /// </summary>
        public const string Default = "Default";

        /// <summary>
        /// KKSCompactString
        /// </summary>
        public const string KKSCompactString = "KKSCompactString";

        /// <summary>
        /// IPString
        /// </summary>
        public const string IPString = "IPString";

        /// <summary>
        /// RegisterChunkToRead
        /// </summary>
        public const int RegisterChunkToRead = 15;

        /// <summary>
        /// RTSModbusRegisterNumber
        /// </summary>
        public const int RTSModbusRegisterNumber = 1000;

        /// <summary>
        /// NumberOfRegistersToRead
        /// </summary>
        public const int NumberOfRegistersToRead = 50;

        /// <summary>
        /// TotalNumberOfBytes
        /// </summary>
        public const int TotalNumberOfBytes = 800;

    }
}
