/*
 * Holds a channel definition and its connection properties. Load resolves the Type named by that
 * definition into a class type, which it does not keep.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.DataAccess;
using SOLRELIO.RTSACP.XML;

namespace SOLRELIO.Modbus
{
    internal class ChannelModule
    {
        ChannelDefinition _ChannelDefinition;
        NamedProperties _ConnectionProperties;
        public ChannelModule(ChannelDefinition channelDefinition, NamedProperties connectionProperties)
        {
            _ChannelDefinition = channelDefinition;
            _ConnectionProperties = connectionProperties;
        }
        public void Load()
        {
            var classType = SOLRELIO.Util.TypeLoader.LoadType(_ChannelDefinition.Type);
        }
    }
}
