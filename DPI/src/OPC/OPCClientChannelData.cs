using SOLRELIO.Common;

namespace SOLRELIO
{
    /// <summary>
    /// The data of one OPC client channel request: the group to read or write and how.
    /// </summary>
    public class OPCClientChannelData
    {
        /// <summary>
        /// The group whose items this request reads or writes.
        /// </summary>
        public OPCClientGroup OPCClientGroup { get; set; }

        /// <summary>
        /// How the group is to be used: read, write or another access kind.
        /// </summary>
        public AccessType AccessType { get; set; }
    }
}
