namespace Belreto.Lantavo.SEHAManager.MVC.View
{
  /// <summary>
  /// Called after a view is refreshed.
  /// </summary>
  public delegate void AfterViewRefresh();
}
