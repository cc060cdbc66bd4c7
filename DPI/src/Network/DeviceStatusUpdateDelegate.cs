namespace SOLRELIO.Network
{
    /// <summary>
    /// Delegate for updating device status.
    /// </summary>
    /// <param name="status">Status value.</param>
    public delegate void DeviceStatusUpdateDelegate(string status);
}
