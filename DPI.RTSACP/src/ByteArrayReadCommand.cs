/*
 * Turns composite data items into values assembled from the bits of several child items.
 * GetReadCommandParameters expands each requested item into the distinct child definitions to
 * read, filling the shared _ReadCommandParameters collection. Read expects
 * _RTSACPItemResultCollection to already hold the raw results for those children, keyed by child
 * Number. GetItemValueResult uses SetCompositeChildItemData to slice each child's bits out of its
 * raw bytes and store them in the child's Data. GetCompositeDataItemValueResult then joins all
 * children's Data into one value converted for the host. Results for the children must therefore
 * be present before Read is called.
 */
using SOLRELIO.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Definitions;
using System.Reflection;


namespace SOLRELIO.RTSACP
{
    /// <summary>
    ///  This class supports read Composite Data Items Commands.
    /// </summary>
    public class ByteArrayReadCommand : ReadCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ByteArrayReadCommand" /> class.
        /// </summary>
        public ByteArrayReadCommand(
            IRTSACPDataSource dataSource) :
            base(dataSource)
        {
        }

        /// <summary>
        /// Gets the RTSACP read command parameters.
        /// </summary>
        /// <returns></returns>
        public override RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a shared field reused across calls, so it is emptied first; the
            // caller gets this same instance back, and the next call clears it again.
            _ReadCommandParameters.Clear();
            RTSACPCommandDefinition dataItemDef, dataItemSubDef;

            foreach (var item in itemsToRead)
            {
                // Items without a definition are only logged at debug level and skipped, so they
                // add no read parameters.
                dataItemDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) ;
                if (dataItemDef == null)
                {
                    Log.Debug(
                        System.Threading.Thread.CurrentThread.ManagedThreadId, 
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, (string.Format("ByteArrayReadCommand::GetRTSACPItemCollection. RTSACPCommandDefinition is not found for {0} ", item.Name)));
                    continue;
                }

                // Each child is looked up by its Number as a string, the same key
                // GetItemValueResult later uses to find the child's raw result.
                foreach (BitItemDefinition bitItemDef in dataItemDef.GetChildren())
                {
                    // The try covers one child, so a ConfigurationException on one child is logged
                    // and the remaining children and items are still processed.
                    try
                    {
                        dataItemSubDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(bitItemDef.Number.ToString());
                        if (dataItemSubDef != null)
                        {
                            var itemReadParams = new RTSACPItem(dataItemSubDef);

                            // A child shared by several composite items is queued once: it is
                            // skipped when a parameter with an equal Tag (compared with ==) is
                            // already present. E.g. two items both built from child 17 yield a
                            // single read parameter for 17.
                            if (_ReadCommandParameters.Find(p => p.Tag == itemReadParams.Tag) == null)
                                _ReadCommandParameters.Add(itemReadParams);
                        }
                        else
                        {
                            Log.Debug(
                                System.Threading.Thread.CurrentThread.ManagedThreadId, 
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name,
                                (string.Format("ByteArrayReadCommand::GetReadParameters. RTSACPCommandDefinition is not found for {0} ", bitItemDef.Name)));
                        }
                    }
                    catch (ConfigurationException e)
                    {
                        Log.ErrorException(
                            System.Threading.Thread.CurrentThread.ManagedThreadId, 
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name, "Problem to Read Command Parameters :", e);
                    }
                }
            }

            return _ReadCommandParameters;
        }

        /// <summary>
        /// Produces one value and one diagnostic per requested item, in request order, and returns
        /// Good unless some item fails.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead,
            out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var overAllStatusCode = StatusCode.Good;

            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                // Starts Bad so that the catch path only has to replace it for a
                // ConfigurationException; on success it takes the item's own status.
                var diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };

                try
                {
                    var compositeIntItemDef =
                        _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) as ByteArrayCommandDefinition;

                    // A definition that is missing or not a ByteArrayCommandDefinition arrives
                    // here as null. That leads to an exception which is caught below and marks
                    // the item Bad.
                    itemValueResult = GetItemValueResult(compositeIntItemDef);
                    diagnosticInfo.StatusCode = itemValueResult.StatusCode; 
                    // Only statuses for which StatusCode.IsError holds overwrite the overall
                    // status, so with several failing items the last one's code is returned.
                    if(StatusCode.IsError(itemValueResult.StatusCode))
                        overAllStatusCode = itemValueResult.StatusCode;
                }
                catch (Exception e)
                {
                    // A ConfigurationException carries its own DiagnosticInfo, which replaces the
                    // default entirely; any other exception, including a null result from
                    // GetItemValueResult being dereferenced above, keeps the Bad default.
                    if (e is ConfigurationException configurationException)
                        diagnosticInfo = configurationException.DiagnosticInfo;
                    else
                        diagnosticInfo.StatusCode = StatusCode.Bad;
                    // Any exception forces the overall status to Bad, overriding a more specific
                    // error code recorded for an earlier item.
                    overAllStatusCode = StatusCode.Bad;
                    itemValueResult = new ItemValueResult()
                    {
                        StatusCode = (SOLRELIO.Common.StatusCode)StatusCode.Bad,
                        Name = item.Name
                    };

                    Log.ErrorException(
                        System.Threading.Thread.CurrentThread.ManagedThreadId, 
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, "Error :", e);
                }
                finally
                {
                    // Adding in finally keeps values and diagnosticInfoCollection aligned with
                    // itemsToRead, one entry each, whether the item succeeded or failed.
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }
            return overAllStatusCode;
        }

        /// <summary>
        /// Returns null when an exception is caught before a result is built, which Read turns into
        /// a Bad entry; an exception from UpdateCompositeItemDefinitions is outside the try and
        /// reaches Read directly.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(ByteArrayCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;

            // first set Bit item definition data from the associated RTSACPItemValueResult data value
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();

            try
            {
                foreach (BitItemDefinition bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // Children with no entry in the raw result collection are skipped, and this
                    // loop does not assign their Data.
                    var index = _RTSACPItemResultCollection.IndexOf(bitItemDefinition.Number.ToString());
                    if (index < 0) continue;

                    var rtsacpItemValueResult = _RTSACPItemResultCollection.ElementAt(index);
                    // The first child whose raw result is not Good ends the composite read: the
                    // composite result takes that child's status and no value is set.
                    if (rtsacpItemValueResult == null || !StatusCode.IsGood(rtsacpItemValueResult.StatusCode))
                    {
                        Log.Error(
                            System.Threading.Thread.CurrentThread.ManagedThreadId, 
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name,
                            (string.Format("ByteArrayReadCommand::GetItemValueResult: Failed to read object {0} for  {1}",
                                bitItemDefinition.Number, compositeIntDataItemDef.Name)));
                        itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) {StatusCode = (SOLRELIO.Common.StatusCode)rtsacpItemValueResult.StatusCode};
                        return itemValueResult;
                    }

                    // initialize bit data for this definition
                    SetCompositeChildItemData(bitItemDefinition, rtsacpItemValueResult);
                }

                // calculate and return composite data item result value
                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);

                // A positive mask keeps only selected bits of the combined value, e.g. 0x1234 with
                // MaskValue 0x00FF becomes 0x34; zero or negative masks leave it unchanged. If
                // Convert.ToInt32 throws, the catch logs it and the unmasked result is returned.
                if(compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    var originalValue = Convert.ToInt32(itemValueResult.Value);
                    itemValueResult.Value = originalValue & compositeIntDataItemDef.MaskValue;
                }
            }
            catch (Exception e)
            {
                Log.ErrorException(
                    System.Threading.Thread.CurrentThread.ManagedThreadId, 
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }

            return itemValueResult;
        }

        /// <summary>
        /// Returns null when the raw value is missing or not a byte array;
        /// SetCompositeChildItemData then sets null child Data, which later makes the composite
        /// Bad.
        /// </summary>
        protected virtual BitArray GetRTSACPItemValueAsBitArray(BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
        {
            var itemValueResultData = itemValueResult.Value != null ? itemValueResult.Value as byte[] : null;

            if (itemValueResultData == null)
                return null;

            // For non-Bool tags, Length bytes starting at Index are taken from the raw buffer;
            // Index plus Length past its end throws IndexOutOfRangeException.
            if (itemValueResult.Tag.DataType != "Bool")
            {
                var byteArray = new byte[bitItemDefinition.Length];
                for (var i = 0; i < bitItemDefinition.Length; i++)
                {
                    byteArray[i] = itemValueResultData[bitItemDefinition.Index + i];
                }

                // Two-byte slices are reversed before building the BitArray, whose bit 0 is the
                // lowest bit of its first byte. E.g. bytes 0x12, 0x34 become 0x34, 0x12, so bits
                // 0-15 follow the word 0x1234 from least significant upward; other lengths keep
                // their byte order.
                return itemValueResultData == null
                    ? null
                    :
                        // bytes are read in reverse order
                        bitItemDefinition.Length == 2
                            ? new BitArray(byteArray.Reverse().ToArray())
                            : new BitArray(byteArray.ToArray());
            }
            else
            {
                // Bool tags yield a single bit, true when the first raw byte is nonzero; Index and
                // Length are not used on this path.
                var b = new BitArray((Int32)1);
                b.Set(0, Convert.ToBoolean(itemValueResultData[0]));
                return b;
            }

        }

        /// <summary>
        /// Rounds a bit count up to whole bytes: 16 bits give 2, 13 bits give 1 plus 1 for the
        /// remainder, so 2, and 0 gives 0.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int size = bitCount / 8;
            if ((bitCount % 8) != 0) size++;
            return size;
        }

        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
        {
            BitArray itemValueAsBitArray = GetRTSACPItemValueAsBitArray(bitItemDefinition, itemValueResult);

            if (itemValueAsBitArray == null)
            {
                // Null Data marks the child as unreadable, which makes
                // GetCompositeDataItemValueResult report the composite Bad.
                bitItemDefinition.Data = null;
                return;
            }

            var bitArray = new BitArray(bitItemDefinition.Size);

            // Copies Size bits starting at BitPosition into a new array starting at 0; e.g.
            // BitPosition 4 and Size 3 take source bits 4, 5 and 6 as bits 0, 1 and 2. A range
            // past the end of the source makes BitArray.Get throw.
            for (int index = bitItemDefinition.BitPosition; index - bitItemDefinition.BitPosition < bitItemDefinition.Size; index++)
            {
                bitArray.Set(index - bitItemDefinition.BitPosition, itemValueAsBitArray.Get(index));
            }

            bitItemDefinition.Data = bitArray;
        }


        /// <summary>
        /// Joins the children's Data in BitItemDefinitions order, packs the bits into bytes and
        /// converts them through GetHostValue with the definition's DeviceToHostConverter.
        /// </summary>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(
            ByteArrayCommandDefinition compositeIntDataItemDef)
        {

            var itemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good
            };

            // Total width is the sum of child sizes, e.g. children of 3 and 5 bits give 8 bits in
            // 1 byte, the first child in bits 0-2 and the second in bits 3-7.
            Int32 combinedBitCount = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            int bytesCount = GetBytesCount(combinedBitCount);
            byte[] allocatedData = new byte[bytesCount];

            int index = 0;
            var bitArray = new bool[combinedBitCount];

            try
            {
                foreach (BitItemDefinition bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
                {
                    var definitionBitArray = bitItemDefinition.Data as BitArray;
                    // A child without Data makes the whole composite Bad, returned at once with no
                    // Value.
                    if (definitionBitArray != null)
                    {
                        definitionBitArray.CopyTo(bitArray, index);
                        index += bitItemDefinition.Size;
                    }
                    else
                    {
                        itemValueResult.StatusCode = StatusCode.Bad;
                        return itemValueResult;
                    }
                }

                var allocatedBitArray = new BitArray(bitArray);
                // BitArray.CopyTo packs bit 0 into the lowest bit of byte 0; a two-byte result is
                // then reversed, mirroring the reversal applied to two-byte slices in
                // GetRTSACPItemValueAsBitArray.
                allocatedBitArray.CopyTo(allocatedData, 0);
                if (allocatedData.Length == 2) allocatedData = allocatedData.Reverse().ToArray();
                itemValueResult.Value = GetHostValue(allocatedData, compositeIntDataItemDef.DeviceToHostConverter);
            }
            catch (Exception e)
            {
                // Failures while packing or converting are logged and reported as Bad, with Value
                // left unset.
                itemValueResult.StatusCode = StatusCode.Bad;
                Log.ErrorException(
                    System.Threading.Thread.CurrentThread.ManagedThreadId, 
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }

            return itemValueResult;
        }



    }
}
