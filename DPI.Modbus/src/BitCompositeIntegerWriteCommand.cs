/*
 * Writes an integer item whose bits are spread over single bits of one or more Modbus registers.
 * Write asks GetModbusItemCollection for the distinct registers named by the item's bit
 * definitions and reads them all from the data source. It then walks the same definitions in
 * order, copying bit jj of the value into the configured bit of each register value, so the other
 * bits keep what the device returned. The changed register values are written as one batch or one
 * by one, depending on the definition's IsContinuous flag, and ConvertToInteger turns the raw read
 * bytes into the integer the bit changes work on.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Definitions;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System.Collections;
using System.Text;


namespace SOLRELIO.Modbus
{
    public class BitCompositeIntegerWriteCommand : CompositeIntegerWriteCommand
    {
        public BitCompositeIntegerWriteCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {

        }
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            // The result starts as BadInternalError and keeps it on each early return below; only
            // the write steps and the ConfigurationException handler change it.
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCodes.BadInternalError);
            diagnosticInfo = new DiagnosticInfo(StatusCodes.BadInternalError);
            ItemValueResultCollection values = new ItemValueResultCollection();
            ModbusItemResult writeItemResult = null;
            try
            {
                //Get ModbusItemCollection
                //Read the Items
                //Get Diffrent Bit Values from Variant value
                //Set Bit Value to correspinding value in modbusItem
                //Write the modbusItems
                ModbusItemCollection coll = GetModbusItemCollection(itemToWrite, out values, out diagnosticInfo);

                DiagnosticInfoCollection diagnosticInfoColl = null;
                ModbusItemValueResultCollection readResults = null;
                // Reading first is what lets the bit updates below keep the register bits the
                // composite does not define; if the read is not good, its status is returned and
                // nothing is written.
                statusCode = _DataSource.Read(context, coll, out readResults, out diagnosticInfoColl);
                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
                    return statusCode;
                }


                // The BitArray is built over the four bytes from BitConverter.GetBytes, so it
                // holds 32 bits, with bit 0 the lowest bit of byte 0; on a little-endian host that
                // is the value's least significant bit, so 6 gives bits 0..2 = 0, 1, 1.
                BitArray bitArray = new BitArray(BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value)));

                // jj counts bit definitions across all children in configuration order and picks
                // the matching bit of the value, so it has to stay below 32.
                int jj = 0;
                // Holds one ModbusItemValue per register, so several bits on the same register add
                // up in one value and that register is written once.
                List<ModbusItemValue> collection = new List<ModbusItemValue>();
                BitCompositeIntegerCommandDefinition compositeCommandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as BitCompositeIntegerCommandDefinition;
                if (compositeCommandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
                    statusCode = StatusCode.Bad;
                    return statusCode;
                }
                // Example: value 5 (bits 1, 0, 1) with definitions R.bit3, R.bit4, R.bit0 in that
                // order: jj 0 sets bit 3, jj 1 clears bit 4 and jj 2 sets bit 0, so R read as
                // 0x0010 is written as 0x0009.
                foreach (IConfigurationElement child in compositeCommandDefinition.Children)
                {

                    // Children must be OrExprDefinition elements whose own children are
                    // BitEqualExpressionDefinition; the casts throw for any other type.
                    ConfigurationElement element = (OrExprDefinition)child;

                    foreach (BitEqualExpressionDefinition bitItemDefinition in element.Children)
                    {
                        ModbusCommandDefinition commandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
                        if (commandDefinition == null)
                        {
                            Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: ModbusDataItemDefinition is not found for {0}.", bitItemDefinition.Register));
                            statusCode = StatusCode.Bad;
                            return statusCode;
                        }
                        // An earlier bit on the same register has already changed this value, so
                        // the next change starts from it rather than from the read value.
                        ModbusItemValue modbusItemValue = collection.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault<ModbusItemValue>();

                        if (modbusItemValue == null)
                        {
                            modbusItemValue = new ModbusItemValue(commandDefinition);
                            collection.Add(modbusItemValue);
                            // The first time a register is met, its starting value comes from the
                            // read results, matched by register name.
                            byte[] value = readResults.Where(RC => ((ModbusCommandDefinition)RC.Tag).Name == bitItemDefinition.Register).FirstOrDefault<ModbusItemValueResult>().Value as byte[];
                            modbusItemValue.Value = ConvertToInteger(value);
                        }
                        // Example: Index 3 gives toSet 0x8; with the register at 0x0010, a set bit
                        // makes it 0x0018, and a clear bit leaves 0x0010 & ~0x8 = 0x0010.
                        int toSet = 1 << bitItemDefinition.Index;
                        int registerValue = Convert.ToInt32(modbusItemValue.Value);
                        modbusItemValue.Value = Convert.ToBoolean(bitArray.Get(jj)) ? registerValue | toSet : (registerValue & ~toSet);

                        jj++;
                    }
                }

                // With IsContinuous, all changed registers go to the data source in one write
                // call, and the first diagnostic entry stands for the whole write.
                if (compositeCommandDefinition.IsContinuous)
                {
                    ModbusItemValueCollection itemValueCollection = new ModbusItemValueCollection();
                    ModbusItemResultCollection itemresultColl = null;

                    DiagnosticInfoCollection diagnosticInfoCollection = null;

                    foreach (ModbusItemValue mbIt in collection)
                    {
                        itemValueCollection.Add(mbIt);
                    }
                    statusCode = _DataSource.Write(context, itemValueCollection, out itemresultColl, out diagnosticInfoCollection);
                    result.StatusCode = statusCode.Code;
                    diagnosticInfo = diagnosticInfoCollection[0];

                }
                else
                {
                    foreach (ModbusItemValue modbusItem in collection)
                    {
                        // The first failed write keeps its status, so the outcome is good only
                        // when every register is written.
                        DiagnosticInfo writeDiagnosticInfo;
                        StatusCode writeStatus = _DataSource.Write(context, modbusItem, out writeItemResult, out writeDiagnosticInfo);
                        if (StatusCode.IsGood(statusCode))
                        {
                            statusCode = writeStatus;
                            result.StatusCode = writeItemResult.StatusCode;
                            diagnosticInfo = writeDiagnosticInfo;
                        }
                    }
                }


                if (!StatusCode.IsGood(statusCode))
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
                }
            }
            catch (ConfigurationException ce)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "BitCompositeIntegerWriteCommand::Write Item {0} is failed" + itemToWrite.Name, ce);
                // Only configuration errors become a status here; the exception's status and
                // diagnostic replace the defaults.
                statusCode = (StatusCode)ce.StatusCode;
                result.StatusCode = ce.StatusCode;
                diagnosticInfo = ce.DiagnosticInfo;
            }
            return statusCode;
        }

        /// <summary>
        /// Builds the distinct registers named by the item's bit definitions. A register with no
        /// definition is logged at debug level and left out. A ConfigurationException for one
        /// definition is logged, its status and diagnostic are recorded, and the loop goes on.
        /// values gets one result for the item, Good unless such an exception occurred.
        /// </summary>
        private ModbusItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values, out DiagnosticInfo diagnosticInfo)
        {
            ModbusItemCollection coll = new ModbusItemCollection();
            values = new ItemValueResultCollection();
            diagnosticInfo = new DiagnosticInfo();
            // The item name must resolve to a definition with OrExprDefinition children, as the
            // casts below need.
            ModbusCommandDefinition ECDO = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);
            ItemValueResult result = new ItemValueResult(new ItemIdentifier(itemToRead.Name), StatusCodes.Good);
            DiagnosticInfo info = new DiagnosticInfo(StatusCodes.Good);
            result.ClientHandle = itemToRead.ClientHandle;
            result.ServerHandle = itemToRead.ServerHandle;
            foreach (IConfigurationElement configurationElement in ECDO.GetChildren())
            {
                IConfigurationElement tableItem = configurationElement;
                foreach (IConfigurationElement configurationElement1 in ((OrExprDefinition)tableItem).GetChildren())
                {
                    BitEqualExpressionDefinition bitItemDefinition = (BitEqualExpressionDefinition)configurationElement1;
                    try
                    {
                        ModbusCommandDefinition commandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
                        if (commandDefinition != null)
                        {
                            ModbusItem item = new ModbusItem(commandDefinition);
                            // A register shared by several bits is added once, so the read in
                            // Write covers each register a single time.
                            if (coll.Find(p => p.Tag == item.Tag) == null)
                                coll.Add(item);
                        }
                        else
                        {
                            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ", bitItemDefinition.Register));
                        }
                    }
                    catch (ConfigurationException dce)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "BitCompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} " + bitItemDefinition.Register, dce);
                        result.StatusCode = dce.StatusCode;
                        info = dce.DiagnosticInfo;
                    }
                }
            }

            values.Add(result);
            diagnosticInfo = info;
            return coll;

        }
        /// <summary>
        /// Joins the bytes most significant first: {0x01, 0x02} gives 0x0102 = 258. Bytes beyond
        /// the fourth shift the earliest ones out of the 32-bit int, and an empty array gives 0.
        /// </summary>
        private int ConvertToInteger(byte[] data)
        {
            int value = 0;
            for (int i = 0; i < data.Count<byte>(); i++)
            {
                value <<= 8;
                value |= data[i];
            }
            return value;
        }

    }


}
