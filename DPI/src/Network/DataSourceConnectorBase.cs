/*
 * Holds the shared state of a data-source connector: connection and progress flags, a default time
 * limit, connection properties, device identity, session and user details, and a diagnostics
 * collection handed out through GetErrors. Stop only raises CancelOperation, and nothing in this
 * class reads that flag. Dispose disposes the properties and identity it holds, but only drops its
 * references to the data source, setup and diagnostic info.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
	public class DataSourceConnectorBase : IDisposable
	{
        /// <summary>
        /// Handed out by reference from GetErrors, so callers see later additions; after Dispose it
        /// is null and GetErrors returns null.
        /// </summary>
        protected DiagnosticInfoCollection _DiagnosticInfoCollection;

        #region Properties

        /// <summary>
        /// Only derived classes can set this, and IsInProgress reports it.
        /// </summary>
        protected bool _IsInProgress
        {
            get;
            set;
        }
        public bool IsConnected
        {
            get;
            set;
        }
        public int MaxTime
        {
            get;
            protected set;
        }
        public bool CancelOperation
        {
            get;
            set;
        }
        public NamedProperties ConnectionProperties
        {
            get;
            protected set;
        }
        public IDataSource DataSource
        {
            get;
            protected set;
        }
        public DiagnosticInfo DiagnosticInfo
        {
            get;
            protected set;
        }
        public DeviceIdentity Identity
        {
            get;
            protected set;
        }        
        public object SessionID
        {
            get;
            set;
        }
        public IDeviceSetup DeviceSetup
        {
            get;
            set;
        }
        public string ConnectionID
        {
            get;
            set;
        }
        public System.Collections.Generic.List<string> LoggedInUsers { get; set; }

        #endregion

        public DataSourceConnectorBase()
		{
            CancelOperation = false;
            // Default limit of 10; because the setter is protected, only this class and its
            // subclasses can change MaxTime.
            MaxTime = 10;
            LoggedInUsers = new System.Collections.Generic.List<string>();            
            _DiagnosticInfoCollection = new DiagnosticInfoCollection();
        }

        public virtual bool IsInProgress()
        {
            return _IsInProgress;
        }

        public virtual DiagnosticInfoCollection GetErrors()
        {
            return _DiagnosticInfoCollection;
        }

        public virtual void Stop()
        {
            CancelOperation = true;
        }

        #region Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call finds the owned objects already null and skips them; ConnectionProperties
        /// and Identity are disposed here, so any other holder of those objects is left with
        /// disposed instances.
        /// </summary>
        protected virtual void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_DiagnosticInfoCollection != null)
                {
                    _DiagnosticInfoCollection.Clear();
                    _DiagnosticInfoCollection = null;
                }

                if (ConnectionProperties != null)
                {
                    ConnectionProperties.Dispose();
                    ConnectionProperties = null;
                }

                if (Identity != null)
                {
                    Identity.Dispose();
                    Identity = null;
                }

                DataSource = null;
                DeviceSetup = null;
                DiagnosticInfo = null;
            }
        }

        #endregion
    }
}
