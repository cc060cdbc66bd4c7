/*
 * Nine slave frame states with explicit values, from None (0) to Error (8).
 */
namespace PRINENOR.Modbus
{
    public enum VAModbusSlaveFrameState
    {
        None = 0,
        MasterAddress = 1,
        FunctionCode = 2,
        BlockNumber = 3,
        Data = 4,
        CheckByte = 5,
        Exception = 6,
        Ready = 7,
        Error = 8
    }
}
