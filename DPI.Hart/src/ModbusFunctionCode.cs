namespace SOLRELIO.HART
{
    /// <summary>
    /// ModbusFunctionCode
    /// </summary>
    public class ModbusFunctionCode
    {
        /// <summary>
        /// ReadCoils
        /// </summary>
        public const byte ReadCoils = 0x01;

        /// <summary>
        /// ReadDiscreteInputs
        /// </summary>
        public const byte ReadDiscreteInputs = 0x02;

        /// <summary>
        /// ReadHoldingRegisters
        /// </summary>
        public const byte ReadHoldingRegisters = 0x03;

        /// <summary>
        /// ReadInputRegisters
        /// </summary>
        public const byte ReadInputRegisters = 0x04;

        /// <summary>
        /// WriteSingleCoil
        /// </summary>
        public const byte WriteSingleCoil = 0x05;

        /// <summary>
        /// WriteSingleRegister
        /// </summary>
        public const byte WriteSingleRegister = 0x06;

        /// <summary>
        /// ReadExceptionStatus
        /// </summary>
        public const byte ReadExceptionStatus = 0x07;

        /// <summary>
        /// Diagnostics
        /// </summary>
        public const byte Diagnostics = 0x08;

        /// <summary>
        /// WriteMultipleCoils
        /// </summary>
        public const byte WriteMultipleCoils = 0x0f;

        /// <summary>
        /// WriteMultipleRegisters
        /// </summary>
        public const byte WriteMultipleRegisters = 0x10;

        /// <summary>
        /// ReadWriteMultipleRegister
        /// </summary>
        public const byte ReadWriteMultipleRegister = 0x17;

        /// <summary>
        /// Error
        /// </summary>
        public const byte Error = 0xff;
    }
}
