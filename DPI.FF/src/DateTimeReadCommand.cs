/*
 * Turns the bit fields of a composite integer read over Foundation Fieldbus into a date-time
 * string. The override joins each bit item's BitArray in definition order and packs the bits into
 * bytes. It then reads seconds, minutes, hours, day, month and year from bytes 0 to 5. If any bit
 * item lacks a BitArray, the whole item is reported Bad.
 */
namespace SOLRELIO.FF
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;
    using System.Threading;

    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Core;
    using SOLRELIO.Data;
    using SOLRELIO.Network;

    using DateTime = System.DateTime;

    #endregion

    /// <summary>
    ///     Handles the processing of a multiple read commands sent to a Foundation Fieldbus device.
    /// </summary>
    public class DateTimeReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        ///     Collection of Configuration that have been sent to a device
        /// </summary>
        protected Dictionary<string, ConfigurationElement> _TransactionElements;

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name = "dataSource">Data source</param>
        public DateTimeReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name = "dataSource">Data source</param>
        /// <param name = "hartCommandDefinition">Hart command definition</param>
        /// <param name = "hartConfiguration">Hart configuration</param>
        /// <param name = "channel">Channel</param>
        public DateTimeReadCommand(IFFDataSource dataSource, ModbusOverFFCommandDefinition hartCommandDefinition, IFFDeviceConfiguration hartConfiguration, IChannel channel)
            : base(dataSource, hartCommandDefinition, hartConfiguration, channel)
        {
            // The dictionary is created only in this constructor, so an instance built with the
            // single-argument constructor has no collection here.
            _TransactionElements = new Dictionary<string, ConfigurationElement>();
        }

        /// <summary>
        ///     Converts Modbus composite integer registers into Transaction value results.
        /// </summary>
        /// <param name = "compositeIntDataItemDef">Composite integer data item definition</param>
        /// <returns>Item value result</returns>
        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            var compositeIntValueResult = new ItemValueResult();
            // The timestamp is the local clock at conversion time, not a time taken from the
            // device.
            compositeIntValueResult.Timestamp = System.DateTime.Now;
            compositeIntValueResult.TimestampSpecified = true;
            compositeIntValueResult.QualitySpecified = false;
                                        
            compositeIntValueResult.Name = compositeIntDataItemDef.Name;

            // Starts as Good; only a bit item without a BitArray downgrades it below.
            compositeIntValueResult.StatusCode = StatusCode.Good.Code;
            
            // The summed declared sizes size the bool buffer directly and the byte buffer through
            // GetBytesCount.
            int bitItemSize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            byte[] dateTimeBytesArray = new byte[GetBytesCount(bitItemSize)];
            var counter = 0;
            var dataBits = new bool[bitItemSize];
            foreach (BitItemDefinition bitItem in compositeIntDataItemDef.BitItemDefinitions)
            {
                var items = bitItem.Data as BitArray;
                if (items != null)
                {
                    // Each item's bits go right after the previous item's; counter moves by the
                    // declared Size, not by the BitArray's own length.
                    items.CopyTo(dataBits, counter);
                    counter += bitItem.Size;
                }
                else
                {
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                        string.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));

                    // Returned at once with Name and timestamp set but no Value, skipping the
                    // remaining bit items.
                    compositeIntValueResult.StatusCode = StatusCode.Bad.Code;
                    return compositeIntValueResult;
                }
            }
            var dataBitsArray = new BitArray(dataBits);
            
            // BitArray.CopyTo into a byte array puts bit 0 in the least significant bit of byte 0,
            // so the first eight bits become the seconds byte.
            dataBitsArray.CopyTo(dateTimeBytesArray, 0);

            // Only a month byte from 1 to 12 is looked up as a name, since that is the range of
            // abbreviated month names used here.
            if (dateTimeBytesArray[4] > 0 && dateTimeBytesArray[4] < 13)
            {
                // Example: bytes {5, 30, 14, 9, 3, 24} give "09-Mar-24 14:30:05" under an English
                // culture; the month name follows the current thread culture.
                compositeIntValueResult.Value = dateTimeBytesArray[3].ToString("00") + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName((int)dateTimeBytesArray[4]) + "-" + dateTimeBytesArray[5].ToString("00") + " " + dateTimeBytesArray[2].ToString("00") + ":" + dateTimeBytesArray[1].ToString("00") + ":" + dateTimeBytesArray[0].ToString("00");
            }
            else
            {
                // An out-of-range month is printed as a number instead, so month 0 gives "09-00-24
                // 14:30:05" and a string is still returned.
                compositeIntValueResult.Value = dateTimeBytesArray[3].ToString("00") + "-" + dateTimeBytesArray[4].ToString("00") + "-" + dateTimeBytesArray[5].ToString("00") + " " + dateTimeBytesArray[2].ToString("00") + ":" + dateTimeBytesArray[1].ToString("00") + ":" + dateTimeBytesArray[0].ToString("00");
            }

            return compositeIntValueResult;
        }
    }
}
