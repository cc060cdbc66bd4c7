namespace SOLRELIO.XTERS232
{
    using SOLRELIO.Common;
    using SOLRELIO.DataAccess;
    using SOLRELIO.Util;
    using System;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Used to build ODUW transaction messages
    /// </summary>
    internal class XTERS232WriteRequestFrameBuilder : FrameBuilderBase, IXTERS232WriteRequestFrameBuilder
    {
        public XTERS232WriteRequestFrameBuilder(IXTERS232DataSource dataSource) : base(dataSource)
        {
        }

        /// <summary>
        /// Method to build ODUW frame for single type item.
        /// </summary>
        /// <param name="item">item for which the frame should be built</param>
        /// <param name="address">Value of the address to be set in the whole frame. This overrides the value defined in item</param>
        /// <returns>Frame built based on details provided in item</returns>
        /// <exception cref="System.ArgumentNullException">Raised if the argument is null.</exception>
        public XTERS232Frame BuildFrame(XTERS232ItemValue item, int address)
        {
            Guard.ArgumentNotNull(item, "item");

            XTERS232Frame frame = new XTERS232Frame();
            try
            {
                // 0x57 marks a write request.
                frame.ReadWriteOperation = 0x57; //Byte WRITE

                int Byte_MSB;
                int Byte_LSB;
                Byte_MSB = item.Tag.Number;
                Byte_LSB = item.Tag.Number;

                frame.ObjMSB = (byte)(Byte_MSB >> 8);
                frame.ObjLSB = (byte)(Byte_LSB & 0xFF);


                // The payload has a fixed size of 132 bytes: a 4-byte big-endian address, then the
                // value bytes. DataLength is 134.
                frame.Data = new byte[132];
                frame.Data[0] = (byte)((address & 0xFF000000) / 0x1000000);
                frame.Data[1] = (byte)((address & 0x00FF0000) / 0x10000);
                frame.Data[2] = (byte)((address & 0x0000FF00) / 0x100);
                frame.Data[3] = (byte)(address & 0x000000FF);

                byte[] data = item.Value as byte[];
                for (int i = 0; i < data.Length; i++)
                {
                    frame.Data[4 + i] = data[i];
                }
                frame.DataLength = (byte)(frame.Data.Length + 2);

                return frame;
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Error while writing", ex);
                throw new SOLRELIO.Definitions.ConfigurationException("Error while writing", ex);
            }
            return frame;
        }

        /// <summary>
        /// Method to build ODUW frame for single type item.
        /// </summary>
        /// <param name="item">item for which the frame should be built</param>
        /// <returns>Frame built based on details provided in item</returns>
        /// <exception cref="System.ArgumentNullException">Raised if the argument is null.</exception>
        public XTERS232Frame BuildFrame(XTERS232ItemValue item)
        {
            Guard.ArgumentNotNull(item, "item");

            XTERS232Frame frame = new XTERS232Frame();
            try
            {
                #region "Item"

                frame.ReadWriteOperation = 0x57; //Byte WRITE

                int MSBNumber;
                int LSBNumber;
                MSBNumber = item.Tag.Number;
                LSBNumber = item.Tag.Number;

                // When the tag's first child is a byte item with a numeric Number, that number
                // replaces the tag number as the object number.
                if (item.Tag.Children != null && item.Tag.Children.Count > 0)
                {
                    ByteItemDefinition byteItem = item.Tag.Children[0] as ByteItemDefinition;
                    if (byteItem != null)
                    {
                        int parsedNumber;
                        Boolean bIsSucceed = int.TryParse(byteItem.Number, out parsedNumber);
                        if (bIsSucceed)
                        {
                            MSBNumber = parsedNumber;
                            LSBNumber = parsedNumber;
                        }
                    } 
                }



                frame.ObjMSB = (byte)(MSBNumber >> 8);
                frame.ObjLSB = (byte)(LSBNumber & 0xFF);
                // Byte arrays are sent as given. Other data types go through the host-to-device
                // converter for that type.
                if (item.Tag.DataType.Equals("ByteArray"))
                {
                    byte[] sByte = item.Value as byte[];
                    if(sByte.Length > 15 && sByte[6] == 0x54)
                    {
                        sByte[15] = 0;
                    }
                    
                    if (sByte.Length > 1)
                    {
                        frame.Data = sByte;
                        frame.DataLength = (byte)(sByte.Length + 2);
                    }
                }
                else
                {
                    IHostToDeviceConverter conv = _DataSource.GetHostToDeviceConvertor(item.Tag.DataType);
                    MemoryStream ms = new MemoryStream();
                    conv.Convert(item, ref ms);
                    frame.Data = ms.ToArray();
                    frame.DataLength = (byte)(frame.Data.Length + 2);
                }
                #endregion

                return frame;
            }
            catch (Exception ex)
            {
                // Errors are logged and passed on as a ConfigurationException, so a partly built
                // frame is never returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Error while writing", ex);
                throw new SOLRELIO.Definitions.ConfigurationException("Error while writing", ex);
            }
            return frame;
        }
    }
}
