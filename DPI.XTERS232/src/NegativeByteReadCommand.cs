/*
 * Reads composite integer items whose value is assembled from bit fields of other device
 * parameters. GetReadCommandParameters fills the inherited _ReadCommandParameters batch with each
 * composite's distinct child parameters. Read resolves each requested item to a
 * CompositeIntegerCommandDefinition and calls GetItemValueResult. That method finds each child's
 * result in the inherited _XTERS232ItemResultCollection, slices its bits into the child's Data
 * through GetXTERS232ItemValueAsBitArray and SetCompositeChildItemData, then packs them in
 * GetCompositeDataItemValueResult and applies the optional mask. Extraction of all children has to
 * finish before packing, since Data is the only link between the two steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System.Reflection;
using System.Diagnostics;
using System.Threading;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Read command for composite integer items of the XTERS232 device
    /// </summary>
    public class NegativeByteReadCommand : ReadCommand
    {

        /// <summary>
        /// Hands the data source to the base class; configuration lookups below use its
        /// XTERS232Configuration.
        /// </summary>
        public NegativeByteReadCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Gets the XTERS232 read command parameters
        /// </summary>
        /// <param name="itemsToRead">Device parameter identifiers</param>
        /// <returns>A collection of XTERS232 parameters, processed for reading</returns>
        public override XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The inherited batch persists between calls, so it is emptied first; the method hands
            // back that same collection.
            _ReadCommandParameters.Clear();
            foreach (Item readTagItem in itemsToRead)
            {
                // Composite items are resolved by name. Each child below is resolved by its Number
                // converted to text, so Number 7 is looked up as "7".
                XTERS232CommandDefinition readTagItemDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(readTagItem.Name);
                if (readTagItemDefinition == null)
                {
                    // A composite with no definition is logged at debug level and adds nothing;
                    // the loop moves on to the next item.
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    string.Format("NegativeByteReadCommand::GetXTERS232ItemCollection. XTERS232CommandDefinition is not found for {0} ", readTagItem.Name));
                    continue;
                }

                // Children are enumerated as BitItemDefinition, so every child that GetChildren
                // returns has to be of that type.
                foreach (BitItemDefinition DI in readTagItemDefinition.GetChildren())
                {
                    // Only ConfigurationException is caught, and only for one child at a time, so
                    // such a failure drops that single child; any other exception ends the method.
                    try
                    {
                        XTERS232CommandDefinition childTagItemDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(DI.Number.ToString());
                        // A child without its own definition is logged and left out. One that
                        // exists is added only once, even when several composites share it, by
                        // comparing Tag.
                        if (childTagItemDefinition != null)
                        {
                            // create a parameter for read.
                            XTERS232Item xTERS232ParameterForRead = new XTERS232Item(childTagItemDefinition);

                            //if not already in the batch then add it
                            if (_ReadCommandParameters.Find(p => p.Tag == xTERS232ParameterForRead.Tag) == null)
                                _ReadCommandParameters.Add(xTERS232ParameterForRead);
                        }
                        else
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            string.Format("NegativeByteReadCommand::GetReadParameters. XTERS232CommandDefinition is not found for {0} ", DI.Name));
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Problem to Read Command Parameters :", ex);
                    }
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Adds one value and one diagnostic per requested item, in request order, from the finally
        /// block. The returned code is Good, or the status of the last item whose value status is
        /// an error.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode cumulativeStatusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            ItemValueResult itemValueResult = null;

            foreach (Item tagItem in itemsToRead)
            {
                itemValueResult = null;


                // Defaults to Bad and is overwritten with the value's status once a value exists.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo
                {
                    StatusCode = StatusCode.Bad
                };

                try
                {
                    // A definition that is absent, or is not a CompositeIntegerCommandDefinition,
                    // becomes null through the as cast. The item is then answered with a Bad
                    // result carrying its name instead of being evaluated.
                    var compositeIntDataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(tagItem.Name) as CompositeIntegerCommandDefinition;


                    // Get the value for the tag
                    itemValueResult = compositeIntDataItemDef != null ? GetItemValueResult(compositeIntDataItemDef) : new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = tagItem.Name };

                    // Copies the value status into the diagnostic; StatusCode.IsError decides
                    // whether it also becomes the cumulative result.
                    diagnosticInfo.StatusCode = itemValueResult.StatusCode;
                    if (StatusCode.IsError(itemValueResult.StatusCode))
                        cumulativeStatusCode = itemValueResult.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    // The exception's own DiagnosticInfo replaces the default one, and a Bad
                    // placeholder value keeps the item's entry in place; only
                    // ConfigurationException is handled here.
                    diagnosticInfo = ex.DiagnosticInfo;
                    itemValueResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code, Name = tagItem.Name };

                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error :",
                       ex);
                }
                finally
                {
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }

            return cumulativeStatusCode;
        }

        /// <summary>
        /// Gets the item value from the xters parameters collection
        /// </summary>
        /// <param name="compositeIntDataItemDef">Composite integer data item</param>
        /// <returns>Item value result</returns>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // An exception from UpdateCompositeItemDefinitions, which runs before the try, reaches
            // Read. Anything thrown later is logged and turned into a Bad result.
            ItemValueResult itemValueResult = null;

            // Update the composite item definitions
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();

            try
            {
                // Update the the composite item with values; get the xeters232 parameters values
                foreach (var childItem in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // A child is paired with its device result by number; a child missing from the
                    // results is skipped, and its Data is not assigned here.
                    int readItemIndex = _XTERS232ItemResultCollection.IndexOf(childItem.Number.ToString());
                    if (readItemIndex < 0)
                        continue;

                    // Get the read parameters values
                    XTERS232ItemValueResult readItem = _XTERS232ItemResultCollection.ElementAt(readItemIndex);

                    // The first child whose read is missing or not Good stops evaluation. The
                    // composite gets Bad, or the child's own status when a child result exists.
                    if (readItem == null || !StatusCode.IsGood(readItem.StatusCode))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            string.Format("NegativeByteReadCommand::GetItemValueResult: Failed to read object {0} for  {1}", childItem.Number.ToString(), compositeIntDataItemDef.Name));
                        itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name)
                        {
                            StatusCode = StatusCode.Bad.Code
                        };
                        if (readItem != null)
                            itemValueResult.StatusCode = readItem.StatusCode;
                        return itemValueResult;
                    }

                    // The extracted bits go onto the child's Data, which is the hand-off point to
                    // GetCompositeDataItemValueResult.
                    SetCompositeChildItemData( childItem, readItem );
                   
                }
                // Get the composite item value and status
                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);

                // With MaskValue above zero and a value present, the integer is ANDed with the
                // mask: 0x0F3C with mask 0x00F0 gives 0x30. A zero or negative mask leaves the
                // value untouched.
                if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    int tempInt = System.Convert.ToInt32( itemValueResult.Value );
                    itemValueResult.Value = tempInt & compositeIntDataItemDef.MaskValue;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name)
                {
                    StatusCode = StatusCode.Bad.Code
                };
            }

            return itemValueResult;
        }

        /// <summary>
        /// Gets the xeters232 item value
        /// </summary>
        /// <param name="bitItemDefinition">Child item</param>
        /// <param name="itemValueResult">xeters232 parameters</param>
        /// <returns>Xeters232 item value as bit array</returns>
        protected virtual BitArray GetXTERS232ItemValueAsBitArray(BitItemDefinition bitItemDefinition, XTERS232ItemValueResult itemValueResult)
        {
            // Anything other than a byte[] value counts as no data, and the method returns null.
            byte[] blockData = itemValueResult.Value != null ? itemValueResult.Value as byte[] : null;

            if (blockData == null)
                return null;

            // For parameters other than "Bool", Length bytes are copied from offset Index of the
            // block. If Index plus Length runs past the block, an IndexOutOfRangeException is
            // thrown, which GetItemValueResult catches.
            if (itemValueResult.Tag.DataType != "Bool") // Currently, Xter return Bool as and 16bit integer
            {
                byte[] itemArrayData = new byte[bitItemDefinition.Length];

                for (int i = 0; i < bitItemDefinition.Length; i++)
                {
                    itemArrayData[i] = blockData[bitItemDefinition.Index + i];
                }

                // Two-byte slices are reversed because BitArray takes bit 0 from the lowest bit of
                // the first byte. {0xAB, 0xCD} becomes {0xCD, 0xAB}, so bit 0 is bit 0 of 0xABCD.
                // Slices of any other length keep their byte order.
                return blockData == null ? null :
                bitItemDefinition.Length == 2 ?
                    new BitArray(itemArrayData.Reverse().ToArray()) :
                    new BitArray(itemArrayData.ToArray());
            }
            else
            {
                // Only support Bool datatype if the data was a byte length, otherwise, it would have to be evaluated by bits and it's not easy to tell from here
                BitArray bitArray = new BitArray(1);
                // A "Bool" parameter becomes one bit, set when blockData[0] is non-zero; the
                // child's Index and Length are ignored in this branch.
                bitArray.Set(0, System.Convert.ToBoolean(blockData[0]));
                return bitArray;
            }
        }

        /// <summary>
        /// Returns the whole bytes needed for a bit count, rounding up: 20 bits give 2 plus 1, that
        /// is 3, while 24 bits give exactly 3.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int bytesNeeded = bitCount / 8;
            if ((bitCount % 8) != 0)
                bytesNeeded = bytesNeeded + 1;

            return bytesNeeded;
        }

        /// <summary>
        /// Sets the child items two the previously read data.
        /// </summary>
        /// <param name="bitItemDefinition">Composite child item</param>
        /// <param name="itemValueResult">Xters232 parameters</param>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, XTERS232ItemValueResult itemValueResult)
        {
            // When the extractor finds no bits, Data is cleared, which later makes the composite
            // Bad.
            BitArray xTERS232ItemValue = GetXTERS232ItemValueAsBitArray(bitItemDefinition, itemValueResult);
            if (xTERS232ItemValue == null)
            {
                // Set the item data to null
                bitItemDefinition.Data = null;
                return;
            }

            // Assign the item data
            BitArray bitArray = new BitArray(bitItemDefinition.Size);
            // Takes Size bits beginning at BitPosition and renumbers them from 0, so BitPosition 8
            // with Size 4 copies source bits 8 to 11 into 0 to 3. Reading past the end of the
            // source makes BitArray.Get throw.
            for (int bitIndex = bitItemDefinition.BitPosition; bitIndex - bitItemDefinition.BitPosition < bitItemDefinition.Size; bitIndex++)
            {
                bitArray.Set(bitIndex - bitItemDefinition.BitPosition, xTERS232ItemValue.Get(bitIndex));
            }
            bitItemDefinition.Data = bitArray;
        }

        /// <summary>
        /// Gets the composite data item value result
        /// </summary>
        /// <param name="compositeIntDataItemDef">Composite data item definition</param>
        /// <returns>Composite item value result</returns>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // Initialize Result
            ItemValueResult itemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            // The total width is the sum of the child sizes. Children fill it in list order, with
            // the first child taking the lowest bits.
            int TotalBitCount = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);   // which is planned to be a maximum of 32 bits
            int BytesNeeded = GetBytesCount(TotalBitCount);
            byte[] byteData = new byte[BytesNeeded];


            // to translate different types to a boolean array.
            // BitArray does not recognize double, longs, floats... 
            // it is able to translate integers, bytes...
            int bitCounter = 0;
            bool[] boolArray = new bool[TotalBitCount];
            try
            {
                foreach (BitItemDefinition childItem in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // Each child's Data is expected to be exactly Size bits long, as
                    // SetCompositeChildItemData sets it, because CopyTo writes the whole array at
                    // bitCounter.
                    BitArray bitArray = childItem.Data as BitArray;

                    if (bitArray != null)
                    {
                        bitArray.CopyTo(boolArray, bitCounter);
                        bitCounter += childItem.Size;
                    }
                    else
                    {
                        // A single child without bits ends evaluation with Bad and no Value.
                        itemValueResult.StatusCode = StatusCode.Bad.Code;
                        return itemValueResult;
                    }
                }

                // Create a bit array from the bool array
                BitArray combinedBits = new BitArray(boolArray);
                // CopyTo packs the bits lowest first. A 3-bit child of value 5 followed by a 5-bit
                // child of all ones packs into one byte, 0xFD.
                combinedBits.CopyTo(byteData, 0);

                // A two-byte result is put back to most significant byte first before conversion,
                // so {0xFB, 0x0F} becomes {0x0F, 0xFB}. One, three or four bytes are passed as
                // packed.
                if (byteData.Length == 2)
                    byteData = byteData.Reverse().ToArray();

                // The inherited GetHostValue converts the bytes using the definition's
                // DeviceToHostConverter.
                itemValueResult.Value = GetHostValue(byteData, compositeIntDataItemDef.DeviceToHostConverter);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }

            return itemValueResult;
        }
    }
}
