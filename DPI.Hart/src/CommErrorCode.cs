/*
 * Byte status-code constants. The communication-error group all have bit value 128 set plus at
 * most one lower bit, e.g. 144 = 128 + 16; all the other codes are below 128.
 */
namespace SOLRELIO.HART
{
    public class CommErrorCode
    {
        public CommErrorCode()
        {
        }

        /// <summary>
        /// Because 128 is the high bit and the named errors add one lower bit each, a status byte
        /// of 136 is 128 + 8, which equals COM_ERR_LONGITUD_PARITY.
        /// </summary>
        public static readonly byte COMMUNICATION_ERROR = 128;
        public static readonly byte COM_ERR_UNDEFINED = 129;
        public static readonly byte COM_ERR_BUFFER_OVERFLOW = 130;
        public static readonly byte COM_ERR_RESERVED = 132;
        public static readonly byte COM_ERR_LONGITUD_PARITY = 136;
        public static readonly byte COM_ERR_FRAMING = 144;
        public static readonly byte COM_ERR_RCVR_OVERRUN = 160;
        public static readonly byte COM_ERR_VERTICAL_PARITY = 192;
        public static readonly byte ERR_NONE = 0;
        public static readonly byte ERR_INVALID_SELECTION = 2;
        public static readonly byte ERR_PARAMETER_TOO_LARGE = 3;
        public static readonly byte ERR_PARAMETER_TOO_SMALL = 4;
        public static readonly byte ERR_TOO_FEW_DATA_BYTES = 5;
        public static readonly byte ERR_XMTR_SPECIFIC = 6;
        public static readonly byte ERR_WRITE_PROTECTED = 7;
        public static readonly byte WARN_SET_NEAREST = 8;
        public static readonly byte MULTIDROP_MODE = 11;
        public static readonly byte ERR_ACCESS_RESTRICTED = 16;
        public static readonly byte ERR_BUSY = 32;
        public static readonly byte ERR_NO_COMMAND = 64;
    }
}
