namespace Belreto.Lantavo.SEHAManager.Domain.Tracker
{
    /// <summary>
    /// CRC-16/MODBUS (polynomial 0xA001 reflected, start value 0xFFFF) of a frame.
    /// </summary>
    public static class CrcModbus
    {
        /// <summary>
        /// Calculates the CRC over every byte of buf; H is the high byte of the CRC and L the low byte.
        /// </summary>
        public static void CalculateCRC(byte[] buf, out int H, out int L)
        {
            // An empty buf leaves the start value, so H and L are both 0xFF; a null buf throws on
            // Length.
            int crc = 0xFFFF;
            for (int i = 0; i < buf.Length; i++)
            {
                // Only the low byte is mixed in, and the right shifts process each byte least
                // significant bit first.
                crc ^= buf[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x0001) != 0)
                    {
                        crc = (crc >> 1) ^ 0xA001;
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            H = (crc >> 8) & 0xFF;
            L = crc & 0xFF;
        }
    }
}
