using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using SOLRELIO.Util;


namespace SOLRELIO.Modbus
{
    public class ModbusAddressCompare:IComparer<ModbusItem>
    {
        /// <summary>
        /// Orders items by address, where Length is halved into registers; an item whose end
        /// touches the next start sorts before it. This never returns 0.
        /// </summary>
        public int Compare(ModbusItem x, ModbusItem y)
        {
            // For example, an item at address 10 with length 4 ends at 12.
            int addr1 = x.Tag.Address + (x.Tag.Length/2);
            if (addr1 == y.Tag.Address)
            {
                return -1;
            }
            if (addr1 < y.Tag.Address)
            {
                return -1;
            }
            return 1;
        }
    }

    /// <summary>
    /// Selects a single bit of an indexed value through BitPosition.
    /// </summary>
    public class BitIndexCommandDefinition : ModbusCommandDefinition
    {
        [ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; }

        public BitIndexCommandDefinition()
        {
            ReadCommand = "BitwiseIndexReadCommand";
            WriteCommand = "BitwiseIndexWriteCommand";
        }
    }
}
