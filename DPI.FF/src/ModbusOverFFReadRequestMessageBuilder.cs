namespace SOLRELIO.FF
{
    using System.IO;
    using SOLRELIO.Common;
    using SOLRELIO.Util;

    /// <summary>
    /// This class is responsible for building read request message.
    /// </summary>
    public class ModbusOverFFReadRequestMessageBuilder : IModbusOverFFMessageBuilder
    {
        #region Public methods

        /// <summary>
        /// This method is responsible for building message from the message frame.
        /// </summary>
        /// <param name="frame">Frame for message to be built onto.</param>
        /// <param name="deviceIdentity">Device identity of the targeted device.</param>
        /// <param name="ffDataSOurce">FieldBus datasource.</param>
        /// <returns>Returns message as byte array</returns>
        public byte[] BuildMessage(ModbusOverFFFrame frame, DeviceIdentity deviceIdentity, FFDataSource ffDataSOurce)
        {
            Guard.ArgumentNotNull(frame, "frame");

            FFFrame oFFFrame = new FFFrame();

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

            // Every read request goes to the same slot, with the Modbus bytes below carried as
            // that parameter's data.
            oFFFrame.Index = slot;
            MemoryStream oMemoryStream = new MemoryStream();
            int slaveAddress;
            // The server address comes from the device identity, not from frame.SlaveAddress. If
            // it does not parse as an int, no address byte is written and every following byte
            // moves up by one. The byte cast keeps only the low 8 bits, so 300 becomes 44.
            if (int.TryParse(deviceIdentity.ModbusSlaveAddress.ToString(), out slaveAddress))
            {
                oMemoryStream.WriteByte((byte)slaveAddress);
            }

            // Example: function 3, address 0x1234 and quantity 4 give 03 12 34 00 04 after the
            // address byte.
            oMemoryStream.WriteByte(frame.FunctionCode);
            oMemoryStream.WriteByte((byte)(frame.Address >> 8)); 
            oMemoryStream.WriteByte((byte)(frame.Address & 0xFF));
            oMemoryStream.WriteByte((byte)(frame.Quantity >> 8));
            oMemoryStream.WriteByte((byte)(frame.Quantity & 0xFF));

            // The CRC covers every byte written so far, so it must be computed after the last
            // request byte and before the CRC itself is appended.
            int modbusCrc = ModbusOverFFHelper.ModbusComputeRTUCRC(oMemoryStream.ToArray(), 0, (int)oMemoryStream.Length);
            modbusCrc = modbusCrc & 0xFFFF;

            // The CRC goes out high byte first. The masking above keeps 16 bits, so these two
            // bytes hold the whole value.
            oMemoryStream.WriteByte((byte)(modbusCrc >> 8));
            oMemoryStream.WriteByte((byte)(modbusCrc & 0xFF));

            oFFFrame.Data = oMemoryStream.ToArray();
            
            return oFFFrame.Pack();
        }
        #endregion
    }
}
