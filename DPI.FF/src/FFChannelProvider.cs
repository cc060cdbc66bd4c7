using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
namespace SOLRELIO.FF
{
    /// <summary>
    /// FF Channel Provider. It is responsible for providing the FF channels.
    /// </summary>
    public class FFChannelProvider: IFFChannelProvider
    {
        #region Functions

        /// <summary>
        /// Gets or creates a channel for the device.
        /// If the channel doesn't exist it will create a new instance of the channel.
        /// </summary>
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            // The identity's UniqueKey is both the registry key and the channel name, so one
            // channel is shared per device.
            FFDeviceQuery identity = new FFDeviceQuery(connectionProperties);
            // The connection type selects which channel type is created below.
            ChannelDefinition connType = DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString("CONNECTIONTYPE"));
            IFFChannel channel = ObjectRegistry.GetInstance().GetComponent(identity.UniqueKey, typeof(IFFChannel)) as IFFChannel;
            if (channel == null)
            {
                // The channel is created through its parameterless constructor. Initialize must
                // precede Connect.
                channel = Activator.CreateInstance(TypeLoader.LoadType(connType.Type)) as IFFChannel;
                channel.Initialize(connectionProperties);
                channel.Name = identity.UniqueKey;
                // The channel is registered only when the connect result reports Good.
                if (StatusCode.IsGood(channel.Connect(out diagnosticInfo)))
                    ObjectRegistry.GetInstance().RegisterComponentInstance(identity.UniqueKey, typeof(IFFChannel), channel);
            }
            else
            {
                // A reused channel reports Good without reconnecting.
                diagnosticInfo = new DiagnosticInfo();
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            // After a failed connect the channel is still returned but not registered, so the next
            // call for this device creates another. In that case diagnosticInfo holds the connect
            // result.
            return channel;
        }

        /// <summary>
        /// Gets or creates a channel for the device for diagnostics.
        /// If the channel doesn't exist it will create a new instance of the channel.
        /// </summary>
        public IChannel GetOrCreateFFChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            diagnosticInfo = null;
            FFDeviceQuery identity = new FFDeviceQuery(connectionProperties);
            ChannelDefinition connType = DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString("CONNECTIONTYPE"));
            IFFChannel channel = ObjectRegistry.GetInstance().GetComponent(identity.UniqueKey, typeof(IFFChannel)) as IFFChannel;
            if (channel == null)
            {
                channel = Activator.CreateInstance(TypeLoader.LoadType(connType.Type)) as IFFChannel;
                channel.Initialize(connectionProperties);
                channel.Name = identity.UniqueKey;
                // Only the connect call differs from GetOrCreateChannel: ConnectFF opens the
                // connection.
                if (StatusCode.IsGood(channel.ConnectFF(out diagnosticInfo)))
                    ObjectRegistry.GetInstance().RegisterComponentInstance(identity.UniqueKey, typeof(IFFChannel), channel);
            }
            else
            {
                diagnosticInfo = new DiagnosticInfo();
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            return channel;
        }

        #endregion
    }
}
