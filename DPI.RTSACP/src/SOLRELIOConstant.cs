namespace SOLRELIO.RTSACP
{
    public class SOLRELIOConstant
    {
        /// <summary>
        /// Packet timeout in milliseconds.
        /// </summary>
        public const int PacketTimeout = 2000;
        public const byte Bufferlength = 4; // Temp buffer length for conversion of integers and short to bytes
        /// <summary>
        /// Expected reply data lengths in bytes for those function codes; zero means the reply
        /// carries no data.
        /// </summary>
        public const byte InitializeEncryptionResponseDataLength = 128;
        public const byte SetCurrentUserLevelResponseDataLength = 0x02;
        public const byte ChangePasswordResponseDataLength = 0x00;
    }
}
