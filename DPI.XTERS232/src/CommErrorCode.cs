/*
 * Byte constants for communication error codes: the base value 0x80, and seven others that each
 * add exactly one distinct lower bit (0x01 up to 0x40) to it.
 */
namespace SOLRELIO.XTERS232
{
    public class CommErrorCode
    {
        public static readonly byte COMMUNICATION_ERROR = 0x80;
        public static readonly byte COM_ERR_UNDEFINED = 0x81;
        public static readonly byte COM_ERR_BUFFER_OVERFLOW = 0x82;
        public static readonly byte COM_ERR_RESERVED = 0x84;
        public static readonly byte COM_ERR_LONGITUD_PARITY = 0x88;
        public static readonly byte COM_ERR_FRAMING = 0x90;
        public static readonly byte COM_ERR_RCVR_OVERRUN = 0xA0;
        public static readonly byte COM_ERR_VERTICAL_PARITY = 0xC0;
    }
}
