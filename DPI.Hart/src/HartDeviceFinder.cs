/*
 * Discovers devices on a connection described by named properties. Initialize reads the address
 * set and serial settings and derives TimeRemaining from the address count. Reset and Find then
 * resolve a data source type from the channel definition for CONNECTIONTYPE and initialize it. On
 * success each makes it the current data source and subscribes to its channel traffic, which
 * ChannelTrafficUpdatedEvent forwards to OnTrafficUpdatedBackEvent. Reset ends by calling ResetMUX
 * and Find by calling PollDevice; both are empty virtual hooks here. Both methods stop with a
 * logged error when ConnectionProperties is null.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class HartDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        #region Public Properties

        /// <summary>
        /// Exposes the current data source only as IDataSource. It is null until a Reset or Find
        /// initializes one successfully, and again after Dispose.
        /// </summary>
        public IDataSource DataSource
        {
            get { return _DataSource; }
        }

        #endregion

        #region Export Events

        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        #endregion

        #region Protected Fields

        /// <summary>
        /// Addresses to poll, filled by Initialize from ADDRESSSET; its count sets TimeRemaining.
        /// </summary>
        protected List<int> _DeviceAddressList = null;
        /// <summary>
        /// Budget per polled address; Initialize sets it to 5600.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 0;
        protected List<int> _ChannelNumberList = null;
        private const float _SingleRetryTime = 2.8f;
        protected IHartDataSource _DataSource = null;
         
        #endregion
       
        #region Constructors

        public HartDeviceFinder()
        {
            _DeviceAddressList = new List<int>();
            _ChannelNumberList = new List<int>();
        }

        #endregion               

        #region Public Methods

        /// <summary>
        /// Returns the timeoutremaining.
        /// </summary>
        /// <returns></returns>
        public int GetTimeRemaining()
        {
            // Returns the value Initialize set, for example 3 addresses times 5600 gives 16800.
            return TimeRemaining;
        }

        /// <summary>
        /// Polls the device. This will check we get the response from slave device 
        /// or not.
        /// </summary>
        protected virtual void PollDevice()
        {

        }

        /// <summary>
        /// This resets the MUX.
        /// </summary>
        protected virtual void ResetMUX()
        { }
   
        /// <summary>
        /// Resets the Finder.
        /// </summary>
        public virtual void Reset()
        {
            // Clears errors from an earlier run and marks work in progress; every early return
            // below sets IsInProgres back to false.
            ErrorCollection.Clear();
            _IsStop = false;
            IsInProgres = true;
            // -1 marks that no address is being polled, the same value GetCurrentPollAddress
            // reports when there is no data source.
            if (_DataSource != null)
                _DataSource.Address = -1;
            if (ConnectionProperties == null)
            {
                Log.Error("Connection properties information not found..");
                IsInProgres = false;
                return;
            }

            string strConnectionType = ConnectionProperties["CONNECTIONTYPE"];
            ChannelDefinition channelDef = DeviceRegistry.Configuration.GetChannelDefinition(strConnectionType);
            if (channelDef == null)
            {
                Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                IsInProgres = false;
                return;
            }

            // The type is resolved by name from the channel definition and created through its
            // parameterless constructor; the as-cast yields null for a type that does not
            // implement IHartDataSource.
            Type dataSourceType = TypeLoader.LoadType(channelDef.DeviceFinderDataSourceType);

            IHartDataSource hdds = Activator.CreateInstance(dataSourceType) as IHartDataSource;
            if (hdds == null)
            {
                Log.Error("Failed to Initialize HartDataSource");
                IsInProgres = false;
                return;
            }

            DiagnosticInfo di = null;
            // Path, properties and identity must be set before Initialize, which reads them to
            // open the channel.
            hdds.ConfigurationPath = channelDef.DeviceFinderDataSourceConfigurationPath;
            hdds.ConnectionProperties = ConnectionProperties;
            hdds.Identity = new DeviceIdentity(ConnectionProperties);
            di = hdds.Initialize();
            // The new source is adopted only when Initialize reports a good status and _IsStop was
            // not set in the meantime.
            if (di != null && StatusCode.IsGood(di.StatusCode) && !_IsStop)
            {
                // The handler on the old channel is removed before the swap, so a replaced source
                // no longer forwards traffic and the finder never holds two subscriptions.
                if (_DataSource != null && _DataSource.Channel != null)
                    _DataSource.Channel.OnTrafficUpdatedEvent -= new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                _DataSource = hdds;
                hdds.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                ResetMUX();
            }
            else if (di != null)
            {
                // On a bad status the diagnostic is kept in ErrorCollection and the new source is
                // disconnected and disposed, leaving the previous _DataSource in place. When
                // Initialize returns null, neither branch runs.
                ErrorCollection.Add(di);
                if (hdds != null)
                {
                    hdds.Disconnect();
                    hdds.Dispose();
                    hdds = null;
                }
            }
        }   

        /// <summary>
        /// Finds the device in given network.
        /// </summary>
        public virtual void Find()
        {
            // Repeats the setup steps of Reset one for one; only the last call differs, PollDevice
            // instead of ResetMUX.
            ErrorCollection.Clear();
            _IsStop = false;
            IsInProgres = true;
            if (_DataSource != null)
                _DataSource.Address = -1;
            if (ConnectionProperties == null)
            {
                Log.Error("Connection properties information not found..");
                IsInProgres = false;
                return;
            }

            string strConnectionType = ConnectionProperties["CONNECTIONTYPE"];
            ChannelDefinition channelDef = DeviceRegistry.Configuration.GetChannelDefinition(strConnectionType);
            if (channelDef == null)
            {
                Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                IsInProgres = false;
                return;
            }

            Type dataSourceType = TypeLoader.LoadType(channelDef.DeviceFinderDataSourceType);

            IHartDataSource hdds = Activator.CreateInstance(dataSourceType) as IHartDataSource;
            if (hdds == null)
            {
                Log.Error("Failed to Initialize HartDataSource");
                IsInProgres = false;
                return;
            }

            DiagnosticInfo di = null;
            hdds.ConfigurationPath = channelDef.DeviceFinderDataSourceConfigurationPath;
            hdds.ConnectionProperties = ConnectionProperties;
            hdds.Identity = new DeviceIdentity(ConnectionProperties);
            di = hdds.Initialize();
            if (di != null && StatusCode.IsGood(di.StatusCode) && !_IsStop)
            {
                if (_DataSource != null && _DataSource.Channel != null)
                    _DataSource.Channel.OnTrafficUpdatedEvent -= new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                _DataSource = hdds;
                hdds.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                PollDevice();
            }
            else if (di != null)
            {
                ErrorCollection.Add(di);
                if (hdds != null)
                {
                    hdds.Disconnect();
                    hdds.Dispose();
                    hdds = null;
                }
            }
        } 

        /// <summary>
        /// Implements the ChannelTrafficUpdatedEvent method. This will call 
        /// the OnTrafficUpdatedBackEvent event.
        /// </summary>
        /// <param name="connectionProperties"></param>
        /// <param name="bufferData"></param>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, DataAccess.IOBuffer bufferData)
        {
            // With no subscribers the event is null, so raising it is skipped.
            if (OnTrafficUpdatedBackEvent != null)
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
        }

        /// <summary>
        /// This method returns the RtuTimout for Delta based on Baudrate.
        /// </summary>
        /// <param name="baudrate"></param>
        /// <returns></returns>
        private int GetRtuTimeOutDelta(int baudrate)
        {
            Guard.ArgumentNotNull(baudrate, "baudrate");
            // Integer division: 1200 gives 1 and 9600 gives 8, while any rate below 1200 gives 0.
            int timeoutDelta = baudrate / 1200;
            return timeoutDelta;
        }

        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            //Initializing Addresses to check..
            string strAddresses = null;
            // ADDRESSSET is optional here; TryGetValue does not throw when the key is missing.
            ConnectionProperties.TryGetValue("ADDRESSSET", out strAddresses);
            _DeviceAddressList = ParseToStringList(Convert.ToString(strAddresses));
            //Setting timeoutvalues
            int baudrate = Convert.ToInt32(ConnectionProperties["BAUDRATE"]);
            int stopbits = Convert.ToInt32(ConnectionProperties["STOPBITS"]);
            int databits = 8;
            // One start bit, 8 data bits, the STOPBITS value and one check bit; with 1 stop bit
            // this is 11.
            int bitsPerByte = (int)(1/*startBit*/
                                    + databits /*databits*/
                                    + stopbits /*stopbits*/);
            bitsPerByte += 1;//CheckBit


            // At 1200 baud with 11 bits a byte takes about 0.00917 s.
            float secondsPerByte = (float)bitsPerByte / (float)baudrate;
            int RtuTimeout = 1000;
            string strConnectionType = ConnectionProperties["CONNECTIONTYPE"];
            // Example at 1200 baud with 11 bits: for bel202 the delta is 1, and 257 bytes at about
            // 0.00917 s truncate to 2356. The other branch gives 1000 × 1.00917, truncated to
            // 1009.
            if (strConnectionType.Contains("solrelio.hart.serial.bel202"))
            {
                RtuTimeout = (int)(1000 * (GetRtuTimeOutDelta(baudrate) * (secondsPerByte + secondsPerByte * 256)));
            }
            else
            {
                RtuTimeout = (int)(1000 * (secondsPerByte + 1));
            }
        
            _SingleDevicePollTimeOut = 5600;
            // Example: 3 addresses give 3 × 5600 = 16800, and an empty address list gives 0.
            TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
        }
        
        /// <summary>
        /// Gets the Current polling Address.
        /// </summary>
        /// <returns></returns>
        public int GetCurrentPollAddress()
        {
            // Returns -1 before any data source is adopted and after Dispose.
            return _DataSource != null ? _DataSource.Address : -1;
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Managed members are released only when isDisposable is true; the base class runs
                // either way.
                if (_DeviceAddressList != null)
                {
                    _DeviceAddressList.Clear();
                    _DeviceAddressList = null;
                }

                if (_DataSource != null)
                {
                    _DataSource.Dispose();
                    _DataSource = null;
                }
            }

            base.Dispose(isDisposable);
        }  
   
        #endregion
    }
}
