using Belreto.Lantavo.SEHAManager.MVC.View;
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC
{
  /// <summary>
  /// Surface through which the controller layer shows progress, asks for retry or cancel, and lists
  /// errors.
  /// </summary>
  public interface IMVCGraphicUserInterface : ILogicView
  {
    void progressBar(string message);

    void retryIgnoreCancel(string message, MVCError error);

    void showErrorsCollected(IList<MVCError> errors);

    MessageDelegate MessageHandler { get; set; }

    MVCErrorsDelegate MVCErrorsHandler { get; set; }
  }
}
