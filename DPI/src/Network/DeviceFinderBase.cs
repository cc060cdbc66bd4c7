/*
 * Gathers device identities into a list, rejecting or replacing entries that share a connection
 * type and address, and reports those that match the current connection type. Initialize stores
 * the connection properties and clears the stop flag. Derived classes then add what they find
 * through AddDeviceList or AddBluetoothDeviceToDeviceList, record problems with AddErrors and
 * report progress through UpdateProgress. GetDeviceList compares entries against
 * ConnectionProperties, so that property has to be set before it runs. The class also expands
 * comma- and dash-separated number lists into integers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    public class DeviceFinderBase : IDisposable
    {
         #region Variable Declaration

        protected string _CurrentPollDevice;
		protected int _MuxCount;        
        /// <summary>
        /// Set by Stop and cleared by the constructor and Initialize; nothing in this class reads
        /// it, so any halt depends on derived code checking it.
        /// </summary>
        protected bool _IsStop {get;set;}
        protected DeviceIdentifierList _DeviceList;
        /// <summary>
        /// The lock covers only reading or replacing the DeviceList reference; adding to, removing
        /// from or iterating the list happens outside it.
        /// </summary>
        private readonly object _DeviceListLockObject = new object();
        #endregion Variable Declaration

        #region Events and Methods

        public virtual event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        #region Properties
        public DeviceIdentifierList DeviceList
        {
            get
            {
                lock(_DeviceListLockObject)
                {
                    return _DeviceList;
                }
            }
            set
            {
                lock(_DeviceListLockObject)
                {
                    _DeviceList = value;
                }                
            }
        }

        public bool IsInProgres { get; set; }

        public int TimeRemaining { get; set; }

        public NamedProperties ConnectionProperties { get; set; }

        public DiagnosticInfoCollection ErrorCollection { get; set; }

        #endregion Properties

        public DeviceFinderBase()
        {
            _IsStop = false;
			_DeviceList = new DeviceIdentifierList();
            ErrorCollection = new DiagnosticInfoCollection();
            IsInProgres = false;
        }

		public virtual string GetCurrentPollDevice()
        {
            return _CurrentPollDevice;
        }
        public virtual bool IsInProgress()
        {
            return IsInProgres;
        }

        /// <summary>
        /// The properties object is kept by reference, not copied, and Dispose later disposes that
        /// same object.
        /// </summary>
        public virtual void Initialize(NamedProperties connectionProperties)
        {
            ConnectionProperties = connectionProperties;
            _IsStop = false;
        }

        /// <summary>
        /// Builds a fresh list on every call that holds the same identity objects; entries that are
        /// null, lack a CONNECTIONTYPE key, or have a type differing from ConnectionProperties are
        /// left out.
        /// </summary>
        public virtual DeviceIdentifierList GetDeviceList()
        {
            var deviceIdentifierList = new DeviceIdentifierList();
            if (_DeviceList != null)
            {
                foreach (DeviceIdentity identity in _DeviceList)
                {
                    if (identity != null &&
                        identity.ContainsKey("CONNECTIONTYPE") &&
                        identity["CONNECTIONTYPE"] == ConnectionProperties["CONNECTIONTYPE"])
                    {
                        deviceIdentifierList.Add(identity);
                    }
                }
            }

            return deviceIdentifierList;
        }

		public virtual  void Stop()
        {            
            _IsStop = true;
        }

        public void UpdateProgress(bool progress)
        {
            IsInProgres = progress;
        }

        /// <summary>
        /// Null identities are ignored, and one is appended only when CheckDeviceExist finds no
        /// entry with the same connection type and address, so the first identity found for an
        /// address is the one kept.
        /// </summary>
        protected void AddDeviceList(DeviceIdentity deviceIdentifier)
        {
            if (deviceIdentifier != null)
            {
                if (!CheckDeviceExist(deviceIdentifier))
                {
                    DeviceList.Add(deviceIdentifier);
                }
            }
        }

        /// <summary>
        /// Virtual, so a derived finder can change what counts as the same device; the base rule
        /// matches on both CONNECTIONTYPE and ADDRESS.
        /// </summary>
        protected virtual bool CheckDeviceExist(DeviceIdentity deviceIdentifier)
        {
            if (_DeviceList != null)
            {
                foreach (DeviceIdentity identity in _DeviceList)
                {
                    if (identity != null &&
                        identity["CONNECTIONTYPE"] == deviceIdentifier["CONNECTIONTYPE"] &&
                        identity["ADDRESS"] == deviceIdentifier["ADDRESS"])
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike AddDeviceList, this removes older entries with the same connection type and
        /// address first, so the newest identity replaces them and moves to the end of the list.
        /// </summary>
        protected void AddBluetoothDeviceToDeviceList(DeviceIdentity deviceIdentifier)
        {
            if (deviceIdentifier != null)
            {
                CheckBluetoothDeviceExist(deviceIdentifier);
                DeviceList.Add(deviceIdentifier);
            }
        }
        
        private void CheckBluetoothDeviceExist(DeviceIdentity deviceIdentifier)
        {
            if (_DeviceList != null)
            {
                for (int count = 0; count < _DeviceList.Count; count++)
                {
                    if (_DeviceList[count] != null &&
                        _DeviceList[count]["CONNECTIONTYPE"] == deviceIdentifier["CONNECTIONTYPE"] &&
                        _DeviceList[count]["ADDRESS"] == deviceIdentifier["ADDRESS"])
                    {
                        Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Removing device: " + _DeviceList[count].DeviceName);

                        _DeviceList.RemoveAt(count);
                        // RemoveAt shifts later entries down by one, so the index steps back to
                        // recheck this slot; with matches at 1 and 2, removing the first moves the
                        // second to 1, which is then checked again.
                        count--;
                    }
                }
            }
        }

        #region Write to status screen use !
        /// <summary>
        /// This function is Write to status screen use !
        /// </summary>
        /// <returns> list of errors</returns>
        public DiagnosticInfoCollection GetErrors()
        {
            return ErrorCollection;
        }


        protected void AddErrors(DiagnosticInfo diagnosticInfo)
        {
            ErrorCollection.Add(diagnosticInfo);
        }

        protected virtual void FillDeviceInfo(DiagnosticInfo diagnosticInfo, DeviceIdentity deviceInfo)
        {
            // Empty
        }

        #endregion 

        /// <summary>
        /// Expands a list such as "1,3-5" into 1, 3, 4, 5: each comma part is split on '-', the
        /// first piece is the lower bound, and the second piece is the upper bound or, if absent,
        /// the lower bound again.
        /// </summary>
        public List<int> ParseToStringList(string address)
        {
            var returnList = new List<int>();
            if (string.IsNullOrEmpty(address))
            {
                return returnList;
            }
            
            string[] seperator = address.Split(new[] { ',' });
            if (seperator != null)
            {
                foreach (string str in seperator)
                {
                    string[] minMaxValue = str.Split(new[] { '-' });
                    if (minMaxValue != null)
                    {

                        int min = 0;
                        if (minMaxValue.Count() > 0)
                        {
                            // A piece that does not parse leaves the bound at 0, so "a" adds 0 and
                            // "a-2" adds 0, 1, 2; int.TryParse accepts surrounding spaces.
                            int.TryParse(minMaxValue[0], out min);
                        }
                        else
                        {
                            min = -1;
                        }

                        int max = 0;
                        if (minMaxValue.Count() > 1)
                        {
                            int.TryParse(minMaxValue[1], out max);
                        }
                        else
                        {
                            max = min;
                        }

                        if (min == -1)
                        {
                            return returnList;
                        }

                        // A reversed range such as "5-3" adds nothing, pieces after a second dash
                        // are ignored, and repeats are kept, so "1,1" yields 1, 1.
                        for (int count = min; count <= max; count++)
                        {
                            returnList.Add(count);
                        }
                    }
                }
            }
            
            return returnList;
        }

        public virtual void RemoveDevices(string port)
        {
            
        }

        /// <summary>
        /// Nothing in this class assigns _MuxCount, so it stays 0 unless a derived class sets it.
        /// </summary>
        public virtual int GetMuxCount()
        {
            return _MuxCount;
        }


        public virtual void ReleaseInstance()
        {
        }
        #endregion

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clearing the list leaves lists already returned by GetDeviceList untouched, since they
        /// keep their own references to the identities; ConnectionProperties is the object passed
        /// to Initialize, so the caller's instance is disposed too.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                #region Clean up Other managed resources

                if (_DeviceList != null)
                {
                    _DeviceList.Clear();
                    _DeviceList = null;
                }

                #region Clean up Device Info Collection

                if (ConnectionProperties != null)
                {
                    ConnectionProperties.Dispose();
                    ConnectionProperties = null;
                }

                #endregion

                #region Clean up Error Collection

                if (ErrorCollection != null)
                {
                    ErrorCollection.Clear();
                    ErrorCollection = null;
                }
                #endregion

                #endregion
            }
        }
    }
}
