/*
 * Builds a read request frame from a collection of items. The builder sorts the items by address,
 * classifies them with GetLocationType and fills Function, Quantity, Address, Data and the
 * encryption flag for that class. A single item uses its own configured location type. Several
 * items form a register block unless an address gap turns them into random registers. A location
 * type that none of the branches handles gives a frame with only Quantity set to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Util;

namespace SOLRELIO.RTSACP
{
    internal class RTSACPReadRequestFrameBuilder : FrameBuilderBase, IRTSACPReadRequestFrameBuilder, IDisposable
	{
        public RTSACPReadRequestFrameBuilder(IRTSACPDataSource dataSource)
            : base(dataSource)
        { }

        /// <summary>
        /// Guard rejects a null or empty collection.
        /// </summary>
        public RTSACPFrame BuildFrame(RTSACPItemCollection itemCollection, bool EncryptionStarted)
        {
            Guard.CollectionNotNullOrEmpty(itemCollection, "itemCollection");

            RTSACPFrame rtsAcpFrame = new RTSACPFrame();

			// Sorts the caller's collection in place, so item 0 holds the lowest address, which
			// becomes the frame's start address.
			itemCollection.Sort((x, y) => x.Tag.Address.CompareTo(y.Tag.Address));
            RTSACPItem rtsAcpItem = itemCollection[0];

            LocationType locationType = GetLocationType(itemCollection);

            rtsAcpFrame.Quantity = 0;

            if (locationType.Equals(LocationType.ReadVersion))
            {
                rtsAcpFrame.Function = 0;
                rtsAcpFrame.DataLength = 0;
            }
            else if (locationType.Equals(LocationType.GetCurrentUserLevel)) //Read Current User Level
            {
                // The user-level read is always marked encrypted, whatever EncryptionStarted says.
                rtsAcpFrame.Function = 07;
                rtsAcpFrame.DataLength = 0;
                rtsAcpFrame.IsEncryptionOn = true;
            }
			
			else if (locationType.Equals(LocationType.RegisterBlock))
            {
                rtsAcpFrame.Function = 01;

				// Several items request one register each. A single item requests Length / 2
				// registers, using integer division, so a Length of 8 or 9 gives 4.
				if (itemCollection.Count > 1)
				{
					rtsAcpFrame.Quantity = (short)(itemCollection.Count);
				}
				else
				{						
					rtsAcpFrame.Quantity = (short)(rtsAcpItem.Tag.Length / 2);
				}

                if (EncryptionStarted)
                {
                    rtsAcpFrame.IsEncryptionOn = true;
                }
                else
                {
                    rtsAcpFrame.IsEncryptionOn = false;
                }
                // The Int16 cast can make an address negative, but the shifts still produce the
                // right bytes. For example, address 0x0102 with quantity 3 gives Data 01 02 00 03.
                rtsAcpFrame.Address = (Int16)rtsAcpItem.Tag.Address;
                rtsAcpFrame.Data = new byte[4];
                rtsAcpFrame.Data[0] = (byte)(rtsAcpFrame.Address >> 8);
                rtsAcpFrame.Data[1] = (byte)((rtsAcpFrame.Address) & 0x00FF);
                rtsAcpFrame.Data[2] = (byte)(rtsAcpFrame.Quantity >> 8);
                rtsAcpFrame.Data[3] = (byte)((rtsAcpFrame.Quantity) & 0x00FF);
            }
            else if (locationType.Equals(LocationType.RandomRegisters))
            {
                // Data lists every address as a high byte followed by a low byte, and Quantity is
                // the item count. For example, addresses 5 and 9 give 00 05 00 09 with Quantity 2.
                rtsAcpFrame.Function = 0x03;
                rtsAcpFrame.Address = (Int16)((rtsAcpItem.Tag.Address) & 0xFFFF);
                if (EncryptionStarted)
                {
                    rtsAcpFrame.IsEncryptionOn = true;
                }
                else
                {
                    rtsAcpFrame.IsEncryptionOn = false;
                }

                rtsAcpFrame.Data = new byte[itemCollection.Count * 2];
				short dataIndex = 0;
				foreach (RTSACPItem item in itemCollection)
                {
					rtsAcpFrame.Data[dataIndex] = (byte)(item.Tag.Address >> 8);
					rtsAcpFrame.Data[dataIndex + 1] = (byte)((item.Tag.Address) & 0x00FF);
					dataIndex += 2;
				}
                rtsAcpFrame.Quantity = (Int16)(dataIndex / 2);
            }

			return rtsAcpFrame;
        }

        /// <summary>
        /// With several items, any gap larger than 1 means random registers. For example, 10, 11,
        /// 12 is a block, while 10, 12 is random, and duplicate addresses keep it a block. Several
        /// items never yield ReadVersion or GetCurrentUserLevel.
        /// </summary>
        private LocationType GetLocationType(RTSACPItemCollection itemCollection)
        {
            LocationType locationType = LocationType.RegisterBlock;
            if (itemCollection.Count == 1)
            {
                locationType = itemCollection[0].Tag.LocationType;
            }
            else
            {
                List<int> sortedItemAdresses = itemCollection.Select(item => item.Tag.Address).OrderBy(item => item).ToList();
                for (int iter = 1; iter < sortedItemAdresses.Count; ++iter)
                {
                    if ((sortedItemAdresses[iter] - sortedItemAdresses[iter - 1]) > 1)
                    {
                        locationType = LocationType.RandomRegisters;
                        break;
                    }
                }
            }
            return locationType;
        }
    }
}
