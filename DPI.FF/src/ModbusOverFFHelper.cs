namespace SOLRELIO.FF
{
    /// <summary>
    /// Checksum helper of the Modbus-over-FF message builders.
    /// </summary>
    public static class ModbusOverFFHelper
    {
        /// <summary>
        /// CRC-16 of Modbus RTU (polynomial 0xA001 reflected, start value 0xFFFF) over count bytes
        /// from index. The two bytes of the result are swapped, so that the builders, which write
        /// the high byte first, put the low CRC byte first on the wire as Modbus RTU sends it.
        /// </summary>
        public static int ModbusComputeRTUCRC(byte[] buffer, int index, int count)
        {
            // The Modbus RTU CRC starts with all 16 bits set.
            int crc = 0xFFFF;
            // index + count must not go past the buffer end, or the indexing throws.
            for (int i = index; i < index + count; i++)
            {
                crc ^= buffer[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    // Shifts one bit per step, and applies the reflected polynomial when a 1 is
                    // shifted out.
                    crc = (crc & 0x0001) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
                }
            }
            // Example: a CRC of 0x1234 is returned as 0x3412.
            return ((crc & 0xFF) << 8) | ((crc >> 8) & 0xFF);
        }
    }
}
