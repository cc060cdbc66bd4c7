/*
 * Reads single bits out of instrument command responses. Each requested item names a bit index
 * definition whose DataItem element names a second definition. GetReadCommandParameters turns that
 * second definition into an RTSACP item to read. Read then takes the matching response from
 * _RTSACPItemResultCollection and extracts the bit at the definition's BitPosition. Read finds a
 * response only when its tag is in _ReadCommandParameters, so GetReadCommandParameters must be run
 * for the same items first. Read adds one value and one diagnostic per requested item, in request
 * order.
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

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Implements <see cref="IReadCommand"/> to read a bit value from the instrument
    /// </summary>
    public class BitwiseIndexReadCommand : ReadCommand
    {
        /// <summary>
        /// Constructor that assigns the device
        /// </summary>
        /// <param name="dataSource">Data Source</param>
        public BitwiseIndexReadCommand(IRTSACPDataSource dataSource) : base(dataSource)
        {
            // Both methods look up definitions through this data source's configuration.
            _DataSource = dataSource;
        }

        /// <summary>
        /// Returns the RTSACP items that are required for reading the bit value
        /// </summary>
        /// <param name="itemsToRead">the items that are to be read</param>
        /// <returns>RTSACPItemCollection</returns>
        public override RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Clearing first leaves only this call's tags in the shared collection, which Read
            // later searches by tag name.
            _ReadCommandParameters.Clear();
            foreach (var item in itemsToRead)
            {
                try
                {
                    // The item's own definition only points at the response; the definition that
                    // is actually read is named by its DataItem element.
                    RTSACPCommandDefinition definition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);
                    if (definition == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, 
                            string.Format("BitwiseIndexReadCommand::GetRTSACPItemCollection: RTSACPBitIndexDataItemDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    var element = definition.GetElement("DataItem") as ElementDefinition;
                    // A missing element or an empty value leaves nothing to read, so the item is
                    // skipped after logging.
                    if (element == null || string.IsNullOrEmpty(element.Value))
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                            string.Format("BitwiseIBitwiseIndexReadCommand::GetRTSACPItemCollection: Element definition not found for {0}", item.Name));
                        continue;
                    }
                    definition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(element.Value);
                    if (definition == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                            string.Format("BitwiseIndexReadCommand::GetRTSACPItemCollection: RTSACPDataItemDefinition not found for {0}", element.Value));
                        continue;
                    }
                    // Several bit items that point at the same DataItem resolve to the same tag,
                    // so the duplicate check below requests that command only once.
                    var prop = new RTSACPItem(definition);
                 
                    // Add each tag only once
                    if (_ReadCommandParameters.Find(p => p.Tag == prop.Tag) == null)
                        _ReadCommandParameters.Add(prop);
                }
                catch (ConfigurationException ce)
                {
                    // A configuration error skips only this item; the remaining items are still
                    // gathered.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Problem to Read Command Parameters :", ce);
                }
            }
            var result = _ReadCommandParameters;
            return result;
        }

        /// <summary>
        /// Performs read on the instrument
        /// </summary>
        /// <param name="context">is null</param>
        /// <param name="itemsToRead">the items to be read. Each names a bit index definition whose DataItem element
        /// names the command response holding the bit.
        /// </param>
        /// <returns>the result of the read</returns>
        /// <param name="values">what is being read</param>
        /// <param name="diagnosticInfoCollection">diagnostic information per item</param>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // Set to Bad only when an item cannot be resolved or its tag was not gathered. A
            // response whose own status is bad leaves this Good, and that status is carried in the
            // item's value result instead.
            StatusCode result = StatusCode.Good;
            values = new ItemValueResultCollection();
            // Capacity is preset because exactly one diagnostic is added per requested item.
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            foreach (var item in itemsToRead)
            {
                // Both start Bad, so any early exit reports a failed entry for this item.
                ItemValueResult valueResult = new ItemValueResult { StatusCode = StatusCode.Bad.Code };
                DiagnosticInfo diaInfo = new DiagnosticInfo { StatusCode = StatusCode.Bad };
                try
                {
                    var definition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name) as BitIndexCommandDefinition;
                    if (definition == null)
                    {
                        result = StatusCode.Bad;
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, 
                                string.Format("BitwiseIndexReadCommand::Read: RTSACPBitIndexCommandDefinition is not found for {0}", item.Name));
                        // The finally block still runs after continue, so a Bad entry with no name
                        // is added and values stay aligned with itemsToRead.
                        continue;
                    }
                    var relationalItem = definition.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        result = StatusCode.Bad;
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                            string.Format("BitwiseIndexReadCommand::Read: ElementDefinition is not found for {0}", item.Name));
                        continue;
                    }
                    // This is found only if GetReadCommandParameters gathered the tag named by the
                    // DataItem element.
                    var hItem = _ReadCommandParameters.Find(p => p.Tag.Name == relationalItem.Value);
                   
                    
                    if (hItem != null)
                    {
                        // The response is matched by the same tag name that located hItem.
                        var read = _RTSACPItemResultCollection.Where(MC => MC.Tag.Name == relationalItem.Value).FirstOrDefault();
                        diaInfo.StatusCode = (StatusCode)read.StatusCode;
                        valueResult.Name = item.Name;
                        valueResult.Timestamp = DateTime.Now;
                        valueResult.TimestampSpecified = true;
                        valueResult.QualitySpecified = false;
                        valueResult.StatusCode = read.StatusCode;
                        // A response with no value yields null here, and Value stays unset while
                        // StatusCode still copies the response's status.
                        int? readValue = GetBitValue(read, definition.BitPosition);

                        // Report the bit as a boolean value
                        if (readValue.HasValue)
                            valueResult.Value = Convert.ToBoolean(readValue);
                    }
                    else
                    {
                        result = StatusCode.Bad;
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, 
                                        string.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                    }

                }
                catch (ConfigurationException ce)
                {
                    // A configuration error marks only this item Bad; the loop continues with the
                    // next item.
                    result = StatusCode.Bad;
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Failed to Read", ce);
                }
                finally
                {
                    // These run on every path, including continue and the caught exception, so
                    // values and diagnostics keep one entry per item.
                    values.Add(valueResult);
                    diagnosticInfoCollection.Add(diaInfo);
                }
            }
            return result;
        }

        /// <summary>
        /// Gets the value of the bit at that position
        /// </summary>
        /// <param name="valueResult">the read result from which the bit is taken</param>
        /// <param name="index">the bit position</param>
        /// <returns>the bit value</returns>
        private int? GetBitValue(RTSACPItemValueResult valueResult, int index)
        {
            // Null means the response held no value at all.
            int? result = null;

            if (valueResult.Value == null)
            {
                return result;
            }

            byte[] current = (valueResult.Value as byte[]);
            // The bytes are reversed so index 0 is the least significant bit of the last byte,
            // which reads the response as a big-endian number. For example, {0x01, 0x80} becomes
            // {0x80, 0x01}; bit 7 is 1 from 0x80, bit 8 is 1 from 0x01, and bit 0 is 0. This
            // matches bits 7 and 8 of 0x0180.
            var bitarray = new BitArray(current.Reverse().ToArray());
            // The bool becomes 1 or 0. The index must be below eight times the response's byte
            // count.
            result = Convert.ToInt16(bitarray.Get(index));

            return result;
        }
    }
}
