namespace SOLRELIO.Modbus
{
    using SOLRELIO.Configuration;

    /// <summary>
    /// Modbus Read File Command Definition.
    /// </summary>
    public class ModbusReadFileCommandDefinition : ModbusCommandDefinition
    {
        #region Constructor/Destructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusReadFileCommandDefinition"/> class.
        /// </summary>
        public ModbusReadFileCommandDefinition()
            : base()
        {
            // Only a read command is set, so this definition reads file records but never writes
            // them.
            this.ReadCommand = "ReadFileCommand";
        }
        #endregion Constructor/Destructor

        #region IDisposable Overriden Functions

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }

        #endregion IDisposable Overriden Functions
    }
}
