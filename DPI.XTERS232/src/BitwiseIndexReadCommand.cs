/*
 * Reports single bits taken from another data item's raw bytes. Each requested item's definition
 * names, through its DataItem element, the item that carries the bytes. GetReadCommandParameters
 * queues those source items once per tag. Read then finds each source's result by tag name and
 * picks one bit by byte index and bit position. Read depends on that order, since an item whose
 * source was not queued is logged and left Bad.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Linq;
using System.Reflection;

namespace SOLRELIO.XTERS232
{
    public class BitwiseIndexReadCommand : ReadCommand
    {
        public BitwiseIndexReadCommand(IXTERS232DataSource dataSource) : base(dataSource)
        {
            _DataSource = dataSource;
        }

        public override XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Emptied first because the list is shared state that Read later searches for the
            // queued source items.
            _ReadCommandParameters.Clear();
            foreach (Item i in itemsToRead)
            {
                try
                {
                    // Get XTERS232 data item definition using appropriate SOLRELIO->XTERS232
                    // data item definition stored in configuration
                    XTERS232CommandDefinition XTERS232BitIndexDataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(i.Name);
                    // Each of the three lookups below logs and skips the item when it fails, so a
                    // bad item only leaves nothing in the list.
                    if (XTERS232BitIndexDataItemDef == null)
                    {
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::GetXTERS232ItemCollection: XTERS232BitIndexDataItemDefinition is not found for {0}", i.Name));
                        continue;
                    }

                    //Get Relational XTERS232 item
                    var relationalItem = XTERS232BitIndexDataItemDef.GetElement("DataItem") as ElementDefinition;

                    // An empty DataItem value is rejected too, since it cannot name a source
                    // definition.
                    if (relationalItem == null || string.IsNullOrEmpty(relationalItem.Value))
                    {
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIBitwiseIndexReadCommand::GetXTERS232ItemCollection: Element definition not found for {0}", i.Name));
                        continue;
                    }

                    XTERS232CommandDefinition compositeIntCommandDefinition = _DataSource.XTERS232Configuration.GetDataItemDefinition(relationalItem.Value);

                    if (compositeIntCommandDefinition == null)
                    {
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::GetXTERS232ItemCollection: XTERS232DataItemDefinition not found for {0}", relationalItem.Value));
                        continue;
                    }

                    XTERS232Item XTERS232Item = new XTERS232Item(compositeIntCommandDefinition);

                    // Bit items that share a source add only one queued entry; tags are compared
                    // with ==.
                    if (_ReadCommandParameters.Find(p => (p.Tag == XTERS232Item.Tag)) == null)
                        _ReadCommandParameters.Add(XTERS232Item);
                }
                catch (ConfigurationException ex)
                {
                    // A configuration fault for one item is logged, and the remaining items are
                    // still processed.
                    Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Problem to Read Command Parameters :", ex);
                }
            }

            return _ReadCommandParameters;
        }

        //Reads data from data sourse
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Good;

            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);
            foreach (Item i in itemsToRead)
            {
                // Both start Bad and nameless, and the finally block adds them even when continue
                // skips an item, so a lookup failure leaves a Bad entry with no Name in both
                // lists.
                ItemValueResult itemValueResult = new ItemValueResult() { StatusCode = StatusCode.Bad.Code };
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    BitIndexCommandDefinition bitIndexDataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(i.Name) as BitIndexCommandDefinition;

                    if (bitIndexDataItemDef == null)
                    {
                        // The overall status turns Bad on any lookup or configuration failure,
                        // while a Bad source reading shows only in the item's own result.
                        status = StatusCode.Bad;
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::Read: XTERS232BitIndexCommandDefinition is not found for {0}", i.Name));
                        continue;
                    }

                    //Get Relational XTERS232 item
                    var relationalItem = bitIndexDataItemDef.GetElement("DataItem") as ElementDefinition;
                    if (relationalItem == null)
                    {
                        status = StatusCode.Bad;
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("BitwiseIndexReadCommand::Read: ElementDefinition is not found for {0}", i.Name));
                        continue;
                    }

                    // The source must have been queued by GetReadCommandParameters; matching is by
                    // tag name against the DataItem value, not by tag identity, and its result is
                    // found by the same name.
                    XTERS232Item resultCollItem = _ReadCommandParameters.Find(p => (p.Tag.Name == relationalItem.Value));

                    if (resultCollItem != null)
                    {
                        XTERS232ItemValueResult valueResult = _XTERS232ItemResultCollection.Where(MC => MC.Tag.Name == relationalItem.Value).FirstOrDefault();

                        diagnosticInfo.StatusCode = (StatusCode)valueResult.StatusCode;
                        itemValueResult.Name = i.Name;
                        itemValueResult.Timestamp = DateTime.Now;
                        itemValueResult.TimestampSpecified = true;
                        itemValueResult.QualitySpecified = false;
                        itemValueResult.StatusCode = (StatusCode)valueResult.StatusCode;
                        // Status comes from the source reading, and a source result with no Value
                        // gives a null bit.
                        itemValueResult.Value = GetBitValue(valueResult, bitIndexDataItemDef.Index, bitIndexDataItemDef.BitPosition); ;
                    }
                    else
                    {
                        status = StatusCode.Bad;
                        Log.Error(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            string.Format("BitwiseIndexReadCommand::Read: {0} is failed to read", relationalItem.Value));
                    }
                }
                catch (ConfigurationException ex)
                {
                    status = StatusCode.Bad;
                    Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Read", ex);
                }
                finally
                {
                    values.Add(itemValueResult);
                    diagnosticInfoCollection.Add(diagnosticInfo);
                }
            }
            return status;
        }

        private bool? GetBitValue(XTERS232ItemValueResult valueResult, int byteIndex, int bitPosition)
        {
            // A missing value yields null rather than false, so an unread bit stays distinct from
            // a cleared one.
            if (valueResult.Value == null)
            {
                return null;
            }

            var bytevalue = valueResult.Value as byte[];
            // Byte index counts from the start of the array as stored and bit position from the
            // least significant bit, e.g. bytes {0x00, 0x24} with index 1 and position 2 give 0x24
            // & 0x04 = 4, so true; an index past the end throws.
            return ((bytevalue[byteIndex] & (1 << bitPosition)) != 0);
        }
    }
}
