using System;
using System.IO;
using System.Text;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host String.
    /// </summary>
    public class DeviceToHostSecTo24HrTimeConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostSecTo24HrTimeConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostSecTo24HrTimeConverter( IModbusDataSource dataSource )  
            : base( dataSource )
        {
        }

        /// <summary>
        /// Converts the device value to host value.
        /// </summary>
        /// <param name="messageStream">The message stream.</param>
        /// <param name="modbusItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult modbusItem)
        {
            byte[] bb = messageStream.ToArray();
            int hour = 0;
            string st = string.Empty;

            bool isValueConcadinated = true;
            // A two-byte value takes the branch below and is never checked for '/'.
            if(messageStream.Length != 2)
            {
                for (int i = 0; i < bb.Length; i++)
                {
                    if (bb[i].Equals(0x2F))
                    {
                        Array.Reverse(bb, 0, bb.Length);
                        st = Encoding.ASCII.GetString(bb);
                        isValueConcadinated = false;
                        break;
                    }
                }

                if (isValueConcadinated)
                {
                    try
                    {
                        // Bytes are plain binary, not BCD, read as byte 2:byte 1:byte 0. For
                        // example 5, 30, 9 gives "09:30:05".
                        hour = System.Convert.ToInt16(bb[2].ToString());

                        st = hour.ToString().PadLeft(2, '0')
                        + ":" + System.Convert.ToInt16(bb[1].ToString()).ToString().PadLeft(2, '0')
                        + ":" + System.Convert.ToInt16(bb[0].ToString()).ToString().PadLeft(2, '0');
                    }
                    catch
                    {
                        st = string.Empty;
                    }
                }
            }
            else
            {
                // A two-byte value holds only the second and third fields; the hour is set to zero.
                try
                {
                    hour = 0;
                    // For example 0x1E 0x05 gives "00:30:05".
                    st = hour.ToString().PadLeft(2, '0')
                    + ":" + System.Convert.ToInt16(bb[0].ToString()).ToString().PadLeft(2, '0')
                    + ":" + System.Convert.ToInt16(bb[1].ToString()).ToString().PadLeft(2, '0');
                }
                catch
                {
                    st = string.Empty;
                }
            }

            modbusItem.Value = st.ToString().Replace("\0", " ");
        }
    }
}
