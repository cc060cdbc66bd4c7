namespace SOLRELIO
{
    using System;
    using System.Collections.Generic;
    using SOLRELIO.Network;

    /// <summary>
    /// Channel that communicates through an OPC proxy server.
    /// </summary>
    public interface IAMSChannel : IChannel, IDisposable
    {
        /// <summary>
        /// OPC proxy server the channel talks through.
        /// </summary>
        OPCProxyServer Server { get; set; }

        /// <summary>
        /// OPC client groups kept by name.
        /// </summary>
        Dictionary<string, OPCClientGroup> OPCClientgroupCollection { get; set; }
    }
}
