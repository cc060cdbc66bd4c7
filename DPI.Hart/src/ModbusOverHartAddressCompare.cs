namespace SOLRELIO.HART
{
    /// <summary>
    /// ModbusOverHARTAddressCompare
    /// </summary>
    public class ModbusOverHartAddressCompare
    {
    }
}
