using System;
using System.IO;
using System.Text;

namespace SOLRELIO.FF
{
    /// <summary>
    /// HostToDeviceStringConverter
    /// </summary>
    public class HostToDeviceStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceStringConverter(IFFDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// String Convert
        /// </summary>
        /// <param name="ffItem">FFItemValue</param>
        public void Convert(FFItemValue ffItem,ref MemoryStream memStream)
        {
        }

        /// <summary>
        /// String Convert
        /// </summary>
        /// <param name="modbusOverFFItem">ModbusOverFFItemValue</param>
        public void Convert(ModbusOverFFItemValue modbusOverFFItem,ref MemoryStream memStream)
        {
            // ASCIIEncoding writes one byte per character and replaces non-ASCII characters with
            // '?'.
            ASCIIEncoding ascii = new ASCIIEncoding();
            // A null value becomes an empty string through Convert.ToString(object). Nothing but
            // zero padding is then written.
            byte[] eBytes = ascii.GetBytes(System.Convert.ToString(modbusOverFFItem.Value));

            // Strings with an odd length get a space after the last character, so the length is
            // even. Example: "ABC" becomes "ABC ".
            if (eBytes.Length % 2 != 0)
            {
                //The string to be written is not equal to 2bytes in length, pad with whitespace.
                byte[] tempBytes = new byte[eBytes.Length + 1];
                // Every slot is filled with a space first, so the extra last slot is still a space
                // after the copy.
                for (int i = 0; i < tempBytes.Length; i++)
                    tempBytes[i] = System.Convert.ToByte(' ');
                // Copies all but the last character, then puts the last one back, so the space
                // lands at the end.
                Array.Copy(eBytes, tempBytes, eBytes.Length - 1);
                tempBytes[eBytes.Length - 1] = eBytes[eBytes.Length - 1];
                eBytes = tempBytes;
            }

            // Example: "ABC" goes out as "ABC ", and with a Tag length of 8 four zero bytes
            // follow.
            memStream.Write(eBytes, 0, eBytes.Length);

            //Padding value with zeros up to the Tag length to accommodate with format specification of command response body (elem6 of cmd12),as certain value is expected.
            if (eBytes.Length < modbusOverFFItem.Tag.Length)
                for (int i = eBytes.Length; i < modbusOverFFItem.Tag.Length; i++)
                    memStream.WriteByte((byte)0x00);
        }

        #endregion
    }
}
