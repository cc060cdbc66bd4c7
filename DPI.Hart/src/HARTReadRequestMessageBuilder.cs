using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Builds a message of delimiter, address (1 byte short, 5 bytes long), command, data size and
    /// checksum. No data bytes are included.
    /// </summary>
    public class HARTReadRequestMessageBuilder : IHARTMessageBuilder
    {
        #region Public Methods

        /// <summary>
        /// This method will build the Hart Message.
        /// </summary>
        /// <param name="frame">The Hartframe.</param>
        /// <returns>BufferData in byte array..</returns>
        public byte[] BuildMessage(HartFrame frame)
        {
            // Throws for a null frame before any byte is written.
            Guard.ArgumentNotNull(frame, "frame");
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)frame.Delimiter);
            // The address goes high byte first: 5 bytes for a long frame, 1 for a short one.
            for (int shift = frame.IsLongAddress ? 32 : 0; shift >= 0; shift -= 8)
            {
                // The cast keeps the low 8 bits of each shifted value, so a short address sends
                // only the lowest byte of Address.
                ms.WriteByte((byte)(frame.Address >> shift));
            }
            ms.WriteByte(frame.Command);
            ms.WriteByte(frame.DataSize);
            // CheckSum is written as the frame holds it; this builder does not compute it.
            ms.WriteByte(frame.CheckSum);
            return ms.ToArray();
        }

        #endregion
    }
}
