/*
 * Reads composite integer items whose value is assembled from bit fields of other device objects.
 * GetReadCommandParameters expands each requested item into the distinct child objects that must
 * be fetched. Read then builds each item from results held in the inherited
 * _XTERS232ItemResultCollection, which this class only reads, so those results must be in place
 * before Read runs. GetItemValueResult walks the children, SetCompositeChildItemData cuts each
 * child's field into its BitItemDefinition.Data, and GetCompositeDataItemValueResult joins the
 * fields and converts them with GetHostValue. Subclasses replace some of these steps, for example
 * to work with byte slices instead of bits.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;


namespace SOLRELIO.XTERS232
{
    public class CompositeIntegerReadCommand : ReadCommand
    {
        public CompositeIntegerReadCommand(IXTERS232DataSource dataSource)
            : base(dataSource)
        {
        }

        public override XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // _ReadCommandParameters is an inherited list reused across calls; clearing it first
            // means the returned collection holds only this call's children, and a caller still
            // holding an earlier result sees it emptied.
            _ReadCommandParameters.Clear();

            XTERS232CommandDefinition definition = null;
            foreach (Item item in itemsToRead)
            {
                // Requested items are looked up by name; a name with no definition is logged at
                // debug level and skipped, so it adds no read parameters.
                definition = _DataSource.XTERS232Configuration.GetDataItemDefinition(item.Name);

                if (definition == null)
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                    $"CompositeIntegerReadCommand::GetXTERS232ItemCollection. XTERS232CommandDefinition is not found for {item.Name} ");
                    continue;
                }

                // Each child is cast to BitItemDefinition, and its Number, as a string, is the key
                // for the definition of the object whose bits it uses.
                foreach (BitItemDefinition bitItemDefinition in definition.GetChildren())
                {
                    try
                    {
                        XTERS232CommandDefinition def = _DataSource.XTERS232Configuration.GetDataItemDefinition(bitItemDefinition.Number.ToString());

                        if (def != null)
                        {
                            XTERS232Item iconRS232Item = new XTERS232Item(def);

                            // Deduplicating by Tag means an object used by two composites, or by
                            // two fields of one composite, is read once; children numbered 12, 12
                            // and 15 give two parameters.
                            if (_ReadCommandParameters.Find(p => p.Tag == iconRS232Item.Tag) == null)
                                _ReadCommandParameters.Add(iconRS232Item);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                 $"CompositeIntegerReadCommand::GetReadParameters. XTERS232CommandDefinition is not found for {bitItemDefinition.Name} ");
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        // A configuration failure for one child is logged, and the loop goes on
                        // with the next child and item.
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                    "Problem to Read Command Parameters :", ex);
                    }
                }
            }

            // Returns the field itself rather than a new collection, so the next call's Clear
            // empties what this call returned.
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Produces one value and one diagnostic per requested item, in the same order, and returns
        /// Good unless StatusCode.IsError holds for some item's status, in which case the last such
        /// status is returned.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnValue = StatusCode.Good;

            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemValueResult = null;
                // Starts as Bad; it is overwritten from the result's status on success, or by the
                // exception's diagnostic when a ConfigurationException is caught.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

                try
                {
                    // If the definition is not a CompositeIntegerCommandDefinition, the cast
                    // yields null, and the item is returned as Bad.
                    CompositeIntegerCommandDefinition compositeIntDataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(item.Name) as CompositeIntegerCommandDefinition;

                    // A definition of another type and a null from GetItemValueResult both yield a
                    // Bad result carrying the item name, so values never receives null on this
                    // path.
                    itemValueResult = (compositeIntDataItemDef != null ? GetItemValueResult(compositeIntDataItemDef) : null)
                                      ?? new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = item.Name };

                    diagnosticInfo.StatusCode = (StatusCode)itemValueResult.StatusCode;

                    if (StatusCode.IsError(itemValueResult.StatusCode))
                        returnValue = itemValueResult.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    diagnosticInfo = ex.DiagnosticInfo;

                    itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = item.Name };

                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                       "Error :", ex);
                }
                finally
                {
                    // Adding in finally keeps values and diagnosticInfoCollection aligned index by
                    // index with itemsToRead.
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns null when an exception is thrown before composition finishes, since the catch
        /// only logs; Read turns that null into a Bad result.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult iconRS232ItemValueResult = null;

            // This call sits before the try, so an exception from it reaches the caller instead of
            // being logged here.
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();

            try
            {
                foreach (BitItemDefinition iChildItem in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // Each child's object result is found by its Number as a string; a child with
                    // no result is skipped, and its Data is not changed.
                    int i = _XTERS232ItemResultCollection.IndexOf(iChildItem.Number.ToString());
                    if (i >= 0)
                    {
                        var value = _XTERS232ItemResultCollection.ElementAt(i);
                        // The first child whose read is not Good ends the walk: the composite
                        // takes that child's status and later children are not processed.
                        if (value == null || !StatusCode.IsGood(value.StatusCode))
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                                    $"CompositeIntegerReadCommand::GetItemValueResult: Failed to read object {iChildItem.Number} for  {compositeIntDataItemDef.Name}");

                            iconRS232ItemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = value.StatusCode };
                            return iconRS232ItemValueResult;
                        }

                        SetCompositeChildItemData(iChildItem, value);
                    }
                }

                iconRS232ItemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
                // A MaskValue of zero or less means no mask; a composed 0x1234 with MaskValue
                // 0x00FF becomes 0x34, that is 52.
                if (compositeIntDataItemDef.MaskValue > 0 && iconRS232ItemValueResult.Value != null)
                {
                    int value = Convert.ToInt32(iconRS232ItemValueResult.Value);
                    iconRS232ItemValueResult.Value = value & compositeIntDataItemDef.MaskValue;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown; the method returns whatever result it
                // already had, which is null unless composition had finished.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                "Exception raised:" + ex.Message, ex);
            }

            return iconRS232ItemValueResult;
        }

        /// <summary>
        /// For non-Bool tags, Length bytes are taken from Index. A two-byte slice is reversed
        /// because BitArray puts bit 0 in the lowest bit of its first byte: raw {0x12, 0x34}
        /// becomes {0x34, 0x12}, so bit 0 is the lowest bit of 0x1234. Other lengths keep the order
        /// received.
        /// </summary>
        protected virtual BitArray GetXTERS232ItemValueAsBitArray(BitItemDefinition bitItemDefinition, XTERS232ItemValueResult itemValueResult)
        {
            byte[] values = itemValueResult.Value != null ? itemValueResult.Value as byte[] : null;
            if (values == null)
                return null;

            if (itemValueResult.Tag.DataType != "Bool")
            {
                byte[] temp = new byte[bitItemDefinition.Length];

                for (int i = 0; i < bitItemDefinition.Length; i++)
                {
                    temp[i] = values[bitItemDefinition.Index + i];
                }

                return values == null ? null :
                                        bitItemDefinition.Length == 2 ? new BitArray(temp.Reverse().ToArray()) :
                                        new BitArray(temp.ToArray());

            }
            else
            {
                // A Bool tag becomes a one-bit array set when the first byte is nonzero; Index and
                // Length are not used.
                var arrTemp = new BitArray(1);
                arrTemp.Set(0, Convert.ToBoolean(values[0]));
                return arrTemp;
            }
        }

        /// <summary>
        /// Ceiling division of bits into bytes: 13 bits give 13 / 8 = 1 plus one for the remainder
        /// of 5, so 2 bytes, while 16 bits give exactly 2.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int bytesCount = bitCount / 8;

            if (bitCount % 8 != 0)
                bytesCount++;

            return bytesCount;
        }

        /// <summary>
        /// Stores in Data only this child's field, Size bits from BitPosition onward, moved down to
        /// bit 0; BitPosition 4 and Size 3 copy bits 4, 5 and 6 to bits 0, 1 and 2. A missing value
        /// sets Data to null, which GetCompositeDataItemValueResult reports as Bad.
        /// </summary>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, XTERS232ItemValueResult itemValueResult)
        {
            BitArray bitArray = GetXTERS232ItemValueAsBitArray(bitItemDefinition, itemValueResult);

            if (bitArray == null)
            {
                bitItemDefinition.Data = null;
                return;
            }

            BitArray data = new BitArray(bitItemDefinition.Size);
            for (int i = bitItemDefinition.BitPosition; i - bitItemDefinition.BitPosition < bitItemDefinition.Size; i++)
            {
                // BitArray.Get throws ArgumentOutOfRangeException when BitPosition plus Size runs
                // past the array, and GetItemValueResult's catch logs it.
                data.Set(i - bitItemDefinition.BitPosition, bitArray.Get(i));
            }

            bitItemDefinition.Data = data;
        }

        /// <summary>
        /// Concatenates the children's fields in definition order, first child in the lowest bits,
        /// into a buffer sized from the total bit count, then converts the buffer.
        /// </summary>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult returnValue = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            int totalBitMask = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            int totalBytesMask = GetBytesCount(totalBitMask);

            byte[] data = new byte[totalBytesMask];

            int offset = 0;
            bool[] boolArray = new bool[totalBitMask];

            try
            {
                foreach (BitItemDefinition childItem in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // Data must be a BitArray; null or any other type, such as the byte arrays
                    // CompositeStringReadCommand stores, makes the whole composite Bad with no
                    // Value.
                    BitArray bitArray = childItem.Data as BitArray;

                    if (bitArray != null)
                    {
                        // Children of Size 3 with bits 1,0,1 and Size 5 with bits 1,1,0,0,0 fill
                        // boolArray as 1,0,1,1,1,0,0,0, which packs into the single byte 0x1D,
                        // that is 29.
                        bitArray.CopyTo(boolArray, offset);
                        offset += childItem.Size;
                    }
                    else
                    {
                        returnValue.StatusCode = StatusCode.Bad.Code;

                        return returnValue;
                    }
                }

                BitArray boolBitArray = new BitArray(boolArray);
                boolBitArray.CopyTo(data, 0);

                // A two-byte result is reversed back to most significant byte first, mirroring the
                // reversal on input; other lengths stay least significant byte first.
                if (data.Length == 2)
                    data = data.Reverse().ToArray();

                // This item name is returned as four space-separated decimal bytes, such as 1 0
                // 255 7, instead of going through GetHostValue; with any other length its Value
                // stays null.
                if (returnValue.Name.Equals("VA_InternalRegisterStatus"))
                {
                    if (data != null && data.Length == 4)
                    {
                        returnValue.Value = data[0] + " " + data[1] + " " + data[2] + " " + data[3];
                    }
                }
                else
                {
                    returnValue.Value = GetHostValue(data, compositeIntDataItemDef.DeviceToHostConverter);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged, and the result built so far is returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                "Exception raised:" + ex.Message, ex);
            }

            return returnValue;
        }
    }
}
