/*
 * Turns composite integer items, each built from bit fields spread over one or more Modbus
 * registers, into single values. GetReadCommandParameters lists each distinct register that the
 * requested items' bit fields refer to. Read later rebuilds each item from the register results it
 * looks up in _ModbusItemResultCollection, so results for those registers should be in place
 * before Read runs. For each item, GetItemValueResult pulls each field's bits out of its register,
 * and GetCompositeDataItemValueResult joins them into bytes and then a value, which is masked and
 * scaled. _ReadCommandParameters is a shared field, cleared and refilled on each call to
 * GetReadCommandParameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Read command for composite integer items; the bit layout of each item comes from the
    /// BitItemDefinition children of its configuration definition.
    /// </summary>
    public class CompositeIntegerReadCommandRTSModbus : ReadCommand
    {
        public CompositeIntegerReadCommandRTSModbus(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Builds the register list for a batch. Each requested item's definition is looked up by
        /// name, and each child field's Register names another definition that becomes a
        /// ModbusItem. Items without a definition are logged and skipped, and a
        /// ConfigurationException on one field skips just that field.
        /// </summary>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a field reused between calls, so clearing it keeps registers from
            // an earlier batch out of this one; a caller still holding the returned reference sees
            // it change on the next call.
            _ReadCommandParameters.Clear();
            foreach (var item in itemsToRead)
            {
                var compositeInt = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);

                if (compositeInt == null)
                {
                    Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, String.Format("CompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                foreach (IConfigurationElement bItem in compositeInt.GetChildren())
                {
                    // Every child is cast to BitItemDefinition; a child of another type throws
                    // InvalidCastException, which this loop's catch does not handle.
                    var bitItemDefinition = (BitItemDefinition)bItem;
                    try
                    {
                        var commandDefinition
                            = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);

                        if (commandDefinition != null)
                        {
                            var modbusItem = new ModbusItem(commandDefinition);
                            // When several fields name registers with the same Tag, whether in one
                            // item or in different items, only the first ModbusItem is kept, so
                            // each register appears once in the batch.
                            if (_ReadCommandParameters.Find(p => p.Tag == modbusItem.Tag) == null)
                            {
                                _ReadCommandParameters.Add(modbusItem);
                            }
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name, String.Format("CompositeIntegerReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", bitItemDefinition.Name));
                        }
                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name, "Problem to Read Command Parameters :", ex);
                    }
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Produces one result and one diagnostic for each requested item, in request order. The
        /// returned status is Good unless some item's result is an error; in that case it is the
        /// status of the last such item.
        /// </summary>
        public override StatusCode Read(OperationContext context,
                                        ItemCollection itemsToRead,
                                        out ItemValueResultCollection values,
                                        out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            var statusCodeResult = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (var item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                var diagnosticInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };

                try
                {
                    var compositeIntDataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as
                        CompositeIntegerCommandDefinitionRTSModbus;

                    // A missing definition, or one of another type, gives a Bad result for the
                    // item.
                    itemResult = compositeIntDataItemDef != null ? GetItemValueResult(compositeIntDataItemDef) : new ItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = item.Name };

                    diagnosticInfo.StatusCode = itemResult.StatusCode;
                    if (StatusCode.IsError(itemResult.StatusCode))
                    {
                        statusCodeResult = itemResult.StatusCode;
                    }
                }
                catch (ConfigurationException ex)
                {
                    // The exception's own DiagnosticInfo replaces the local one, and the item gets
                    // a Bad result with no value.
                    diagnosticInfo = ex.DiagnosticInfo;
                    itemResult = new ItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = item.Name };
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, "Error :", ex);
                }
                finally
                {
                    // Adding in finally means every pass adds exactly one result and one
                    // diagnostic, so both collections line up with itemsToRead.
                    values.Add(itemResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }
            return statusCodeResult;
        }

        /// <summary>
        /// Reassembles one composite item from the read registers, then applies mask and scaling;
        /// returns a Bad result if an exception is raised.
        /// </summary>
        protected virtual ItemValueResult GetItemValueResult(CompositeIntegerCommandDefinitionRTSModbus compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;

            // This call runs before the try, so an exception from it is not turned into a Bad
            // result here; it reaches Read, whose catch handles only ConfigurationException.
            compositeIntDataItemDef.UpdateCompositeItemDefinitions();

            try
            {
                foreach (var cItem in compositeIntDataItemDef.BitItemDefinitions)
                {
                    // Each field's register is looked up in the register results by register. A
                    // register not found there is skipped, and that field's Data is not changed by
                    // this pass.
                    var modbusResultItemIndex = _ModbusItemResultCollection.IndexOf(cItem.Register);
                    if (modbusResultItemIndex >= 0)
                    {
                        var modbusItemResult = _ModbusItemResultCollection.ElementAt(modbusResultItemIndex);

                        // The first field whose register failed ends the method, which returns
                        // that register's status under the composite name instead of a partial
                        // value.
                        if (modbusItemResult == null || StatusCode.IsGood(modbusItemResult.StatusCode) == false)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name, String.Format("CompositeIntegerReadCommand::GetItemValueResult: Failed to read Register {0} for  {1}", cItem.Register, compositeIntDataItemDef.Name));
                            itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = (StatusCode)modbusItemResult.StatusCode };
                            return itemValueResult;
                        }

                        SetCompositeChildItemData(cItem, modbusItemResult);
                    }
                }

                // Set composite data with aggregated child items
                itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);

                // A MaskValue of zero or less means no mask. For example, a value of 0x1234 with
                // MaskValue 0x00FF becomes 0x34. The value is converted to Int32 first, so the
                // masked result is an int whatever type it had before.
                if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
                {
                    var compositeValue = Convert.ToInt32(itemValueResult.Value);

                    itemValueResult.Value = compositeValue & compositeIntDataItemDef.MaskValue;
                }

                // ParameterType picks the scaling. Float and 2ByteFloat divide as floating point,
                // so 1234 with ScalingFactor 10 gives 123.4. The integer types use integer
                // division, which truncates, so the same inputs give 123. Any other or empty
                // ParameterType leaves the value unscaled.
                if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType) && (compositeIntDataItemDef.ParameterType.Equals("Float") || compositeIntDataItemDef.ParameterType.Equals("2ByteFloat")))
                {
                    itemValueResult.Value = Convert.ToDouble(Convert.ToSingle(itemValueResult.Value) / Convert.ToDouble(compositeIntDataItemDef.ScalingFactor));
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType) && compositeIntDataItemDef.ParameterType.Equals("UInt32"))
                {
                    // An integer ScalingFactor of zero makes this division throw
                    // DivideByZeroException, which the catch below turns into a Bad result.
                    itemValueResult.Value = Convert.ToUInt32(itemValueResult.Value) / Convert.ToUInt32(compositeIntDataItemDef.ScalingFactor);
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType) && compositeIntDataItemDef.ParameterType.Equals("Int32"))
                {
                    itemValueResult.Value = Convert.ToInt32(itemValueResult.Value) / Convert.ToInt32(compositeIntDataItemDef.ScalingFactor);
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType) && compositeIntDataItemDef.ParameterType.Equals("UInt16"))
                {
                    // UInt16 and Int16 operands are promoted to int, so this branch and the next
                    // store an int, not a 16-bit value.
                    itemValueResult.Value = Convert.ToUInt16(itemValueResult.Value) / Convert.ToUInt16(compositeIntDataItemDef.ScalingFactor);
                }
                else if (!string.IsNullOrEmpty(compositeIntDataItemDef.ParameterType) && compositeIntDataItemDef.ParameterType.Equals("Int16"))
                {
                    itemValueResult.Value = Convert.ToInt16(itemValueResult.Value) / Convert.ToInt16(compositeIntDataItemDef.ScalingFactor);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, not rethrown; the caller then receives a Bad result.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                itemValueResult = new ItemValueResult(compositeIntDataItemDef.Name) { StatusCode = (StatusCode)StatusCode.Bad.Code };
            }

            return itemValueResult;
        }

        /// <summary>
        /// Turns a register result into bits numbered from the low end of a register whose bytes
        /// arrive high byte first. The bytes are reversed because BitArray numbers bits from the
        /// low bit of its first byte. For example, {0x12, 0x34} becomes {0x34, 0x12}, so bits 0-7
        /// come from 0x34 and bits 8-15 from 0x12. A null value, or one that is not a byte array,
        /// gives null.
        /// </summary>
        protected virtual BitArray GetModbusItemValueAsBitArray(ModbusItemValueResult itemValueResult)
        {
            var byteArr = (itemValueResult.Value == null) ? null : itemValueResult.Value as byte[];

            if (itemValueResult.Tag.LocationType != LocationType.Coil)
            {
                return byteArr == null ? null : new BitArray(byteArr.Reverse().ToArray());
            }

            if (byteArr == null)
            {
                return null;
            }

            // A coil yields a single bit, which is set when the first byte is nonzero.
            var theItemValueAsBitArray = new BitArray(1);

            theItemValueAsBitArray.Set(0, Convert.ToBoolean(byteArr[0]));

            return theItemValueAsBitArray;
        }

        /// <summary>
        /// Rounds a bit count up to whole bytes: 12 bits give 2 bytes, 16 give 2, 17 give 3 and 0
        /// gives 0.
        /// </summary>
        protected int GetBytesCount(int bitCount)
        {
            var byteCount = bitCount / 8;
            if (bitCount % 8 != 0)
            {
                byteCount++;
            }

            return byteCount;
        }

        /// <summary>
        /// Stores in the field's Data the Size bits that start at bit Index of its register,
        /// renumbered from 0. For example, Index 4 with Size 8 copies register bits 4-11 into
        /// positions 0-7. Data becomes null when the register has no usable value.
        /// </summary>
        protected virtual void SetCompositeChildItemData(BitItemDefinition bitItemDefinition, ModbusItemValueResult itemValueResult)
        {
            var itemValueAsBitArray = GetModbusItemValueAsBitArray(itemValueResult);
            if (itemValueAsBitArray == null)
            {
                bitItemDefinition.Data = null;
                return;
            }

            //BitItemDefinition.Index is bit index of compositeInt
            var newBitArray = new System.Collections.BitArray(bitItemDefinition.Size);
            for (var i = bitItemDefinition.Index; i - bitItemDefinition.Index < bitItemDefinition.Size; i++)
            {
                // Bits past the end of the register are logged and left false. The field still
                // gets Data, so the composite is not marked Bad for this.
                if (i < itemValueAsBitArray.Count)
                {
                    newBitArray.Set(i - bitItemDefinition.Index, itemValueAsBitArray.Get(i));
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                        MethodBase.GetCurrentMethod().Name, String.Format("CompositeIntegerReadCommand::SetCompositeChildItemData: Failed to read register {0} ", bitItemDefinition.Register));
                }
            }

            bitItemDefinition.Data = newBitArray;
        }

        /// <summary>
        /// Joins the fields' bits in BitItemDefinitions order, with the first field taking the
        /// lowest bits, then packs them into bytes and converts them. Any field with null Data
        /// makes the whole result Bad with no value.
        /// </summary>
        protected virtual ItemValueResult GetCompositeDataItemValueResult(CompositeIntegerCommandDefinitionRTSModbus compositeIntDataItemDef)
        {
            var compositeDataItemValueResult = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = (StatusCode)StatusCode.Good.Code
            };

            // The total bit width sets the buffer sizes; for example, fields of 4 and 8 bits give
            // 12 bits and 2 bytes.
            int sumSize = compositeIntDataItemDef.BitItemDefinitions.Sum(BI => BI.Size);
            var myBytes = new byte[GetBytesCount(sumSize)];

            int index = 0;
            var allBits = new bool[sumSize];

            try
            {
                //For each register ..
                foreach (var r in compositeIntDataItemDef.BitItemDefinitions)
                {
                    //Get bytes
                    var bits = r.Data as BitArray;
                    if (bits != null)
                    {
                        bits.CopyTo(allBits, index);
                        index += r.Size;
                    }
                    else
                    {
                        compositeDataItemValueResult.StatusCode = (StatusCode)StatusCode.Bad.Code;
                        return compositeDataItemValueResult;
                    }
                }

                //Convert bits to bytes
                var allBitsArray = new BitArray(allBits);
                // BitArray.CopyTo fills bytes from bit 0 upward, so myBytes starts with the low
                // byte.
                allBitsArray.CopyTo(myBytes, 0);

                // A two-byte result is reversed to put the high byte first whatever IsBigEndian
                // says; the IsBigEndian swap below applies only to longer results.
                if (myBytes.Length == 2)
                {
                    myBytes = myBytes.Reverse().ToArray();
                }

                // For results longer than two bytes, adjacent bytes are swapped, so {b0, b1, b2,
                // b3} becomes {b1, b0, b3, b2}.
                if (compositeIntDataItemDef.IsBigEndian)
                {
                    if (myBytes.Length > 2)
                    {
                        for (var i = 0; i + 1 < myBytes.Length; i++)
                        {
                            // The loop variable advances twice per pass, so each adjacent byte
                            // pair is swapped; an odd final byte stays in place.
                            Array.Reverse(myBytes, i++, 2);
                        }
                    }
                }
                // SByte data reads the first two bytes as a 16-bit value and takes the sign from
                // its bits. With bit 15 set it becomes a negative short, e.g. 0x8001 gives -32767.
                // Otherwise, a value of 0x80-0xFF is taken as a signed byte stored as a short,
                // e.g. 0x00F0 gives -16. Anything else stays unsigned, e.g. 0x0042 gives 66. A
                // null DataType, or fewer than two bytes, throws and ends in the Bad result from
                // the catch.
                if (compositeIntDataItemDef.DataType.Equals("SByte"))
                {
                    var result = (short)0;
                    // A two-byte result has its high byte first by now; reversing it lets
                    // BitConverter read the intended value on little-endian hosts, which read the
                    // low byte first.
                    if (BitConverter.IsLittleEndian)
                    {
                        Array.Reverse(myBytes);
                    }
                    var data = BitConverter.ToUInt16(myBytes, 0);
                    if (((data >> 15) & 1) == 1)
                    {
                        result = (short)data;
                        compositeDataItemValueResult.Value = result;
                    }
                    else
                    {
                        if ((data >> 7) == 1)
                        {
                            result = (sbyte)data;
                            compositeDataItemValueResult.Value = result;
                        }
                        else
                        {
                            compositeDataItemValueResult.Value = data;
                        }
                    }
                }
                else
                {
                    // Every other data type is converted from the byte buffer through
                    // GetHostValue, using the definition's DeviceToHostConverter.
                    compositeDataItemValueResult.Value = GetHostValue(myBytes, compositeIntDataItemDef.DeviceToHostConverter);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                compositeDataItemValueResult.StatusCode = (StatusCode)StatusCode.Bad.Code;
            }

            return compositeDataItemValueResult;
        }

    }
}
