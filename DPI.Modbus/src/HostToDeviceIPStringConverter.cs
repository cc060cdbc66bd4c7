using System;
using System.Linq;
using System.IO;


namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Writes an IPv4 address as two registers, swapping the bytes within each.
    /// </summary>
    public class HostToDeviceIPStringConverter : HostToDeviceConverter, IHostToDeviceConverter
    {
        public HostToDeviceIPStringConverter(IModbusDataSource dataSource)
           : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            byte[] IP = new byte[4];

            // An empty value writes four zero bytes.
            if (!string.IsNullOrEmpty(modbusItem.Value.ToString()))
            {
                byte[] writeArray = modbusItem.Value.ToString().Split('.').Select(s => System.Convert.ToByte(s)).ToArray();

                if (writeArray != null && writeArray.Length == 4)
                {
                    IP[0] = writeArray[1];
                    IP[1] = writeArray[0];
                    IP[2] = writeArray[3];
                    IP[3] = writeArray[2];
                }
            }
            memStream.Write(IP, 0, 4);
        }
    }
}
