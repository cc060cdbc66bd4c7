/*
 * Searches for devices on a channel. Reset and Find share the same setup: clear errors, mark work
 * in progress, reset the kept source's address to -1, then look up the channel definition for the
 * connection type. They create the finder data source type named there, configure it and
 * initialize it. On success the new source replaces _DataSource, the traffic handler moves from
 * the old channel to the new one, and Reset calls ResetMUX while Find calls PollDevice; both hooks
 * are empty here and can be overridden. Otherwise the diagnostic is recorded and the new source is
 * disconnected and disposed.
 */
using System;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.DataAccess;
using SOLRELIO.Util;
using SOLRELIO.Network;
using System.Collections.Generic;
using SOLRELIO.Definitions;

namespace SOLRELIO.XTERS232
{
    public class XTERS232DeviceFinder : DeviceFinderBase, IDeviceFinder
    {
        #region Member Variables

        /// <summary>
        /// Set by Initialize, which fixes it at 5600.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 0;
        protected List<int> _ChannelNumberList = null;

        #endregion

        /// <summary>
        /// The source kept by the last successful Reset or Find. It is replaced only after a Good
        /// initialization that was not stopped, and it is disposed with the finder.
        /// </summary>
        protected IXTERS232DataSource _DataSource = null;

        public SOLRELIO.Network.IDataSource DataSource
        {
            get
            {
                return _DataSource;
            }
        }

        #region  Public & Protected Members

        public XTERS232DeviceFinder()
        {
            _ChannelNumberList = new List<int>();
        }

        /// <summary>
        /// Declared with new, so it hides the base member: only calls made through this type read
        /// base.TimeRemaining here.
        /// </summary>
        new public int GetTimeRemaining()
        {
            return base.TimeRemaining;
        }

        protected virtual void PollDevice()
        {
        }

        protected virtual void ResetMUX()
        {
        }

        /// <summary>
        /// Unlike Find, this has no outer try, so exceptions from type loading, instance creation
        /// or Initialize reach the caller.
        /// </summary>
        public virtual void Reset()
        {
            ErrorCollection.Clear();
            _IsStop = false;
            IsInProgres = true;

            if (_DataSource != null)
            {
                // -1 means no address is being polled; GetCurrentPollAddress returns it until
                // another address is set.
                _DataSource.Address = -1;
            }

            // Without properties the search ends at once, with IsInProgres cleared and nothing
            // added to ErrorCollection.
            if (ConnectionProperties == null)
            {
                Log.Error("Connection properties information not found..");
                IsInProgres = false;
                return;
            }
            var connectionType = ConnectionProperties["CONNECTIONTYPE"];
            var channelDef = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);


            if (channelDef == null)
            {
                Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));

                IsInProgres = false;
                return;
            }

            var DataSourceType = TypeLoader.LoadType(channelDef.DeviceFinderDataSourceType);
            IXTERS232DataSource DataSource = Activator.CreateInstance(DataSourceType) as IXTERS232DataSource;

            if (DataSource == null)
            {
                Log.Error("Failed to Initialize XTERS232DataSource");

                IsInProgres = false;
                return;
            }

            DiagnosticInfo diagnosticInfo = null;
            DataSource.ConfigurationPath = channelDef.DeviceFinderDataSourceConfigurationPath;
            DataSource.ConnectionProperties = ConnectionProperties;
            DataSource.Identity = new DeviceIdentity(ConnectionProperties);
            diagnosticInfo = DataSource.Initialize();

            // If _IsStop was set during Initialize, even a Good result takes the else branch: that
            // diagnostic is added to ErrorCollection and the source is disposed. A null diagnostic
            // matches neither branch, so the source is neither kept nor disposed and IsInProgres
            // stays true.
            if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode) && !_IsStop)
            {
                // Detaches the handler from the previous channel so that traffic is forwarded only
                // from the source being kept.
                if (_DataSource != null && _DataSource != DataSource && _DataSource.Channel != null)
                {
                    _DataSource.Channel.OnTrafficUpdatedEvent -= ChannelTrafficUpdatedEvent;
                }
                _DataSource = DataSource;
                // note may not be required as it is single threaded and the port is shared through this finder in the global invokerata source
                DataSource.Channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;
                ResetMUX();

            }
            else if (diagnosticInfo != null)
            {
                ErrorCollection.Add(diagnosticInfo);
                if (DataSource != null)
                {
                    // Disconnect comes before Dispose. Setting the local to null leaves
                    // _DataSource untouched, so it still holds any earlier source.
                    DataSource.Disconnect();
                    DataSource.Dispose();
                    DataSource = null;
                }
                IsInProgres = false;
            }
        }

        /// <summary>
        /// Performs the same setup as Reset inside an outer try that logs instead of throwing;
        /// after such an exception IsInProgres stays true.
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
                var connectionType = ConnectionProperties["CONNECTIONTYPE"];
                var channelDef = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);


                
                if (channelDef == null)
                {
                    Log.Error(string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));

                    IsInProgres = false;
                    return;
                }

                var DataSourceType = TypeLoader.LoadType(channelDef.DeviceFinderDataSourceType);
                IXTERS232DataSource DataSource = Activator.CreateInstance(DataSourceType) as IXTERS232DataSource;

                if (DataSource == null)
                {
                    Log.Error("Failed to Initialize XTERS232DataSource");

                    IsInProgres = false;
                    return;
                }

                DiagnosticInfo diagnosticInfo = null;
                DataSource.ConfigurationPath = channelDef.DeviceFinderDataSourceConfigurationPath;
                DataSource.ConnectionProperties = ConnectionProperties;
                DataSource.Identity = new DeviceIdentity(ConnectionProperties);
                diagnosticInfo = DataSource.Initialize();

                if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode) && !_IsStop)
                {
                    if (_DataSource != null && _DataSource != DataSource && _DataSource.Channel != null)
                    {
                        _DataSource.Channel.OnTrafficUpdatedEvent -= ChannelTrafficUpdatedEvent;
                    }
                    _DataSource = DataSource;
                    // note may not be required as it is single threaded and the port is shared through this finder in the global invokerata source
                    DataSource.Channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;

                    // PollDevice exceptions are logged here, so the source stays kept and
                    // subscribed even when polling fails; this path does not clear IsInProgres.
                    try
                    {
                        PollDevice();
                    }
                    catch (Exception ex)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
                    }
                }
                else if (diagnosticInfo != null)
                {
                    ErrorCollection.Add(diagnosticInfo);
                    if (DataSource != null)
                    {
                        DataSource.Disconnect();
                        DataSource.Dispose();
                        DataSource = null;
                    }
                    IsInProgres = false;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
            }
        }

        // note may not be required as it is single threaded and the port is shared through this finder in the global invokerata source
        public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;
        /// <summary>
        /// Triggered when the data source updates the bus traffic
        /// </summary>
        /// <param name="connectionProperties"></param>
        /// <param name="bufferData"></param>
        void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
        {
            // Trigger the base OnTrafficUpdatedEvent, which triggers the DataSourceConnector TrafficUpdate
            if (OnTrafficUpdatedBackEvent != null)
            {
                // Passes the properties and buffer on unchanged; with no subscribers the event is
                // dropped.
                OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
            }
        }

        /// <summary>
        /// Integer division of the baud rate by 1200: 9600 gives 8, and any rate below 1200 gives
        /// 0.
        /// </summary>
        private int GetRtuTimeOutDelta(int baudrate)
        {
            Guard.ArgumentNotNull((int)baudrate, "baudrate");

            int value = (baudrate / 1200);

            return value;
        }

        /// <summary>
        /// BAUDRATE is read without a key check and STOPBITS only when present. The presence test
        /// uses the passed dictionary, while the reads use ConnectionProperties as set by the base.
        /// </summary>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);

            int stopDelta = 0;
            int baudrate = Convert.ToInt32(ConnectionProperties["BAUDRATE"]);


            if (connectionProperties.ContainsKey("STOPBITS"))
            {
                stopDelta = Convert.ToInt32(ConnectionProperties["STOPBITS"]);
            }

            // same as the microcontroller time out
            int chartimeout = 256;

            int charSize = 8;
            // Bits per character: one start bit, eight data bits and the STOPBITS count, plus one
            // for parity; with STOPBITS 1 this gives 11.
            int byteSize = 1 + charSize + stopDelta;
            byteSize = byteSize + 1;     // parity

            // Seconds to send one byte; at 9600 baud with 11 bits this is about 0.0011458.
            float onebytedly = ((float)byteSize / (float)baudrate);

            int deltarate = 1000;

            var connectionType = ConnectionProperties["CONNECTIONTYPE"];

            // For connection types containing the serial rs232 name, the 256-character timeout is
            // scaled by baud/1200. At 9600 baud with 11 bits this is 1000 × 8 × 0.0011458 × 257,
            // about 2355. The other branch gives about 1001.
            if (connectionType.Contains("solrelio.xters232.serial.rs232"))
            {
                deltarate = (int)(1000 * ((int)GetRtuTimeOutDelta(baudrate) * (onebytedly + onebytedly * chartimeout)));
            }
            else
            {
                deltarate = (int)(1000 * ((onebytedly + 1)));
            }

            // The single-device poll timeout is fixed at 5600, whatever the baud rate or stop
            // bits.
            _SingleDevicePollTimeOut = 5600;
        }

        /// <summary>
        /// Returns -1 when no source is kept; otherwise it returns the kept source's Address, which
        /// Reset and Find set to -1 at their start.
        /// </summary>
        public int GetCurrentPollAddress()
        {
            var value = -1;

            if (_DataSource != null)
            {
                value = _DataSource.Address;
            }

            return value;
        }

        #endregion

        #region Private members

        private const float _SingleRetryTime = 2.8f;
        #endregion


        #region Disposable Object
        /// <summary>
        /// Only the kept source is disposed here; sources rejected in Reset or Find were already
        /// disposed there.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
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
        #endregion
    }
}
