using System.IO;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Builds the same 5-byte layout as the read builder, with no data bytes.
    /// </summary>
    public class HARTWriteRequestMessageBuilder : IHARTMessageBuilder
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
            // Only the lowest address byte is written.
            ms.WriteByte((byte)frame.Address);
            ms.WriteByte(frame.Command);
            ms.WriteByte(frame.DataSize);
            ms.WriteByte(frame.CheckSum);
            return ms.ToArray();
        }

        #endregion
    }
}
