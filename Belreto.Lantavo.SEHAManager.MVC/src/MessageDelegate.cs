namespace Belreto.Lantavo.SEHAManager.MVC
{
  /// <summary>
  /// Receives a message to show.
  /// </summary>
  public delegate void MessageDelegate(string message);
}
