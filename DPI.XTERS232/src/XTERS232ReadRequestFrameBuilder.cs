using SOLRELIO.DataAccess;
using SOLRELIO.Util;
using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Used to build ODUR transaction messages
    /// </summary>
    internal class XTERS232ReadRequestFrameBuilder : FrameBuilderBase, IXTERS232ReadRequestFrameBuilder
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataSource">Datasource that owns this builder</param>
        public XTERS232ReadRequestFrameBuilder(IXTERS232DataSource dataSource) : base(dataSource)
        {
        }

        /// <summary>
        /// Method to build ODUR frame for single type item.
        /// </summary>
        /// <param name="item">Item for which the frame should be built</param>
        /// <returns>Frame built based on details provided in item</returns>
        /// <exception cref="System.ArgumentNullException">Raised if the argument is null.</exception>
        public XTERS232Frame BuildFrame(XTERS232Item item)
        {
            Guard.ArgumentNotNull(item, "item");
            XTERS232ItemCollection collection = new XTERS232ItemCollection();
            collection.Add(item);
            return BuildFrame(collection);
        }

        /// <summary>
        /// Method to build ODUR frame for multi type item.
        /// </summary>
        /// <param name="itemCollection">itemCollection for which the frame should be built</param>
        /// <returns>Frame built based on details provided in item</returns>
        /// <remarks>Currently method supports only one item in itemCollection, will be enhanced later to support multi type transaction</remarks>
        /// <exception cref="System.ArgumentNullException">Raised if the argument is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">Raised if collection is don't have any item.</exception>
        public XTERS232Frame BuildFrame(XTERS232ItemCollection itemCollection)
        {
            // Throws on a null or empty collection; only the first item is used.
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");

            XTERS232Frame frame = new XTERS232Frame();
            #region "Item"
            XTERS232Item item;

            item = itemCollection[0];

            // 0x52 marks a read request.
            frame.ReadWriteOperation = 0x52; //ASCII ODUR+1
            // The 16-bit object number is split, e.g. 0x1234 gives MSB 0x12 and LSB 0x34.
            frame.ObjMSB = (byte)(item.Tag.Number >> 8);
            frame.ObjLSB = (byte)(item.Tag.Number & 0xFF);

            // Length 2 covers only the two object bytes; this request has no payload.
            frame.DataLength = (byte)(2);
            #endregion

            return frame;
        }

        /// <summary>
        /// Method to build ODUR frame for an end of line object.
        /// </summary>
        /// <param name="ObjectNumber">Number of the object for which the frame should be built</param>
        /// <returns>Frame built based on the object number</returns>
        public XTERS232Frame BuildEOLFrame(int ObjectNumber)
        {


            XTERS232Frame frame = new XTERS232Frame();
            #region "Item"


            frame.ReadWriteOperation = 0x52; //ASCII ODUR+1
            frame.ObjMSB = (byte)(ObjectNumber >> 8);
            frame.ObjLSB = (byte)(ObjectNumber & 0xFF);

            frame.DataLength = (byte)(2);
            #endregion

            return frame;
        }

        /// <summary>
        /// Method to build ODUR frame for single type item.
        /// </summary>
        /// <param name="item">Item for which the frame should be built</param>
        /// <param name="address">Value of the address to be set in the whole frame. This overrides the value defined in item</param>
        /// <returns>Frame built based on details provided in item</returns>
        /// <exception cref="System.ArgumentNullException">Raised if the argument is null.</exception>
        public XTERS232Frame BuildFrame(XTERS232Item item, int address)
        {
            Guard.ArgumentNotNull(item, "item");

            XTERS232Frame frame = new XTERS232Frame();

            #region "Item"

            frame.ReadWriteOperation = 0x52; //Byte READ
            frame.ObjMSB = (byte)(item.Tag.Number >> 8);
            frame.ObjLSB = (byte)(item.Tag.Number & 0xFF);

            // The address is sent big-endian in 4 bytes, e.g. 0x00010203 gives 00 01 02 03. The
            // length is then 4 + 2 = 6.
            frame.Data = new byte[4];
            frame.Data[0] = (byte)((address & 0xFF000000) / 0x1000000);
            frame.Data[1] = (byte)((address & 0x00FF0000) / 0x10000);
            frame.Data[2] = (byte)((address & 0x0000FF00) / 0x100);
            frame.Data[3] = (byte)(address & 0x000000FF);
            frame.DataLength = (byte)(frame.Data.Length + 2);
            #endregion

            return frame;
        }
    }
}
