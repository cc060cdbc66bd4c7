namespace SOLRELIO.Modbus
{
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// BitCompositeIntegerCommandDefinition
    /// </summary>
    public class BitCompositeIntegerCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="BitCompositeIntegerCommandDefinition"/> class.
        /// </summary>
        public BitCompositeIntegerCommandDefinition()
            : base()
        {
            // These command names are used to find the read and write handlers for bit-packed
            // integer values.
            this.ReadCommand = "BitCompositeIntegerReadCommand";
            this.WriteCommand = "BitCompositeIntegerWriteCommand";
        }

        #endregion Constructor/Destructor
    }
}
