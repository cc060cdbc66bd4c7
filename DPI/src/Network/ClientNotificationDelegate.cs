namespace SOLRELIO.Network
{
    /// <summary>
    /// Delegate for communicating messages to the client.
    /// </summary>
    public delegate void ClientNotificationDelegate(string message);
}
