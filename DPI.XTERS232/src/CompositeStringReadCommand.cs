/*
 * Reads composite items built from whole bytes instead of bit fields. It replaces both bit-level
 * steps of CompositeIntegerReadCommand: SetCompositeChildItemData stores a byte array slice in
 * each child's Data, and GetCompositeDataItemValueResult joins those slices in order and converts
 * them with GetHostValue. The two overrides depend on each other, because the base join accepts
 * only BitArray Data and would mark byte-array children Bad.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using System.Linq;
using SOLRELIO.Configuration;
using System.Reflection;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        private const int LowerByteIndex = 0;
        private const int UpperByteIndex = 1;

        public CompositeStringReadCommand(IXTERS232DataSource dataSource) : base(dataSource)
        {
        }

        /// <summary>
        /// The raw bytes are reversed first, then Length bytes are copied from offset 0 when Index
        /// is 0 and from offset 1 for any other Index. Raw {0x41, 0x42} becomes {0x42, 0x41}, so
        /// Index 0 with Length 1 gives {0x42} and Index 1 gives {0x41}.
        /// </summary>
        protected override void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, XTERS232ItemValueResult itemValueResult)
        {
            byte[] itemValue = SwapItemValueResult(itemValueResult);

            byte[] value = null;

            if (itemValue == null)
            {
                bitItemDefinition.Data = value;
                Log.Error(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                            $"CompositeStringReadCommand::SetCompositeChildItemData: Failed to read Object {bitItemDefinition.Number} ");
                return;
            }


            value = new byte[bitItemDefinition.Length];

            int index = bitItemDefinition.Index == LowerByteIndex ? LowerByteIndex : UpperByteIndex;

            Buffer.BlockCopy(itemValue, index, value, LowerByteIndex, bitItemDefinition.Length);

            bitItemDefinition.Data = value;
        }

        protected byte[] SwapItemValueResult(XTERS232ItemValueResult itemValueResult)
        {
            byte[] returnValue = itemValueResult.Value as byte[];

            if (returnValue == null)
                return returnValue;

            return returnValue.Reverse().ToArray();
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

            // The buffer size is the sum of the children's Length values; there is no try here, so
            // a copy or conversion exception reaches GetItemValueResult's catch.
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
                    returnValue.StatusCode = StatusCode.Bad.Code;
                    break;
                }
            }

            returnValue.Value = GetHostValue(data, compositeIntDataItemDef.DeviceToHostConverter);

            return returnValue;
        }

    }
}
