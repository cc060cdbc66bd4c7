namespace Belreto.Lantavo.SEHAManager.MVC.View
{
  /// <summary>
  /// Called after a view is updated.
  /// </summary>
  public delegate void AfterViewUpdate();
}
