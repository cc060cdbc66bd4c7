using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Definitions;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Class is used for getting the Enum State item values from the FF bus.
    /// </summary>
    public class EnumStateItemReadCommand : CompositeIntegerReadCommand
    {
        /// <summary>
        /// Single-argument form, with the data source only.
        /// </summary>
        public EnumStateItemReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

    	/// <summary>
    	/// Full form, passing the command definition, device configuration and channel to the base.
    	/// </summary>
    	public EnumStateItemReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel) : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
    	{
    	}

		/// <summary>
		/// Method is used for building the modbus item collection for the enum state item  read command
		/// </summary>
		/// <param name="itemsToRead">The items to read from bus.</param>
		/// <returns>Modbus item collection</returns>
    	public override ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // The collection is shared across calls, so clearing it keeps registers from an
            // earlier request out of this one.
            _ModbusOverFFReadItemCollection.Clear();

            foreach (Item item in itemsToRead)
            {
                try
                {
					// A missing definition is only logged at debug level and skipped; the other
					// items are still collected.
					ModbusOverFFCommandDefinition enumStateDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                    if(enumStateDefinition==null)
                    {
                        Log.Debug(String.Format("EnumStateItemReadCommand::GetReadParameters. ModbusCommandDefinition is not found for {0} ",item.Name));
                        continue;
                    }

                    // Every child of the definition must be a StateItemDefinition, since the
                    // foreach casts each one.
                    foreach (StateItemDefinition stateItem in enumStateDefinition.GetChildren())
                    {
                        AddModbusItem(stateItem, _ModbusOverFFReadItemCollection);
                    }
				}
                catch (ConfigurationException ex)
				{
					// Only ConfigurationException is caught here. The failing item is logged and
					// the loop moves on to the next item.
					Log.ErrorException("Problem in Read Command Parameters:", ex);
				}
            }

            // The same shared collection instance is returned on every call, so its contents
            // change on the next call.
            return _ModbusOverFFReadItemCollection;
        }

		/// <summary>
    	/// Method is used for performing the read operation
		/// </summary>
		/// <param name="context"></param>
		/// <param name="itemsToRead"></param>
		/// <param name="values"></param>
		/// <param name="diagnosticInfoCollection"></param>
		/// <returns></returns>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // This is never changed below, so the method always returns Good; per-item status is
            // carried in values and diagnostics.
            var overallStatusCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            foreach (Item item in itemsToRead)
            {
                ItemValueResult itemResult = null;
                // Starts as Bad so that the no-match branch can copy this Bad code into the item
                // result.
                var enumStateVariableDiagnostics = new DiagnosticInfo { StatusCode = StatusCode.Bad.Code };

                try
                {
                    // The 'as' cast gives null both when no definition exists and when it is of
                    // another type. Both take the not-found path.
                    var enumStateDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name) as EnumStateCommandDefinition;
                    if (enumStateDefinition == null)
                    {
                        Log.Error(String.Format("EnumStateItemReadCommand::Read: EnumStateCommandDefinition is not found for {0}", item.Name));
                        enumStateVariableDiagnostics.AdditionalInfo = String.Format("EnumStateCommandDefinition is not found for {0}", item.Name);
                        // Continue still runs the finally block, so this item gets the Bad
                        // diagnostics and a Bad placeholder value.
                        continue;
                    }
                    // First call the base read to get the Bit Item Value for the command.
                    itemResult = base.GetItemValueResult(enumStateDefinition);

					//Find out Enum Item whose value is equal to the read value
	                StateItemDefinition stateItem = null;
					// States are matched by string form, so an EnumValue of 3 matches a read value
					// of 3 even when one is an int and the other a ushort; the first match wins.
					if (itemResult.Value != null && enumStateDefinition.EnumStateItems != null)
						stateItem = enumStateDefinition.EnumStateItems.Where(E => E.EnumValue.ToString() == itemResult.Value.ToString()).FirstOrDefault();

					//Set the value of the ItemResult to the element value, if the EnumState Children are configured and has item corresponding to read value
					//else set the value to Null and the status to Bad with the Diagnostics Message as Value not found in the Enum States
	                if (enumStateDefinition.EnumStateItems != null && stateItem != null)
	                {
		                // The item takes the state's configured value in place of the raw register
		                // value.
		                itemResult.Value = stateItem.Value;
		                enumStateVariableDiagnostics.StatusCode = itemResult.StatusCode;
	                }
	                else
	                {
		                var readValue = itemResult.Value;
		                Log.Error(String.Format("EnumStateItemReadCommand::Read: No Enum Items found in {0} for the value {1}", enumStateDefinition.Name, readValue));
		                itemResult.Value = null;
		                // Uses the Bad code set on the diagnostics when they were created.
		                itemResult.StatusCode = enumStateVariableDiagnostics.StatusCode.Code;
		                enumStateVariableDiagnostics.AdditionalInfo = String.Format("No Enum item found in {0} for the value {1}", enumStateDefinition.Name, readValue);
	                }

	                // Keeps the diagnostics status equal to the item status in both branches.
	                enumStateVariableDiagnostics.StatusCode = itemResult.StatusCode;
                }

                catch (ConfigurationException ex)
                {
                    Log.ErrorException("Error while Configuring",ex);
                    if (itemResult != null)
                        itemResult.StatusCode = ex.StatusCode;
                    // The exception's diagnostics replace the local one. When the throw comes
                    // before GetItemValueResult, itemResult stays null and the finally adds a Bad
                    // placeholder.
                    enumStateVariableDiagnostics = ex.DiagnosticInfo;
                }

                finally
                {
                    // Exactly one diagnostic and one value are added per item, keeping both
                    // collections in step with itemsToRead, also after a ConfigurationException.
                    diagnosticInfoCollection.Add(enumStateVariableDiagnostics);
                    values.Add(itemResult ?? new ItemValueResult { Name = item.Name, StatusCode = StatusCode.Bad.Code });
                }
            }

            return overallStatusCode;
        }
		
        /// <summary>
        /// This method will add the Bit Items defined within the State Item Register Collection to Modbus collection.
        /// </summary>
        /// <param name="stateItem">The state item definition.</param>
        /// <param name="modbusCollection">The modbus collection.</param>
        private void AddModbusItem(StateItemDefinition stateItem, ModbusOverFFItemCollection modbusCollection)
        {
            // Every child of a state must be a BitItemDefinition, since the foreach casts each
            // one.
            foreach (BitItemDefinition bitItem in stateItem.GetChildren())
            {
                ModbusOverFFItem modbusItem = null;

                // A register without a definition is logged and skipped, so that bit adds no read
                // item.
                var modbusDataItemDefinition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(bitItem.Register);
                if (modbusDataItemDefinition != null)
                {
                    // The read item wraps the definition of the register that the bit refers to.
                    modbusItem = new ModbusOverFFItem(modbusDataItemDefinition);
                }
                else
                {
                    Log.Debug(String.Format("EnumStateItemReadCommand::AddModbusItem. ModbusCommandDefinition is not found for {0} ", bitItem.Register));
                }

                // Items are deduplicated by Tag, so a register shared by several bits or states is
                // read only once.
                if (modbusItem != null && modbusCollection.Find(p => p.Tag == modbusItem.Tag) == null)
                {
                    // Registers are added in first-seen order across states and bits.
                    modbusCollection.Add(modbusItem);
                }
            }
        }
    }
}
