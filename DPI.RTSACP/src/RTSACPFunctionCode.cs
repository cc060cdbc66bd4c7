/*
 * One-byte RTSACP request function codes, numbered consecutively from 0x00 to 0x09, with one
 * distinct code per operation, from reading the version to changing the password.
 */
namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Constant classto store the value of RTSACP Function Codes.
    /// </summary>
    public class RTSACPFunctionCode
    {
        public const byte ReadVersion = 0x00;
        public const byte ReadRegisterBlock = 0x01;
        public const byte WriteRegisterBlock = 0x02;
        public const byte ReadRandomRegisters = 0x03;
        public const byte WriteRandomRegisters = 0x04;
        public const byte ResetMCU = 0x05;
        public const byte InitializeEncryption = 0x06;
        public const byte GetCurrentUserLevel = 0x07;
        public const byte SetCurrentUserLevel = 0x08;
        public const byte ChangePassword = 0x09;
    }
}
