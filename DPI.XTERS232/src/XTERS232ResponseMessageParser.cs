/*
 * Turns a received byte buffer into an XTERS232Frame. The header is read in a fixed order: STX, a
 * zero byte, the operation, the data length and the object MSB and LSB. Then DataLength minus 2
 * data bytes follow, because the length counts the two object bytes. For example, a DataLength of
 * 6 gives 4 data bytes.
 */
namespace SOLRELIO.XTERS232
{
    using SOLRELIO.DataAccess;
    using SOLRELIO.Util;
    using System.IO;
    public class XTERS232ResponseMessageParser : IXTERS232MessageParser
    {

        /// <summary>
        /// Parses the specified message.
        /// </summary>
        /// <param name="buffer">The message.</param>
        public XTERS232Frame Parse(byte[] buffer)
        {
            Guard.ArgumentNotNull(buffer, "buffer");
            XTERS232Frame Frame = new XTERS232Frame();
            MemoryStream respFrame = new MemoryStream(buffer);
            // MemoryStream.ReadByte returns -1 at the end of the stream, so a short buffer makes
            // these header fields 0xFF instead of throwing.
            Frame.STX = (byte)respFrame.ReadByte();
            Frame.ConstantZero = (byte)respFrame.ReadByte();
            Frame.ReadWriteOperation = (byte)respFrame.ReadByte();
            Frame.DataLength = (byte)respFrame.ReadByte();
            Frame.ObjMSB = (byte)respFrame.ReadByte();
            Frame.ObjLSB = (byte)respFrame.ReadByte();
            // A length below 2 would give a negative data array size, so it is rejected here.
            if (Frame.DataLength < 2)
            {
                throw new InvalidDataException("Invalid data length in response frame");
            }
            Frame.Data = new byte[Frame.DataLength - 2];
            // If the buffer ends early, Read copies fewer bytes and the rest of Data stays zero.
            respFrame.Read(Frame.Data, 0, Frame.DataLength - 2);
            // ToArray returns the whole buffer no matter where the stream position is, so the full
            // received frame is kept.
            Frame.ResponseDataFrame = respFrame.ToArray();
            return Frame;
        }

    }
}
