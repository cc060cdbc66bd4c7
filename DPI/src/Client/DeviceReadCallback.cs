namespace SOLRELIO.Client
{
    /// <summary>
    /// Callback for a device read.
    /// </summary>
    public delegate void DeviceReadCallback(ReadResponse response);
}
