using System;
using System.IO;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;

namespace SOLRELIO.FF
{
    /// <summary>
    /// Base of the commands that read Modbus registers carried in the RESERVED_A parameter: it names the
    /// registers an item needs (GetReadCommandParameters) and, once the data source has read them
    /// and handed the results in through SetReadResult, turns their bytes into host values.
    /// </summary>
    public class ModbusOverFFReadCommand : FFCommand, IModbusOverFFReadCommand
    {
        /// <summary>
        /// The registers to read; the same instance is returned, and emptied, by every call of
        /// GetReadCommandParameters.
        /// </summary>
        protected ModbusOverFFItemCollection _ModbusOverFFReadItemCollection = new ModbusOverFFItemCollection();

        public ModbusOverFFReadCommand(IFFDataSource dataSource)
            : base(dataSource)
        {
        }

        public ModbusOverFFReadCommand(IDataSource dataSource, ModbusOverFFCommandDefinition commandDefinition, IFFDeviceConfiguration ffDeviceConfiguration, IChannel channel)
            : base(dataSource, commandDefinition, ffDeviceConfiguration, channel)
        {
        }

        /// <summary>
        /// One register item per requested item that has a Modbus-over-FF definition; items
        /// without one are skipped.
        /// </summary>
        public virtual ModbusOverFFItemCollection GetReadCommandParameters(ItemCollection itemsToRead)
        {
            // Clearing the shared instance also empties any collection an earlier call returned,
            // so callers must finish with it before calling again.
            _ModbusOverFFReadItemCollection.Clear();
            foreach (Item item in itemsToRead)
            {
                ModbusOverFFCommandDefinition definition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                if (definition == null)
                {
                    Log.Debug(string.Format("ModbusOverFFReadCommand::GetReadCommandParameters: no definition for {0}", item.Name));
                    continue;
                }

                // Definitions are compared by reference, so several requested names that resolve
                // to the same definition object add only one register item.
                if (_ModbusOverFFReadItemCollection.Find(p => p.Tag == definition) == null)
                {
                    _ModbusOverFFReadItemCollection.Add(new ModbusOverFFItem(definition));
                }
            }

            return _ModbusOverFFReadItemCollection;
        }

        /// <summary>
        /// Takes the register results under their definition names, as the item results that
        /// Read converts.
        /// </summary>
        public void SetReadResult(ModbusOverFFItemValueResultCollection modbusResultcollection, DiagnosticInfoCollection readDiagInfoCollection)
        {
            ItemValueResultCollection results = new ItemValueResultCollection();
            // Where is evaluated lazily while the loop adds, so the Contains check sees earlier
            // additions and only the first result per tag name is kept.
            foreach (ModbusOverFFItemValueResult result in modbusResultcollection.Where(R => R != null && R.Tag != null && !results.Contains(R.Tag.Name)))
            {
                // The raw uint status is cast straight to StatusCode with no mapping.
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
            // With one requested item, Read always adds exactly one value and one diagnostic, so
            // index 0 exists.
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
                // Starting as Bad means an item with no read result or no definition is reported
                // Bad, stamped with local time.
                ItemValueResult value = new ItemValueResult(new ItemIdentifier(item.Name)) { StatusCode = StatusCode.Bad, Timestamp = DateTime.Now, TimestampSpecified = true };
                // A null collection, as before any results were set, counts as no result for every
                // item.
                ItemValueResult readResult = _ItemResultCollection == null ? null : _ItemResultCollection.Where(R => R.Name == item.Name).FirstOrDefault();
                ModbusOverFFCommandDefinition definition = _FFDataSource.FFDeviceConfiguration.GetDataItemDefinition(item.Name);
                if (readResult != null && definition != null)
                {
                    value.StatusCode = readResult.StatusCode;
                    byte[] bytes = readResult.Value as byte[];
                    // A result whose Value is not a byte array keeps its status but yields a null
                    // value.
                    value.Value = bytes == null ? null : GetHostValue(bytes, definition.DeviceToHostConverter);
                }

                // The overall code ends as the status of the last item in error; it stays Good
                // only when no item errs.
                if (StatusCode.IsError(value.StatusCode))
                {
                    resultCode = value.StatusCode;
                }

                // A repeated item name yields one value and one diagnostic, though each repeat
                // still feeds the overall code above.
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
            IDeviceToHostConverter converter = _FFDataSource.GetDeviceToHostConvertor(deviceToHostConverter);
            ModbusOverFFItemValueResult hostValue = new ModbusOverFFItemValueResult();
            // With no converter for the name, or no data, the returned value is null.
            if (converter != null && data != null)
            {
                MemoryStream stream = new MemoryStream(data);
                converter.Convert(stream, ref hostValue);
            }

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
            // The field is nulled, so GetReadCommandParameters must not be called after Dispose.
            if (isDisposable && _ModbusOverFFReadItemCollection != null)
            {
                _ModbusOverFFReadItemCollection.Clear();
                _ModbusOverFFReadItemCollection = null;
            }

            base.Dispose(isDisposable);
        }
    }
}
