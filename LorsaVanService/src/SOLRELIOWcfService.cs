/*
 * Exposes device discovery, connection, read, write and task operations to duplex WCF clients, and
 * pushes device and traffic notifications back to them. Poll and Reset create or reuse device
 * finders, and Connect creates or reuses data source connectors. Each is stored under a fresh GUID
 * string that the client passes to later calls, and the lookup helpers turn unknown, empty or
 * empty-GUID IDs into null, so every operation falls back to a default result. Reuse checks,
 * conflict checks and settings saves all compare links by the port key that GetPort builds.
 * Handlers attached in Connect, RunPoll and RunReset forward data to every open callback session.
 * RegisterCallback adds those sessions by user name, and Connect records its connection in the
 * caller's session only when RegisterCallback already ran for that name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.WCFCore;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Linq;
using ChannelFactory = SOLRELIO.Network.ChannelFactory;

namespace SOLRELIO.WCFService
{
    /// <summary>
    /// One instance serves every client, and calls may run at the same time, so the connector,
    /// finder and callback dictionaries are shared by all sessions.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single
                        , ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SOLRELIOWcfService : IDPIWcfService, IDisposable
    {
        /// <summary>
        /// Device finders keyed by the polling ID handed to clients from Poll or Reset.
        /// </summary>
        private Dictionary<string, IDeviceFinder> _DeviceFinders;
        /// <summary>
        /// Data source connectors keyed by the connection ID handed to clients from Connect.
        /// </summary>
        private Dictionary<string, IDataSourceConnector> _DeviceConnectors;
        /// <summary>
        /// Callback sessions keyed by user name. The key Constants.DTM marks the DTM session.
        /// </summary>
        private Dictionary<string, TerminalServiceHandler> _CallbackInstances;
        /// <summary>
        /// Holds the preference and communication settings. GetPreference, SavePreference and every
        /// Save...CommunicationSetting method go through this one instance, which the constructor
        /// creates.
        /// </summary>
        private PreferenceSettingModel _PreferenceSetting;
        private string _UserMessage = string.Empty;
        /// <summary>
        /// No shown code reassigns these fields after construction, so the later null checks on the
        /// dictionaries always pass. Dispose and the close helpers only clear the dictionaries.
        /// </summary>
        public SOLRELIOWcfService()
        {
            _PreferenceSetting = new PreferenceSettingModel();
            _DeviceFinders = new Dictionary<string, IDeviceFinder>();
            _DeviceConnectors = new Dictionary<string, IDataSourceConnector>();
            _CallbackInstances = new Dictionary<string, TerminalServiceHandler>();
        }

        /// <summary>
        /// Reports Good when no open connector uses the port named in the connection string, and
        /// Bad when one does.
        /// </summary>
        public WcfDiagnosticInfo IsComPortFree(string connectionString)
        {
            // The starting Bad never reaches the caller, because the status is always overwritten
            // after the try from whether a clashing connector was found.
            var diagnosticInfo = new WcfDiagnosticInfo
            {
                StatusCode = WcfStatusCode.Bad
            };

            // Stays null when the string has no PORT entry or parsing throws, so those cases
            // report the port as free.
            IDataSourceConnector dataSrcConnector = null;
            try
            {
                // Only connectors already in the dictionary are checked. A connector that Connect
                // is still initializing or connecting is not registered yet, so it does not count
                // as using the port.
                var namedProperties = NamedProperties.Split(connectionString);
                if (namedProperties != null && namedProperties.ContainsKey(Constants.PORT))
                {
                    // GetPort builds the comparison key: the PORT value for serial types, and the
                    // IP address followed by the TCP port for types containing tcp. With a PORT of
                    // COM3 the key is COM3, and any registered connector whose own key is COM3 is
                    // a clash.
                    var port = GetPort(namedProperties);

                    // An empty key, as for a tcp link with no address or no TCP port, skips the
                    // search and reports the port as free.
                    if (!string.IsNullOrEmpty(port) && _DeviceConnectors != null)
                    {
                        // The lock is needed because calls run concurrently and Connect and the
                        // disconnect methods add and remove entries. Each connector's Identity
                        // goes through the same GetPort, so both sides use one key form.
                        lock (_DeviceConnectors)
                            dataSrcConnector = _DeviceConnectors.Values.Where(DI => GetPort(DI.Identity) == port)
                                                        .FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and the outcome then depends only on whether a clashing
                // connector was found before the exception.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::IsComPortFree", ex);
            }
            // A connector found on the same port means the port is taken.
            diagnosticInfo.StatusCode = dataSrcConnector == null ? WcfStatusCode.Good : WcfStatusCode.Bad;
            // Example: a clash on COM3 gives Bad, with AdditionalInfo starting "Port COM3 is
            // already in use" and followed by steps the user can take.
            if (!WcfStatusCode.IsGood(diagnosticInfo.StatusCode))
            {
                // Only reached when a connector was found, which needs a PORT entry, so the second
                // split has that key.
                diagnosticInfo.AdditionalInfo = $"Port {NamedProperties.Split(connectionString)[Constants.PORT]} is already in use. \n\n Please follow the below steps to resolve the issue: \n - Use menu 'LorsaVan Setup'-> 'Restart LorsaVan Service' to restart the service. \n - Close the LorsaVan application window and re-launch LorsaVan.";
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Returns null when the ID matches no connector, and an empty collection when reading the
        /// errors throws.
        /// </summary>
        public WcfDiagnosticInfoCollection GetConnectionErrors(string connectionID)
        {
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            try
            {
                // The lookup helper returns null for an empty, empty-GUID or unregistered ID, and
                // the result then stays null.
                IDataSourceConnector dataSrcConnector = GetDataSourceConnector(connectionID);
                // The connector's errors are converted from the internal collection to the
                // contract collection before they are sent.
                if (dataSrcConnector != null)
                    wcfDiagnosticInfoCollection = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(dataSrcConnector.GetErrors());
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetConnectionErrors ", ex);
                // The empty collection lets a caller tell a failed read apart from an unknown ID,
                // which gives null.
                wcfDiagnosticInfoCollection = new WcfDiagnosticInfoCollection();
            }
            return wcfDiagnosticInfoCollection;
        }

        /// <summary>
        /// Reuses a connector already open on the same port, or creates, initializes and registers
        /// a new one. The ID to use on later calls comes back through connectionID.
        /// </summary>
        public WcfDiagnosticInfo Connect(WcfOperationContext context, string connectionString, out string connectionID)
        {

            // Starting at Good means that a reused connector that is still connected returns Good
            // without any Initialize or Connect call.
            var diagnosticInfo = new DiagnosticInfo
            {
                StatusCode = StatusCode.Good
            };
            // The empty GUID string is the "no connection" value. Every lookup helper treats it as
            // unknown.
            connectionID = Guid.Empty.ToString();
            // Parsing happens before the try, so an exception from Split reaches the caller
            // instead of being logged here.
            var namedProperties = NamedProperties.Split(connectionString);
            try
            {
                // Finds an existing connector by comparing ports with ValidatePorts.
                connectionID = GetDataSourceConnectorID(connectionString);
                // When no port matched, connectionID is still the empty GUID string. The lookup
                // returns null for it, and a new connector is built below.
                var dataSrcConnector = GetDataSourceConnector(connectionID);

                // Records whether the connector was new, so the events below are attached only
                // once.
                bool isConnectionExist = true;
                if (dataSrcConnector == null)
                {
                    isConnectionExist = false;
                    // Connect is only attempted when Initialize returned a good status.
                    dataSrcConnector = ChannelFactory.GetDeviceConnector(namedProperties);
                    // Initialize's status replaces the starting Good, and any status that is not
                    // good skips the Connect call below.
                    diagnosticInfo.StatusCode = dataSrcConnector.Initialize(namedProperties);
                    // The DEVICETAG test is a substring search on the raw string. The tag itself
                    // is then read from the parsed properties for the log line.
                    if (connectionString.Contains(Constants.DEVICETAG))
                        Log.Debug(string.Format("{0}::{1}: DataSource connector is Created for Tag {2}", nameof(SOLRELIOWcfService), nameof(Connect), ((Dictionary<string, string>)namedProperties)[Constants.DEVICETAG]));

                }
                else
                {
                    if (connectionString.Contains(Constants.DEVICETAG))
                        Log.Debug(string.Format("{0}::{1}: DataSource connector is already exist for Tag {2}", nameof(SOLRELIOWcfService), nameof(Connect), ((Dictionary<string, string>)namedProperties)[Constants.DEVICETAG]));

                }

                // A reused connector that was paused (IsConnected set false by PausePolling) is
                // reconnected here.
                if (StatusCode.IsGood(diagnosticInfo.StatusCode) && dataSrcConnector != null && !dataSrcConnector.IsConnected)
                {
                    // The whole DiagnosticInfo from Connect replaces the local one, so its status
                    // and any extra details go back to the client.
                    diagnosticInfo = dataSrcConnector.Connect();
                }

                // A new connector gets a fresh GUID and is stored only when the connection
                // succeeded.
                if (connectionID == Guid.Empty.ToString() && StatusCode.IsGood(diagnosticInfo.StatusCode) && dataSrcConnector != null)
                {
                    // The connector keeps its own ID. DisconnectClient and UpdateDeviceConnectors
                    // later use that ID to remove it from the dictionary.
                    connectionID = Guid.NewGuid().ToString();
                    dataSrcConnector.ConnectionID = connectionID;
                    lock (_DeviceConnectors)
                        _DeviceConnectors.Add(connectionID, dataSrcConnector);
                }
                else if (StatusCode.IsError(diagnosticInfo.StatusCode) && dataSrcConnector != null && diagnosticInfo.StatusCode != (uint)SOLRELIOMobileErrors.ConenctionFailed && diagnosticInfo.StatusCode != SOLRELIO.Common.StatusCode.DeviceRegisterMapReadingNotWorking.Code)
                {
                    // An error that is neither ConenctionFailed nor
                    // DeviceRegisterMapReadingNotWorking still stores the connector under a new
                    // ID, so the client gets an ID it can pass to GetConnectionErrors. With either
                    // of those two codes a new connector is not stored, and the empty GUID string
                    // goes back.
                    connectionID = Guid.NewGuid().ToString();
                    dataSrcConnector.ConnectionID = connectionID;
                    lock (_DeviceConnectors)
                        _DeviceConnectors.Add(connectionID, dataSrcConnector);

                }

                // Handlers are attached only to a newly created connector whose identity has a
                // DeviceCode other than -1. Attaching them again on reuse would deliver each
                // notification twice.
                if (dataSrcConnector.DataSource != null && dataSrcConnector.DataSource.Identity != null
                    && dataSrcConnector.DataSource.Identity.DeviceCode != -1 && !isConnectionExist)
                {
                    // The identity is read once here and supplies the user name added to
                    // LoggedInUsers below.
                    DeviceIdentity identity = dataSrcConnector.DataSource.Identity;
                    // The item, value and tag handlers each forward to every open callback
                    // session, not only to the user who made this connection.
                    dataSrcConnector.DataSource.ItemValueResultUpdatedEvent += OnItemValueResultUpdatedEvent;
                    dataSrcConnector.DataSource.ValueUpdatedEvent += OnValueUpdatedEvent;
                    // ClientActiveEvent lets the data source pass a user name and text to that
                    // user's client and get back its boolean answer, through
                    // OnClientActiveNotification.
                    dataSrcConnector.DataSource.ClientActiveEvent += OnClientActiveNotification;
                    dataSrcConnector.DataSource.TagChangedEvent += OnTagChangedEvent;
                    if (dataSrcConnector.DataSource.Channel != null)
                    {
                        // The DTM command handler is attached only while the process-wide ISDTM
                        // flag is set.
                        if (CurrentApplicationType.ISDTM)
                            dataSrcConnector.DataSource.Channel.OnDTMExecuteCommandEvent += OnDTMExecuteCommandEvent;
                        // Channel traffic goes to every open session through
                        // OnChannelTrafficUpdatedEvent, the same handler that RunPoll and RunReset
                        // attach to finders.
                        dataSrcConnector.DataSource.Channel.OnTrafficUpdatedEvent += OnChannelTrafficUpdatedEvent;
                    }
                    // The user name is added at most once. Contains is a substring test, so a
                    // stored name that contains this one also counts as present.
                    if (identity != null && (!dataSrcConnector.LoggedInUsers.Any(LU => LU.Contains(identity.UserName))))
                        dataSrcConnector.LoggedInUsers.Add(identity.UserName);
                }

                // When the connection string names a user, that user's callback session records
                // the connection ID and properties. IsDeviceAvilable compares sessions on these
                // properties.
                var username = namedProperties.ContainsKey("UserName") ? namedProperties["UserName"] : "";
                // The sessions lock keeps this update from interleaving with RegisterCallback,
                // UnRegisterCallback and the availability checks, which read and reset the same
                // session fields.
                lock (_CallbackInstances)
                {
                    if (namedProperties.ContainsKey("UserName") && _CallbackInstances[username] != null)
                    {

                        var callbackSession = _CallbackInstances[username];
                        callbackSession.ConnectionID = dataSrcConnector.ConnectionID;
                        callbackSession.ConnectionProperties = dataSrcConnector.ConnectionProperties;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged. The status built so far is returned, and
                // connectionID keeps whatever value it had when the exception occurred, which may
                // be an ID already stored in the dictionary.
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred at SOLRELIOWcfService::Connect " + ex.Message);
            }
            // The internal DiagnosticInfo is converted to the contract type for the reply.
            return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);
        }
        /// <summary>
        /// Finds the connector by the user name in its identity. It stops the connector, detaches
        /// its events, removes it and unregisters the user's callback.
        /// </summary>
        public void DisconnectClient(string userName)
        {
            try
            {
                // Only the first connector whose identity carries this user name is handled, so a
                // user with several connectors loses one of them per call.
                IDataSourceConnector dataSrcConnector = GetUserDataSourceConnector(userName);
                if (dataSrcConnector != null)
                {
                    // The connector is stopped before its data source is disconnected.
                    dataSrcConnector.Stop();
                    if (dataSrcConnector.DataSource != null && dataSrcConnector.Identity != null)
                    {
                        Log.Info($"{nameof(DisconnectClient)} ::Disconnecting the DataSource for Tag {dataSrcConnector.Identity.DeviceTag}");
                        dataSrcConnector.DataSource.Disconnect();
                        // Handlers are detached after Disconnect. Detaching can also clear the
                        // process-wide DTM flag when it is set.
                        DisposeClientDataSource(dataSrcConnector);
                    }
                    if (!string.IsNullOrEmpty(dataSrcConnector.ConnectionID))
                    {
                        // The key removed is the connector's own ID, the one set when Connect
                        // stored it.
                        lock (_DeviceConnectors)
                            _DeviceConnectors.Remove(dataSrcConnector.ConnectionID);
                    }
                    // The user's callback session is dropped only when a connector was found. A
                    // user with no connector keeps the session.
                    UnRegisterCallback(userName);
                }

                // Runs for every request, whether or not a connector was found, and releases every
                // device finder.
                ReleaseDeviceFinderInstance();
            }
            catch (Exception ex)
            {
                // A failure is logged, and the steps after the failing one do not run, including
                // the finder release.
                Log.Error($"{nameof(DisconnectClient)} :: Exception Occured at SOLRELIOWcfService " + ex.Message);
            }
        }
        /// <summary>
        /// Returns true when another non-DTM session already holds the same port, null when the
        /// user has no session, and false otherwise.
        /// </summary>
        public bool? IsDeviceAvilable(string userName, bool? isDTM)
        {

            // The whole check runs under the sessions lock, and IsDTMDeviceAvailable relies on it.
            // The lock is reentrant for the same thread, so the nested lock taken in
            // OnClientActiveNotification on that path does not block.
            lock (_CallbackInstances)
            {
                // The first check needs at least two sessions and no DTM session.
                if (_CallbackInstances.Count > 1 && _CallbackInstances.ContainsKey(userName) && !_CallbackInstances.ContainsKey(Constants.DTM))
                {

                    // The caller's session must already have connection properties, which Connect
                    // sets, before any port comparison can happen.
                    var currentSession = _CallbackInstances[userName];
                    if (currentSession != null && currentSession.ConnectionProperties != null)
                    {
                        // Candidate sessions exclude the caller and the DTM entry.
                        var otherSessions = _CallbackInstances.Keys.Where(C => C != userName && C != Constants.DTM).ToList();
                        if (otherSessions.ToList().Count > 0)
                        {
                            foreach (string session in otherSessions.ToList()) //other session
                            {
                                var proactiveSession = _CallbackInstances[session];
                                // Example: the caller's properties give COM3 and another user's
                                // also give COM3, so ValidatePorts is true and the method returns
                                // true after clearing the caller's fields. With COM3 against COM4
                                // the loop moves on to the next session.
                                if (currentSession.ConnectionProperties != null && proactiveSession.ConnectionProperties != null)
                                {
                                    // On a port clash the caller's session is cleared, so its
                                    // connection properties and widget no longer take part in later
                                    // checks.
                                    if (ValidatePorts(currentSession.ConnectionProperties, proactiveSession.ConnectionProperties))
                                    {
                                        _CallbackInstances[userName].ConnectionProperties = null;
                                        _CallbackInstances[userName].WidgetName = string.Empty;
                                        _CallbackInstances[userName].WidgetType = WidgetType.None;
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Without a port clash, a non-DTM caller is passed to the DTM check only when a DTM
                // session exists and isDTM is null. In every other case the caller's widget state is
                // reset.
                if (userName != Constants.DTM && _CallbackInstances.ContainsKey(userName))
                {
                    // Example: a non-DTM caller with isDTM null while a DTM session is registered
                    // goes to IsDTMDeviceAvailable. The same caller with isDTM false, or with no
                    // DTM session, has its connection properties and widget cleared and gets
                    // false.
                    if (_CallbackInstances.ContainsKey(Constants.DTM) && !isDTM.HasValue)
                        return this.IsDTMDeviceAvailable(userName, isDTM);
                    else
                    {
                        _CallbackInstances[userName].ConnectionProperties = null;
                        _CallbackInstances[userName].WidgetName = string.Empty;
                        _CallbackInstances[userName].WidgetType = WidgetType.None;
                    }
                }
                else if (!_CallbackInstances.ContainsKey(userName))
                {
                    // An unknown user gives null. A caller registered under the DTM key itself
                    // reaches the false below with its session untouched.
                    return null;
                }
                return false;
            }
        }

        /// <summary>
        /// The DTM variant. Null isDTM asks whether the device is in use. isDTM true clears the
        /// caller's widget and returns false. Called only from IsDeviceAvilable, which holds the
        /// lock on the sessions.
        /// </summary>
        private bool? IsDTMDeviceAvailable(string userName, bool? isDTM)
        {
            // At least two sessions are needed here: the caller's and the DTM session.
            if (_CallbackInstances.Count > 1 && _CallbackInstances.ContainsKey(userName))
            {
                var currentSession = _CallbackInstances[userName];
                // The caller's connection properties reach this point as Connect last set them,
                // because IsDeviceAvilable clears them only on paths that return without calling
                // this method.
                if (currentSession != null && currentSession.ConnectionProperties != null)
                {
                    // This filter keeps only the DTM session, so the caller is compared with the
                    // DTM session. It returns true when the ports match, the caller has a widget
                    // name and a widget type, and isDTM is null.
                    var otherSessions = _CallbackInstances.Keys.Where(C => C == Constants.DTM).ToList();
                    if (otherSessions.ToList().Count > 0)
                    {
                        foreach (string session in otherSessions.ToList())
                        {
                            // The DTM session needs connection properties as well, and Connect
                            // sets them when its connection string names the DTM user.
                            var proactiveSession = _CallbackInstances[session];
                            if (currentSession.ConnectionProperties != null && proactiveSession.ConnectionProperties != null
                                && !string.IsNullOrEmpty(currentSession.WidgetName) && currentSession.WidgetType != WidgetType.None &&
                                    !isDTM.HasValue)
                            {
                                // Example: the caller is on COM3 with a widget name and type, the
                                // DTM session is on COM3, and isDTM is null, so the result is
                                // true. If the ports differ the loop ends and the code below runs.
                                if (ValidatePorts(currentSession.ConnectionProperties, proactiveSession.ConnectionProperties))
                                    return true;
                            }
                            else if (currentSession.ConnectionProperties != null && proactiveSession.ConnectionProperties != null
                                    && !string.IsNullOrEmpty(currentSession.WidgetName) && currentSession.WidgetType != WidgetType.None &&
                                    isDTM.HasValue && isDTM.Value)
                            {
                                // Only the widget fields are cleared here. The connection
                                // properties stay for later checks.
                                _CallbackInstances[userName].WidgetName = string.Empty;
                                _CallbackInstances[userName].WidgetType = WidgetType.None;
                                return false;
                            }
                        }

                    }
                }
            }
            // An unknown user gives null here, as in IsDeviceAvilable.
            if (!_CallbackInstances.ContainsKey(userName))
            {
                return null;
            }
            else
            {
                // For a known user with null isDTM, the client is told to refresh DTM navigation
                // before false is returned. A non-null isDTM that reaches here returns null.
                if (_CallbackInstances[userName] != null && !isDTM.HasValue)
                    OnClientActiveNotification(userName, Constants.REFRESHDTMNAVIGATATION);
                else
                    return null;

            }
            return false;
        }
        /// <summary>
        /// Returns the key of the first connector whose port matches, or the empty GUID string when
        /// none matches or an error occurs.
        /// </summary>
        private string GetDataSourceConnectorID(string connectionString)
        {
            string result = Guid.Empty.ToString();

            try
            {
                lock (_DeviceConnectors)
                {
                    foreach (var dataSrcConnector in _DeviceConnectors.Values)
                    {
                        // The string is parsed once per connector inside the loop. With no
                        // connectors it is never parsed, and the empty GUID string comes back.
                        var namedProperties = NamedProperties.Split(connectionString);
                        // ValidatePorts treats a null property set on either side as a match. A
                        // connector without properties therefore matches any connection string.
                        if (ValidatePorts(namedProperties, dataSrcConnector.ConnectionProperties))
                        {
                            // The key is found again by scanning for this connector as a value,
                            // since the loop walks only the values.
                            result = _DeviceConnectors.FirstOrDefault(x => x.Value == dataSrcConnector).Key;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception the empty GUID string is returned, and Connect then builds a new
                // connector.
                Log.Error("Exception Occured at SOLRELIOWcfService::GetDataSourceConnectorID " + ex.Message);
            }
            return result.ToString();
        }
        /// <summary>
        /// False when the ID is unknown.
        /// </summary>
        public bool IsConnectionInProgress(string connectionID)
        {
            IDataSourceConnector dataSrcConnector = null;
            try
            {
                dataSrcConnector = GetDataSourceConnector(connectionID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::IsConnectionInProgress " + ex.Message);
            }
            // The try covers only the lookup, so an exception thrown by IsInProgress reaches the
            // caller.
            return dataSrcConnector != null ? dataSrcConnector.IsInProgress() : false;
        }

        /// <summary>
        /// Stops the connector but leaves it registered under its ID, unlike DisconnectDevice.
        /// Unknown IDs are ignored.
        /// </summary>
        public void StopConnection(string connectionID)
        {
            try
            {
                IDataSourceConnector dataSrcConnector = GetDataSourceConnector(connectionID);

                if (dataSrcConnector != null)
                {
                    dataSrcConnector.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::StopConnection " + ex.Message);
            }
        }

        /// <summary>
        /// Stores the widget that a registered user is showing. IsDeviceAvilable and
        /// IsDTMDeviceAvailable read and reset these fields. Unknown users are ignored.
        /// </summary>
        public void UpdateWidgetName(string userName, WidgetType widgetType, string widgetName)
        {
            lock (_CallbackInstances)
            {
                if (_CallbackInstances.Keys.Contains(userName) && _CallbackInstances[userName] != null)
                {
                    _CallbackInstances[userName].WidgetType = widgetType;
                    _CallbackInstances[userName].WidgetName = widgetName;
                }
            }
        }

        /// <summary>
        /// Setting IsConnected false makes the next Connect for the same port reconnect this
        /// connector instead of skipping Connect.
        /// </summary>
        public void PausePolling(string connectionID)
        {
            try
            {
                // The connector stays in the dictionary under the same ID, so a later Connect for
                // the same port finds it again.
                IDataSourceConnector dataSrcConnector = GetDataSourceConnector(connectionID);

                if (dataSrcConnector != null)
                {
                    // The flag is set even when the connector has no data source to pause.
                    dataSrcConnector.IsConnected = false;
                    if (dataSrcConnector.DataSource != null)
                    {
                        dataSrcConnector.DataSource.PausePolling();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                        "Exception occurred at SOLRELIOWcfService::UpdateConnectionStatus ", ex);
            }
        }

        /// <summary>
        /// Passes the auto-stop flag to the connection's data source. An unknown ID, or a connector
        /// without a data source, does nothing.
        /// </summary>
        public void UpdateAutoStopStatus(string connectionID, bool isAutoStopAfterOneCompleteRead)
        {
            try
            {
                IDataSourceConnector dataSrcConnector = GetDataSourceConnector(connectionID);

                if (dataSrcConnector != null)
                {
                    if (dataSrcConnector.DataSource != null)
                    {
                        dataSrcConnector.DataSource.UpdateAutoStopStatus(isAutoStopAfterOneCompleteRead);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred at SOLRELIOWcfService::UpdateAutoStopStatus ", ex);
            }
        }

        /// <summary>
        /// Passes the one-time-read flag to the data source, handling unknown IDs and missing data
        /// sources the same way as UpdateAutoStopStatus.
        /// </summary>
        public void UpdateOneTimeReadStatus(string connectionID, bool isOneTimeReadCompleted)
        {
            try
            {
                IDataSourceConnector dataSrcConnector = GetDataSourceConnector(connectionID);

                if (dataSrcConnector != null)
                {
                    if (dataSrcConnector.DataSource != null)
                    {
                        dataSrcConnector.DataSource.UpdateOneTimeReadStatus(isOneTimeReadCompleted);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occurred at SOLRELIOWcfService::UpdateAutoStopStatus ", ex);
            }
        }
        /// <summary>
        /// Starts device discovery on a new thread. Returns Bad when the finder for this port is
        /// already searching.
        /// </summary>
        public WcfStatusCode Poll(string connectionString, out string pollingID)
        {
            StatusCode result = StatusCode.Bad;
            // The empty GUID string is what the caller gets when no finder is stored or found for
            // this request.
            pollingID = Guid.Empty.ToString();
            try
            {
                // Reuses the finder already registered for this port, or creates and initializes
                // one.
                pollingID = GetDeviceFinderID(connectionString);
                var deviceFinder = GetDeviceFinder(pollingID);
                if (deviceFinder == null)
                {
                    // A new finder is built and initialized from the parsed connection string. It
                    // is stored only further down, once its search has started.
                    deviceFinder = ChannelFactory.GetDeviceFinder(NamedProperties.Split(connectionString));
                    deviceFinder.Initialize(NamedProperties.Split(connectionString));
                }
                // The latest connection string replaces the finder's properties even when the
                // finder is reused.
                deviceFinder.ConnectionProperties = NamedProperties.Split(connectionString);
                // A second Poll for a finder that is still searching gets Bad and starts no
                // thread.
                if (!deviceFinder.IsInProgress())
                {
                    // A dedicated thread runs Find so the call returns before discovery ends,
                    // except on the Bluetooth links below.
                    var t = new Thread(new ParameterizedThreadStart(RunPoll));
                    // A thread created this way is a foreground thread by default, so a running
                    // search keeps the process alive until Find returns.
                    t.Start(deviceFinder);
                    result = StatusCode.Good;
                }
                else
                {
                    result = StatusCode.Bad;
                }
                if (deviceFinder != null)
                {
                    // For these three Bluetooth types the call blocks until discovery finishes.
                    // The 500 ms wait comes first, and the loop then checks IsInProgress every 200
                    // ms. The loop has no upper bound.
                    if (connectionString.Contains("solrelio.modbus.serial.bluetooth") || connectionString.Contains("solrelio.xters232.serial.bluetooth") || connectionString.Contains("solrelio.rtsacp.serial.bluetooth"))
                    {
                        // The wait also runs when the result is Bad, so a Bluetooth Poll that
                        // finds a search already running waits for that search to end.
                        System.Threading.Thread.Sleep(500);
                        while (deviceFinder.IsInProgress())
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                // Only a new finder whose search started is stored. A reused finder keeps its
                // existing polling ID.
                if (pollingID == Guid.Empty.ToString() && StatusCode.IsGood(result))
                {
                    // Storing happens after the thread starts and, for Bluetooth links, after
                    // discovery ends. Until then GetDeviceFinderID cannot return this finder.
                    pollingID = Guid.NewGuid().ToString();
                    lock (_DeviceFinders)
                        _DeviceFinders.Add(pollingID, deviceFinder);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::Poll " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);
        }
        /// <summary>
        /// Same flow as Poll, but the worker thread runs Reset. There is no Bluetooth wait, and the
        /// polling ID is not returned.
        /// </summary>
        public WcfStatusCode Reset(string connectionString)
        {
            StatusCode result = StatusCode.Bad;
            // The ID stays local, so a client reaches a finder stored here only through a later
            // Poll or GetPolledDeviceList with the same connection string.
            string pollingID = Guid.Empty.ToString();
            try
            {
                pollingID = GetDeviceFinderID(connectionString);
                var deviceFinder = GetDeviceFinder(pollingID);
                if (deviceFinder == null)
                {
                    deviceFinder = ChannelFactory.GetDeviceFinder(NamedProperties.Split(connectionString));
                    deviceFinder.Initialize(NamedProperties.Split(connectionString));
                }
                // As in Poll, the latest connection string replaces the finder's properties, and
                // later GetDeviceFinderID matches read these properties.
                deviceFinder.ConnectionProperties = NamedProperties.Split(connectionString);
                if (!deviceFinder.IsInProgress())
                {
                    // RunReset runs on the new thread and calls the finder's Reset in place of
                    // Find.
                    var t = new Thread(new ParameterizedThreadStart(RunReset));
                    t.Start(deviceFinder);
                    result = StatusCode.Good;
                }
                else
                {
                    result = StatusCode.Bad;
                }

                // A new finder whose reset started is stored under a fresh GUID, just as Poll
                // stores one.
                if (pollingID == Guid.Empty.ToString() && StatusCode.IsGood(result))
                {
                    pollingID = Guid.NewGuid().ToString();
                    lock (_DeviceFinders)
                        _DeviceFinders.Add(pollingID, deviceFinder);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::Poll " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);
        }
        /// <summary>
        /// Finds a registered finder for the same link. The branches are tested in order, and the
        /// first finder that matches wins. Returns the empty GUID string when none matches.
        /// </summary>
        private string GetDeviceFinderID(string connectionString)
        {
            string result = Guid.Empty.ToString();
            // A null parse result returns the empty GUID string at once.
            var namedProperties = NamedProperties.Split(connectionString);
            if (namedProperties == null)
                return result;
            lock (_DeviceFinders)
            {
                foreach (var deviceFinder in _DeviceFinders.Values)
                {
                    // Finders with no properties, or with no connection type entry, are skipped.
                    if (deviceFinder.ConnectionProperties != null && deviceFinder.ConnectionProperties.ContainsKey(Constants.CONNECTIONTYPE))
                    {
                        // HART modem and RS-485 multiplexer finders match on the same connection type
                        // and the same port.
                        if (deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == "solrelio.hart.serial.bel202" && deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == namedProperties[Constants.CONNECTIONTYPE] && GetPort(deviceFinder.ConnectionProperties) == GetPort(namedProperties))
                        {
                            result = _DeviceFinders.FirstOrDefault(x => x.Value == deviceFinder).Key;
                            break;
                        }
                        else if (deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == "solrelio.multiplexer.rs485" && deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == namedProperties[Constants.CONNECTIONTYPE] && GetPort(deviceFinder.ConnectionProperties) == GetPort(namedProperties))
                        {
                            result = _DeviceFinders.FirstOrDefault(x => x.Value == deviceFinder).Key;
                            break;
                        }
                        else if (deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == "solrelio.modbus.serial.bluetooth")
                        {
                            if (namedProperties.ContainsKey("BT_DEST_DEVICE_NAME") && !string.IsNullOrEmpty(namedProperties["BT_DEST_DEVICE_NAME"]))
                            {
                                if (deviceFinder.ConnectionProperties["OVER_BLUETOOTH"] == namedProperties["OVER_BLUETOOTH"])
                                {
                                    if (GetPort(deviceFinder.ConnectionProperties) == GetPort(namedProperties))
                                    {
                                        result = _DeviceFinders.FirstOrDefault(x => x.Value == deviceFinder).Key;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == "solrelio.xters232.serial.bluetooth" || deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == "solrelio.rtsacp.serial.bluetooth")
                        {
                            if (namedProperties.ContainsKey("BT_DEST_DEVICE_NAME") && !string.IsNullOrEmpty(namedProperties["BT_DEST_DEVICE_NAME"]))
                            {
                                if (deviceFinder.ConnectionProperties.ContainsKey("BT_DEST_DEVICE_NAME") && !string.IsNullOrEmpty(deviceFinder.ConnectionProperties["BT_DEST_DEVICE_NAME"]))
                                {
                                    if (deviceFinder.ConnectionProperties["BT_DEST_DEVICE_NAME"].Equals(namedProperties["BT_DEST_DEVICE_NAME"]) && GetPort(deviceFinder.ConnectionProperties) == GetPort(namedProperties))
                                    {
                                        result = _DeviceFinders.FirstOrDefault(x => x.Value == deviceFinder).Key;
                                        break;
                                    }
                                }
                            }
                        }
                        else if (deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] != "solrelio.hart.serial.bel202" &&
                                   deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == namedProperties[Constants.CONNECTIONTYPE])
                        {
                            if (GetPort(deviceFinder.ConnectionProperties) == GetPort(namedProperties))
                            {
                                result = _DeviceFinders.FirstOrDefault(x => x.Value == deviceFinder).Key;
                                break;
                            }
                        }
                        else if (deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] != "solrelio.velledex.ff" &&
                                  deviceFinder.ConnectionProperties[Constants.CONNECTIONTYPE] == namedProperties[Constants.CONNECTIONTYPE] &&
                                  GetPort(deviceFinder.ConnectionProperties) == GetPort(namedProperties))
                        {
                            result = _DeviceFinders.FirstOrDefault(x => x.Value == deviceFinder).Key;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Stops the finder's search. The finder stays registered under its polling ID.
        /// </summary>
        public void Stop(string pollingID)
        {
            try
            {
                IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);

                if (deviceFinder != null)
                {
                    deviceFinder.Stop();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::Stop " + ex.Message);
            }
        }

        /// <summary>
        /// False for an unknown ID. The try covers only the lookup, so an exception from
        /// IsInProgress reaches the caller.
        /// </summary>
        public bool IsPollingInProgress(string pollingID)
        {
            IDeviceFinder deviceFinder = null;
            try
            {
                deviceFinder = GetDeviceFinder(pollingID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Exception occurred at SOLRELIOWcfService::IsPollingInProgress " + ex.Message);
            }
            return deviceFinder != null ? deviceFinder.IsInProgress() : false;
        }

        /// <summary>
        /// Empty string for an unknown ID or a failure, otherwise whatever the finder reports as
        /// its current device.
        /// </summary>
        public string GetCurrentPollDevice(string pollingID)
        {
            string currentPollDevice = string.Empty;

            try
            {
                IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);

                if (deviceFinder != null)
                {
                    currentPollDevice = deviceFinder.GetCurrentPollDevice();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetCurrentPollDevice " + ex.Message);
            }
            return currentPollDevice;
        }

        /// <summary>
        /// 0 for an unknown ID or a failure, which the caller cannot tell apart from a finder that
        /// reports 0.
        /// </summary>
        public int GetCurrentPollAddress(string pollingID)
        {
            int currentPollAddress = 0;

            try
            {
                IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);

                if (deviceFinder != null)
                {
                    currentPollAddress = deviceFinder.GetCurrentPollAddress();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetCurrentPollAddress " + ex.Message);
            }
            return currentPollAddress;
        }

        /// <summary>
        /// An empty polling ID gathers devices from every finder. Otherwise only the named finder
        /// is used, and an unknown ID gives an empty list.
        /// </summary>
        public List<string> GetDeviceList(string pollingID = "")
        {
            List<string> deviceIdentitys = new List<string>();

            try
            {
                // A null polling ID makes Equals throw, and the catch then returns an empty list.
                if (pollingID.Equals(string.Empty))
                {
                    lock (_DeviceFinders)
                    {
                        // Finders are read under their lock, so Poll and Reset cannot add a finder
                        // partway through the loop.
                        foreach (IDeviceFinder deviceFinder in _DeviceFinders.Values)
                        {
                            if (deviceFinder != null)
                            {
                                foreach (DeviceIdentity deviceIdentity in deviceFinder.GetDeviceList())
                                {
                                    // Each identity is sent as its ToString text. A device found
                                    // by two finders appears twice.
                                    deviceIdentitys.Add(deviceIdentity.ToString());
                                }
                            }
                        }
                    }
                }
                else
                {
                    IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);

                    if (deviceFinder != null)
                    {
                        DeviceIdentifierList devices = deviceFinder.GetDeviceList();
                        if (devices != null)
                        {
                            foreach (DeviceIdentity deviceIdentity in devices)
                            {
                                deviceIdentitys.Add(deviceIdentity.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetDeviceList " + ex.Message);
            }

            // On an exception, the entries gathered before it are still returned.
            return deviceIdentitys;
        }

        /// <summary>
        /// Same contract as GetConnectionErrors, but for finders: null for an unknown polling ID,
        /// and an empty collection when reading the errors throws.
        /// </summary>
        public WcfDiagnosticInfoCollection GetPollingErrors(string pollingID)
        {
            WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection = null;
            try
            {
                IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);
                if (deviceFinder != null)
                    wcfDiagnosticInfoCollection = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(deviceFinder.GetErrors());
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetPollingErrors " + ex.Message);
                wcfDiagnosticInfoCollection = new WcfDiagnosticInfoCollection();
            }
            return wcfDiagnosticInfoCollection;
        }
        /// <summary>
        /// An empty string lists every finder's devices. A string matching no finder gives an empty
        /// list, and an exception gives null.
        /// </summary>
        public List<string> GetPolledDeviceList(string connectionString = "")
        {
            List<string> devices = null;
            try
            {
                if (connectionString.Equals(string.Empty))
                    devices = GetDeviceList();
                else
                {
                    // The string is matched to a finder by the same rules Poll uses, so it must
                    // describe the same link as the Poll that created the finder.
                    string pollingID = GetDeviceFinderID(connectionString);
                    if (pollingID == Guid.Empty.ToString())
                    { devices = new List<string>(); }
                    else
                    { devices = GetDeviceList(pollingID); }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occurred at SOLRELIOWcfService::GetPolledDeviceList " + ex.Message);
            }
            return devices;
        }
        /// <summary>
        /// Asks every finder to drop devices on this port. The Good result from RemoveDeviceTags is
        /// not passed on.
        /// </summary>
        public void RemoveDevices(string port)
        {
            RemoveDeviceTags(port);
        }

        public void UpdateDeviceTag(string port, object value)
        {

        }
        /// <summary>
        /// 0 for an unknown ID or a failure, otherwise the finder's count.
        /// </summary>
        public int GetMuxCount(string pollingID)
        {
            int count = 0;
            try
            {
                IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);
                if (deviceFinder != null)
                {
                    count = deviceFinder.GetMuxCount();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Occured at SOLRELIOWcfService::GetMuxCount" + ex.Message);
            }
            return count;
        }

        /// <summary>
        /// Forwards the progress flag to the finder. Unknown IDs are ignored.
        /// </summary>
        public void UpdateProgress(string pollingID, bool progress)
        {
            try
            {
                IDeviceFinder deviceFinder = GetDeviceFinder(pollingID);

                if (deviceFinder != null)
                {
                    deviceFinder.UpdateProgress(progress);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Occured at SOLRELIOWcfService::UpdateProgress " + ex.Message);
            }
        }

        /// <summary>
        /// Returns 1 when no data source exists for the ID or the read throws.
        /// </summary>
        public int GetCommunicationStatus(string connectionID)
        {
            int commStatus = 1;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                commStatus = dataSrc == null ? 1 : dataSrc.GetCommunicationStatus();
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception occurred at SOLRELIOWcfService::GetCommunicationStatus " + ex.Message);
            }
            return commStatus;
        }

        /// <summary>
        /// Stores the given status on the data source. An unknown ID is ignored.
        /// </summary>
        public void SetCommunicationStatus(string connectionID, int status)
        {
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);

                if (dataSrc != null)
                {
                    dataSrc.SetCommunicationStatus(status);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception Occured at SOLRELIOWcfService::SetCommunicationStatus " + ex.Message);
            }
        }

        /// <summary>
        /// Cancels the channel requests that belong to the given session GUID. Nothing happens when
        /// the connection is unknown or its data source has no channel.
        /// </summary>
        public void CancelChannelRequests(string connectionID, Guid sessionID)
        {
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc != null && dataSrc.Channel != null)
                {
                    dataSrc.Channel.CancelRequests(sessionID);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                           "Exception occurred at SOLRELIOWcfService::GetCommunicationStatus " + ex.Message);
            }
        }

        /// <summary>
        /// The read overloads share one pattern. An unknown connection gives Bad with the outputs
        /// left null. A null status from the data source becomes Bad, and results are copied to the
        /// WCF types.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext wcfContext, WcfObjectItemCollection wcfObjectItemsToRead, out WcfItemValueResultCollection wcfResultValues, out WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection)
        {
            wcfResultValues = null;
            wcfDiagnosticInfoCollection = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                // The null checks come before any conversion, so unknown connections and null item
                // sets return without touching the data source.
                if (dataSrc == null || wcfObjectItemsToRead == null)
                {
                    return WcfStatusCode.Bad;
                }
                // The contract objects are converted to internal types before the call, and the
                // results are converted back afterward.
                ObjectItemCollection objectItemCollection = wcfObjectItemsToRead.CloneToObjectItemCollection();
                ItemValueResultCollection resultValues = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Read(operationContext, objectItemCollection, out resultValues, out diagnosticInfoCollection);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                // If a conversion here throws, the catch returns the status the data source
                // already gave while the outputs stay null. Example: a Good read whose result
                // conversion throws returns Good with null results.
                wcfResultValues = WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(resultValues);
                wcfDiagnosticInfoCollection = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnosticInfoCollection);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ReadItemCollection " + ex.Message);
            }
            // Only the numeric code is carried into the returned status.
            return new WcfStatusCode(result.Code);
        }
        /// <summary>
        /// addressToRead is passed through to the data source.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext wcfContext, WcfItemCollection wcfItemsToRead, out WcfItemValueResultCollection wcfResultValues, out WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection, int addressToRead)
        {
            wcfResultValues = null;
            wcfDiagnosticInfoCollection = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null || wcfItemsToRead == null)
                {
                    return WcfStatusCode.Bad;
                }
                ItemCollection itemCollection = wcfItemsToRead.CloneToItemCollection();
                ItemValueResultCollection resultValues = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                var operationContext = wcfContext.CloneToOperationContext();
                // addressToRead goes to the data source unchanged, and this layer does not check
                // its range.
                result = dataSrc.Read(operationContext, itemCollection, out resultValues, out diagnosticInfoCollection, addressToRead);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResultValues = WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(resultValues);
                wcfDiagnosticInfoCollection = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnosticInfoCollection);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ReadItemCollection " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }
        /// <summary>
        /// Same flow as the object-item overload, for plain item collections.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext wcfContext, WcfItemCollection wcfItemsToRead, out WcfItemValueResultCollection wcfResultValues, out WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection)
        {
            wcfResultValues = null;
            wcfDiagnosticInfoCollection = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null || wcfItemsToRead == null)
                {
                    return WcfStatusCode.Bad;
                }
                ItemCollection itemCollection = wcfItemsToRead.CloneToItemCollection();
                ItemValueResultCollection resultValues = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Read(operationContext, itemCollection, out resultValues, out diagnosticInfoCollection);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResultValues = WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(resultValues);
                wcfDiagnosticInfoCollection = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnosticInfoCollection);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ReadItemCollection " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }
        /// <summary>
        /// This overload has no null check on the items, so null items reach CloneToItemCollection
        /// inside the try and end as Bad.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext wcfContext, WcfItemCollection wcfItemsToRead, out WcfItemValueResult[] wcfArrayValues, out WcfDiagnosticInfo[] wcfDiagnosticInfoArray)
        {
            wcfArrayValues = null;
            wcfDiagnosticInfoArray = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.Bad;
                }
                ItemCollection itemCollection = wcfItemsToRead.CloneToItemCollection();
                ItemValueResultCollection resultValues = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Read(operationContext, itemCollection, out resultValues, out diagnosticInfoCollection);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                // Results and diagnostics go back as arrays instead of collections, through the
                // array forms of the conversion helpers.
                wcfArrayValues = WcfItemValueResultCollection.CloneToWcfItemValueResultArray(resultValues);
                wcfDiagnosticInfoArray = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(diagnosticInfoCollection);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ReadItemArray " + ex.Message);
            }
            // This overload returns through CloneToWcfStatusCode instead of building the status
            // from its code.
            return WcfStatusCode.CloneToWcfStatusCode(result);
        }

        /// <summary>
        /// One item in, one result and one diagnostic out.
        /// </summary>
        public WcfStatusCode Read(string connectionID, WcfOperationContext wcfContext, WcfItem wcfItemToRead, out WcfItemValueResult wcfResultValue, out WcfDiagnosticInfo wcfDiagnosticInfo)
        {
            wcfResultValue = null;
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    // An unknown connection returns Bad and leaves both outputs null.
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                Item item = wcfItemToRead.CloneToItem();
                ItemValueResult resultValue = null;
                DiagnosticInfo diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Read(operationContext, item, out resultValue, out diagnosticInfo);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                // The returned diagnostic always carries the final status, even when the data
                // source gave none.
                if (diagnosticInfo == null)
                {
                    diagnosticInfo = new DiagnosticInfo();
                }
                diagnosticInfo.StatusCode = result;
                wcfResultValue = WcfItemValueResult.CloneToWcfItemValueResult(resultValue);
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::while reading item " + wcfItemToRead.Name + " : " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }

        /// <summary>
        /// Writes object items with the same flow and null handling as the matching Read overload.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext wcfContext, WcfObjectItemCollection wcfObjectItemsToRead, out WcfItemValueResultCollection wcfResultValues, out WcfDiagnosticInfoCollection wcfDiagnosticInfoCollection)
        {
            wcfResultValues = null;
            wcfDiagnosticInfoCollection = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null || wcfObjectItemsToRead == null)
                {
                    return WcfStatusCode.Bad;
                }
                ObjectItemCollection objectItemCollection = wcfObjectItemsToRead.CloneToObjectItemCollection();
                ItemValueResultCollection resultValues = null;
                DiagnosticInfoCollection diagnosticInfoCollection = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Write(operationContext, objectItemCollection, out resultValues, out diagnosticInfoCollection);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResultValues = WcfItemValueResultCollection.CloneToWcfItemValueResultCollection(resultValues);
                wcfDiagnosticInfoCollection = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnosticInfoCollection);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ReadItemCollection " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }
        public WcfStatusCode Write(string connectionID, WcfOperationContext wcfContext, WcfItemValueCollection wcfItemsToWrite,
            ref WcfItemResult[] wcfResults, ref WcfDiagnosticInfo[] wcfDiagnosticInfos)
        {
            StatusCode result = StatusCode.Bad;
            try
            {
                // An unknown connection returns Bad and leaves the ref arrays as the caller passed
                // them.
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                ItemValueCollection itemCollection = wcfItemsToWrite.CloneToItemValueCollection();
                ItemResult[] itemResults = WcfItemResultCollection.CloneToItemResultArray(wcfResults);
                // The ref arrays are copied to the internal types, updated by the data source and
                // copied back. The caller sees the updated contents.
                DiagnosticInfo[] diagnosticInfos = new WcfDiagnosticInfoCollection(wcfDiagnosticInfos).CloneToDiagnosticInfoCollection().ToArray();
                var operationContext = wcfContext.CloneToOperationContext();
                // The data source may change the arrays' contents or replace them, and the
                // converted copies below carry either change back.
                result = dataSrc.Write(operationContext, itemCollection, ref itemResults, ref diagnosticInfos);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResults = WcfItemResultCollection.CloneToWcfItemResultArray(itemResults);
                // The diagnostics go back through a DiagnosticInfoCollection wrapper, because the
                // conversion helper takes that type.
                wcfDiagnosticInfos = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItemArray " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }
        /// <summary>
        /// Same as the overload above, with addressToWrite passed through to the data source.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext wcfContext, WcfItemValueCollection wcfItemsToWrite,
                                        ref WcfItemResult[] wcfResults, ref WcfDiagnosticInfo[] wcfDiagnosticInfos, int addressToWrite)
        {
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                ItemValueCollection itemCollection = wcfItemsToWrite.CloneToItemValueCollection();
                ItemResult[] itemResults = WcfItemResultCollection.CloneToItemResultArray(wcfResults);
                DiagnosticInfo[] diagnosticInfos = new WcfDiagnosticInfoCollection(wcfDiagnosticInfos).CloneToDiagnosticInfoCollection().ToArray();
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Write(operationContext, itemCollection, ref itemResults, ref diagnosticInfos, addressToWrite);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResults = WcfItemResultCollection.CloneToWcfItemResultArray(itemResults);
                wcfDiagnosticInfos = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItemArray " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }

        /// <summary>
        /// Returns the raw reply bytes when the write result holds a byte array. Any other result
        /// type gives null.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext wcfContext, WcfItemValue wcfItemToWrite,
            out byte[] DataByteArray, out WcfDiagnosticInfo wcfDiagnosticInfo)
        {
            DataByteArray = null;
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                ItemValue item = wcfItemToWrite.CloneToItemValue();
                ItemResult resultValue = null;
                DiagnosticInfo diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                // Only the diagnostic and the byte array go back. The ItemResult itself is not
                // returned to the client.
                result = dataSrc.Write(operationContext, item, out resultValue, out diagnosticInfo);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                // resultValue is dereferenced here, so a data source that returns no result ends
                // in the catch with the status it already returned.
                if (resultValue.Result != null)
                {
                    DataByteArray = resultValue.Result as byte[];
                }
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItemArray " + ex.Message);
            }
            return new WcfStatusCode(result.Code);

        }
        /// <summary>
        /// wcfResults is passed by ref straight to the data source with no copy.
        /// </summary>
        public WcfStatusCode WriteFC100(string connectionID, WcfOperationContext wcfContext, int RequestMsgId, int ProgramType,
                                         ref FWDResponseResult wcfResults, ref WcfDiagnosticInfo[] wcfDiagnosticInfos)
        {
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                // Diagnostics are converted in, passed by ref and converted back, while the result
                // object is not converted in either direction.
                DiagnosticInfo[] diagnosticInfos = new WcfDiagnosticInfoCollection(wcfDiagnosticInfos).CloneToDiagnosticInfoCollection().ToArray();
                var operationContext = wcfContext.CloneToOperationContext();
                // RequestMsgId and ProgramType go straight to the data source.
                result = dataSrc.WriteFC100(operationContext, RequestMsgId, ProgramType, ref wcfResults, ref diagnosticInfos);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfDiagnosticInfos = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItemArray " + ex.Message);
            }
            return new WcfStatusCode(result.Code);

        }

        /// <summary>
        /// Writes one firmware load block. nextAddress, dummyOperation and IsApplicationupgrade are
        /// passed through unchanged.
        /// </summary>
        public WcfStatusCode WriteFC100Upgrade(string connectionID, WcfOperationContext wcfContext, int RequestMsgId, byte[] loadBlock, int nextAddress, bool dummyOperation, bool IsApplicationupgrade,
                                                ref FWDResponseResult wcfResults, ref WcfDiagnosticInfo[] wcfDiagnosticInfos)
        {
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                DiagnosticInfo[] diagnosticInfos = new WcfDiagnosticInfoCollection(wcfDiagnosticInfos).CloneToDiagnosticInfoCollection().ToArray();
                var operationContext = wcfContext.CloneToOperationContext();
                // The firmware block, the next address and both flags go to the data source
                // unchanged. The result object is shared by ref, as in WriteFC100.
                result = dataSrc.WriteFC100Upgrade(operationContext, RequestMsgId, loadBlock, nextAddress, dummyOperation, IsApplicationupgrade, ref wcfResults, ref diagnosticInfos);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfDiagnosticInfos = WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoArray(new DiagnosticInfoCollection(diagnosticInfos));
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItemArray " + ex.Message);
            }
            return new WcfStatusCode(result.Code);
        }
        /// <summary>
        /// Single item write. Unlike the byte-array overload, the ItemResult is converted back to
        /// the client.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext wcfContext, WcfItemValue wcfItemToWrite,
            out WcfItemResult wcfResult, out WcfDiagnosticInfo wcfDiagnosticInfo)
        {
            wcfResult = null;
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    // An unknown connection returns Bad, with both outputs null.
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                ItemValue item = wcfItemToWrite.CloneToItemValue();
                ItemResult resultValue = null;
                DiagnosticInfo diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Write(operationContext, item, out resultValue, out diagnosticInfo);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResult = WcfItemResult.CloneToWcfItemResult(resultValue);
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItem " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);

        }

        /// <summary>
        /// Same as the single item write, with addressToWrite passed to the data source.
        /// </summary>
        public WcfStatusCode Write(string connectionID, WcfOperationContext wcfContext, WcfItemValue wcfItemToWrite,
                    out WcfItemResult wcfResult, out WcfDiagnosticInfo wcfDiagnosticInfo, int addressToWrite)
        {
            wcfResult = null;
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                ItemValue item = wcfItemToWrite.CloneToItemValue();
                ItemResult resultValue = null;
                DiagnosticInfo diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.Write(operationContext, item, out resultValue, out diagnosticInfo, addressToWrite);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfResult = WcfItemResult.CloneToWcfItemResult(resultValue);
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItem " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);

        }
        /// <summary>
        /// Same as the array form of WriteFC100, but with one diagnostic as an out parameter.
        /// </summary>
        public WcfStatusCode WriteFC100(string connectionID, WcfOperationContext wcfContext, int RequestMsgId, int ProgramType,
                                          ref FWDResponseResult wcfResult, out WcfDiagnosticInfo wcfDiagnosticInfo)
        {
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                DiagnosticInfo diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.WriteFC100(operationContext, RequestMsgId, ProgramType, ref wcfResult, out diagnosticInfo);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItem " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);

        }

        /// <summary>
        /// The out-diagnostic form of WriteFC100Upgrade. The other arguments are passed through
        /// unchanged.
        /// </summary>
        public WcfStatusCode WriteFC100Upgrade(string connectionID, WcfOperationContext wcfContext, int RequestMsgId, byte[] loadBlock, int nextAddress,
                                            bool dummyOperation, bool IsApplicationupgrade, ref FWDResponseResult wcfResult, out WcfDiagnosticInfo wcfDiagnosticInfo)
        {
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                DiagnosticInfo diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                result = dataSrc.WriteFC100Upgrade(operationContext, RequestMsgId, loadBlock, nextAddress, dummyOperation, IsApplicationupgrade,
                                                     ref wcfResult, out diagnosticInfo);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(diagnosticInfo);

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItem " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);
        }

        /// <summary>
        /// Firmware download register write. numOfReg is a byte, so at most 255 registers go in one
        /// call.
        /// </summary>
        public WcfStatusCode WriteFWDownloadItems(string connectionID, WcfOperationContext wcfContext, byte slaveAddress, short startReg,
           byte numOfReg, int[] regData, out WcfDiagnosticInfoCollection wcfDiagnosticInfo)
        {
            wcfDiagnosticInfo = null;
            StatusCode result = StatusCode.Bad;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfStatusCode.CloneToWcfStatusCode(result);
                }
                DiagnosticInfoCollection diagnosticInfo = null;
                var operationContext = wcfContext.CloneToOperationContext();
                // The slave address, start register, count and register values are passed as
                // given. This layer does not compare the count with the length of regData.
                result = dataSrc.WriteFWDownloadItems(operationContext, slaveAddress, startReg, numOfReg, regData, out diagnosticInfo);
                if (result == null)
                {
                    result = StatusCode.Bad;
                }

                // If this conversion throws, the status from the data source is still returned and
                // the diagnostics output stays null.
                wcfDiagnosticInfo = (WcfDiagnosticInfoCollection)WcfDiagnosticInfoCollection.CloneToWcfDiagnosticInfoCollection(diagnosticInfo).ToArray();

            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::WriteItem " + ex.Message);
            }
            return WcfStatusCode.CloneToWcfStatusCode(result);
        }

        /// <summary>
        /// Unlike DisconnectClient, this does not detach the event handlers, and it removes the
        /// entry by the ID given rather than the connector's own ID.
        /// </summary>
        public void DisconnectDevice(string connectionID)
        {
            try
            {
                IDataSourceConnector dataSrcConnector = GetDataSourceConnector(connectionID);
                // The user's callback session and the device finders are left untouched, unlike in
                // DisconnectClient.
                if (dataSrcConnector != null)
                {
                    // Stop runs before the data source is disconnected, the same order that
                    // DisconnectClient uses.
                    dataSrcConnector.Stop();
                    if (dataSrcConnector.DataSource != null && dataSrcConnector.Identity != null)
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                $"{nameof(DisconnectDevice)} :: Disconnecting the DataSource for Tag {dataSrcConnector.Identity.DeviceTag} ");
                        dataSrcConnector.DataSource.Disconnect();
                    }
                    if (!string.IsNullOrEmpty(dataSrcConnector.ConnectionID))
                    {
                        lock (_DeviceConnectors)
                            _DeviceConnectors.Remove(connectionID);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    $"{nameof(DisconnectDevice)} :: Exception occurred at SOLRELIOWcfService " + ex.Message);
            }
        }

        /// <summary>
        /// Returns Bad when the connection is unknown or the task throws.
        /// </summary>
        public WcfDiagnosticInfo ExecuteTask(string connectionID, string taskName)
        {
            var di = new DiagnosticInfo
            {
                StatusCode = StatusCode.Bad
            };

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(di);
                }
                // The data source's diagnostic replaces the Bad default, so its status and details
                // go to the client as returned.
                var result = dataSrc.ExecuteTask(taskName);
                di = result;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ExecuteTask " + ex.Message);

            }
            return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(di);
        }
        /// <summary>
        /// Runs a task with an export file path through the data source, with the same Bad default
        /// as ExecuteTask.
        /// </summary>
        public WcfDiagnosticInfo TaskExecute(string connectionID, string taskName, string exportFile)
        {
            var di = new DiagnosticInfo
            {
                StatusCode = StatusCode.Bad
            };

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(di);
                }
                var result = dataSrc.ExecuteTask(taskName, exportFile);
                di = result;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ExecuteTask " + ex.Message);

            }
            return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(di);
        }

        /// <summary>
        /// A variant that passes IsExtractDeviceInfo to the data source's task. Unknown connections
        /// and failures give Bad.
        /// </summary>
        public WcfDiagnosticInfo ExecuteTask(string connectionID, string taskName, bool IsExtractDeviceInfo)
        {
            var di = new DiagnosticInfo
            {
                StatusCode = StatusCode.Bad
            };

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(di);
                }
                var result = dataSrc.ExecuteTask(taskName, IsExtractDeviceInfo);
                di = result;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::ExecuteTask " + ex.Message);

            }
            return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(di);
        }

        /// <summary>
        /// Lets the data source interpret raw bytes as the named data type. Null for an unknown
        /// connection or a failure.
        /// </summary>
        public object GetRegisterValue(string connectionID, byte[] dataArray, string dataType)
        {
            object result = null;

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return result;
                }
                result = dataSrc.GetRegisterValue(dataArray, dataType);


            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetData " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Reads task result in the form of byte[].
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public object GetData(string connectionID, string taskID)
        {
            object data = null;

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return data;
                }
                // Null when the connection is unknown or the data source call throws.
                data = dataSrc.GetData(taskID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetData " + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Reads task result in the form of byte[].
        /// </summary>
        /// <param name="taskID"></param>
        /// <param name="startingIndex"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public object GetData(string connectionID, string taskID, int startingIndex, int length)
        {
            object data = null;

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return data;
                }
                // startingIndex and length are passed unchanged, and this layer checks neither of
                // them.
                data = dataSrc.GetData(taskID, startingIndex, length);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetData " + ex.Message);
            }
            return data;
        }

        /// <summary>
        /// Reads legth of task result in the form of byte[].
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public int GetDataLength(string connectionID, string taskID)
        {
            int length = 0;

            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return length;
                }

                // 0 for an unknown connection or a failure.
                length = dataSrc.GetDataLength(taskID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetData " + ex.Message);
            }
            return length;
        }

        /// <summary>
        /// Gets the status of the task.
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public WcfSOLRELIOTaskStatus GetTaskStatus(string connectionID, string taskID)
        {
            // An unknown connection reports NotStarted.
            SOLRELIOTaskStatus taskStatus = SOLRELIOTaskStatus.NotStarted;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return WcfSOLRELIOTaskStatus.NotStarted;
                }
                // A failing data source call also leaves NotStarted, which is then converted
                // through WcfStatus.
                taskStatus = dataSrc.GetTaskStatus(taskID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetTaskStatus " + ex.Message);
            }
            return WcfStatus.WcfSOLRELIOTaskStatus(taskStatus);
        }

        /// <summary>
        /// Null for an unknown connection or a failure, otherwise the data source's task converted
        /// to the contract type.
        /// </summary>
        public WcfSOLRELIOTask GetTask(string connectionID, string taskID)
        {

            WcfSOLRELIOTask wcfSolrelioTask = null;
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return wcfSolrelioTask;
                }
                else
                {
                    wcfSolrelioTask = WcfSOLRELIOTask.CloneToWcfSOLRELIOTask(dataSrc.GetTask(taskID));
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetTask " + ex.Message);
            }
            return wcfSolrelioTask;
        }

        /// <summary>
        /// Stops the task.
        /// </summary>
        /// <param name="taskID"></param>
        public bool StopTask(string connectionID, string taskID)
        {
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    // False for an unknown connection. A failure also ends in false, after
                    // logging.
                    return false;
                }
                return dataSrc.StopTask(taskID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::StopTask " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Closes the task.
        /// </summary>
        /// <param name="taskID"></param>
        public bool CloseTask(string connectionID, string taskID)
        {
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc == null)
                {
                    return false;
                }
                return dataSrc.CloseTask(taskID);
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::CloseTask " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Starts the data source's polling for the named widget. False for an unknown connection
        /// or a failure.
        /// </summary>
        public bool StartPolling(string connectionID, string widgetName)
        {
            bool result = false;


            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);
                if (dataSrc != null)
                {
                    result = dataSrc.StartPolling(widgetName);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::StartPolling " + ex.Message);
            }
            return result;
        }


        /// <summary>
        /// Stops polling on the data source. The connector stays registered, so polling can start
        /// again with the same ID.
        /// </summary>
        public void StopPolling(string connectionID)
        {
            try
            {
                IDataSource dataSrc = GetDataSource(connectionID);

                if (dataSrc != null)
                {
                    dataSrc.StopPolling();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::StopPolling " + ex.Message);
            }
        }

        /// <summary>
        /// Reads settings through the shared preference model. Null when that read throws.
        /// </summary>
        public Preference GetPreference()
        {
            Preference preference = null;

            try
            {
                preference = _PreferenceSetting.GetPreferenceSetting();
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::GetPreference " + ex.Message);
            }

            return preference;
        }

        /// <summary>
        /// Null when saving throws, otherwise the model's result converted to the contract type.
        /// </summary>
        public WcfDiagnosticInfo SavePreference(Preference prefernce)
        {
            WcfDiagnosticInfo diagnosticInfo = null;

            try
            {
                diagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SavePreferenceSetting(prefernce));
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Exception occurred at SOLRELIOWcfService::SavePreference " + ex.Message);
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Refuses the change while an open connector uses the old port. After a successful update,
        /// devices found on that port are dropped from every finder.
        /// </summary>
        public WcfDiagnosticInfo SaveModbusCommunicationSetting(ModbusSetting modbusSetting, string oldValue)
        {
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            string comPort = string.Empty;
            // When nothing conflicts, comPort is cleared after the loop, so the setting's own
            // port is the one passed to RemoveDeviceTags.
            lock (_DeviceConnectors)
            {
                // Each connector's port key is compared with oldValue, so for tcp links oldValue
                // must be in the joined address-and-port form to match. Example: oldValue COM3 and
                // a connector on COM3 give Bad, and nothing is saved.
                foreach (IDataSourceConnector dataSrcConnector in _DeviceConnectors.Values)
                {
                    if (dataSrcConnector != null && dataSrcConnector.ConnectionProperties != null)
                    {
                        comPort = GetPort(dataSrcConnector.ConnectionProperties);
                        if (!string.IsNullOrEmpty(oldValue) && comPort == oldValue)
                        {
                            wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Bad };
                            wcfDiagnosticInfo.AdditionalInfo = "res_CommunicationSettingIsInUse";
                            return wcfDiagnosticInfo;
                        }
                    }
                }
            }

            comPort = string.Empty;
            // Saving happens only when no connector uses the old value, and the model's result
            // decides what follows.
            wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveModbusCommunicationSetting(modbusSetting, oldValue));
            // Found devices are removed only when the setting's State is Edit. Other states only
            // save.
            if (wcfDiagnosticInfo != null && WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode) && modbusSetting.State == State.Edit)
            {
                if (string.IsNullOrEmpty(comPort))
                {
                    // Example: a ComPort of COM5 gives COM5. With no ComPort, IPAddress and IPPort
                    // are joined with no separator, the same form that GetPort builds for tcp
                    // links.
                    if (!string.IsNullOrEmpty(modbusSetting.ComPort))
                        comPort = modbusSetting.ComPort;
                    else
                        comPort = !string.IsNullOrEmpty(modbusSetting.ComPort) ? modbusSetting.ComPort : modbusSetting.IPAddress + modbusSetting.IPPort;
                }
                // The Good result of RemoveDeviceTags replaces the save result that goes back to
                // the client.
                wcfDiagnosticInfo = RemoveDeviceTags(comPort);
            }
            return wcfDiagnosticInfo;
        }

        /// <summary>
        /// Same flow as the Modbus save, for the XTERS232 setting. Conflicts are checked against
        /// oldValue.
        /// </summary>
        public WcfDiagnosticInfo SaveXTERS232CommunicationSetting(XTERS232Setting iconRS232Setting, string oldValue)
        {
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            string comPort = string.Empty;
            lock (_DeviceConnectors)
            {
                foreach (IDataSourceConnector dataSrcConnector in _DeviceConnectors.Values)
                {
                    if (dataSrcConnector != null && dataSrcConnector.ConnectionProperties != null)
                    {
                        comPort = GetPort(dataSrcConnector.ConnectionProperties);
                        if (!string.IsNullOrEmpty(oldValue) && comPort == oldValue)
                        {
                            wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Bad };
                            wcfDiagnosticInfo.AdditionalInfo = "res_CommunicationSettingIsInUse";
                            return wcfDiagnosticInfo;
                        }
                    }
                }
            }

            comPort = string.Empty;
            wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveXTERS232CommunicationSetting(iconRS232Setting, oldValue));
            if (wcfDiagnosticInfo != null && WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode) && iconRS232Setting.State == State.Edit)
            {
                if (string.IsNullOrEmpty(comPort))
                {
                    if (!string.IsNullOrEmpty(iconRS232Setting.ComPort))
                        comPort = iconRS232Setting.ComPort;
                }
                // With no ComPort, comPort stays empty, and every finder is asked to remove
                // devices on an empty port.
                wcfDiagnosticInfo = RemoveDeviceTags(comPort);
            }
            return wcfDiagnosticInfo;
        }



        /// <summary>
        /// Same flow as the XTERS232 save, for the RTSACP setting.
        /// </summary>
        public WcfDiagnosticInfo SaveRTSACPCommunicationSetting(RTSACPSetting rtsACPSetting, string oldValue)
        {
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            string comPort = string.Empty;
            lock (_DeviceConnectors)
            {
                foreach (IDataSourceConnector dataSrcConnector in _DeviceConnectors.Values)
                {
                    if (dataSrcConnector != null && dataSrcConnector.ConnectionProperties != null)
                    {
                        comPort = GetPort(dataSrcConnector.ConnectionProperties);
                        if (!string.IsNullOrEmpty(oldValue) && comPort == oldValue)
                        {
                            wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Bad };
                            wcfDiagnosticInfo.AdditionalInfo = "res_CommunicationSettingIsInUse";
                            return wcfDiagnosticInfo;
                        }
                    }
                }
            }

            comPort = string.Empty;
            wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveRTSACPCommunicationSetting(rtsACPSetting, oldValue));
            if (wcfDiagnosticInfo != null && WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode) && rtsACPSetting.State == State.Edit)
            {
                if (string.IsNullOrEmpty(comPort))
                {
                    if (!string.IsNullOrEmpty(rtsACPSetting.ComPort))
                        comPort = rtsACPSetting.ComPort;
                }
                wcfDiagnosticInfo = RemoveDeviceTags(comPort);
            }
            return wcfDiagnosticInfo;
        }

        /// <summary>
        /// The conflict check compares against the new COM port, not an old value.
        /// </summary>
        public WcfDiagnosticInfo SaveHARTModemCommunicationSetting(HartModemSetting hartModemSetting)
        {
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            string comPort = string.Empty;
            string connectionString;
            lock (_DeviceConnectors)
            {
                foreach (var dataSrcConnector in _DeviceConnectors.Values)
                {
                    if (dataSrcConnector != null && dataSrcConnector.ConnectionProperties != null)
                    {
                        comPort = GetPort(dataSrcConnector.ConnectionProperties);
                        // Example: a new ComPort of COM4 while a connector's key is COM4 gives Bad
                        // before anything is saved.
                        if (!string.IsNullOrEmpty(hartModemSetting.ComPort) && comPort == hartModemSetting.ComPort)
                        {
                            wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Bad };
                            wcfDiagnosticInfo.AdditionalInfo = "res_CommunicationSettingIsInUse";
                            return wcfDiagnosticInfo;
                        }
                    }
                }
            }
            // The COM prefix is replaced by "HART", for example "COM4" gives "HART4". That port is
            // then checked against open connectors, case-insensitively.
            connectionString = hartModemSetting.ComPort.Replace(Constants.COM, "HART");
            // RemoveDataSourceConnector removes nothing. It only reports whether a connector holds
            // the port.
            wcfDiagnosticInfo = RemoveDataSourceConnector(connectionString);
            // The setting is saved only when no connector holds the HART port.
            if (WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode))
            {
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveHARTModemCommunicationSetting(hartModemSetting));
                if (wcfDiagnosticInfo != null && WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode) && hartModemSetting.State == State.Edit)
                {
                    // Found devices are removed by the HART form of the port, not by the COM name.
                    wcfDiagnosticInfo = RemoveDeviceTags(connectionString);
                }
            }
            return wcfDiagnosticInfo;
        }

        public WcfDiagnosticInfo SaveHARTMuxCommunicationSetting(HartMuxSetting hartMuxSetting)
        {
            WcfDiagnosticInfo wcfDiagnosticInfo = null;
            string comPort = string.Empty;
            string connectionString;
            lock (_DeviceConnectors)
            {
                foreach (var dataSrcConnector in _DeviceConnectors.Values)
                {
                    if (dataSrcConnector != null && dataSrcConnector.ConnectionProperties != null)
                    {
                        comPort = GetPort(dataSrcConnector.ConnectionProperties);
                        if (!string.IsNullOrEmpty(hartMuxSetting.ComPort) && comPort == hartMuxSetting.ComPort)
                        {
                            wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Bad };
                            wcfDiagnosticInfo.AdditionalInfo = "res_CommunicationSettingIsInUse";
                            return wcfDiagnosticInfo;
                        }
                    }
                }
            }
            // The port is used as given, with no prefix change.
            connectionString = hartMuxSetting.ComPort;
            // The loop above compares exactly, so this check adds a case-insensitive match on
            // PORT. Example: a connector with PORT com5 and a setting of COM5 pass the loop but
            // give Bad here.
            wcfDiagnosticInfo = RemoveDataSourceConnector(connectionString);
            if (WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode))
            {
                wcfDiagnosticInfo = WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveHARTMuxCommunicationSetting(hartMuxSetting));
                if (wcfDiagnosticInfo != null && WcfStatusCode.IsGood(wcfDiagnosticInfo.StatusCode) && hartMuxSetting.State == State.Edit)
                {
                    wcfDiagnosticInfo = RemoveDeviceTags(connectionString);
                }
            }
            return wcfDiagnosticInfo;
        }

        /// <summary>
        /// Saves the fieldbus interface setting with no in-use check and no device removal.
        /// </summary>
        public WcfDiagnosticInfo SaveVelledexFieldbusCommunicationSetting(VelledexFieldbusInterfaceSetting velledexFieldbus)
        {
            return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveVelledexFieldbusCommunicationSetting(velledexFieldbus));
        }
        /// <summary>
        /// Saves the card setting the same way, with no in-use check and no device removal.
        /// </summary>
        public WcfDiagnosticInfo SaveNICardCommunicationSetting(FieldBusNICardSetting niCardsetting)
        {
            return WcfDiagnosticInfo.CloneToWcfDiagnosticInfo(_PreferenceSetting.SaveNICardCommunicationSetting(niCardsetting));
        }

        /// <summary>
        /// Asks every finder to drop devices on this port. The result is always Good, including
        /// when there are no finders.
        /// </summary>
        private WcfDiagnosticInfo RemoveDeviceTags(string comPort)
        {
            var wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Good };
            lock (_DeviceFinders)
            {
                // Keys are walked and each finder is read by key, under the finders lock, so no
                // finder is added during the loop.
                foreach (string key in _DeviceFinders.Keys)
                {
                    IDeviceFinder deviceFinder = _DeviceFinders[key];

                    if (deviceFinder != null)
                    {
                        deviceFinder.RemoveDevices(comPort);
                    }
                    wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Good };
                }
            }
            return wcfDiagnosticInfo;
        }

        /// <summary>
        /// Bad when an open connector's PORT equals the given port, ignoring case. An empty port
        /// never matches.
        /// </summary>
        private WcfDiagnosticInfo RemoveDataSourceConnector(string comPort)
        {
            var wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Good };
            lock (_DeviceConnectors)
            {
                foreach (IDataSourceConnector dataSrcConnector in _DeviceConnectors.Values)
                {
                    // Connectors without a PORT entry never match. Both sides are lowered before
                    // comparing, so COM4 and com4 match.
                    if (dataSrcConnector != null && dataSrcConnector.ConnectionProperties != null
                        && dataSrcConnector.ConnectionProperties.ContainsKey(Constants.PORT) && (!string.IsNullOrEmpty(comPort)
                        && dataSrcConnector.ConnectionProperties[Constants.PORT].ToLower().Equals(comPort.ToLower())))
                    {
                        wcfDiagnosticInfo = new WcfDiagnosticInfo { StatusCode = WcfStatusCode.Bad };
                        wcfDiagnosticInfo.AdditionalInfo = "res_CommunicationSettingIsInUse";
                        return wcfDiagnosticInfo;
                    }
                }
            }
            return wcfDiagnosticInfo;
        }

        #region Callbacks

        /// <summary>
        /// Must be called over a duplex channel, because the callback comes from the current
        /// operation context.
        /// </summary>
        public void RegisterCallback(string userName = "", bool IsDTM = false)
        {
            try
            {
                // A non-DTM user who already has a session, or whose client does not answer as
                // active, is unregistered first so the new channel replaces it. A DTM session is
                // never replaced, and a second DTM registration is ignored.
                if (userName != Constants.DTM)
                {
                    // OnClientActiveNotification returns true for an unknown user, so a first
                    // registration skips the removal. The client is asked before the lock is
                    // taken, as the call waits for its answer.
                    bool isActive = OnClientActiveNotification(userName);
                    lock (_CallbackInstances)
                    {
                        if (!isActive || _CallbackInstances.Keys.Contains(userName))
                        {
                            // UnRegisterCallback takes the same lock again on this thread, which
                            // is allowed because the lock is reentrant.
                            UnRegisterCallback(userName);
                        }
                    }
                }

                // The lock is released between the removal and this add. If another registration
                // for the same name adds first, the key check below leaves that session in place
                // and this channel is not stored.
                lock (_CallbackInstances)
                {
                    if (!_CallbackInstances.Keys.Contains(userName))
                    {
                        // Outside a service call OperationContext.Current is null, and the
                        // exception that follows is logged below with no session added.
                        var callBackClient = System.ServiceModel.OperationContext.Current.GetCallbackChannel<IDPIWcfServiceCallBack>();
                        if (callBackClient != null)
                        {
                            TerminalServiceHandler session = new TerminalServiceHandler { CallbackInstance = callBackClient };
                            _CallbackInstances.Add(userName, session);
                            // The IsDTM flag is separate from the DTM key. CheckCallbackRequired
                            // reads the flag, while the availability checks and the DTM command
                            // handler look at the key.
                            _CallbackInstances[userName].IsDTM = IsDTM;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured at SOLRELIOWcfService::RegisterCallback " + ex.Message);

            }
        }

        /// <summary>
        /// Removes the user's session, which ends notifications to that client. Unknown names are
        /// ignored.
        /// </summary>
        public void UnRegisterCallback(string userName = "")
        {
            try
            {
                lock (_CallbackInstances)
                {
                    if (_CallbackInstances.Keys.Contains(userName))
                    {
                        _CallbackInstances.Remove(userName);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured at SOLRELIOWcfService::UnRegisterCallback " + ex.Message);
            }
        }

        #endregion Callbacks

        #region Helper
        /// <summary>
        /// Null for null, empty, the empty GUID string or an unknown ID. Every public operation
        /// relies on this to mean "not connected".
        /// </summary>
        private IDataSourceConnector GetDataSourceConnector(string connectionID)
        {
            IDataSourceConnector connector = null;

            if (string.IsNullOrEmpty(connectionID) || (connectionID.Equals(Guid.Empty.ToString())))
            {
                return connector;
            }
            lock (_DeviceConnectors)
            {
                if (_DeviceConnectors.ContainsKey(connectionID))
                {
                    _DeviceConnectors.TryGetValue(connectionID, out connector);
                }
            }
            return connector;
        }

        /// <summary>
        /// Same rules for polling IDs: null for null, empty, the empty GUID string or an unknown
        /// ID.
        /// </summary>
        private IDeviceFinder GetDeviceFinder(string pollingId)
        {
            IDeviceFinder deviceFinder = null;

            if (string.IsNullOrEmpty(pollingId) || (pollingId.Equals(Guid.Empty.ToString())))
            {
                return deviceFinder;
            }
            lock (_DeviceFinders)
            {
                if (_DeviceFinders.ContainsKey(pollingId))
                {
                    _DeviceFinders.TryGetValue(pollingId, out deviceFinder);
                }
            }
            return deviceFinder;
        }

        /// <summary>
        /// Also null when the connector exists but has no data source, so every data operation
        /// treats that case as an unknown connection.
        /// </summary>
        private IDataSource GetDataSource(string connectionID)
        {
            IDataSource dataSource = null;
            if (string.IsNullOrEmpty(connectionID) || (connectionID.Equals(Guid.Empty.ToString())))
            {
                return dataSource;
            }
            var dataSrcConnector = GetDataSourceConnector(connectionID);
            if (dataSrcConnector != null)
            {
                dataSource = dataSrcConnector.DataSource;
            }

            return dataSource;
        }

        /// <summary>
        /// Searches connectors first, then finders, by the channel's PORT property.
        /// </summary>
        private IChannel GetChannel(string port)
        {
            IChannel channel = null;
            try
            {
                if (_DeviceConnectors != null && _DeviceConnectors.Values != null)
                {
                    lock (_DeviceConnectors)
                    {
                        foreach (var DataSrcConnector in _DeviceConnectors.Values)
                        {
                            if (DataSrcConnector != null && DataSrcConnector.DataSource != null
                                && DataSrcConnector.DataSource.Channel != null
                                && DataSrcConnector.DataSource.Channel.ConnectionProperties[Constants.PORT].ToString().Equals(port)
                                )
                            {
                                channel = DataSrcConnector.DataSource.Channel;
                                break;
                            }

                        }
                    }
                }
                // Finders are searched only when no connector's channel matched.
                if (channel == null)
                {
                    if (_DeviceFinders != null && _DeviceFinders.Count > 0)
                    {
                        lock (_DeviceFinders)
                        {
                            foreach (var DataSrcConnector in _DeviceFinders.Values)
                            {
                                if (DataSrcConnector != null && DataSrcConnector.DataSource != null
                                    && DataSrcConnector.DataSource.Channel != null
                                    && DataSrcConnector.DataSource.Channel.ConnectionProperties[Constants.PORT].ToString().Equals(port)
                                    )
                                {
                                    channel = DataSrcConnector.DataSource.Channel;
                                    break;
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception during either scan ends the search and returns what was found so
                // far, or null if nothing was found.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                   + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
            return channel;
        }
        /// <summary>
        /// Runs on the worker thread from Poll. The traffic handler is removed and added again on
        /// every run, so a reused finder keeps a single subscription.
        /// </summary>
        private void RunPoll(object obj)
        {
            IDeviceFinder deviceFinder = obj as IDeviceFinder;
            if (deviceFinder != null)
            {
                deviceFinder.OnTrafficUpdatedBackEvent -= OnChannelTrafficUpdatedEvent;
                deviceFinder.OnTrafficUpdatedBackEvent += OnChannelTrafficUpdatedEvent;
                // Find runs to completion on this worker thread. Poll has already returned by
                // then, unless the link is one of the Bluetooth types.
                deviceFinder.Find();
            }
        }
        /// <summary>
        /// Same as RunPoll, but calls the finder's Reset in place of Find.
        /// </summary>
        private void RunReset(object obj)
        {
            IDeviceFinder deviceFinder = obj as IDeviceFinder;
            if (deviceFinder != null)
            {
                deviceFinder.OnTrafficUpdatedBackEvent -= OnChannelTrafficUpdatedEvent;
                deviceFinder.OnTrafficUpdatedBackEvent += OnChannelTrafficUpdatedEvent;
                deviceFinder.Reset();
            }
        }


        #region Disconnect

        /// <summary>
        /// Stops and disconnects every connector, then empties the dictionary.
        /// </summary>
        private void CloseDeviceConnectors()
        {
            if (_DeviceConnectors == null) return;

            lock (_DeviceConnectors)
            {
                foreach (var DataSrcConnector in _DeviceConnectors.Values)
                {
                    if (DataSrcConnector != null)
                    {
                        // Stop comes before Disconnect for each connector. The event handlers are
                        // not detached here.
                        DataSrcConnector.Stop();
                        DataSrcConnector.DataSource.Disconnect();
                    }
                }
                // The dictionary is emptied only after every connector has been closed, inside the
                // same lock.
                _DeviceConnectors.Clear();
            }
        }

        /// <summary>
        /// Stops every finder and then empties the dictionary, so every polling ID becomes unknown.
        /// </summary>
        private void CloseDeviceFinders()
        {
            if (_DeviceFinders == null) return;

            lock (_DeviceFinders)
            {
                foreach (var DataSrcConnector in _DeviceFinders.Values)
                {
                    DataSrcConnector.Stop();
                }
                _DeviceFinders.Clear();
            }
        }
        /// <summary>
        /// Releases each finder but keeps it registered, so its polling ID stays valid.
        /// </summary>
        private void ReleaseDeviceFinderInstance()
        {
            if (_DeviceFinders == null) return;

            lock (_DeviceFinders)
            {
                foreach (var DataSrcConnector in _DeviceFinders.Values)
                {
                    // Called from DisconnectClient, so one client's disconnect releases the
                    // finders that all clients share.
                    DataSrcConnector.ReleaseInstance();
                }
            }
        }

        /// <summary>
        /// Returns the first connector whose identity user name equals the given name, or null for
        /// an empty name or no connectors.
        /// </summary>
        private IDataSourceConnector GetUserDataSourceConnector(string userName)
        {
            lock (_DeviceConnectors)
            {
                if (string.IsNullOrEmpty(userName) || _DeviceConnectors.Keys == null || _DeviceConnectors.Keys.Count <= 0) return null;

                foreach (var DataSrcConnector in _DeviceConnectors.Values)
                {
                    // The comparison is case-sensitive, so the names must match exactly.
                    if (DataSrcConnector != null && DataSrcConnector.Identity != null && DataSrcConnector.Identity.UserName.Equals(userName))
                    {
                        return DataSrcConnector;
                    }
                }
                return null;
            }
        }

        #endregion Disconnect

        /// <summary>
        /// Connectors of every type except the Modbus RTU slave are stopped, disconnected and
        /// removed. RTU slave connectors are kept with polling paused.
        /// </summary>
        private void UpdateDeviceConnectors()
        {
            if (_DeviceConnectors == null) return;
            var connectorsToRemove = new List<IDataSourceConnector>();
            lock (_DeviceConnectors)
            {
                foreach (var dataSrcConnector in _DeviceConnectors.Values)
                {
                    if (dataSrcConnector != null && dataSrcConnector.Identity != null && dataSrcConnector.Identity.ConnectionType != "solrelio.modbus.serial.rtuSlave")
                    {
                        dataSrcConnector.Stop();
                        if (dataSrcConnector.DataSource != null)
                        {
                            dataSrcConnector.DataSource.Disconnect();
                            Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "."
                            + MethodBase.GetCurrentMethod().Name, "Disconnecting data source for DeviceID " + dataSrcConnector.DataSource.Identity.DeviceID);
                        }
                        connectorsToRemove.Add(dataSrcConnector);
                    }
                    else if (dataSrcConnector.DataSource != null)
                    {
                        dataSrcConnector.DataSource.PausePolling();
                    }
                }

                // Removal happens after the loop because a dictionary cannot change while it is being
                // enumerated.
                if (connectorsToRemove != null)
                {
                    foreach (var dataSourceConnector in connectorsToRemove)
                    {
                        // Entries are removed by each connector's own ID, as set in Connect.
                        _DeviceConnectors.Remove(dataSourceConnector.ConnectionID);
                    }
                }
            }
            connectorsToRemove.Clear();
        }

        private string GetPort(NamedProperties connectionProperties)
        {
            string port = string.Empty;
            // A connection without a port (an AMS device, reached through its plant server) is
            // told apart by its device ID.
            if (connectionProperties == null || !(connectionProperties.ContainsKey(Constants.PORT)))
            {
                return connectionProperties == null ? port : connectionProperties.GetFailSafeString(Constants.HART_UNIQUE_ID);
            }
            // The type test is a substring match on "tcp", and it needs a CONNECTIONTYPE entry.
            if (!(connectionProperties[Constants.CONNECTIONTYPE].Contains("tcp")))
            {
                // Serial links use the PORT value as is, for example COM3.
                port = connectionProperties[Constants.PORT];
            }
            else
            {
                if (!string.IsNullOrEmpty(connectionProperties[Constants.IPADDRESS])
                    && !string.IsNullOrEmpty(connectionProperties[Constants.TCPPORT]))
                {
                    // A tcp link's key is the IPADDRESS value followed by the TCPPORT value, with
                    // no separator. If either is empty the key is empty, and two such links then
                    // compare as the same port.
                    port = connectionProperties[Constants.IPADDRESS] + connectionProperties[Constants.TCPPORT];
                }
            }
            return port;

        }
        /// <summary>
        /// True when either side is null or both port keys are equal, including when both are
        /// empty.
        /// </summary>
        private bool ValidatePorts(NamedProperties namedProperty1, NamedProperties namedProperty2)
        {
            if (namedProperty1 == null || namedProperty2 == null)
                return true;
            var port1 = GetPort(namedProperty1);
            var port2 = GetPort(namedProperty2);
            // The comparison is case-sensitive: COM3 against COM3 is true, and COM3 against com3
            // is false.
            if (port1.Equals(port2))
                return true;
            return false;
        }
        #endregion

        #region Events

        /// <summary>
        /// Sends a tag change to every session whose channel is open. Sessions in any other state
        /// are only logged.
        /// </summary>
        private void OnTagChangedEvent(NamedProperties connectionProperties, string name, object value)
        {
            try
            {
                // The sessions are copied under the lock first, so sessions can register or
                // unregister during the loop without breaking the enumeration.
                List<TerminalServiceHandler> allSessions;
                lock (_CallbackInstances)
                    allSessions = _CallbackInstances.Values.ToList();
                // One try covers the loop, so an exception from one client's callback ends this
                // notification for the sessions after it.
                foreach (TerminalServiceHandler proactiveSession in allSessions)
                {
                    var serviceCallBack = proactiveSession.CallbackInstance;
                    // Only sessions whose channel is Opened receive the change. The connection
                    // properties argument is not used here.
                    if (((ICommunicationObject)proactiveSession.CallbackInstance).State == CommunicationState.Opened)
                        proactiveSession.CallbackInstance.ValueChangeNotification(name, value);
                    else
                        Log.Debug("OnTagChangedEvent::_CallbackInstances::" + _CallbackInstances.Count.ToString() + "Service Communication State::" + ((ICommunicationObject)serviceCallBack).State.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured at SOLRELIOWcfService::OnValueUpdatedEvent " + ex.Message);
            }
        }

        private void OnItemValueResultUpdatedEvent(ItemValueResult[] itemValueResult)
        {
            try
            {
                // The results are converted once, and the same contract array goes to every open
                // session.
                var wcfItemValueResults = WcfItemValueResult.CloneToWcfItemValueResult(itemValueResult);
                List<TerminalServiceHandler> allSessions;
                lock (_CallbackInstances)
                    allSessions = _CallbackInstances.Values.ToList();
                foreach (TerminalServiceHandler session in allSessions)
                {
                    var serviceCallBack = session.CallbackInstance;
                    // Sessions in other states are skipped without logging, unlike in the value
                    // and tag handlers.
                    if (((ICommunicationObject)serviceCallBack).State == CommunicationState.Opened)
                        serviceCallBack.ItemValueResultNotification(wcfItemValueResults);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::OnValueUpdatedEvent " + ex.Message);
            }
        }

        private void OnValueUpdatedEvent(string name, object value)
        {
            try
            {
                List<TerminalServiceHandler> allSessions;
                lock (_CallbackInstances)
                    allSessions = _CallbackInstances.Values.ToList();
                foreach (TerminalServiceHandler session in allSessions)
                {
                    var serviceCallBack = session.CallbackInstance;
                    // Same delivery rule as the tag handler: Opened sessions get the value, and
                    // the others are logged.
                    if (((ICommunicationObject)serviceCallBack).State == CommunicationState.Opened)
                        serviceCallBack.ValueChangeNotification(name, value);
                    else
                        Log.Debug("OnValueUpdatedEvent::_CallbackInstances::" + _CallbackInstances.Count.ToString() + "Service Communication State::" + ((ICommunicationObject)serviceCallBack).State.ToString());
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::OnValueUpdatedEvent " + ex.Message);
            }
        }

        /// <summary>
        /// True for an unknown user, false when the channel is not open or the call throws.
        /// Otherwise the client's answer is returned.
        /// </summary>
        private bool OnClientActiveNotification(string userName = "", string notifyInfo = "")
        {
            try
            {
                // The session is looked up under the lock, and the client is asked outside it.
                TerminalServiceHandler clientSession;
                bool isKnown;
                lock (_CallbackInstances)
                    isKnown = _CallbackInstances.TryGetValue(userName, out clientSession);
                if (isKnown)
                {
                    if (((ICommunicationObject)clientSession.CallbackInstance).State == CommunicationState.Opened)
                        return clientSession.CallbackInstance.ClientActiveNotification(notifyInfo).Value;
                    else
                        return false;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured at SOLRELIOWcfService::OnClientActiveNotification " + ex.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Attached to channels in Connect and to finders in RunPoll and RunReset. Forwards the
        /// connection properties and the buffer to every open session.
        /// </summary>
        private void OnChannelTrafficUpdatedEvent(NamedProperties connectionProperties, SOLRELIO.DataAccess.IOBuffer bufferData)
        {
            try
            {
                List<TerminalServiceHandler> allSessions;
                lock (_CallbackInstances)
                    allSessions = _CallbackInstances.Values.ToList();
                foreach (TerminalServiceHandler session in allSessions)
                {
                    var serviceCallBack = session.CallbackInstance;
                    if (((ICommunicationObject)serviceCallBack).State == CommunicationState.Opened)
                        serviceCallBack.TrafficUpdatedEvent(connectionProperties, bufferData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId,
                    Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                    "Exception occurred at SOLRELIOWcfService::OnChannelTrafficUpdatedEvent " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the command only to the DTM session, and returns null when that session is missing
        /// or closed.
        /// </summary>
        private IAsyncResult OnDTMExecuteCommandEvent(ChannelQuery query)
        {
            IAsyncResult result = null;
            try
            {
                List<KeyValuePair<string, TerminalServiceHandler>> allSessions;
                lock (_CallbackInstances)
                    allSessions = _CallbackInstances.ToList();
                foreach (KeyValuePair<string, TerminalServiceHandler> session in allSessions)
                {
                    // Dictionary keys are unique, so at most one session matches and at most one
                    // command is sent.
                    if (session.Key == Constants.DTM)
                    {
                        var serviceCallBack = session.Value.CallbackInstance;
                        // The query is converted before the state check, so it is converted even
                        // when the DTM channel is not open.
                        var clientQuery = WcfChannelQuery.CloneToWcfChannelQuery(query);
                        if (((ICommunicationObject)serviceCallBack).State == CommunicationState.Opened)
                        {
                            // The client's reply is converted back into the internal async result
                            // for the channel.
                            result = WcfAsynQueryResult.CloneToAsyncQueryResult(serviceCallBack.ExecuteDTMCommand(clientQuery));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception occured at SOLRELIOWcfService::OnDTMUpdatedEvent " + ex.Message);
            }
            return result;
        }
        /// <summary>
        /// Detaches what Connect attached, so a disposed connector stops delivering to clients.
        /// </summary>
        private void DisposeClientDataSource(IDataSourceConnector dataSourceConnector)
        {
            if (dataSourceConnector.DataSource != null && dataSourceConnector.DataSource.Identity != null)
            {
                // In C#, removing a handler that was never attached has no effect. That covers
                // connectors whose DeviceCode kept Connect from attaching any handlers.
                dataSourceConnector.DataSource.ItemValueResultUpdatedEvent -= OnItemValueResultUpdatedEvent;
                dataSourceConnector.DataSource.ValueUpdatedEvent -= OnValueUpdatedEvent;
                dataSourceConnector.DataSource.TagChangedEvent -= OnTagChangedEvent;
                dataSourceConnector.DataSource.ClientActiveEvent -= OnClientActiveNotification;

                if (dataSourceConnector.DataSource.Channel != null)
                {
                    if (CurrentApplicationType.ISDTM)
                    {
                        dataSourceConnector.DataSource.Channel.OnDTMExecuteCommandEvent -= OnDTMExecuteCommandEvent;
                        // Clears the process-wide DTM flag, so later connections skip the DTM
                        // handler.
                        CurrentApplicationType.ISDTM = false;
                    }
                    dataSourceConnector.DataSource.Channel.OnTrafficUpdatedEvent -= OnChannelTrafficUpdatedEvent;
                }
            }
        }
        #endregion
        /// <summary>
        /// True when any registered session was registered as DTM.
        /// </summary>
        public bool CheckCallbackRequired()
        {
            lock (_CallbackInstances)
            {
                var allSessions = _CallbackInstances.Keys.ToList();
                foreach (string session in allSessions)
                {
                    // Reads the IsDTM flag set at registration, not the DTM key, so a session
                    // under the DTM key registered with IsDTM false does not count.
                    if (_CallbackInstances[session].IsDTM)
                        return true;
                }
            }
            return false;
        }
        #region IDisposable
        /// <summary>
        /// Connectors are closed before finders, and both dictionaries are emptied.
        /// </summary>
        public void Dispose()
        {
            // Callback sessions are left registered. Only connectors and finders are closed.
            CloseDeviceConnectors();
            CloseDeviceFinders();
        }
        #endregion
    }
}
