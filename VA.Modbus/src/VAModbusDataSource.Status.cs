namespace PRINENOR.Modbus
{
    public partial class VAModbusDataSource
    {
        /// <summary>
        /// Communication status values handed to SetCommunicationStatus (as ModbusDataSource sets
        /// them: 0 after a good reply, 1 after a failed one).
        /// </summary>
        protected static class CommunicationStatus
        {
            /// <summary>
            /// ReadFromCache sets this after every cache read without an error, even though that
            /// read sends nothing to the device.
            /// </summary>
            public const int Online = 0;
            public const int Retrying = 1;
        }
    }
}
