/*
 * Turns received byte buffers into frames, or extracts data bytes for a location type byte.
 */
namespace SOLRELIO.RTSACP
{
    public interface IRTSACPMessageParser
    {
        RTSACPFrame ParseMessageFrame(byte[] buffer);
        byte[] ParseMessageData(byte[] buffer,byte locationType);
        RTSACPFrame ParseFWMessageFrame(byte[] buffer);
    }
}
