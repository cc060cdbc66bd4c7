/*
 * Binds IChannel to a channel type named by a channel definition, and supplies the given
 * connection properties wherever NamedProperties is injected. The constructor checks and stores
 * both inputs, and Load uses them when a kernel loads the module.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;

using Ninject.Modules;

using System;

namespace SOLRELIO.RTSACP
{
   class ChannelModule : NinjectModule
   {
      public ChannelModule(
         ChannelDefinition channelDefinition, 
         NamedProperties connectionProperties)
      {
         Guard.ArgumentNotNull(channelDefinition, "channelDefinition");
         Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
         _ChannelDefinition = channelDefinition;
         _ConnectionProperties = connectionProperties;
      }

      public override void Load()
      {
         // The type name is resolved at Load, not at construction.
         Type channelType = TypeLoader.LoadType(_ChannelDefinition.Type);
         Bind<IChannel>().To(channelType);
         // ToConstant hands out this same instance for every NamedProperties request.
         Bind<NamedProperties>().ToConstant(_ConnectionProperties);
      }

      private ChannelDefinition _ChannelDefinition;
      private NamedProperties _ConnectionProperties;
   }
}
