using SOLRELIO.Common;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Builds command 170 requests; the data source supplies the master type.
    /// </summary>
    public interface IModbusOverHartMessageBuilder
    {
        /// <summary>
        /// Builds the raw bytes of a request from a frame, using the identity of the target device.
        /// </summary>
        byte[] BuildMessage(ModbusOverHartFrame frame, DeviceIdentity deviceIdentity, HartDataSource hartDataSOurce);
    }
}
