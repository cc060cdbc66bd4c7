/*
 * Four Modbus data areas coded 0 to 3; the default value is Coil.
 */
namespace SOLRELIO.FF
{
    public enum LocationType
    {
        Coil = 0,
        InputBit = 1,
        InputRegister = 2,
        HoldingRegister = 3
    }
}
