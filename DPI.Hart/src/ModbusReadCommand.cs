/*
 * Turns stored Modbus-over-HART results into host read results. GetReadCommandParameters maps the
 * requested items to command definitions from the data source's HART configuration. Results and
 * diagnostics are later handed in through SetReadResult. Read then matches each requested item by
 * name against the stored results and converts each match through GetItemValueResult and
 * GetHostValue. SetReadResult must be called before Read, because Read searches the collection it
 * stores. Dispose disposes the data source passed to the constructor and clears every collection
 * the instance holds.
 */
using System;
using System.IO;
using System.Linq;

using SOLRELIO.Definitions;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class ModbusReadCommand : IModbusOverHartReadCommand, IDisposable
    {
        /// <summary>
        /// Owned by this command: Dispose disposes it, so a caller should not use the data source
        /// after disposing the command.
        /// </summary>
        protected   IHartDataSource                     _DataSource = null;                 
        /// <summary>
        /// The same instance is reused across calls: GetReadCommandParameters clears it, refills it
        /// and returns it, so a list obtained earlier changes on the next call.
        /// </summary>
        protected   ModbusOverHartItemCollection        _ReadCommandParameters = null;
        /// <summary>
        /// Stored by SetReadResult; Read builds its own fresh diagnostics and does not read this
        /// collection.
        /// </summary>
        protected   DiagnosticInfoCollection            _ReadDiagInfoCollection = null;
        /// <summary>
        /// Set only by SetReadResult and null until then; Read looks up results here by tag name.
        /// </summary>
        protected   ModbusOverHartItemValueResultCollection _ModbusItemResultCollection = null;

        public ModbusReadCommand(IHartDataSource dataSource)
        {
            this._DataSource = dataSource;
            this._ReadCommandParameters = new ModbusOverHartItemCollection();
        }

        /// <summary>
        /// Each requested item is mapped through the HART configuration by its name. The returned
        /// list holds one parameter per distinct tag that could be mapped.
        /// </summary>
        public virtual ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ReadCommandParameters.Clear();

            ModbusOverHartCommandDefinition ModbusOverHartCmdDef = null;
            foreach (Item item in itemsToRead)
            {
                try
                {
                    // If the lookup throws for one item, the item is logged and skipped, so the
                    // returned list can be shorter than itemsToRead.
                    ModbusOverHartCmdDef = _DataSource.HartConfiguration.GetDataItemDefinition(item.Name);
                    ModbusOverHartItem cmdParam = new ModbusOverHartItem(ModbusOverHartCmdDef);
                    
                    // An item whose Tag already appears (compared with ==) is not added again,
                    // which keeps one parameter per tag.
                    if (this._ReadCommandParameters.Find(p => p.Tag == cmdParam.Tag) == null)
                        _ReadCommandParameters.Add(cmdParam);
                }
                catch (ConfigurationException ex)
                {
                    Log.ErrorException("Error while Configuring in GetReadCommandParameters", ex);

                    continue; 
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Excpetion Captured in GetReadCommandParameters", ex);

                    continue; // Get the next Item if possible
                }
            }

            return _ReadCommandParameters;
        }
        /// <summary>
        /// Updates the Modbus Read results and diagnostics information collection
        /// </summary>
        /// <param name="modbusResultcollection">Modbus Read results collection</param>
        /// <param name="readDiagInfoCollection">Diagnostic Information Collection</param>
        public void SetReadResult(ModbusOverHartItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            this._ModbusItemResultCollection = modbusResultcollection;
            this._ReadDiagInfoCollection = readDiagInfoCollection;
        }

        /// <summary>
        /// Wraps the single item in a one-element collection and delegates to the collection
        /// overload. A failed status is logged here but still returned to the caller.
        /// </summary>
        public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode resultCode = StatusCode.Bad;
            ItemValueResultCollection itemValueResults = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;

            var items = new ItemCollection();
            items.Add(itemToRead);

            resultCode = Read(context, items, out itemValueResults, out diagnosticInfoCollection);
            if (!StatusCode.IsGood(resultCode)) 
            {
                Log.Error(string.Format("ReadCommand::Read: Read item {0} is failed ", itemToRead.Name));
            }

            // Index 0 exists whenever the call above returns, because the other overload adds to
            // both collections in its finally block for every item, even on its continue path.
            result = itemValueResults.ElementAt(0);
            diagnosticInfo = diagnosticInfoCollection.ElementAt(0);

            return resultCode;

        }

        public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            // Stays Good unless an item has no result or carries an error status. When several
            // items fail, the status of the last failing one is returned.
            StatusCode resultCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            values = new ItemValueResultCollection();

            // Each item gets one result and one diagnostic at the same position, so values[i] and
            // diagnosticInfoCollection[i] describe itemsToRead[i].
            foreach (Item itemToRead in itemsToRead)
            {
                ItemValueResult resultValue = null;
                DiagnosticInfo diagInfo = new DiagnosticInfo();
                // Starts as Bad, so an item with no stored result keeps a Bad diagnostic; only a
                // found result overwrites it with that result's status.
                diagInfo.StatusCode = StatusCode.Bad; 

                try
                {
                    //Search for Result for the given input
                    var result = from MD in this._ModbusItemResultCollection
                                 where MD.Tag.Name == itemToRead.Name
                                 select MD;

                    var itemValueResult = result.FirstOrDefault();

                    // A missing result yields a Bad value that carries only the name. The continue
                    // still runs the finally block, so the entry is added.
                    if (itemValueResult == null)
                    {
                        resultValue = new ItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = itemToRead.Name };
                        resultCode = StatusCode.Bad;
                        continue;
                    }

                    resultValue = GetItemValueResult(itemValueResult);
                    diagInfo.StatusCode = (StatusCode) resultValue.StatusCode;

                    // The status is always copied into the diagnostic, but only a status that
                    // IsError flags changes the overall return code.
                    if(StatusCode.IsError((StatusCode) itemValueResult.StatusCode))
                         resultCode = (StatusCode)itemValueResult.StatusCode;
                }
                catch (ConfigurationException ex)
                {
                    // The exception's own diagnostic replaces the Bad default, and the value gets
                    // a Bad status with the item's name.
                    diagInfo = ex.DiagnosticInfo;
                    resultValue = new ItemValueResult { StatusCode = (StatusCode)StatusCode.Bad.Code, Name = itemToRead.Name };

                    Log.ErrorException("Error while Configuring:", ex);
                }
                finally
                {
                    values.Add(resultValue);
                    diagnosticInfoCollection.Add(diagInfo);
                }
            }

            return resultCode;
        }

        /// <summary>
        /// Gets the value result of a Modbus read operation
        /// </summary>
        /// <param name="itemValueResult">The Modbus read result of one item</param>
        /// <returns></returns>
        protected virtual ItemValueResult GetItemValueResult(ModbusOverHartItemValueResult itemValueResult)
        {
            ItemValueResult modbusValueResult = new ItemValueResult();

            // The timestamp is the local time of conversion, not a time reported by the device;
            // Quality is marked as not supplied.
            modbusValueResult.Timestamp = DateTime.Now;
            modbusValueResult.TimestampSpecified = true;
            modbusValueResult.QualitySpecified = false;

            if (itemValueResult != null)
            {
                modbusValueResult.Name = itemValueResult.Tag.Name;
                modbusValueResult.StatusCode = (StatusCode)itemValueResult.StatusCode;

                // Only a byte array goes to GetHostValue; a Value of any other type ends up as
                // null, the same as a missing value.
                byte[] bytes = itemValueResult.Value == null ? null : itemValueResult.Value as byte[];
                modbusValueResult.Value = (bytes == null) ? null : GetHostValue(bytes, itemValueResult.Tag.DeviceToHostConverter);
            }

            return modbusValueResult;

        }

        /// <summary>
        /// Converts the data read from the device to a host value
        /// </summary>
        /// <param name="data">the raw data read from the device</param>
        /// <param name="deviceToHostConverter">the converter configured for the item</param>
        /// <returns>the value for the host</returns>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            ModbusOverHartItemValueResult modbusField = new ModbusOverHartItemValueResult();

            if (data != null)
            {
                MemoryStream ms = new MemoryStream(data);
            }

            return modbusField.Value;
        }

        #region IModbusOverHartReadCommand Members


        public ModbusOverHartItemCollection GetReadCommandParameters(string itemsToRead)
        {
            throw new NotImplementedException();
        }


        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each field is null-checked before it is cleared and set to null, so a second call to
        /// Dispose does nothing. Clearing the result collection also empties the list the caller
        /// passed to SetReadResult, since this field holds a reference to that same instance.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_DataSource != null)
                {
                    _DataSource.Dispose();
                    _DataSource = null;
                }

                if (this._ReadCommandParameters != null)
                {
                    _ReadCommandParameters.Clear();
                    _ReadCommandParameters = null;
                }

                if (this._ReadDiagInfoCollection != null)
                {
                    _ReadDiagInfoCollection.Clear();
                    _ReadDiagInfoCollection = null;
                }

                if (this._ModbusItemResultCollection != null)
                {
                    _ModbusItemResultCollection.Clear();
                    _ModbusItemResultCollection = null;
                }
            }
        }

        #endregion
    }
}
