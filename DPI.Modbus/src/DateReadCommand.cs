/*
 * Reads a composite date item as text by joining the raw bytes of its fields and formatting them
 * as day, abbreviated month name and year.
 */
using System;
using System.Globalization;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
    public class DateReadCommand : CompositeStringReadCommand
    {
        public DateReadCommand(IModbusDataSource dataSource) : base(dataSource)
        {
        }

        /// <summary>
        /// Each field adds Length bytes from its Data, copied in BitItemDefinitions order. A field
        /// with null Data logs an error, makes the result Bad and stops the copy, so no value is
        /// set.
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

            int sumSize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length);
            var myBytes = new byte[sumSize];

            int offset = 0;
            foreach (var r in compositeIntDataItemDef.BitItemDefinitions)
            {
                //Get bytes
                if (r.Data != null)
                {
                    Buffer.BlockCopy(r.Data as byte[], 0, myBytes, offset, r.Length);
                    offset += r.Length;
                }
                else
                {
                    Log.Error(string.Format("DateReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    compositeDataItemValueResult.StatusCode = (StatusCode)StatusCode.Bad.Code;
                    break;
                }
            }

            try
            {
                if (StatusCode.IsGood(compositeDataItemValueResult.StatusCode))
                {
                    // Bytes 0, 1 and 2 are the day, month and year, printed without padding; for
                    // example, {5, 3, 24} gives "5-Mar-24" under an English culture. A month of 0
                    // or above 13, or a buffer shorter than three bytes, throws, and the catch
                    // then sets Bad.
                    compositeDataItemValueResult.Value = myBytes[0] + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(myBytes[1]) + "-" + myBytes[2];
                }

            }
            catch (Exception ex)
            {
                Log.Error(string.Format("DateReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0} {1}", compositeIntDataItemDef.Name, ex.Message));
                compositeDataItemValueResult.StatusCode = (StatusCode)StatusCode.Bad.Code;
            }
            return compositeDataItemValueResult;
        }
    }
}
