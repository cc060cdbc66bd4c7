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
    public class DeviceToHostStringConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostStringConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostStringConverter( IModbusDataSource dataSource )  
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
            // The whole buffer is decoded as ASCII no matter where the stream is positioned, and
            // NULs become spaces so fixed-width fields keep their length.
            byte[] bb = messageStream.ToArray();
            string st = Encoding.ASCII.GetString(bb);
            modbusItem.Value = st.Replace("\0"," ");
        }
    }

    /// <summary>
    /// Converts from Device To String date.
    /// </summary>
    public class DeviceToHostBCDDateConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostBCDDateConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostBCDDateConverter( IModbusDataSource dataSource )  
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
            // A buffer containing '/' is treated as text that is already formatted, stored
            // reversed, and is flipped back before decoding.
            byte[] bb = messageStream.ToArray();
            int year = 0;
            string st = string.Empty; 

            bool isValueConcadinated = true;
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
                    // Each BCD byte's hex text is read as decimal, so 0x24 gives 24, with byte 0
                    // and byte 1 as the first two fields and byte 2 as the year after 2000. For
                    // example 0x15 0x08 0x24 gives "15/8/2024".
                    year = System.Convert.ToInt16(bb[2].ToString("X")) + 2000;

                    st = System.Convert.ToInt16(bb[0].ToString("X")).ToString()
                    + "/" + System.Convert.ToInt16(bb[1].ToString("X")).ToString()
                    + "/" + year.ToString();
                }
                catch
                {
                    // A short buffer or a nibble above 9 yields an empty string instead of
                    // throwing.
                    st = string.Empty;
                }
            }

            modbusItem.Value = st.ToString().Replace("\0", " ");
        }
    }

    /// <summary>
    /// Converts from Device To String Time.
    /// </summary>
    public class DeviceToHostBCDTimeConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostBCDTimeConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostBCDTimeConverter( IModbusDataSource dataSource )  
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
            // A buffer containing ':' is treated as reversed ready-made text, the same way the
            // date converter handles '/'.
            byte[] bb = messageStream.ToArray();
            int hour = 0;
            string st = string.Empty;    
                         
            bool isValueConcadinated = true;
			
            
            for (int i = 0; i < bb.Length; i++)
            {
                if (bb[i].Equals(0x3A))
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
                    // BCD fields are read from byte 0, byte 3 and byte 2, each padded to two
                    // digits. For example 0x09, x, 0x05, 0x30 gives "09:30:05", and byte 1 is
                    // ignored.
                    hour = System.Convert.ToInt16(bb[0].ToString("X"));

                    st = hour.ToString().PadLeft(2, '0')
                        + ":" + System.Convert.ToInt16(bb[3].ToString("X")).ToString().PadLeft(2, '0')
                        + ":" + System.Convert.ToInt16(bb[2].ToString("X")).ToString().PadLeft(2, '0');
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
