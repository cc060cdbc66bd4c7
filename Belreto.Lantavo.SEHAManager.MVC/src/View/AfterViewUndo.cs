namespace Belreto.Lantavo.SEHAManager.MVC.View
{
  /// <summary>
  /// Called after a view is undone.
  /// </summary>
  public delegate void AfterViewUndo();
}
