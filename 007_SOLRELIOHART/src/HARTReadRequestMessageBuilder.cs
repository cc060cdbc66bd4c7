using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Builds a 5-byte message: delimiter, the low byte of the address, command, data size and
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
            Guard.ArgumentNotNull(frame, "frame");
            MemoryStream ms = new MemoryStream();
            ms.WriteByte((byte)frame.Delimiter);
            // Only the lowest byte of the address is written, which fits the short-frame form
            // only.
            ms.WriteByte((byte)frame.Address);
            ms.WriteByte(frame.Command);
            ms.WriteByte(frame.DataSize);
            ms.WriteByte(frame.CheckSum);
            return ms.ToArray();
        }

        #endregion
    }
}
