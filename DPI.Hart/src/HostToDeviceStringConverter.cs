using System;
using System.IO;
using System.Text;

namespace SOLRELIO.HART
{
    /// <summary>
    /// HostToDeviceStringConverter
    /// </summary>
    public class HostToDeviceStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public HostToDeviceStringConverter(IHartDataSource dataSource) 
            : base(dataSource)
		{
		}

        #region IHostToDeviceConverter Members

        /// <summary>
        /// String Convert
        /// </summary>
        /// <param name="hartItem">HartItemValue</param>
        public void Convert(HartItemValue hartItem,ref MemoryStream memStream)
        {
        }

        /// <summary>
        /// String Convert
        /// </summary>
        /// <param name="modbusOverHartItem">ModbusOverHARTItemValue</param>
        public void Convert(ModbusOverHartItemValue modbusOverHartItem,ref MemoryStream memStream)
        {
            // Characters outside ASCII become '?' in the output bytes.
            ASCIIEncoding ascii = new ASCIIEncoding();
            // A null Value gives an empty string, so only the zero padding up to Tag.Length is
            // written.
            byte[] eBytes = ascii.GetBytes(System.Convert.ToString(modbusOverHartItem.Value));

            // Strings with an odd length get a space after the last character, so the length is
            // even. Example: "ABC" becomes "ABC ".
            if (eBytes.Length % 2 != 0)
            {
                //The string to be written is not equal to 2bytes in length, pad with whitespace.
                byte[] tempBytes = new byte[eBytes.Length + 1];
                // Every slot starts as a space; the copy below overwrites all but the extra slot
                // at the end.
                for (int i = 0; i < tempBytes.Length; i++)
                    tempBytes[i] = System.Convert.ToByte(' ');
                // Copies all but the last character, then puts the last one back, so the space
                // lands at the end.
                Array.Copy(eBytes, tempBytes, eBytes.Length - 1);
                tempBytes[eBytes.Length - 1] = eBytes[eBytes.Length - 1];
                eBytes = tempBytes;
            }

            // Zero padding counts from the padded length: "ABC" with a Tag.Length of 6 becomes
            // "ABC " then 0x00 0x00. Values longer than Tag.Length are written whole, not cut.
            memStream.Write(eBytes, 0, eBytes.Length);

            //Padding value with zeros up to the Tag length to accommodate with format specification of command response body (elem6 of cmd12),as certain value is expected.
            if (eBytes.Length < modbusOverHartItem.Tag.Length)
                for (int i = eBytes.Length; i < modbusOverHartItem.Tag.Length; i++)
                    memStream.WriteByte((byte)0x00);
        }

        #endregion
    }
}
