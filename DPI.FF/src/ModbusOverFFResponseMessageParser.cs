namespace SOLRELIO.FF
{
    using System.IO;
    using SOLRELIO.Util;

    /// <summary>
    /// This class is responsible for parsing response message.
    /// </summary>
    public class ModbusOverFFResponseMessageParser : IModbusOverFFMessageParser
    {
        #region Public methods

        /// <summary>
        /// This method is responsible for parsing the message.
        /// </summary>
        /// <param name="buffer">byte array of message</param>
        /// <returns>Returns Modbus over FF frame.</returns>
        public ModbusOverFFFrame Parse(byte[] buffer)
        {
            Guard.ArgumentNotNull(buffer, "buffer");

            ModbusOverFFFrame oFrame = new ModbusOverFFFrame();
            MemoryStream oMemoryStream = new MemoryStream(buffer);

            // ReadByte returns -1 at the end of the stream, so a buffer that is too short yields
            // 0xFF in these fields.
            oFrame.SlaveAddress = (byte)oMemoryStream.ReadByte();
            oFrame.FunctionCode = (byte)oMemoryStream.ReadByte();

            // A set high bit in the function code marks a Modbus exception reply, which carries
            // one error code byte instead of a byte count and data.
            if ((oFrame.FunctionCode & 0x80) == 0x80)
            {
                oFrame.ErrorCode = (byte)oMemoryStream.ReadByte();
                oFrame.IsErrorFrame = true;
            }
            else
            {
                oFrame.DataCount = (byte)oMemoryStream.ReadByte();
                oFrame.Data = new byte[oFrame.DataCount];
                // If the buffer holds fewer bytes than DataCount, Read copies what is left and the
                // rest of Data stays zero.
                oMemoryStream.Read(oFrame.Data, 0, oFrame.DataCount);
            }

            return oFrame;
        }
        #endregion
    }
}
