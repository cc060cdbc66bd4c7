namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// CRC-8 (polynomial 0x07, initial value 0) of the licence key characters.
    /// </summary>
    public static class CRCCalc
    {
        /// <summary>
        /// An empty array gives 0. Example: the single byte 0x01 shifts to 0x80 after seven steps,
        /// and the eighth step XORs in 0x07, giving 0x07.
        /// </summary>
        public static byte CalculateCRC(byte[] data)
        {
            byte crc = 0;
            foreach (byte value in data)
            {
                crc ^= value;
                for (int bit = 0; bit < 8; bit++)
                {
                    // Works most significant bit first: shift left, and XOR 0x07 when the top bit
                    // was set before the shift. There is no final XOR.
                    crc = (crc & 0x80) != 0 ? (byte)((crc << 1) ^ 0x07) : (byte)(crc << 1);
                }
            }
            return crc;
        }
    }
}
