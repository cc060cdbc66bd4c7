using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
  /// <summary>
  /// Raised once with all device errors of one action.
  /// </summary>
  public delegate void ActuatorDataErrorsEventHandler(IList<MVCError> listMvcError);
}
