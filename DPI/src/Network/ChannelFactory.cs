/*
 * Maps a connection type string to the objects that serve it: channel providers, channels, device
 * finders and data source connectors. Each type is resolved by reading its channel definition from
 * DeviceRegistry.Configuration, loading the named type through TypeLoader and creating an instance
 * with Activator. Channel providers are cached in one static map, so GetChannel and GetFFChannel
 * reuse a single provider per connection type, while device finders and connectors are built fresh
 * on every call. Callers pass NamedProperties whose CONNECTIONTYPE entry selects the definition.
 */
using System;
using SOLRELIO.Util;
using System.Collections.Generic;
using SOLRELIO.Common;


namespace SOLRELIO.Network
{
    /// <summary>
    /// ChannelProvider 
    /// </summary>
    public abstract class ChannelFactory
    {
        /// <summary>
        /// Selects channel provider for the connection type.
        /// </summary>
        /// <param name="name">connection type</param>
        /// <returns></returns>
        public static IChannelProvider GetChannelProvider(string name)
        {
            // A configuration lookup happens only on a cache miss. If the definition, type or
            // instance cannot be produced, nothing is stored, so every later call repeats the
            // lookup and again returns null.
            if (_ChannelProviderMap.ContainsKey(name) == false)
            {
                ChannelDefinition Channel = DeviceRegistry.Configuration.GetChannelDefinition(name);
                if (Channel != null)
                {
                    Type providerType = TypeLoader.LoadType(Channel.ProviderType);
                    if (providerType != null)
                    {
                        // Activator needs a public parameterless constructor. A type that does not
                        // implement IChannelProvider becomes null through the as cast and is kept
                        // out of the map.
                        IChannelProvider provider = Activator.CreateInstance(providerType) as IChannelProvider;
                        if (provider != null)
                        {
                            _ChannelProviderMap[name] = provider;
                        }
                    }
                }
            }
            // This second check covers both a provider just inserted above and one cached by an
            // earlier call.
            if (_ChannelProviderMap.ContainsKey(name) == true)
            {
                return _ChannelProviderMap[name];
            }
            return null;
        }
        /// <summary>
        /// Gets communication channel 
        /// </summary>
        /// <param name="context">OperationContext</param>
        /// <param name="connectionProperties">connection properties</param>
        /// <param name="diagnosticInfo">If an error occurs, this parameter contains diagnostic information for the error. This information can optionally be returned to the client. </param>
        /// <returns></returns>
         public static IChannel GetChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            // This is assigned before the key check because the out parameter must be set on every
            // path, including the null returns.
            diagnosticInfo = null;
            if (connectionProperties.ContainsKey("CONNECTIONTYPE"))
            {
                string ConnType = connectionProperties["CONNECTIONTYPE"];
                IChannelProvider IChannel = GetChannelProvider(ConnType);
                if (IChannel != null)
                {
                    // The provider decides whether an existing channel is reused or a new one is
                    // created, and it fills diagnosticInfo itself.
                    return IChannel.GetOrCreateChannel(context, connectionProperties, out diagnosticInfo);
                }
            }
            return null;
        }

         public static IChannel GetFFChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
         {
             diagnosticInfo = null;
             if (connectionProperties.ContainsKey("CONNECTIONTYPE"))
             {
                 string ConnType = connectionProperties["CONNECTIONTYPE"];
                 // A provider that is configured but does not implement IFFChannelProvider yields
                 // null here. GetFFChannel can then return null even though GetChannel with the
                 // same properties succeeds.
                 IFFChannelProvider IFFChannel = GetChannelProvider(ConnType) as IFFChannelProvider;
                 if (IFFChannel != null)
                 {
                     return IFFChannel.GetOrCreateFFChannel(context, connectionProperties, out diagnosticInfo);
                 }
             }
             return null;
         }

         public static IDeviceFinder GetDeviceFinder(NamedProperties connectionProperties)
         {
             IDeviceFinder commSrv = null;
             Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionString");
             string connType = connectionProperties.GetValueAsString("CONNECTIONTYPE");
             // Finders are not cached: each call rereads the configuration and builds a new
             // instance from DeviceFinderType.
             ChannelDefinition Channel = DeviceRegistry.Configuration.GetChannelDefinition(connType);
             if (Channel != null)
             {
                 Type providerType = TypeLoader.LoadType(Channel.DeviceFinderType);

                 IDeviceFinder device = Activator.CreateInstance(providerType) as IDeviceFinder;
                 if (device != null)
                 {
                     commSrv = device;
                 }
             }
             return commSrv;
         }
         public static IDataSourceConnector GetDeviceConnector(NamedProperties connectionProperties)
         {
             IDataSourceConnector commSrv = null;
             Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
             string connType = connectionProperties.GetValueAsString("CONNECTIONTYPE");
             ChannelDefinition Channel = DeviceRegistry.Configuration.GetChannelDefinition(connType);
             if (Channel != null)
             {
                 Type providerType = TypeLoader.LoadType(Channel.DeviceConnectorType);

                 // A new connector is built on every call. A type that is not an
                 // IDataSourceConnector gives null.
                 commSrv = Activator.CreateInstance(providerType) as IDataSourceConnector;
                 return commSrv;
             }
             return commSrv;
         }

         #region Private
         /// <summary>
         /// This map is shared by all callers for the life of the process. It is keyed by the exact
         /// CONNECTIONTYPE string using the default case-sensitive comparison.
         /// </summary>
         static private Dictionary<string, IChannelProvider> _ChannelProviderMap = new Dictionary<string, IChannelProvider>();
         #endregion
    }
}
