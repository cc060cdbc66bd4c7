/*
 * Turns a received byte buffer back into a Modbus-over-FF frame.
 */
namespace SOLRELIO.FF
{
    public interface IModbusOverFFMessageParser
    {
        ModbusOverFFFrame Parse(byte[] buffer);
    }
}
