using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
#region Host to Device Float  Convertor
    /// <summary>
    /// Converts a host float value into device bytes using the device's float byte order
    /// </summary>
    public class HostToDeviceFloatConverter : HostToDeviceConverter,IHostToDeviceConverter 
    {
        /// <summary>
        /// Index of the float byte order reported by the device
        /// </summary>
        protected int _FloatByteOrder;
        /// <summary>
        /// Supported float byte orders
        /// </summary>
        protected uint[] _FloatByteOrders;
        /// <summary>
        /// Creates the converter for the given data source
        /// </summary>
        /// <param name="dataSource">The Modbus data source</param>
        public HostToDeviceFloatConverter(IModbusDataSource dataSource)
            : base (dataSource)
        {
        }
        /// <summary>
        /// Reads the floating point byte order code from the device
        /// </summary>
        public override void Initialize()
        {
            // Each entry packs four source byte indices, lowest byte first, selected by the code
            // read from the device. For example, 0x02030001 writes bytes 1, 0, 3, 2.
            _FloatByteOrders = new uint[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };
            try
            {

                ModbusItem item = new ModbusItem(_DataSource.ModbusConfiguration.GetDataItemDefinition("FloatingPointByteOrderCode"));
                DiagnosticInfo diagInfo;
                ModbusItemValueResult itemValue;
                _DataSource.Read(new OperationContext(), item, out itemValue, out diagInfo);
                // On a failed read _FloatByteOrder keeps its default 0, which selects the first
                // order.
                if (StatusCode.IsGood(diagInfo.StatusCode.Code))
                {
                    if (itemValue.Value != null)
                    {
                        // The raw register bytes are decoded with the item's own device-to-host
                        // converter before being used as an index.
                        IDeviceToHostConverter converter = _DataSource.GetDeviceToHostConvertor(item.Tag.DeviceToHostConverter);
                        var stream = new MemoryStream(itemValue.Value as byte[]);
                        converter.Convert(stream, ref itemValue);
                    }
                    // The value must be 0 to 3. A larger value makes Convert throw
                    // IndexOutOfRangeException, because no range check is done here.
                    _FloatByteOrder = System.Convert.ToInt32(itemValue.Value);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Unable to read FloatingPointByteOrderCode");
                }
            }
            catch(Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception Captured in IHosttoDeviceConverter", e);

            }
        }
        /// <summary>
        /// Writes the float value to the stream in the device byte order
        /// </summary>
        /// <param name="modbusItem">The item holding the value</param>
        /// <param name="memStream">The stream to write to</param>
        public  void Convert (ModbusItemValue  modbusItem, ref  MemoryStream memStream)
        {
            // BitConverter yields the host's byte order, which is little-endian on .NET Framework.
            // The order table indexes into this array.
            var value = BitConverter.GetBytes(System.Convert.ToSingle(modbusItem.Value));
            var order = _FloatByteOrders[_FloatByteOrder];

            // Emits the low byte of the packed order first. For order 0x03020100, the bytes go out
            // as value[0], value[1], value[2], value[3].
            memStream.WriteByte(value[order & 0x000000FF]);
            memStream.WriteByte(value[order >> 8 & 0x000000FF]);
            memStream.WriteByte(value[order >> 16 & 0x000000FF]);
            memStream.WriteByte(value[order >> 24 & 0x000000FF]);
        }
        protected override void  Dispose (bool isDisposable)
        {
            if (isDisposable)
            {
                _FloatByteOrders = null;
            }
        }



    }
#endregion
}
