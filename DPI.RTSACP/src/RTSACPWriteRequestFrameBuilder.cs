/*
 * Maps item values to RTSACPFrame write request frames. The single-item BuildFrame picks the frame
 * layout from the tag: firmware download frames by FWLocationType first, then reset, session and
 * register writes by LocationType. Register values are converted to device bytes with the data
 * source's host-to-device converter and placed after a big-endian register address. The collection
 * overload sends one item through the single-item path and packs two or more into one frame of
 * address/value pairs.
 */
using System;
using System.IO;
using System.Linq;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Builds write request message frames to transmit.
    /// </summary>
    /// <seealso cref="SOLRELIO.RTSACP.FrameBuilderBase" />
    class RTSACPWriteRequestFrameBuilder : FrameBuilderBase, IRTSACPWriteRequestFrameBuilder
    {

        public RTSACPWriteRequestFrameBuilder(IRTSACPDataSource dataSource) :
            base(dataSource)
        {
        }


        /// <summary>
        /// Maps one item to a single request frame, chosen by the tag's firmware location type
        /// first and then its location type. Any exception is logged and passed on as a
        /// ConfigurationException, so callers never get a partly filled frame.
        /// </summary>
        public RTSACPFrame BuildFrame(RTSACPItemValue item)
        {
            Guard.ArgumentNotNull(item, "item");
            // The frame starts with RTSACPFrame defaults; a tag matching none of the branches
            // yields that default frame, with only IsWriteCommand possibly set below.
            RTSACPFrame frame = new RTSACPFrame();

            try
            {

                #region FirmwareUpdateFrames

                // FWLocationType is checked before LocationType, so a firmware tag never reaches
                // the later branches. Each firmware branch sends Value unchanged, unencrypted, to
                // slave address 0xA5, and the branches differ only in Function; a Value that is
                // not a byte[] leaves Data null instead of throwing.
                if (item.Tag.FWLocationType == FWLocationType.DisplayBootloaderInformation)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x01; //Write
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.LogikBootloaderInformation)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x41; //Write Logik
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.BusBootloaderInformation)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x61; //Write Bus
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.DisplayWriteApplication)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x02; //Write
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.LogikWriteApplication)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x42; //Write Logik
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.BusWriteApplication)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x62; //Write Bus
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.DisplayApplicationInformation)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x0F; //Write
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.LogikApplicationInformation)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x4F; //Write Logik
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.BusApplicationInformation)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x6F; //Write Bus
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.DisplayStartApplication)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x04; //Write
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.DisplayLogikStartApplication)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x44; //Write Logik
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.FWLocationType == FWLocationType.DisplayLogikBusStartApplication)
                {
                    frame.SlaveAddress = 0xA5;
                    frame.IsEncryptionOn = false;
                    frame.IsFirmwareDownloadFrame = true;
                    frame.Function = 0x64; //Write Bus
                    frame.Data = item.Value as byte[];
                }

                #endregion

                else if (item.Tag.LocationType == LocationType.ResetMCU)
                {
                    // ResetMCU, SetCurrentUserLevel and ChangePassword frames also pass Value as
                    // raw bytes, with a fixed DataCount that does not depend on the data length.
                    frame.IsEncryptionOn = true;
                    frame.Function = 0x05; //Write Display
                    frame.DataCount = 0x02;
                    frame.Data = item.Value as byte[];
                }

                #region Sender Requests

                else if (item.Tag.LocationType == LocationType.InitializeEncryption)
                {
                    // Unlike the neighbouring requests, this one leaves IsEncryptionOn at the
                    // frame's default.
                    frame.Function = 0x06;
                    frame.DataCount = 0x20;
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.LocationType == LocationType.SetCurrentUserLevel)
                {
                    frame.IsEncryptionOn = true;
                    frame.Function = 0x08;
                    frame.DataCount = 0x06;
                    frame.Data = item.Value as byte[];
                }
                else if (item.Tag.LocationType == LocationType.ChangePassword)
                {
                    frame.IsEncryptionOn = true;
                    frame.Function = 0x09;
                    frame.DataCount = 0x06;
                    frame.Data = item.Value as byte[];
                }

                #endregion

                else if (item.Tag.LocationType == LocationType.MultiRegisterWrite)
                {
                    // Multi-register writes are encrypted and use Function 0x02; the tag's own
                    // Length, not the converted size, decides how many value bytes are sent.
                    frame.IsEncryptionOn = true;
                    frame.Function = 0x02;//Write Host

                    // The converter writes the device form of the value into the stream; it is
                    // then copied into a buffer sized by the tag length, so a shorter conversion
                    // is zero padded. A longer one makes Array.Copy throw, which the catch passes on.
                    IHostToDeviceConverter deviceConverter = _DataSource.GetHostToDeviceConvertor(item.Tag.DataType);
                    // A fresh stream is used per item; ToArray returns only the bytes the
                    // converter wrote.
                    System.IO.MemoryStream temValueStream = new System.IO.MemoryStream();
                    deviceConverter.Convert(item, ref temValueStream);
                    byte[] itemValue = new byte[item.Tag.Length];
                    Array.Copy(temValueStream.ToArray(), 0, itemValue, 0, temValueStream.Length);

                    // DataCount counts 16-bit words: the value's words plus one for the address.
                    // E.g. Tag.Length 6 gives DataCount 4 and 8 data bytes, with the address in
                    // bytes 0-1 and the six value bytes after it.
                    frame.DataCount = (byte)((itemValue.Length / 2) + 1);
                    frame.Data = new byte[frame.DataCount * 2];
                    // The address is written high byte first, e.g. 0x1234 gives 0x12 then 0x34;
                    // bits above the low 16 are dropped by the byte casts.
                    frame.Data[0] = (byte)((Int32)item.Tag.Address >> 8);
                    frame.Data[1] = (byte)((Int32)item.Tag.Address & 0x00FF);

                    for (int i = 2; i < frame.DataCount * 2; i++)
                    {
                        frame.Data[i] = itemValue[i - 2];
                    }

                }
                else if (item.Tag.LocationType == LocationType.RandomRegisters)
                {
                    // Random register writes are encrypted and use Function 0x04, the same
                    // function the collection overload uses for several registers.
                    frame.IsEncryptionOn = true;
                    frame.Function = 0x04; //Write Display

                    IHostToDeviceConverter deviceConverter = _DataSource.GetHostToDeviceConvertor(item.Tag.DataType);
                    System.IO.MemoryStream temValueStream = new System.IO.MemoryStream();
                    deviceConverter.Convert(item, ref temValueStream);
                    // A random register write carries exactly one 16-bit register. A conversion
                    // longer than 2 bytes throws in Array.Copy and is passed on.
                    byte[] itemValue = new byte[2];
                    // A one-byte conversion leaves the second value byte zero.
                    Array.Copy(temValueStream.ToArray(), 0, itemValue, 0, temValueStream.Length);

                    // Fixed layout: address high byte, address low byte, then the two converted
                    // value bytes.
                    frame.DataCount = 2;
                    frame.Data = new byte[4];
                    frame.Data[0] = (byte)((Int32)item.Tag.Address >> 8);
                    frame.Data[1] = (byte)((Int32)item.Tag.Address & 0x00FF);
                    frame.Data[2] = itemValue[0];
                    frame.Data[3] = itemValue[1];
                }

                // Applies after whichever branch ran, firmware ones included; the string
                // comparison is case-sensitive.
                if (item.Tag.Type != null && item.Tag.Type.Equals("WriteCommand"))
                {
                    frame.IsWriteCommand = true;
                }


            }
            catch (System.Exception ex)
            {
                Log.ErrorException(
                    System.Threading.Thread.CurrentThread.ManagedThreadId, 
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name, "Error while writing", ex);
                throw new SOLRELIO.Definitions.ConfigurationException("Error while writing", ex);
            }

            return frame;
        }

        /// <summary>
        /// A collection of exactly one item takes the single-item path and its location-type rules;
        /// larger collections ignore each tag's location type and send every item as a Function
        /// 0x04 address/value pair.
        /// </summary>
        public RTSACPFrame BuildFrame(RTSACPItemValueCollection itemCollection)
        {
            if (itemCollection.Count == (int)1)
            {
                return this.BuildFrame(itemCollection.FirstOrDefault());
            }

            // Runs only after the single-item check, so an empty collection is rejected here while
            // a one-item collection never reaches it.
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");

            RTSACPFrame frame = new RTSACPFrame();
            RTSACPItem item = itemCollection.FirstOrDefault();
            // Quantity stays 0; the size of the write is carried only in DataCount.
            frame.Quantity = 0;
            frame.IsEncryptionOn = true;

            RTSACPCommandDefinition commandDef = new RTSACPCommandDefinition();

            try
            {
                frame.Function = 0x04; //Write Display
                // Each item takes four bytes: address high, address low and two value bytes; e.g.
                // 3 items give 12 data bytes and DataCount 6.
                frame.Data = new byte[itemCollection.Count * 4];

                int x, y;
                int k = 0;

                y = 0;
                foreach (RTSACPItemValue inputItem in itemCollection)
                {
                    y++;
                    // The loop body runs exactly once per item, since x starts and ends at y; k
                    // then advances by 4, so each item fills its own four-byte slot.
                    for (x = y; x <= y; x++)
                    {
                        frame.Data[k] = (byte)((Int32)inputItem.Tag.Address >> 8);
                        frame.Data[k + 1] = (byte)((Int32)inputItem.Tag.Address & 0x00FF);

                        #region Write Value

                        commandDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(inputItem.Tag.Name);

                            IHostToDeviceConverter deviceConv = _DataSource.GetHostToDeviceConvertor(inputItem.Tag.DataType);
                            System.IO.MemoryStream temValueStream = new System.IO.MemoryStream();
                            deviceConv.Convert(inputItem, ref temValueStream);

                            // Each value must convert to at most 2 bytes: a longer conversion
                            // makes Array.Copy throw, and a shorter one leaves the remaining byte
                            // zero.
                            byte[] itemValue = new byte[2];
                            Array.Copy(temValueStream.ToArray(), 0, itemValue, 0, temValueStream.Length);

                            frame.Data[k + 2] = (byte)itemValue[0];
                            frame.Data[k + 3] = (byte)itemValue[1];

                        #endregion
                    }
                    k += 4;
                }
                frame.DataCount = (byte)(itemCollection.Count * 2);
            }
            catch (Exception e)
            {
                Log.ErrorException(
                    System.Threading.Thread.CurrentThread.ManagedThreadId, 
                    System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
                // The exception is rethrown unchanged, unlike the single-item overload, which
                // wraps failures in ConfigurationException.
                throw;
            }

            return frame;
        }

    }
}
