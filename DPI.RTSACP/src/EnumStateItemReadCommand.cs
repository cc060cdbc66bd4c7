/*
 * Reads enumerated state items: each item's children are state items, and their own bit-field
 * children name the registers to read. GetReadCommandParameters collects those registers, once
 * each, into the shared parameter list. Read builds the raw number through the inherited composite
 * integer path, then matches it against the definition's EnumStateItems and replaces it with the
 * matching state's Value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;

namespace SOLRELIO.RTSACP
{
    public class EnumStateItemReadCommand : CompositeIntegerReadCommand
    {
        public EnumStateItemReadCommand(IRTSACPDataSource dataSource) : base(dataSource) { }

        /// <summary>
        /// Like the base version, it rebuilds the shared _ReadCommandParameters, but it walks one
        /// level deeper: item, then state item, then bit field.
        /// </summary>
        public override RTSACPItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();
            foreach (Item item in itemsToRead)
            {
                try
                {
                    RTSACPCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name);
                    if (dataItemDefinition == null)
                    {
                        Log.Debug(
                            Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                            + "." + MethodBase.GetCurrentMethod().Name,
                            String.Format("EnumStateItemReadCommand::GetReadParameters. RTSACPCommandDefinition is not found for {0} ", item.Name));
                        // Unknown names are logged at debug level and skipped.
                        continue;
                    }

                    foreach (StateItemDefinition enumStateItem in dataItemDefinition.GetChildren())
                    {
                        AddRTSACPItem(enumStateItem, _ReadCommandParameters);
                    }
                }
                catch (ConfigurationException ce)
                {
                    // A configuration error skips the rest of this item's state items; other items
                    // are still processed.
                    Log.ErrorException(
                        Thread.CurrentThread.ManagedThreadId,
                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                        + "." + MethodBase.GetCurrentMethod().Name,
                        "Problem in Read Command Parameters:",
                        ce);
                }
            }

            return _ReadCommandParameters;
        }

        /// <summary>
        /// Produces one value and one diagnostic per requested item, in input order. Unlike the
        /// base Read, only configuration errors are handled per item.
        /// </summary>
        public override StatusCode Read(
            OperationContext context,
            ItemCollection itemsToRead,
            out ItemValueResultCollection values,
            out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode foundStatusCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();
            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // The diagnostic stays Bad unless the number matches a state, even when the built
                // result itself is Good.
                DiagnosticInfo diagInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                try
                {
                    EnumStateCommandDefinition dataItemDefinition = _DataSource.RTSACPConfiguration.GetDataItemDefinition(item.Name)
                                                                    as EnumStateCommandDefinition;
                    // The base implementation builds, masks and scales the raw number exactly as
                    // for a plain composite integer.
                    itemResult = base.GetItemValueResult(dataItemDefinition);
                    StateItemDefinition enumStateItem = null;
                    if (itemResult.Value != null && dataItemDefinition.EnumStateItems != null)
                    {
                        // Values are compared as strings, so an int 2 and a ushort 2 both match an
                        // EnumValue whose string form is 2. The first match wins when several
                        // states share a value.
                        enumStateItem = dataItemDefinition.EnumStateItems.Where(E => E.EnumValue.ToString() == itemResult.Value.ToString())
                            .FirstOrDefault();
                    }
                    if (dataItemDefinition.EnumStateItems != null && enumStateItem != null)
                    {
                        // On a match, the number is replaced by the state's Value. With no match,
                        // the raw number is kept as the item's value.
                        itemResult.Value = enumStateItem.Value;
                        diagInfo.StatusCode = itemResult.StatusCode;
                    }
                }
                catch (ConfigurationException ce)
                {
                    Log.ErrorException("Error while configuring ", ce);
                    if (itemResult == null)
                        itemResult = new ItemValueResult() { Name = item.Name };
                    // The result takes its status and diagnostics from the configuration error and
                    // keeps any value already built.
                    itemResult.StatusCode = (StatusCode)ce.StatusCode;
                    diagInfo = ce.DiagnosticInfo;
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagInfo);
                    values.Add(itemResult);
                }
            }

            return foundStatusCode;
        }

        /// <summary>
        /// Adds one RTSACPItem per register named by the state item's bit-field children, skipping
        /// registers whose Tag is already in the collection. Any exception is logged and stops only
        /// this state item's remaining children.
        /// </summary>
        private void AddRTSACPItem(StateItemDefinition stateItem, RTSACPItemCollection rtsACPCollection)
        {
            try
            {
                foreach (BitItemDefinition compositeItem in stateItem.GetChildren())
                {
                    RTSACPItem rtsACPItem = null;
                    RTSACPCommandDefinition rtsACPCommandDef = _DataSource.RTSACPConfiguration.GetDataItemDefinition(compositeItem.Register);
                    if (rtsACPCommandDef != null)
                    {
                        rtsACPItem = new RTSACPItem(rtsACPCommandDef);
                    }
                    else
                        Log.Debug(
                            Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                            + "." + MethodBase.GetCurrentMethod().Name,
                            String.Format(
                                "EnumStateItemReadCommand::AddRTSACPItem. RTSACPCommandDefinition is not found for {0} ",
                                compositeItem.Number.ToLower()));
                    if (rtsACPItem != null && rtsACPCollection.Find(p => p.Tag == rtsACPItem.Tag) == null)
                    {
                        rtsACPCollection.Add(rtsACPItem);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(
                    Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name
                    + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception raised:" + ex.Message,
                    ex);
            }
        }
    }
}
