/*
 * Builds integer values out of bit fields that live in separate Modbus registers or coils.
 * GetReadCommandParameters turns each requested item's child bit definitions into a de-duplicated
 * list of register reads, kept in the base class's shared _ReadCommandParameters. Read then
 * handles each item again. GetItemValueResult copies each field's bits out of the matching entry
 * in _ModbusItemResultCollection into the field definition's Data, and
 * GetCompositeDataItemValueResult packs those fields into bytes and converts them. Read therefore
 * depends on _ModbusItemResultCollection already holding results for the registers that
 * GetReadCommandParameters listed.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
	/// Create Register Collection item which are having distinct register reference.
    /// </summary>
    public class CompositeIntegerReadCommand : ReadCommand
    {

        public CompositeIntegerReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        { }

        /// <summary>
        /// Clears and refills the shared _ReadCommandParameters on each call, so entries from an
        /// earlier call do not carry over; the same collection object is returned.
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(
            ItemCollection itemsToRead)
        {
            this._ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                // An item with no configured definition is logged and skipped, so the returned
                // list can be shorter than itemsToRead or empty.
                var modbusDataItemDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                if (modbusDataItemDef == null)
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("CompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                   // Each child of the composite is a bit field whose Register names a separate
                   // data item definition; that register is what gets read, not the composite
                   // itself.
                   foreach (var child in modbusDataItemDef.GetChildren())
                {
                    // Every child must be a BitItemDefinition; this direct cast sits outside the
                    // try, so an InvalidCastException from it leaves the method.
                    BitItemDefinition modbusDataItemDef1 = (BitItemDefinition)child;
                    try
                    {
                        var definition = this._DataSource.ModbusConfiguration.GetDataItemDefinition(modbusDataItemDef1.Register);
                        if (definition != null)
                        {
                            ModbusItem modbusItem = new ModbusItem(definition);
                            // Several bit fields can share one register; the Tag check keeps a
                            // single read for it, e.g. fields at bits 0-3 and 4-7 of one register
                            // add one ModbusItem.
                            if (this._ReadCommandParameters.Find(
                                p => p.Tag == modbusItem.Tag) == null)
                            {
                                this._ReadCommandParameters.Add(modbusItem);
                            }
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("CompositeIntegerReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", modbusDataItemDef1.Name));
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        // A configuration error drops only this child; the remaining children and
                        // items are still processed.
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem to Read Command Parameters :", ex);
                    }
                }
            }
            return this._ReadCommandParameters;

        }

        /// <summary>
        /// Returns one value and one diagnostic per requested item, in input order; the returned
        /// status stays Good unless an item's result has an error status, and then it is the last
        /// such status seen.
        /// </summary>
        public override StatusCode Read(SOLRELIO.Common.OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values,out  DiagnosticInfoCollection diagnosticInfoCollection)
         {
             var result = SOLRELIO.Common.StatusCode.Good;
             values = new ItemValueResultCollection();
             diagnosticInfoCollection = new DiagnosticInfoCollection();
             foreach (Item item in itemsToRead)
             {
                 ItemValueResult itemValueResult = null;
                 var diagnosticInfo = new DiagnosticInfo { StatusCode =  SOLRELIO.Common.StatusCode.Bad };
                 try
                 {
                     var modbusDataItemDef = this._DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as CompositeIntegerCommandDefinition;
                     // A missing definition, or one that is not composite, gives a Bad result
                     // for the item.
                     itemValueResult = modbusDataItemDef != null ? GetItemValueResult(modbusDataItemDef) : new ItemValueResult {StatusCode =  SOLRELIO.Common.StatusCode.Bad, Name = item.Name };
                     diagnosticInfo.StatusCode = itemValueResult.StatusCode;
                     if (SOLRELIO.Common.StatusCode.IsError(itemValueResult.StatusCode))
                     {
                         result = itemValueResult.StatusCode;
                     }
                 }
                 catch (ConfigurationException ex)
                 {
                     diagnosticInfo = ex.DiagnosticInfo;
                     itemValueResult = new ItemValueResult {StatusCode =  SOLRELIO.Common.StatusCode.Bad, Name = item.Name };
                     Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error :", ex);
                 }
                 finally
                 {
                     // Adding in finally keeps values and diagnosticInfoCollection the same length
                     // as itemsToRead, even when the ConfigurationException handler ran.
                     values.Add(itemValueResult);
                     diagnosticInfoCollection.Add(diagnosticInfo);
                 }
             }
             return result;
         }

        /// <summary>
        /// Fills each bit field's Data from the register results, then packs the fields into one
        /// value; an exception inside the try is logged and gives a Bad result for the composite.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;
            // Called before BitItemDefinitions is enumerated; because it is outside the try, any
            // exception it throws goes to Read rather than to the catch below.
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();
            try
            {
                foreach (BitItemDefinition bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // A register absent from the results (index below zero) is passed over, and
                    // that field's Data is left as it was.
                    int index = this._ModbusItemResultCollection.IndexOf(bitItemDef.Register);
                    if (index >= 0)
                    {
                        ModbusItemValueResult modbusItemValueResult =
                            this._ModbusItemResultCollection.ElementAt(index);

                        // The first register whose result is not Good ends the whole composite
                        // with that register's status; later fields are not touched.
                        if (modbusItemValueResult == null || !SOLRELIO.Common.StatusCode.IsGood(modbusItemValueResult.StatusCode))
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("CompositeIntegerReadCommand::GetItemValueResult: Failed to read Register {0} for  {1}", bitItemDef.Register, compositeIntDataItemDef.Name));
                            itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) {StatusCode =  (SOLRELIO.Common.StatusCode)modbusItemValueResult.StatusCode};
                            
                            return itemValueResult;
                        }

                        // Writes this field's bits into bitItemDef.Data, which
                        // GetCompositeDataItemValueResult reads next.
                        SetCompositeChildItemData(bitItemDef, modbusItemValueResult);

                    }
                }
                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
                // A MaskValue of zero or less means no mask. Example: value 0x1F3 with MaskValue
                // 0xFF becomes 0xF3. Convert.ToInt32 throws for a value outside the int range, and
                // the catch then reports Bad.
                if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    int prevalue = Convert.ToInt32(itemValueResult.Value);
                    itemValueResult.Value = prevalue & compositeIntDataItemDef.MaskValue;
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) {StatusCode =  SOLRELIO.Common.StatusCode.Bad};
            }
            return itemValueResult;
        }

        /// <summary>
        /// Turns register bytes into bits so that bit i is bit i of the big-endian value: bytes
        /// {0x12, 0x34} read as 0x1234, so bit 0 is the low bit of 0x34 and bit 8 is the low bit of
        /// 0x12.
        /// </summary>
        protected virtual BitArray GetModbusItemValueAsBitArray(ModbusItemValueResult itemValueResult)
        {
            byte[] itemValue = itemValueResult.Value != null ? itemValueResult.Value as byte[] : null;

            // For a non-coil, a missing value or a value that is not a byte array returns null.
            if (itemValueResult.Tag.LocationType != LocationType.Coil)
            {
                if (itemValue != null)
                {

                    return new BitArray(itemValue.Reverse().ToArray());
                }
                return null;
            }
            if (itemValue == null)
            {

                return null;
            }
            // A coil becomes a one-bit array that is true when its first byte is non-zero; only
            // byte 0 is looked at.
            var bitRegValue = new BitArray(1);
            bitRegValue.Set(0, Convert.ToBoolean(itemValue[0]));
            return bitRegValue;
        }
        /// <summary>
        /// Rounds up to whole bytes: 12 bits gives 1 + 1 = 2 bytes, 16 bits gives 2, and 0 gives 0.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            int byteCount = bitCount / 8;
            if (bitCount % 8 != 0) byteCount++;
            return byteCount;
        }
        /// <summary>
        /// Copies Size bits starting at Index into a new array starting at 0; e.g. Index 4 and Size
        /// 3 take register bits 4, 5 and 6. An Index plus Size beyond the register's bit count
        /// makes Get throw, which GetItemValueResult logs as Bad.
        /// </summary>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult)
        {
            var modbusRegValue = GetModbusItemValueAsBitArray(itemValueResult);
            if (modbusRegValue == null)
            {
                // Clearing Data makes GetCompositeDataItemValueResult report the composite as Bad
                // instead of reusing old bits.
                bitItemDefinition.Data = null;
                return;
            }

            var arrayData = new BitArray(bitItemDefinition.Size);
            for (int i = bitItemDefinition.Index; i - bitItemDefinition.Index < bitItemDefinition.Size; i++)
            {
                arrayData.Set(i - bitItemDefinition.Index, modbusRegValue.Get(i));
            }
            bitItemDefinition.Data = arrayData;
        }
        /// <summary>
        /// Concatenates the fields in BitItemDefinitions order, with the first field in the lowest
        /// bits. It then packs them into big-endian bytes and converts them with the definition's
        /// DeviceToHostConverter.
        /// </summary>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            var itemValueResult = new ItemValueResult {Timestamp = DateTime.Now, TimestampSpecified = true, QualitySpecified = false, Name = compositeIntDataItemDef.Name, StatusCode =  SOLRELIO.Common.StatusCode.Good};
            int bitCount = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            byte[] byteData = new byte[GetBytesCount(bitCount)];
            int startIndex = 0;
            bool[] data = new bool[bitCount];

            try
            {
                foreach (BitItemDefinition bitItemDef in compositeIntDataItemDef.BitItemDefinitions)
                {
                    BitArray bitArray = bitItemDef.Data as BitArray;
                    if (bitArray != null)
                    {
                        // Example: a first 4-bit field holding 0xA fills data[0..3] and a second
                        // 4-bit field holding 0x3 fills data[4..7], which packs into the byte
                        // 0x3A.
                        bitArray.CopyTo(data,startIndex);
                        startIndex += bitItemDef.Size;
                    }
                    else
                    {
                        // Any field without Data makes the whole composite Bad with no Value.
                        itemValueResult.StatusCode =  SOLRELIO.Common.StatusCode.Bad;
                        return itemValueResult;
                    }
                }
                var bitResult = new BitArray(data);
                // CopyTo puts bits 0-7 into byteData[0], so the bytes come out little-endian. The
                // reverse below makes them big-endian; e.g. 12 bits of 0xABC give {0xBC, 0x0A} and
                // then {0x0A, 0xBC}.
                bitResult.CopyTo(byteData,0);
                if (byteData.Length > 1)
                {
                    byteData = byteData.Reverse().ToArray();
                }

                itemValueResult.Value =
                    GetHostValue(byteData,compositeIntDataItemDef.DeviceToHostConverter);

            }

            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                itemValueResult.StatusCode =  SOLRELIO.Common.StatusCode.Bad;
            }
            return itemValueResult;
        }

   }
}
