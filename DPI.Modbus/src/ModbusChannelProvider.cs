using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A provider implementation that returns an existing channel for the connection properties
    /// or creates and connects a new one
    /// </summary>
    public class ModbusChannelProvider : IChannelProvider
    {
        /// <summary>
        /// A null diagnosticInfo can come back from the reuse path only if an exception occurs; on
        /// failure the channel may be null or only partly set up.
        /// </summary>
        public IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo)
        {
            IChannel chanel = null;
            diagnosticInfo = null;

            try
            {
                // The serial identity is built on every call, so its argument check runs even when
                // the TCP identity replaces it below.
                ChannelIdentity ci = new ModbusChannelIdentity(connectionProperties);
                // The TCP identity is chosen when CONNECTIONTYPE contains "tcp". The check is
                // case-sensitive, so "TCP" falls back to the serial identity.
                if (connectionProperties.ContainsKey("CONNECTIONTYPE") && connectionProperties["CONNECTIONTYPE"].Contains("tcp"))
                {
                    ci = new ModbusTCPChannelIdentity(connectionProperties);
                }
                // The lookup key is the identity's UniqueKey. The same string later names the
                // channel and registers it, so reuse depends on identical connection properties.
                chanel = ObjectRegistry.GetInstance().GetComponent(ci.UniqueKey, typeof(IChannel)) as IChannel; //get an existing channel
                // TCP channels are never registered, so every call with TCP settings creates and
                // connects a new channel.
                if (chanel == null)// if channel does not exist create a new one, connect it and register it with ObjectRegistry unless it is TCP
                {
                    // If the loaded type is not an IChannel, the cast gives null and the
                    // Initialize call below throws into the catch, which reports Bad.
                    chanel = Activator.CreateInstance(TypeLoader.LoadType(((ElementDefinition)SOLRELIO.Common.DeviceRegistry.Configuration.GetChannelDefinition(connectionProperties.GetFailSafeString("CONNECTIONTYPE"))).Type)) as IChannel;
                    chanel.Initialize(connectionProperties);
                    chanel.Name = ci.UniqueKey;
                    chanel.Connect(out diagnosticInfo);
                    // This indexer is used without a key check, so a missing CONNECTIONTYPE throws
                    // here and ends up in the catch as Bad.
                    if (!connectionProperties["CONNECTIONTYPE"].Contains("tcp") && (diagnosticInfo == null || StatusCode.IsGood(diagnosticInfo.StatusCode)))
                    {
                        // Only a channel whose Connect reported Good, or gave no diagnostic, is
                        // registered. A failed connect therefore leads to a fresh channel on the
                        // next call.
                        ObjectRegistry.GetInstance().RegisterComponentInstance(ci.UniqueKey, typeof(IChannel), chanel);
                    }
                }
                else
                {
                    // A reused channel reports Good without being connected again.
                    diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Good };
                }
            }
            catch (Exception ex)
            {
                diagnosticInfo = new DiagnosticInfo() { StatusCode = StatusCode.Bad };
                Log.Error("Exception occurred at ModbusChannelProvider::GetOrCreateChannel " + ex.Message);
            }

            return chanel;
        }
    }
}
