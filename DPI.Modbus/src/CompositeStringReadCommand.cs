using System;
using System.Linq;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// This class holds the logic to perform Modbus composite string Read command.
    /// </summary>
    public class CompositeStringReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        /// Index 0 selects offset 0 of the reversed register bytes. For example, register bytes {x,
        /// y} become {y, x}; Index 1 with Length 1 copies x, and Index 0 with Length 2 copies y
        /// then x.
        /// </summary>
        private const int LowerByteIndex = 0;
        private const int UpperByteIndex = 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeStringReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The ModbusDataSource instance</param>
        public CompositeStringReadCommand( IModbusDataSource dataSource ) : base( dataSource )
        {
        }

        /// <summary>
        /// Sets the composite child item data.
        /// </summary>
        /// <param name="bitItemDefinition">The BitItemDefinition instance.</param>
        /// <param name="itemValueResult">The itemValueResult.</param>
        protected override void SetCompositeChildItemData( BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult )
        {
            // The register bytes are reversed before slicing, so LowerByteIndex refers to the
            // low-order byte.
            byte[] data = SwapItemValueResult( itemValueResult );
            byte[] dataToRead = null;
            // A missing register value leaves Data null. The composite result then reports Bad.
            if( data == null )
            {
                bitItemDefinition.Data = dataToRead;
                Log.Error(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    string.Format( "CompositeStringReadCommand::SetCompositeChildItemData: Failed to read register {0} ",
                    bitItemDefinition.Register ) );

                return;
            }

            // The buffer is sized by the child's Length, not by the size of the register data.
            dataToRead = new byte[bitItemDefinition.Length];
            // Any Index other than 0 is treated as the upper byte. Offset plus Length must fit
            // within the register data, or BlockCopy throws.
            int index = bitItemDefinition.Index == LowerByteIndex ? LowerByteIndex : UpperByteIndex;
            Buffer.BlockCopy( data, index, dataToRead, 0, bitItemDefinition.Length );
            //set the bits extracted to the BitItemDefinition that corresponds to a particular composite int item
            bitItemDefinition.Data = dataToRead;
        }

        /// <summary>
        /// Reverses the byte order of the item value result.
        /// </summary>
        /// <param name="itemValueResult">The itemValueResult.</param>
        /// <returns>swapped value</returns>
        protected byte[] SwapItemValueResult( ModbusItemValueResult itemValueResult )
        {
            // A Value of any type other than byte[] also gives null here, so it is handled like a
            // failed read.
            byte[] data = itemValueResult.Value as byte[];

            if( data == null )
            {
                return data;
            }
            // Reverse and ToArray build a new array, so the Value held by itemValueResult keeps
            // its own order.
            return data.Reverse().ToArray();
        }

        /// <summary>
        /// Gets the composite data item definition's value.
        /// </summary>
        /// <param name="compositeIntDataItemDef">The composite string definition.</param>
        /// <returns>The ItemValueResult</returns>
        protected override ItemValueResult GetCompositeDataItemValueResult( CompositeIntegerCommandDefinition compositeIntDataItemDef )
        {
            // The status starts Good; only a child whose Data is null changes it.
            ItemValueResult itemValueResult = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            // The buffer length is the sum of all child lengths. The pieces are concatenated in
            // definition order.
            byte[] dataToRead = new byte[compositeIntDataItemDef.BitItemDefinitions.Sum( BI => BI.Length )];

            int destinationIdx = 0;
            foreach( BitItemDefinition bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions )
            {
                if( bitItemDefinition.Data != null )
                {
                    // Each child supplies exactly Length bytes, the same amounts summed to size
                    // dataToRead, so the copies fill the buffer end to end when every child is
                    // present.
                    Buffer.BlockCopy( bitItemDefinition.Data as byte[], 0, dataToRead, destinationIdx, bitItemDefinition.Length );
                    destinationIdx += bitItemDefinition.Length;
                }
                else
                {
                    // The first missing child stops the assembly. The remaining bytes stay zero
                    // and are still converted below, with the status set to Bad.
                    itemValueResult.StatusCode = StatusCode.Bad.Code;
                    break;
                }
            }
            itemValueResult.Value = this.GetHostValue( dataToRead, compositeIntDataItemDef.DeviceToHostConverter );

            return itemValueResult;
        }
    }
}
