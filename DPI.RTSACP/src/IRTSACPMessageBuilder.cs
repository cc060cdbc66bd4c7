/*
 * Builds raw message bytes from a frame, on its own or with read items or value-carrying items.
 */
namespace SOLRELIO.RTSACP
{
    public interface  IRTSACPMessageBuilder
    {
        byte[] BuildMessage(RTSACPFrame frame);
        byte[] BuildMessage(RTSACPFrame frame, RTSACPItemCollection collection);
        byte[] BuildMessage(RTSACPFrame frame, RTSACPItemValueCollection collection);
    }
}
