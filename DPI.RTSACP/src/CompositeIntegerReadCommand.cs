/*
 * Reads composite integer items whose values are built from bit fields of one or more device
 * registers. GetReadCommandParameters turns the requested items into a deduplicated set of
 * register reads, kept in the shared _ReadCommandParameters list. Read resolves each item's
 * definition and calls GetItemValueResult, which looks up each child's register result in
 * _RTSACPItemResultCollection, cuts out the child's bits with SetCompositeChildItemData, joins
 * them in GetCompositeDataItemValueResult, and then applies the mask and scaling. The register
 * results must already be in _RTSACPItemResultCollection before Read runs. Subclasses override the
 * protected virtual steps to build strings, dates or enum states.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.RTSACP
{
    public class CompositeIntegerReadCommand : ReadCommand
    {
        #region Public Constructors

        public CompositeIntegerReadCommand(IRTSACPDataSource dataSource) : base(dataSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Rebuilds the shared _ReadCommandParameters on each call and returns that same instance,
        /// so the next call replaces its contents. Each register is added once: bit fields sharing
        /// a register share one RTSACPItem, matched by Tag.
        /// </summary>
        public override RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                RTSACPCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);
                // An unknown item name is logged at debug level and skipped, so no parameter is
                // added for it.
                if (dataItemDefinition == null)
                {
                    Log.Debug(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                        + "." + MethodBase.GetCurrentMethod().Name,
                        String.Format(
                            "CompositeIntegerReadCommand::GetRTSACPItemCollection. RTSACPCommandDefinition is not found for {0} ",
                            item.Name));
                    continue;
                }

                foreach (BitItemDefinition compositeItem in dataItemDefinition.GetChildren())
                {
                    try
                    {
                        RTSACPCommandDefinition rtsACPCommandDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(compositeItem.Register.ToString());
                        if (rtsACPCommandDef != null)
                        {
                            RTSACPItem rtsACPItem = new RTSACPItem(rtsACPCommandDef);

                            // The list is cleared only once per call, so a register shared by
                            // several requested items is also read only once.
                            if (_ReadCommandParameters.Find(p => p.Tag == rtsACPItem.Tag) == null)
                            {
                                _ReadCommandParameters.Add(rtsACPItem);
                            }
                        }
                        else
                            Log.Debug(
                                Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                                + "." + MethodBase.GetCurrentMethod().Name,
                                String.Format(
                                    "CompositeIntegerReadCommand::GetReadParameters. RTSACPCommandDefinition is not found for {0} ",
                                    compositeItem.Name));
                    }
                    catch (ConfigurationException ce)
                    {
                        // A configuration error for one child is logged, and the loop goes on with
                        // the next child.
                        Log.ErrorException(
                            Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                            + "." + MethodBase.GetCurrentMethod().Name,
                            "Problem to Read Command Parameters :",
                            ce);
                    }
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Produces one value and one diagnostic entry per requested item, in the order of
        /// itemsToRead. The returned status is Good unless an item fails; when several fail, the
        /// status of the last failing item is kept.
        /// </summary>
        public override StatusCode Read(
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode foundStatusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                // Starts as Bad, so an item is reported Good only once its value has been built.
                DiagnosticInfo diagInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    // The "as" cast yields null for a definition of another kind, which makes
                    // GetItemValueResult throw a NullReferenceException that is caught below and
                    // marks the item Bad.
                    CompositeIntegerCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name)
                                                                           as CompositeIntegerCommandDefinition;
                    itemValueResult = GetItemValueResult(dataItemDefinition);
                    diagInfo.StatusCode = itemValueResult.StatusCode;
                    if (StatusCode.IsError(itemValueResult.StatusCode))
                        foundStatusCode = itemValueResult.StatusCode;
                }
                catch (Exception e)
                {
                    // A configuration failure carries its own DiagnosticInfo, which replaces the
                    // default; any other exception leaves a plain Bad diagnostic.
                    if (e is ConfigurationException ce)
                        diagInfo = ce.DiagnosticInfo;
                    else
                        diagInfo.StatusCode = StatusCode.Bad;
                    foundStatusCode = StatusCode.Bad;
                    // A placeholder Bad result keeps values aligned with itemsToRead even when no
                    // value could be produced.
                    itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = item.Name };
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                        + MethodBase.GetCurrentMethod().Name,
                        "Error :",
                        e);
                }
                finally
                {
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagInfo);
                }
            }

            return foundStatusCode;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// The call to UpdateCompositeItemDefinitions sits outside the try, so a failure there,
        /// including a null definition, reaches Read, which marks the item Bad. The first child
        /// whose result is not Good ends the method early with a result that has no value and
        /// carries that child's status. Exceptions inside the try are logged, and whatever result
        /// was built so far, possibly null, is returned.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;

            //// Since Composite Integer and Composite String depends on Children Item
            //// States of the children need to be update to get the Composite Object State
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();

            try
            {
                foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // Results are looked up by the same string form of the register that
                    // GetReadCommandParameters used.
                    int tempIndex = _RTSACPItemResultCollection.IndexOf(bitItemDefinition.Register.ToString());
                    if (tempIndex < 0)
                    {
                        // A register with no result is skipped, and that child's Data is left as
                        // it was.
                        continue;
                    }

                    RTSACPItemValueResult tempResult = _RTSACPItemResultCollection.ElementAt(tempIndex);
                    if (tempResult == null || !StatusCode.IsGood(tempResult.StatusCode))
                    {
                        Log.Error(
                            Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                            + "." + MethodBase.GetCurrentMethod().Name,
                            $"CompositeIntegerReadCommand::GetItemValueResult: Failed to read object {bitItemDefinition.Number} for  {compositeIntDataItemDef.Name}");
                        itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = tempResult.StatusCode };
                        return itemValueResult;
                    }

                    SetCompositeChildItemData(bitItemDefinition, tempResult);
                }

                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);

                //Apply the Mask on the Item to extract the bit 
                if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    // Keeps only the masked bits, so 0x1234 with MaskValue 0x00F0 becomes 0x0030.
                    // A MaskValue of zero or less leaves the value unchanged.
                    int value = Convert.ToInt32(itemValueResult.Value);
                    itemValueResult.Value = value & compositeIntDataItemDef.MaskValue;
                }

                if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType)
                    && (compositeIntDataItemDef.ParameterType.Equals("Float")
                        || compositeIntDataItemDef.ParameterType.Equals("2ByteFloat")))
                {
                    // Scaling divides by ScalingFactor. ParameterType is matched exactly, and any
                    // other type is left unscaled. The float types give a fractional double, so
                    // 250 with factor 10 becomes 25.0.
                    itemValueResult.Value = Convert.ToDouble(
                        Convert.ToSingle(itemValueResult.Value) / Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType)
                         && compositeIntDataItemDef.ParameterType.Equals("UInt32"))
                {
                    // The integer types use integer division, which truncates, so 257 with factor
                    // 10 becomes 25. A zero factor throws DivideByZeroException; the catch logs
                    // it, and the masked, unscaled value stays in the result.
                    itemValueResult.Value = Convert.ToUInt32(itemValueResult.Value)
                                            / Convert.ToUInt32(compositeIntDataItemDef.ScalingFactor);
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType)
                         && compositeIntDataItemDef.ParameterType.Equals("Int32"))
                {
                    itemValueResult.Value = Convert.ToInt32(itemValueResult.Value) / Convert.ToInt32(compositeIntDataItemDef.ScalingFactor);
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType)
                         && compositeIntDataItemDef.ParameterType.Equals("UInt16"))
                {
                    // C# promotes 16-bit operands to int, so this quotient is stored as an int.
                    itemValueResult.Value = Convert.ToUInt16(itemValueResult.Value)
                                            / Convert.ToUInt16(compositeIntDataItemDef.ScalingFactor);
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType)
                         && compositeIntDataItemDef.ParameterType.Equals("Int16"))
                {
                    itemValueResult.Value = Convert.ToInt16(itemValueResult.Value) / Convert.ToInt16(compositeIntDataItemDef.ScalingFactor);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                    + MethodBase.GetCurrentMethod().Name,
                    "Exception raised:" + ex.Message,
                    ex);
            }

            return itemValueResult;
        }

        /// <summary>
        /// Returns the register's bits indexed from the least significant bit. A value that is not
        /// a byte[] returns null, which SetCompositeChildItemData records as a missing child.
        /// </summary>
        protected virtual BitArray GetRTSACPItemValueAsBitArray(BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
        {
            if (!(itemValueResult.Value is byte[] itemValue))
            {
                //// Composite object is considered invalid if values of all bytes are not available.
                return null;
            }

            //// If either one bit or all bits of a register is read They will return an byte array.
            //// For Single bit the size must be 1, We need not worry about identifying whether we need single bit or complete register
            if (itemValueResult.Tag.DataType == "Bool")
            {
                BitArray array = new BitArray(1);
                array.Set(0, Convert.ToBoolean(itemValue[0]));
                return array;
            }

            // BitArray numbers bits from bit 0 of the first byte, so reversing first makes the
            // last received byte the low one. Bytes 0x12, 0x34 put 0x34 at indices 0 to 7 and 0x12
            // at 8 to 15, so index n is bit n of 0x1234.
            return new BitArray(itemValue.Reverse().ToArray());
        }

        /// <summary>
        /// Rounds a bit count up to whole bytes: 12 and 16 give 2, 17 gives 3, and 0 gives 0.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int byteCount = bitCount / 8;
            if (bitCount % 8 != 0) byteCount++;
            return byteCount;
        }

        /// <summary>
        /// Copies Size bits starting at BitPosition into the child's Data. With BitPosition 4 and
        /// Size 3, register bits 4, 5 and 6 become bits 0, 1 and 2. A missing register value stores
        /// null, which later makes the composite Bad.
        /// </summary>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, RTSACPItemValueResult itemValueResult)
        {
            BitArray bitArray = GetRTSACPItemValueAsBitArray(bitItemDefinition, itemValueResult);
            if (bitArray == null)
            {
                bitItemDefinition.Data = null;
                return;
            }

            BitArray subBitArray = new BitArray(bitItemDefinition.Size);
            for (int index = bitItemDefinition.BitPosition; index - bitItemDefinition.BitPosition < bitItemDefinition.Size; index++)
            {
                // Bits past the end of the register value are logged and left false, and the copy
                // does not stop.
                if (index < bitArray.Count)
                {
                    subBitArray.Set(index - bitItemDefinition.BitPosition, bitArray.Get(index));
                }
                else
                {
                    Log.Error(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                        + "." + MethodBase.GetCurrentMethod().Name,
                        $"CompositeIntegerReadCommand::SetCompositeChildItemData: Failed to read register {bitItemDefinition.Register} ");
                }
            }

            bitItemDefinition.Data = subBitArray;
        }

        /// <summary>
        /// Joins the children's fields in definition order, with the first child in the lowest
        /// bits, then converts the result to a value. A child without BitArray data gives a Bad
        /// result with no value.
        /// </summary>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult valueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            // Children of 4 and 8 bits give totalSize 12 and a two-byte buffer, with the second
            // child at bits 4 to 11.
            int totalSize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            int byteArraySize = GetBytesCount(totalSize);
            byte[] byteArray = new byte[byteArraySize];
            int startingBit = 0;
            bool[] boolArray = new bool[totalSize];
            try
            {
                foreach (var bitItemDefinition in compositeIntDataItemDef.BitItemDefinitions)
                {
                    if (!(bitItemDefinition.Data is BitArray childBitObject))
                    {
                        valueResult.StatusCode = StatusCode.Bad.Code;
                        return valueResult;
                    }

                    childBitObject.CopyTo(boolArray, startingBit);
                    startingBit += bitItemDefinition.Size;
                }

                BitArray subBitArray = new BitArray(boolArray);
                // CopyTo packs bits least significant first, so byteArray[0] holds bits 0 to 7.
                subBitArray.CopyTo(byteArray, 0);
                // A two-byte buffer is always flipped to most significant byte first; the
                // IsBigEndian swap below applies only to longer buffers.
                if (byteArray.Length == 2)
                    byteArray = byteArray.Reverse().ToArray();

                // In the case of big endian, the bytes are read in [b0,b1,b2 ...],
                // but they need to be in [b1,b0,b3,b2,...] when interpreting value
                if (compositeIntDataItemDef.IsBigEndian && byteArray.Length > 2)
                {
                    // The loop swaps byte pairs and steps by two; with an odd length the last
                    // byte stays in place.
                    for (int i = 0; i + 1 < byteArray.Length; i++)
                    {
                        Array.Reverse(byteArray, i, 2); i++;
                    }
                }

                // Decodes signed values from the buffer. At least two bytes are needed; otherwise
                // BitConverter.ToUInt16 throws and the catch marks the result Bad.
                if (compositeIntDataItemDef.DataType.Equals("SByte"))
                {
                    short actualValue = 0;
                    if (BitConverter.IsLittleEndian)
                    {
                        // A two-byte buffer is most significant first at this point, so on a
                        // little-endian host it is reversed back: bytes 0x00, 0xFE then read as
                        // 0x00FE.
                        Array.Reverse(byteArray);
                    }
                    ushort hexValue = BitConverter.ToUInt16(byteArray, 0);
                    // The sign comes from the top bits. With bit 15 set the value is a negative
                    // short, so 0xFFFE gives -2. Values from 0x80 to 0xFF are treated as 8-bit
                    // negatives, so 0x00FE also gives -2. Anything else stays a ushort, so 0x0100
                    // gives 256.
                    if (hexValue >> 15 == 1)
                    {
                        actualValue = (short)hexValue;
                        valueResult.Value = actualValue;
                    }
                    else if (hexValue >> 7 == 1)
                    {
                        actualValue = (sbyte)hexValue;
                        valueResult.Value = actualValue;
                    }
                    else
                    {
                        valueResult.Value = hexValue;
                    }
                }
                else
                {
                    valueResult.Value = GetHostValue(byteArray, compositeIntDataItemDef.DeviceToHostConverter);
                }
            }
            catch (Exception ex)
            {
                // A conversion failure marks the result Bad and leaves Value as it was.
                valueResult.StatusCode = StatusCode.Bad.Code;
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                    + MethodBase.GetCurrentMethod().Name,
                    "Exception raised:" + ex.Message,
                    ex);
            }

            return valueResult;
        }
    }

    #endregion Protected Methods
}
