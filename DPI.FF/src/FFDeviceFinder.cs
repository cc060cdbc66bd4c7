/*
 * Searches for an FF device over the channel type given by the CONNECTIONTYPE connection property.
 * Initialize parses ADDRESSSET into the list of addresses to poll and sizes the time budget from
 * that list. Find builds and initializes a new data source from the registry's channel definition
 * and swaps it in for the previous one. It then relays that data source's channel traffic through
 * OnTrafficUpdatedBackEvent and calls PollDevice, which is empty here and virtual.
 * GetCurrentPollAddress reports the data source's address, which Find resets to -1. Dispose
 * releases the address list and the data source.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Util;

namespace SOLRELIO.FF
{
    public class FFDeviceFinder : DeviceFinderBase,IDeviceFinder
    {
        /// <summary>
        /// Collection of device address from addresset in query.
        /// </summary>
        protected List<int> _DeviceAddressList;

        /// <summary>
        /// Single device time out
        /// </summary>
        protected int _SingleDevicePollTimeOut;

        /// <summary>
        /// Time-out that will force the logic to go onto next retry
        /// </summary>
        private const float _SingleRetryTime = 2.8f;


        /// <summary>
        /// Data source of the last successful Find. The next successful Find unhooks it from
        /// traffic relaying, disposes it and replaces it.
        /// </summary>
        protected IFFDataSource _DataSource;
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        public IDataSource DataSource
        {
            get { return _DataSource; }
        }
        public FFDeviceFinder() : base()
        {
            _DeviceAddressList = new List<int>();
        }
        public int GetTimeRemaining()
        {
            return TimeRemaining;
        }
        /// <summary>
        /// Find calls this only after a data source has initialized with a good status and no stop
        /// was requested.
        /// </summary>
        protected virtual void PollDevice()
        {
        }
        public virtual void Reset()
        {
        }
        public virtual void Find()
        {
            DiagnosticInfo diagnosticInfo = null;
            ErrorCollection.Clear();
            // Each search starts with no recorded errors and no stop request. _IsStop is checked
            // again after initialization, so a stop that arrives during it causes the new data
            // source to be discarded.
            _IsStop = false;
            IsInProgres = true;
            // -1 marks the previous data source as polling no address, which is what
            // GetCurrentPollAddress then reports.
            if (_DataSource != null)
                _DataSource.Address = -1;
            if (ConnectionProperties == null)
            {
                IsInProgres = false;
                return;
            }
            string connectionType = ConnectionProperties["CONNECTIONTYPE"];
            ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
            if (channelDefinition == null)
            {
                Log.Debug(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                IsInProgres = false;
                return;
            }
            // A new data source is created for every Find, from the channel definition's finder
            // type and configuration path.
            var dataSource = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IFFDataSource;
            if (dataSource == null)
            {
                Log.Debug("Failed to Initialize FFDataSource");
                IsInProgres = false;
                return;
            }
            dataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
            dataSource.ConnectionProperties = ConnectionProperties;
            dataSource.Identity = new DeviceIdentity(ConnectionProperties);
            diagnosticInfo = dataSource.Initialize();
            if (dataSource.Channel == null)
            {
                Log.Debug("Failed to create Chennel");
                IsInProgres = false;
                return;
            }
            // On success the old data source's handler is removed before it is disposed, so its
            // channel stops feeding this finder's event.
            if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode) && !_IsStop)
            {
                if (_DataSource != null)
                {
                    if (_DataSource.Channel != null)
                        _DataSource.Channel.OnTrafficUpdatedEvent -= new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                    _DataSource.Dispose();
                }
                _DataSource = dataSource;
                dataSource.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                PollDevice();
            }
            else
            {
                // On failure the diagnostic is kept for GetErrors and the new data source is
                // disposed. The previous _DataSource stays in place.
                if (diagnosticInfo != null)
                    ErrorCollection.Add(diagnosticInfo);
                dataSource.Dispose();
                IsInProgres = false;
            }
        }

        void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            if (OnTrafficUpdatedBackEvent != null)
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
        }

        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            string addressSet = null;
            ConnectionProperties.TryGetValue("ADDRESSSET", out addressSet);
            _DeviceAddressList = ParseToStringList(Convert.ToString(addressSet));
            // The budget is 2.8 × 1000 × 2, about 5600 ms per address. With three addresses in
            // ADDRESSSET, TimeRemaining is about 16800.
            _SingleDevicePollTimeOut = (int)(_SingleRetryTime * 1000 * 2);
            this.TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
        }

        public int GetCurrentPollAddress()
        {
            // -1 when no data source exists, matching the value Find sets before each search.
            if (_DataSource == null)
                return -1;
            return _DataSource.Address;
        }
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_DeviceAddressList != null)
                {
                    _DeviceAddressList.Clear();
                    _DeviceAddressList = null;
                }
                // if looking for the device the close the data source.
                if (_DataSource != null)
                {
                    _DataSource.Dispose();
                    _DataSource = null;
                }
            }
            base.Dispose(isDisposable);
        }

        /// <summary>
        /// The explicit interface members only forward to the base class.
        /// </summary>
        NamedProperties SOLRELIO.Network.IDeviceFinder.ConnectionProperties
        {
            get
            {
                return base.ConnectionProperties;
            }
            set
            {
                base.ConnectionProperties = value;
            }
        }

        DiagnosticInfoCollection SOLRELIO.Network.IDeviceFinder.GetErrors()
        {
            return base.GetErrors();
        }

        void SOLRELIO.Network.IDeviceFinder.UpdateProgress(bool progress)
        {
            base.UpdateProgress(progress);
        }
    }
}
