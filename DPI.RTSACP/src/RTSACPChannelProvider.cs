using SOLRELIO.Common;
using SOLRELIO.Network;
using System;
using Ninject;

namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// Provider for the RTS-ACP channels (serial and Bluetooth); the channel type comes from the
    /// channel definition of the connection type.
    /// </summary>
    public class RTSACPChannelProvider : IChannelProvider
    {
        /// <summary>
        /// Returns the registered channel of the connection, or creates, connects and (when the
        /// connection is good) registers a new one. Bluetooth connections are keyed by device name,
        /// serial ones by port and address.
        /// </summary>
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            IChannel channel = null;
            diagnosticInfo = new DiagnosticInfo();
            try
            {
                // The BT_DEST_DEVICE_NAME key alone selects the Bluetooth identity. Its UniqueKey
                // is both the registry key and the channel name, so connections that produce the
                // same key share one channel.
                ChannelIdentity channelIdentity = connectionProperties.ContainsKey("BT_DEST_DEVICE_NAME")
                    ? (ChannelIdentity)new RTSACPBluetoothChannelIdentity(connectionProperties)
                    : new RTSACPChannelIdentity(connectionProperties);
                channel = ObjectRegistry.GetInstance().GetComponent(channelIdentity.UniqueKey, typeof(IChannel)) as IChannel;
                if (channel == null)
                {
                    // The registry is checked before the channel definition is looked up. An
                    // already registered channel is reused even if CONNECTIONTYPE is missing.
                    var channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString("CONNECTIONTYPE"));
                    if (channelDefinition == null)
                    {
                        Log.Error("ChannelDefinition is null at RTSACPChannelProvider::GetOrCreateChannel");
                        diagnosticInfo.StatusCode = StatusCode.Bad;
                        return channel;
                    }

                    var kernel = new StandardKernel(new ChannelModule(channelDefinition, connectionProperties));
                    channel = kernel.Get<IChannel>();
                    channel.Initialize(connectionProperties);
                    channel.Name = channelIdentity.UniqueKey;
                    // Connect replaces diagnosticInfo with whatever the channel reports, which may
                    // be null; the next check allows for that.
                    channel.Connect(out diagnosticInfo);
                    if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                    {
                        // A channel whose connection is not Good is still returned but not
                        // registered, so the next call builds a new one.
                        ObjectRegistry.GetInstance().RegisterComponentInstance(channelIdentity.UniqueKey, typeof(IChannel), channel);
                    }
                }
                else
                {
                    // A registered channel is reported Good without asking it for its current
                    // state.
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
                }
            }
            catch (Exception ex)
            {
                // If the exception comes after the channel is created, the unregistered channel is
                // still returned alongside the Bad status.
                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                Log.Error("Exception occurred at RTSACPChannelProvider::GetOrCreateChannel " + ex.Message);
            }
            return channel;
        }
    }
}
