namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// Five-byte HART long address: manufacturer ID, device type and the 3-byte device ID.
    /// </summary>
    public class LongAddress
    {
        /// <summary>
        /// deviceId is stored as passed in, so later changes to that array show through DeviceID.
        /// Its length is not checked.
        /// </summary>
        public LongAddress(byte manufacturerId, byte deviceType, byte[] deviceId)
        {
            ManufacturerID = manufacturerId;
            DeviceType = deviceType;
            DeviceID = deviceId;
        }

        public byte ManufacturerID { get; private set; }

        public byte DeviceType { get; private set; }

        public byte[] DeviceID { get; private set; }
    }
}
