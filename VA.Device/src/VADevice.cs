/*
 * Adapts a generic device UI to a family of valve actuators. At start-up it picks the mode lists
 * and display names, it polls communication status, and it sends every parameter write through
 * device-specific mode checks. A blocking collection write packs its inputs into a list and runs
 * WriteItems on a BackgroundWorker. Meanwhile the UI dispatcher waits in a modal progress window
 * or a dispatcher frame. The completion handler stores the status and results in shared fields,
 * shows errors, writes the audit entry and tears down the worker and window, and only then does
 * the waiting Write read those fields and return. A timer loop on the change-notification worker
 * feeds the communication-status variable, whose handler raises the connect and disconnect events.
 */
using SOLRELIO;
using SOLRELIO.Application;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using Microsoft.Practices.Composite.Presentation.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using PRINENOR;
using PRINENOR.Controls;
using PRINENOR.Controls.Events;
using PRINENOR.Controls.Views;
using PRINENOR.Database;

namespace PRINENOR.Device
{
    /// <summary>
    /// Each instance serves one actuator described by Identity. The blocking write paths share
    /// _WorkerThread, _ProgressWindow, _WriteItemsStatusCode and itemResultCollection. A collection
    /// write therefore depends on no second write starting on the same instance before it
    /// completes, because the first completion handler disposes whatever worker and window the
    /// fields hold at that moment.
    /// </summary>
    public class VADevice : DeviceUI
    {
        #region Private Constants

        /// <summary>
        /// Value that WriteItems puts in the setup-mode item by default when it has to move the
        /// actuator into a writable mode before a locked write; one Fieldbus model uses the number
        /// 3 instead.
        /// </summary>
        private const bool SETUPMODE = true;
        private const byte XTE_WRITE_STOPMODE = 0x5A; //90
        /// <summary>
        /// Value given to the VA_StopMode item for serial and Bluetooth serial connections of the
        /// first model group in WriteItems.
        /// </summary>
        private const bool XTE_READ_STOPMODE = true;

        private const string VAR_WRITE_XTE_STOPMODE = "VA_XTERS232NewActuatorMode";
        /// <summary>
        /// These four names double as actuator-mode strings. WriteItems compares the mode read from
        /// the device with them and checks whether a write already carries one of these items.
        /// </summary>
        private const string VAR_STOPMODE = "VA_StopMode";
        private const string VAR_LOCALMODE = "VA_LocalMode";
        private const string VAR_REMOTEMODE = "VA_RemoteMode";
        private const string VAR_SETUPMODE = "VA_SetupMode";

        #endregion Private Constants

        #region Private Members

        /// <summary>
        /// Resolved once in the constructor; WriteItems uses it to reject a tag that already exists
        /// in the database before anything reaches the device.
        /// </summary>
        private SQLDatabase _Database = null;

        /// <summary>
        /// Non-null only while a blocking collection write is running. Write creates it, and
        /// OnWriteParametersCompleted disposes it and sets it to null, which is how the dispatcher
        /// lambda in Write tells a live worker from a finished one.
        /// </summary>
        private BackgroundWorker _WorkerThread = null;
        /// <summary>
        /// Modal window that holds the dispatcher in ShowDialog while the worker runs. It is closed
        /// either by the completion handler or by HandleProtocolMode just before the protocol-mode
        /// view opens.
        /// </summary>
        private VAProgressWindow _ProgressWindow = null;
        /// <summary>
        /// Written on the worker thread by OnWriteParameters, again on the dispatcher by the
        /// completion handler, and returned by Write once the modal wait ends. It keeps the last
        /// write's value between calls, and the stopped-service check sets it to Bad.
        /// </summary>
        private StatusCode _WriteItemsStatusCode = StatusCode.Good;

        /// <summary>
        /// Receives the polled communication status in the notify loop. Its ValueChanged drives the
        /// connect and disconnect events, and Dispose detaches and releases it.
        /// </summary>
        private IVariable _DeviceCommunicationStatusVariable = null;

        /// <summary>
        /// Only ever reset to false, inside WriteProtocolMode after the protocol-mode view is
        /// disposed.
        /// </summary>
        private bool IsWindowClosed;

        #endregion Private Members

        #region Public Properties

        /// <summary>
        /// Holds the results of the most recent completed collection write.
        /// OnWriteParametersCompleted sets it, and Write copies it into its out parameter only when
        /// it has entries.
        /// </summary>
        public ItemResultCollection itemResultCollection { get; set; }

        #endregion Public Properties

        #region Constructor

        /// <summary>
        /// Applies the default UI language from the network preference settings for this device
        /// model before anything else reads resources, then resolves the database used for
        /// duplicate-tag checks.
        /// </summary>
        public VADevice(IDPIContainer unityContainer, IDataSource dataSource, INetworkService networkService)
            : base(unityContainer, dataSource)
        {
            SOLRELIO.Data.Preference preferenceSetting = networkService.PreferenceSettingModel.GetPreferenceSetting();
            ResourceProvider.SetCurrentUICulture(preferenceSetting.LanguageSetting.DefaultLanguage, dataSource.Identity.DeviceModel);
            _Database = UnityContainer.Resolve<SQLDatabase>();
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Loads the per-device language file for a culture and falls back to en-US when the first
        /// load reports failure. Example: culture "fr-FR" and device "Dev" try
        /// Devices/Dev/Languages/fr-FR/Dev.Lang, then Devices/Dev/Languages/en-US/Dev.Lang. A
        /// missing culture or device name is only logged, and in that case nothing is loaded at
        /// all.
        /// </summary>
        public void LoadDeviceResourceFile(string culture, string deviceName)
        {
            try
            {
                if (string.IsNullOrEmpty(culture))
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                    "No culture information is available!");
                }

                if (string.IsNullOrEmpty(deviceName))
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                    "No device language information is available!");
                }

                string deviceResourcePath = string.Empty;

                if (!string.IsNullOrEmpty(culture) && !string.IsNullOrEmpty(deviceName))
                {
                    deviceResourcePath = App.GetAbsoultePath($"Devices/{deviceName}/Languages/{culture}/{deviceName}.Lang");
                    // The fallback runs only when Load returns false. An exception thrown by Load
                    // goes straight to the catch, and the en-US file is not tried.
                    if (!_ResourceProvider.Load(deviceResourcePath))
                    {
                        culture = "en-US";
                        deviceResourcePath = App.GetAbsoultePath($"Devices/{deviceName}/Languages/{culture}/{deviceName}.Lang");
                        _ResourceProvider.Load(deviceResourcePath);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                    "Exception raised:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Builds the label shown for the device and stores the same string in Identity.DisplayName
        /// and DisplayName. Example: tag T1, name N and an IPADDRESS entry A1 give "[T1] N -
        /// Addresss A1". Without an IPADDRESS entry, Identity.Address is used instead.
        /// </summary>
        private void SetDeviceDisplayName()
        {
            Identity.DisplayName = DisplayName = string.Format("[{0}] {1} - Addresss {2}", Identity.DeviceTag, Identity.DeviceName, Identity.ContainsKey("IPADDRESS") ? Identity["IPADDRESS"].ToString() : Identity.Address.ToString());
        }


        /// <summary>
        /// Runs the base initialization first, then chooses the actuator-mode list and the optional
        /// control-mode list. It then sets the device and vendor names, localized when possible,
        /// builds the display name and subscribes to the communication-status variable. Failures
        /// after the mode lists are logged, and the device stays usable without the later steps.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            // The branches are tested in order and the first match wins. A serial or Bluetooth
            // serial connection therefore gets the serial mode list whatever the model is, and the
            // final else is the default list for every combination not matched earlier.
            if (Identity.ProtocolType.Equals("RS232") || Identity.ConnectionType.Equals("solrelio.xters232.serial.bluetooth"))
                ActuatorMode = GetEnumList("VA_XTERS232ActuatorMode");
            else if (Identity.ProtocolType.Equals("HART") && (Identity.DeviceModel.Equals("XTE3000") || Identity.DeviceModel.Equals("ICON3000")))
                ActuatorMode = GetEnumList("VA_XTEHartActuatorModeState");
            else if (Identity.ProtocolType.Equals("HART") && Identity.DeviceModel.Equals("RTS"))
                ActuatorMode = GetEnumList("VA_RTSHARTActuatorModeState");
            else if (Identity.ProtocolType.Equals("Fieldbus") && (Identity.DeviceModel.Equals("XTE3000") || Identity.DeviceModel.Equals("ICON3000")))
                ActuatorMode = GetEnumList("VA_FFActuatorModeState");
            else if (Identity.ProtocolType.Equals("RTSACP") || Identity.ConnectionType.Equals("solrelio.rtsacp.serial.bluetooth") || (Identity.ProtocolType.Equals("Modbus") && Identity.DeviceModel.Equals("RTS")))
                ActuatorMode = GetEnumList("VA_RTSACPActuatorMode");
            else if (Identity.DeviceModel == "EHO" && Identity.ProtocolType == "Fieldbus")
                ActuatorMode = GetEnumList("VA_FFActuatorMode");
            else
                ActuatorMode = GetEnumList("VA_ActuatorMode");

            // ControlMode is assigned only for models outside this list; for listed models it
            // keeps whatever the base initialization left in it.
            if (!Identity.DeviceModel.Equals("MPA") && !Identity.DeviceModel.Equals("XTE3000") && !Identity.DeviceModel.Equals("ICON3000") && !Identity.DeviceModel.Equals("ICON2000") && !Identity.DeviceModel.Equals("EFS") && !Identity.DeviceModel.Equals("F01") 
                &&!Identity.DeviceModel.Equals("RTS") && !Identity.DeviceModel.Equals("BIFFIEOL"))
                ControlMode = GetEnumList("VA_ControlMode");
            try
            {
                DeviceInformationDefinition informationDefinition = null;
                // Device codes 300 to 361 inclusive share the definition stored under "300". Any
                // other code is looked up by its own decimal text, so 412 uses "412".
                if (Identity.DeviceCode >= 300 && Identity.DeviceCode <= 361)
                {
                    informationDefinition = DeviceRegistry.Configuration.GetDeviceInformation("300");
                }
                else
                {
                    informationDefinition = DeviceRegistry.Configuration.GetDeviceInformation(Identity.DeviceCode.ToString());
                }
                // The names are first copied raw from the definition. When a resource provider
                // exists they are then replaced by their localized strings, and _DeviceName keeps
                // the raw label, which serves as the resource key.
                if (informationDefinition != null)
                {
                    Identity.DeviceName = _DeviceName = informationDefinition.Label;
                    Identity.VendorName = informationDefinition.VendorName;
                }

                if (ResourceProvider != null && informationDefinition != null)
                {
                    Identity.DeviceName = ResourceProvider.GetString(_DeviceName);
                    Identity.VendorName = ResourceProvider.GetString(informationDefinition.VendorName);
                }
                // Called after the names are final, so the display name carries the localized
                // device name.
                SetDeviceDisplayName();

                // The handler attached here is detached again in Dispose. The polling loop in
                // _VariableChangeNotifyWorker_DoWork is what pushes values into this variable.
                _DeviceCommunicationStatusVariable = GetOrCreateVariable("DeviceCommunicationStatus");
                if (_DeviceCommunicationStatusVariable != null)
                {
                    _DeviceCommunicationStatusVariable.ValueChanged += new ValueChangedDelegate(DeviceCommunicationStatusValueContainer_ValueChanged);
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                    "Not able to initilize ClientFDADevice", exception);
            }
        }

        /// <summary>
        /// Turns a communication-status value into UI state. The text "0" marks the device active
        /// and stopped and sets the connected node icon. Any other value clears active, stopped and
        /// monitoring, unless a database node is selected.
        /// </summary>
        private void DeviceCommunicationStatusValueContainer_ValueChanged(object sender, ValueChangedEventArgs args)
        {
            try
            {
                Variable variable = sender as Variable;
                // Background tasks, a missing event, or a variable without a value produce no UI
                // updates, so the handler stops here.
                if (variable == null || variable.Value == null || Identity == null || UpdateControlEvent == null || IsBackgroundTask)
                {
                    return;
                }

                if (Identity == null || string.IsNullOrEmpty(Identity["UID"].ToString()))
                    return;

                // The value is compared as text, so any numeric type whose ToString gives "0"
                // counts as connected.
                if (variable.Value.ToString().Equals("0"))
                {
                    IsStopped = IsActive = true;
                    PublishEvent("OnSelectedNodeIconUpdateEvent", Identity.UID.ToString(), "MagnifireTagIcon", "true");
                }
                else if (!IsDataBaseNodeSelected)
                {
                    // A non-zero status changes nothing while a stored database node is selected.
                    // Otherwise three events follow: device disconnected, monitoring off, and the
                    // node icon switched.
                    IsStopped = IsActive = IsDataMonitoring = false;
                    PublishEvent("OnDeviceDisconnectUpdateEvent", null, "", "");
                    PublishEvent("OnMonitoringStatusUpdateEvent", false, "", "");
                    PublishEvent("OnSelectedNodeIconUpdateEvent", Identity.UID.ToString(), "GhostBusterIcon", "false");
                    Log.Info($"Actuator {Identity.DeviceTag} is disconnected");
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Publishes a WidgetInfo with as many fields as the arguments carry. With no node and both
        /// texts empty, only the name is sent; with a node but empty texts, the node is added.
        /// Otherwise the info text is added too, and the widget name only when no database node is
        /// selected. Example: ("OnMonitoringStatusUpdateEvent", false, "", "") takes the second
        /// branch, because a boxed false is not null.
        /// </summary>
        private void PublishEvent(string eventName, object objectNode = null, string objectInfo = "", string widgetName = "")
        {
            try
            {
                // Calls made while UpdateControlEvent is unset are dropped without logging.
                if (UpdateControlEvent == null)
                {
                    return;
                }

                if (objectNode == null && string.IsNullOrEmpty(objectInfo) && string.IsNullOrEmpty(widgetName))
                {
                    UpdateControlEvent.Publish(new WidgetInfo()
                    {
                        EventName = eventName
                    });
                }
                else if (string.IsNullOrEmpty(objectInfo) && string.IsNullOrEmpty(widgetName))
                {
                    UpdateControlEvent.Publish(new WidgetInfo()
                    {
                        EventName = eventName,
                        ObjectNode = objectNode
                    });
                }
                else if (IsDataBaseNodeSelected)
                {
                    UpdateControlEvent.Publish(new WidgetInfo()
                    {
                        EventName = eventName,
                        ObjectNode = objectNode,
                        ObjectInfo = objectInfo
                    });
                }
                else
                {
                    UpdateControlEvent.Publish(new WidgetInfo()
                    {
                        EventName = eventName,
                        ObjectNode = objectNode,
                        ObjectInfo = objectInfo,
                        WidgetName = widgetName
                    });
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// Replaces the base change-notification loop. It forwards one queued variable change per
        /// pass and, when the queue is empty, polls the data source for communication status every
        /// 2000 ms. The loop ends only when _Isstopped becomes true. An exception outside the inner
        /// try ends it for good and is logged as fatal.
        /// </summary>
        protected override void _VariableChangeNotifyWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            HiPerfTimer Timer = new HiPerfTimer();
            int Interval = 2000;
            Timer.Start(Interval);
          
            try
            {
                while (!_Isstopped)
                {
                    // The 1 ms sleep keeps the loop from spinning a core while the queue stays
                    // empty.
                    Thread.Sleep(1);

                    if (PublishChangeNotificationQueue != null && PublishChangeNotificationQueue.Count > 0)
                    {
                        IVariable variable;
                        // Only the dequeue is done under the queue's own lock. ReportProgress then
                        // hands the variable to the worker's ProgressChanged handler.
                        lock (PublishChangeNotificationQueue)
                        {
                            variable = PublishChangeNotificationQueue.Dequeue();
                        }
                        _VariableChangeNotifyWorker.ReportProgress(0, variable);
                    }
                    else
                    {
                        try
                        {
                            // Polling only happens on passes where the queue is empty, so a steady
                            // stream of changes can push the status check past 2000 ms.
                            if (Timer.IsExpired)
                            {
                                // Only an active device with a data source is polled. Each poll
                                // stores the reading in the variable and fires its change
                                // notification, which is what reaches the handler subscribed in
                                // Initialize.
                                if (IsActive && _DataSource != null)
                                {
                                    _DeviceCommunicationStatus = _DataSource.GetCommunicationStatus();
                                    if (_DeviceCommunicationStatusVariable != null)
                                    {
                                        _DeviceCommunicationStatusVariable.UpdateValue(_DeviceCommunicationStatus);
                                        _DeviceCommunicationStatusVariable.FireValueChanged();
                                    }
                                }
                                // Restarted whether or not a poll ran. An inactive device is
                                // therefore rechecked every interval, and polling starts within
                                // about 2000 ms after IsActive turns true.
                                Timer.Start(Interval);
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                             "Exception captured in VariableChangeNotifyWorker_DoWork", exception);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Fatal(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, exception.Message);
            }
        }



        /// <summary>
        /// Marks the device stopped, builds the UI and launches the configured widget set with
        /// enabling turned off.
        /// </summary>
        public override void LoadWidget()
        {
            IsStopped = true;
#pragma warning disable 219
            bool Enable = false;
#pragma warning restore 219

            InitializeUI();
            LaunchWidget(WidgetSetName, Enable);
        }

        #endregion Public methods

        #region Write Parameter region

        /// <summary>
        /// Writes a single mode item straight to the data source, with no progress window, lock
        /// check or base write logic. WriteItems uses it to switch mode before a locked Modbus
        /// write.
        /// </summary>
        private StatusCode SetActuatorMode(OperationContext context, ItemValue itemValue, ItemValueCollection nameOfParametersToWrite)
        {
#pragma warning disable 219
            StatusCode statusCode = StatusCode.Good;
#pragma warning restore 219

            ItemValueCollection services = new ItemValueCollection();
            services.Add(itemValue);
            // Result arrays sized to the one item and passed by reference for the data source to
            // fill.
            ItemResult[] results = new ItemResult[services.Count];
            DiagnosticInfo[] diagnosticInfos = new DiagnosticInfo[services.Count];
            return _DataSource.Write(context, services, ref results, ref diagnosticInfos);
        }

        /// <summary>
        /// Returns true as soon as one item's configured access is "ReadWriteLocked". A null
        /// collection, null items, or items without a definition leave the answer false. An
        /// exception is logged, and the method returns whatever it had found before the exception.
        /// </summary>
        private bool IsReadWriteLockRequest(ItemValueCollection itemsToWrite)
        {
            bool isLockRequest = false;
            try
            {
                if (itemsToWrite != null)
                {
                    foreach (SOLRELIO.Data.ItemValue item in itemsToWrite)
                    {
                        if (item != null)
                        {
                            FDAVariableDefinition variableDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);

                            if (variableDefinition != null && variableDefinition.Access.Equals("ReadWriteLocked"))
                            {
                                isLockRequest = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                   "Exception raised:" + exception.Message, exception);
            }
            return isLockRequest;
        }

        /// <summary>
        /// Collects every read result that carries a status message into one warning box. Each item
        /// becomes "Parameter : label" followed by its localized message on the next line, and
        /// nothing is shown when no result has a message.
        /// </summary>
        protected override void HandleReadErrorWarningMessage(ItemValueResultCollection itemValueResultCollection)
        {
            if (itemValueResultCollection == null)
            {
                Log.Error("Read Response of item value result collection is Null.");
                return;
            }
            StringBuilder errors = new StringBuilder();
            foreach (ItemValueResult itemResult in itemValueResultCollection)
            {
                if (itemResult != null && itemResult.StatusCode != null && !string.IsNullOrEmpty(itemResult.StatusCode.Message))
                {
                    string labelText = string.Empty;
                    labelText = GetLabelForItem(itemResult.Name);
                    // When no label is known for the item, every widget controller is searched for
                    // a control of that name. The loop does not stop at a match, so the last
                    // controller holding such a control supplies the label, and with no match the
                    // entry has an empty label.
                    if (string.IsNullOrEmpty(labelText))
                    {
                        var controllers = GetControllers(string.Empty, false);
                        if (controllers != null && controllers.Count > 0)
                        {
                            foreach (SOLRELIO.UI.IWidgetController controller in controllers)
                            {
                                SOLRELIO.UI.WidgetController fDAWidgetController = (SOLRELIO.UI.WidgetController)controller;
                                if (fDAWidgetController != null)
                                {
                                    IControl control = fDAWidgetController.GetControl(itemResult.Name);
                                    if (control != null && control.Definition != null)
                                    {
                                        labelText = ResourceProvider.GetString(control.Definition.Label);
                                    }
                                }
                            }
                        }
                    }
                    errors.Append(ResourceProvider.GetString("res_Parameter") + " : " + labelText + "\n" + ResourceProvider.GetString(itemResult.StatusCode.Message) + "\n");
                }
            }
            if (!string.IsNullOrEmpty(errors.ToString()))
            {
                VAMessageBox.Show(ResourceProvider, errors.ToString(), "res_ApplicationTitle", MessageIcon.Warning, true);
            }
        }

        /// <summary>
        /// Sets priority 1 and writes without the progress window or any mode checks. The callback
        /// runs four steps in order: update the cached variables, run the caller's callback, show
        /// any error messages, and publish the busy event when the status says the device is busy.
        /// </summary>
        public override IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite, DeviceWriteCallback deviceWriteCallback)
        {
            // Priority is set on the caller's own context object, so the change stays visible to
            // the caller after this call.
            context.Priority = 1;
            return _DataSource.WriteAsync(context, itemsToWrite, delegate (SOLRELIO.Client.WriteResponse writeResponse)
            {
                base.UpdateVariableCollection(itemsToWrite, writeResponse.ResultCollection);
                deviceWriteCallback(writeResponse);
                HandleWriteErrorWarningMessage(writeResponse.ResultCollection);
                if (StatusCode.IsDeviceBusy(writeResponse.Status))
                {
                    Log.Info("Device is found busy while writing parametrs.");
                    PublishEvent("OnDeviceBusyEvent", null, "", "");
                }
            });
        }

        /// <summary>
        /// Blocking collection write with a progress window. While the service is stopped it
        /// returns Bad at once. Otherwise it hands the work to OnWriteParameters on a
        /// BackgroundWorker, waits in ShowDialog on the UI dispatcher until
        /// OnWriteParametersCompleted closes the window, and returns the status and results that
        /// handler stored.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection itemResult, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            itemResult = null;
            bool isReadWriteLockRequest = false;
            StatusCode statusCode = StatusCode.Good;
            try
            {
                // The global setting is converted to bool. When it is false, the shared status
                // field is also set to Bad, so later reads of that field reflect the refusal.
                if (!Convert.ToBoolean(GlobalSetting.GetSetting("IsServiceRunning")))
                {
                    _WriteItemsStatusCode = statusCode = StatusCode.Bad;
                    return statusCode;
                }

                // This overload runs the lock check for these two models over HART or Fieldbus;
                // the overload that takes ShowWriteProgress runs it for HART only.
                if ((Identity.DeviceModel == "XTE3000" || Identity.DeviceModel == "ICON3000") && (Identity.ProtocolType == "HART" || Identity.ProtocolType == "Fieldbus"))
                {
                    isReadWriteLockRequest = IsReadWriteLockRequest(itemsToWrite);
                }

                // The order of these five entries is the contract with OnWriteParameters, which
                // reads them by index and ignores a list whose count is not 5.
                List<object> arguments = new List<object>();

                arguments.Clear();
                arguments.Add(context);
                arguments.Add(itemsToWrite);
                // This slot only carries the property's current value; WriteItems produces a new
                // result collection through its out parameter.
                arguments.Add(itemResultCollection);
                arguments.Add(diagnosticInfoCollection);
                arguments.Add(isReadWriteLockRequest);

                // Both handlers are attached before RunWorkerAsync, so the completion handler
                // cannot be missed. That handler is the one that disposes the worker and closes
                // the window.
                _WorkerThread = new BackgroundWorker();
                _WorkerThread.WorkerSupportsCancellation = true;
                _WorkerThread.DoWork += new DoWorkEventHandler(OnWriteParameters);
                _WorkerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWriteParametersCompleted);
                // Dispatcher.Invoke blocks the calling thread until the lambda returns, and
                // ShowDialog inside it does not return until the window is closed. The code after
                // this call therefore runs only once the write has completed.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // _WorkerThread is null here only after a completion handler has already
                    // cleared it. In that case any window still open is closed instead of a new
                    // run being started.
                    if (_WorkerThread != null)
                    {
                        _ProgressWindow = new VAProgressWindow(UnityContainer);
                        _ProgressWindow.AttachWorker(_WorkerThread);
                        // RunWorkerAsync is called on the dispatcher thread, so RunWorkerCompleted
                        // is raised back on that thread while ShowDialog pumps its messages.
                        _WorkerThread.RunWorkerAsync(arguments);
                        _ProgressWindow.ShowDialog();
                    }
                    else
                    {
                        if (_ProgressWindow != null)
                        {
                            _ProgressWindow.CloseWindow();
                            _ProgressWindow.Dispose();
                            _ProgressWindow = null;
                        }
                    }
                }));
                // Results are copied out only when the completed write left entries; otherwise
                // itemResult stays null.
                if (itemResultCollection != null && itemResultCollection.Count > 0)
                {
                    itemResult = (ItemResultCollection)itemResultCollection;
                }
                // The diagnostics handed back are a fresh empty collection on every return path of
                // this method.
                diagnosticInfoCollection = new SOLRELIO.Common.DiagnosticInfoCollection();

                return statusCode = _WriteItemsStatusCode;
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
            return _WriteItemsStatusCode;
        }

        /// <summary>
        /// Same flow as the overload above, with two differences: ShowWriteProgress chooses between
        /// the modal progress window and a dispatcher frame for the wait, and the lock check covers
        /// HART only.
        /// </summary>
        public override StatusCode Write(OperationContext context, bool ShowWriteProgress,
            ItemValueCollection itemsToWrite, out ItemResultCollection itemResult, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            itemResult = null;
            bool isReadWriteLockRequest = false;
            StatusCode statusCode = StatusCode.Good;
            try
            {
                if (!Convert.ToBoolean(GlobalSetting.GetSetting("IsServiceRunning")))
                {
                    _WriteItemsStatusCode = statusCode = StatusCode.Bad;
                    return statusCode;
                }

                if ((Identity.DeviceModel == "XTE3000" || Identity.DeviceModel == "ICON3000") && (Identity.ProtocolType == "HART"))
                {
                    isReadWriteLockRequest = IsReadWriteLockRequest(itemsToWrite);
                }

                List<object> arguments = new List<object>();

                arguments.Clear();
                arguments.Add(context);
                arguments.Add(itemsToWrite);
                // itemResult is still null here. The slot is only carried along, because
                // WriteItems sets its own results.
                arguments.Add(itemResult);
                arguments.Add(diagnosticInfoCollection);
                arguments.Add(isReadWriteLockRequest);

                _WorkerThread = new BackgroundWorker();
                _WorkerThread.WorkerSupportsCancellation = true;
                _WorkerThread.DoWork += new DoWorkEventHandler(OnWriteParameters);
                _WorkerThread.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnWriteParametersCompleted);
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (_WorkerThread != null)
                    {
                        if (ShowWriteProgress)
                        {
                            _ProgressWindow = new VAProgressWindow(UnityContainer);
                            _ProgressWindow.AttachWorker(_WorkerThread);
                        }
                        // Without the progress window, a dispatcher frame takes the place of
                        // ShowDialog: it runs until the worker completes, so the status and
                        // results read below are this write's.
                        _WorkerThread.RunWorkerAsync(arguments);

                        if (ShowWriteProgress)
                        {
                            _ProgressWindow.ShowDialog();
                        }
                        else
                        {
                            System.Windows.Threading.DispatcherFrame frame = new System.Windows.Threading.DispatcherFrame();
                            // This handler is added after OnWriteParametersCompleted, so it runs
                            // after the status and results are stored. Ending the frame then lets
                            // PushFrame return.
                            _WorkerThread.RunWorkerCompleted += delegate { frame.Continue = false; };
                            System.Windows.Threading.Dispatcher.PushFrame(frame);
                        }
                    }
                    else
                    {
                        if (_ProgressWindow != null && ShowWriteProgress)
                        {
                            _ProgressWindow.CloseWindow();
                            _ProgressWindow.Dispose();
                            _ProgressWindow = null;
                        }
                    }
                }));
                if (itemResultCollection != null && itemResultCollection.Count > 0)
                {
                    itemResult = (ItemResultCollection)itemResultCollection;
                }
                diagnosticInfoCollection = new SOLRELIO.Common.DiagnosticInfoCollection();

                return statusCode = _WriteItemsStatusCode;
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
            return _WriteItemsStatusCode;
        }

        /// <summary>
        /// Runs on the dispatcher once the worker finishes. It unpacks the four results in the
        /// order OnWriteParameters packed them and stores status and results in the shared fields.
        /// It then reports errors, writes the audit entry and commits successfully written values,
        /// and last it disposes the worker and closes the progress window, which ends the wait in
        /// Write.
        /// </summary>
        private void OnWriteParametersCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                Log.Fatal(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, e.Error.Message);
            }

            if (e.Result != null)
            {
                List<object> result = e.Result as List<object>;
                // A list of any other length, or a null result, leaves the shared status and
                // results as they were before this write.
                if (result != null && result.Count == 4)
                {
                    _WriteItemsStatusCode = result[0] as StatusCode;
                    itemResultCollection = result[1] as ItemResultCollection;
                    object diagnosticInfoCollection = result[2];
                    ItemValueCollection itemsToWrite = result[3] as ItemValueCollection;

                    Thread.Sleep(100);

                    // Per-item messages are shown only when the overall status is an error; a good
                    // overall status shows nothing even if single results carry messages.
                    if (StatusCode.IsError(_WriteItemsStatusCode) && itemResultCollection != null)
                    {
                        HandleWriteErrorWarningMessage(itemResultCollection);
                    }
                    HandleAuditLog(_WriteItemsStatusCode);
                    // For each written item with a non-null value whose own result is good, the
                    // matching data item takes its current Value as its device value. Items
                    // without a matching result or data item are left alone.
                    if (itemsToWrite != null && itemsToWrite.Count > 0)
                    {
                        foreach (var itemValue in itemsToWrite)
                        {
                            SOLRELIO.Data.DataItem dataItem = GetDataItem(itemValue.Name);
                            if (dataItem != null && itemResultCollection != null)
                            {
                                // Matched by name; with duplicate names the first result wins.
                                var writeItemValueResult = itemResultCollection.Where(DI => DI.Name == itemValue.Name).FirstOrDefault();
                                if (writeItemValueResult != null && StatusCode.IsGood(writeItemValueResult.StatusCode) && itemValue.Value != null)
                                {
                                    dataItem.SetDeviceValueInternal(dataItem.Value);
                                }
                            }
                        }
                    }
                }
            }

            // The worker is detached and released here. This also makes the null check in Write's
            // dispatcher lambda take its else branch on any later pass.
            if (_WorkerThread != null)
            {
                if (_WorkerThread.IsBusy)
                {
                    _WorkerThread.CancelAsync();
                }

                // Fresh delegates built from the same instance method compare equal to the ones
                // added in Write, so these removals detach them.
                _WorkerThread.DoWork -= new DoWorkEventHandler(OnWriteParameters);
                _WorkerThread.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(OnWriteParametersCompleted);
                _WorkerThread.Dispose();
                _WorkerThread = null;
            }
            // Closing the window ends ShowDialog in Write, and the caller then reads
            // _WriteItemsStatusCode and itemResultCollection set above.
            if (_ProgressWindow != null)
            {
                _ProgressWindow.CloseWindow();
                _ProgressWindow.Dispose();
                _ProgressWindow = null;
            }
        }

        /// <summary>
        /// Worker-thread body. It unpacks the five arguments packed by Write and runs WriteItems.
        /// It then reuses the same list for status, results, diagnostics and the written items, in
        /// that order, as e.Result. A list of the wrong size leaves e.Result null, so the
        /// completion handler changes nothing.
        /// </summary>
        private void OnWriteParameters(object sender, DoWorkEventArgs e)
        {
            List<object> arguments = null;
            ItemValueCollection itemsToWrite = null;
            ItemResultCollection resultCollection = null;
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            OperationContext context = null;
            Boolean isReadWriteLockRequest = false;
            if (e.Argument != null)
            {
                arguments = e.Argument as List<object>;

                if (arguments != null && arguments.Count == 5)
                {
                    context = arguments[0] as OperationContext;
                    itemsToWrite = arguments[1] as ItemValueCollection;
                    resultCollection = arguments[2] as ItemResultCollection;
                    diagnosticInfoCollection = arguments[3] as DiagnosticInfoCollection;
                    isReadWriteLockRequest = Convert.ToBoolean(arguments[4]);

                    if (context != null || itemsToWrite != null || resultCollection != null || diagnosticInfoCollection != null)
                    {
                        _WriteItemsStatusCode = WriteItems(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection, isReadWriteLockRequest);

                        // The list is cleared and refilled in place; the indexes read in
                        // OnWriteParametersCompleted depend on this exact order.
                        arguments.Clear();
                        arguments.Add(_WriteItemsStatusCode);
                        arguments.Add(resultCollection);
                        arguments.Add(diagnosticInfoCollection);
                        arguments.Add(itemsToWrite);
                        e.Result = arguments;
                    }
                    else
                    {
                        e.Result = null;
                    }
                }
            }
        }

        /// <summary>
        /// Searches every widget controller's bindable items for the first data item whose name
        /// matches exactly and case-sensitively; returns null when none matches.
        /// </summary>
        private DataItem GetDataItem(string name)
        {
            foreach (var item in GetControllers(String.Empty, false))
            {
                SOLRELIO.UI.WidgetController controller = (SOLRELIO.UI.WidgetController)item;
                if (controller != null && controller.BindableItemCollection != null)
                { 
                    foreach (var _item in controller.BindableItemCollection)
                    {
                        DataItem dataItem = (DataItem)_item;
                        if (dataItem != null && dataItem.Name.Equals(name))
                        {
                            return dataItem;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns Bad without writing while the service is stopped; otherwise it forwards to the
        /// base program write through WriteItemsFC100, and exceptions are logged.
        /// </summary>
        public override StatusCode WriteFC100(OperationContext context, int requestMsgId, int programType, ref FWDResponseResult itemResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            try
            {
                if (!Convert.ToBoolean(GlobalSetting.GetSetting("IsServiceRunning")))
                {
                    return statusCode = StatusCode.Bad;
                }

                statusCode = WriteItemsFC100(context, requestMsgId, programType, ref itemResultCollection, out diagnosticInfoCollection);
                return statusCode;
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
            return statusCode;
        }

        /// <summary>
        /// Same service gate as WriteFC100, then forwards one load block and its next address to
        /// the base upgrade write.
        /// </summary>
        public override StatusCode WriteFC100Upgrade(OperationContext context, int requestMsgId, byte[] loadBlock, int nextAddress,
            bool dummyOperation, bool isApplicationupgrade, ref FWDResponseResult resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            diagnosticInfoCollection = new DiagnosticInfoCollection();
            try
            {
                if (!Convert.ToBoolean(GlobalSetting.GetSetting("IsServiceRunning")))
                {
                    return statusCode = StatusCode.Bad;
                }

                statusCode = WriteItemsFC100Upgrade(context, requestMsgId, loadBlock, nextAddress, dummyOperation, isApplicationupgrade, ref resultCollection, out diagnosticInfoCollection);
                return statusCode;
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
            return statusCode;
        }
        /// <summary>
        /// Performs the device-specific steps of one collection write in this order. It picks the
        /// mode item, rejects duplicate tags, validates and reorders a date, and reads the current
        /// actuator mode. It then brings the actuator into a writable mode, by prompt or
        /// automatically, handles a protocol-mode change and writes through the base class. Any
        /// step can end the write with its own status.
        /// </summary>
        private StatusCode WriteItems(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection,
        out DiagnosticInfoCollection diagnosticInfoCollection, bool isReadWriteLockRequest)
        {
            StatusCode statusCode = StatusCode.Good;
            resultCollection = null;
            diagnosticInfoCollection = null;
            bool isProtocolModeModified = false;
            string atuatorMode = string.Empty;

            // True only for the Modbus RTU slave serial connection. That connection gets the
            // stop-mode prompt below and is kept out of the automatic Modbus mode switch.
            bool isRTSACPRS232 = Identity.ConnectionType == "solrelio.modbus.serial.rtuSlave" ? true : false;

            // The mode item to use before a locked write. By default it is the setup variable set
            // to true. Serial connections of the listed models use the stop variable instead, and
            // one Fieldbus model uses the setup variable with value 3. Its Name is later compared
            // with the mode read from the device.
            ItemValue itemValue = new ItemValue(VAR_SETUPMODE, SETUPMODE);
            if (Identity.DeviceModel == "XTE3000" || Identity.DeviceModel == "ICON3000" || Identity.DeviceModel == "ICON2000" ||
                Identity.DeviceModel == "EFS" || Identity.DeviceModel == "F01")
            {
                if (Identity.ProtocolType == "RS232" || Identity.ConnectionType.Equals("solrelio.xters232.serial.bluetooth"))
                {
                    itemValue = new ItemValue(VAR_STOPMODE, XTE_READ_STOPMODE);
                }
            }
            else if (Identity.DeviceModel == "EHO" && Identity.ProtocolType == "Fieldbus")
            {
                itemValue = new ItemValue(VAR_SETUPMODE, 3);
            }

            if (itemsToWrite != null)
            {
                // The tag to check is chosen by protocol or connection, not by which tag item is
                // present. Modbus and the listed Fieldbus connections check VA_Tag, HART checks
                // VA_HartTag, and serial connections check VA_XTERS232Tag. If the chosen item is
                // absent, tagValue is null and no check is made.
                if (itemsToWrite.Contains("VA_HartTag") || itemsToWrite.Contains("VA_Tag") || itemsToWrite.Contains("VA_XTERS232Tag"))
                {
                    ItemValue tagValue = new ItemValue();

                    if (Identity.ProtocolType.Equals("Modbus") || Identity.ConnectionType.Equals("solrelio.modbus.serial.bluetooth")
                        || Identity.ConnectionType.Equals("solrelio.ni.ff") || Identity.ConnectionType.Equals("solrelio.velledex.ff"))
                    {
                        tagValue = itemsToWrite.Where(z => z.Name.Equals("VA_Tag")).FirstOrDefault();
                    }
                    else if (Identity.ProtocolType.Equals("HART"))
                    {
                        tagValue = itemsToWrite.Where(z => z.Name.Equals("VA_HartTag")).FirstOrDefault();
                    }
                    else if (Identity.ProtocolType.Equals("RS232") || Identity.ConnectionType.Equals("solrelio.xters232.serial.bluetooth"))
                    {
                        tagValue = itemsToWrite.Where(z => z.Name.Equals("VA_XTERS232Tag")).FirstOrDefault();
                    }

                    // The value is trimmed before the lookup, so " T1 " is checked as "T1". A
                    // match shows an error box and returns Bad before anything is written.
                    if (tagValue != null && tagValue.Value != null && _Database.CheckDuplicateTag(tagValue.Value.ToString().Trim()))
                    {
                        VAMessageBox.Show(SOLRELIO.Controls.AppLocalizationConverter.AppResourceProvider, String.Format(SOLRELIO.Controls.AppLocalizationConverter.AppResourceProvider.GetString("res_DuplicateTagFound"), tagValue.Value.ToString()), "res_ApplicationTitle", MessageIcon.Error, true);
                        return StatusCode.Bad;
                    }
                }

                if (itemsToWrite.Contains("VA_Date"))
                {
                    ItemValue tagValue = new ItemValue();

                    tagValue = itemsToWrite.Where(z => z.Name.Equals("VA_Date")).FirstOrDefault();

                    if (tagValue != null)
                    {
                        // If the date does not parse, the whole write ends here with Bad. Nothing
                        // reaches the device, no prompt is shown, and no result collection is set.
                        if (!ValidateDateFormatter(tagValue.Value, "MM-dd-yyyy"))
                            return StatusCode.Bad;
                    }

                    // A null date value has already returned Bad through ValidateDateFormatter, so
                    // ToString here always has a value to read.
                    string dateText = itemsToWrite.Where(z => z.Name.Equals("VA_Date")).Select(z => z.Value.ToString()).FirstOrDefault();

                    if (!string.IsNullOrEmpty(dateText) && dateText.Length == 10)
                    {
                        // The first two fields of the date are swapped before the write, so
                        // "03-15-2024" goes to the device as "15-03-2024". The same swap runs
                        // again however the write ends (see the finally block at the end), which
                        // puts the caller's collection back to its original text. Both swaps apply
                        // only when the text is exactly 10 characters long.
                        dateText = dateText.Substring(3, 2) + "-" + dateText.Substring(0, 2) + "-" + dateText.Substring(6, 4);
                        itemsToWrite.Where(z => z.Name.Equals("VA_Date")).FirstOrDefault().Value = dateText;
                    }
                }
            }
            try
            {
                // Only these model groups read the actuator mode. For every other model
                // atuatorMode stays empty, which matches none of the mode names in the checks
                // below.
                if (Identity.DeviceModel == "TEC2000" || Identity.DeviceModel == "TEC2" || Identity.DeviceModel == "Model500" || Identity.DeviceModel == "EHO" ||
                    Identity.DeviceModel == "M2CP" || Identity.DeviceModel == "HQDCM32" || Identity.DeviceModel == "HQDCM33")
                {
                    atuatorMode = GetActutorMode();
                }
                else if (Identity.DeviceModel == "XTE3000" || Identity.DeviceModel == "ICON3000" || Identity.DeviceModel == "ICON2000" ||
                Identity.DeviceModel == "EFS" || Identity.DeviceModel == "F01")
                {
                    if (Identity.ProtocolType == "RS232" || Identity.ConnectionType.Equals("solrelio.xters232.serial.bluetooth"))
                    {
                        atuatorMode = GetXTERS232ActuatorMode();
                    }
                }
                // Tells whether this write already sets one of the four mode variables itself; if
                // it does, the RTU slave stop-mode prompt is skipped.
                bool isSetModeConfigured = itemsToWrite.Where(I => I.Name == VAR_STOPMODE || I.Name == VAR_SETUPMODE ||
                                                            I.Name == VAR_REMOTEMODE || I.Name == VAR_LOCALMODE).ToList().Count > 0;
                // The prompt needs all four conditions: the RTU slave connection, a current mode
                // other than stop, no mode item in the write, and a widget set other than
                // ValveControlWidget. Stop is already excluded, so only a current setup mode skips
                // the prompt. An empty or remote mode leads to the Yes/No box.
                if (isRTSACPRS232 && atuatorMode != VAR_STOPMODE && !isSetModeConfigured && WidgetSetName != "ValveControlWidget")
                {
                    bool isModeChanged = false;
                    if (atuatorMode == VAR_STOPMODE || atuatorMode == VAR_SETUPMODE)
                    {
                        isModeChanged = true;
                    }
                    if (!isModeChanged == true)
                    {
                        if (VAMessageBox.Show_YesNo(ResourceProvider, "res_SetActuatortoStopMode", "res_ApplicationTitle", MessageIcon.Info, true) == MessageBoxResult.Yes)
                        {
                            // Answering Yes writes 1 to VA_StopMode through the base single-value
                            // write. A busy device publishes the busy event and any other failure
                            // is logged, and both end the write with that status. Answering No
                            // ends it with Bad.
                            statusCode = base.Write(VAR_STOPMODE, 1);

                            if (!StatusCode.IsGood(statusCode))
                            {
                                if (StatusCode.IsDeviceBusy(statusCode))
                                {
                                    Log.Info("Device is found busy while writing parametrs.");
                                    PublishEvent("OnDeviceBusyEvent", null, "", "");
                                    return statusCode;
                                }
                                else
                                {
                                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                                            "VADevice::Write : Failed to write items since Actuator mode is not able to set to StopMode");
                                    return statusCode;
                                }
                            }
                        }
                        else
                        {
                            return StatusCode.Bad;
                        }
                    }
                }
                if (Identity.DeviceModel == "XTE3000" || Identity.DeviceModel == "ICON3000" || Identity.DeviceModel == "ICON2000" || Identity.DeviceModel == "EFS" ||
                Identity.DeviceModel == "F01")
                {
                    if (Identity.ProtocolType == "RS232" || Identity.ConnectionType.Equals("solrelio.xters232.serial.bluetooth"))
                    {
                        // Serial connections never change mode automatically. A locked write while
                        // the device is not in stop mode asks the user; No ends the write with Bad
                        // and Yes lets it continue.
                        if (isReadWriteLockRequest && !atuatorMode.Equals(itemValue.Name) && VAMessageBox.Show_YesNo(ResourceProvider, "res_DiscardChangesIfNotStopMode", "res_ApplicationTitle", MessageIcon.Info, true) == MessageBoxResult.No)
                            return StatusCode.Bad;
                    }
                    else if (Identity.ProtocolType == "Modbus" && !isRTSACPRS232)
                    {
                        // Because the mode is read above only for serial connections, atuatorMode
                        // is empty on this branch, so every locked Modbus write first sends the
                        // mode item. Success records the new mode with UpdateActuatorMode. A busy
                        // device publishes the busy event, and any other failure is logged; both
                        // end the write.
                        if (isReadWriteLockRequest && !atuatorMode.Equals(itemValue.Name))
                        {
                            statusCode = SetActuatorMode(context, itemValue, itemsToWrite);

                            if (StatusCode.IsGood(statusCode))
                            {
                                UpdateActuatorMode(itemValue.Name);
                            }
                            else
                            {
                                if (StatusCode.IsDeviceBusy(statusCode))
                                {
                                    Log.Info("Device is found busy while writing parametrs.");
                                    PublishEvent("OnDeviceBusyEvent", null, "", "");
                                    return statusCode;
                                }
                                else
                                {
                                    Log.Error("VADevice::Write : Failed to write items since Actuator mode is not able to set to Setup/Stop Mode");
                                    return statusCode;
                                }
                            }
                        }
                    }
                }

                // For HART and Fieldbus, a write that changes the protocol mode goes through the
                // protocol-mode view rather than the normal item write.
                if (Identity.ProtocolType == "HART" || Identity.ProtocolType == "Fieldbus")
                {
                    statusCode = HandleProtocolMode(itemsToWrite, ref isProtocolModeModified);
                }

                // The base write runs only when the status is still good and no protocol-mode
                // change was handled. After a handled change, the view's status is returned and
                // the items themselves are not written.
                if (StatusCode.IsGood(statusCode))
                {
                    if (!isProtocolModeModified && StatusCode.IsGood(statusCode))
                    {
                        statusCode = base.Write(context, itemsToWrite, out resultCollection, out diagnosticInfoCollection);
                    }

                    if (StatusCode.IsDeviceBusy(statusCode))
                    {
                        Log.Info("Device is found busy while writing parametrs.");
                        PublishEvent("OnDeviceBusyEvent", null, "", "");
                        return statusCode;
                    }
                }
                else
                {
                    return statusCode;
                }
                return statusCode;
            }
            finally
            {
                if (itemsToWrite != null && itemsToWrite.Contains("VA_Date"))
                {
                    string Value = itemsToWrite.Where(z => z.Name.Equals("VA_Date")).Select(z => z.Value.ToString()).FirstOrDefault();

                    if (!string.IsNullOrEmpty(Value) && Value.Length == 10)
                    {
                        // This swaps the two date fields back, so "15-03-2024" becomes
                        // "03-15-2024" again and itemsToWrite ends as the caller passed it, also
                        // when the write ends early (busy, declined prompt, failed mode change).
                        Value = Value.Substring(3, 2) + "-" + Value.Substring(0, 2) + "-" + Value.Substring(6, 4);
                        itemsToWrite.Where(z => z.Name.Equals("VA_Date")).FirstOrDefault().Value = Value;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards unchanged to the base class program write.
        /// </summary>
        private StatusCode WriteItemsFC100(OperationContext context, int requestMsgId, int programType, ref FWDResponseResult resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            return base.WriteFC100(context, requestMsgId, programType, ref resultCollection, out diagnosticInfoCollection);
        }

        private StatusCode WriteItemsFC100Upgrade(OperationContext context, int requestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation,
            bool isApplicationupgrade, ref FWDResponseResult resultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Good;
            return base.WriteFC100Upgrade(context, requestMsgId, loadBlock, nextAddress, dummyOperation, isApplicationupgrade, ref resultCollection, out diagnosticInfoCollection);
        }

        /// <summary>
        /// Checks that a date value parses. For HART it must match MM-dd-yyyy exactly under en-US,
        /// so "03-15-2024" passes and "15-03-2024" fails. For other protocols, any form the current
        /// culture accepts passes. formatString is only checked for being non-empty, and a null
        /// value returns false.
        /// </summary>
        public bool ValidateDateFormatter(object value, string formatString)
        {
            string input = string.Empty;
            bool result = false;
            if (value == null)
                return false;
            input = value.ToString();
            if (string.IsNullOrEmpty(formatString))
            {
                return false;
            }
            DateTime parsedDate;

            if (Identity.ProtocolType.Equals("HART"))
            {
                result = DateTime.TryParseExact(input.ToString(),
                                 "MM-dd-yyyy",
                                 new System.Globalization.CultureInfo("en-US"),
                                 System.Globalization.DateTimeStyles.None,
                                 out parsedDate);
            }
            else
            {
                result = DateTime.TryParse(input.ToString(), out parsedDate);
            }
            return result;
        }

        /// <summary>
        /// Same message building as HandleReadErrorWarningMessage, applied to write results. It
        /// runs after every async write and after blocking writes whose overall status is an error.
        /// </summary>
        private void HandleWriteErrorWarningMessage(ItemResultCollection itemResultCollection)
        {
            if (itemResultCollection == null)
            {
                Log.Error("Write Response of item result collection is Null.");
                return;
            }
            StringBuilder errors = new StringBuilder();
            foreach (ItemResult itemResult in itemResultCollection)
            {
                if (itemResult != null && itemResult.StatusCode != null && !string.IsNullOrEmpty(itemResult.StatusCode.Message))
                {
                    string labelText = string.Empty;
                    labelText = GetLabelForItem(itemResult.Name);
                    if (string.IsNullOrEmpty(labelText))
                    {
                        var controllers = GetControllers(string.Empty, false);
                        if (controllers != null && controllers.Count > 0)
                        {
                            foreach (SOLRELIO.UI.IWidgetController controller in controllers)
                            {
                                SOLRELIO.UI.WidgetController fDAWidgetController = (SOLRELIO.UI.WidgetController)controller;
                                if (fDAWidgetController != null)
                                {
                                    IControl control = fDAWidgetController.GetControl(itemResult.Name);
                                    if (control != null && control.Definition != null)
                                    {
                                        labelText = ResourceProvider.GetString(control.Definition.Label);
                                    }
                                }
                            }
                        }
                    }
                    errors.Append(ResourceProvider.GetString("res_Parameter") + " : " + labelText + "\n" + ResourceProvider.GetString(itemResult.StatusCode.Message) + "\n");
                }
            }
            if (!string.IsNullOrEmpty(errors.ToString()))
            {
                VAMessageBox.Show(ResourceProvider, errors.ToString(), "res_ApplicationTitle", MessageIcon.Warning, true);
            }
        }

        /// <summary>
        /// Looks for an item flagged as a protocol-mode item and reads the current protocol mode
        /// from the device. When the two differ as booleans, it closes the progress window and lets
        /// the protocol-mode view handle the change. No flagged item, a failed read or equal modes
        /// leave the status Good and isProtocolModeModified false.
        /// </summary>
        private StatusCode HandleProtocolMode(ItemValueCollection itemsToWrite, ref bool isProtocolModeModified)
        {
            StatusCode statusCode = StatusCode.Good;
            string protocolMode = IsProtcolModeRequest(itemsToWrite);
            if (!string.IsNullOrEmpty(protocolMode))
            {
                object objectValue = GetProtocolMode();
                if (objectValue != null)
                {
                    // Both sides go through Convert.ToBoolean, so the flag text has to read "true"
                    // or "false" in any case. Example: the flag "true" with a Fieldbus reading of
                    // 16 compares true with false, and the view opens.
                    if (Convert.ToBoolean(objectValue) != Convert.ToBoolean(protocolMode))
                    {
                        isProtocolModeModified = true;

                        // The window is closed and released before the view opens; the completion
                        // handler later finds the field null and skips closing it.
                        if (_ProgressWindow != null)
                        {
                            _ProgressWindow.CloseWindow();
                            _ProgressWindow.Dispose();
                            _ProgressWindow = null;
                        }
                        // The value passed on is the device's current mode, not the one requested
                        // in the write.
                        return WriteProtocolMode(objectValue);
                    }
                }
            }
            return statusCode;
        }

        /// <summary>
        /// Opens the protocol-mode view on the UI dispatcher with the current mode and maps the
        /// view model's outcome to a status. For a background task it returns Bad without opening
        /// anything.
        /// </summary>
        private StatusCode WriteProtocolMode(object objectValue)
        {
          StatusCode statusCode = StatusCode.Good;
            PRINENOR.Controls.Views.ProtocolModeView protocolModeView = null;
            if (IsBackgroundTask)
            {
                return StatusCode.Bad;
            }
            // Invoke runs the lambda on the dispatcher and waits for it, so statusCode is set
            // before the return below reads it.
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
           {
               protocolModeView = new PRINENOR.Controls.Views.ProtocolModeView(UnityContainer, _EventAggregator, this, objectValue);
               bool isProtocolModeChanged = protocolModeView.ViewModel.IsProtocolModeChanged();
               // Good is returned only when the view reports a change and is closed. Every other
               // case gives Cancelled, and Bad is never produced here.
               if (isProtocolModeChanged && protocolModeView.ViewModel.IsClosed)
               {
                   statusCode = isProtocolModeChanged ? StatusCode.Good : StatusCode.Bad;
               }
               else
               {
                   statusCode = StatusCode.Cancelled;
               }
               protocolModeView.Dispose();
               protocolModeView = null;
               IsWindowClosed = false;
            }));
            return statusCode;
        }

        /// <summary>
        /// Returns the protocol-mode flag text of the first item whose definition has one, or empty
        /// when none does. For Fieldbus the Fieldbus-specific flag is preferred. When that flag is
        /// empty the general flag is used, so a Fieldbus item with only the general flag still
        /// counts.
        /// </summary>
        private string IsProtcolModeRequest(ItemValueCollection itemsToWrite)
        {
            string isProtocolMode = string.Empty;
            foreach (ItemValue item in itemsToWrite)
            {
                if (item != null)
                {
                    FDAVariableDefinition variableDefinition = FDADeviceConfiguration.GetDataItemTag(item.Name);

                    if (variableDefinition != null)
                    {
                        if (Identity.ProtocolType == "Fieldbus" && !string.IsNullOrEmpty(variableDefinition.IsProtcolModeForFF))
                        {
                            isProtocolMode = variableDefinition.IsProtcolModeForFF;
                            break;
                        }
                        else if (!string.IsNullOrEmpty(variableDefinition.IsProtocolMode))
                        {
                            isProtocolMode = variableDefinition.IsProtocolMode;
                            break;
                        }
                    }
                }
            }
            return isProtocolMode;
        }

        /// <summary>
        /// Writes an audit entry only for the detailed setup and factory setting widget sets, with
        /// a success or failure message chosen by the status and the Warning category. Other widget
        /// sets produce no entry.
        /// </summary>
        private void HandleAuditLog(StatusCode statusCode)
        {
            if (WidgetSetName == "DetailedSetUpWidget" || WidgetSetName == "FactorySettingWidget")
            {
                string message;
                if (StatusCode.IsGood(statusCode))
                {
                    message = WidgetSetName == "DetailedSetUpWidget" ? "Detailed setup variable changes are downloaded to actuator successfully" : 
                        "Factory variable changes are downloaded to actuator";
                }
                else
                {
                    message = WidgetSetName == "DetailedSetUpWidget" ? "Detailed setup variable changes are not downloaded successfully to actuator" :
                        "Factory variable changes are not downloaded successfully to actuator";
                }
                AuditLogEntry(message, EventCategories.Warning, "", "");
            }
        }

        /// <summary>
        /// Reads VA_ProtocolMode at priority 1 and returns a value per protocol. HART gets the raw
        /// read value. Fieldbus gets true unless the value converts to 16, so 16 gives false and 3
        /// gives true. A failed read, a null value or any other protocol returns null, which
        /// HandleProtocolMode treats as no change.
        /// </summary>
        private object GetProtocolMode()
        {
            object objectValue = null;
            ItemValueResult itemResult = null;
            DiagnosticInfo diagnosticInfo = null;
            var writeItemValue = new Item("VA_ProtocolMode");
            if (StatusCode.IsGood(_DataSource.Read(new OperationContext { Priority = 1 }, writeItemValue, out itemResult, out diagnosticInfo))
                && itemResult != null && itemResult.Value != null)
            {
                if (Identity.ProtocolType == "HART")
                {
                    objectValue = itemResult.Value;
                }
                if (Identity.ProtocolType == "Fieldbus")
                {
                    objectValue = Convert.ToInt16(itemResult.Value) != 16;
                }
            }
            return objectValue;
        }
        #endregion Write Parameter region

        #region Public Methods

        /// <summary>
        /// Wraps one item in a collection, runs the blocking collection write with its progress
        /// window, and returns the first result. The collection write returns empty diagnostics, so
        /// diagnosticInfo ends null.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemValue, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            itemResult = null;
            diagnosticInfo = null;
            ItemValueCollection services = new ItemValueCollection();
            services.Add(itemValue);
            ItemResultCollection results;
            DiagnosticInfoCollection diagnosticInfos;
            StatusCode statusCode = Write(context, services, out results, out diagnosticInfos);
            if (results != null)
            {
                itemResult = results.FirstOrDefault<ItemResult>();
            }
            if (diagnosticInfos != null)
            {
                diagnosticInfo = diagnosticInfos.FirstOrDefault<DiagnosticInfo>();
            }
            return statusCode;
        }

        /// <summary>
        /// Same wrapping as above, but through the overload that lets the caller choose between the
        /// progress window and the dispatcher-frame wait.
        /// </summary>
        public override StatusCode Write(OperationContext context, bool showWriteProgress, ItemValue itemValue, out ItemResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            itemResult = null;
            diagnosticInfo = null;

            ItemValueCollection services = new ItemValueCollection();
            services.Add(itemValue);
            ItemResultCollection results;
            DiagnosticInfoCollection diagnosticInfos;
            StatusCode statusCode = Write(context, showWriteProgress, services, out results, out diagnosticInfos);
            if (results != null)
            {
                itemResult = results.FirstOrDefault<ItemResult>();
            }
            if (diagnosticInfos != null)
            {
                diagnosticInfo = diagnosticInfos.FirstOrDefault<DiagnosticInfo>();
            }
            return statusCode;
        }

        /// <summary>
        /// Raw write that returns the device's byte response. It has the same service gate as the
        /// other writes and goes to the base class without mode checks or a progress window.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out byte[] result, out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Good;
            result = null;
            diagnosticInfo = new DiagnosticInfo();
            try
            {
                if (!Convert.ToBoolean(GlobalSetting.GetSetting("IsServiceRunning")))
                {
                    return statusCode = StatusCode.Bad;
                }

                statusCode = base.Write(context, itemToWrite, out result, out diagnosticInfo);
                return statusCode;
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name,
                "Exception raised:" + exception.Message, exception);
            }
            return statusCode;
        }

        /// <summary>
        /// Adapts the collection-based WriteFC100 to a single diagnostic, taking the first entry or
        /// null.
        /// </summary>
        public override StatusCode WriteFC100(OperationContext context, int RequestMsgId, int ProgramType, ref FWDResponseResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            DiagnosticInfoCollection diagnosticInfos;
            var statusCode = WriteFC100(context, RequestMsgId, ProgramType, ref itemResult, out diagnosticInfos);
            if (diagnosticInfos != null)
            {
                diagnosticInfo = diagnosticInfos.FirstOrDefault<DiagnosticInfo>();
            }
            return statusCode;
        }

        /// <summary>
        /// Adapts the collection-based WriteFC100Upgrade to a single diagnostic, taking the first
        /// entry or null.
        /// </summary>
        public override StatusCode WriteFC100Upgrade(OperationContext context, int requestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool isApplicationupgrade, ref FWDResponseResult itemResult, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            DiagnosticInfoCollection diagnosticInfos;
            var statusCode = WriteFC100Upgrade(context, requestMsgId, loadBlock, nextAddress, dummyOperation, isApplicationupgrade, ref itemResult, out diagnosticInfos);
            if (diagnosticInfos != null)
            {
                diagnosticInfo = diagnosticInfos.FirstOrDefault<DiagnosticInfo>();
            }
            return statusCode;
        }

        /// <summary>
        /// Detaches the communication-status handler and disposes that variable before the base
        /// disposal. From then on the polling loop finds the field null and skips the status
        /// update.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_DeviceCommunicationStatusVariable != null)
                {
                    _DeviceCommunicationStatusVariable.ValueChanged -= new ValueChangedDelegate(DeviceCommunicationStatusValueContainer_ValueChanged);
                    _DeviceCommunicationStatusVariable.Dispose();
                    _DeviceCommunicationStatusVariable = null;
                }
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
