/*
 * Turns one or more Modbus-over-HART items into a single Modbus read request frame. The function
 * code and start address come from the first item's tag, and the register count is summed over
 * every item, so the items are read as one contiguous block starting at that address. The
 * single-item overload wraps its item in a collection and hands it to the collection overload.
 */
namespace SOLRELIO.HART
{
    using SOLRELIO.Util;
    internal class ModbusOverHartReadRequestFrameBuilder : FrameBuilderBase, IModbusOverHartReadRequestFrameBuilder
    {
        #region Constructors and Destructors

        public ModbusOverHartReadRequestFrameBuilder(IHartDataSource dataSource) 
            : base(dataSource)
        {
        }

        #endregion

        /// <summary>
        /// Builds the frame.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="item">The item.</param>
        /// <returns>HART Modbus frame.</returns>
        public ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItem item)
        {
            Guard.ArgumentNotNull(item, "item");
            var items = new ModbusOverHartItemCollection();
            items.Add(item);
            return BuildFrame(address, items);
        }

        /// <summary>
        /// Builds the frame.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="itemCollection">The item collection.</param>
        /// <returns>HART Modbus frame.</returns>
        public ModbusOverHartFrame BuildFrame(int address, ModbusOverHartItemCollection itemCollection)
        {
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");
            var modbusFrame = new ModbusOverHartFrame();
            var first = itemCollection[0];
            modbusFrame.Quantity = 0;
            modbusFrame.SlaveAddress = (byte)address;
            modbusFrame.FunctionCode = _LocationReadFunctionCodeMap[first.Tag.LocationType];
            // Only the low 16 bits of the tag address are kept; for example 0x10010 becomes
            // 0x0010.
            modbusFrame.Address = (short)(first.Tag.Address & 0xffff);

            foreach (ModbusOverHartItem item in itemCollection)
            {
                // Each tag's Length is halved and rounded up to a register count, so Length 3 adds
                // 2 and Length 1 adds 1.
                modbusFrame.Quantity = (short)(modbusFrame.Quantity + ((item.Tag.Length + 1) / 2));
            }

            return modbusFrame;
        }
    }
}
