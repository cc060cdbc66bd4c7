using SOLRELIO.Core;

namespace SOLRELIO.FF
{
    /// <summary>
    /// A Modbus RTU frame carried in the RESERVED_A parameter: the request fields the message
    /// builders turn into bytes, and the reply fields the response parser fills in.
    /// </summary>
    public class ModbusOverFFFrame : SOLRELIOBase
    {
        /// <summary>
        /// Function codes of the multiple writes a value of more than one register or coil takes.
        /// </summary>
        public enum WriteFunctionCode : byte
        {
            /// <summary>
            /// Writes a run of coils, packed as bits in the data bytes.
            /// </summary>
            WriteMultipleCoils = 0x0F,
            /// <summary>
            /// Writes a run of 16-bit registers.
            /// </summary>
            WriteMultipleRegisters = 0x10
        }

        /// <summary>
        /// Gets or sets the slave (unit) address.
        /// </summary>
        public byte SlaveAddress { get; set; }

        /// <summary>
        /// Gets or sets the function code; bit 0x80 marks an exception reply.
        /// </summary>
        public byte FunctionCode { get; set; }

        /// <summary>
        /// Gets or sets the start register or coil address.
        /// </summary>
        public short Address { get; set; }

        /// <summary>
        /// Gets or sets the number of registers or coils.
        /// </summary>
        public short Quantity { get; set; }

        /// <summary>
        /// Gets or sets the exception code of an exception reply.
        /// </summary>
        public byte ErrorCode { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the reply is an exception reply.
        /// </summary>
        public bool IsErrorFrame { get; set; }

        /// <summary>
        /// Gets or sets the byte count of the data.
        /// </summary>
        public byte DataCount { get; set; }

        /// <summary>
        /// Gets or sets the data bytes.
        /// </summary>
        public byte[] Data { get; set; }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only the data buffer holds anything to release. The scalar fields need no
                // cleanup.
                Data = null;
            }
            // Base cleanup runs after this class's own.
            base.Dispose(isDisposable);
        }
    }
}
