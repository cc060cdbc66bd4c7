using System;

namespace SOLRELIO.HART
{
    #region Using Directives

    using SOLRELIO.Common;
    using SOLRELIO.Network;

    using Ninject;
    #endregion
    
    /// <summary>
    /// Channel provider. 
    /// This class is responsible to provide the 
    /// required hart channel object.
    /// </summary>
    public class HartChannelProvider : IChannelProvider
    {
        /// <summary>
        /// Method will provide and channel or create new channel 
        /// channel is the COM port object. GetOrCreateChannel will
        /// create a new port if doesn't exist for the specified 
        /// parameter and if already there is a port exist for the 
        /// parameter it will provide the existing port. 
        /// </summary>
        /// <param name="context">
        /// Operation context
        /// </param>
        /// <param name="connectionProperties">
        /// Connection properties of the port
        /// </param>
        /// <param name="diagnosticInfo">
        /// Diagnostic information of the operation
        /// </param>
        /// <returns>
        /// Hart channel object
        /// </returns>
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            IChannel channel = null;
            diagnosticInfo = new DiagnosticInfo();
            try
            {
                HartChannelIdentity channelProperties = new HartChannelIdentity(connectionProperties);
                // Channels are shared per UniqueKey through the object registry. A registered
                // channel is returned as it is, without reconnecting.
                channel = ObjectRegistry.GetInstance().GetComponent(channelProperties.UniqueKey, typeof(IChannel)) as IChannel;
                if (channel == null)
                {
                    ChannelDefinition channelDefinition = DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString("CONNECTIONTYPE"));
                    if (channelDefinition == null)
                    {
                        Log.Error("ChannelDefinition is null at HartChannelProvider::GetOrCreateChannel");
                        // With no definition for CONNECTIONTYPE the result is null, with the
                        // diagnostic info created above.
                        return channel;
                    }

                    IKernel kernel = new StandardKernel(new ChannelModule(channelDefinition, connectionProperties));
                    channel = kernel.Get<IChannel>();
                    // Initialize runs before Name is set and Connect is called. Connect replaces
                    // diagnosticInfo.
                    channel.Initialize(connectionProperties);
                    channel.Name = channelProperties.UniqueKey;
                    channel.Connect(out diagnosticInfo);
                    // Only a channel whose Connect reports Good is registered. A failed one is
                    // still returned but stays unregistered, so the next call for the same key
                    // builds a new one.
                    if (diagnosticInfo != null && StatusCode.IsGood(diagnosticInfo.StatusCode))
                    {
                        ObjectRegistry.GetInstance().RegisterComponentInstance(channelProperties.UniqueKey, typeof(IChannel), channel);
                    }
                }
                else
                {
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
                }
            }
            catch (Exception ex)
            {
                // channel keeps whatever was assigned before the throw, so a created channel can
                // be returned together with a Bad status.
                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                Log.Error("Exception occurred at HartChannelProvider::GetOrCreateChannel " + ex.Message);
            }

            return channel;
        }
    }
}
