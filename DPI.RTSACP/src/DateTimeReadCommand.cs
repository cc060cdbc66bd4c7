/*
 * Turns a composite item's child bit fields into a date-and-time text value instead of a number.
 * Each child's extracted bits are packed in definition order into a byte buffer, and six of those
 * bytes are read as the parts of the stamp. A child without bit data makes the whole value Bad.
 */
using System;
using System.Collections;
using System.Linq;
using System.Globalization;
using System.Reflection;

namespace SOLRELIO.RTSACP
{
	public class DateTimeReadCommand : CompositeIntegerReadCommand
	{

		public DateTimeReadCommand(IRTSACPDataSource dataSource) : base(dataSource)
		{
		}

		protected override SOLRELIO.Data.ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
		{

			SOLRELIO.Data.ItemValueResult result = new SOLRELIO.Data.ItemValueResult()
			{
				Timestamp = DateTime.Now,
				TimestampSpecified = true,
				QualitySpecified = false,
				Name = compositeIntDataItemDef.Name,
				StatusCode = (SOLRELIO.Common.StatusCode)SOLRELIO.Common.StatusCode.Good.Code
			};


			// Total bits across all children, rounded up to whole bytes on the next line; six
			// 8-bit children give 48 bits and 6 bytes.
			int totalCount = (int)compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
			int totalCountInBytes = GetBytesCount(totalCount);

			byte[] result_bytes = new byte[totalCountInBytes];

			int startpos = 0;
			bool[] aggregatedBits = new bool[totalCount];

			foreach (var bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
			{
				var bitItemValue = (bitItemDef.Data as BitArray);

				if (bitItemValue != null)
				{
					// Children are laid back to back: each one starts where the previous child's
					// configured Size ended.
					bitItemValue.CopyTo(aggregatedBits, startpos);
					startpos += bitItemDef.Size;
				}
				else
				{


					Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerReadCommand::GetCompositeDataItemValueResult: Failed to read composite item {0}", compositeIntDataItemDef.Name));

					// A single missing child makes the result Bad with no Value, and the remaining
					// children are not examined.
					result.StatusCode = (SOLRELIO.Common.StatusCode)SOLRELIO.Common.StatusCode.Bad.Code;
					return result;
				}
			}

			var resultBitArray = new BitArray(aggregatedBits);

			// BitArray.CopyTo into bytes fills each byte from its least significant bit, so
			// aggregated bit 0 becomes bit 0 of byte 0.
			resultBitArray.CopyTo(result_bytes, 0);

			

			// A byte 4 in 1..12 is shown as the current culture's abbreviated month name, and any
			// other value as a number. Bytes {5,30,14,9,3,24} give "09-Mar-24 14:30:05" under an
			// English culture. The "00" format only sets a minimum of two digits.
			if (result_bytes[4] > 0 && result_bytes[4] < 13)
				result.Value = result_bytes[3].ToString("00") + "-" + DateTimeFormatInfo.CurrentInfo.GetAbbreviatedMonthName(result_bytes[4]) + "-" + result_bytes[5].ToString("00") + " " + result_bytes[2].ToString("00") + ":" + result_bytes[1].ToString("00") + ":" + result_bytes[0].ToString("00");
			else
				result.Value = result_bytes[3].ToString("00") + "-" + result_bytes[4].ToString("00") + "-" + result_bytes[5].ToString("00") + " " + result_bytes[2].ToString("00") + ":" + result_bytes[1].ToString("00") + ":" + result_bytes[0].ToString("00");


			return result;

		}
	}
}
