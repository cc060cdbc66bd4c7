namespace SOLRELIO
{
    /// <summary>
    /// Proxy to the OPC server that the AMS channels talk through.
    /// </summary>
    public class OPCProxyServer
    {
    }
}
