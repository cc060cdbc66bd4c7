using System;
using System.IO;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Converts from Device To Host Bool.
    /// </summary>
    public class DeviceToHostBoolConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostBoolConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostBoolConverter( IModbusDataSource dataSource )  
            : base( dataSource )
        {
        }

        /// <summary>
        /// Converts the device value to host value.
        /// </summary>
        /// <param name="messageStream">The message stream.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            // Only the first byte is used; any nonzero value counts as true.
            int readData = messageStream.ReadByte();

            // ReadByte gives -1 at end of stream; that is logged and, being nonzero, still reads
            // as true.
            if (readData < 0)
            {
                Log.Error( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Device return negative value for " + dataItem.Tag.Name + " coil value = " + readData.ToString());
            }

            // For example 0x01 or 0xFF gives true and 0x00 gives false.
            dataItem.Value = readData != 0;
        }
    }
}
