/*
 * Provides a new or reused channel for given connection properties, reporting diagnostics through
 * an out parameter.
 */
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    public interface IFFChannelProvider : IChannelProvider
    {
        IChannel GetOrCreateFFChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo);
    }
}
