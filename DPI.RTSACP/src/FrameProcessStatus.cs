/*
 * Outcome codes for frame processing. The values are implicit and start at zero in declaration
 * order.
 */
namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Frame Process status
    /// </summary>
    public enum FrameProcessStatus
    {
        None,
        More,
        NotEnoughData,
        Error,
        Completed,
        Failed,
        SlaveDeviceBusy,
        IllegalDataAddress
    }
}
