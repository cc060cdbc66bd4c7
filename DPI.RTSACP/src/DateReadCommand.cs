/*
 * Reads date items, turning the joined child bytes into a day-month-year text instead of a number;
 * the bytes are gathered as in CompositeStringReadCommand.
 */
using System;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    public class DateReadCommand : CompositeStringReadCommand
    {
        public DateReadCommand(IRTSACPDataSource dataSource) : base(dataSource) { }

        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult valueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            int arraySize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length);
            byte[] byteArray = new byte[arraySize];

            int startingByte = 0;
            foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (bitItemDefinition.Data != null)
                {
                    Buffer.BlockCopy((byte[])bitItemDefinition.Data, 0, byteArray, startingByte, bitItemDefinition.Length);
                    startingByte += bitItemDefinition.Length;
                }
                else
                {
                    Log.Error(string.Format("DateReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));
                    valueResult.StatusCode = StatusCode.Bad.Code;
                    break;
                }
            }
            
            try
            {
                // The text is built only when every child was copied, so a Bad result carries no
                // value.
                if (StatusCode.IsGood(valueResult.StatusCode))
                {
                    // Bytes 15, 3, 24 give 15-Mar-24 under an English culture, because the month
                    // name comes from the current culture.
                    valueResult.Value = byteArray[0].ToString() + "-" + 
                                        System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(byteArray[1]) + "-" + 
                                        byteArray[2].ToString();
                }
            }
            catch (Exception ex)
            {
                // A month byte outside 1 to 13, or a buffer shorter than three bytes, throws here.
                // The error is logged, and the result keeps its Good status with no value.
                Log.Error(string.Format("DateReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0} {1}", compositeIntDataItemDef.Name, ex.Message));
            }

            return valueResult;
        }
    }
}
