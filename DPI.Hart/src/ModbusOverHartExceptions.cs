namespace SOLRELIO.HART
{
    /// <summary>
    /// Exception codes returned for Modbus requests tunnelled over HART.
    /// </summary>
    public class ModbusOverHartExceptions
    {
        /// <summary>
        /// Exception code 5 has no entry; only the codes listed here can be compared against.
        /// </summary>
        public static readonly byte FunctionCodeNotSupported = 1;
        public static readonly byte IllegelDataAddress = 2;
        public static readonly byte StartAddressOrQualityInputNotOK = 3;
        public static readonly byte ReadDiscreateInputNotOK = 4;
        public static readonly byte SlaveDeviceBusy = 6;
    }
}
