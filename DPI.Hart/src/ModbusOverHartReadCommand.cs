using System;
using System.IO;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Base of the commands that read Modbus registers carried over HART command 170: it names the
    /// registers an item needs (GetReadCommandParameters) and, once the data source has read them
    /// and handed the results in through SetReadResult, turns their bytes into host values.
    /// </summary>
    public class ModbusOverHartReadCommand : HartCommand, IModbusOverHartReadCommand
    {
        /// <summary>
        /// The registers to read; the same instance is returned, and emptied, by every call of
        /// GetReadCommandParameters.
        /// </summary>
        protected ModbusOverHartItemCollection _ModbusOverHartReadItemCollection = new ModbusOverHartItemCollection();

        public ModbusOverHartReadCommand(IHartDataSource dataSource)
            : base(dataSource)
        {
        }

        public ModbusOverHartReadCommand(IDataSource dataSource, ModbusOverHartCommandDefinition commandDefinition, IHartDeviceConfiguration hartDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, hartDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// One register item per requested item that has a Modbus-over-HART definition; items
        /// without one are skipped.
        /// </summary>
        public virtual ModbusOverHartItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            _ModbusOverHartReadItemCollection.Clear();
            foreach (Item item in itemsToRead)
            {
                ModbusOverHartCommandDefinition definition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name);
                if (definition == null)
                {
                    // Skipped at debug level only, so Read later reports such an item Bad.
                    Log.Debug(string.Format("ModbusOverHartReadCommand::GetReadCommandParameters: no definition for {0}", item.Name));
                    continue;
                }

                // Items with the same definition share one register read; Tag is compared with ==
                // against the definition.
                if (_ModbusOverHartReadItemCollection.Find(p => p.Tag == definition) == null)
                {
                    _ModbusOverHartReadItemCollection.Add(new ModbusOverHartItem(definition));
                }
            }

            return _ModbusOverHartReadItemCollection;
        }

        /// <summary>
        /// Takes the register results under their definition names, as the item results that
        /// Read converts.
        /// </summary>
        public void SetReadResult(ModbusOverHartItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            ItemValueResultCollection results = new ItemValueResultCollection();
            // Where is lazy, so Contains sees names added earlier in this loop: only the first
            // result per name is kept, and null results or null tags are dropped.
            foreach (ModbusOverHartItemValueResult result in modbusResultcollection.Where(R => R != null && R.Tag != null && !results.Contains(R.Tag.Name)))
            {
                // Read matches these results by item name, so Tag.Name must equal the requested
                // item name.
                results.Add(new ItemValueResult(new ItemIdentifier(result.Tag.Name)) { Value = result.Value, StatusCode = (StatusCode)result.StatusCode });
            }

            SetReadResult(results, readDiagInfoCollection);
        }

        public virtual StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult result, out DiagnosticInfo diagnosticInfo)
        {
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnosticInfoCollection;
            ItemCollection items = new ItemCollection();
            items.Add(itemToRead);

            StatusCode resultCode = Read(context, items, out values, out diagnosticInfoCollection);
            // Read always adds one result for a single item, so index 0 exists.
            result = values.ElementAt(0);
            diagnosticInfo = diagnosticInfoCollection.ElementAt(0);
            return resultCode;
        }

        /// <summary>
        /// Converts the register bytes read for each item with the item's device-to-host
        /// converter; an item whose register was not read is Bad.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode resultCode = StatusCode.Good;
            values = new ItemValueResultCollection();
            diagnosticInfoCollection = new DiagnosticInfoCollection();

            foreach (Item item in itemsToRead)
            {
                // The timestamp is the time of conversion, not the time of the device read.
                ItemValueResult value = new ItemValueResult(new ItemIdentifier(item.Name)) { StatusCode = StatusCode.Bad, Timestamp = DateTime.Now, TimestampSpecified = true };
                ItemValueResult readResult = _ItemResultCollection == null ? null : _ItemResultCollection.Where(R => R.Name == item.Name).FirstOrDefault();
                ModbusOverHartCommandDefinition definition = _HartDataSource.HartConfiguration.GetDataItemDefinition(item.Name);
                if (readResult != null && definition != null)
                {
                    // The read status is copied even if conversion then gives null.
                    value.StatusCode = readResult.StatusCode;
                    byte[] bytes = readResult.Value as byte[];
                    // A value that is not a byte array gives a null host value.
                    value.Value = bytes == null ? null : GetHostValue(bytes, definition.DeviceToHostConverter);
                }

                if (StatusCode.IsError(value.StatusCode))
                {
                    // The last failing item's status is returned; a later Good item does not reset
                    // it.
                    resultCode = value.StatusCode;
                }

                // A duplicate item name gets no second value or diagnostic, so the collections can
                // be shorter than itemsToRead.
                if (!values.Contains(item.Name))
                {
                    values.Add(value);
                    diagnosticInfoCollection.Add(new DiagnosticInfo(value.StatusCode.Code));
                }
            }

            return resultCode;
        }

        /// <summary>
        /// Converts register bytes to a host value with the named device-to-host converter.
        /// </summary>
        protected virtual object GetHostValue(byte[] data, string deviceToHostConverter)
        {
            IDeviceToHostConverter converter = _HartDataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusOverHartItemValueResult hostValue = new ModbusOverHartItemValueResult();
            if (converter != null && data != null)
            {
                MemoryStream stream = new MemoryStream(data);
                converter.Convert(stream, ref hostValue);
            }

            // With no converter, the value of a freshly created result is returned unchanged.
            return hostValue.Value;
        }

        #region Not Supported
        /// <summary>
        /// A read command writes nothing: every item is reported BadNotSupported.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            results = new ItemResultCollection();
            diagnosticInfo = new DiagnosticInfoCollection();
            foreach (ItemValue item in itemsToWrite)
            {
                // Each item still gets a result and a diagnostic, so callers can match them by
                // index.
                results.Add(new ItemResult(new ItemIdentifier(item.Name), StatusCode.BadNotSupported.Code));
                diagnosticInfo.Add(new DiagnosticInfo(StatusCode.BadNotSupported.Code));
            }

            return StatusCode.BadNotSupported;
        }

        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            result = new ItemResult(new ItemIdentifier(itemToWrite.Name), StatusCode.BadNotSupported.Code);
            diagnosticInfo = new DiagnosticInfo(StatusCode.BadNotSupported.Code);
            return StatusCode.BadNotSupported;
        }
        #endregion

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && _ModbusOverHartReadItemCollection != null)
            {
                _ModbusOverHartReadItemCollection.Clear();
                // After disposal the command must not be used again, because the collection is
                // gone.
                _ModbusOverHartReadItemCollection = null;
            }

            base.Dispose(isDisposable);
        }
    }
}
