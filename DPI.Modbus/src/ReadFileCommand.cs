/*
 * Turns raw Modbus results into item values by matching each requested item name against
 * _ModbusItemResultCollection, which must already hold the device results when Read is called.
 * GetReadCommandParameters builds the deduplicated parameter list in the shared
 * _ReadCommandParameters field. Read then finds each item's result by definition name, joins the
 * bytes of any items it depends on, converts them through the named device-to-host converter and
 * applies float scaling. Read yields one value and one diagnostic per requested item, in request
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Modbus;

namespace SOLRELIO.Modbus
{
    public class ReadFileCommand : ReadCommand
    {
        #region Constructor
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="dataSource">Data source instance</param>
        public ReadFileCommand(IModbusDataSource dataSource)
            : base(dataSource)
        { }
        #endregion

        #region Protected methods
        /// <summary>
        /// Get a collection that contains the Modbus parameters to use at Read()
        /// </summary>
        /// <param name="itemsToRead">Collection of items to read</param>
        /// <returns>Collection of Modbus parameters to use </returns>
        public override ModbusItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The list is a field reused across calls, so it is cleared first; the returned
            // reference is this same list, which the next call empties again.
            _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    // An item whose name has no definition is logged at debug level and skipped,
                    // so the returned list can be shorter than itemsToRead.
                    ModbusCommandDefinition dataItemDef = _DataSource.ModbusConfiguration.GetDataItemDefinition(item.Name);
                    if (dataItemDef != null)
                    {
                        ModbusItem modbusItem = new ModbusItem(dataItemDef);
                        // Items that resolve to the same Tag yield a single parameter, so each
                        // definition appears once.
                        if (_ReadCommandParameters.Find(x => x.Tag == modbusItem.Tag) == null)
                        {
                            _ReadCommandParameters.Add(modbusItem);
                        }
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId,
                            string.Concat(MethodBase.GetCurrentMethod().DeclaringType.Namespace, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name),
                            String.Format("CompositeIntegerReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ", item.Name));
                    }
                }
                catch (ConfigurationException configException)
                {
                    // A ConfigurationException for one item is logged and the loop moves on to the
                    // next item; other exception types propagate.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        string.Concat(MethodBase.GetCurrentMethod().DeclaringType.Namespace, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name),
                        "Problem to Read Command Parameters :", configException);
                }
            }
            return _ReadCommandParameters;
        }

        /// <summary>
        /// Read data from device
        /// </summary>
        /// <param name="context">Operation context</param>
        /// <param name="itemsToRead">Collection of items to read</param>
        /// <param name="values">Read results</param>
        /// <param name="diagnosticInfoCollection"></param>
        /// <returns>The overall read operation status</returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Stays Good unless some item ends with an error status; it then holds the last such
            // status seen, not the first.
            StatusCode ret = StatusCode.Good;

            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            foreach (Item itemToRead in itemsToRead)
            {
                ItemValueResult result = null;
                // Both start as Bad, so an item with no matching result, or with an incomplete
                // dependency list, is reported Bad with no value.
                DiagnosticInfo itemDiagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCodes.Bad };
                try
                {
                    result = new ItemValueResult(itemToRead.Name) { StatusCode = StatusCodes.Bad };
                    // Lookup is by definition name with FirstOrDefault, so if several results
                    // share a name only the first one is used.
                    ModbusItemValueResult modbusItemRes = _ModbusItemResultCollection.Where(
                        itemRes => ((ModbusCommandDefinition)itemRes.Tag).Name.Equals(itemToRead.Name)).FirstOrDefault();

                    if (modbusItemRes != null)
                    {
                        // When set, ValueDependentOn is a semicolon-separated list of item names
                        // whose raw bytes together form this item's value; this item's own bytes
                        // take part only if it lists itself.
                        if (string.IsNullOrEmpty(modbusItemRes.Tag.ValueDependentOn))
                        {
                            result.Value = GetHostValue(modbusItemRes.Value as byte[], modbusItemRes.Tag.DeviceToHostConverter);
                            result.StatusCode = modbusItemRes.StatusCode;
                        }
                        else
                        {
                            string[] strSplit = modbusItemRes.Tag.ValueDependentOn.Split(';');
                            List<byte[]> list = new List<byte[]>();
                            foreach (string dependentItem in strSplit)
                            {
                                ModbusItemValueResult modItem =
                                _ModbusItemResultCollection.Where(
                                itemRes => ((ModbusCommandDefinition)itemRes.Tag).Name.Equals(dependentItem)).FirstOrDefault();

                                // One missing dependency stops the scan, and the count check below
                                // then leaves the item Bad.
                                if (modItem == null)
                                    break;
                                list.Add(modItem.Value as byte[]);
                            }

                            if (list.Count == strSplit.Length)
                            {
                                // Dependency bytes are concatenated in listed order, so a 2-byte
                                // and a 4-byte item give a 6-byte buffer for the converter; the
                                // status copied is this item's own, not the dependencies'.
                                MemoryStream mstream = new MemoryStream();
                                foreach (var item in list)
                                    mstream.Write(item, 0, item.Length);
                                result.Value = GetHostValue(mstream.ToArray(), modbusItemRes.Tag.DeviceToHostConverter);
                                result.StatusCode = modbusItemRes.StatusCode;
                            }
                        }

                        // Float scaling runs after either path: the value is read as an unsigned
                        // 16-bit integer and divided by ScalingFactor, e.g. 1234 with "10" gives
                        // 123.4; a null value converts to 0 and so gives 0.
                        if (!string.IsNullOrEmpty(modbusItemRes.Tag.ParameterType) &&
                            modbusItemRes.Tag.ParameterType.Equals("Float"))
                        {
                            //Scale float variable for true value
                            result.Value = Convert.ToDouble(Convert.ToUInt16(result.Value) / Convert.ToDouble(modbusItemRes.Tag.ScalingFactor));
                        }
                    }

                    itemDiagnosticInfo.StatusCode = result.StatusCode;
                    if (StatusCode.IsError(result.StatusCode))
                    {
                        ret = result.StatusCode;
                    }
                }
                catch (ConfigurationException configException)
                {
                    // On a configuration error the diagnostic comes from the exception and a fresh
                    // Bad result replaces any partial one; ret is not changed here.
                    itemDiagnosticInfo = configException.DiagnosticInfo;
                    result = new ItemValueResult()
                    {
                        StatusCode = StatusCodes.Bad,
                        Name = itemToRead.Name
                    };
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                        string.Concat(MethodBase.GetCurrentMethod().DeclaringType.Namespace, ".", MethodBase.GetCurrentMethod().DeclaringType.Name, ".", MethodBase.GetCurrentMethod().Name),
                        "Error :", configException);
                }
                finally
                {
                    // Adding in finally keeps values and diagnostics index-aligned with
                    // itemsToRead, one entry of each per item.
                    values.Add(result);
                    diagnosticInfoCollection.Add(itemDiagnosticInfo);
                }
            }
            return ret;
        }

        /// <summary>
        /// Get host value from device value
        /// </summary>
        /// <param name="data">Input data in device format</param>
        /// <returns>Host value</returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            // The converter is looked up by name on every call; with null data no conversion
            // happens and the untouched Value of a fresh ModbusItemValueResult is returned.
            IDeviceToHostConverter converter = _DataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusItemValueResult result = new ModbusItemValueResult();
            if (data != null)
            {
                MemoryStream ms = new MemoryStream(data);
                // The converter reads from the stream and writes its output into result through
                // the ref parameter; only result.Value is passed back, and its status is dropped.
                converter.Convert(ms, ref result);
            }

            return result.Value;
        }
        #endregion
    }
}
