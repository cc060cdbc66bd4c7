/*
 * Wraps a duplex WCF client channel to a local service. Connect reads the endpoint address from
 * the application's configuration and opens the channel with this object as the callback target.
 * Caller requests (device connect, poll, reset, disconnect, COM-port and device queries) go
 * through the proxy only while IsServiceRunning is true. Otherwise the methods log, or return a
 * Bad DiagnosticInfo, an empty list or false. Calls the service makes back on the channel become
 * the public events, and DTM commands and client-activity checks return the subscriber's answer to
 * the service. The channel's Opened, Closed and Faulted events keep a cached running flag and the
 * global "IsServiceRunning" setting in step; ReConnect tears the channel down and repeats Connect,
 * and Dispose detaches and aborts it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.Configuration;

using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.WCFCore;

namespace SOLRELIO.WCFClient
{
    /// <summary>
    /// Callbacks from the service may run concurrently and are not marshalled to any
    /// synchronization context of the caller, so every public event below is raised on a WCF worker
    /// thread, possibly several at the same time.
    /// </summary>
    [CallbackBehavior(
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false)]
    public class WcfNetworkService : INetworkService, IDPIWcfServiceCallBack, IDisposable
    {
        #region Event Handler

        /// <summary>
        /// Event to notify the Traffic update event.
        /// </summary>
        public event TrafficUpdateDelegate OnTrafficUpdatedEvent;

        /// <summary>
        /// Event to notify the Datapoint value change
        /// </summary>
        public event ValueChangeDelegate OnValueChangeNotification;

        /// <summary>
        ///DTM notify the client Connection.
        /// </summary>
        public event ClientActiveDelegate OnClientActiveNotification;

        /// <summary>
        /// Raised by ExecuteDTMCommand; the handler's return value, cast to AsyncQueryResult and
        /// converted, becomes the reply that goes back to the service.
        /// </summary>
        public event DTMExecuteCommandDelegate OnDTMExecuteCommandNotification;

        /// <summary>
        /// ICOM Port Status event.
        /// </summary>
        public event DeviceStatusUpdateDelegate OnDeviceStatusNotification;

        /// <summary>
        /// Event to notify the ICOM linx Query Result.
        /// </summary>
        public event ItemValueResultUpdateDelegate OnItemValueResultNotification;
        /// <summary>
        /// Event to notify the Client Message  LossOf Link,Etc..
        /// </summary>
        public event ClientNotificationDelegate OnClientNotification;
        #endregion

        #region Private fields

        /// <summary>
        /// Built in Connect against the address of the configured endpoint; stays null if the
        /// configuration section or the named endpoint is missing.
        /// </summary>
        private DuplexChannelFactory<IDPIWcfService> _ChannelFactory;

        /// <summary>
        /// Proxy created by the factory, also used as the IClientChannel whose state and events
        /// drive IsServiceRunning. It is null before a successful CreateChannel, after ReConnect's
        /// teardown if Connect then returns early, and after Dispose.
        /// </summary>
        private IDPIWcfService _ChannelProxy;

        /// <summary>
        /// Cached running state, written by the channel event handlers and by the IsServiceRunning
        /// getter; it is consulted only while the channel is not in the Opened state.
        /// </summary>
        private bool _IsServiceRunning = false;

        /// <summary>
        /// Built at the end of Connect once the endpoint was found; if Connect returns early it
        /// keeps its previous value, which is null on first construction.
        /// </summary>
        private IPreferenceSettingModel _PreferenceModel;

        #endregion
        #region Properties

        /// <summary>
        /// Raw proxy for WcfPreferenceSettingModel. It may be null, which is why that class checks
        /// IsServiceRunning first, since IsServiceRunning is false whenever the proxy is null.
        /// </summary>
        public IDPIWcfService PipeProxy
        {
            get
            {
                return _ChannelProxy;
            }

        }

        /// <summary>
        /// Gets the IsServiceRunning.
        /// </summary>
        public bool IsServiceRunning
        {
            // Recomputed on each read: a null proxy forces false, an Opened channel forces true,
            // and any other state returns the cached flag. Example: after Faulted ran, the state
            // is Faulted and the cache is false, so false; after Dispose the proxy is null, so
            // false whatever the cache holds.
            get
            {
                if (_ChannelProxy == null)
                {
                    return _IsServiceRunning = false;
                }
                if (((IClientChannel)_ChannelProxy).State == CommunicationState.Opened)
                {
                    if (!_IsServiceRunning)
                    {
                        IsServiceRunning = true;
                    }
                }

                return _IsServiceRunning;
            }
            protected set
            {
                _IsServiceRunning = value;
            }
        }


        /// <summary>
        /// Gets the SOLRELIOWcfNetworkService preference setting.
        /// </summary>
        public IPreferenceSettingModel PreferenceSettingModel
        {
            get
            {
                return _PreferenceModel;
            }
        }
        /// <summary>
        /// Get / set the user Name.
        /// </summary>
        public string UserName { get; set; }
        #endregion
        /// <summary>
        /// Initializes a new instance of the WcfNetworkService class.
        /// </summary>
        public WcfNetworkService()
        {
            // All connection work happens here. When the service is down, construction still
            // completes and IsServiceRunning reads false; only exceptions from reading the
            // configuration escape the constructor.
            Connect();
        }

        #region Private methods

        /// <summary>
        /// Connect to Service Proxy.
        /// </summary>
        private void Connect()
        {

            // Opens the .exe configuration of the assembly returned by GetCallingAssembly. This
            // call is outside any try block, so its exceptions propagate to the constructor's or
            // ReConnect's caller.
            ServiceModelSectionGroup serviceModelSectionGroup = ServiceModelSectionGroup.GetSectionGroup(ConfigurationManager.OpenExeConfiguration(Assembly.GetCallingAssembly().Location));
            if (serviceModelSectionGroup != null)
            {
                // The configured client endpoints are copied into an array so LINQ can search them
                // by name; with no endpoints the array is empty and the lookup yields null.
                ChannelEndpointElement[] channelEndPointElementArray = new ChannelEndpointElement[serviceModelSectionGroup.Client.Endpoints.Count];
                serviceModelSectionGroup.Client.Endpoints.CopyTo(channelEndPointElementArray, 0);
                if (channelEndPointElementArray != null)
                {
                    // The named endpoint gives the address; it must match the address the
                    // service listens on.
                    ChannelEndpointElement channelEndpointElement = channelEndPointElementArray.Where(EP => EP.Name == "DPILorsaVanServiceEndpoint").FirstOrDefault();
                    if (channelEndpointElement != null)
                    {
                        // Only the Address of the endpoint element is used, so any binding or
                        // behaviour configured on that element is replaced by the default binding
                        // built below.
                        EndpointAddress endPointAdd = new EndpointAddress(channelEndpointElement.Address);
                        // The binding follows the address: net.tcp gets a TCP binding, any other
                        // address the local named pipe.
                        Binding binding = channelEndpointElement.Address.Scheme == Uri.UriSchemeNetTcp ? (Binding)new NetTcpBinding() : new NetNamedPipeBinding();
                        // The InstanceContext wraps this object, so callbacks sent by the service
                        // over the duplex channel are dispatched to this class's
                        // IDPIWcfServiceCallBack methods.
                        InstanceContext instanceContext = new InstanceContext(this);
                        _ChannelFactory = new DuplexChannelFactory<IDPIWcfService>(instanceContext, binding, endPointAdd);
                        if (_ChannelFactory != null)
                        {
                            if (_ChannelFactory.Endpoint != null)
                            {
                                if (_ChannelFactory.Endpoint.Binding != null)
                                {
                                    // With maximum timeouts, an open or call to a service that
                                    // does not answer blocks without a time limit; the send
                                    // timeout is the largest one Mono accepts.
                                    _ChannelFactory.Endpoint.Binding.CloseTimeout = TimeSpan.MaxValue;
                                    _ChannelFactory.Endpoint.Binding.OpenTimeout = TimeSpan.MaxValue;
                                    _ChannelFactory.Endpoint.Binding.ReceiveTimeout = TimeSpan.MaxValue;
                                    _ChannelFactory.Endpoint.Binding.SendTimeout = TimeSpan.FromMilliseconds(int.MaxValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        // _ChannelFactory, _ChannelProxy and _PreferenceModel are left as they
                        // were; on first construction they stay null, so PreferenceSettingModel
                        // returns null.
                        Log.Error("Failed to get SOLRELIOService endpoints.");
                        return;
                    }
                }
            }
            else
            {
                Log.Error("Failed to initialize SOLRELIOService service.");
                return;
            }

            // Reached when the section exists and the named endpoint was found, so _ChannelFactory
            // has been set.
            // Events are attached before Open so that the Opened handler sees the first
            // transition.
            try
            {
                // Inside the try because Mono's TCP channel already connects here: with the
                // service down this throws, and the proxy stays null (service not running).
                _ChannelProxy = _ChannelFactory.CreateChannel();
                ((IClientChannel)_ChannelProxy).Faulted += WcfNetworkService_Faulted;
                ((IClientChannel)_ChannelProxy).Closed += WcfNetworkService_Closed;
                ((IClientChannel)_ChannelProxy).Opened += WcfNetworkService_Opened;
                ((IClientChannel)_ChannelProxy).Open();
            }
            catch (Exception ex)
            {
                // Open failures are only logged; callers learn of them through IsServiceRunning,
                // which stays false unless the channel reaches Opened.
                Log.Error(ex.Message);
            }

            finally
            {
                // The model is created even when opening failed, so it exists after any Connect
                // that found the endpoint; it checks IsServiceRunning on every call instead.
                _PreferenceModel = new WcfPreferenceSettingModel(this);
            }

        }

        /// <summary>
        /// ReConnect to Service Proxy.
        /// </summary>
        public void ReConnect()
        {
            // The handlers stay attached here, unlike in Dispose. Abort's move to Closed therefore
            // runs WcfNetworkService_Closed, which clears the running flag and the global setting
            // before the new connection is made.
            if (_ChannelProxy != null)
            {
                ((IClientChannel)_ChannelProxy).Abort();
                // Abort leaves the channel Closed, where Dispose has nothing left to do; Mono's
                // duplex TCP channel would instead wait a minute and throw a TimeoutException.
                if (((IClientChannel)_ChannelProxy).State != CommunicationState.Closed)
                {
                    ((IClientChannel)_ChannelProxy).Dispose();
                }
                // The proxy is cleared so that, if Connect returns early, IsServiceRunning reads
                // false instead of consulting the aborted channel.
                _ChannelProxy = null;
            }
            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "ReInitializing SOLRELIO WCF Service proxy");

            // Builds a new factory and proxy with the configured address and a new preference
            // model.
            Connect();
        }

        public void RegisterCallback(string userName, bool isDTM = false)
        {
            // UserName is stored only while it is null or empty, so the first registration's name
            // is kept and DisconnectClient later unregisters with it; later calls still register
            // with the name they pass.
            if(string.IsNullOrEmpty(UserName))
            {
                UserName = userName;
            }
            if (_ChannelProxy != null)
            {
                // Unlike the other forwarding methods, this call is outside any try block, so
                // exceptions from the proxy reach the caller.
                _ChannelProxy.RegisterCallback(userName, isDTM);
            }
            else
            {
                Log.Error("Failed to register Channel proxy callbacks");
            }
        }

        /// <summary>
        /// Mirrors the new state both into the cached flag and into the "IsServiceRunning" global
        /// setting.
        /// </summary>
        private void WcfNetworkService_Opened(object sender, EventArgs e)
        {
            GlobalSetting.SetSetting("IsServiceRunning", true);
            IsServiceRunning = true;
        }

        private void WcfNetworkService_Closed(object sender, EventArgs e)
        {
            IsServiceRunning = false;
            GlobalSetting.SetSetting("IsServiceRunning", false);
        }

        /// <summary>
        /// Clears the same two values as the Closed handler, and also logs the sender and the event
        /// arguments.
        /// </summary>
        private void WcfNetworkService_Faulted(object sender, EventArgs e)
        {
            IsServiceRunning = false;
            Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "SOLRELIO WCF Service proxy is faulted.");
            Log.Error("WcfNetworkService_Faulted(_,_) ::sender :: Service Proxy is in faulted state." + sender.ToString());
            Log.Error("WcfNetworkService_Faulted(_,_) ::EventArgs :: Service Proxy is in faulted state." + e.ToString());

            GlobalSetting.SetSetting("IsServiceRunning", false);
        }
        #endregion

        #region IDataSourceProvider members

        /// <summary>
        /// Wraps this service in a WcfDataSourceConnector, initializes it from the NamedProperties
        /// split out of connectionString, and connects only when Initialize returns a good code.
        /// deviceConnection is handed back as soon as the service is running, even if
        /// initialization or connection then fails.
        /// </summary>
        public DiagnosticInfo ConnectDevice(string connectionString, ref IDataSourceConnector deviceConnection)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            try
            {
                if (IsServiceRunning)
                {
                    deviceConnection = new WcfDataSourceConnector(this);
                    NamedProperties namedProperties = NamedProperties.Split(connectionString);
                    diagnosticInfo.StatusCode = deviceConnection.Initialize(namedProperties);
                    if (StatusCode.IsGood(diagnosticInfo.StatusCode))
                    {
                        diagnosticInfo = deviceConnection.Connect();
                    }
                }
                else
                {
                    diagnosticInfo.AdditionalInfo = "res_ServiceIsNotRunning";
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// connectionString is passed to the service unchanged and a copy of its diagnostic is
        /// returned; a stopped service and any exception both report "res_ServiceIsNotRunning".
        /// </summary>
        public DiagnosticInfo IsComPortFree(string connectionString)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            try
            {
                if (IsServiceRunning && _ChannelProxy != null)
                {
                    diagnosticInfo = _ChannelProxy.IsComPortFree(connectionString).CloneDiagnosticInfo();
                }
                else
                {
                    diagnosticInfo.AdditionalInfo = "res_ServiceIsNotRunning";
                }
            }
            catch (Exception ex)
            {
                diagnosticInfo.AdditionalInfo = "res_ServiceIsNotRunning";
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// Creates a WcfDeviceFinder bound to this service, configures it from pollString and calls
        /// Find. The finder is returned through the ref parameter; Good means only that Find
        /// returned without throwing, since no result of Find is read here.
        /// </summary>
        public DiagnosticInfo Poll(string pollString, ref IDeviceFinder finder)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            try
            {
                if (IsServiceRunning)
                {
                    NamedProperties namedProperties = NamedProperties.Split(pollString);
                    finder = new WcfDeviceFinder(this);
                    if (finder == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "IDeviceFinder is null.");
                        return diagnosticInfo;
                    }
                    finder.Initialize(namedProperties);
                    if (finder == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "IDeviceFinder is null.");
                        return diagnosticInfo;
                    }
                    finder.Find();
                    diagnosticInfo.StatusCode = StatusCode.Good;
                }
                else
                {
                    diagnosticInfo.AdditionalInfo = "res_ServiceIsNotRunning";
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
            return diagnosticInfo;
        }

        /// <summary>
        /// After disconnecting the device, callbacks are unregistered with an empty name, whereas
        /// DisconnectClient passes UserName.
        /// </summary>
        public void DisconnectDevice(string connectionID)
        {
            try
            {
                if (IsServiceRunning && _ChannelProxy != null)
                {
                    _ChannelProxy.DisconnectDevice(connectionID);
                    _ChannelProxy.UnRegisterCallback(string.Empty);
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "WcfNetworkService :: DisconnectDevice : LorsaVan Service is not running.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's list while running and a new empty list otherwise. It returns null
        /// if the service call throws, because the local is assigned only after that call returns.
        /// </summary>
        public List<string> GetPolledDeviceList(string connectionString = "")
        {

            List<string> polledDeviceList = null;
            try
            {
                if (IsServiceRunning && _ChannelProxy != null)
                {
                    polledDeviceList = _ChannelProxy.GetPolledDeviceList(connectionString);
                }
                else
                {
                    polledDeviceList = new List<string>();
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
            return polledDeviceList;
        }

        /// <summary>
        /// The caller gets the service's answer, which may be null, or false when the service is
        /// not running or the call throws.
        /// </summary>
        public bool? IsDeviceAvailable(string userName, bool? isDTM = false)
        {
            try
            {
                if (IsServiceRunning && _ChannelProxy != null)
                {
                    return _ChannelProxy.IsDeviceAvilable(userName, isDTM);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// After the service drops userID, UserName is unregistered and this object is disposed.
        /// For UserName "DTM" that happens only when CheckCallbackRequired returns false. After
        /// Dispose the proxy is null, so later calls take the not-running branches.
        /// </summary>
        public void DisconnectClient(string userID)
        {
            try
            {
                if (IsServiceRunning && _ChannelProxy != null)
                {
                    _ChannelProxy.DisconnectClient(userID);

                    if (UserName == "DTM")
                    {
                        if (CheckCallbackRequired() == false)
                        {
                            _ChannelProxy.UnRegisterCallback(UserName);
                            Dispose();
                        }
                    }
                    else
                    {
                        _ChannelProxy.UnRegisterCallback(UserName);
                        Dispose();
                    }
                }
                else
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "WcfNetworkService :: Disconnect : LorsaVan Service is not running.");
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);
            }
        }

        /// <summary>
        /// Same steps as Poll, but the finder is told to Reset instead of Find.
        /// </summary>
        public DiagnosticInfo Reset(string connectionString, ref IDeviceFinder finder)
        {
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            try
            {
                if (IsServiceRunning)
                {
                    NamedProperties namedProperties = NamedProperties.Split(connectionString);
                    finder = new WcfDeviceFinder(this);
                    if (finder == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "IDeviceFinder is null.");
                        return diagnosticInfo;
                    }
                    finder.Initialize(namedProperties);
                    if (finder == null)
                    {
                        Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "IDeviceFinder is null.");
                        return diagnosticInfo;
                    }
                    finder.Reset();
                    diagnosticInfo.StatusCode = StatusCode.Good;
                }
                else
                {
                    diagnosticInfo.AdditionalInfo = "res_ServiceIsNotRunning";
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message);

            }
            return diagnosticInfo;
        }
        #endregion

        #region IDuplexWcfServiceCallBack
        /// <summary>
        /// The callback methods below are invoked by the service through the duplex channel; each
        /// forwards to its event only when a subscriber is attached.
        /// </summary>
        public void ValueChangeNotification(string name, object value)
        {
            if (OnValueChangeNotification != null)
            {
                OnValueChangeNotification.Invoke(name, value);
            }
        }

        /// <summary>
        /// Returns the subscriber's answer to the service, or false when nobody subscribed; with
        /// several subscribers the multicast delegate yields the last handler's result.
        /// </summary>
        public bool? ClientActiveNotification(string notifyInfo = "")
        {
            if (OnClientActiveNotification != null)
            {
                return OnClientActiveNotification.Invoke(notifyInfo);
            }
            return false;
        }

        /// <summary>
        /// The WCF array is converted before the subscriber check, so the conversion runs even when
        /// nobody listens.
        /// </summary>
        public void ItemValueResultNotification(WcfItemValueResult[] wcfItemValueResult)
        {
            ItemValueResult[] itemResult = WcfItemValueResultCollection.CloneToItemValueResultArray(wcfItemValueResult);
            if (OnItemValueResultNotification != null)
            {
                OnItemValueResultNotification.Invoke(itemResult);
            }
        }

        public void TrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer ioBuffer)
        {
            if (OnTrafficUpdatedEvent != null)
            {
                OnTrafficUpdatedEvent.Invoke(connectionProperties, ioBuffer);
            }
        }
        public void DeviceStatusUpdatedEvent(string deviceStatus)
        {
            if (OnDeviceStatusNotification != null)
            {
                OnDeviceStatusNotification.Invoke(deviceStatus);
            }
        }

        public void ClientNotification(string userMessage)
        {
            if (OnClientNotification != null)
            {
                OnClientNotification.Invoke(userMessage);
            }
        }

        #endregion

        #region IDuplexWcfServiceCallBack methods

        /// <summary>
        /// Converts the incoming query, runs the subscriber's command and converts its reply back
        /// for the service. A reply that is not an AsyncQueryResult becomes null through the as
        /// cast before conversion, and with no subscriber the service receives null.
        /// </summary>
        public WcfAsynQueryResult ExecuteDTMCommand(WcfChannelQuery wcfChannelQuery)
        {
            WcfAsynQueryResult wcfAsynQueryResult = null;
            ChannelQuery channelQuery = WcfChannelQuery.CloneToChannelQuery(wcfChannelQuery);
            if (OnDTMExecuteCommandNotification != null)
            {
                wcfAsynQueryResult = WcfAsynQueryResult.CloneToWcfAsyncResult(OnDTMExecuteCommandNotification.Invoke(channelQuery) as AsyncQueryResult);
            }
            return wcfAsynQueryResult;
        }
        #endregion

        /// <summary>
        /// Check weather any more client(s) registered to Call back and check if required then invoke the callback from service.
        /// </summary>
        public bool CheckCallbackRequired()
        {
            // Short-circuit evaluation means the service is asked only while it is running and a
            // proxy exists; otherwise the answer is false.
            return IsServiceRunning && _ChannelProxy != null && _ChannelProxy.CheckCallbackRequired();
        }

        #region IDisposable Implementation
        /// <summary>
        /// Handlers are detached before Abort, so the channel's move to Closed does not run
        /// WcfNetworkService_Closed and the global setting keeps its last value. IsServiceRunning
        /// still reads false because the proxy becomes null. A second call finds both fields null
        /// and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (_ChannelFactory != null)
            {
                _ChannelFactory = null;
            }
            if (_ChannelProxy != null)
            {
                ((IClientChannel)_ChannelProxy).Faulted -= WcfNetworkService_Faulted;
                ((IClientChannel)_ChannelProxy).Closed -= WcfNetworkService_Closed;
                ((IClientChannel)_ChannelProxy).Opened -= WcfNetworkService_Opened;

                ((IClientChannel)_ChannelProxy).Abort();
                // Abort leaves the channel Closed, where Close and Dispose have nothing left to
                // do; Mono's duplex TCP channel would instead wait a minute and throw a
                // TimeoutException.
                if (((IClientChannel)_ChannelProxy).State != CommunicationState.Closed)
                {
                    ((IClientChannel)_ChannelProxy).Close();
                    ((IClientChannel)_ChannelProxy).Dispose();
                }
                _ChannelProxy = null;
            }
        }
        #endregion
    }
}
