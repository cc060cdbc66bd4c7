using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using SOLRELIO.Util;


namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Compare dereferences Tag on both items, so neither item nor its Tag may be null. Odd lengths
    /// truncate: length 5 counts as 2 registers, ending at address + 2.
    /// </summary>
    public class ModbusAddressCompare:IComparer<ModbusItem>
    {
        /// <summary>
        /// Orders items by address, where Length is halved into registers; an item whose end
        /// touches the next start sorts before it. Items with the same start are ordered by end,
        /// and 0 is returned when both start and end are equal.
        /// </summary>
        public int Compare(ModbusItem x, ModbusItem y)
        {
            // For example, an item at address 10 with length 4 ends at 12.
            int xEnd = x.Tag.Address + (x.Tag.Length/2);
            if (x.Tag.Address != y.Tag.Address)
            {
                return x.Tag.Address < y.Tag.Address ? -1 : 1;
            }
            int yEnd = y.Tag.Address + (y.Tag.Length/2);
            if (xEnd < yEnd)
            {
                return -1;
            }
            return xEnd == yEnd ? 0 : 1;
        }
    }

    /// <summary>
    /// Selects a single bit of an indexed value through BitPosition.
    /// </summary>
    public class BitIndexCommandDefinition : ModbusCommandDefinition
    {
        [ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; }

        /// <summary>
        /// The read and write commands are set by name in the constructor, so every instance starts
        /// with the bitwise index commands.
        /// </summary>
        public BitIndexCommandDefinition()
        {
            ReadCommand = "BitwiseIndexReadCommand";
            WriteCommand = "BitwiseIndexWriteCommand";
        }
    }
}
