/*
 * Writes the value's ASCII bytes and, when these are shorter than the tag length, also a 10-byte
 * packed form of its first 15 characters. Each group of three character values a, b, c becomes
 * a*1369 + b*37 + c (1369 is 37 squared), stored as two bytes in host order.
 */
using System;
using System.Text;
using System.IO;

namespace SOLRELIO.Modbus
{
	public class HostToDeviceKKSNumberConverter : HostToDeviceConverter, IHostToDeviceConverter
	{
        public HostToDeviceKKSNumberConverter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }

        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            byte[] completeEncodedSmartCode = new System.Text.ASCIIEncoding().GetBytes(System.Convert.ToString(modbusItem.Value));
            byte[] tempArray = new byte[15];
            memStream.Write(completeEncodedSmartCode, 0, completeEncodedSmartCode.Length);

            if (completeEncodedSmartCode.Length < modbusItem.Tag.Length)
            {
                for (int i = 0; i < tempArray.Length; i++)
                {
                    if (i < completeEncodedSmartCode.Length)
                    {
                        // Codes 47..57 subtract 47, so '0' (48) gives 1; other characters subtract
                        // 54, so 'A' (65) gives 11. Positions past the end of the text stay 0.
                        if (completeEncodedSmartCode[i] >= 47 && completeEncodedSmartCode[i] <= 57)
                        {
                            tempArray[i] = (byte)(completeEncodedSmartCode[i] - 47);
                        }
                        else
                        {
                            tempArray[i] = (byte)(completeEncodedSmartCode[i] - 54);
                        }
                    }
                }

                int j = 0;
                byte[] encToBytes = new byte[10];

                // KKSNumber have 15 characters
                for (int i = 0; i < encToBytes.Length; i += 2)
                {
                    // Example: "01A" gives 1*1369 + 2*37 + 11 = 1454.
                    ushort value = (ushort)((tempArray[j] * 1369) + (tempArray[j + 1] * 37) + (tempArray[j + 2]));
                    j = j + 3;
                    byte[] tempArr = System.BitConverter.GetBytes(value); encToBytes[i] = tempArr[0]; encToBytes[i + 1] = tempArr[1];
                }

                for (int i = 0; i < encToBytes.Length; i++)
                {
                    memStream.WriteByte(encToBytes[i]);
                }
            }
        }
    }
}
