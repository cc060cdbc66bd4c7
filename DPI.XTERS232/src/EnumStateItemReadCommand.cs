/*
 * Reads items whose integer value stands for a named state. GetReadCommandParameters expands each
 * requested item through its StateItemDefinition children into the distinct objects their bit
 * fields use. Read composes the integer through the inherited GetItemValueResult, then replaces it
 * with the Value of the state whose EnumValue matches. The definition must therefore be an
 * EnumStateCommandDefinition, which the base composition accepts as a
 * CompositeIntegerCommandDefinition.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;


namespace SOLRELIO.XTERS232
{
    public class EnumStateItemReadCommand : CompositeIntegerReadCommand
    {
        public EnumStateItemReadCommand(IXTERS232DataSource dataSource) :
            base(dataSource)
        {
        }

        /// <summary>
        /// Unlike the base version, children are StateItemDefinitions one level above the bit
        /// fields, and a ConfigurationException while resolving an item skips the rest of that item
        /// instead of one child.
        /// </summary>
        public override XTERS232ItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
                    XTERS232CommandDefinition definition = _DataSource.XTERS232Configuration.GetDataItemDefinition(item.Name);

                    if (definition == null)
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                        $"EnumStateItemReadCommand::GetReadParameters. XTERS232CommandDefinition is not found for {item.Name} ");
                        continue;
                    }
                    foreach (StateItemDefinition bitItemDefinition in definition.GetChildren())
                    {
                        AddXTERS232Item(bitItemDefinition, _ReadCommandParameters);
                    }
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                        "Problem in Read Command Parameters:", ex);
                }
            }

            return _ReadCommandParameters;
        }

        /// <summary>
        /// Returns Good in every case; per-item failures show only in values and diagnostics, which
        /// are added in finally so both stay aligned with itemsToRead.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnValue = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                DiagnosticInfo diagnosticInfo = new DiagnosticInfo
                {
                    StatusCode = (StatusCode)StatusCode.Bad.Code
                };

                try
                {
                    EnumStateCommandDefinition compositeIntDataItemDef = _DataSource.XTERS232Configuration.GetDataItemDefinition(item.Name) as EnumStateCommandDefinition;

                    // A null from GetItemValueResult becomes a Bad result with the item name, so
                    // itemResult is not null below.
                    itemResult = GetItemValueResult(compositeIntDataItemDef) ?? new ItemValueResult() { StatusCode = StatusCode.Bad.Code, Name = item.Name };

                    StateItemDefinition enumerationStateItemDef = null;

                    if (itemResult.Value != null && compositeIntDataItemDef.EnumStateItems != null)
                    {
                        // Values are compared as strings, so an integer 2 matches an EnumValue
                        // whose text is 2, and the first match wins; with states of EnumValue 1
                        // and 2, a composed 2 becomes the second state's Value.
                        enumerationStateItemDef = compositeIntDataItemDef.EnumStateItems.Where(E => E.EnumValue.ToString() == itemResult.Value.ToString()).FirstOrDefault();
                    }
                    if (compositeIntDataItemDef.EnumStateItems != null && enumerationStateItemDef != null)
                    {
                        itemResult.Value = enumerationStateItemDef.Value;

                        // Only on a match does the diagnostic take the result's status; otherwise
                        // it keeps its initial Bad.
                        diagnosticInfo.StatusCode = itemResult.StatusCode;
                    }
                    else
                    {
                        // For this item name an unmatched value is logged while the composed
                        // integer and its status are kept; for any other item the value is
                        // cleared, the result takes the diagnostic's Bad status, and
                        // AdditionalInfo gets an explanation.
                        if (item.Name.Equals("VA_XTERS232ActuatorModeState"))
                        {
                            Log.Error($"EnumStateItemReadCommand::Read: No Enum Items found in {compositeIntDataItemDef.Name} for the value {itemResult.Value}");
                        }
                        else
                        {
                            Log.Error($"EnumStateItemReadCommand::Read: No Enum Items found in {compositeIntDataItemDef.Name} for the value {itemResult.Value}");
                            itemResult.Value = null;
                            itemResult.StatusCode = diagnosticInfo.StatusCode;
                            diagnosticInfo.AdditionalInfo = $"No Enum item found in {compositeIntDataItemDef.Name} for the value {itemResult.Value}";
                        }

                    }

                }
                catch (ConfigurationException ex)
                {
                    // A ConfigurationException supplies both the status and the diagnostic, and a
                    // result with the item name is created if none exists yet.
                    Log.ErrorException("Error while configuring ", ex);

                    if (itemResult == null)
                        itemResult = new ItemValueResult() { Name = item.Name };

                    itemResult.StatusCode = (StatusCode)ex.StatusCode;
                    diagnosticInfo = ex.DiagnosticInfo;
                }
                finally
                {
                    diagnosticInfoCollection.Add(diagnosticInfo);
                    values.Add(itemResult);
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Adds one definition per bit field of a state, looked up by each BitItemDefinition's
        /// Number and deduplicated by Tag against everything already in the collection. Any
        /// exception is logged and ends only this state's loop, so the caller goes on with later
        /// states.
        /// </summary>
        private void AddXTERS232Item(StateItemDefinition stateItem, XTERS232ItemCollection iconRS232Collection)
        {
            try
            {
                foreach (BitItemDefinition bitItemDefinition in stateItem.GetChildren())
                {
                    XTERS232Item iconRS232Item = null;
                    XTERS232CommandDefinition definition = _DataSource.XTERS232Configuration.GetDataItemDefinition(bitItemDefinition.Number);

                    if (definition != null)
                    {
                        iconRS232Item = new XTERS232Item(definition);
                    }
                    else
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                        $"EnumStateItemReadCommand::AddXTERS232Item. XTERS232CommandDefinition is not found for {bitItemDefinition.Number.ToLower()} ");
                    }
                    if (iconRS232Item != null && iconRS232Collection.Find(p => p.Tag == iconRS232Item.Tag) == null)
                    {
                        iconRS232Collection.Add(iconRS232Item);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, string.Format("{0}.{1}.{2}", Assembly.GetExecutingAssembly().GetName().Name, MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name),
                                   "Exception raised:" + ex.Message, ex);
            }
        }

    }
}
