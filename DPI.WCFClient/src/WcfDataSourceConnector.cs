/*
 * Client-side connector that forwards a device connection's lifecycle to a pipe proxy owned by a
 * shared WcfNetworkService. Initialize stores the connection properties and parses an identity
 * from their string form. Connect sends that same string to the proxy and receives a connection
 * ID, which IsInProgress, Stop and GetErrors pass back to the proxy, so Connect must run first for
 * those calls to address a real connection. Each proxy call is skipped when the service is not
 * running, and exceptions are logged and swallowed, so callers get default results rather than
 * errors.
 */
using System;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.WCFCore;
using SOLRELIO.Network;

namespace SOLRELIO.WCFClient
{
    public class WcfDataSourceConnector : DataSourceConnectorBase, IDataSourceConnector, IDisposable
    {
        /// <summary>
        /// Filled only through the out parameter of the proxy's Connect; until then it is null and
        /// is sent to the proxy as-is.
        /// </summary>
        private string _ConnectionID;
        private WcfNetworkService _WcfNetworkService;
        
        public WcfDataSourceConnector(WcfNetworkService wcfNetworkService)
        {
            _WcfNetworkService = wcfNetworkService;
        }

        public bool IsInProgress()
        {
            bool isInProgress = false;

            try
            {
                // A stopped service yields false without touching the proxy, and a thrown proxy
                // error also leaves the initial false.
                isInProgress = _WcfNetworkService.IsServiceRunning ? _WcfNetworkService.PipeProxy.IsConnectionInProgress(_ConnectionID) : false;
            }
            catch (Exception ex)
            {
                // The log source is built as "Assembly.Class.Method" with the thread id; the
                // exception is not rethrown.
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            return isInProgress;
        }

        public void Stop()
        {
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _WcfNetworkService.PipeProxy.StopConnection(_ConnectionID);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }
        }

        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
            // Identity is parsed from the same string form of the properties that Connect later
            // sends to the proxy.
            this.Identity = DeviceIdentity.Split(ConnectionProperties.ToString());
            return StatusCode.Good;
        }

        public DiagnosticInfo Connect()
        {
            // Starts as Bad so that a stopped service or a failed proxy call still returns a Bad
            // diagnostic instead of null.
            WcfDiagnosticInfo _DiagnosticInfo = new WcfDiagnosticInfo() { StatusCode = WcfStatusCode.Bad };
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _DiagnosticInfo = _WcfNetworkService.PipeProxy.Connect(new WcfOperationContext(), ConnectionProperties.ToString(), out _ConnectionID);
                    // The data source is replaced only after the proxy call returns; it shares the
                    // service and the new connection ID, so reads through it target this
                    // connection.
                    DataSource = new WcfDataSource(_WcfNetworkService, _ConnectionID, ConnectionProperties);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            return _DiagnosticInfo.CloneDiagnosticInfo();
        }

        public DiagnosticInfoCollection GetErrors()
        {
            WcfDiagnosticInfoCollection _DiagnosticInfoCollection = null;
            try
            {
                if (_WcfNetworkService.IsServiceRunning)
                {
                    _DiagnosticInfoCollection = _WcfNetworkService.PipeProxy.GetConnectionErrors(_ConnectionID);
                }
            }
            catch (Exception ex)
            {
                Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, ex.Message);
            }

            // Null, not an empty collection, means the service was stopped or the proxy call
            // failed, so callers must check for it.
            if (_DiagnosticInfoCollection == null)
            {
                return null;
            }

            return _DiagnosticInfoCollection.CloneToDiagnosticInfoCollection();
        }

        /// <summary>
        /// These explicit interface members forward to the base class, so callers holding the
        /// interface see the same state. MaxTime, ConnectionProperties, DataSource, DiagnosticInfo
        /// and Identity are read-only through the interface.
        /// </summary>
        bool IDataSourceConnector.IsConnected { get { return base.IsConnected; } set { base.IsConnected = value; } }
        int IDataSourceConnector.MaxTime { get { return base.MaxTime; } }
        NamedProperties IDataSourceConnector.ConnectionProperties { get { return base.ConnectionProperties; } }
        IDataSource IDataSourceConnector.DataSource { get { return base.DataSource; } }
        DiagnosticInfo IDataSourceConnector.DiagnosticInfo { get { return base.DiagnosticInfo; } }
        DeviceIdentity IDataSourceConnector.Identity { get { return base.Identity; } }
        object IDataSourceConnector.SessionID { get { return base.SessionID; } set { base.SessionID = value; } }
        IDeviceSetup IDataSourceConnector.DeviceSetup { get { return base.DeviceSetup; } set { base.DeviceSetup = value; } }
        string IDataSourceConnector.ConnectionID { get { return base.ConnectionID; } set { base.ConnectionID = value; } }
        System.Collections.Generic.List<string> IDataSourceConnector.LoggedInUsers { get { return base.LoggedInUsers; } set { base.LoggedInUsers = value; } }
    }
}
