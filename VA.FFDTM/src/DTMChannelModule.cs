/*
 * Ninject module that resolves the channel implementation from the type name in a channel
 * definition and binds it as IChannel, alongside the given connection properties.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Ninject.Modules;

namespace SOLRELIO.FFDTM
{
    internal class DTMChannelModule : NinjectModule
    {
        private ChannelDefinition _ChannelDefinition;
        private NamedProperties _ConnectionProperties;

        public DTMChannelModule(ChannelDefinition channelDefinition,
                                NamedProperties connectionProperties)
        {
            Guard.ArgumentNotNull(channelDefinition, "channelDefinition");
            Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");

            this._ChannelDefinition = channelDefinition;
            this._ConnectionProperties = connectionProperties;
        }

        public override void Load()
        {
            // The type name is resolved only when Ninject calls Load, so a bad name fails then
            // rather than in the constructor.
            Type channelType = TypeLoader.LoadType(_ChannelDefinition.Type);
            Bind<IChannel>().To(channelType);

            // ToConstant hands out this same properties instance on every resolution, including to
            // the channel's constructor.
            Bind<NamedProperties>().ToConstant(_ConnectionProperties);
        }
    }
}
