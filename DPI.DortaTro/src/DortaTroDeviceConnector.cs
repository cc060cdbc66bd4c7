/*
 * Connects to a device by assembling a data source and an AMS channel from connection properties.
 * Initialize stores the properties and must come first; Connect then clears IsConnected and calls
 * ConnectDevice. ConnectDevice walks a chain of lookups: a DeviceIdentity from the properties, its
 * DeviceDefinition from the registry by DeviceCode, the DataSourceDefinition for its
 * ConnectionType, and a DataSource created from the type name that definition gives. It then picks
 * a HART or Fieldbus channel, connects it, initializes the data source on it, copies the delays
 * and publishes the result. Any failed step logs an error and returns Bad diagnostics.
 */
using System;
using System.Collections.Generic;

using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.DortaTro
{
    public class DortaTroDeviceConnector : DataSourceConnectorBase, IDataSourceConnector, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the DataSourceConnector class.
        /// </summary>
        /// <param name="connectionProperties">List of plcDevice connection properties</param>
        public StatusCode Initialize(NamedProperties connectionProperties)
        {
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionPropertiesss");
            this._IsInProgress = true;
            this.ConnectionProperties = connectionProperties;

            return StatusCode.Good;
        }

        public DiagnosticInfo Connect()
        {
            // This is cleared first, so any early return from ConnectDevice leaves the connector
            // reported as not connected.
            base.IsConnected = false;
            _IsInProgress = true;
            return ConnectDevice();
        }

        public DiagnosticInfo ConnectDevice()
        {
            // It starts as Bad, so every early return below reports failure without setting a
            // status.
            DiagnosticInfo diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
            _DiagnosticInfoCollection.Clear();

            DeviceIdentity identity = new DeviceIdentity(ConnectionProperties);
            if (identity == null)
            {
                Log.Error("DeviceIdentity is Null");
                return diagnosticInfo;
            }
            DeviceDefinition deviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(identity.DeviceCode);

            if (deviceDefinition == null)
            {
                Log.Error(string.Format("Failed to get DeviceDefinition for the device at the address {0}", identity.Address));
                return diagnosticInfo;
            }

            DataSourceDefinition dataSourceDefinition = deviceDefinition.GetDataSource(identity.ConnectionType);

            if (dataSourceDefinition == null)
            {
                Log.Error(string.Format("Failed to Initialize DataSourceDefinition for the device {0}.", identity.DeviceModel));
                return diagnosticInfo;
            }

            // The as cast gives null when the created object is not a DataSource, and the next
            // check turns that into a Bad result.
            DataSource dataSource =  System.Activator.CreateInstance(TypeLoader.LoadType(dataSourceDefinition.Type)) as DataSource;

            if (dataSource == null)
            {
                Log.Error(string.Format("Failed to initialize ModbusDataSource for the device {0}.", identity.DeviceModel));
                return diagnosticInfo;
            }

            dataSource.Identity = identity;
            dataSource.ConfigurationPath = dataSourceDefinition.ConfigurationPath;
            // The data source, its channel and the server share a copy of the properties, whose
            // HART_UNIQUE_ID becomes the device's item path below; the connector keeps them as given.
            dataSource.ConnectionProperties = ConnectionProperties.Clone();
            ChannelBase newChannel = null;
            // Both sides are lowered, so "Hart", "HART" or "hart" all select the HART channel.
            if (identity.ProtocolType.ToLower() == "HART".ToLower())
            {
                newChannel = new AMSChannelMaster();

                (newChannel as IAMSChannel).Server.ConnectionProperties = newChannel.ConnectionProperties = dataSource.ConnectionProperties;
                (newChannel as IAMSChannel).Server.ConnectionProperties.Remove(Constants.HART_UNIQUE_ID);
                // The raw ID was removed just above, so without this key the server gets no
                // HART_UNIQUE_ID at all; with ID 1234 the entry becomes "/DeviceID/1234/Param/".
                if (identity.ContainsKey(Constants.HART_UNIQUE_ID))
                {
                    (newChannel as IAMSChannel).Server.ConnectionProperties[Constants.HART_UNIQUE_ID] = string.Format("{0}{1}{2}", Constants.DEVICEID, identity[Constants.HART_UNIQUE_ID], @"/Param/");
                }
            }
            else if (identity.ProtocolType.ToLower() == "Fieldbus".ToLower())
            {
                newChannel = new AMSFFChannelMaster();

                (newChannel as IAMSChannel).Server.ConnectionProperties = newChannel.ConnectionProperties = dataSource.ConnectionProperties;
                (newChannel as IAMSChannel).Server.ConnectionProperties.Remove(Constants.HART_UNIQUE_ID);
                // This builds the same path as for HART but ends it in /BLOCK/, for example
                // "/DeviceID/1234/BLOCK/".
                if (identity.ContainsKey(Constants.HART_UNIQUE_ID))
                {
                    (newChannel as IAMSChannel).Server.ConnectionProperties[Constants.HART_UNIQUE_ID] = string.Format("{0}{1}{2}", Constants.DEVICEID, identity[Constants.HART_UNIQUE_ID], Constants.BLOCK);
                }
            }

            // This is reached for any protocol other than HART or Fieldbus.
            if (newChannel == null)
            {
                Log.Error(string.Format("Unsupported protocol {0} for the device {1}.", identity.ProtocolType, identity.DeviceModel));
                return diagnosticInfo;
            }

            newChannel.Connect(out diagnosticInfo);

            dataSource.Channel = newChannel;
            // This replaces the result of the channel's Connect, so the returned diagnostics
            // reflect data source initialization.
            diagnosticInfo = dataSource.Initialize();
            dataSource.ReadDelay = dataSourceDefinition.ReadDelay;
            dataSource.WriteDelay = dataSourceDefinition.WriteDelay;
            dataSource.RetryDelay = dataSourceDefinition.RetryDelay;

            // The data source is published only after Initialize, so DeviceSetup below already
            // sees it and its identity.
            DataSource = dataSource;
            base.Identity = DataSource.Identity;

           
            if (this.DeviceSetup != null)
            {
                this.DeviceSetup.SetupDevice(this);
            }

            // This is set whenever this point is reached, whatever StatusCode the diagnostics
            // hold.
            base.IsConnected = true;

            return diagnosticInfo;
        }
    }
}
