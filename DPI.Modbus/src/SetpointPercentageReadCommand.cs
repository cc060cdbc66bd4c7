/*
 * Assembles one composite integer from the bit fields of a definition, converts it to a host value
 * and, for two items picked by name, maps raw codes onto states 0 to 7. The bit arrays of all
 * BitItemDefinitions are laid end to end in definition order, packed into bytes, byte-reversed
 * when longer than one byte and handed to the definition's device-to-host converter. For
 * "VA_SetPointPort" the state number itself becomes the value; for "VA_SetPointPercentage" the
 * state becomes a percentage in steps of 12.5. Any other item keeps the converted value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System.Collections;


namespace SOLRELIO.Modbus
{
    public class SetpointPercentageReadCommand : CompositeIntegerReadCommand
    {

        #region Constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="dataSource">Data source instance</param>
        public SetpointPercentageReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        { }
        #endregion

        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // The result starts Good, stamped with local time and with quality left unspecified;
            // only a missing bit array turns it Bad.
            ItemValueResult result = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,//Data contract doesn't accept date to be one byte as it requires four bytes (failed to send results due to 365 DATE -> 2016-1-1)
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = SOLRELIO.Common.StatusCode.Good.Code
            };

            // The total bit count sizes both the bool buffer and, through GetBytesCount, the byte
            // buffer.
            int bitsCount = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            byte[] compositeData = new byte[GetBytesCount(bitsCount)];
            int index = 0;
            bool[] bla = new bool[bitsCount];

            // Offsets assume each BitArray holds exactly Size bits: definitions of sizes 4 and 8
            // occupy bool positions 0 to 3 and 4 to 11.
            foreach (BitItemDefinition bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
            {
                BitArray currArr = bitItemDef.Data as BitArray;
                // If any bit item has no BitArray data, the item is logged and returned Bad with
                // no value, and bits already copied are discarded.
                if (currArr != null)
                {
                    currArr.CopyTo(bla, index);
                    index += bitItemDef.Size;
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId,
                        String.Concat(MethodBase.GetCurrentMethod().DeclaringType.Namespace, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name),
                        String.Format("SetpointPercentageReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    result.StatusCode = StatusCodes.Bad;
                    return result;
                }
            }

            BitArray compositeBitArray = new BitArray(bla);

            // BitArray.CopyTo packs bit 0 into the least significant bit of byte 0, so in a
            // two-byte buffer 12 bits fill byte 0 and the low four bits of byte 1.
            compositeBitArray.CopyTo(compositeData, 0);

            if (compositeData.Length > 1)
            {
                // Reversing puts the byte holding the last bits first; a single byte needs no
                // reversal.
                compositeData = compositeData.Reverse().ToArray();
            }

            // Conversion goes through the inherited GetHostValue with the definition's converter
            // name; both mappings below are skipped when it yields null.
            result.Value = GetHostValue(compositeData, compositeIntDataItemDef.DeviceToHostConverter);

            // Each listed raw code collapses to one state from 0 to 7, e.g. 80 maps to 2 and 285
            // to 7; any code not listed, including values between the groups, falls to state 0.
            if (compositeIntDataItemDef.Name.Equals("VA_SetPointPort") && (result.Value != null))
            {
                ushort port = Convert.ToUInt16(result.Value);
                switch (port)
                {
                    case (ushort)0:
                    case (ushort)8:
                    case (ushort)325:
                    case (ushort)326:
                    case (ushort)327:
                    case (ushort)328:
                    case (ushort)329:
                        port = 0;
                        break;
                    case (ushort)1:
                    case (ushort)39:
                    case (ushort)40:
                    case (ushort)41:
                    case (ushort)42:
                        port = 1;
                        break;
                    case (ushort)2:
                    case (ushort)79:
                    case (ushort)80:
                    case (ushort)81:
                    case (ushort)82:
                        port = 2;
                        break;
                    case (ushort)3:
                    case (ushort)120:
                    case (ushort)121:
                    case (ushort)122:
                    case (ushort)123:
                        port = 3;
                        break;
                    case (ushort)4:
                    case (ushort)162:
                    case (ushort)163:
                    case (ushort)164:
                    case (ushort)165:
                        port = 4;
                        break;
                    case (ushort)5:
                    case (ushort)203:
                    case (ushort)204:
                    case (ushort)205:
                    case (ushort)206:
                        port = 5;
                        break;
                    case (ushort)6:
                    case (ushort)244:
                    case (ushort)245:
                    case (ushort)246:
                    case (ushort)247:
                        port = 6;
                        break;
                    case (ushort)7:
                    case (ushort)284:
                    case (ushort)285:
                    case (ushort)286:
                    case (ushort)287:
                    case (ushort)288:
                        port = 7;
                        break;
                    default:
                        port = 0;
                        break;
                }
                // The port item's value becomes the state number as a ushort, with no further
                // scaling.
                result.Value = port;
            }

            // The percentage item uses the same code table; Convert.ToUInt16 rounds half to even,
            // so states 0 to 7 give 0, 12, 25, 38, 50, 62, 75 and 88.
            if (compositeIntDataItemDef.Name.Equals("VA_SetPointPercentage") && (result.Value != null))
            {
                ushort SPP = Convert.ToUInt16(result.Value);

                switch (Convert.ToUInt16(SPP))
                {
                    case (ushort)0:
                    case (ushort)8:
                    case (ushort)325:
                    case (ushort)326:
                    case (ushort)327:
                    case (ushort)328:
                    case (ushort)329:
                        SPP = 0;
                        break;
                    case (ushort)1:
                    case (ushort)39:
                    case (ushort)40:
                    case (ushort)41:
                    case (ushort)42:
                        SPP = 1;
                        break;
                    case (ushort)2:
                    case (ushort)79:
                    case (ushort)80:
                    case (ushort)81:
                    case (ushort)82:
                        SPP = 2;
                        break;
                    case (ushort)3:
                    case (ushort)120:
                    case (ushort)121:
                    case (ushort)122:
                    case (ushort)123:
                        SPP = 3;
                        break;
                    case (ushort)4:
                    case (ushort)162:
                    case (ushort)163:
                    case (ushort)164:
                    case (ushort)165:
                        SPP = 4;
                        break;
                    case (ushort)5:
                    case (ushort)203:
                    case (ushort)204:
                    case (ushort)205:
                    case (ushort)206:
                        SPP = 5;
                        break;
                    case (ushort)6:
                    case (ushort)244:
                    case (ushort)245:
                    case (ushort)246:
                    case (ushort)247:
                        SPP = 6;
                        break;
                    case (ushort)7:
                    case (ushort)284:
                    case (ushort)285:
                    case (ushort)286:
                    case (ushort)287:
                    case (ushort)288:
                        SPP = 7;
                        break;
                    default:
                        SPP = 0;
                        break;
                }

                //scaling is 100 / 8(number of states)
                result.Value = Convert.ToUInt16((SPP * 12.5));
            }



            return result;
        }

        
    }
}
