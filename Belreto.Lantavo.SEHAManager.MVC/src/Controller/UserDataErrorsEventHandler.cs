using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
  /// <summary>
  /// Raised with validation errors of entered values.
  /// </summary>
  public delegate void UserDataErrorsEventHandler(IList<MVCError> listMvcError);
}
