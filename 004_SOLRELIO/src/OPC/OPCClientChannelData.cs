namespace SOLRELIO
{
    /// <summary>
    /// The data of one OPC client channel.
    /// </summary>
    public class OPCClientChannelData
    {
    }
}
