using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC.View
{
  /// <summary>
  /// Keys are parameter numbers as strings; ViewData holds the value shown for each key.
  /// </summary>
  public interface IView
  {
    Dictionary<string, object> ViewData { get; }

    MVCActionType Action { get; set; }

    string ViewName { get; }

    string[] Keys { get; }

    AfterViewRefresh ActionAfterViewRefresh { get; set; }

    AfterViewUpdate ActionAfterViewUpdate { get; set; }

    AfterViewUndo ActionAfterViewUndo { get; set; }

    bool NotificateErrorOnView { get; set; }
  }
}
