using SOLRELIO.Common;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Result codes of the XTE RS232 commands: S_OK is Good, S_BAD is Bad. A code cast to MessageId
    /// is used wherever a StatusCode is expected.
    /// </summary>
    public struct MessageId
    {
        public const uint S_OK = 0x00000000;
        public const uint S_BAD = 0x80000000;

        /// <summary>
        /// Left unset by default(MessageId), so a default instance holds 0, which is S_OK and
        /// therefore Good.
        /// </summary>
        private readonly uint _Code;

        /// <summary>
        /// Private, so a MessageId can only be made through the explicit cast from uint.
        /// </summary>
        private MessageId(uint code)
        {
            _Code = code;
        }

        public static explicit operator MessageId(uint code)
        {
            return new MessageId(code);
        }

        public static implicit operator StatusCode(MessageId messageId)
        {
            return new StatusCode(messageId._Code);
        }
    }

    /// <summary>
    /// Object numbers of the meter's quick-write objects.
    /// </summary>
    public static class XTERS232MeterObjects
    {
        /// <summary>
        /// Object MSB of the device commands; a write to one of them is answered by a single ACK byte (0x06).
        /// </summary>
        public const byte QuickWriteMSB = 0xFF;
    }

    /// <summary>
    /// Object LSBs of the device commands (object MSB <see cref="XTERS232MeterObjects.QuickWriteMSB"/>).
    /// </summary>
    public enum DeviceCommands : byte
    {
        /// <summary>
        /// Each value is the object LSB itself, so changing one addresses a different object.
        /// </summary>
        COMMAND_0 = 0x9D,
        COMMAND_1 = 0x9E,
        COMMAND_2 = 0x9F,
        COMMAND_3 = 0xA0,
        COMMAND_4 = 0xA1,
        COMMAND_5 = 0xA2,
        COMMAND_6 = 0xA3,
        COMMAND_7 = 0xA4
    }
}
