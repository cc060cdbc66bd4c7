/*
 * Reads single bits out of Modbus registers. Each requested item is configured with a DataItem
 * element that names another register definition, plus a bit position. GetReadCommandParameters
 * resolves those referenced definitions into a deduplicated list of ModbusItem entries, kept in
 * the shared _ReadCommandParameters field. Read walks the requested items again, finds each
 * referenced register's result in _ModbusItemResultCollection, and extracts the configured bit as
 * a Boolean through GetBitValue. Read therefore depends on GetReadCommandParameters having built
 * the list, and on _ModbusItemResultCollection already holding results for those registers, since
 * this class never writes to it.
 */
using System;
using System.Collections;
using System.Linq;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// BitwiseIndexReadCommand class defines the Bit wise Indexing read operation of Modbus data items.
    /// </summary>
    public class BitwiseIndexReadCommand : ReadCommand
    {

        public BitwiseIndexReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
            _DataSource = dataSource;
        }


        /// <summary>
        /// Gets the parameters required for the modbus read command.
        /// </summary>
        /// <param name="itemsToRead">Items to be read</param>
        /// <returns>The ModbusItemCollection</returns>
        override public ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Clearing first makes the list reflect only this call's items. The same list object
            // is returned and later consulted by Read, so its contents change on every call.
            _ReadCommandParameters.Clear();
            foreach (Item itemData in itemsToRead)
            {
                try
                {
                    // Each item's definition is looked up by the item's own name. A missing or
                    // differently typed definition gives null, and the item is logged and skipped
                    // rather than added.
                    ModbusCommandDefinition txnDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemData.Name) as ModbusCommandDefinition;
                    if (txnDefn == null)
                    {
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusBitIndexDataItemDefinition is not found for {0}", itemData.Name));
                        continue;
                    }

                    // The DataItem element's value is the name of the register definition that
                    // holds the bits. An empty value is treated like a missing element.
                    ElementDefinition element = txnDefn.GetElement("DataItem") as ElementDefinition;
                    if (element == null || string.IsNullOrEmpty(element.Value))
                    {
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("BitwiseIBitwiseIndexReadCommand::GetModbusItemCollection: Element definition not found for {0}", itemData.Name));
                        continue;
                    }
                    ModbusCommandDefinition relationalTxnDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(element.Value) as ModbusCommandDefinition;
                    if (relationalTxnDefn == null)
                    {
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::GetModbusItemCollection: ModbusDataItemDefinition not found for {0}", element.Value));
                        continue;
                    }
                    ModbusItem item = new ModbusItem(relationalTxnDefn);
                    // An entry whose Tag equals one already listed is not added again, so several
                    // bit items that point at one register share a single read entry when their
                    // Tags match.
                    if (_ReadCommandParameters.Find(p => p.Tag == item.Tag) == null)
                    {
                        _ReadCommandParameters.Add(item);
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException cfgEx)
                {
                    // A configuration error on one item is logged and the loop moves on to the
                    // next item, so the returned list can be partial.
                    Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Problem to Read Command Parameters :", cfgEx);
                }
            }
            return _ReadCommandParameters;
        }


        /// <summary>
        /// The Read operation retrieves the current values from the Modbus server .  
        /// The Read operation is an optional facility which retrieves the current value for 
        /// the DataItem defined in the Modbus configuration file 
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="itemsToRead">The itemIDList.</param>
        /// <param name="values">The output values returned</param>
        /// <param name="diagnosticInfoCollection">The diagnostic info captured during the operation.</param>
        /// <returns>The Status code depending on the operation result</returns>
        override public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // The overall status starts Good and becomes Bad as soon as any item fails a lookup or
            // raises a configuration error. It is never set back to Good.
            StatusCode status = StatusCode.Good;
            values = new ItemValueResultCollection();

            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (Item itemData in itemsToRead)
            {
                // Both per-item records start as Bad and are appended in the finally block even
                // when the loop hits continue. Every item processed therefore gets one entry in
                // each collection, in request order, and failed items stay Bad and have no name.
                ItemValueResult value = new ItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code };
                DiagnosticInfo info = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    // Unlike GetReadCommandParameters, this lookup requires a
                    // BitIndexCommandDefinition, because the value is taken from its BitPosition.
                    BitIndexCommandDefinition txnDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemData.Name) as BitIndexCommandDefinition;
                    if (txnDefn == null)
                    {
                        status = StatusCode.Bad;
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::Read: ModbusBitIndexCommandDefinition is not found for {0}", itemData.Name));
                        continue;
                    }
                    ElementDefinition relationalItem = txnDefn.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        status = StatusCode.Bad;
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::Read: ElementDefinition is not found for {0}", itemData.Name));
                        continue;

                    }
                    // The referenced register counts as read only if GetReadCommandParameters put
                    // it in the list. Otherwise the item stays Bad and the overall status becomes
                    // Bad.
                    if (_ReadCommandParameters.Find(p => ((ConfigurationElement)p.Tag).Name == relationalItem.Value) != null)
                    {
                        // The register result is matched by the Name of the ConfigurationElement
                        // held in its Tag, the same key used in the check above.
                        ModbusItemValueResult res = _ModbusItemResultCollection.Where(MC => ((ConfigurationElement)MC.Tag).Name == relationalItem.Value).FirstOrDefault();
                        info.StatusCode = (StatusCode)res.StatusCode;
                        value.Name = itemData.Name;
                        value.Timestamp = System.DateTime.Now;
                        value.TimestampSpecified = true;
                        value.QualitySpecified = false;
                        // The item takes the register's status code. A Bad register result does
                        // not change the overall return status.
                        value.StatusCode = (StatusCode)res.StatusCode;
                        // A null register value leaves value.Value unset, while the name, status
                        // and timestamp are still filled in.
                        int? resValue = GetBitValue(res, txnDefn.BitPosition);
                        if (resValue!=null)
                            value.Value = Convert.ToBoolean(resValue);
                    }
                    else
                    {
                        status = StatusCode.Bad;
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                    }
                }
                catch (SOLRELIO.Definitions.ConfigurationException cfgEx)
                {
                    status = StatusCode.Bad;
                    Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Failed to Read", cfgEx);
                }
                finally
                {
                    values.Add(value);
                    diagnosticInfoCollection.Add(info);
                }
            }

            return status;
        }
        /// <summary>
        /// Get the Value of BitArray index
        /// </summary>
        private int? GetBitValue(ModbusItemValueResult valueResult, int index)
        {
            // No data means no bit, and null lets Read leave the value empty.
            if (valueResult.Value == null) return null;
            // Reversing puts the last byte first, and BitArray numbers bits from the lowest bit of
            // its first byte. Index 0 is thus the lowest bit of the last byte, as if the bytes
            // formed a most-significant-first number. For bytes 0x01,0x02 the reversed array is
            // 0x02,0x01, so indexes 1 and 8 are set and index 0 is not. Value must be a byte
            // array, and index must be below eight times its length.
            BitArray bits = new BitArray((valueResult.Value as byte[]).Reverse().ToArray());
            // The bit becomes 1 or 0, and Read turns it back into a Boolean.
            return Convert.ToInt16(bits.Get(index));
        }
    }
}
