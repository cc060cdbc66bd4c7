/*
 * Declares a device reader whose Read takes the items to fetch and returns a status code, with
 * item results and diagnostics passed back through out parameters.
 */
namespace SOLRELIO.Client
{
    using SOLRELIO.Common;
    using SOLRELIO.Network;

    /// <summary>
    /// Reads data items from a device.
    /// </summary>
    public interface IDeviceDataDownload
    {
        IDevice Device { get; set; }

        StatusCode Read(UploadDownloadItemCollection itemsToRead, out UploadDownloadResultItemCollection result, out DiagnosticInfoCollection diagnosticInfoCollection);

        int GetTotalItemToCollect();
    }
}
