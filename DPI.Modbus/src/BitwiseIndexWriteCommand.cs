/*
 * Sets or clears one bit inside a device word for a single-bit item by reading the word, changing
 * the bit and writing the word back. Write looks up the bit item's definition and follows its
 * "DataItem" element to the definition of the word that holds the bit. It reads that word through
 * the data source and turns the bytes into an integer with ConvertToInteger. It then sets or
 * clears the bit at BitPosition according to the boolean value being written, and writes the whole
 * word back. The result and diagnostic outputs start as Bad and are replaced by what the read, the
 * write or a configuration exception reports.
 */
using System;
using System.Linq;
using System.Reflection;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System.Threading;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// class to handle bitwise index write commands
    /// </summary>
    public class BitwiseIndexWriteCommand : WriteCommand
    {
        /// <summary>
        ///  constructor
        /// </summary>
        /// <param name="dataSource"></param>
        public BitwiseIndexWriteCommand(IModbusDataSource dataSource) : base(dataSource)
        {
        }

        /// <summary>
        ///  write method for bitwise index command
        /// </summary>
        /// <param name="context"></param>
        /// <param name="itemToWrite"></param>
        /// <param name="result"></param>
        /// <param name="diagnosticInfo"></param>
        /// <returns></returns>
        public override SOLRELIO.Common.StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out SOLRELIO.Common.DiagnosticInfo diagnosticInfo)
        {
            // Outputs start as Bad, so each early return for missing configuration reports failure
            // without further assignments.
            SOLRELIO.Common.StatusCode returnValue = SOLRELIO.Common.StatusCode.Bad;
            result = new SOLRELIO.Data.ItemResult(new SOLRELIO.Data.ItemIdentifier(itemToWrite.Name), SOLRELIO.Common.FDAStatusCodes.Bad);
            diagnosticInfo = new SOLRELIO.Common.DiagnosticInfo(SOLRELIO.Common.FDAStatusCodes.Bad);

            ModbusItemValueResult itemValueResult = null;
            ModbusItemResult modbusResult = null;

            //Step 1: Get Bit index command defintion
            try
            {
                // The item name must map to a bit-index definition; a definition of another kind
                // also becomes null through the as cast and ends in the same logged failure.
                BitIndexCommandDefinition commandDefinition = (_DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name)) as BitIndexCommandDefinition;

                
                if (commandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, String.Format("BitwiseIndexWriteCommand::Write: ModbusBitIndexCommandDefinition is not defined for {0}", itemToWrite.Name));
                    return returnValue;
                }

                // The "DataItem" element's Value names the word item that contains the bit, and it
                // is used below as the key for a second lookup.
                ElementDefinition elementDefinition = commandDefinition.GetElement("DataItem") as ElementDefinition;
                if (elementDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, String.Format("BitwiseIndexWriteCommand::Write: Element Definition is not defined for {0}", commandDefinition));
                    return returnValue;
                }

                //Step 2: Get Modbus Command definition (where we should get the current value)
                ModbusCommandDefinition wordCommandDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(elementDefinition.Value);
                if (wordCommandDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, String.Format("BitwiseIndexWriteCommand::Write: ModbusCommandDefinition is not defined for {0}", elementDefinition.Value));
                    return returnValue;
                }

                //Step 3: Read the current data from the device
                ModbusItem item = new ModbusItem(wordCommandDefinition);
                // Reading first is needed because the write replaces the whole word; writing
                // without it would overwrite the word's other bits. This call's status becomes the
                // return value and overwrites diagnosticInfo.
                returnValue = _DataSource.Read(context, item, out itemValueResult, out diagnosticInfo);

                // The write runs only after a good read that returned a value; otherwise result
                // stays Bad and the read's status is returned.
                if (SOLRELIO.Common.StatusCode.IsGood(itemValueResult.StatusCode) && itemValueResult.Value != null)
                {
                    //Step 4: Derive the command bytes to write
                    byte[] readData = itemValueResult.Value as byte[];

                    // Bytes are combined most significant first, so {0x01, 0x02} gives 0x0102 =
                    // 258.
                    int readDataAsInt = this.ConvertToInteger(readData);
                    // Mask for the target bit; for example, BitPosition 3 gives 1 << 3 = 8.
                    int bitPositionValue = 1 << commandDefinition.BitPosition;

                    ModbusItemValue itemValue = new ModbusItemValue(wordCommandDefinition);
                    // True ORs the mask in and false ANDs with its complement: word 258 with mask
                    // 8 becomes 266 for true and stays 258 for false. Convert.ToBoolean also
                    // accepts numbers and "True"/"False" strings.
                    itemValue.Value = (Convert.ToBoolean(itemToWrite.Value) ? (readDataAsInt | bitPositionValue) : (readDataAsInt & ~bitPositionValue));

                    //Step 5: Write the command
                    returnValue = _DataSource.Write(context, itemValue, out modbusResult, out diagnosticInfo);

                    // result carries the status of the device write, while the method returns the
                    // status of the data source call.
                    result.StatusCode = (SOLRELIO.Common.StatusCode)modbusResult.StatusCode;

                    if (!SOLRELIO.Common.StatusCode.IsGood(returnValue))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, String.Format("BitwiseIndexWriteCommand::Write: Write item {0} is failed ", commandDefinition.Name));       
                    }
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, String.Format("BitwiseIndexWriteCommand::Write: Read item {0} before Write is failed ", commandDefinition.Name));       
                }
            }
            catch (SOLRELIO.Definitions.ConfigurationException coe)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Configuration Exception in Read:BitwiseIndexWriteCommand", coe);
                // A configuration error raised in any lookup or call is turned into result and
                // diagnostic values instead of propagating; returnValue keeps its last assigned
                // status, which is Bad if no data source call returned.
                result.StatusCode = (SOLRELIO.Common.StatusCode)coe.StatusCode;
                diagnosticInfo = coe.DiagnosticInfo;
            }
            return returnValue;
        }

        /// <summary>
        /// Method to convert byte array to integer
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private int ConvertToInteger(byte[] data)
        {
            // Each byte shifts the running total left by 8 and ORs itself into the low byte. An
            // empty array gives 0, and with more than four bytes only the last four remain,
            // because earlier bytes are shifted out of the 32-bit int.
            int result = 0;

            for (int index = 0; index < data.Count(); index++)
            {
                result <<= 8;
                result |= data[index];
            }

            return result;
        }
    }
}
