/*
 * Decodes the whole reply buffer as ASCII text. The two overloads differ only in how they handle
 * NUL characters.
 */
using System;
using System.Linq;
using System.Text;

namespace SOLRELIO.FF
{
    public class DeviceToHostStringConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostStringConverter(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref FFItemValue modbusItem)
        {
            byte[] returnValues = messageStream.ToArray();
            string value = ASCIIEncoding.ASCII.GetString(returnValues);
            // Here NULs are removed, so "AB\0\0" becomes "AB".
            modbusItem.Value = value.Replace("\0", string.Empty);
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverFFItemValueResult dataItem)
        {
            byte[] returnValues = messageStream.ToArray();
            string value = ASCIIEncoding.ASCII.GetString(returnValues);
            // Here NULs become spaces, so "AB\0\0" becomes "AB" followed by two spaces, which
            // keeps the string length.
            dataItem.Value = value.Replace("\0", " ");
        }

        #endregion
    }
}
