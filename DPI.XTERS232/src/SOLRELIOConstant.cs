/*
 * Gathers public const values for message framing: message identifiers, field lengths, byte
 * positions within a frame, object identifier bytes, and a few int timing and mode values. Because
 * they are const, each value is copied into the calling code at compile time, so callers in other
 * assemblies keep an old value until they are rebuilt.
 */
namespace SOLRELIO.XTERS232
{
    public class SOLRELIOConstant
    {
        public const int PacketTimeout = 2000;

        /// <summary>
        /// The message identifiers, together with LoadBlockCommand, take the distinct values 0x01
        /// to 0x06 and 0x0D.
        /// </summary>
        public const byte StatusReuestMsgID = 0x01;
        public const byte StartProgramMsgID = 0x03;
        public const byte LoadBlockResponseMsgID = 0x06;
        public const byte StatusResponseMsgID = 0x02;
        public const byte ComputeCRCresponseMsgID = 0x0D;
        public const byte BootloaderReadyresponseMsgID = 0x04;
        /// <summary>
        /// The Length and size constants are typed byte, so each must stay within 0 to 255;
        /// LoadBlockSize 0x80 is 128 and RequestFrameDataLength 0x84 is 132.
        /// </summary>
        public const byte LoadBlockSize = 0x80;
        public const byte LoadBlockCommand = 0x05;
        public const byte BlockCRCLength = 0x04;
        public const byte NextAddressLength = 0x04;
        public const byte Bufferlength = 0x04;
        public const byte finalAddressLength = 0x03;
        public const byte finalAddressResponseLength = 0x04;
        public const byte PreviousAddressLength = 0x04;
        public const byte LoadBlockStatusLength = 0x01;
        public const byte ModeStatusLength = 0x03;
        public const byte ModeStatusResponseLength = 0x04;
        public const byte BootloaderSizeLength = 0x04;
        public const byte ApplicationSizeLength = 0x04;
        public const byte PartIDLength = 0x04;
        public const byte ApplicationBuildDateLength = 0x0D;
        public const byte BootloaderBuildDateLength = 0x0D;
        public const byte ApplicationBuildTimeLength = 0x0A;
        public const byte BootloaderBuildTimeLength = 0x0A;
        public const byte BootloaderHeaderCRCLength = 0x01;
        public const byte BootloaderHeaderCRCResponseLength = 0x02;
        public const byte BootloaderComputedCRCLength = 0x02;
        public const byte ApplicationHeaderCRCLength = 0x02;
        public const byte ApplicationComputedCRCLength = 0x02;

        public const byte FC100StandardPacketlength = 0x08;

        public const byte FrameCRCLength = 0x02;

        public const byte FunctionCodeIndex = 0x01;

        public const byte CCMFunctionCode = 0x64;
        
        public const byte FWDObjMSB = 0xFF;

        public const byte FWDTransferFirmwareObjLSB = 0x9D;

        public const byte FWDFirmwareObjLSB = 0x9E;

        public const byte FWDUpdateObjLSB = 0x9F;

        public const byte FWDEraseObjLSB = 0xA0;

        public const byte FWDKernelObjLSB = 0xA1;

        public const byte FWDLanguageObjLSB = 0xA2;

        public const byte FWDCheckFirmwareObjLSB = 0xA4;


        public const byte FWDResponseData = 0x06;

        public const byte FWDResponseFrameSize = 0x01;

        public const byte FWDWriteToActuatorRequest = 0x57;

        public const byte ReadWriteIndex = 0x02;

        /// <summary>
        /// ObjMSBIndex and DataStartIndex hold the same value, 4, while FunctionCodeIndex is 1 and
        /// ReadWriteIndex is 2.
        /// </summary>
        public const byte ObjMSBIndex = 0x04;
        public const byte ObjLSBIndex = 0x05;

        public const byte MinimumLengthOfResponseFrame = 0x05;

        public const byte RequestFrameDataLength = 0x84;

        public const byte DataStartIndex = 0x04;

        public const byte FWAddressLength = 0x04;

        public const byte TwoByteObjID = 0x02;

        /// <summary>
        /// These last four are int rather than byte, like PacketTimeout.
        /// </summary>
        public const int DataLoggerModeByteIndex = 6;

        public const int TRecorderModeByteIndex = 15;

        public const int TRecorderModevalue = 84;

        public const int TRecorderModeRunvalue = 0;
    }
}
