namespace PRINENOR.Modbus
{
    /// <summary>
    /// Packet cipher of encrypted (ISENCRYPTED) serial and Bluetooth Modbus links, called by the
    /// channels of SOLRELIO.Modbus under the product namespace they import. The cipher itself is
    /// not in the code base, so packets pass unchanged: the link then carries plain Modbus RTU.
    /// </summary>
    public static class VAModbusBluetoothEncryption
    {
        /// <summary>
        /// Encrypts a request packet in place.
        /// </summary>
        /// <param name="packet">The packet.</param>
        public static void Encrypt_Packet(ref byte[] packet)
        {
        }

        /// <summary>
        /// Decrypts the received bytes from startIndex in place.
        /// </summary>
        /// <param name="buffer">The receive buffer.</param>
        /// <param name="startIndex">First byte to decrypt.</param>
        public static void Decrypt_Packet(ref byte[] buffer, int startIndex)
        {
        }
    }
}
