namespace SOLRELIO.Client
{
    /// <summary>
    /// Callback for a device write.
    /// </summary>
    public delegate void DeviceWriteCallback(WriteResponse response);
}
