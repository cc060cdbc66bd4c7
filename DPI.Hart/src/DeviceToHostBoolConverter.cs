using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Any nonzero byte reads as true.
    /// </summary>
    public class DeviceToHostBoolConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        public DeviceToHostBoolConverter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        #region IDeviceToHostConverter Members

        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue dataItem)
        {
            // Consumes exactly one byte from the current position.
            int returnValue = messageStream.ReadByte();
            // A negative result means the stream was exhausted; it is logged, yet -1 still becomes
            // true.
            if (returnValue < 0)
            {
                Log.Error("Device return negative value for " + dataItem.HartCommandDefinition.Name + " coil value = " + returnValue.ToString());
            }
            // Zero is the only value read as false.
            dataItem.Value = returnValue != 0;
        }

        #endregion

        #region IDeviceToHostConverter Members


        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // Same rule as above, except that the log names the tag instead of the command
            // definition.
            int returnValue = messageStream.ReadByte();
            if (returnValue < 0)
            {
                Log.Error("Device return negative value for " + dataItem.Tag.Name + " coil value = " + returnValue.ToString());
            }
            dataItem.Value = returnValue != 0;
        }

        #endregion
    }
}
