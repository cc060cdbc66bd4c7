namespace SOLRELIO.HART
{
    /// <summary>
    /// A Modbus request or reply carried in the data of HART command 170.
    /// </summary>
    public class ModbusOverHartFrame : SOLRELIO.Modbus.ModbusFrame
    {
    }
}
