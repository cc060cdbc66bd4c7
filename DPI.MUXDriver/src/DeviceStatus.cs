namespace SOLRELIO.MUXDriver
{
    /// <summary>
    /// HART response codes (first status byte of a reply) that drive the delayed-response handling.
    /// </summary>
    public enum DeviceStatus : byte
    {
        /// <summary>
        /// The device is busy; the request is to be sent again.
        /// </summary>
        Busy = 0x20,
        /// <summary>
        /// The device has started a delayed response; the request is to be sent again until the
        /// answer is ready (the channel checks the later "running" code 0x22 itself).
        /// </summary>
        DelayedResponseRunning = 0x21,
        /// <summary>
        /// The delayed response was lost; asking again won't bring it.
        /// </summary>
        DelayedResponseDead = 0x23
    }
}
