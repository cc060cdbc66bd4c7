using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Ninject.Modules;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Binds IChannel to the channel type that the channel definition names, built with the
    /// connection properties.
    /// </summary>
    internal class ChannelModule : NinjectModule
    {
        private ChannelDefinition _ChannelDefinition;

        private NamedProperties _ConnectionProperties;

        public ChannelModule(ChannelDefinition channelDefinition, NamedProperties connectionProperties)
        {
            Guard.ArgumentNotNull(channelDefinition, "channelDefinition");
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            _ChannelDefinition = channelDefinition;
            _ConnectionProperties = connectionProperties;
        }

        public override void Load()
        {
            Type type = TypeLoader.LoadType(this._ChannelDefinition.Type);

            Bind<IChannel>().To(type);
            // Every request for NamedProperties in this kernel gets this same instance, so the
            // channel type bound above can take the connection properties in its constructor.
            Bind<NamedProperties>().ToConstant(_ConnectionProperties);
        }
    }
}
