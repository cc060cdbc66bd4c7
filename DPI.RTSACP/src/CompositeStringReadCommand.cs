/*
 * Builds composite string items from whole bytes instead of bit fields. It reuses the inherited
 * read flow and replaces only how each child's bytes are taken from its register and how the
 * children are joined. Child Data holds byte arrays here rather than BitArray, and bit positions
 * play no part.
 */
using System;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        const int LowerByteIndex = 0;
        const int UpperByteIndex = 1;

        public CompositeStringReadCommand(IRTSACPDataSource dataSource) : base(dataSource) { }

        /// <summary>
        /// Takes Length bytes from the byte-reversed register value, starting at offset 0 when
        /// Index is 0 and at offset 1 for any other Index. For bytes 0x41, 0x42 the reversed array
        /// is 0x42, 0x41, so Index 0 with Length 1 gives 0x42.
        /// </summary>
        protected override void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
        {
            var itemValue = SwapItemValueResult(itemValueResult);
            byte[] subArray = null;
            if (itemValue == null)
            {
                bitItemDefinition.Data = subArray;
                Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name
                                        + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, $"CompositeStringReadCommand::SetCompositeChildItemData: Failed to read Object {bitItemDefinition.Number} ");
            }
            else
            {
                subArray = new byte[bitItemDefinition.Length];
                int srcOffset = (bitItemDefinition.Index == LowerByteIndex) ? LowerByteIndex : UpperByteIndex;
                Buffer.BlockCopy(itemValue, srcOffset, subArray, 0, bitItemDefinition.Length);
                bitItemDefinition.Data = subArray;
            }
        }

        protected byte[] SwapItemValueResult(RTSACPItemValueResult itemValueResult)
        {
            byte[] itemValue = itemValueResult.Value as byte[];

            if (itemValue == null) return itemValue;

            return itemValue.Reverse().ToArray();
        }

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

            // The buffer size is the sum of the children's byte lengths, and the children are
            // copied back to back in definition order.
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
                    // A missing child marks the result Bad and stops the copy, but the partly
                    // filled buffer, with zero bytes after the gap, is still converted. Callers
                    // must therefore check StatusCode before using Value.
                    valueResult.StatusCode = StatusCode.Bad.Code;
                    break;
                }
            }
            valueResult.Value = GetHostValue(byteArray, compositeIntDataItemDef.DeviceToHostConverter);
            return valueResult;
        }
    }
}
