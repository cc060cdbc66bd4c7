namespace SOLRELIO.Network
{
    /// <summary>
    /// Request filter for execute query method is the response is destined for valid client.
    /// </summary>
    /// <returns>Returns true for the response destined for valid client.</returns>
    public delegate bool ClientActiveDelegate(string notifyEvent = "");
}
