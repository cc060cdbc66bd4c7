namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// The frame state
    /// </summary>
    public enum XTERS232FrameState
    {
        /// <summary>
        /// Initial State.
        /// </summary>
        None,
        /// <summary>
        /// Ready State.
        /// </summary>
        Ready,
        /// <summary>
        /// A single byte constitutes STX.
        /// </summary>
        STX,
        /// <summary>
        /// A single byte constitutes Zero.
        /// </summary>
        ConstantZero,
        /// <summary>
        /// A single byte constitutes ReadWriteOperation.
        /// </summary>
        ReadWriteOperation,
        /// <summary>
        /// A single byte constitutes DataLength.
        /// </summary>
        DataLength,

        /// <summary>
        /// A single byte constitutes Object ID Most Significant Byte.
        /// </summary>
        ObjMSB,
        /// <summary>
        /// A single byte constitutes Object ID Least Significant Byte.
        /// </summary>
        ObjLSB,

        /// <summary>
        /// A two byte constitutes CRC bytes
        /// </summary>
        FrameCRC,

        /// <summary>
        /// A single byte constitutes ETX.
        /// </summary>
        ETX,

        /// <summary>
        /// A set of bytes cosntitutes as a data bytes.
        /// </summary>
        Data,

        /// <summary>
        /// A state where error has been returned as by the device.
        /// </summary>
        Error,

        /// <summary>
        /// A state where illegal address has been requested to the device.
        /// </summary>
        IllegalDataAddress
    }
}
