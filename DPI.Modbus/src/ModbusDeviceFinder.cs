/*
 * Searches for Modbus devices over a channel described by named connection properties. Initialize
 * parses the list of addresses to poll and estimates a per-device poll timeout from the serial
 * settings, which gives the total time the search may take. Find resolves the channel definition
 * from the shared DeviceRegistry, creates and initializes a data source for the search, and hands
 * control to PollDevice once that succeeds. PollDevice is virtual and does nothing here. The
 * created data source's channel traffic events are re-raised to this finder's subscribers.
 * Initialize should run before Find because Find reads the stored connection properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Threading;
using SOLRELIO;
using SOLRELIO.Definitions;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.DataAccess;
using System.Reflection;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    /// <summary>
    ///  Modbus Device Finder Class
    /// </summary>
    public class ModbusDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        #region Private

        #region Fields
        /// <summary>
        /// single device poll time out
        /// </summary>
        protected Int32 _SingleDevicePollTimeOut;

        #endregion Fields

        #endregion Private

        #region Protected

        #region Fields

        /// <summary>
        /// addresses of the devices to poll
        /// </summary>
        protected List<int> _DeviceAddressList;

        /// <summary>
        /// data source of modbus
        /// </summary>
        protected IModbusDataSource _DataSource;
        #endregion Fields

        #endregion Protected

        #region Public

        #region Internet

        /// <summary>
        /// Get Data Source
        /// </summary>
        public IDataSource DataSource { get { return _DataSource; } }

        /// <summary>
        /// EVENT
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
        #endregion Internet

        /// <summary>
        /// ModBusDeviceFinder::ModBusDeviceFinder()
        /// </summary>
        public ModbusDeviceFinder()
        {
            // The list starts empty so Count is valid before Initialize replaces it with the
            // parsed address set.
            _DeviceAddressList = new List<int>();
        }

        /// <summary>
        /// gets the remaining time of the device find
        /// </summary>
        /// <returns>remaining time</returns>
        public int GetTimeRemaining()
        {
            // TimeRemaining is set in Initialize as the address count times the single poll
            // timeout.
            return (int)base.TimeRemaining;
        }

        /// <summary>
        /// polls the device
        /// </summary>
        protected virtual void PollDevice()
        {
            // Find calls this only after a data source initialized successfully; a derived finder
            // overrides it to do the actual polling.
            return;
        }

        /// <summary>
        /// Find the devices
        /// </summary>
        public virtual void Find()
        {
            // A local is used so the catch block can tell a newly created data source from the one
            // already stored in _DataSource.
            IModbusDataSource modbusDataSource = null;
            try
            {
                // Errors and any stop request left over from an earlier search are cleared before
                // this run starts.
                base.ErrorCollection.Clear();
                _IsStop = false;
                base.IsInProgres = true;

                if (_DataSource != null)
                {
                    // The previous data source's address is reset, so GetCurrentPollAddress
                    // reports 0 while the new search is being set up.
                    _DataSource.Address = 0;
                }

                if (this.ConnectionProperties == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Connection properties information not found..");
                    base.IsInProgres = false;
                    return;
                }

                // The connection type string selects both the device-list handling and the channel
                // definition below.
                String connectionType = this.ConnectionProperties["CONNECTIONTYPE"];
                // Only this exact connection type starts with a fresh device list; for other
                // types, devices found earlier stay in the list.
                if (connectionType.Equals(@"solrelio.modbus.serial.rtuSlave"))
                {
                    base.DeviceList = new DeviceIdentifierList();
                }

                // If no channel definition exists for the type, the search ends with IsInProgres
                // cleared and nothing added to ErrorCollection.
                ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
                if (channelDefinition == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Initialize the ChannelDefinition for the type " + this.ConnectionProperties["CONNECTIONTYPE"]);
                    base.IsInProgres = false;
                    return;
                }

                // The data source type used for finding devices is named by the channel definition
                // and created by reflection. It is null when the type does not implement
                // IModbusDataSource.
                modbusDataSource = Activator.CreateInstance(TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType)) as IModbusDataSource;
                if (modbusDataSource == null)
                {
                    Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Initialize ModbusDataSource");
                    base.IsInProgres = false;
                    return;
                } 

                DiagnosticInfo error = null;

                // The source is marked as a device-find caller and given its configuration,
                // properties and an identity built from the same properties before Initialize
                // runs.
                modbusDataSource.CallingSourceName = CallingSource.DeviceFind;
                modbusDataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                modbusDataSource.ConnectionProperties = this.ConnectionProperties;
                modbusDataSource.Identity = new ModbusDeviceIdentity(this.ConnectionProperties);
                error = modbusDataSource.Initialize();

                // The search continues only when Initialize returned a Good status and no stop was
                // requested during initialization.
                if (error != null && StatusCode.IsGood(error.StatusCode) && !_IsStop)
                {
                    // The source is stored before the handler is attached and PollDevice runs, so
                    // the catch block does not dispose it if either step throws.
                    _DataSource = modbusDataSource;
                    modbusDataSource.Channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;
                    // On this path Find leaves IsInProgres set; the polling code is responsible
                    // for ending the search.
                    this.PollDevice();
                }
                else
                {
                    base.IsInProgres = false;
                    // The error is recorded and the new source is disconnected and disposed only
                    // when Initialize returned a diagnostic. A null result just ends the search.
                    if (error != null)
                    {
                        this.ErrorCollection.Add(error);

                        if (modbusDataSource != null)
                        {
                            modbusDataSource.Disconnect();
                            modbusDataSource.Dispose();
                            modbusDataSource = null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + exception.Message, exception);
                base.IsInProgres = false;
                // A source that already became _DataSource is kept, so an exception during polling
                // does not tear down the finder's active data source.
                if (modbusDataSource != null && modbusDataSource != _DataSource)
                {
                    modbusDataSource.Disconnect();
                    modbusDataSource.Dispose();
                    modbusDataSource = null;
                }
            }
        }

        /// <summary>
        ///  Reset the device
        /// </summary>
        public virtual void Reset()
        {
        }
        #endregion Public

        #region Private
        /// <summary>
        /// Channel traffic is passed on unchanged, and the null check skips raising the event when
        /// nothing is subscribed.
        /// </summary>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)        
        {
            // Fire the event
            if(OnTrafficUpdatedBackEvent!=null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties,bufferData);
            }
        }

        /// <summary>
        /// Gets the delta time out of Rtu based on the baudrate.
        /// </summary>
        /// <param name="baudrate">baudrate of the device</param>
        /// <returns>delta time out value</returns>
        private int GetRtuTimeOutDelta(int baudrate)
        {
            // This value multiplies the RTU frame time: 19200 and 38400 baud give 4, 9600 gives 3,
            // and every other rate, including unlisted ones, gives 2.
            switch (baudrate)
            {
                case 19200:
                case 38400:
                    return 4;
                case 9600:
                    return 3;
                case 1200:
                case 2400:
                case 4800:
                    return 2;
                default:
                    return 2;
            }
        }
        #endregion Private

        #region IDeviceFinder Members

        /// <summary>
        /// initializes the device finder.
        /// </summary>
        /// <param name="connectionProperties">connection properties for the finder</param>
        public override void Initialize(NamedProperties connectionProperties)
        {

            try
            {
                base.Initialize(connectionProperties);


                string addressSet;

                // When ADDRESSSET is missing, addressSet stays null and is passed on to the parser
                // as null.
                this.ConnectionProperties.TryGetValue("ADDRESSSET", out addressSet);
                _DeviceAddressList = base.ParseToStringList(Convert.ToString(addressSet));

                // This 1000 ms default is kept for connection types that contain neither "ascii"
                // nor "rtu"; for bluetooth-only names the bit count is computed but not used.
                Int32 timeOut = 1000;

                String connectionType = this.ConnectionProperties["CONNECTIONTYPE"];
                // The match is case-sensitive.
                if (connectionType.Contains("ascii") || connectionType.Contains("rtu") || connectionType.Contains("bluetooth"))
                {
                    // Calculate the total bits
                    int baudrate = Convert.ToInt32(this.ConnectionProperties["BAUDRATE"]);
                    // The stop-bit count comes from STOPBITS, and any non-zero PARITY value adds
                    // exactly one bit.
                    int stopBits = Convert.ToInt32(this.ConnectionProperties["STOPBITS"]);
                    int parityBits = Convert.ToInt32(this.ConnectionProperties["PARITY"]);
                    int dataBits = 8;
                    // For example, with 1 stop bit the frame has 10 bits, or 11 bits when parity
                    // is on.
                    int totalBits = 1 + dataBits + stopBits; // Start bit 1 + 8 bits of data + parity 0, 1 or 2 bits + stop 1 or 2 bit

                    //If parity is present add the parityBit
                    if (parityBits != 0)
                    {
                        totalBits = totalBits + 1;
                    }

                    if (connectionType.Contains("ascii"))
                    {
                        //Calculate BitTime by dividing baudrate by totalBits. 
                        float bitTime = (float)baudrate / (float)totalBits; // 19200/9 = 2133.33         
                        //Calculate the character time by dividing 60 by BitTime.
                        float chars = 60f / bitTime;
                        //Usual ASCII response from a real device contains 25 chars. 
                        //Bytes that have to be transmitted by the modem.
                        float Car1 = 25f;
                        //Bytes that have to be transmitted by the bluetooth device.
                        float Car2 = 25f;
                        // Worked example at 19200 baud and 10 bits: bitTime is 1920 and chars is
                        // 0.03125, so each Cpm is 0.78125. The timeout is then 1000 × (1.5 +
                        // 1.5625) = 3062.5, which truncates to 3062 ms.
                        float Cpm1 = Car1 * chars;
                        float Cpm2 = Car2 * chars;
                        //PLC 
                        float Turnaround = 1.5f;
                        //Set the timeout divicident upto milliseconds and set it to the poll timeout. 
                        timeOut = (Int32)(1000f * (Turnaround + Cpm1 + Cpm2));
                    }
                    else if (connectionType.Contains("rtu"))
                    {
                        // This is the seconds per character; at 9600 baud and 10 bits it is about
                        // 0.0010417.
                        float chars = (float)totalBits / (float)baudrate;
                        // The character time is scaled by 257 (chars + 256 × chars) and by the
                        // delta. At 9600 baud with 10 bits: 0.0010417 × 257 × 3 × 1000 = 803.1,
                        // which truncates to 803 ms.
                        timeOut = (Int32)(1000f * (GetRtuTimeOutDelta(baudrate) * (chars + chars * 256f)));
                    }
                }

                // The extra 10 ms is added to every case, so the default becomes 1010 ms and the
                // 9600-baud RTU case becomes 813 ms. With five addresses that case gives a
                // TimeRemaining of 4065.
                _SingleDevicePollTimeOut = timeOut + 10;//Adding safe 10 to the timeout.//Only in case of finders not regular data source.

                //Total time = single poll time * number of polls. 
                base.TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
            }
            catch (Exception exception)
            {
                // The exception is logged and swallowed. Values assigned before the failure, such
                // as a replaced address list, keep their new values, and TimeRemaining may be left
                // unchanged.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + exception.Message, exception);
            }
        }

        /// <summary>
        /// gets the device poll address
        /// </summary>
        /// <returns>poll address</returns>
        public int GetCurrentPollAddress()
        {
            // This returns 0 before any Find has stored a data source.
            if (_DataSource == null)
            {
                return 0;
            }

            // Find resets this address to 0 at the start of each search.
            return _DataSource.Address;
        }
        #endregion

        #region Protected

        #region Abstract Methods
        /// <summary>
        /// The address list is cleared and the stored data source is disposed before the base class
        /// releases its own resources.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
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
        #endregion Abstract Methods
        #endregion Protected

        #region IDeviceFinder Members


        /// <summary>
        /// These explicit interface members forward to the base class. ConnectionProperties can
        /// also be replaced through the interface.
        /// </summary>
        NamedProperties IDeviceFinder.ConnectionProperties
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

        /// <summary>
        /// Returns the base error collection, which Find clears at the start of each search and
        /// adds to when Initialize fails.
        /// </summary>
        DiagnosticInfoCollection IDeviceFinder.GetErrors()
        {
            return base.GetErrors();

        }

        /// <summary>
        /// The progress update is passed to the base class unchanged.
        /// </summary>
        void IDeviceFinder.UpdateProgress(bool progress)
        {
            base.UpdateProgress(progress);
        }


        #endregion
    }
}
