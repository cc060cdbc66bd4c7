namespace SOLRELIO.FF
{
    using SOLRELIO.Common;
    using SOLRELIO.Util;

    /// <summary>
    /// This class is responsible for building modbus over FF read request frame.
    /// </summary>
    internal class ModbusOverFFReadRequestFrameBuilder : FrameBuilderBase, IModbusOverFFReadRequestFrameBuilder
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusOverFFReadRequestFrameBuilder"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public ModbusOverFFReadRequestFrameBuilder(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// This method is responsible for building the read request frame for modbus over FF.
        /// </summary>
        /// <param name="address">Device address</param>
        /// <param name="item">ModbusOverFFItem containing TagSignal and SOLRELIOTimestamp</param>
        /// <returns>Returns ModbusOverFFFrame</returns>
        public ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItem item)
        {
            // Wrapping the single item in a one-element collection lets both overloads share the
            // same frame logic.
            Guard.ArgumentNotNull(item, "item");

            ModbusOverFFItemCollection itemCollection = new ModbusOverFFItemCollection();
            itemCollection.Add(item);

            return BuildFrame(address, itemCollection);
        }

        /// <summary>
        /// This method is responsible for building the read request frame for modbus over FF.
        /// </summary>
        /// <param name="address">Device address</param>
        /// <param name="itemCollection">Collection of ModbusOverFFItems each containing TagSignal and SOLRELIOTimestamp</param>
        /// <returns>Returns ModbusOverFFFrame</returns>
        public ModbusOverFFFrame BuildFrame(int address, ModbusOverFFItemCollection itemCollection)
        {
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");

            ModbusOverFFFrame oFFFrame = new ModbusOverFFFrame();
            // Only the first item sets the function code and start address. Later items add only
            // their register counts, so the collection must describe one location type in
            // contiguous registers starting at the first item's address.
            ModbusOverFFItem item = itemCollection[0];
            oFFFrame.Quantity = 0;
            oFFFrame.SlaveAddress = (byte)address;
            oFFFrame.FunctionCode = _LocationReadFunctionCodeMap[item.Tag.LocationType];

            // Only the low 16 bits are kept. Addresses above 0x7FFF become negative shorts but
            // keep their bit pattern for the hi/lo split when the message is built.
            oFFFrame.Address = (short)(item.Tag.Address & 0xFFFF);

            foreach (ModbusOverFFItem mboffItem in itemCollection)
            {
                // If tag has odd length we need to add one byte which is padded in front.
                // To do this we divide total byte length by 2 giving one number and then check if there is any
                // remainder.
                // If there is remainder we will add 1 byte giving a total registers(each 2 bytes long)
                // that can contain this tag.
                // If there is no remainder we already have enough register count.
                short registerCount = (short)((mboffItem.Tag.Length / 2) + (mboffItem.Tag.Length % 2));

                // Example: tags of 3 and 4 bytes give (1 + 1) + (2 + 0) = 4 registers.
                oFFFrame.Quantity += registerCount;
            }

            return oFFFrame;
        }

        #endregion
    }
}
