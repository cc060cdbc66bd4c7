/*
 * Reads a date composite from byte slices, keeping the child handling of
 * CompositeStringReadCommand and changing only how the joined bytes become a value: the first
 * byte, the abbreviated month name for the second byte and the third byte are joined by hyphens
 * instead of being passed to GetHostValue.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System;
using System.Linq;

namespace SOLRELIO.XTERS232
{
    public class DateReadCommand : CompositeStringReadCommand
    {
        public DateReadCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        protected override ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult returnValue = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            int totalBytesMask = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Length);

            byte[] data = new byte[totalBytesMask];
            int offset = 0;

            foreach (BitItemDefinition childItem in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (childItem.Data != null)
                {
                    Buffer.BlockCopy(childItem.Data as byte[], 0, data, offset, childItem.Length);
                    offset += childItem.Length;
                }
                else
                {
                    Log.Error($"DateReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {compositeIntDataItemDef.Name}");
                    returnValue.StatusCode = StatusCode.Bad.Code;
                    break;
                }
            }

            try
            {
                // Formatting is skipped when any child had no Data.
                if (StatusCode.IsGood(returnValue.StatusCode))
                {
                    // Bytes {5, 3, 24} give 5-Mar-24 under an English culture; the month name
                    // follows the current culture, and a second byte outside 1 to 13 or a buffer
                    // shorter than three bytes throws, which the catch logs, leaving Value null.
                    returnValue.Value = data[0].ToString() + "-" +
                                          System.Globalization.DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(data[1]) + "-" +
                                          data[2].ToString();
                }
            }
            catch (Exception e)
            {
                Log.Error($"DateReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {compositeIntDataItemDef.Name} {e.Message}");
            }

            return returnValue;
        }
    }
}
