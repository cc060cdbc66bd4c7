namespace Belreto.Lantavo.SEHAManager.MVC
{
  /// <summary>
  /// Answer to a failed device read or write.
  /// </summary>
  public enum MVCErrorAction
  {
    Ignore,
    Retry,
    Break,
  }
}
