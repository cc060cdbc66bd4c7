using System.Collections.Generic;

namespace SOLRELIO
{
    /// <summary>
    /// A group of items subscribed on the OPC server.
    /// </summary>
    public class OPCClientGroup
    {
        /// <summary>
        /// Name the group is registered under in the channel's group collection.
        /// </summary>
        public string GroupName { get; set; }

        /// <summary>
        /// The server-side group that OPCProxyServer.CreateGroup returned.
        /// </summary>
        public object Group { get; set; }

        /// <summary>
        /// The items of the group.
        /// </summary>
        public List<OPCClientSideItem> ItemCollection { get; set; }

        /// <summary>
        /// Data type name of the values read, used to convert them.
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Byte length of the values read.
        /// </summary>
        public int Length { get; set; }
    }
}
