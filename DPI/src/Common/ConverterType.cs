namespace SOLRELIO.Common
{
    /// <summary>
    /// Specifies converter type enumeration
    /// </summary>
    public enum ConverterType
    {
        /// <summary>
        /// Specifies RS232 to RS485 converter type
        /// </summary>
        RS232to485 = 0,
        /// <summary>
        /// Specifies RS232 to BEL 202 converter type
        /// </summary>
        RS232toBell202 = 1,
        /// <summary>
        /// Specifies USB to RS485 converter type
        /// </summary>
        USBto485 = 2,
        /// <summary>
        /// Specifies USB to BELL 202 converter type
        /// </summary>
        USBtoBell202 = 3,
    }
}
