namespace SOLRELIO
{
    /// <summary>
    /// A group of items subscribed on the OPC server.
    /// </summary>
    public class OPCClientGroup
    {
    }
}
