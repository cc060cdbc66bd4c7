using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Client;
using SOLRELIO.UI;
using SOLRELIO.Localization;

namespace SOLRELIO.DTMDevice
{
    /// <summary>
    /// Device that forwards every read and write to its data source, stamping the current operation
    /// mode on the context first.
    /// </summary>
    public class ServerDevice : DeviceBase, IServerDevice
    {


        /// <summary>
        /// This is null when the device is built with the data-source-only constructor, and
        /// Initialize checks it first.
        /// </summary>
        DeviceDefinition _DeviceDefinition;

        /// <summary>
        /// Dispose sets this to null, after which every read and write takes its null data source
        /// path.
        /// </summary>
        protected IDataSource _DataSource;
        public IDataSource DataSource
        {
            get { return _DataSource; }
        }

        /// <summary>
        /// Only this constructor keeps a device definition, so Initialize succeeds only for devices
        /// built here.
        /// </summary>
        public ServerDevice(DeviceDefinition deviceDefinition, IDPIContainer container, IDataSource dataSource) : base(container)
        {
            _DeviceDefinition = deviceDefinition;
            _DataSource = dataSource;
            // Dispose also disposes this provider, even though it was resolved from the container.
            _ResourceProvider = container.Resolve<IResourceProvider>();
        }

        /// <summary>
        /// This constructor leaves the device definition null, so Initialize always returns false,
        /// and it creates its own resource provider fixed to the en-US culture.
        /// </summary>
        public ServerDevice(IDataSource dataSource)
        {
            _DataSource = dataSource;
            // The provider created here is owned by this device and disposed in Dispose.
            _ResourceProvider = new ResourceProvider();
            _ResourceProvider.SetCurrentUICulture("en-US", "");
        }

        #region SubscriptionHandler
        /// <summary>
        /// Nothing is queued here, so there are no requests to cancel.
        /// </summary>
        public override void CancelRequests(string sessionID, bool ignoreWriteRequests = true)
        {
        }
        #endregion

        /// <summary>
        /// Each definition level is checked in order so the log names the first missing piece:
        /// definition, then client definition, then configuration path.
        /// </summary>
        public override bool Initialize()
        {
            // This stays false until InitializeDeviceConfiguration succeeds, so only that path
            // returns true.
            bool retStatus = false;

            if (_DeviceDefinition == null)
            {
                Log.Error("ServerDevice::Initialize:Device Initialization Failed. Device Definition is Null.");
                return false;
            }

            if (_DeviceDefinition.ClientDeviceDefinition == null)
            {
                Log.Error("ServerDevice::Initialize: Device Initialization Failed. Client device definition not found in device registry.");
                return false;
            }

            if (_DeviceDefinition.ClientDeviceDefinition.ConfigurationPath == null)
            {
                Log.Error("ServerDevice::Initialize: Device Initialization Failed. UI Configuration path not found in device registry.");
                return false;
            }

            // The configuration path must be set before InitializeDeviceConfiguration runs, since
            // that call is what consumes it.
            _FDADeviceConfigurationPath = _DeviceDefinition.ClientDeviceDefinition.ConfigurationPath;
            // Its result alone decides the return value; a false result is logged and returned.
            retStatus = InitializeDeviceConfiguration();

            if (retStatus == false)
            {
                Log.Error("ServerDevice :: Initialize :Device Initialization Failed. Failed to initialize th FDA Configuration");
                return false;
            }
            return retStatus;
        }

        #region Read
        /// <summary>
        /// Asynchronously reads the values of the specified items.
        /// </summary>
        /// <param name="itemsToRead">Collection of items to read.</param>
        /// <param name="deviceReadcallback">Callback to notify when the values have been read.</param>
        /// <returns>An IAsyncResult that can be used in the EndRead call to complete the read operation -      
        /// may return null when read completed successfully or failed, in this case the error information 
        /// is stored in ServerValueResult returned from the callback. In read failure cases, no item in read collection will be in error state, 
        ///         failure is handled at the call level and diagnostics information will then be available.</returns>
        public override IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback)
        {
            // These early returns give null and never invoke the callback.
            if (_DataSource == null)
            {
                Log.Error("DeviceBase :: ReadAsync : Failed to read Items, _DataSource is null");
                return null;
            }
            // An empty collection is rejected like a null one, with the same log text. The context
            // is not checked, so a null context throws NullReferenceException once these checks
            // pass.
            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                Log.Error("DeviceBase :: ReadAsync : Failed to read Items, itemCollection is null");
                return null;
            }
            // The operation mode is written onto the caller's context, so the same context object
            // carries this device's mode afterwards.
            context.OperationMode = _OperationMode;
            // The caller's callback runs only for a non-null response; a null response is logged
            // and the callback is never invoked, so callers must not wait on it.
            IAsyncResult result = _DataSource.ReadAsync(context, itemsToRead, (ReadResponse readResponse) =>
            {
                if (readResponse != null)
                {
                    // A null deviceReadcallback is not checked, so it throws here when the
                    // response arrives.
                    deviceReadcallback.Invoke(readResponse);
                    return;
                }
                Log.Error("DeviceBase :: ReadAsync : Response is null");
            });

            // The data source's IAsyncResult is returned unchanged; this method adds no completion
            // handling of its own.
            return result;
        }

        /// <summary>
        /// Reads the value of the specified item.
        /// </summary>
        /// <param name="itemToRead">Reference to the Item that needs to be read.</param>
        /// <param name="resultValue">Item read result.</param>
        /// <param name="diagnosticInfo">Diagnostic Info.</param>
        /// <returns>StatusCode value.</returns>
        public StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo)
        {
            // Starts as Bad so that a null item returns Bad with both out values left null.
            StatusCode retStatus = StatusCode.Bad;

            resultValue = null;
            diagnosticInfo = null;

            if (itemToRead == null)
            {
                Log.Error("DeviceBase :: Read :: Failed to read Item, item is null");
                return retStatus;
            }

            ItemValueResultCollection resultValueCollection = new ItemValueResultCollection();
            DiagnosticInfoCollection diagnosticInfoCollection = new DiagnosticInfoCollection();
            ItemCollection itemToReadCollection = new ItemCollection();
            itemToReadCollection.Add(itemToRead);
            // A single item is wrapped in a one-element collection so it goes through the same
            // checks as a batch read.
            retStatus = Read(context, itemToReadCollection, out resultValueCollection, out diagnosticInfoCollection);

            // Any error status replaces both out values with new Bad objects, discarding whatever
            // the batch read returned.
            if (StatusCode.IsError(retStatus))
            {
                // On error, a Bad result named after the item is returned instead of null, so
                // callers always get a result object to inspect.
                resultValue = new ItemValueResult(itemToRead.Name) { StatusCode = StatusCode.Bad };
                diagnosticInfo = new DiagnosticInfo(StatusCode.Bad);
                return retStatus;
            }

            // With a non-error status and an empty result collection, resultValue stays null.
            if (resultValueCollection != null)
            {
                // Only the first entry is used, matching the single item that was sent.
                resultValue = resultValueCollection.FirstOrDefault();
            }

            if (diagnosticInfoCollection != null)
            {
                diagnosticInfo = diagnosticInfoCollection.FirstOrDefault();
            }

            return retStatus;
        }

        /// <summary>
        /// Reads the values of the specified items. 
        /// </summary>
        /// <param name="itemsToRead">IItemCollection holding the list of items to read.</param>
        /// <param name="valueResultCollection">out parameter IItemValueResultCollection holding the result of the read operation.</param>
        /// <param name="diagnosticInfoCollection">out parameter IDiagnosticInfoCollection holding the diagnostic info values.</param>
        /// <returns>StatusCode.Good indicates the read operation was successful.</returns>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode retStatus = StatusCode.Good;
            valueResultCollection = null;
            diagnosticInfoCollection = null;

            // On these early Bad returns both out collections stay null, unlike the batch Write,
            // which returns empty collections.
            if (_DataSource == null)
            {
                Log.Error("DeviceBase :: Read : Failed to read Items, _DataSource is null");
                return StatusCode.Bad;
            }

            if (itemsToRead == null || itemsToRead.Count == 0)
            {
                Log.Error("DeviceBase :: Read : Failed to read Items, itemCollection is null");
                return StatusCode.Bad;
            }

            context.OperationMode = _OperationMode;
            // The data source's status is returned unchanged, including when it is an error.
            retStatus = _DataSource.Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);

            // An empty diagnostics collection sized to the item count replaces a null one, so
            // callers never see null diagnostics after a data source read.
            if (diagnosticInfoCollection == null)
                diagnosticInfoCollection = new DiagnosticInfoCollection(itemsToRead.Count);

            return retStatus;
        }
        #endregion

        #region Write
        /// <summary>
        /// Asynchronously writes the specified items.
        /// </summary>
        /// <param name="itemsToWrite">Collection of items to write.</param>
        /// <param name="deviceWriteCallback">Callback to notify when the items are written.</param>
        /// <returns>An IAsyncResult that can be used in the EndWrite call to complete the write operation 
        /// May return null, when write call is valid and no error occurred but write did not complete synchronously. The callback deviceWriteCallback should be invoked in this case.</returns>
        public override IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWriteCallback)
        {
            // The same rules apply as in ReadAsync: early failures log and return null, never call
            // the callback, and the context is not checked.
            if (_DataSource == null)
            {
                Log.Error("DeviceBase :: Write : Failed to write Items, _DataSource is null");
                return null;
            }
            if (itemsToWrite == null || itemsToWrite.Count == 0)
            {
                Log.Error("DeviceBase :: Write : Failed to write Items, itemsToWrite collection is empty");
                return null;
            }
            context.OperationMode = _OperationMode;
            // The callback is skipped when the response or its result collection is null, so
            // callers get no notice of such a write.
            IAsyncResult result = _DataSource.WriteAsync(context, itemsToWrite, (WriteResponse writeResponse) =>
            {
                if (writeResponse != null && writeResponse.ResultCollection != null)
                {
                    // A null deviceWriteCallback is not checked, so it throws here when a complete
                    // response arrives.
                    deviceWriteCallback.Invoke(writeResponse);
                }
            });

            return result;
        }
        /// <summary>
        /// Writes the specified item.
        /// </summary>
        /// <param name="itemToWrite">Reference to the Item that needs to be written.</param>
        /// <param name="result">out parameter Item written result.</param>
        /// <param name="diagnosticInfo">out parameter Diagnostic Info.</param>
        /// <returns>StatusCode value.</returns>
        public StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // The out values are created before any check, so even a Bad return hands back
            // non-null objects.
            result = new ItemResult();
            diagnosticInfo = new DiagnosticInfo();

            if (_DataSource == null)
            {
                Log.Error("DeviceBase :: Write : Failed to write items, DataSource is null");
                return StatusCode.Bad;
            }
            if (itemToWrite == null)
            {
                Log.Error("DeviceBase :: Write : Failed to write items, itemsToWrite is null");
                return StatusCode.Bad;
            }
            context.OperationMode = _OperationMode;
            // On this path the out values are whatever the data source assigns, replacing the
            // objects created above.
            return _DataSource.Write(context, itemToWrite, out result, out diagnosticInfo);
        }

        /// <summary>
        /// Writes the specified items.
        /// </summary>
        /// <param name="itemsToWrite">IItemValueCollection holding the list of items to be written and their value to write.</param>
        /// <param name="resultCollection">out parameter IItemResultCollection holding the result of the write operation.</param>
        /// <param name="diagnosticInfoCollection">out parameter IDiagnosticInfoCollection holding the Diagnostic Info values.</param>
        /// <returns>StatusCode.Good indicates the write opeartion was successful.</returns>
        public StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            // This is only an initial value, because the early exits return Bad directly and the
            // data source call overwrites it.
            StatusCode retStatus = StatusCode.Good;

            // Empty collections are created before the checks, so Bad returns still give non-null,
            // empty outputs.
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            resultCollection = new ItemResultCollection();

            if (_DataSource == null)
            {
                Log.Error("DeviceBase :: Write : Failed to write Items, _DataSource is null");
                return retStatus = StatusCode.Bad;
            }
            if (itemsToWrite == null || itemsToWrite.Count == 0)
            {
                Log.Error("DeviceBase :: Write : Failed to write Items, no items present in collection to write.");
                return retStatus = StatusCode.Bad;
            }
            // Arrays sized to the item count are passed by ref; the data source may fill or
            // replace them, and every entry, including nulls, is copied into the output
            // collections.
            ItemResult[] result = new ItemResult[itemsToWrite.Count];
            DiagnosticInfo[] diagInfo = new DiagnosticInfo[itemsToWrite.Count];
            context.OperationMode = _OperationMode;
            // Its status is returned as is, and the arrays are copied into the outputs whatever
            // that status is.
            retStatus = _DataSource.Write(context, itemsToWrite, ref result, ref diagInfo);

            // If the data source replaced either array with null, these loops throw
            // NullReferenceException.
            foreach(ItemResult itmResult in result)
                resultCollection.Add(itmResult);

            foreach(DiagnosticInfo diagnosticInfo in diagInfo)
                diagnosticInfoCollection.Add(diagnosticInfo);

            return retStatus;
        }
        #endregion

        #region IsEnabled
        /// <summary>
        /// A null or empty name, or a missing feature manager, reports the feature as disabled
        /// rather than throwing.
        /// </summary>
        public override bool IsFeatureEnabled(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("DeviceBase :: IsFeatureEnabled : Failed to check condition, argument is null");
                return false;
            }
            if (_FeatureManager == null)
            {
                Log.Error(string.Format("DeviceBase :: IsFeatureEnabled : Failed to check condition for {0} feature, Feature Manager is null", name));
                return false;
            }
            return _FeatureManager.IsFeatureEnabled(name);
        }

        /// <summary>
        /// A null or empty expression, or a missing feature manager, reports no match.
        /// </summary>
        public override bool IsFeatureSetMatch(string expressionString)
        {
            if (string.IsNullOrEmpty(expressionString))
            {
                Log.Error("DeviceBase :: IsFeatureSetMatch : Failed to match expression, argument is null");
                return false;
            }
            if (_FeatureManager == null)
            {
                Log.Error(string.Format("DeviceBase :: IsFeatureSetMatch : Failed to match expression, expressionString {0}, Feature Manager is null", expressionString));
                return false;
            }
            return _FeatureManager.IsFeatureSetMatch(expressionString);
        }
        #endregion

        #region Disconnect
        /// <summary>
        /// Unlike ExpireCache, this does not check the data source and reports nothing.
        /// </summary>
        public void Disconnect()
        {
            Expire();
        }
        #endregion

        /// <summary>
        /// True means only that a data source was present when Expire ran.
        /// </summary>
        public override bool ExpireCache()
        {
            if (_DataSource == null)
            {
                Log.Error("ServerDevice::ExpireAllCachedParameters:Failed to expire the cache data, datasource is null");
                return false;
            }
            Expire();
            return true;
        }

        /// <summary>
        /// The parameter list is not used; the whole device is expired, the same as ExpireCache.
        /// </summary>
        public override bool ExpireCacheParameters(List<string> parameters)
        {
            if (_DataSource == null)
            {
                Log.Error("ServerDevice::ExpireCachedParameters:Failed to expire the cache data, datasource is null");
                return false;
            }
            Expire();
            return true;
        }

        private void Expire()
        {

        }

        #region IDisposable Overrides
        /// <summary>
        /// Owned objects are disposed and nulled before the base runs, so a second Dispose finds
        /// them null and skips them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, none of these are released and only the base runs. After
            // they are released, ExpireCache returns false and reads and writes take their null
            // data source paths.
            if (disposing)
            {
                if (_FeatureManager != null)
                {
                    _FeatureManager.Dispose();
                    _FeatureManager = null;
                }
                if (_DataSource != null)
                {
                    _DataSource.Dispose();
                    _DataSource = null;
                }
                if (_ResourceProvider != null)
                {
                    _ResourceProvider.Dispose();
                    _ResourceProvider = null;
                }
            }
            // The base Dispose runs on every call, including repeated calls and calls with
            // disposing false.
            base.Dispose(disposing);
        }
        #endregion
    }
}
