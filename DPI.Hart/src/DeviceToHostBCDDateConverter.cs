using System;
using System.Linq;
using System.Text;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Turns packed-decimal bytes into a month/day/year string, or passes through text already
    /// containing '/'.
    /// </summary>
    public class DeviceToHostBCDDateConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostBCDDateConverter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue modbusItem)
        {
            // ToArray copies the whole buffer, whatever the stream's current position.
            byte[] returnValues = messageStream.ToArray();
            int year = 0;
            string value = string.Empty;
            bool isBCDValueFromModbus = true;

            //check for alreday formatted date
            for (int i = 0; i < returnValues.Length; i++)
            {
                // A '/' byte means the device sent text; it is reversed whole before decoding as
                // ASCII.
                if (returnValues[i].Equals((byte)0x2F))
                {
                    // Reversing restores reading order: bytes spelling "4202/51/30" give
                    // "03/15/2024".
                    System.Array.Reverse(returnValues, 0, returnValues.Length);
                    value = System.Text.ASCIIEncoding.ASCII.GetString(returnValues);
                    isBCDValueFromModbus = false;
                    break;
                }
            }
            if (isBCDValueFromModbus)
            {
                try
                {
                    // Each byte's hex digits are read as decimal: 0x24 gives 24, so year 2024.
                    // Needs at least three bytes.
                    year = System.Convert.ToInt16(returnValues[2].ToString("X")) + 2000;

                    // Byte 0 is the month and byte 1 the day, with no zero padding: 0x03,0x15,0x24
                    // gives "3/15/2024".
                    value = (System.Convert.ToInt16(returnValues[0].ToString("X"))).ToString() + "/" + (System.Convert.ToInt16(returnValues[1].ToString("X"))).ToString() + "/" + year.ToString();
                }
                catch
                {
                    // Fewer than three bytes or non-decimal nibbles such as 0x1A yield an empty
                    // string.
                    value = string.Empty;
                }
            }

            // Embedded NUL characters become spaces, so the length is kept.
            modbusItem.Value = value.ToString().Replace("\0", " ");
        }
        /// <summary>
        /// Same conversion for a register value read over Modbus-over-HART.
        /// </summary>
        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // The value is converted into a scratch value and copied, so both overloads share one
            // decoding.
            HartItemValue hostValue = new HartItemValue();
            Convert(messageStream, ref hostValue);
            dataItem.Value = hostValue.Value;
        }

        #endregion
    }
}
