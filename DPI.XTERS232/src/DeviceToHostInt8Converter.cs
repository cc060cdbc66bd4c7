using SOLRELIO.Common;
using System;
using System.IO;

namespace SOLRELIO.XTERS232
{
    /// <summary>XTERS232 device to host 8-bit unsigned converter. </summary>
    public class DeviceToHostInt8Converter : DeviceToHostConverter, IDeviceToHostConverter
    {
        /// <summary>Initializes a new instance of the
        /// <see cref="DeviceToHostInt8Converter"/> class.</summary>
        /// <param name="dataSource">Source for the data.</param>
        public DeviceToHostInt8Converter(IXTERS232DataSource dataSource) : base(dataSource)
        { }

        /// <summary>Converts the given value from device specific data type to host specific data type.</summary>
        /// <param name="messageStream">Stream containing the message.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref XTERS232ItemValueResult dataItem)
        {
            // Every byte of the stream is folded in big-endian order, e.g. bytes 01 02 give 0x0102
            // = 258. Only the last four bytes survive the shift, so longer replies overflow. An
            // empty stream yields 0.
            byte[] value = messageStream.ToArray();
            // The result is a signed int, so a four-byte reply whose first byte has its top bit
            // set comes out negative. For example, FF FF FF FE gives -2.
            int result = 0;
            foreach (byte t in value)
            {
                // Shifting before the OR makes each earlier byte the more significant one.
                result <<= 8;
                result |= t;
            }

            dataItem.Value = result;
        }
    }
}
