/*
 * Maps a composite integer onto single bits of device registers carried as Modbus over HART.
 * Reading collects every register named by the item's bit expressions. It then evaluates each
 * expression to a boolean, packs the booleans into bytes with the first expression as the least
 * significant bit, converts them to a host value and optionally masks it. Writing is
 * read-modify-write: the named registers are read first, each bit of the supplied integer is set
 * or cleared in its register by position, and the changed registers are written back, together or
 * one at a time. GetBitValue looks register bytes up in the inherited _ItemResultCollection, so
 * those results have to be present before expressions are evaluated.
 */
namespace SOLRELIO.HART
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using SOLRELIO.Common;
    using SOLRELIO.Data;
    using SOLRELIO.Definitions;
    using SOLRELIO.Network;
    using System.Collections;
    #endregion

    /// <summary>
    /// Bit-level composite integer command: each bit of the value comes from, or goes to, one bit
    /// of a device register named in the item's definition.
    /// </summary>
    public class BitCompositeIntegerReadCommand : CompositeIntegerReadCommand
    {
        #region Public Methods and Operators
        #region Constructors and Destructors

        public BitCompositeIntegerReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        /// <summary>
        /// Passes all four collaborators straight to the base constructor; nothing else is set up
        /// here.
        /// </summary>
        public BitCompositeIntegerReadCommand(
            IDataSource dataSource,
            ModbusOverHartCommandDefinition commandDefinition,
            IHartDeviceConfiguration hartDeviceConfiguration,
            IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        #endregion

        /// <summary>
        /// Builds the list of registers that must be read before the given items can be evaluated.
        /// The shared collection is cleared first, so it holds only this call's registers, each tag
        /// once. Items without a definition are logged and skipped. The returned object is the
        /// field itself, so a later call replaces its contents.
        /// </summary>
        public override ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ModbusOverHartReadItemCollection.Clear();
            foreach (Item item in itemsToRead)
            {
                ModbusOverHartCommandDefinition definition = _HartDataSource.HartConfiguration.GetDataItemDefinition(
                    item.Name);

                if (definition == null)
                {
                    Log.Debug(String.Format("BitCompositeIntegerReadCommand::GetModbusItemCollection. ModbusCommandDefinition is not found for {0} ", item.Name));
                    continue;
                }

                // Each child is passed on as an ExpressionDefinition; comparison nodes nested
                // inside it are found by ParseExprnAndAddModbusItem.
                foreach (ExpressionDefinition exprnDefn in definition.Children)
                {
                    ParseExprnAndAddModbusItem(exprnDefn);
                }
            }

            return _ModbusOverHartReadItemCollection;
        }

        /// <summary>
        /// Evaluates each item from register values that are already available and returns one
        /// result and one diagnostic per item, in input order. The returned status is Good unless a
        /// definition was missing or an evaluation failed, in which case it carries the latest such
        /// error.
        /// </summary>
        public override StatusCode Read(
            OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item item in itemsToRead)
            {
                ItemValueResult result = null;
                // Starts Bad so that a path that does not replace it still reports failure.
                var diagnosticInfo = new DiagnosticInfo
                                                    {
                                                        StatusCode = StatusCode.Bad
                                                    };
                try
                {
                    var itemDefinition =
                        _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name) as BitCompositeIntegerCommandDefinition;
                    if (itemDefinition == null)
                    {
                        Log.Error(String.Format("BitCompositeIntegerReadCommand::Read: BitCompositeIntegerCommandDefinition is not found for {0}.", item.Name));
                        result = new ItemValueResult()
                                                  {
                                                      StatusCode =
                                                          StatusCode.Bad.Code,
                                                      Name = item.Name
                                                  };
                        statusCode = StatusCode.Bad;
                        // continue still runs the finally block, so the Bad result and its
                        // diagnostic are added for this item too.
                        continue;
                    }
                    result = GetItemValueResult(itemDefinition);
                    diagnosticInfo.StatusCode = result.StatusCode;
                    if (StatusCode.IsError(result.StatusCode))
                        statusCode = result.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    // The exception's diagnostic replaces the default one; the overall status is
                    // left as it was.
                    diagnosticInfo = ex.DiagnosticInfo;
                    result = new ItemValueResult()
                                              {
                                                  StatusCode =
                                                      StatusCode.Bad.Code,
                                                  Name = item.Name
                                              };
                    Log.ErrorException(
                        "Exception occurred while reading BitCompositeIntegerReadCommand", ex);
                }
                finally
                {
                    // Runs after success, after continue and after a caught exception, which keeps
                    // values and diagnostics aligned with itemsToRead.
                    values.Add(result);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
                
            }
            return statusCode;
        }

        /// <summary>
        /// Writes each composite integer by read-modify-write. Its registers are read from the
        /// device, the bits named by the definition are changed to match the supplied value, and
        /// whole register values are written back, so bits that no definition names keep their
        /// device state.
        /// </summary>
        public override StatusCode Write(OperationContext context,
                                                 ItemValueCollection itemValueCollection,
                                                 out ItemResultCollection itemResultCollection,
                                                 out DiagnosticInfoCollection diagnosticCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            StatusCode preReadStatus = StatusCode.Good;
            itemResultCollection = new ItemResultCollection();
            diagnosticCollection = new DiagnosticInfoCollection();
            ItemResult itemResult;
            DiagnosticInfo diagnosticInfo;
            ItemValueResultCollection itemValues;
            ModbusOverHartItemResult modbusResult;
            ModbusOverHartItemCollection modbusItems;
            DiagnosticInfoCollection modbusDiagInfo;
            ModbusOverHartItemValueResultCollection modbusReadReult;
            foreach (ItemValue itemValue in itemValueCollection)
            {
               // Each item starts with a failed result, which is kept only if no later step sets a
               // status.
               itemResult = new ItemResult(new ItemIdentifier(itemValue.Name),
                                           0x80000000u);
               diagnosticInfo = new DiagnosticInfo(0x80000000u);
               itemValues = new ItemValueResultCollection();
               modbusResult = null;

                try
                {
                    // Collects the distinct registers named by the item's bit definitions; all of
                    // them are read before any bit is changed.
                    modbusItems = GetModbusItemCollection(itemValue, 
                                                          out itemValues,
                                                          out diagnosticInfo);
                    modbusDiagInfo = null;
                    modbusReadReult = null;
                    statusCode = _HartDataSource.Read(context, modbusItems, out modbusReadReult, out modbusDiagInfo);

                    // This item is recorded as failed and the remaining items are still written.
                    if (!StatusCode.IsGood(statusCode))
                    {
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemValue.Name));
                        itemResult.StatusCode = statusCode.Code;
                        itemResultCollection.Add(itemResult);
                        diagnosticCollection.Add(new DiagnosticInfo(statusCode.Code));
                        preReadStatus = statusCode;
                        continue;
                    }

                    // BitConverter gives four bytes in machine byte order; on a little-endian
                    // machine BitArray index k is then bit k of the value, e.g. 5 gives bits 0 and
                    // 2 set and bit 1 clear.
                    byte[] converted = BitConverter.GetBytes(
                                                Convert.ToInt32(itemValue.Value));                   
                    var bitArray = new BitArray(converted);
                    bool preReadMissing = false;
                    // bitIndex counts bit definitions across all OR groups in order, so the n-th
                    // definition takes bit n of the written value.
                    int bitIndex = 0;

                    var modbusModbusItems = new List<ModbusOverHartItemValue>();
                    var cmDef = _HartDataSource.HartConfiguration.GetDataItemDefinition(itemValue.Name) as BitCompositeIntegerCommandDefinition;
                    if (cmDef == null)
                    {
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", itemValue.Name));
                        statusCode = StatusCode.Bad;
                        // Returns Bad straight away, so no result or diagnostic is added for this
                        // item or any later one, and later items are not written.
                        return statusCode;
                    }

                    // foreach casts each child, so children must be OrExprDefinition and theirs
                    // BitEqualExpressionDefinition; any other type throws InvalidCastException.
                    foreach (OrExprDefinition orDef in cmDef.Children)
                    {
                        foreach (BitEqualExpressionDefinition bitItemDefinition in orDef.Children)
                        {
                            ModbusOverHartCommandDefinition definition = _HartDataSource.HartConfiguration.GetDataItemDefinition(
                                bitItemDefinition.Register);

                            // Find ModbusItemValue for defined item based on registr name from bitDefinition
                            var modbusItemValue = modbusModbusItems.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
                            // Several bit definitions may share one register; reusing its entry
                            // makes their changes build up on one value instead of replacing each
                            // other.
                            if (modbusItemValue == null)
                            {
                                modbusItemValue = new ModbusOverHartItemValue(definition);
                                modbusModbusItems.Add(modbusItemValue);
                                // Read item value from device
                                var readResult = modbusReadReult.Where(RC => RC.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
                                // The pre-read bytes become an integer only when the register is
                                // first met; a missing value marks the item so that nothing is
                                // written for it.
                                var value = readResult == null ? null : readResult.Value as byte[];
                                if (value == null)
                                    preReadMissing = true;
                                else
                                    modbusItemValue.Value = ConvertToInteger(value);
                            }

                            // Set or Reset bit
                            int bitMask = 1 << bitItemDefinition.Index;
                            int numResult = Convert.ToInt32(modbusItemValue.Value);                           
                            // Example: with Index 3 the mask is 8; a register value of 0x0F
                            // becomes 0x07 when the bit is 0, and 0x12 becomes 0x1A when it is 1.
                            modbusItemValue.Value = Convert.ToBoolean(bitArray.Get(bitIndex)) 
                                                            ? numResult | bitMask 
                                                            : numResult & ~bitMask;
                            bitIndex++;
                        }
                    }

                    // Bits were still computed for a missing register, but no write is attempted
                    // and the item is reported Bad.
                    if (preReadMissing)
                    {
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: Read value before write is missing for {0}.", itemValue.Name));
                        statusCode = StatusCode.Bad;
                        itemResult.StatusCode = statusCode.Code;
                    }
                    else if (cmDef.IsContinuous)
                    {
                        // Success only all Write operation is sucessfull.
                        var modbusItemsToWrite = new ModbusOverHartItemValueCollection();
                        ModbusOverHartItemResultCollection modbusWriteResult = null;
                        DiagnosticInfoCollection diagnostics = null; 
                        foreach (var item in modbusModbusItems)
                        {
                            modbusItemsToWrite.Add(item);
                        }

                        statusCode = _HartDataSource.Write(context, modbusItemsToWrite, out modbusWriteResult, out diagnostics);
                        itemResult.StatusCode = statusCode.Code;
                        // Only the first diagnostic returned for the batch is kept for the item.
                        diagnosticInfo = diagnostics[0];
                    }
                    else
                    {
                        // Otherwise each register is written on its own. Writing stops at the first
                        // failing register, and the status and item result keep what it returned.
                        foreach (var item in modbusModbusItems)
                            {                            
                                statusCode = _HartDataSource.Write(context, item, out modbusResult, out diagnosticInfo);                            
                                itemResult.StatusCode = modbusResult.StatusCode;
                                if (!StatusCode.IsGood(statusCode))
                                    break;
                            }
                    }

                    if (!StatusCode.IsGood(statusCode))
                        Log.Error(String.Format("BitCompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemValue.Name));
                    
                }

                catch (ConfigurationException expt)
                {
                    Log.ErrorException("BitCompositeIntegerWriteCommand::Write Item {0} is failed" + itemValue.Name, expt);
                    // The item takes the exception's status and diagnostic, and the loop moves on
                    // to the next item.
                    itemResult.StatusCode = expt.StatusCode;
                    diagnosticInfo = expt.DiagnosticInfo;
                }
               
                // Reached once per item, except after a failed pre-read, which adds its own
                // entries, and after the early return.
                itemResultCollection.Add(itemResult);
                diagnosticCollection.Add(diagnosticInfo);
            }
            
            // A failed pre-read stays in the returned status even when later items are written.
            return StatusCode.IsGood(preReadStatus) ? statusCode : preReadStatus;
        }
       
        #endregion

        #region Methods

        /// <summary>
        /// Evaluates every bit expression in order, stores each boolean as text in a fresh
        /// BitItemDefinitions list on the definition, then packs them into the item value. The
        /// first failing expression ends the evaluation with a Bad result. The list is replaced on
        /// each call, so the definition holds only the bits of the latest read.
        /// </summary>
        private ItemValueResult GetItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult result = null;
            compositeIntDataItemDef.BitItemDefinitions = new List<BitItemDefinition>();
            foreach (ExpressionDefinition exprnDefn in compositeIntDataItemDef.Children)
            {
                // A bit whose expression fails has a null value, and the whole item is then
                // reported Bad.
                result = RunExpression(exprnDefn);
                if (result != null && result.Value != null)
                {
                    var bitItem = new BitItemDefinition();
                    bitItem.Name = exprnDefn.Name;
                    bitItem.Value = result.Value.ToString();
                    compositeIntDataItemDef.BitItemDefinitions.Add(bitItem);
                }
                else
                {
                    return new ItemValueResult()
                    {
                        StatusCode = StatusCode.Bad.Code,
                        Name = compositeIntDataItemDef.Name
                    };
                }
            }

            result = GetCompositeDataItemValueResult(compositeIntDataItemDef);
            // Only a positive MaskValue is applied; zero or a negative value leaves the packed
            // value unchanged. Example: packed 0x1F with mask 0x0F gives 0x0F.
            if (compositeIntDataItemDef.MaskValue > 0 && result.Value != null)
            {
                var value = Convert.ToInt32(result.Value);
                result.Value = value & compositeIntDataItemDef.MaskValue;
            }

            return result;
        }

        /// <summary>
        /// Packs the stored bits into bytes, first bit as least significant, and converts them
        /// through the definition's DeviceToHostConverter. The result is stamped with the local
        /// time and a Good status.
        /// </summary>
        private ItemValueResult GetCompositeDataItemValueResult(BitCompositeIntegerCommandDefinition compositeIntDataItemDef)
        {
            ItemValueResult result = new ItemValueResult()
            {
                Timestamp = DateTime.Now,
                TimestampSpecified = true,
                QualitySpecified = false,
                Name = compositeIntDataItemDef.Name,
                StatusCode = StatusCode.Good.Code
            };

            int bitCount = compositeIntDataItemDef.BitItemDefinitions.Count;
            // BitArray.CopyTo needs this buffer to be large enough to hold every bit.
            byte[] bytes = new byte[GetBytesCount(bitCount)];
            int bitIndex = 0;
            var bits = new bool[bitCount];
            foreach (BitItemDefinition bitItem in compositeIntDataItemDef.BitItemDefinitions)
            {
                // Empty values are skipped without advancing bitIndex, so later bits move down one
                // place and the trailing slots stay false.
                if (!String.IsNullOrEmpty(bitItem.Value))
                {
                    bits[bitIndex] = Convert.ToBoolean(bitItem.Value);
                    bitIndex++;
                }
            }

            var bitArray = new BitArray(bits);
            bitArray.CopyTo(bytes, 0);
            // Reversing puts the most significant byte first, the order that GetBitValue and
            // ConvertToInteger read. Example: 10 bits with bits 0 and 9 set copy into two bytes as
            // {0x01, 0x02} and become {0x02, 0x01}.
            if (bytes.Length > 1)
                bytes = bytes.Reverse().ToArray();

            result.Value = GetHostValue(bytes, compositeIntDataItemDef.DeviceToHostConverter);
            return result;
        }

        /// <summary>
        /// Walks an expression tree and adds the register of every comparison node it reaches. The
        /// node itself and its direct children are checked. For a child that is not a comparison,
        /// the search recurses into that child's children, so comparisons at any depth under such
        /// branches are found.
        /// </summary>
        protected virtual void ParseExprnAndAddModbusItem(ExpressionDefinition elementDefinition)
        {
            if (elementDefinition is ComparisionExpressionDefinition)
            {
                AddModbusItem(elementDefinition as ComparisionExpressionDefinition);
            }

            elementDefinition.Children.ToList().ForEach(
                child =>
                {
                    if (child is ComparisionExpressionDefinition)
                    {
                        AddModbusItem(child as ComparisionExpressionDefinition);
                    }
                    else
                    {
                        child.Children.ToList().ForEach(
                            subChild => ParseExprnAndAddModbusItem(subChild as ExpressionDefinition));
                    }
                });
        }

        /// <summary>
        /// Looks up the register's definition by name and adds it to the shared read list. Unknown
        /// registers are ignored, and a tag already in the list is not added again, so a shared
        /// register is read once.
        /// </summary>
        protected void AddModbusItem(ComparisionExpressionDefinition bitExpression)
        {
            ModbusOverHartCommandDefinition definition = _HartDataSource.HartConfiguration.GetDataItemDefinition(
                bitExpression.Register);
            if (definition == null)
                return;

            var hartItem = new ModbusOverHartItem(definition);
            if (_ModbusOverHartReadItemCollection.Find(p => p.Tag == hartItem.Tag) == null)
                _ModbusOverHartReadItemCollection.Add(hartItem);
        }

        /// <summary>
        /// Builds the expression tree for the definition, compiles it to a parameterless
        /// Func&lt;bool&gt; and runs it. Any exception is logged and leaves a Bad result with a
        /// null Value, which GetItemValueResult treats as a failed bit.
        /// </summary>
        private ItemValueResult RunExpression(ExpressionDefinition expressionDefinition)
        {
            ItemValueResult result = new ItemValueResult()
            {
                StatusCode = StatusCode.Bad.Code
            };

            try
            {
                Expression expression = BuildExpression(expressionDefinition);
                var lambdaExpn = Expression.Lambda<Func<bool>>(expression);
                var boolExpn = lambdaExpn.Compile();
                result.Value = boolExpn.Invoke();
                result.StatusCode = StatusCode.Good.Code;
                result.Timestamp = DateTime.Now;
                result.TimestampSpecified = true;
                result.QualitySpecified = false;
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred in RunExpression", ex);
            }
            return result;
        }

        /// <summary>
        /// Finds the register's raw bytes among the inherited item results by register name and
        /// returns one bit of them. Throws when the register has no result or no value.
        /// </summary>
        protected override bool GetBitValue(BitEqualExpressionDefinition bitExprn)
        {
            bool result = false;
            var valueResult = _ItemResultCollection.Where(I => I.Name == bitExprn.Register).FirstOrDefault();

            if (valueResult == null || valueResult.Value == null)
            {
                throw new Exception(String.Format("BitCompositeIntegerReadCommand::GetBitValue: Failed to read register {0} ", bitExprn.Register));
            }

            var regValueArr = valueResult.Value as byte[];
            // The bytes arrive most significant first; reversing them makes BitArray index n equal
            // to bit n of the register. Example: {0x01, 0x80} becomes {0x80, 0x01}, so Index 7 and
            // Index 8 are true and Index 0 is false.
            var bitArray = new BitArray(regValueArr.Reverse().ToArray<byte>());
            result = bitArray.Get(bitExprn.Index);

            return result;
        }

        /// <summary>
        /// Collects the distinct registers that a write of this item has to read, following each OR
        /// group's bit definitions. It also returns one value result and one diagnostic for the
        /// item. A ConfigurationException on a register lookup is recorded in them, and the loop
        /// goes on with the next bit.
        /// </summary>
        private ModbusOverHartItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            var hartItemColletcion = new ModbusOverHartItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            var itemDefinition = _HartDataSource.HartConfiguration.GetDataItemDefinition(
                itemToRead.Name);

            var itemValue = new ItemValueResult(new ItemIdentifier(itemToRead.Name), 0u);
            var itemDiagnostic = new DiagnosticInfo(0u);            
            itemValue.ClientHandle = itemToRead.ClientHandle;
            itemValue.ServerHandle = itemToRead.ServerHandle;

            // With no definition the value result and diagnostic keep their zero status and the
            // register list stays empty.
            if (itemDefinition == null)
            {
                Log.Debug(String.Format("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", itemToRead.Name));
                values.Add(itemValue);
                diagnosticInfo = itemDiagnostic;
                return hartItemColletcion;
            }

            foreach (OrExprDefinition orDef in (itemDefinition.GetChildren()))
            {
                foreach (BitEqualExpressionDefinition bitDef in (orDef.GetChildren()))
                {
                    try
                    {
                        var definition = _HartDataSource.HartConfiguration.GetDataItemDefinition(
                        bitDef.Register);
                        if (definition != null)
                        {
                            var hartItem = new ModbusOverHartItem(definition);
                            if (hartItemColletcion.Find(p => p.Tag == hartItem.Tag) == null)
                                hartItemColletcion.Add(hartItem);
                        }
                        else
                        {
                            Log.Debug(String.Format("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", bitDef.Register));
                        }
                    }
                    catch (ConfigurationException expt)
                    {
                        Log.ErrorException("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} " + bitDef.Register, expt);
                        itemValue.StatusCode = expt.StatusCode;
                        itemDiagnostic = expt.DiagnosticInfo;
                    }
                }
            }
            
            values.Add(itemValue);
            diagnosticInfo = itemDiagnostic;
            return hartItemColletcion;
        }
        #region Private Methods


        /// <summary>
        /// Reads the bytes as a big-endian number: {0x01, 0x02} gives 0x0102 = 258. With more than
        /// four bytes the leading bytes are shifted out of the int, and four bytes whose top bit is
        /// set give a negative result.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int result = 0;
            for (int i = 0; i < data.Count(); i++)
            {
                result = result << 8;
                result |= data[i];
            }

            return result;
        }
        #endregion

        #endregion
    }
}
