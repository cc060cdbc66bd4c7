using System;
using System.Collections.Generic;
using System.Windows;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.UI;
using SOLRELIO.Common;

using SOLRELIO.Localization;
using System.Collections.ObjectModel;

namespace SOLRELIO.Network
{
    /// <summary>
    /// A connected device as shown in the UI. It wraps an IDataSource and adds widgets,
    /// subscriptions, variables, features and conditions.
    /// </summary>
    public interface IDevice :IDisposable
    {
        /// <summary>
        /// Unique device id for a session. When  a device is duplicated this value will be auto incremented.
        /// </summary>
        string DeviceID { get; }
        /// <summary>
        /// Device Name in the Hierarchy
        /// </summary>
        string DeviceName { get; }
        /// <summary>
        /// Display Name of the device. Can be &lt;Device Name&gt;(address) &lt;tag&gt;
        /// </summary>
        string DisplayName { get; }
        /// <summary>
        /// Wrapper for UI window
        /// </summary>
        string WindowName { get; set; }
        /// <summary>
        /// Name of the widget set loaded for this device. CloseWidgetSet and LoadWidget act on it.
        /// </summary>
        string WidgetSetName { get; set; }
        string DeviceConfigurationPath { get; set; }
        /// <summary>
        /// Configuration path kept separately from DeviceConfigurationPath, pairing with the
        /// FDADeviceConfiguration property.
        /// </summary>
        string FDADeviceConfigurationPath { get; set; }
        DeviceInformationDefinition DeviceInformation { get; }
        /// <summary>
        /// Variables whose change notifications are waiting to be published. A queue, so they leave
        /// in the order they were added.
        /// </summary>
        Queue<IVariable> PublishChangeNotificationQueue { get; set; }
		
        /// <summary>
        /// The unique identity of the device.
        /// If the same device is duplicated then the suffix and prefix of the names will change.
        /// This unique identifier is useful in finding out the hash code for the callback clients.
        /// </summary>
        DeviceIdentity Identity { get; }

        /// <summary>
        /// The instance of the device's data source.
        /// </summary>
        IDataSource DataSource { get; }
        // Used to override the UI controls.
        IControlFactory ControlFactory { get; set; }
        /// <summary>
        /// Provides localized string feature.
        /// </summary>
        IResourceProvider ResourceProvider { get; set; }
        /// <summary>
        /// Instance of connection service
        /// </summary>
        INetworkService ConnectionService { get; set; }

        /// <summary>
        /// Widgets that are being displayed in the UI 
        /// </summary>
        DeviceWidgetCollection WidgetCollection { get; }

        /// <summary>
        /// Source of truth for IsFeatureEnabled and FeatureChanged.
        /// </summary>
        IFeatureManager FeatureManager { get; set; }
        /// <summary>
        /// Evaluates named rule conditions used by IsConditionValid and RegisterControlWithRule.
        /// </summary>
        IConditionManager ConditionManager { get; set; }
        /// <summary>
        /// Gets the collection of widgets to be dislayed in the UI
        /// </summary>
        UIWidgetCollection UIWidgets { get; }

        /// <summary>
        /// Device Definitions
        /// </summary>
        FDADeviceConfiguration FDADeviceConfiguration { get; set; }
        /// <summary>
        /// Device definition used alongside FDADeviceConfiguration. Both are settable, so they can
        /// be replaced after load.
        /// </summary>
        DeviceConfiguration DeviceConfiguration { get; set; }
        /// <summary>
        /// Returns false to veto closing. Callers should call Close only after this returns true.
        /// </summary>
        bool PrepareToClose();
        void Close();
        void Print();
        /// <summary>
        /// Opens a use case by name and returns whether it launched. The overload takes a menu
        /// definition instead.
        /// </summary>
        bool LaunchUseCase(string useCaseName);
        void LaunchUseCase(MenuItemDefinition menuDefinition);
        object DeviceIcon { get; }
        object ConnectionTypeIcon { get; }
        void LaunchLauncher(string launcherName);
        void CloseWidgetSet();
        void Disconnect();
        /// <summary>
        /// Adds status lines to the shared collection during main-window shutdown. It is passed by
        /// ref, so it must not be null.
        /// </summary>
        void PrepareToMainWindowClose(ref ObservableCollection<string> statusCollection);

        #region Device APIs

        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// </summary>
        /// <param name="itemsToRead">Items to be read</param>
        /// <param name="values">Read results</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo);
        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// This operation blocks on both device and client.
        /// </summary>
        /// <param name="itemsToRead">Items to be read</param>
        /// <param name="valueResultCollection">Read results</param>
        /// <param name="diagnosticInfoCollection">Diagnostic info</param>
        /// <returns></returns>
        StatusCode ReadSync(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection);

        /// <summary>
        /// Performs a synchrnous read operation on the device.
        /// This operation blocks on both device and client.
        /// </summary>
        /// <param name="itemToRead">Item to be read</param>
        /// <param name="resultValue">Read results</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo);
        /// <summary>
        /// Reads a single item at an explicit address instead of the device's own address.
        /// </summary>
        StatusCode Read(OperationContext context, Item itemToRead, out ItemValueResult resultValue, out DiagnosticInfo diagnosticInfo, int addressToRead);
        /// <summary>
        /// Collection read at an explicit address.
        /// </summary>
        StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo, int addressToRead);
        /// <summary>
        /// Collection write at an explicit address. Results come back as collections, unlike the
        /// IDataSource ref-array form.
        /// </summary>
        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo, int addressToWrite);

        /// <summary>
        /// Performs a synchrnous write operation on the device.
        /// </summary>
        /// <param name="itemsToWrite">Items to be written</param>        
        /// <param name="results">Write results</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);
        /// <summary>
        /// Same as the plain collection Write, with a flag that controls whether write progress is
        /// shown.
        /// </summary>
        StatusCode Write(OperationContext context, bool showWriteProgress, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Performs a synchrnous write operation on the device.
        /// This operation blocks on both device and client.
        /// </summary>
        /// <param name="itemToWrite">Item to be written</param>
        /// <param name="result">Write results</param>
        /// <param name="diagnosticInfo">Diagnostic info</param>
        /// <returns>Status Code</returns>
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);
        /// <summary>
        /// Single-item Write with the progress-display flag.
        /// </summary>
        StatusCode Write(OperationContext context, bool showWriteProgress, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Single-item write directed to an explicit address.
        /// </summary>
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo, int addressToWrite);

        /// <summary>
        /// Write FWD items to device using write multiple items function
        /// </summary>
        /// <param name="context"></param>
        /// <param name="slaveAddress"></param>
        /// <param name="startReg"></param>
        /// <param name="numOfReg"></param>
        /// <param name="regData"></param>
        /// <returns></returns>
        StatusCode WriteFWDownloadItems(OperationContext context, byte slaveAddress, short startReg, byte numOfReg, int[] regData, out DiagnosticInfoCollection diagnosticInfo);

        /// <summary>
        /// Returns the raw response bytes of the write.
        /// </summary>
        StatusCode Write(OperationContext context, ItemValue itemToWrite, out byte[] result, out DiagnosticInfo diagnosticInfo);

        /// <summary>
        /// Device-level firmware-download request. It mirrors IDataSource.WriteFC100 with an out
        /// diagnostic.
        /// </summary>
        StatusCode WriteFC100(
           OperationContext context,
           int RequestMsgId,
           int ProgramType,
           ref FWDResponseResult result,
           out DiagnosticInfo diagnosticInfo
        );

        /// <summary>
        /// Device-level load-block transfer, with the same parameters as
        /// IDataSource.WriteFC100Upgrade.
        /// </summary>
        StatusCode WriteFC100Upgrade(
            OperationContext context,
            int RequestMsgId,
            byte[] loadBlock,
            int nextAddress,
            bool dummyOperation,
            bool IsApplicationupgrade,
            ref FWDResponseResult result,
            out DiagnosticInfo diagnosticInfo
        );

        /// <summary>
        /// Removes a widget from the UI window
        /// </summary>
        /// <param name="widget">Widget to be removed</param>
        void RemoveWidget(IWidgetController widget);

        /// <summary>
        /// Gets a widget from teh UI window
        /// </summary>
        /// <param name="name">Name of the widget</param>
        /// <returns>Widget</returns>
        IWidgetController GetWidget(string name);

        /// <summary>
        /// Adds a new widget from the UI window
        /// </summary>
        /// <param name="widget">Widget to be added</param>
        void AddWidget(IWidgetController widget);

        /// <summary>
        /// Determines if a feature is enabled or disabled
        /// </summary>
        /// <param name="name">Name of the feature</param>
        /// <returns>Is Feature Enabled</returns>
        bool IsFeatureEnabled(string name);

        /// <summary>
        /// Register a control with rules condition
        /// </summary>
        /// <param name="control">Control</param>
        void RegisterControlWithRule(IControl control);

        /// <summary>
        /// Reads the named value from the device
        /// </summary>
        /// <param name="itemName">Item Name</param>
        /// <returns>Value</returns>
        T ReadValue<T>(string itemName) where T : IConvertible;

        /// <summary>
        /// Creates a suscription object for callbacks
        /// </summary>
        /// <returns>Subscription</returns>
        IDeviceDataSubscription CreateSubscription();

        /// <summary>
        /// Creates a subscription for callbacks
        /// </summary>
        /// <param name="name">unique Id for lookup for the subscription object</param>
        /// <returns>IDeviceDataSubscription</returns>
        IDeviceDataSubscription CreateSubscription(string name);

        /// <summary>
        /// Named subscription tied to a session, so CancelRequests on that session can target its
        /// requests.
        /// </summary>
        IDeviceDataSubscription CreateSubscription(string name, Guid SessionID);
        
        /// <summary>
        /// Gets the variable definition as defined in configuration
        /// </summary>
        /// <param name="name">Variable Name</param>
        /// <returns>VariableDefinition</returns>
        VariableDefinition GetVariableDefinition(string name);

        /// <summary>
        /// Asynchronous read. The callback receives the results. The IAsyncResult can be passed to
        /// cancellation.
        /// </summary>
        IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead, DeviceReadCallback deviceReadcallback);

        /// <summary>
        /// Tests whether the device's feature set matches the given string.
        /// </summary>
        bool IsFeatureSetMatch(string p);

        /// <summary>
        /// Reads a value by FDA name instead of through an Item, returning the value as object.
        /// </summary>
        StatusCode Read(string FDAName, out object value);
        /// <summary>
        /// Cancels all pending requests for the session.
        /// </summary>
        void CancelRequests(Guid sessionID);
        #endregion

        /// <summary>
        /// Registers a subscription with the device. RemoveSubscription and RemoveAllSubscription
        /// undo it.
        /// </summary>
        void AddSubscription(IDeviceDataSubscription subscription);
        void RemoveSubscription(IDeviceDataSubscription subscription);
        /// <summary>
        /// Creates a data item bound to the named item, for UI binding.
        /// </summary>
        DataItem CreateBindableDataItem(string dataItemName);
        /// <summary>
        /// These comparisons read the named item and compare it with value through IComparable, so
        /// T must match the item's type.
        /// </summary>
        bool IsDeviceValueEqualsTo<T>(string itemName, T value) where T : IConvertible, IComparable;
        bool IsDeviceValueGreaterThan<T>(string itemName, T value) where T : IConvertible, IComparable;
        bool IsDeviceValueLessorThan<T>(string itemName, T value) where T : IConvertible, IComparable;
        bool IsDeviceValueGreaterThanOrEqualTo<T>(string itemName, T value) where T : IConvertible, IComparable;
        bool IsDeviceValueLessorThanOrEqualTo<T>(string itemName, T value) where T : IConvertible, IComparable;
        /// <summary>
        /// Detaches a control previously registered, for example through RegisterControlWithRule.
        /// </summary>
        void RemoveControl(IControl control);
        /// <summary>
        /// Looks up the value formatter registered under the name.
        /// </summary>
        IValueFormatter GetFormatter(string name);

        /// <summary>
        /// Get variable by name
        /// If a variable with given name already doesn't exist, create a new one 
        /// add it to the collection and returns it.
        /// </summary>
        /// <param name="name">Name of the variable</param>
        /// <returns></returns>
        IVariable GetOrCreateVariable(string name);
        /// <summary>
        /// Overload that takes an IWidget instead of an IWidgetController.
        /// </summary>
        void AddWidget(IWidget iWidget);
        void RemoveAllSubscription();
        /// <summary>
        /// Writes a value by FDA name, the counterpart of Read(string, out object).
        /// </summary>
        StatusCode Write(string FDAName, object value);
        /// <summary>
        /// Asynchronous write. The callback receives the results.
        /// </summary>
        IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWriteCallback);
        void RemoveAllWidgets();
        /// <summary>
        /// Converts a raw value to the requested IConvertible type.
        /// </summary>
        T ConvertTo<T>(object sourceValue) where T : IConvertible;
        void Stop();
        /// <summary>
        /// Passes the list of changed feature names so dependent widgets and controls can refresh.
        /// </summary>
        void FeatureChanged(List<string> features);
        ControlDefinition GetSnippetDefinition(string name);
        /// <summary>
        /// Initialize runs before LoadWidget. Configuration must be set before the widgets are
        /// built.
        /// </summary>
        void Initialize();
        void LoadWidget();
        /// <summary>
        /// These read the unit that belongs to a data item. The enum form returns the unit as an
        /// EnumItem.
        /// </summary>
        StatusCode ReadUnitValueForDataItem(OperationContext context, Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo);
        StatusCode ReadUnitEnumItemForDataItem(OperationContext context, Item item, out EnumItem enumDataValue, out DiagnosticInfo diagnosticInfo);
        StatusCode ReadUnitItem(OperationContext context, Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo); 
        /// <summary>
        /// Full teardown, distinct from Stop, Close and Disconnect.
        /// </summary>
        void ShutDown();
        void ClearVariableCollection();
        /// <summary>
        /// Clears only the variables whose names contain the keyword. ClearVariableCollection
        /// clears all of them.
        /// </summary>
        void ClearSelectiveVariables(string KeyWordToSerach);
        /// <summary>
        /// Returns the existing subscription with this name, or creates one if none exists.
        /// GetSubscription only looks it up.
        /// </summary>
        IDeviceDataSubscription GetOrCreateSubscription(string name);
        IDeviceDataSubscription GetSubscription(string name);
        void RemoveSubscription(string subscriptionId);
        /// <summary>
        /// Pausing keeps the subscription registered. ResumeAllSubscription restarts the paused
        /// ones.
        /// </summary>
        void PauseSubscription(IDeviceDataSubscription subscription);
        void PauseSubscription(string subscriptionId);
        void PauseAllSubscription();
        /// <summary>
        /// Variables are keyed by name. HasVariable should be checked before adding one, to avoid a
        /// duplicate.
        /// </summary>
        void AddVariable(IVariable variable);
        IVariable GetVariable(string name);
        bool HasVariable(string name);
        /// <summary>
        /// Looks up the named enumeration from the configuration.
        /// </summary>
        EnumerationDefinition GetEnumeration(string name);
        void ResumeAllSubscription();
        /// <summary>
        /// Evaluates the named condition through ConditionManager.
        /// </summary>
        bool IsConditionValid(string name);
        /// <summary>
        /// Display label for an item, for UI and reports.
        /// </summary>
        string GetLabelForItem(string itemName);
        /// <summary>
        /// Writes an audit entry. The tag and user name default to empty.
        /// </summary>
        void AuditLogEntry(string eventInfo,EventCategories eventCategory, string tag = "", string userName = "");
        /// <summary>
        /// Status is a plain int, as in IDataSource.
        /// </summary>
        void SetCommunicationStatus(int status);
        int GetCommunicationStatus();
    }
}
