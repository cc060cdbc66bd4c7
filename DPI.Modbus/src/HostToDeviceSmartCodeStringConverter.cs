using System;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Converts a code string into six 16-bit words, each packing three base-36 digits, with the
	/// two bytes of each word swapped before writing.
	/// </summary>
	public class HostToDeviceSmartCodeStringConverter : HostToDeviceConverter, IHostToDeviceConverter
	{
        public HostToDeviceSmartCodeStringConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        /// <summary>
        /// A null value throws NullReferenceException on ToString before anything is written.
        /// </summary>
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
			// Return the SmartCode encoded bytes[6] to "write" thru ModbusMasterDriver
			byte[] r_byteData = GetSmartCode(modbusItem.Value.ToString());

			// Reverse "byte[1] of each word" to combine with "byte[0] of next word"/"byte[0] of 1st word" 
			// All the above to comply with modbus protocol
			byte[] w_byteData = new byte[r_byteData.Length]; int j = 0;
			for (int i = 0; i <= r_byteData.Length - 2; i = i + 2) // -2 to insure array does not go out of bounds
			{
				// Swaps the bytes within each word: the little-endian pair from GetSmartCode goes
				// out high byte first, so 0x1234 held as 34 12 is written 12 34.
				w_byteData[j] = r_byteData[i + 1]; w_byteData[j + 1] = r_byteData[i]; j = j + 2;
			}
			memStream.Write(w_byteData, 0, w_byteData.Length);

			// Pads with zero bytes up to the tag length, so the write always fills the registers
			// the tag covers.
			if (w_byteData.Length < modbusItem.Tag.Length)
            {
				// A tag of twelve bytes or fewer gets no padding, and all twelve bytes still go
				// out.
				for (int j1 = w_byteData.Length; j1 < modbusItem.Tag.Length; j1++)
                {
                    memStream.WriteByte((byte)0);
                }
            }

		}
		/// <summary>
		/// SmartCode WordByte Exchange SC334A4108
		/// </summary>
		/// <param name="userEntry">Enter the Number</param>
		/// <returns>returns in Byte Array</returns>
		private byte[] GetSmartCode(string userEntry){
			// Left-padding to 18 characters gives exactly six groups of three for the loop below.
			userEntry = userEntry.PadLeft(18,'0'); // Sc total is 18 bytes, identify value is "0"

			//withpadded one zero for each 3 bytes - 6 iterations in total
			string converterSmartData = string.Empty;
			// An entry longer than 18 characters is not cut, but only its first 18 are read. For
			// "ABCDEFGHIJKLMNOPQR" the result is "PQRMNOJKLGHIDEFABC".
			for (int i = 0; i < 6; i++)
			{
				// Each group of three is prepended, so the last group of the entry ends up first.
				converterSmartData = userEntry.Substring(0, 3) + converterSmartData;
				userEntry = userEntry.Substring(3);
			}
			// Convert each ASCII smartcode back to its real value 0-9
			byte[] convertToBytes = System.Text.Encoding.ASCII.GetBytes(converterSmartData.ToUpper());
			byte[] getRealBytes = new byte[18];
			for (int i = 0; i < getRealBytes.Length; i++)
			{
				if (i < convertToBytes.Length)
				{
					// Digits map to 0-9 and letters (upper-cased above) to 10-35, e.g. 'A' 65 - 55
					// = 10.
					if (convertToBytes[i] >= 48 && convertToBytes[i] <= 57)
					{
						getRealBytes[i] = (byte)(convertToBytes[i] - 48);
					}
					else
					{
						// Characters other than digits and letters wrap as bytes, e.g. '-' gives
						// 45 - 55 = 246, outside the base-36 range.
						getRealBytes[i] = (byte)(convertToBytes[i] - 55);
					}
				}
			}

			// [0]*1296 + [1]*36 + [2]
			byte[] byteData = new byte[12];
			int k = 0;
			// The largest valid word, 35*1296 + 35*36 + 35 = 46655, fits in a ushort.
			for (int i = 0; i < byteData.Length; i = i + 2)
			{
				// Three base-36 digits form one word: "1Z0" gives 1*1296 + 35*36 + 0 = 2556.
				ushort value = (ushort)((getRealBytes[k] * 1296) + (getRealBytes[k + 1] * 36) + (getRealBytes[k + 2]));
				k = k + 3;
				// BitConverter gives the host byte order, little-endian on .NET Framework, low
				// byte first.
				var array = BitConverter.GetBytes(value); 
				byteData[i] = array[0]; byteData[i + 1] = array[1];}
			return byteData;

		}
	}

}
