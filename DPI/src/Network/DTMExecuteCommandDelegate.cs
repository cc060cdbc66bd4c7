namespace SOLRELIO.Network
{
    /// <summary>
    /// Delegate for executing DTM commands.
    /// </summary>
    /// <param name="query">Represents reference to ChannelQuery object.</param>
    /// <returns>IAsyncResult</returns>
    public delegate System.IAsyncResult DTMExecuteCommandDelegate(ChannelQuery query);
}
