/*
 * Returns one shared channel per connection identity. An existing channel from ObjectRegistry is
 * reused with a Good diagnostic. Otherwise a new channel is built through a Ninject kernel
 * configured with the channel definition for the connection type, then initialized, named with the
 * identity key and connected. Only a channel whose Connect reports Good is registered for reuse.
 */
using C5;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.FF;
using SOLRELIO.Network;
using Ninject;
using System;
using System.Linq;

namespace SOLRELIO.FFDTM
{
    public class FFDTMChannelProvider : IChannelProvider
    {
        #region IChannelProvider Members

        /// <summary>
        /// Returns an instance of IChannel for the given connection property.
        /// </summary>
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            IChannel channel = null;
            diagnosticInfo = null;
            try
            {
                FFChannelIdentity channelIdentity = new FFChannelIdentity(connectionProperties);
                channel = ObjectRegistry.GetInstance().GetComponent(channelIdentity.UniqueKey, typeof(IChannel)) as IChannel;

                if (channel == null)
                {
                    //Get the channel informations from configuration
                    ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString(Constants.CONNECTIONTYPE));
                    // With no definition the method returns null and leaves diagnosticInfo null.
                    if (channelDefinition == null)
                    {
                        Log.Error("ChannelDefinition is null at FFDTMChannelProvider::GetOrCreateChannel");
                        return channel;
                    }
                    var kernel = new StandardKernel(new DTMChannelModule(channelDefinition, connectionProperties));
                    channel = kernel.Get<IChannel>();

                    channel.Initialize(connectionProperties);
                    channel.Name = channelIdentity.UniqueKey;
                    channel.Connect(out diagnosticInfo);


                    // A channel that fails to connect is still returned to the caller but is not
                    // registered, so the next call builds another one.
                    if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                        ObjectRegistry.GetInstance().RegisterComponentInstance(channelIdentity.UniqueKey, typeof(IChannel),
                            channel);

                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo()
                    {
                        StatusCode = StatusCode.Good
                    };
                }
            }
            catch (Exception err)
            {
                // Any exception yields a Bad diagnostic, but channel keeps whatever value it had,
                // so a channel built before the failure is still returned.
                diagnosticInfo = new DiagnosticInfo()
                {
                    StatusCode = StatusCode.Bad
                };

                Log.Error("Exception occured at FFDTMChannelProvider::GetOrCreateChannel " +
                    err.Message);
            }

            return channel;
        }

        #endregion IChannelProvider Members
    }
}
