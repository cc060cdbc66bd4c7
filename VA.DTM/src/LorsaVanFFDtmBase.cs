/*
 * Builds the Foundation Fieldbus device models by reflection. Types named in the channel
 * definition are loaded, a data source is created from one of them, and the device is created
 * around that source. The offline build passes the DTM name to its source and keeps the source's
 * device configuration in _FDADeviceConfiguration. The online build passes this DTM object to its
 * source, may redirect the source's configuration path to the device definition, and gives it the
 * stored configuration. Failures are logged and reported as false.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DTM;
using SOLRELIO.FFDTM;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;

namespace PRINENOR.DTM
{
	/// <summary>
	/// Foundation Fieldbus device type: loads its database settings and builds offline and online
	/// device models from the "solrelio.dtm.ff" channel definition.
	/// </summary>
	public class LorsaVanFFDtmBase : FFDeviceDTMBase
	{
		public LorsaVanFFDtmBase(string dtmDevTypeID, string activeXProgID)
			: base(dtmDevTypeID, activeXProgID)
		{
		}

		protected override bool InitializeDTMDataBase()
		{
			// Uses a fixed path under the application folder, whatever the device type. The Load
			// result is returned either way and only logged differently.
			string dataBaseConfigPath = SOLRELIO.Application.App.GetAbsoultePath(@"DTM\036D1691-387B-11D4-86E1-00E0987270B9\DTMDatabase.xml");
			_DataBaseConfiguration = new DataBaseConfiguration();
			bool success = _DataBaseConfiguration.Load(dataBaseConfigPath);
			if (!success)
			{				
				Log.Error(string.Format("LorsaVanFFDtmBase:: InitializeDTMDataBase: Loading Config File {0}  Failed. DTM will not load as expected", dataBaseConfigPath));
				return success;
			}
			Log.Debug("LorsaVanFFDtmBase:: InitializeDTMDataBase: Database Configuration loaded");
			return success;
		}

		protected override bool BuildOfflineDevice()
		{
			bool buildState = false;

			// If the "solrelio.dtm.ff" channel is not configured, nothing is built and false is
			// returned.
			ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition("solrelio.dtm.ff");
			if (channel == null)
			{
				Log.Error("LorsaVanFFDtmBase :: BuildOfflineDevice : Failed to get channel - {0}}");
				return buildState;
			}

			Type offlineSourceType = TypeLoader.LoadType(channel.DTMDeviceFinderOfflineDataSourceType);

			if (offlineSourceType == null)
			{
				Log.Error("LorsaVanFFDtmBase :: BuildOfflineDevice : Failed to build online device.");
				return buildState;
			}

			IDataSource offlineSource = null;
			try
			{
				// The offline source takes the DTM name; an exception from its constructor is
				// logged and becomes false.
				offlineSource = Activator.CreateInstance(offlineSourceType, new object[] { _DtmInfo.Name }) as IDataSource;
			}
			catch (Exception deviceBuildException)
			{
				Log.ErrorException(string.Format("LorsaVanFFDtmBase :: BuildOnlineDevice : Failed to build online device."), deviceBuildException);
				return buildState;
			}

			Type deviceType = TypeLoader.LoadType(channel.DTMDevice);

			if (deviceType == null)
			{
				Log.Error(string.Format("LorsaVanFFDtmBase::BuildOfflineDevice: Failed to load the device type"));
				return buildState;
			}
			// The device type is constructed with the source as its only argument. An instance
			// that does not implement IServerDevice gives null and false.
			_OfflineDevice = Activator.CreateInstance(deviceType, new object[] { offlineSource }) as SOLRELIO.DTMDevice.IServerDevice;
			if (_OfflineDevice != null)
			{
				_OfflineDevice.OperationMode = OperationMode.Offline;
				// BuildOnlineDevice assigns this field to its data source, so the online device
				// receives whatever configuration the last offline build stored.
				_FDADeviceConfiguration = offlineSource.DeviceConfiguration as FDADeviceConfiguration;
				_OfflineDevice.FDADeviceConfiguration = _FDADeviceConfiguration;
				buildState = true;
			}
			else
			{
				Log.Error(string.Format("LorsaVanFFDtmBase::BuildOfflineDevice: Online Device build failed. Unable to create Device instance."));
			}

			return buildState;
		}

		protected override bool BuildOnlineDevice()
		{
			bool buildState = false;

			ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition("solrelio.dtm.ff");
			if (channel == null)
			{
				Log.Error("LorsaVanFFDtmBase :: BuildOnlineDevice : Failed to get channel - {0}}");
				return buildState;
			}

			Type onlineSourceType = TypeLoader.LoadType(channel.DTMDeviceFinderDataSourceType);

			if (onlineSourceType == null)
			{
				Log.Error("LorsaVanFFDtmBase :: BuildOnlineDevice : Failed to build online device.");
				return buildState;
			}

			IDataSource onlineSource = null;
			try
			{
				// The online source is constructed with this DTM object instead of its name.
				onlineSource = Activator.CreateInstance(onlineSourceType, new object[] { this }) as IDataSource;
			}
			catch (Exception deviceBuildException)
			{
				Log.ErrorException(string.Format("LorsaVanFFDtmBase :: BuildOnlineDevice : Failed to build online device."), deviceBuildException);
				return buildState;
			}
			// Default path from the channel, possibly replaced below by the device definition's
			// path.
			onlineSource.ConfigurationPath = channel.DeviceFinderDataSourceConfigurationPath;

			Type deviceType = TypeLoader.LoadType(channel.DTMDevice);

			if (deviceType == null)
			{
				Log.Error(string.Format("LorsaVanFFDtmBase::BuildOnlineDevice: Failed to load the device type"));
				return buildState;
			}
			_OnlineDevice = Activator.CreateInstance(deviceType, new object[] { onlineSource }) as SOLRELIO.DTMDevice.IServerDevice;
			// Online setup also needs a DTM name. An empty name reports failure even though the
			// device instance was created.
			if (_OnlineDevice != null && !string.IsNullOrEmpty(_DtmInfo.Name))
			{
				// Only the text before the first underscore selects the device definition:
				// "X100_7" looks up "X100", and a name without underscores is used whole.
				string[] idTag = _DtmInfo.Name.Split(new char[] { '_' });

				DeviceDefinition enmDevDefCollection = DeviceRegistry.Configuration.GetDeviceDefinition(idTag[0]);
				if (enmDevDefCollection != null && _ProtocolID != null)
				{
					DataSourceDefinition dataSource = null;
					// A HART protocol selects the hart data source and Fieldbus the ff one. Any
					// other protocol, or a missing entry, keeps the channel's path.
					if (_ProtocolID == EnumUtility.GetEnumDescription(Protocols.HART))
					{
						dataSource = enmDevDefCollection.GetDataSource("solrelio.dtm.hart");
					}
					else if (_ProtocolID == EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus))
					{
						dataSource = enmDevDefCollection.GetDataSource("solrelio.dtm.ff");
					}
					if (dataSource != null)
					{
						((DataSource)onlineSource).ConfigurationPath = dataSource.ConfigurationPath;
					}
				}
				((DataSource)onlineSource).InitializeData();

				((DataSource)onlineSource).DeviceConfiguration = _FDADeviceConfiguration;
				_OnlineDevice.OperationMode = OperationMode.Online;
				buildState = true;
			}
			else
			{
				Log.Error(string.Format("LorsaVanFFDtmBase::BuildOnlineDevice: Online Device build failed. Unable to create Device instance."));
			}

			return buildState;
		}
	}
}
