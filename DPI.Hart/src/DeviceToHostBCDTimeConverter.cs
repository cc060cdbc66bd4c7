using System;
using System.Linq;
using System.Text;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Turns packed-decimal bytes into hh:mm:ss, or passes through text already containing '/'.
    /// </summary>
    public class DeviceToHostBCDTimeConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostBCDTimeConverter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue modbusItem)
        {
            // Copies the whole buffer, whatever the stream position.
            byte[] returnValues = messageStream.ToArray();
            int hour = 0;
            string value = string.Empty;
            bool isBCDValueFromModbus = true;

            //check for already formatted value
            for (int i = 0; i < returnValues.Length; i++)
            {
                // Only '/' marks text, so a string such as "09:15:30" with no '/' is decoded as
                // packed digits.
                if (returnValues[i].Equals((byte)0x2F))
                {
                    // The whole array is reversed before ASCII decoding, as in the date converter.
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
                    // Byte 0 is hours, byte 2 minutes, byte 1 seconds; 0x09,0x30,0x15 gives
                    // 09:15:30.
                    hour = System.Convert.ToInt16(returnValues[0].ToString("X"));

                    // There is no range check: 0x25 in byte 0 gives hour 25.
                    value = hour.ToString().PadLeft(2, '0') + ":" + (System.Convert.ToInt16(returnValues[2].ToString("X"))).ToString().PadLeft(2, '0') + ":" + (System.Convert.ToInt16(returnValues[1].ToString("X"))).ToString().PadLeft(2, '0');
                }
                catch
                {
                    // Short input or non-decimal nibbles leave the value empty.
                    value = string.Empty;
                }
            }

            // NUL characters become spaces, so the length is kept.
            modbusItem.Value = value.ToString().Replace("\0", " ");
        }

        /// <summary>
        /// Same conversion for a register value read over Modbus-over-HART.
        /// </summary>
        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // Shares the decoding above through a scratch value.
            HartItemValue hostValue = new HartItemValue();
            Convert(messageStream, ref hostValue);
            dataItem.Value = hostValue.Value;
        }

        #endregion
    }
}
