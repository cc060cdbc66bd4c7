using SOLRELIO.Network;

namespace SOLRELIO.FF.DataAccess
{
    /// <summary>
    /// Result of an OPC read or write run by an AMS channel: the channel result plus the group
    /// whose items carry the values and item results.
    /// </summary>
    public class AMSAsyncQueryResult : AsyncQueryResult
    {
        /// <summary>
        /// This stays null unless the channel sets it. It holds the items whose values and item
        /// results this result carries.
        /// </summary>
        public OPCClientGroup OPCClientGroup { get; set; }
    }
}
