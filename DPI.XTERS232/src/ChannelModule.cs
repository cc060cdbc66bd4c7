/*
 * Sets up a Ninject module that binds IChannel to a type looked up at runtime from the channel
 * definition and supplies the connection properties as one shared constant.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Ninject.Modules;

namespace SOLRELIO.XTERS232
{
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
            // The type is looked up by name when the kernel loads the module, not when the module
            // is constructed.
            Type type = TypeLoader.LoadType(this._ChannelDefinition.Type);

            Bind<IChannel>().To(type);
            // ToConstant hands this same instance to every request for NamedProperties, including
            // the bound channel type.
            Bind<NamedProperties>().ToConstant(_ConnectionProperties);
        }
    }
}
