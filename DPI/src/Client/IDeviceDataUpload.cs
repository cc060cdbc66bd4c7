namespace SOLRELIO.Client
{
    using SOLRELIO.Common;
    using SOLRELIO.Network;

    /// <summary>
    /// Writes data items to a device.
    /// </summary>
    public interface IDeviceDataUpload
    {
        /// <summary>
        /// Device the items are written to.
        /// </summary>
        IDevice Device { get; set; }

        /// <summary>
        /// Writes the items and returns per item results and diagnostics through the out values.
        /// </summary>
        StatusCode Write(UploadDownloadItemCollection itemsToWrite, out UploadDownloadResultItemCollection result, out DiagnosticInfoCollection diagnosticInfoCollection);
    }
}
