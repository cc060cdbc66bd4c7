/*
 * Locates an RTSACP device over the channel named by the CONNECTIONTYPE connection property. Reset
 * and Find follow the same path: look up the channel definition, create the finder data source by
 * reflection, give it the shared connection properties and initialize it. A good result, unless a
 * stop was requested, is kept in _DataSource and its channel's traffic events are forwarded
 * through OnTrafficUpdatedBackEvent. After that, Reset calls ResetMUX and Find calls PollDevice;
 * both are virtual hooks that do nothing here. Initialize sets the single-device poll timeout, and
 * Dispose releases the kept data source.
 */
using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// This class is used to find an RTSACP device based on the communication
    /// setting provide to the device finder
    /// </summary>
    public class RTSACPDeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        #region Constants

        private const float _SingleRetryTime = 2.8f;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Zero until Initialize runs, which sets it to 5600.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 0;
        protected List<int> _ChannelNumberList = null;
        /// <summary>
        /// The data source kept after a successful Reset or Find; its Address is what
        /// GetCurrentPollAddress reports.
        /// </summary>
        protected IRTSACPDataSource _DataSource = null;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the RTS data source.
        /// </summary>
        /// <value>
        /// The RTS data source.
        /// </value>
        public IDataSource DataSource
        {
            get
            {
                // Null until a Reset or Find succeeds, and again after Dispose.
                return _DataSource;
            }
        }

        #endregion Properties

        /// <summary>
        /// Occurs when [on traffic updated back event].
        /// </summary>
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPDeviceFinder"/> class.
        /// </summary>
        public RTSACPDeviceFinder()
        {
            _ChannelNumberList = new List<int>();
        }

        #endregion Constructors

        #region Methods
        public  int GetTimeRemaining()
        {
            return base.TimeRemaining;
        }
        /// <summary>
        /// Polls the device.
        /// </summary>
        /// <returns></returns>
        protected virtual DiagnosticInfo PollDevice()
        {
            // In Find, a null result leaves the new data source stored and adds nothing to
            // ErrorCollection.
            return null;
        }

        /// <summary>
        /// Resets the MUX.
        /// </summary>
        protected virtual void ResetMUX()
        {
        }

        /// <summary>
        /// Reset the RTSACPDevice Finder
        /// </summary>
        public virtual void Reset()
        {
            // Each Reset starts a fresh attempt: errors cleared, stop request withdrawn, finder
            // marked in progress; each early return below sets it back to not in progress.
            ErrorCollection.Clear();
            _IsStop = false;
            IsInProgres = true;

            if (_DataSource != null)
            {
                // -1 is the same value GetCurrentPollAddress gives when there is no data source,
                // so no stale address is reported during the attempt.
                _DataSource.Address = -1;
            }

            if (ConnectionProperties == null)
            {
                Log.Error("Connection properties information not found..");
                IsInProgres = false;
                return;
            }

            // The connection type selects the channel definition, which names the data source type
            // and configuration path used for finding.
            string type = ConnectionProperties["CONNECTIONTYPE"];

            ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition(type);

            if (channel == null)
            {
                Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}",ConnectionProperties["CONNECTIONTYPE"]));
                IsInProgres = false;
                return;
            }

            Type t = TypeLoader.LoadType(channel.DeviceFinderDataSourceType);
            // A type that does not implement IRTSACPDataSource makes the as-cast yield null, which
            // is logged and ends the attempt.
            IRTSACPDataSource dataSource = Activator.CreateInstance(t) as IRTSACPDataSource;

            if (dataSource == null)
            {
                Log.Error("Failed to Initialize RTSACPDataSource");
                IsInProgres = false;
                return;
            }

            DiagnosticInfo retValue = null;

            dataSource.ConfigurationPath = channel.DeviceFinderDataSourceConfigurationPath;
            dataSource.ConnectionProperties = ConnectionProperties;
            dataSource.Identity = new DeviceIdentity(ConnectionProperties);

            retValue = dataSource.Initialize();

            // When _IsStop is set, even a good result is not kept and falls through to the branch
            // below.
            if ((retValue != null) && StatusCode.IsGood(retValue.StatusCode) && !_IsStop)
            {
                _DataSource = dataSource;

                // From here on, traffic on the new channel reaches OnTrafficUpdatedBackEvent
                // subscribers through ChannelTrafficUpdatedEvent.
                dataSource.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);

                // ResetMUX runs only after the new data source is kept and subscribed.
                ResetMUX();
            }
            else if (retValue != null)
            {
                // Any non-null result that was not kept, good or not, is recorded, and the new
                // data source is disconnected and disposed; a null result records nothing.
                ErrorCollection.Add(retValue);

                if (dataSource != null)
                {
                    dataSource.Disconnect();
                    dataSource.Dispose();
                    dataSource = null;
                }
            }
        }

        /// <summary>
        /// Method used to find device
        /// </summary>
        public virtual void Find()
        {
            try
            {
                ErrorCollection.Clear();
                _IsStop = false;
                IsInProgres = true;

                if (_DataSource != null)
                {
                    _DataSource.Address = -1;
                }

                if (ConnectionProperties == null)
                {
                    Log.Error("Connection properties information not found..");
                    IsInProgres = false;
                    return;
                }

                string type = ConnectionProperties["CONNECTIONTYPE"];

                ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition(type);

                if (channel == null)
                {
                    Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
                    IsInProgres = false;
                    return;
                }

                Type t = TypeLoader.LoadType(channel.DeviceFinderDataSourceType);
                IRTSACPDataSource dataSource = Activator.CreateInstance(t) as IRTSACPDataSource;

                if (dataSource == null)
                {
                    Log.Error("Failed to Initialize RTSACPDataSource");
                    IsInProgres = false;
                    return;
                }

                DiagnosticInfo retValue = null;

                dataSource.ConfigurationPath = channel.DeviceFinderDataSourceConfigurationPath;
                dataSource.ConnectionProperties = ConnectionProperties;
                dataSource.Identity = new DeviceIdentity(ConnectionProperties);

                retValue = dataSource.Initialize();

                if ((retValue != null) && StatusCode.IsGood(retValue.StatusCode) && !_IsStop)
                {
                    // The handler is detached from the old data source's channel before it is
                    // replaced; removing a freshly built delegate works because delegates for the
                    // same method and target compare equal.
                    if (_DataSource != null && _DataSource.Channel != null)
                    {
                        _DataSource.Channel.OnTrafficUpdatedEvent -= new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);
                    }

                    _DataSource = dataSource;

                    dataSource.Channel.OnTrafficUpdatedEvent += new OnTrafficUpdateDelegate(ChannelTrafficUpdatedEvent);

                    try
                    {
                        // PollDevice's result replaces the Initialize result, so the checks below
                        // judge the poll; if it throws, retValue stays the good Initialize result.
                        retValue = PollDevice();
                    }
                    catch (Exception e)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
                    }
                }
                // Error codes release the data source; one already stored in _DataSource is
                // disposed but the field still refers to it. A data source that was not stored is
                // only disconnected, as disposing it would clear the finder's shared properties.
                if ((retValue != null) && StatusCode.IsError(retValue.StatusCode))
                {
                    ErrorCollection.Add(retValue);

                    if (dataSource != null)
                    {
                        dataSource.Disconnect();
                        dataSource.Dispose();
                        dataSource = null;
                    }
                }
                else if (dataSource != _DataSource)
                {
                    // Reached when the result is null or not an error but the new data source was
                    // not kept, as with a non-good Initialize status or a stop request.
                    dataSource.Disconnect();
                    dataSource = null;
                }
            }
            catch (Exception e)
            {
                // Find resets IsInProgres only on its early returns; after this catch or a normal
                // finish the flag stays true.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
            }
        }

        /// <summary>
        /// Forwards the updated event.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        /// <param name="bufferData">The buffer data.</param>
        private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // The null check keeps a channel event from throwing when no one subscribes to the
            // finder's event.
            if (OnTrafficUpdatedBackEvent != null)
            {
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        /// <summary>
        /// Gets the RTSACP RTU standard timeout.
        /// </summary>
        /// <param name="baudrate">The baudrate.</param>
        /// <returns></returns>
        private int GetRtuTimeOutDelta(int baudrate)
        {
            Guard.ArgumentNotNull(baudrate, "baudrate");

            // Integer division drops the remainder: 115200 gives 96 and 9600 gives 8.
            int n = baudrate / 1200;
            return n;
        }

        /// <summary>
        /// Initializes the specified connection properties.
        /// </summary>
        /// <param name="connectionProperties">The connection properties.</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);

            int nParity = 1;
            int nBaudrate = 115200;
            int n = 8;
            int startBit = 1;
            // Counts the bits per character: 1 + 8 + 1 = 10, and the increment makes it 11.
            int nStopBit = startBit + n + nParity;
            nStopBit++;
            // With these constants fInterval = 11 / 115200, about 0.0000955.
            float fInterval = (float)nStopBit / (float)nBaudrate;

            int _SingleFrameTimeOut = 1000;
            string type = ConnectionProperties["CONNECTIONTYPE"];
            // string.Contains is an ordinal, case-sensitive substring match on the connection
            // type.
            if (type.Contains("solrelio.rtsacp.serial.bluetooth"))
                _SingleFrameTimeOut = (int)(1000.0f * (GetRtuTimeOutDelta(nBaudrate) * (fInterval + (fInterval * 256))));
            else
                _SingleFrameTimeOut = (int)(1000.0f * (fInterval + 1.0f));

            // The poll timeout is 5600 for every connection type.
            _SingleDevicePollTimeOut = 5600;
        }

        /// <summary>
        /// Gets the current poll address.
        /// </summary>
        /// <returns></returns>
        public int GetCurrentPollAddress()
        {
            // Returns -1 when there is no data source, and -1 while Reset or Find is running,
            // since both set the address to -1.
            return (_DataSource != null) ? _DataSource.Address : -1;
        }

        /// <summary>
        /// Derived class should override this method to dispose/cleanup the resources allocated in the derived context.
        /// </summary>
        /// <param name="isDisposable">if set to <c>true</c> [is disposable].</param>
        protected override void Dispose(bool isDisposable)
        {
            // The kept data source is disposed only on the explicit-dispose path; base disposal
            // runs in both cases.
            if (isDisposable)
            {
                if (_DataSource != null)
                {
                    _DataSource.Dispose();
                    _DataSource = null;
                }
            }

            base.Dispose(isDisposable);
        }

        #endregion Methods
    }
}
