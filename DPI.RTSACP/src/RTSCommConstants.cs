namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Function bytes of RTS-ACP exception replies: the request's function code with bit 0x80 set.
    /// </summary>
    public class RTSCommErrorCode
    {
        /// <summary>
        /// Bit 0x80 is the flag ParseMessageFrame tests to mark an error frame.
        /// </summary>
        public const byte ExceptionErrorCode = 0x80;
        /// <summary>
        /// Each error code is the matching function code with bit 0x80 set. Changing a value in
        /// RTSACPFunctionCode changes its error code as well.
        /// </summary>
        public const byte ErrorResetMCU = ExceptionErrorCode | RTSACPFunctionCode.ResetMCU;
        public const byte ErrorInitializeEncryption = ExceptionErrorCode | RTSACPFunctionCode.InitializeEncryption;
        public const byte ErrorSetCurrentUserLevel = ExceptionErrorCode | RTSACPFunctionCode.SetCurrentUserLevel;
        public const byte ErrorChangePassword = ExceptionErrorCode | RTSACPFunctionCode.ChangePassword;

        /// <summary>
        /// Function byte of an exception reply to a firmware download frame (all firmware function codes are below 0x80).
        /// </summary>
        public const byte FWExceptionErrorCode = 0xFF;
    }

    /// <summary>
    /// RTS-ACP command (function) codes.
    /// </summary>
    public enum RTSCommand : byte
    {
        /// <summary>
        /// The values come from RTSACPFunctionCode, so this enum and those constants cannot drift
        /// apart.
        /// </summary>
        ECMD_READ_VERSION = RTSACPFunctionCode.ReadVersion,
        ECMD_READ_REGISTER_BLOCK = RTSACPFunctionCode.ReadRegisterBlock,
        ECMD_WRITE_REGISTER_BLOCK = RTSACPFunctionCode.WriteRegisterBlock,
        ECMD_READ_RANDOM_REGISTERS = RTSACPFunctionCode.ReadRandomRegisters,
        ECMD_WRITE_RANDOM_REGISTERS = RTSACPFunctionCode.WriteRandomRegisters,
        ECMD_RESET_MCU = RTSACPFunctionCode.ResetMCU,
        ECMD_INITIALIZE_ENCRYPTION = RTSACPFunctionCode.InitializeEncryption,
        ECMD_GET_CURRENT_USER_LEVEL = RTSACPFunctionCode.GetCurrentUserLevel,
        ECMD_SET_CURRENT_USER_LEVEL = RTSACPFunctionCode.SetCurrentUserLevel,
        ECMD_CHANGE_PASSWORD = RTSACPFunctionCode.ChangePassword
    }

    /// <summary>
    /// Timing constants of the RTS-ACP channel workers.
    /// </summary>
    public class RTSCommConstant
    {
        /// <summary>
        /// Sleep of the channel worker between two passes, in milliseconds.
        /// </summary>
        public const int THREAD_SLEEP_INTERVAL = 10;
    }

    /// <summary>
    /// Status codes the channels put on a response.
    /// </summary>
    public enum StatusCodeType : uint
    {
        /// <summary>
        /// The device did not answer in time (the channels' timeout code).
        /// </summary>
        CommDeviceTimeout = 0x800A0000,

        /// <summary>
        /// The device could not be reached (the channels' communication error code).
        /// </summary>
        CommUnreachable = 0x80050000,

        /// <summary>
        /// The reply carried too little data (the code the data source reports as insufficient data).
        /// </summary>
        ExtendedStatusCodeDataFieldEmpty = 0x809D0000
    }

    /// <summary>
    /// Values passed to DataSource.SetCommunicationStatus.
    /// </summary>
    public static class RTSCommunicationStatus
    {
        /// <summary>
        /// Only these two values are used. They are plain ints so they can be passed straight
        /// through without a cast.
        /// </summary>
        public const int Normal = 0;
        public const int Error = 1;
    }
}
