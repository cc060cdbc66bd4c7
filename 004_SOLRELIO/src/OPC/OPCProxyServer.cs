using System;

namespace SOLRELIO
{
    /// <summary>
    /// Proxy to the OPC server that the AMS channels talk through.
    /// </summary>
    public class OPCProxyServer
    {
        /// <summary>
        /// Creates a group on the connected OPC server and returns the server-side group.
        /// </summary>
        public virtual object CreateGroup(string groupName)
        {
            // The connection to the AMS OPC server is the AMS link's part (011, issue 9).
            throw new NotSupportedException("OPCProxyServer.CreateGroup needs a connected OPC server.");
        }

        /// <summary>
        /// Adds the items of the group to its server-side group.
        /// </summary>
        public virtual void AddItems(ref OPCClientGroup opcClientGroup)
        {
            throw new NotSupportedException("OPCProxyServer.AddItems needs a connected OPC server.");
        }
    }
}
