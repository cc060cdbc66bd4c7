/*
 * Decodes a device reply into a Modbus-over-HART frame. Outside DTM mode the buffer is first
 * unpacked as a HART frame, its status byte checked and its first two data bytes dropped; in DTM
 * mode the buffer is read directly as a Modbus response. The remaining bytes are read as slave
 * address and function code, then either an exception code or a byte count followed by that many
 * data bytes. On a short buffer or a bad status an unfilled frame is returned instead of an
 * exception.
 */
namespace SOLRELIO.HART
{
    using System.IO;
    using SOLRELIO.Util;
    using HART;

    /// <summary>
    /// Represents a HART Modbus Response message parser.
    /// </summary>
    public class ModbusOverHartResponseMessageParser : IModbusOverHartMessageParser
    {
        /// <summary>
        /// Parses the buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>HART Modbus frame.</returns>
        public ModbusOverHartFrame Parse(byte[] buffer)
        {
            Guard.ArgumentNotNull(buffer, "buffer");
            byte[] data = null;

            var frame = new ModbusOverHartFrame();
            if (buffer == null || buffer.Length < 2)
            {
                Log.Error("HartCommand :: Unpack : Unable to unpack the data buffer. Response is Null.");
                return frame;
            }

            byte[] tempBuffer = null;
            if (!Common.CurrentApplicationType.ISDTM)
            {
                var hartFrame = new HartFrame();
                hartFrame.Unpack(buffer);
                data = (byte[])hartFrame.Data;
                // A missing or empty HART data field is handled the same way as a bad status.
                if (data == null || data.Length == 0 || !IsResponseStatusGood(data[0]))
                {
                    // Byte 8 of the raw buffer is only logged when the buffer is long enough to
                    // contain it.
                    if (buffer.Length > 8)
                    {
                        Log.WriteErrorMessage(string.Format(("Status Code : {0}, Classification : {1}, Description : {2}"), buffer[8], "Error", GetErrorMessage(buffer[8])));
                    }
                    else
                    {
                        Log.Error("Bad Response Code");
                    }
                    return frame;
                }
                // The first data byte is the status checked above; it and the byte after it are
                // removed before Modbus decoding.
                tempBuffer = new byte[data.Length - 2];

                System.Array.Copy(data, 2, tempBuffer, 0, data.Length - 2);
            }
            else
            {
                tempBuffer = buffer;
            }

            MemoryStream stream = new MemoryStream(tempBuffer);
            frame.SlaveAddress = (byte)stream.ReadByte();
            frame.FunctionCode = (byte)stream.ReadByte();
            // A set high bit in the function code is the Modbus exception flag, in which case the
            // next byte is the exception code and no data follows.
            if ((frame.FunctionCode & 0x80) == 0x80)
            {
                frame.ErrorCode = (byte)stream.ReadByte();
                frame.IsErrorFrame = true;
            }
            else
            {
                frame.DataCount = (byte)stream.ReadByte();
                frame.Data = new byte[frame.DataCount];
                // Stream.Read returns fewer bytes when the buffer runs short, leaving the rest of
                // Data as zeros.
                var length = stream.Read(frame.Data, 0, frame.DataCount);
            }

            return frame;
        }

        /// <summary>
        /// Check if the response status is good.
        /// </summary>
        /// <param name="response">Response.</param>
        /// <returns>True/False respectively.</returns>
        protected bool IsResponseStatusGood(byte response)
        {
            Guard.ArgumentNotNull(response, "response");
            bool isGood = false;
            // Only ERR_NONE and ERR_INVALID_SELECTION count as good, so a reply carrying the
            // invalid-selection code is still decoded.
            if (CommErrorCode.ERR_NONE == response || CommErrorCode.ERR_INVALID_SELECTION == response)
            {
                isGood = true;
            }

            return isGood;
        }

        /// <summary>
        /// Maps a command status code to a fixed description; codes with no case, such as 1 or 8,
        /// give Undefined.
        /// </summary>
        private string GetErrorMessage(uint code)
        {
            string text = string.Empty;
            switch (code)
            {
                case 0:
                    text = ("No Command-Specific Errors");
                    break;
                case 2:
                    text = ("Invalid Selection");
                    break;
                case 3:
                    text = ("Passed Parameter Too Large");
                    break;
                case 4:
                    text = ("Passed Parameter Too Small");
                    break;
                case 5:
                    text = ("Too Few Data Bytes Received");
                    break;
                case 6:
                    text = ("Field Device Specific Error");
                    break;
                case 7:
                    text = ("In Write Protect Mode");
                    break;
                case 9:
                    text = ("Internal Device Peripherals’ Communication Error ");
                    break;
                case 10:
                    text = ("Slave in Manual Mode");
                    break;
                case 0x10:
                    text = ("Access Restricted");
                    break;
                default:
                    text = ("Undefined");
                    break;
            }
            return text;
        }
    }
}
