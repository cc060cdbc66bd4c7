/*
 * Maps integer data items whose individual bits are defined by boolean expressions over Modbus
 * registers reached through the FF data source. For reading, GetReadCommandParameters walks each
 * item's OR-expression children and gathers the distinct registers they reference into the shared
 * _ModbusOverFFReadItemCollection. Read then evaluates each OR child as a compiled bool
 * expression, with GetBitValue taking register bytes from the inherited _ItemResultCollection, and
 * packs the resulting bits into one integer that may be masked. Write does a read-modify-write: it
 * reads the referenced registers, sets or clears the addressed bit in each from the incoming
 * integer, and writes the registers back either in one call or one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    /// <summary>
    /// This class will help the datasource to read the modbus data over the fieldbus
    /// </summary>
    public class BitCompositeIntegerReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BitCompositeIntegerReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public BitCompositeIntegerReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BitCompositeIntegerReadCommand"/> class.
        /// </summary>
        /// <param name="dataSource"></param>
        /// <param name="commandDefinition"></param>
        /// <param name="ffDeviceConfiguration"></param>
        /// <param name="channel"></param>
        public BitCompositeIntegerReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
        {

        }

        /// <summary>
        /// Loops through the item definitions and collects the modbus items referenced by their bit expressions.
        /// </summary>
        /// <param name="itemsToRead">item collection</param>
        /// <returns>modbus item collection</returns>
        public override ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is a field reused across calls, so it is emptied first and the same
            // instance is returned; a caller holding an earlier result sees its contents replaced.
            _ModbusOverFFReadItemCollection.Clear();
            foreach (var item in itemsToRead)
            {
                var itemDefinition =
                    _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                // Unknown item names are logged and skipped, so the returned collection holds
                // registers only for items that have a definition.
                if (itemDefinition == null)
                {
                    Log.Debug(String.Format("BitCompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                // Get the bit definitions.
                foreach (
                    var bitItemDefinition in
                        itemDefinition.Children.Select(ci => (OrExprDefinition)ci))
                {
                    // Registers are added once even when several bit expressions reference the
                    // same one.
                    ParseExprnAndAddModbusItem(bitItemDefinition);
                }
            }

            return _ModbusOverFFReadItemCollection;
        }

        /// <summary>
        /// Builds an expression to dynamically compile and run.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The items to read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info collection.</param>
        /// <returns>
        /// the status code indicating success or failure.
        /// </returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;

            // Both output collections are created before any early return, so callers never
            // receive null; the early Bad return below leaves them empty.
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            if (_FFDataSource == null || _FFDataSource.FFDeviceConfiguration == null)
            {
                return statusCode = StatusCode.Bad;
            }

            foreach (var item in itemsToRead)
            {
                ItemValueResult value = null;
                // Starts as Bad so any path that does not reach the success assignment reports Bad
                // for this item.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    var compositeIntDataItemDef =
                        _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as BitCompositeIntegerCommandDefinition;

                    if (compositeIntDataItemDef == null)
                    {
                        Log.Error(String.Format("BitCompositeIntegerReadCommand::Read: BitCompositeIntegerCommandDefinition is not defined for {0}.", item.Name));
                        value = new ItemValueResult { StatusCode = (uint)StatusCode.Bad.Code, Name = item.Name };
                        statusCode = StatusCode.Bad;
                        // A continue inside try still runs the finally block, so the Bad value and
                        // diagnostic are added and both collections keep one entry per requested
                        // item, in request order.
                        continue;
                    }

                    value = GetItemValueResult(compositeIntDataItemDef);

                    diagnosticInfo.StatusCode = value.StatusCode;
                    // The overall status takes the last error seen; a ConfigurationException below
                    // marks only the item and leaves the overall status unchanged.
                    if (StatusCode.IsError(value.StatusCode))
                    {
                        statusCode = value.StatusCode;
                    }

                }
                catch (ConfigurationException ex)
                {
                    // The exception's own diagnostic replaces the Bad preset so the caller sees
                    // its detail.
                    diagnosticInfo = ex.DiagnosticInfo;
                    value = new ItemValueResult { StatusCode = (uint)StatusCode.Bad.Code, Name = item.Name };

                    Log.ErrorException("Exception occured while reading BitCompositeIntegerReadCommand", ex);
                }
                finally
                {
                    // Runs after success, after the missing-definition continue and after a caught
                    // ConfigurationException; any other exception also adds the pair before it
                    // propagates.
                    values.Add(value);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }


            return statusCode;

        }

        /// <summary>
        /// Writes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemValueCollection">The item value collection.</param>
        /// <param name="itemResultCollection">The item result collection.</param>
        /// <param name="diagnosticCollection">The diagnostic collection.</param>
        /// <returns>
        /// Returns the status code indicating success or failure
        /// </returns>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemValueCollection, out ItemResultCollection itemResultCollection, out DiagnosticInfoCollection diagnosticCollection)
        {
            // Stays Bad when no items are given; otherwise the returned status is whatever the
            // last item processed set.
            StatusCode statusCode = StatusCode.Bad;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            foreach (var item in itemValueCollection)
            {
                // The preset code remains when no register write updates it, as when the
                // separate-write loop has no registers to send.
                ItemResult itemResult = new ItemResult(new ItemIdentifier(item.Name), 0x80000000u); ;
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(0x80000000u);
                ItemValueResultCollection readItemValueResultCollection = new ItemValueResultCollection();
                ModbusOverFFItemResult readModbusItemResult = null;
                try
                {
                    //first read the register to be modified
                    var readModbusItemCollection = GetModbusItemCollection(
                        item,
                        out readItemValueResultCollection,
                        out diagnosticInfo);
                    DiagnosticInfoCollection readDiagnosticInfoCollection = null;
                    ModbusOverFFItemValueResultCollection readModbusValue = null;

                    // Reads every register the item's bits touch so that bits not addressed by
                    // this item keep their current values after the write.
                    statusCode = _FFDataSource.Read(
                        context,
                        readModbusItemCollection,
                        out readModbusValue,
                        out readDiagnosticInfoCollection);

                    if (!StatusCode.IsGood(statusCode))
                    {
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", item.Name));
                        // Returns at once, so the current item and any later ones get no entry in
                        // the result and diagnostic collections.
                        return statusCode;
                    }

                    //Now get the value to be written
                    BitArray bits = new BitArray(BitConverter.GetBytes(Convert.ToInt32(item.Value))); ;
                    // bits holds the 32 bits of the integer in BitConverter's byte order; i walks
                    // the bit expressions in order across all OR children, so the n-th expression
                    // takes bit n of the value. On a little-endian host writing 5 sets the bits of
                    // expressions 0 and 2 and clears the rest.
                    int i = 0;
                    List<ModbusOverFFItemValue> writeModbusValue = new List<ModbusOverFFItemValue>();
                    var compositeIntDataItemDef =
                        _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as BitCompositeIntegerCommandDefinition;

                    if (compositeIntDataItemDef == null)
                    {
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", item.Name));
                        statusCode = StatusCode.Bad;
                        return statusCode;
                    }
                    foreach (var childItem in compositeIntDataItemDef.Children)
                    {
                        foreach
                            (var bitItemDefinition in ((OrExprDefinition)childItem).Children)
                        {
                            // Each child of an OR expression is cast to
                            // BitEqualExpressionDefinition here, giving the register name and bit
                            // index to change.
                            var bitExpression = (BitEqualExpressionDefinition)bitItemDefinition;

                            var modbusItemDef = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(bitExpression.Register);
                            if (modbusItemDef == null)
                            {
                                Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: ModbusDataItemDefinition is not found for {0}.", bitExpression.Register));
                                // i still advances so the following expressions keep their own bit
                                // positions in the value.
                                i++;
                                continue;
                            }

                            // Expressions on the same register share one pending value, so their
                            // bit changes accumulate into a single write for that register.
                            var modbusItem = writeModbusValue.Where(I => I.Tag.Name == bitExpression.Register).FirstOrDefault();
                            if (modbusItem == null)
                            {
                                modbusItem = new ModbusOverFFItemValue(modbusItemDef);
                                writeModbusValue.Add(modbusItem);

                                // The first time a register is touched, its current bytes come
                                // from the pre-write read and are folded big-endian into an int by
                                // ConvertToInteger.
                                var existingItemValue = readModbusValue.Where(RC => RC.Tag.Name == bitExpression.Register).FirstOrDefault().Value as byte[];

                                //Read the exisitng value
                                modbusItem.Value = ConvertToInteger(existingItemValue);
                            }

                            // Example: the register holds 0x0005 and Index is 1, so expectedVal is
                            // 2; a set bit gives 0x0007 and a clear bit leaves 0x0005; with Index
                            // 0 a clear bit gives 0x0004.
                            var expectedVal = 1 << bitExpression.Index;
                            var readVal = Convert.ToInt32(modbusItem.Value);

                            modbusItem.Value = Convert.ToBoolean(bits.Get(i)) ? (readVal | expectedVal) : (readVal & ~expectedVal);
                            i++;

                        }

                    }
                    // Continuous definitions send all modified registers in one write call and
                    // take the item's diagnostic from the first entry; otherwise each register is
                    // written on its own.
                    if (compositeIntDataItemDef.IsContinuous)
                    {
                        ModbusOverFFItemValueCollection ecv = new ModbusOverFFItemValueCollection();
                        foreach (var v in writeModbusValue)
                        {
                            ecv.Add(v);
                        }
                        ModbusOverFFItemResultCollection writeResults = null;
                        DiagnosticInfoCollection writeDiagnosticInfoCollection = null;
                        statusCode = _FFDataSource.Write(
                            context,
                            ecv,
                            out writeResults,
                            out writeDiagnosticInfoCollection);
                        itemResult.StatusCode = (uint)statusCode.Code;
                        diagnosticInfo = writeDiagnosticInfoCollection[0];
                    }
                    else
                    {
                        foreach (var modbusValue in writeModbusValue)
                        {
                            statusCode = _FFDataSource.Write(
                            context,
                            modbusValue,
                            out readModbusItemResult,
                            out diagnosticInfo);
                            // Each write overwrites statusCode, the item's status and
                            // diagnosticInfo, so the last register written decides what is
                            // reported for the item.
                            itemResult.StatusCode = (uint)readModbusItemResult.StatusCode;
                        }
                    }

                    // A failed write is only logged here; the item's status already carries the
                    // failure code.
                    if (!StatusCode.IsGood(statusCode))
                    {
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: Write is failed for {0}.", item.Name));
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException("BitCompositeIntegerWriteCommand::Write Item {0} is failed" + item.Name, ex);
                    // The exception's status and diagnostic replace the presets, while the
                    // returned statusCode keeps whatever the last call set.
                    itemResult.StatusCode = ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }

                itemResultCollection.Add(itemResult);
                diagnosticCollection.Add(diagnosticInfo);
            }
            return statusCode;
        }

        /// <summary>
        /// Gets the composite value.
        /// </summary>
        /// <param name="compositeIntDataItemDef">The composite int data item def.</param>
        /// <returns>returns the value associated with write</returns>
        private ItemValueResult GetItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult itemValueResult = null;
            bool bitFailed = false;

            // The list lives on the definition and is rebuilt on every read, so it reflects only
            // the latest evaluation.
            compositeIntDataItemDef.BitItemDefinitions = new List<BitItemDefinition>();
            foreach (OrExprDefinition childExprnDefinition in compositeIntDataItemDef.Children)
            {
                ExpressionDefinition exprDefinition = childExprnDefinition;
                // Each OR child yields one bit: the boolean result of its compiled expression.
                itemValueResult = RunExpression(exprDefinition);

                if (itemValueResult != null && itemValueResult.Value != null)
                {
                    BitItemDefinition bitItemDefinitionExpression = new BitItemDefinition();
                    bitItemDefinitionExpression.Name = childExprnDefinition.Name;
                    // Stored as bool text, which GetCompositeDataItemValueResult turns back into a
                    // bool with Convert.ToBoolean.
                    bitItemDefinitionExpression.Value = itemValueResult.Value.ToString();
                    compositeIntDataItemDef.BitItemDefinitions.Add(bitItemDefinitionExpression);
                }
                else
                {
                    // A failed bit is not added, so later bits move down one position in the list;
                    // the Bad status set below marks such a result.
                    bitFailed = true;
                }
            }


            // The composite value is still computed from the bits that succeeded, so a Bad result
            // can carry a value.
            itemValueResult = GetCompositeDataItemValueResult(compositeIntDataItemDef);
            if (bitFailed)
            {
                itemValueResult.StatusCode = (uint)StatusCode.Bad.Code;
            }
            //Now apply the mask to the value
            if (compositeIntDataItemDef.MaskValue > 0 && itemValueResult.Value != null)
            {
                // The mask applies only for a positive MaskValue and a non-null value. Example:
                // composite 11 (binary 1011) with mask 3 gives 3.
                int value = Convert.ToInt32(itemValueResult.Value);
                itemValueResult.Value = value & compositeIntDataItemDef.MaskValue;
            }

            return itemValueResult;
        }

        /// <summary>
        /// Gets the composite data item value result.
        /// </summary>
        /// <param name="compositeIntDataItemDef">The composite int data item def.</param>
        /// <returns>value associated with the command</returns>
        private ItemValueResult GetCompositeDataItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            // Each read gets a fresh Good result stamped with local time; GetItemValueResult may
            // downgrade it afterwards.
            var itemValue = new ItemValueResult
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = (uint)StatusCode.Good.Code
            };

            ItemValueResult itemvalueResult = itemValue;
            int count = compositeIntDataItemDef.BitItemDefinitions.Count;

            // BitArray.CopyTo needs at least one byte per eight bits, so GetBytesCount has to
            // return at least that many or the copy below throws.
            byte[] modbusValue = new byte[GetBytesCount(count)];
            int modccomItemListCount = 0;
            var bitArray = new bool[count];

            foreach (BitItemDefinition bitItemDefinitionExpression in compositeIntDataItemDef.BitItemDefinitions)
            {
                if (!string.IsNullOrEmpty(bitItemDefinitionExpression.Value))
                {
                    // Entries with empty text are skipped without advancing the index, so the
                    // unused trailing positions keep their false default.
                    bitArray[modccomItemListCount] = Convert.ToBoolean(bitItemDefinitionExpression.Value);
                    modccomItemListCount++;
                }
            }

            BitArray bits = new BitArray(bitArray);
            // CopyTo places bit 0 in the lowest bit of byte 0, so bytes come out least significant
            // first.
            bits.CopyTo(modbusValue, 0);
            if (modbusValue.Length > 1)
            {
                // Reversing puts the most significant byte first. Example: ten bits with bits 0
                // and 9 true copy to [0x01, 0x02] and become [0x02, 0x01]; a single byte needs no
                // reordering.
                modbusValue = modbusValue.Reverse().ToArray();
            }

            // The device-order bytes are handed to the definition's converter to produce the host
            // value.
            itemvalueResult.Value = GetHostValue(modbusValue, compositeIntDataItemDef.DeviceToHostConverter);
            return itemvalueResult;
        }

        /// <summary>
        /// This methods parses the expression elements and builds the ModbusItemCollection
        /// We are assuming only three levels as
        /// \Root\(Or)\AND(s)\(E)
        /// </summary>
        /// <param name="elementDefinition">The element definition.</param>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition elementDefinition)
        {
            // Covers the OR, AND and comparison levels: the element itself, its direct comparison
            // children, and for any other child its own children through recursion, so deeper
            // nesting is reached as well.
            if (elementDefinition is ComparisionExpressionDefinition)
            {
                AddModbusItem(elementDefinition as ComparisionExpressionDefinition);
            }

            elementDefinition.Children.ToList().ForEach(C =>
            {
                if (C is ComparisionExpressionDefinition)
                {
                    AddModbusItem(C as ComparisionExpressionDefinition);
                }
                else
                {
                    C.Children.ToList().ForEach(E =>
                    {
                        ParseExprnAndAddModbusItem(E as ExpressionDefinition);
                    });
                }
            });
        }

        /// <summary>
        /// Adds the register named by a comparison to the shared read collection once; a register
        /// without a definition is ignored without logging, and duplicates are detected by
        /// comparing Tag with ==.
        /// </summary>
        protected void AddModbusItem(ComparisionExpressionDefinition bitExpression)
        {
            ModbusOverFFItem ffItem = null;
            var dataItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(bitExpression.Register);
            if (dataItemDefinition != null)
            {
                ffItem = new ModbusOverFFItem(dataItemDefinition);
            }
            else
            {
                return;
            }
            if (_ModbusOverFFReadItemCollection.Find(p => p.Tag == ffItem.Tag) == null)
            {
                _ModbusOverFFReadItemCollection.Add(ffItem);
            }
        }

        /// <summary>
        /// Runs the expression.
        /// </summary>
        /// <param name="expressionDefinition">The expression definition.</param>
        /// <returns> Returns the item value result holding the value and status</returns>
        private ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            var value = new ItemValueResult { StatusCode = (uint)StatusCode.Bad.Code };
            try
            {
                // The expression tree from the inherited BuildExpression is compiled into a
                // parameterless bool delegate on every call.
                var func = Expression.Lambda<Func<bool>>(BuildExpression(expressionDefinition)).Compile();

                //Load the value 
                value.Value = func();
                value.StatusCode = (uint)StatusCode.Good.Code;

                value.Timestamp = DateTime.Now;
                value.TimestampSpecified = true;
                value.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                // Any failure in building, compiling or running is logged and leaves the Bad
                // status with a null Value, which GetItemValueResult counts as a failed bit.
                Log.ErrorException("Exception occured in RunExpression", ex);
            }
            return value;
        }

        /// <summary>
        /// Gets the bit value.
        /// </summary>
        /// <param name="bitExprn">The bit exprn.</param>
        /// <returns> Returns value</returns>
        protected override bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            // Looks up the register's read result by name among the results held in the inherited
            // _ItemResultCollection.
            var result = _ItemResultCollection.Where(I => I.Name == ((ComparisionExpressionDefinition)bitExprn).Register).FirstOrDefault();
            if (result == null || result.Value == null)
            {
                Log.Error(String.Format("BitCompositeIntegerReadCommand::GetBitValue: Failed to read register {0} ", bitExprn.Register));
            }
            // Register bytes arrive most significant first; reversing them makes Index count from
            // the least significant bit. Example: bytes [0x01, 0x80] become [0x80, 0x01], so Index
            // 7 and Index 8 are true and Index 0 is false.
            BitArray bitValue = new BitArray((result.Value as byte[]).Reverse().ToArray());
            return (bitValue.Get(bitExprn.Index));
        }

        /// <summary>
        /// Gets the modbus item collection.
        /// </summary>
        /// <param name="itemToRead">To read.</param>
        /// <param name="values">The values.</param>
        /// <param name="diagnosticInfo">The diagnostic info.</param>
        /// <returns> returns the modbus command based on the value to read</returns>
        private ModbusOverFFItemCollection GetModbusItemCollection(
            ItemValue itemToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfo diagnosticInfo)
        {
            // An unknown item returns an empty register collection and empty values, which Write
            // still passes to the data source read.
            ModbusOverFFItemCollection modbusItemCollection = new ModbusOverFFItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            var itemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(itemToRead.Name);

            if (itemDefinition == null)
            {
                return modbusItemCollection;
            }

            ItemValueResult itemvalue = new ItemValueResult(
                new ItemIdentifier(itemToRead.Name),
                0u);
            DiagnosticInfo diagInfo = new DiagnosticInfo(0u);
            itemvalue.ClientHandle = itemToRead.ClientHandle;
            itemvalue.ServerHandle = itemToRead.ServerHandle;

            // Walks the same OR-then-comparison levels as the write loop, so the registers read
            // match those Write later modifies.
            foreach (var IndexExpressionDefinition in (ReadOnlyCollection<IConfigurationElement>)itemDefinition.GetChildren())
            {
                var orExprDefinition = (OrExprDefinition)IndexExpressionDefinition;
                foreach (BitEqualExpressionDefinition item in (ReadOnlyCollection<IConfigurationElement>)orExprDefinition.GetChildren())
                {
                    try
                    {
                        var dataItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(((ComparisionExpressionDefinition)item).Register);
                        if (dataItemDefinition != null)
                        {
                            ModbusOverFFItem modbusItem = new ModbusOverFFItem(dataItemDefinition);
                            // Duplicate registers are skipped by comparing Tag with ==, giving one
                            // read per register.
                            if (modbusItemCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                            {
                                modbusItemCollection.Add(modbusItem);
                            }
                        }
                        else
                        {
                            Log.Debug(String.Format("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", ((ComparisionExpressionDefinition)item).Register));
                        }



                    }
                    catch (ConfigurationException ex)
                    {
                        Log.ErrorException("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} " + ((ComparisionExpressionDefinition)item).Register, ex);
                        // A ConfigurationException marks the item and the scan continues with the
                        // remaining expressions.
                        itemvalue.StatusCode = ex.StatusCode;
                        diagInfo = ex.DiagnosticInfo;
                    }
                }
            }

            // values gets exactly one entry once the definition exists, carrying the caller's
            // client and server handles.
            values.Add(itemvalue);
            diagnosticInfo = diagInfo;
            return modbusItemCollection;
        }

        private int ConvertToInteger(byte[] data)
        {
            // Folds bytes big-endian: [0x01, 0x2C] gives 300. With more than four bytes the
            // earliest ones are shifted out of the 32-bit int, and an empty array gives 0.
            int value = 0;
            for (int i = 0; i < data.Count(); i++)
            {
                value <<= 8;
                value |= data[i];
            }

            return value;
        }
    }
}
