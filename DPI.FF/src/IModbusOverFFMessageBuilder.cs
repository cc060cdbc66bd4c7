/*
 * Serializes a Modbus-over-FF frame for a device into bytes.
 */
using SOLRELIO.Common;

namespace SOLRELIO.FF
{
    public interface IModbusOverFFMessageBuilder
    {
        byte[] BuildMessage(ModbusOverFFFrame frame, DeviceIdentity deviceIdentity, FFDataSource ffDataSOurce);
    }
}
