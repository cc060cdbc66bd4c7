namespace SOLRELIO.HART
{
    public enum LocationType
    {
        Coil,
        InputBit,
        InputRegister,
        HoldingRegister,
    }
}
