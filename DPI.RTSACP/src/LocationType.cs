/*
 * Consecutive request codes from 0x00 to 0x0A with no gaps, so every value fits in a single byte.
 */
namespace SOLRELIO.RTSACP
{
    public enum LocationType
    {
        ReadVersion = 0x00,
        RegisterBlock = 0x01,
        WriteRegisterBlock = 0x02,
        RandomRegisters = 0x03,
        WriteRandomRegisters = 0x04,
        ResetMCU = 0x05,
        InitializeEncryption = 0x06,
        GetCurrentUserLevel = 0x07,
        SetCurrentUserLevel = 0x08,
        ChangePassword = 0x09,
        MultiRegisterWrite = 0x0A
    }
}
