/*
 * Runs one search for a device over a configured channel. Initialize reads the target Bluetooth
 * name and hex address from the connection properties. Find opens a channel, writes the name and
 * address back into the properties, creates the data source type named by the channel definition
 * and initializes it. If that succeeds and no stop was requested, Find publishes the source in
 * _DataSource, relays the channel's traffic through OnTrafficUpdatedBackEvent and calls
 * PollDevice. Every early return and the exception handler clear IsInProgres, and ErrorCollection
 * holds only the current run's failures.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;
using InTheHand.Net;

namespace SOLRELIO.RTSACP
{
	public class RTSACPBluetoothDeviceFinder : DeviceFinderBase, IDeviceFinder, IDisposable
	{
		/// <summary>
		/// Target device name set by Initialize; Find copies it into BT_DEST_DEVICE_NAME before the
		/// data source reads the properties.
		/// </summary>
		protected string _Name;

		/// <summary>
		/// Parsed from the hex BT_DEST_DEVICE_ADDRESS text in Initialize; Find writes its ToString
		/// form back into the same key.
		/// </summary>
		protected BluetoothAddress _Address;

		/// <summary>
		/// Null until Find publishes a successfully initialized source; a failed poll and Dispose
		/// set it back to null.
		/// </summary>
		public IDataSource DataSource
		{
			get
			{
				return _DataSource;
			}
		}

		/// <summary>
		/// Raised by ChannelTrafficUpdatedEvent for each update from the channel that Find
		/// subscribes to.
		/// </summary>
		public override event OnTrafficUpdateDelegate OnTrafficUpdatedBackEvent;

		/// <summary>
		/// Multiplied by the address-list count to give TimeRemaining; Initialize raises it from
		/// 300 to 2000.
		/// </summary>
		protected int _SingleDevicePollTimeOut = 300;

		protected IRTSACPDataSource _DataSource = null;

		/// <summary>
		/// Recreated empty by Initialize, so its count is 0 when TimeRemaining is computed there.
		/// </summary>
		protected ObservableCollectionEx<int> _DeviceAddressList = null;

		/// <summary>
		/// Constructor. Initialize Address mapping table.
		/// </summary>
		public RTSACPBluetoothDeviceFinder()
		{
			_DeviceAddressList = new ObservableCollectionEx<int>();
		}

		/// <summary>
		/// Returns the TimeRemaining value that Initialize computes.
		/// </summary>
		public int GetTimeRemaining()
		{
			return TimeRemaining;
		}

		/// <summary>
		/// Derived classes override this to poll the device. The base returns null, which Find
		/// counts as success, so the data source stays published.
		/// </summary>
		protected virtual DiagnosticInfo PollDevice()
		{
			return null;
		}

		/// <summary>
		/// Find device
		/// </summary>
		public virtual void Find()
		{
			try
			{
				// Clears earlier failures so the collection reflects only this run.
				ErrorCollection.Clear();
				// Resets the previous source's address so GetCurrentPollAddress reports 0 until a
				// new poll sets it.
				if (_DataSource != null) _DataSource.Address = 0;
				// _IsStop is checked again after the data source initializes; if it is set by
				// then, the source is not published.
				_IsStop = false;
				IsInProgres = true;
				Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "27");
				if (ConnectionProperties == null)
				{
					Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error. No ConnectionProperties information found..");
					IsInProgres = false;
					return;
				}
				Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "28");
				DiagnosticInfo diagnosticInfo = null;
				// A null channel or a non-good diagnostic ends the search, and that diagnostic is
				// recorded in ErrorCollection.
				IChannel channel = ChannelFactory.GetChannel(new OperationContext(), ConnectionProperties, out diagnosticInfo);
				if (channel == null || (diagnosticInfo != null && !StatusCode.IsGood(diagnosticInfo.StatusCode)))
				{
					Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize the channel for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
					ErrorCollection.Add(diagnosticInfo);
					IsInProgres = false;
					return;
				}
				int maxTimeOut = 1000;
				if (ConnectionProperties.ContainsKey("MAX_TIMEOUT"))
				{
					maxTimeOut = ConnectionProperties.GetAsInteger("MAX_TIMEOUT");
				}
				// These keys must be written before the data source and its identity receive
				// ConnectionProperties, so that both see the target device.
				ConnectionProperties["BT_DEST_DEVICE_NAME"] = _Name;
				ConnectionProperties["BT_DEST_DEVICE_ADDRESS"] = _Address.ToString();
				Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "29");
				string connectionType = ConnectionProperties["CONNECTIONTYPE"];
				// The definition registered for CONNECTIONTYPE supplies the data source type name
				// and its configuration path.
				ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionType);
				if (channelDefinition == null)
				{
					Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, string.Format("Failed to Initialize the ChannelDefinition for the type {0}", ConnectionProperties["CONNECTIONTYPE"]));
					IsInProgres = false;
					return;
				}
				Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "30");
				Type type = TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType);
				// The as cast yields null when the created object does not implement
				// IRTSACPDataSource, which ends the search.
				IRTSACPDataSource rTSACPDataSource = Activator.CreateInstance(type) as IRTSACPDataSource;
				if (rTSACPDataSource == null)
				{
					Log.Error(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Failed to Initialize RTSACPDataSource");
					IsInProgres = false;
					return;
				}
				Log.Debug(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "31");
				rTSACPDataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
				rTSACPDataSource.ConnectionProperties = ConnectionProperties;
				// The identity keeps any UID from the properties and fills -1 defaults for the
				// ADDRESS and code keys that are missing.
				rTSACPDataSource.Identity = new RTSACPDeviceIdentity(ConnectionProperties);
				diagnosticInfo = rTSACPDataSource.Initialize();
				// Publication needs a non-null good status and no pending stop. If PollDevice
				// throws, the exception is logged and diagnosticInfo keeps the Initialize result.
				if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode) && !_IsStop)
				{
					_DataSource = rTSACPDataSource;
					channel.OnTrafficUpdatedEvent += ChannelTrafficUpdatedEvent;
					try
					{
						diagnosticInfo = PollDevice();
					}
					catch (Exception ex)
					{
						Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
					}
				}
				// A failed initialize or a failed poll disconnects and disposes the data source. A
				// null diagnostic counts as no failure. A data source that was not published is
				// disconnected as well.
				bool failed = diagnosticInfo != null && !StatusCode.IsGood(diagnosticInfo.StatusCode);
				// Worked cases: when Initialize is good but a stop is pending, the source is not
				// published or failed, so it is only disconnected. When the poll fails, the source
				// is unpublished, disconnected and disposed. When the poll is good, or returns
				// null, the source stays published.
				if (failed || rTSACPDataSource != _DataSource)
				{
					if (failed) ErrorCollection.Add(diagnosticInfo);
					if (rTSACPDataSource != null)
					{
						if (_DataSource == rTSACPDataSource) _DataSource = null;
						rTSACPDataSource.Disconnect();
						if (failed) ((IDisposable)rTSACPDataSource).Dispose();
						rTSACPDataSource = null;
					}
				}
				IsInProgres = false;
			}
			catch (Exception ex)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + ex.Message, ex);
				IsInProgres = false;
			}
		}

		/// <summary>
		/// Does nothing here; derived classes may override it.
		/// </summary>
		public virtual void Reset()
		{
		}

		/// <summary>
		/// Handler for channel read event
		/// </summary>
		/// <param name="connectionProperties"></param>
		/// <param name="bufferData"></param>
		private void ChannelTrafficUpdatedEvent(NamedProperties connectionProperties, IOBuffer bufferData)
		{
			// With no subscribers, channel updates are dropped.
			if (OnTrafficUpdatedBackEvent != null)
			{
				OnTrafficUpdatedBackEvent(connectionProperties, bufferData);
			}
		}

		/// <summary>
		/// Initialize object with configuration and context information.
		/// </summary>
		/// <param name="connectionProperties"></param>
		public override void Initialize(NamedProperties connectionProperties)
		{
			// The base runs first; the reads below use ConnectionProperties.
			base.Initialize(connectionProperties);
			_DeviceAddressList = new ObservableCollectionEx<int>();
			try
			{
				// A failure in these lines is caught and logged, which leaves the later fields and
				// TimeRemaining unchanged.
				_Name = ConnectionProperties["BT_DEST_DEVICE_NAME"];
				// HexNumber accepts bare hex digits with no 0x prefix; for example "0A1B" parses
				// to 2587.
				_Address = new BluetoothAddress(long.Parse(ConnectionProperties["BT_DEST_DEVICE_ADDRESS"], NumberStyles.HexNumber));
				_SingleDevicePollTimeOut = 2000;
				// The list was recreated empty above, so this gives 0 * 2000 = 0.
				TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;
			}
			catch (Exception ex)
			{
				Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception captured in RTSACP DeviceFinder Initialize function", ex);
			}
		}

		/// <summary>
		/// Get device scan polling address.
		/// </summary>
		/// <returns></returns>
		public virtual int GetCurrentPollAddress()
		{
			// Reports 0 while no data source is published.
			return (_DataSource != null) ? _DataSource.Address : 0;
		}

		/// <summary>
		/// Internal dispose implementation
		/// </summary>
		/// <param name="isDisposable"></param>
		protected override void Dispose(bool isDisposable)
		{
			// Managed references are released only when called with true.
			if (isDisposable)
			{
				if (_DeviceAddressList != null)
				{
					_DeviceAddressList.Clear();
					_DeviceAddressList = null;
				}
				_DataSource = null;
			}
			base.Dispose(isDisposable);
		}
	}
}
