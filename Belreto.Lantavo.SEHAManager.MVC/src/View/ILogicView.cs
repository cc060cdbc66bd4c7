using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC.View
{
  /// <summary>
  /// Holds the views shown on one screen.
  /// </summary>
  public interface ILogicView
  {
    List<IView> Views { get; set; }

    int ViewsElementsCount { get; }
  }
}
