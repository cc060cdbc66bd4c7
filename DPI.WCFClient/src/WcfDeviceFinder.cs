/*
 * Client-side device finder that runs polling (device discovery) through a pipe proxy owned by a
 * shared WcfNetworkService. Initialize stores the connection properties. Find sends their string
 * form to the proxy's Poll and receives a polling ID, which the status, result, error, progress
 * and stop calls pass back, so Find must succeed before they address a real poll. Reset,
 * RemoveDevices and UpdateDeviceTag instead send the properties or a port. Each proxy call is
 * skipped when the service is not running, and exceptions are logged and swallowed, so every query
 * falls back to a default value.
 */
using System;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.WCFCore;
using SOLRELIO.Network;

namespace SOLRELIO.WCFClient
{
    public class WcfDeviceFinder : IDeviceFinder, IDisposable
    {
        #region Private Member Variables

        /// <summary>
        /// Set only through the out parameter of Poll in Find; until then it is null and is sent to
        /// the proxy unchanged.
        /// </summary>
        private string _PollingID;
        private WcfNetworkService _WcfNetworkService;
        private IDataSource _DataSource;
        private NamedProperties _ConnectionProperties;

        #endregion
        #region Events

        public event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        #endregion
        #region Properties

        public IDataSource DataSource
        {
            get
            {
                return _DataSource;
            }
        }

        public NamedProperties ConnectionProperties
        {
            get
            {
                return _ConnectionProperties;
            }
            set
            {
                _ConnectionProperties = value;
            }
        }

        #endregion
        #region Constructors

        public WcfDeviceFinder(WcfNetworkService wcfNetworkService)
        {
            _WcfNetworkService = wcfNetworkService;
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Unlike the other methods, there is no try/catch here, so an exception from GetPort, for
        /// example on null properties, reaches the caller.
        /// </summary>
        public void Initialize(NamedProperties connectionProperties)
        {
            _ConnectionProperties = connectionProperties;
            Log.Info(String.Format("Polling is initiated for port {0}", GetPort()));
        }

        public virtual void Reset()
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    // Sends the whole property string rather than the polling ID, so it does not
                    // depend on Find having run.
                    _WcfNetworkService.PipeProxy.Reset(_ConnectionProperties.ToString());
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, String.Format("Polling is started for port {0}", _ConnectionProperties["PORT"]));
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        public void Find()
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    // Each successful call overwrites _PollingID, so later queries and Stop
                    // address only the most recent poll.
                    _WcfNetworkService.PipeProxy.Poll(_ConnectionProperties.ToString(), out _PollingID);
                    Log.Info(String.Format("Polling is started for port {0}", GetPort()));
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        public void Stop()
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    // Passes the stored polling ID. If Find never succeeded, a null ID goes to the
                    // proxy.
                    _WcfNetworkService.PipeProxy.Stop(_PollingID);
                    Log.Info(String.Format("Polling is stopped for port {0}", GetPort()));
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        public bool IsInProgress()
        {
            bool isInProgress = false;

            try
            {
                // False both when the service is stopped and when the proxy call throws.
                isInProgress = _WcfNetworkService.IsServiceRunning ? _WcfNetworkService.PipeProxy.IsPollingInProgress(_PollingID) : false;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            return isInProgress;
        }

        public string GetCurrentPollDevice()
        {
            string device = String.Empty;

            try
            {
                // The result depends on the path: a stopped service returns null, a thrown
                // exception keeps the initial String.Empty, and otherwise the proxy's value is
                // returned. Callers may need to test for both.
                device = _WcfNetworkService.IsServiceRunning ? _WcfNetworkService.PipeProxy.GetCurrentPollDevice(_PollingID) : null;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            return device;
        }

        public int GetCurrentPollAddress()
        {
            int address = 0;

            try
            {
                // Zero is returned both when the service is stopped and when the call fails, as
                // well as for a real zero from the proxy.
                address = _WcfNetworkService.IsServiceRunning ? _WcfNetworkService.PipeProxy.GetCurrentPollAddress(_PollingID) : 0;
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            return address;
        }

        /// <summary>
        /// Returns the list of identified devices in the last polling cycle
        /// </summary>
        /// <returns>List of identified devices in the last polling cycle</returns>
        public DeviceIdentifierList GetDeviceList()
        {
            // Created before the try, so the caller always gets a non-null list: it is empty when
            // the service is stopped. If an exception occurs part way through, the list holds only
            // the devices added before the failure.
            DeviceIdentifierList deviceIDList = new DeviceIdentifierList();

            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    foreach (string device in _WcfNetworkService.PipeProxy.GetDeviceList(_PollingID))
                    {
                        // Each device string is parsed with DeviceIdentity.Split, the same parser
                        // the connector uses on its connection properties.
                        deviceIDList.Add(DeviceIdentity.Split(device));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            return deviceIDList;
        }

        /// <summary>
        /// Get polling error messages
        /// </summary>
        /// <returns>Diagnostic info collection</returns>
        public DiagnosticInfoCollection GetErrors()
        {
            WcfDiagnosticInfoCollection _DiagnosticInfoCollection = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    _DiagnosticInfoCollection = _WcfNetworkService.PipeProxy.GetPollingErrors(_PollingID);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            // Null, not an empty collection, signals a stopped service, a missing proxy or a
            // failed call.
            if (_DiagnosticInfoCollection == null)
            {
                return null;
            }

            return _DiagnosticInfoCollection.CloneToDiagnosticInfoCollection();
        }

        /// <summary>
        /// Works by port name rather than by polling ID, so it can target devices outside the
        /// current poll.
        /// </summary>
        public void RemoveDevices(string port)
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    _WcfNetworkService.PipeProxy.RemoveDevices(port);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        public void UpdateDeviceTag(string port, object value)
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    _WcfNetworkService.PipeProxy.UpdateDeviceTag(port, value);
                }
            }
            catch (Exception ex)
            {
                // Logs only the message, without the thread id and source prefix used elsewhere.
                Log.Error(ex.Message);
            }
        }

        public int GetMuxCount()
        {
            int _Count = 0;
            try
            {
                // Zero both when the service is stopped and when the proxy call fails.
                _Count = _WcfNetworkService.IsServiceRunning ? _WcfNetworkService.PipeProxy.GetMuxCount(_PollingID) : 0;
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }

            return _Count;
        }

        public void UpdateProgress(bool progress)
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning && _WcfNetworkService.PipeProxy != null)
                {
                    // Forwards the progress flag for the poll identified by the stored polling ID.
                    _WcfNetworkService.PipeProxy.UpdateProgress(_PollingID, progress);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
            }
        }

        /// <summary>
        /// Has no body, so calling it changes no fields and makes no proxy call.
        /// </summary>
        public void ReleaseInstance()
        {
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Picks the key to report. For example, CONNECTIONTYPE "solrelio.modbus.serial.tcp"
        /// returns the TCPPORT entry. Any other type, or no CONNECTIONTYPE key, returns PORT. The
        /// string comparison is exact and case-sensitive.
        /// </summary>
        private string GetPort()
        {
            if (_ConnectionProperties.ContainsKey("CONNECTIONTYPE") && _ConnectionProperties["CONNECTIONTYPE"] == "solrelio.modbus.serial.tcp")
            {
                return _ConnectionProperties["TCPPORT"];
            }
            else
            {
                return _ConnectionProperties["PORT"];
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Disposes the NamedProperties object passed to Initialize, so the caller must not reuse
        /// it afterwards. Once the service reference is nulled, proxy-calling methods fail inside
        /// their try blocks and only log, while Initialize or GetPort would throw.
        /// </summary>
        public void Dispose()
        {
            if (_ConnectionProperties != null)
            {
                _ConnectionProperties.Dispose();
                _ConnectionProperties = null;
            }

            _DataSource = null;
            _WcfNetworkService = null;

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
