/*
 * Extends the channel contract with a connect call that reports diagnostics through an out
 * parameter.
 */
using System;
using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    public  delegate IAsyncResult OnDTMExecuteCommandDelegate(ChannelQuery query);

    public interface IFFChannel : IChannel
    {
        StatusCode ConnectFF(out DiagnosticInfo diagnosticInfo);
    }
}
