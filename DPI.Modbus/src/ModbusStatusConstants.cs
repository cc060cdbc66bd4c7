using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Status code values under the names the commands use.
    /// </summary>
    internal static class StatusCodes
    {
        public const uint Good = 0x00000000u;
        public const uint Bad = 0x80000000u;
        public const uint BadInternalError = 0x80020000u;
    }

    /// <summary>
    /// Result ids of the composite write commands.
    /// </summary>
    internal static class ResultID
    {
        /// <summary>
        /// S_OK and COM_ERROR are built from the raw Good and Bad values above, so changing one of
        /// those values changes these results too.
        /// </summary>
        public static readonly StatusCode S_OK = new StatusCode(StatusCodes.Good);
        public static readonly StatusCode COM_ERROR = new StatusCode(StatusCodes.Bad);
    }

    /// <summary>
    /// Name space ids of the diagnostic information the channels return.
    /// </summary>
    internal static class Namespace
    {
        public const int Connection = 1;
    }

    /// <summary>
    /// Symbolic ids of the connection errors of the channels.
    /// </summary>
    internal static class SerialPortErrors
    {
        /// <summary>
        /// The TCP channel's Connect reports every failure under this id too, whatever exception
        /// caused it.
        /// </summary>
        public const int SerialPortNotOpen = 1;
    }
}
