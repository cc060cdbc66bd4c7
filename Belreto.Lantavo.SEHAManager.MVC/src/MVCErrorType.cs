namespace Belreto.Lantavo.SEHAManager.MVC
{
  /// <summary>
  /// Source of an error report.
  /// </summary>
  public enum MVCErrorType
  {
    DataException,
    ProtocolException,
    ValueInsertedNotValid,
  }
}
