/*
 * Serializes a frame into a read request with the same six-byte header as the write builder. It
 * appends the Data payload only when isFirmwareRead is true, then a checksum over all preceding
 * bytes and the end byte. A plain read is therefore eight bytes: six header bytes, the checksum
 * and ETX.
 */
using System.IO;
using SOLRELIO.Definitions;
using SOLRELIO.Util;
using System.Linq;

namespace SOLRELIO.XTERS232
{
    public class XTERS232ReadRequestMessageBuilder : IXTERS232MessageBuilder
    {
        #region Implementation of IXTERS232MessageBuilder

        public byte[] BuildMessage( XTERS232Frame frame, bool isFirmwareRead)
        {
            Guard.ArgumentNotNull(frame, "frame");
            var XTERS232Message = new MemoryStream();
            XTERS232Message.WriteByte(frame.STX);
            XTERS232Message.WriteByte(frame.ConstantZero);
            XTERS232Message.WriteByte(frame.ReadWriteOperation);
            XTERS232Message.WriteByte(frame.DataLength);
            XTERS232Message.WriteByte(frame.ObjMSB);
            XTERS232Message.WriteByte(frame.ObjLSB);

            // Only this branch reads Data, so a plain read never touches the frame's payload.
            if (isFirmwareRead)
            {
                XTERS232Message.Write(frame.Data, 0, frame.Data.Length);
            }

            var computedCRC = XTERS232Helper.XTERS232ComputeCRC(XTERS232Message.ToArray(), 0, (int)XTERS232Message.Length);
            XTERS232Message.WriteByte(computedCRC);
            XTERS232Message.WriteByte(frame.ETX);
            return XTERS232Message.ToArray();
        }
        #endregion
    }
}
