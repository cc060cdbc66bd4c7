using System;
using System.IO;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Writes an unsigned 16-bit value high byte first, the register order Modbus uses.
	/// </summary>
	public class HostToDeviceUInt16Converter : HostToDeviceConverter, IHostToDeviceConverter
	{
        public HostToDeviceUInt16Converter(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public void Convert(ModbusItemValue modbusItem, ref System.IO.MemoryStream memStream)
        {
            // A value that fails conversion is logged and passed on to the caller as a
            // configuration error, so the write of that item fails.
            try
            {
                // Convert.ToUInt16 rounds fractional numbers and gives 0 for null. It throws
                // OverflowException outside 0 to 65535, e.g. for -1 or 70000.
                ushort value = System.Convert.ToUInt16(modbusItem.Value);
                // For example 0x1234 goes out as 0x12, 0x34.
                memStream.WriteByte((byte)(value >> 8));
                memStream.WriteByte((byte)(value & 0xff));
            }
            catch (Exception e)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception captured in HostToDeviceConverter", e);
                throw new SOLRELIO.Definitions.ConfigurationException(e.Message, e);
            }
        }
    }

}
