/*
 * Writes a value as the four bytes of a single-precision float into a stream, in one of four byte
 * orders picked by _FloatByteOrder. Initialize must run before either Convert overload, because it
 * builds the order table. The two overloads differ only in the item type they read. Dispose clears
 * the table, then the base releases the data source.
 */
using System;
using System.IO;
using System.Text;

namespace SOLRELIO.HART {
    public class HostToDeviceFloatConverter : HostToDeviceConverter, IHostToDeviceConverter, IDisposable {
        protected uint[] _FloatByteOrders = null;
        /// <summary>
        /// Index into _FloatByteOrders, so only 0 to 3 are valid.
        /// </summary>
        protected int _FloatByteOrder = 0;

        public HostToDeviceFloatConverter(IHartDataSource dataSource) : base(dataSource) {
        }
        public override void Initialize() {
            // Each entry packs four indices into BitConverter's bytes, lowest byte written first:
            // 0x00010203 writes bytes 3, 2, 1, 0 (reversed), while 0x03020100 keeps the order.
            _FloatByteOrders = new uint[] { 0x00010203, 0x02030001, 0x01000302, 0x03020100 };
        }
        public void Convert(HartItemValue hartItem, ref MemoryStream memStream) {
            var floatBytes = BitConverter.GetBytes(System.Convert.ToSingle(hartItem.Value));
            uint byteOrder = _FloatByteOrders[_FloatByteOrder];

            memStream.WriteByte(floatBytes[byteOrder & 0x000000ff]);
            memStream.WriteByte(floatBytes[byteOrder >> 8 & 0x000000ff]);
            memStream.WriteByte(floatBytes[byteOrder >> 16 & 0x000000ff]);
            memStream.WriteByte(floatBytes[byteOrder >> 24]);
        }
        public void Convert(ModbusOverHartItemValue modbusOverHartItem, ref MemoryStream memStream) {
            var floatBytes = BitConverter.GetBytes(System.Convert.ToSingle(modbusOverHartItem.Value));
            uint byteOrder = _FloatByteOrders[_FloatByteOrder];

            memStream.WriteByte(floatBytes[byteOrder & 0x000000ff]);
            memStream.WriteByte(floatBytes[byteOrder >> 8 & 0x000000ff]);
            memStream.WriteByte(floatBytes[byteOrder >> 16 & 0x000000ff]);
            memStream.WriteByte(floatBytes[byteOrder >> 24]);
        }
        protected override void Dispose(bool isDisposable) {
            if (isDisposable) {
                _FloatByteOrders = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
