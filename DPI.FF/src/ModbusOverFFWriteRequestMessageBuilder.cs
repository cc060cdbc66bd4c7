namespace SOLRELIO.FF
{
    using System.IO;
    using SOLRELIO.Common;

    /// <summary>
    /// This class is responsible for building write request message
    /// </summary>
    public class ModbusOverFFWriteRequestMessageBuilder : IModbusOverFFMessageBuilder
    {
        #region Public methods

        /// <summary>
        /// This method is responsible for building message from the message frame.
        /// </summary>
        /// <param name="frame">Frame for message to be built onto.</param>
        /// <param name="deviceIdentity">Device identity</param>
        /// <param name="ffDataSOurce">FieldBus datasource</param>
        /// <returns>Returns message as byte array</returns>
        public byte[] BuildMessage(ModbusOverFFFrame frame, DeviceIdentity deviceIdentity, FFDataSource ffDataSOurce)
        {
            FFFrame oFFFrame = new FFFrame();

            // ***NOTE: The order of the bytes we put in the opFrame is important.***

            // From FF_Modicon362 - section 7.2
            ////   Modbus Message, Server address
            ////   Modbus Message, Function Code
            ////   Num Elements, F_LONG
            ////   Slot Address, F_LONG
            ////   Reg# Start Index, F_LONG
            ////   Reg# Stop Index, F_LONG
            ////   Modbus Parameters Needed, F_USIGN8
            ////   Modbus Parameters, F_FBITS 

            // From "SeriCon Manual" - section "Message Bytes"
            ////   Byte#   Data Type   Description
            ////   ------------------------------------------------------
            ////   1       F_USIGN8    SERVER ADDRESS for Modbus
            ////   2       F_USIGN8    FUNCTION CODE for Modbus
            ////   3-6     F_LONG      NUMBER of ELEMENTS or BITS in the Message
            ////   7-8     F_WORD      MODBUS REGISTER or COIL starting address (hi,lo)
            ////   9-10    F_WORD      MODBUS REGISTER ending address (hi,lo)
            ////   11      F_USIGN8    MODBUS PARAMETER BYTE COUNT
            ////   12-n    F_FBITS     MODBUS DATA BIT STRING

            // Slot = 0x0510 = 1296 in decimal
            ushort slot = 0x0510;

            oFFFrame.Index = slot;

            MemoryStream oMemoryStream = new MemoryStream();

            // Unlike the read request, the server address is taken from the frame, so the frame
            // builder must have set it.
            oMemoryStream.WriteByte(frame.SlaveAddress);
            oMemoryStream.WriteByte(frame.FunctionCode);
            oMemoryStream.WriteByte((byte)(frame.Address >> 8));
            oMemoryStream.WriteByte((byte)(frame.Address & 0xFF));

            // Function codes 5 and 6 are the Modbus single writes, whose value bytes follow the
            // address with no count. Codes 15 and 16 are the multiple writes, which add a quantity
            // and a byte count before the data.
            switch (frame.FunctionCode)
            {
                case 5:
                case 6:
                    // There is no count byte here, so the length of Data alone sets the length of
                    // the message.
                    oMemoryStream.Write(frame.Data, 0, frame.Data.Length);
                    break;

                case 15:
                case 16:
                    oMemoryStream.WriteByte((byte)(frame.Quantity >> 8));
                    oMemoryStream.WriteByte((byte)(frame.Quantity & 0xFF));
                    // Example: writing 2 registers gives 00 02 04 followed by four data bytes.
                    oMemoryStream.WriteByte((byte)frame.Data.Length);
                    oMemoryStream.Write(frame.Data, 0, frame.Data.Length);
                    break;

                default:
                    // An unsupported code is still given a CRC and packed, with only the address
                    // and function bytes ahead of it.
                    Log.Error(string.Format("Modbus function {0} code not implemented", frame.FunctionCode));
                    break;
            }

            // The CRC covers every byte written so far, so the function-specific bytes must all be
            // written before it.
            int modbusCrc = ModbusOverFFHelper.ModbusComputeRTUCRC(oMemoryStream.ToArray(), 0, (int)oMemoryStream.Length);
            modbusCrc = modbusCrc & 0xFFFF;

            // The CRC is written high byte first, in the same order as in the read request.
            oMemoryStream.WriteByte((byte)(modbusCrc >> 8));
            oMemoryStream.WriteByte((byte)(modbusCrc & 0xFF));

            oFFFrame.Data = oMemoryStream.ToArray();

            return oFFFrame.Pack();
        }
        #endregion
    }
}
