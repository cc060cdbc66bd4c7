/*
 * Builds the HART offline and online device models. Each is a data source created from types named
 * in the "solrelio.dtm.hart" channel definition, wrapped by a device created through reflection.
 * The offline build stores the source's device configuration in _FDADeviceConfiguration. The
 * online build later assigns that field to its own source, so the online device shares whatever
 * the last offline build produced. Failures are logged and reported as false.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DTM;
using SOLRELIO.HartDTM;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using System;

namespace PRINENOR.DTM
{
	/// <summary>
	/// HART device type: same build sequence as the Fieldbus type but reading the "solrelio.dtm.hart"
	/// channel definition.
	/// </summary>
	public class LorsaVanHartDtmBase : HartDeviceDTMBase
	{
		public LorsaVanHartDtmBase(string dtmDevTypeID, string activeXProgID)
			: base(dtmDevTypeID, activeXProgID)
		{
		}

		protected override bool BuildOfflineDevice()
		{
			bool buildState = false;

			// Without the hart channel definition nothing is built and false is returned.
			ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition("solrelio.dtm.hart");
			if (channel == null)
			{
				Log.Error("LorsaVanHartDtmBase :: BuildOfflineDevice : Failed to get channel - {0}}");
				return buildState;
			}

			Type offlineSourceType = TypeLoader.LoadType(channel.DTMDeviceFinderOfflineDataSourceType);

			if (offlineSourceType == null)
			{
				Log.Error("LorsaVanHartDtmBase :: BuildOfflineDevice : Failed to build online device.");
				return buildState;
			}

			IDataSource offlineSource = null;
			try
			{
				// Constructor exceptions from the offline source type are logged and become false.
				offlineSource = Activator.CreateInstance(offlineSourceType, new object[] { _DtmInfo.Name }) as IDataSource;
			}
			catch (Exception deviceBuildException)
			{
				Log.ErrorException(string.Format("LorsaVanHartDtmBase :: BuildOnlineDevice : Failed to build online device."), deviceBuildException);
				return buildState;
			}

			Type deviceType = TypeLoader.LoadType(channel.DTMDevice);

			if (deviceType == null)
			{
				Log.Error(string.Format("LorsaVanHartDtmBase::BuildOfflineDevice: Failed to load the device type"));
				return buildState;
			}
			_OfflineDevice = Activator.CreateInstance(deviceType, new object[] { offlineSource }) as SOLRELIO.DTMDevice.IServerDevice;
			if (_OfflineDevice != null)
			{
				_OfflineDevice.OperationMode = OperationMode.Offline;
				// Kept for BuildOnlineDevice, which has no configuration of its own to give the
				// online source.
				_FDADeviceConfiguration = offlineSource.DeviceConfiguration as FDADeviceConfiguration;
				_OfflineDevice.FDADeviceConfiguration = _FDADeviceConfiguration;
				buildState = true;
			}
			else
			{
				Log.Error(string.Format("LorsaVanHartDtmBase::BuildOfflineDevice: Online Device build failed. Unable to create Device instance."));
			}

			return buildState;
		}

		protected override bool BuildOnlineDevice()
		{
			bool buildState = false;

			ChannelDefinition channel = DeviceRegistry.Configuration.GetChannelDefinition("solrelio.dtm.hart");
			if (channel == null)
			{
				Log.Error("LorsaVanHartDtmBase :: BuildOnlineDevice : Failed to get channel - {0}}");
				return buildState;
			}

			Type onlineSourceType = TypeLoader.LoadType(channel.DTMDeviceFinderDataSourceType);

			if (onlineSourceType == null)
			{
				Log.Error("LorsaVanHartDtmBase :: BuildOnlineDevice : Failed to build online device.");
				return buildState;
			}

			IDataSource onlineSource = null;
			try
			{
				// The online source is constructed with this DTM rather than its name.
				onlineSource = Activator.CreateInstance(onlineSourceType, new object[] { this }) as IDataSource;
			}
			catch (Exception deviceBuildException)
			{
				Log.ErrorException(string.Format("LorsaVanHartDtmBase :: BuildOnlineDevice : Failed to build online device."), deviceBuildException);
				return buildState;
			}
			// Channel-level path, replaced below when the device definition has a matching data
			// source.
			onlineSource.ConfigurationPath = channel.DeviceFinderDataSourceConfigurationPath;

			Type deviceType = TypeLoader.LoadType(channel.DTMDevice);

			if (deviceType == null)
			{
				Log.Error(string.Format("LorsaVanHartDtmBase::BuildOnlineDevice: Failed to load the device type"));
				return buildState;
			}
			_OnlineDevice = Activator.CreateInstance(deviceType, new object[] { onlineSource }) as SOLRELIO.DTMDevice.IServerDevice;
			// An empty DTM name reports failure even though _OnlineDevice was already assigned,
			// and the field keeps that instance.
			if (_OnlineDevice != null && !string.IsNullOrEmpty(_DtmInfo.Name))
			{
				string[] idTag = _DtmInfo.Name.Split(new char[] { '_' });

				// Looks up the definition by the part of the name before the first underscore, so
				// "A_B_C" selects "A".
				DeviceDefinition enmDevDefCollection = DeviceRegistry.Configuration.GetDeviceDefinition(idTag[0]);
				if (enmDevDefCollection != null && _ProtocolID != null)
				{
					DataSourceDefinition dataSource = null;
					// The data source follows _ProtocolID, not the channel, so a Fieldbus protocol
					// here selects the ff entry. Other protocols keep the channel path.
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
				// The mode is set last, after the source has been initialized and given the stored
				// configuration.
				_OnlineDevice.OperationMode = OperationMode.Online;
				buildState = true;
			}
			else
			{
				Log.Error(string.Format("LorsaVanHartDtmBase::BuildOnlineDevice: Online Device build failed. Unable to create Device instance."));
			}

			return buildState;
		}
	}
}
