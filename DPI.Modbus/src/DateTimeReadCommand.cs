/*
 * Formats a composite integer item as a date-and-time string. It joins the fields' bits into bytes
 * and reads six of them as seconds, minutes, hours, day, month and year.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    public class DateTimeReadCommand : CompositeIntegerReadCommand
    {
        public DateTimeReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Fields are joined with the first field in the lowest bits. A field with null Data logs
        /// an error and returns Bad with no value. No try block wraps this method, so an index
        /// error from a buffer shorter than six bytes (under 41 bits) propagates to the caller.
        /// </summary>
        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            var compositeDataItemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = (StatusCode)StatusCode.Good.Code
            };

            //Calculate the sum of Size for each registers
            int sumSize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            var myBytes = new byte[GetBytesCount(sumSize)];

            int index = 0;
            var allBits = new bool[sumSize];

            //For each register ..
            foreach (var r in compositeIntDataItemDef.BitItemDefinitions)
            {
                //Get bytes
                var bits = r.Data as BitArray;
                if (bits != null)
                {
                    bits.CopyTo(allBits, index);
                    index += r.Size;
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    compositeDataItemValueResult.StatusCode = (StatusCode)StatusCode.Bad.Code;
                    return compositeDataItemValueResult;
                }
            }

            //Convert bits to bytes
            var allBitsArray = new BitArray(allBits);
            allBitsArray.CopyTo(myBytes, 0);

            // Byte 4 is the month. A month from 1 to 12 is shown as its abbreviated name, and any
            // other value as two digits. For example, bytes {5, 30, 14, 9, 7, 23} give "09-Jul-23
            // 14:30:05", and with a month of 0 they give "09-00-23 14:30:05". Values over 99 print
            // with three digits.
            if (myBytes[4] > 0 && myBytes[4] < 13)
            {
                compositeDataItemValueResult.Value = myBytes[3].ToString("00") + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(myBytes[4]) + "-" + myBytes[5].ToString("00") + " " + myBytes[2].ToString("00") + ":" + myBytes[1].ToString("00") + ":" + myBytes[0].ToString("00");
            }
            else
            {
                compositeDataItemValueResult.Value = myBytes[3].ToString("00") + "-" + myBytes[4].ToString("00") + "-" + myBytes[5].ToString("00") + " " + myBytes[2].ToString("00") + ":" + myBytes[1].ToString("00") + ":" + myBytes[0].ToString("00");
            }
            return compositeDataItemValueResult;
        }

    }
}
