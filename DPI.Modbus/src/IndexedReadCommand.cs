/*
 * Reads items that sit behind an index register. Each item's index definition names a data item
 * whose WriteItem and ReadItem are registers: the index is written to WriteItem first and, only if
 * that succeeds, ReadItem is read and its value returned. The single-item Read wraps the item in a
 * collection and calls the collection Read, which gives one result and one diagnostic per item in
 * input order. The status becomes Bad once any collected result carries an error status; otherwise
 * it is what the last data source call returned, or Good if no call was made.
 */
using System.Linq;
using SOLRELIO.Definitions;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using System;
using SOLRELIO.Modbus;
using System.Reflection;
using System.Threading;


namespace SOLRELIO.Modbus
{
    public class IndexedReadCommand : ReadCommand
    {
        public IndexedReadCommand(IModbusDataSource dataSource)
            : base(dataSource)
        {
        }
        /// <summary>
        /// Takes the first entry of each output collection, which holds the result and diagnostic
        /// for the one item passed in.
        /// </summary>
        public override StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            ItemValueResultCollection itemValueResultCollectionInputItemtoRead = null;
            DiagnosticInfoCollection diagnosticInfoCollectionItemToRead = null;
            ItemCollection itemsToRead = new ItemCollection();
            itemsToRead.Add(itemToRead);
            statusCode = this.Read(context, itemsToRead, out itemValueResultCollectionInputItemtoRead, out diagnosticInfoCollectionItemToRead);
            result = itemValueResultCollectionInputItemtoRead.ElementAt(0);
            diagnosticInfo = diagnosticInfoCollectionItemToRead.ElementAt(0);
            return statusCode;
        }
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item item in itemsToRead)
            {
                // Each item starts as BadInternalError, so a path that never reaches the data
                // source, such as a missing DataItem element, reports that status.
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo(StatusCodes.BadInternalError);
                ItemValueResult readValueItemResult = new ItemValueResult(new ItemIdentifier(item.Name), StatusCodes.BadInternalError);
                readValueItemResult.ClientHandle = item.ClientHandle;
                readValueItemResult.ServerHandle = item.ServerHandle;
                try
                {
                    // The as cast gives null for a definition of another type, and the GetElement
                    // call that follows needs a real IndexCommandDefinition.
                    IndexCommandDefinition indexCDO = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name) as IndexCommandDefinition;
                    ElementDefinition dataItem = indexCDO.GetElement("DataItem") as ElementDefinition;
                    if (dataItem == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, item.Name);
                    }

                    if (null != dataItem)
                    {
                        // dataItem.Value names the definition that holds the ReadItem and
                        // WriteItem elements, and both must be present for the lookups below.
                        ConfigurationElement dataItemCollectionDefn = (ConfigurationElement)_DataSource.ModbusConfiguration.GetDataItemDefinition(dataItem.Value);
                        ElementDefinition readItem = dataItemCollectionDefn.GetElement("ReadItem") as ElementDefinition;
                        ElementDefinition writeItem = dataItemCollectionDefn.GetElement("WriteItem") as ElementDefinition;

                        ModbusCommandDefinition modbusCommandDefn2 = (ModbusCommandDefinition)_DataSource.ModbusConfiguration.GetDataItemDefinition(readItem.Value);

                        #region Setting index value.

                        ModbusCommandDefinition modbusWriteItemDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(writeItem.Value);
                        // The value written is the index carried by the item's own definition.
                        ModbusItemValue writeModbusItemValue = new ModbusItemValue(modbusWriteItemDefinition, indexCDO.Index);

                        ModbusItemResult writeResult = null;
                        // If the write status is not good, that status stays in the result and the
                        // read is skipped.
                        statusCode = _DataSource.Write(context, writeModbusItemValue, out writeResult, out diagnosticInfo);
                        readValueItemResult.StatusCode = writeResult.StatusCode;

                        if (StatusCode.IsGood(readValueItemResult.StatusCode))
                        {
                            ModbusItemValueResult indexItemResult = null;
                            // The diagnostic from the write is replaced here by the one from the
                            // read.
                            statusCode = _DataSource.Read(context, new ModbusItem(modbusCommandDefn2), out indexItemResult, out diagnosticInfo);
                            // The timestamp is the local host time when the read returns, not a
                            // time from the device.
                            readValueItemResult.Timestamp = System.DateTime.Now;
                            readValueItemResult.TimestampSpecified = true;
                            readValueItemResult.QualitySpecified = false;
                            readValueItemResult.StatusCode = indexItemResult.StatusCode;
                            readValueItemResult.Value = indexItemResult.Value;
                        }
                        #endregion Setting index value.
                    }
                }
                catch (ConfigurationException ce)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while Configuring", ce);
                    readValueItemResult.StatusCode = ce.StatusCode;
                    diagnosticInfo = ce.DiagnosticInfo;
                }
                finally
                {
                    // Also runs after a caught ConfigurationException, so each item handled adds
                    // its result and its diagnostic, and both collections stay in input order.
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(readValueItemResult);
                    // Every result so far is checked, so after one error, each later item's own
                    // calls reset statusCode, but this check sets it back to Bad.
                    foreach (ItemValueResult result in values)
                    {
                        if (StatusCode.IsError(result.StatusCode))
                        {
                            statusCode = StatusCode.Bad;
                            break;
                        }
                    }
                }
            }
            return statusCode;
        }
    }


}
