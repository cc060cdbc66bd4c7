/*
 * Returns one shared channel per connection identity. An instance already registered under the
 * identity's key is reused and reported Good. Otherwise a channel is built through a Ninject
 * kernel from the definition named by CONNECTIONTYPE, then initialized, named and connected. The
 * new channel is registered only when its connection status is good, so a failed connection is
 * tried again on the next call.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using System;
using Ninject;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Provider for XTERS232 channel
    /// </summary>
    public class XTERS232ChannelProvider : IChannelProvider
    {
		/// <summary>
		/// Gets or creates channel.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="connectionProperties">Connection properties.</param>
		/// <param name="diagnosticInfo">Information describing the diagnostic.</param>
		/// <returns>The or create channel.</returns>
		public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
		{
			IChannel channel = null;
            diagnosticInfo = new DiagnosticInfo();
			try
            {
				var channelIdentity = new XTERS232ChannelIdentity(connectionProperties);
				channel = ObjectRegistry.GetInstance().GetComponent(channelIdentity.UniqueKey, typeof(IChannel)) as IChannel;
                if (channel == null)
                {
					var chandef = DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString("CONNECTIONTYPE"));
					if (chandef == null)
					{
						Log.Error("ChannelDefinition is null at XTERS232ChannelProvider::GetOrCreateChannel");
						// Returns null, with diagnosticInfo left as the default instance created
						// above.
						return channel;
					}

					var kernel = new StandardKernel(new ChannelModule(chandef,connectionProperties));
					channel = kernel.Get<IChannel>();
                    channel.Initialize(connectionProperties);
					channel.Name = channelIdentity.UniqueKey;
                    //if the channl connection fails,which should be returned as "Bad" error code
                    channel.Connect(out diagnosticInfo);
                    if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                    {
                        ObjectRegistry.GetInstance().RegisterComponentInstance(channelIdentity.UniqueKey, typeof(IChannel), channel);
                    }
                }
				else
				{
					// connection already exists
					diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
				}
				
            }
            catch(Exception ex)
			{
                // Any exception reports Bad; a channel created before the failure is still
                // returned but is not registered.
                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad } ;
				Log.Error("Exception occurred at XTERS232ChannelProvider::GetOrCreateChannel " + ex.Message);
			}
            return channel;
        }
    }
}
