using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC
{
  /// <summary>
  /// Receives a list of errors to show.
  /// </summary>
  public delegate void MVCErrorsDelegate(IList<MVCError> listMVCError);
}
