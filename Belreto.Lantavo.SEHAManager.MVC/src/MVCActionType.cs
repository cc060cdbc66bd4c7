namespace Belreto.Lantavo.SEHAManager.MVC
{
  /// <summary>
  /// Action a view asks for.
  /// </summary>
  public enum MVCActionType
  {
    Refresh,
    Update,
    Undo,
  }
}
