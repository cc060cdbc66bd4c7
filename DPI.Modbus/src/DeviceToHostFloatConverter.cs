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
    /// Converts from Device To Host Float.
    /// </summary>
    public class DeviceToHostFloatConverter : DeviceToHostConverter, IDeviceToHostConverter, IDisposable
    {
        /// <summary>
        /// FloatByteOrder
        /// </summary>
        protected Int32 _FloatByteOrder;

        /// <summary>
        /// FloatByteOrders
        /// </summary>
        protected UInt32[] _FloatByteOrders;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceToHostFloatConverter"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DeviceToHostFloatConverter( IModbusDataSource dataSource )  
            : base( dataSource )
        {
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Initialize()
        {
            try
            {
                // Each entry gives, one byte at a time from the low end, the buffer slot for the
                // next incoming byte. 0x03020100 fills slots 0,1,2,3 in order and 0x00010203 fills
                // them reversed.
                this._FloatByteOrders = new UInt32[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };

                ModbusItem item = new ModbusItem(_DataSource.ModbusConfiguration.GetDataItemDefinition("FloatingPointByteOrderCode"));
                DiagnosticInfo diagnosticInfo = null;
                ModbusItemValueResult value = null;

                // The byte order code is read from the device once, at initialization.
                this._DataSource.Read(new OperationContext(), item, out value, out diagnosticInfo);

                // If the read fails, _FloatByteOrder stays at its default of 0, which selects the
                // first table entry.
                if (StatusCode.IsGood(value.StatusCode))
                {
                    if (value.Value != null)
                    {
                        IDeviceToHostConverter deviceToHostConvertor = this._DataSource.GetDeviceToHostConvertor(item.Tag.DeviceToHostConverter);

                        MemoryStream memoryStream = new MemoryStream(value.Value as byte[]);

                        deviceToHostConvertor.Convert(memoryStream, ref value);
                    }

                    // The code is used as an index into _FloatByteOrders, so only 0 to 3 are
                    // valid.
                    this._FloatByteOrder = System.Convert.ToInt32(value.Value);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException( Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        /// <summary>
        /// Converts the device value to host value.
        /// </summary>
        /// <param name="messageStream">The message stream.</param>
        /// <param name="dataItem">The data item.</param>
        public void Convert(MemoryStream messageStream, ref ModbusItemValueResult dataItem)
        {
            byte[] buffer = new byte[4];
            // Reads exactly four bytes and puts each one in the slot its order entry gives, then
            // decodes them as a single.
            UInt32 floatOrder = this._FloatByteOrders[this._FloatByteOrder];

            buffer[((int)floatOrder) & 0xff] = (byte)messageStream.ReadByte();
            buffer[((int)floatOrder >> 8) & 0xff] = (byte)messageStream.ReadByte();
            buffer[((int)floatOrder >> 16) & 0xff] = (byte)messageStream.ReadByte();
            // The top byte needs no mask because every entry keeps its high byte at 3 or less.
            buffer[((int)floatOrder >> 24)] = (byte)messageStream.ReadByte();

            dataItem.Value = (Single)BitConverter.ToSingle(buffer, 0);
        }

        /// <summary>
        /// Releases resources used by this device to host converter
        /// </summary>
        /// <param name="isDisposable">If true then dispose otherwise close</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                //Only remove managed resources if class is disposed
                this._FloatByteOrders = null;
            }
            this.Dispose();
        }
    }
}
