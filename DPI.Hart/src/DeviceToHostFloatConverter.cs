using System;
using System.IO;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Reads four bytes as a single-precision float, placing them per the selected word/byte order.
    /// </summary>
    public class DeviceToHostFloatConverter : DeviceToHostConverter , IDeviceToHostConverter, IDisposable
    {
        // the transmit/receive world is big endian... PLC world may be the opposite...

        protected int _FloatByteOrder;
        /// <summary>
        /// Set by Initialize and cleared by Dispose, so Convert throws NullReferenceException
        /// before the first or after the second.
        /// </summary>
        protected UInt32[] _FloatByteOrders;

        public DeviceToHostFloatConverter(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        public override void Initialize()
        {
            // Each entry packs four target indexes, low byte for the first byte read. 0x02030001
            // sends bytes 0,1,2,3 to slots 1,0,3,2.
            _FloatByteOrders = new UInt32[] { 0x00010203, //normal
                                              0x02030001, //swap f & t, b & h
                                              0x01000302, //swap b & h, traditional modbus
                                              0x03020100 }; //Swap f & t
        }

        /// <summary>
        /// With order 0 the first byte read goes to slot 3, reversing wire order for BitConverter.
        /// 0x03020100 keeps bytes as read, and 0x01000302 sends them to slots 2,3,0,1.
        /// </summary>
        public void Convert(System.IO.MemoryStream messageStream, ref HartItemValue dataItem)
        {
            // assumes that the data array's length is 4 (sizeof (float))
            byte[] dataBytes = new byte[4];
            // _FloatByteOrder must index this table (0-3); Initialize must run before Convert or
            // the table is null.
            UInt32 bigEndian = _FloatByteOrders[_FloatByteOrder];

            // Exactly four bytes are consumed from the current stream position.
            dataBytes[bigEndian & 0x000000FF] = (byte)messageStream.ReadByte();
            dataBytes[(bigEndian >> 8) & 0x000000FF] = (byte)messageStream.ReadByte();
            dataBytes[(bigEndian >> 16) & 0x000000FF] = (byte)messageStream.ReadByte();
            // The top byte needs no mask, since shifting a UInt32 right by 24 leaves only 8 bits.
            dataBytes[bigEndian >> 24] = (byte)messageStream.ReadByte();

            // With order 0, bytes 0x3F,0x80,0x00,0x00 give 1.0f on a little-endian host.
            dataItem.Value = BitConverter.ToSingle(dataBytes, 0);
        }

        public void Convert(System.IO.MemoryStream messageStream, ref ModbusOverHartItemValueResult dataItem)
        {
            // assumes that the data array's length is 4 (sizeof (float))
            byte[] dataBytes = new byte[4];
            // _FloatByteOrder stays 0, the first entry, unless something sets it.
            UInt32 bigEndian = _FloatByteOrders[_FloatByteOrder];

            dataBytes[bigEndian & 0x000000FF] = (byte)messageStream.ReadByte();
            dataBytes[(bigEndian >> 8) & 0x000000FF] = (byte)messageStream.ReadByte();
            dataBytes[(bigEndian >> 16) & 0x000000FF] = (byte)messageStream.ReadByte();
            dataBytes[bigEndian >> 24] = (byte)messageStream.ReadByte();

            dataItem.Value = BitConverter.ToSingle(dataBytes, 0);
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                _FloatByteOrders = null;
            }

            base.Dispose(isDisposable);
        }
    }
}
