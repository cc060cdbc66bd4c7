/*
 * Formats a composite read as date-time text. The children's bits are concatenated into bytes, and
 * bytes 0 to 5 are laid out as byte3-month-byte5 byte2:byte1:byte0. Only
 * GetCompositeDataItemValueResult is replaced; gathering and extracting the child bits stay with
 * CompositeIntegerReadCommand.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Converts bit arrays to various datetime format
    /// </summary>
    public class DateTimeReadCommand : CompositeIntegerReadCommand
    {

        public DateTimeReadCommand( IXTERS232DataSource dataSource) 
            : base(dataSource)
        {
        }

        /// <summary>
        /// Composite item value extractor
        /// </summary>
        /// <param name="compositeIntDataItemDef">Composite integer data item</param>
        /// <returns>Composite item value result</returns>
        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            // The children must total more than 40 bits so that byteData has at least six bytes.
            // With fewer bits the index reads below throw, and this method has no catch of its
            // own.
            int TotalBitCount = compositeIntDataItemDef.BitItemDefinitions.Sum( BI => BI.Size);   // which is planned to be a maximum of 32 bits
            int BytesNeeded = GetBytesCount(TotalBitCount);
            byte[] byteData = new byte[BytesNeeded];

            // to translate different types to a boolean array.
            // BitArray does not recognize double, longs, floats... 
            // it is able to translate integers, bytes...
            int bitCounter = 0;
            bool[] boolArray = new bool[TotalBitCount];
            foreach (BitItemDefinition childItem in compositeIntDataItemDef.BitItemDefinitions)
            {
                BitArray bitArray = childItem.Data as BitArray;

                // A child with no bits is logged and makes the result Bad, with no Value.
                if (bitArray != null)
                {
                    bitArray.CopyTo(boolArray, bitCounter);
                    bitCounter += childItem.Size;
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    itemValueResult.StatusCode = StatusCode.Bad.Code;
                    return itemValueResult;
                }
            }

            BitArray combinedBits = new BitArray(boolArray);
            // No two-byte reversal is done here, so the bytes keep their packed order, with the
            // first child in byte 0.
            combinedBits.CopyTo(byteData, 0);

            // When byte 4 is in 1..12, it is shown as the current culture's abbreviated month
            // name. Under an English culture, bytes {30, 15, 9, 7, 3, 24} give "07-Mar-24
            // 09:15:30". The "00" format pads each field to two digits. A byte 4 outside 1..12 is
            // printed as a number instead, so 0 appears as "00".
            if (byteData[4] > 0 && byteData[4] < 13)
                itemValueResult.Value = byteData[3].ToString("00") + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(byteData[4]) + "-" + byteData[5].ToString("00") + " " + byteData[2].ToString("00") + ":" + byteData[1].ToString("00") + ":" + byteData[0].ToString("00");
            else
                itemValueResult.Value = byteData[3].ToString("00") + "-" + byteData[4].ToString("00") + "-" + byteData[5].ToString("00") + " " + byteData[2].ToString("00") + ":" + byteData[1].ToString("00") + ":" + byteData[0].ToString("00");

            return itemValueResult;
        }
    }
}
