/*
 * Gets or creates a channel for a context and connection properties, with diagnostics returned as
 * out.
 */
using SOLRELIO.Common;
namespace SOLRELIO.Network
{
    /// <summary>
    /// Interface <see cref="IChannelProvider"/>
    /// </summary>
    public interface IChannelProvider
    {
        IChannel GetOrCreateChannel(OperationContext context, NamedProperties connectionProperties, out DiagnosticInfo diagnosticInfo);
    }
}
