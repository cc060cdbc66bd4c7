using Belreto.Lantavo.SEHAManager.MVC.View;

namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
  /// <summary>
  /// Each action receives the whole view; stopAllProcess reports that the user asked to stop.
  /// </summary>
  public interface IController
  {
    void Refresh(IView view, out bool stopAllProcess);

    void Update(IView view, out bool stopAllProcess);

    void Undo(IView view);

    ActuatorCommunicationErrorEventHandler ActuatorCommunicationErrorEvent { get; set; }

    ActuatorDataErrorsEventHandler ActuatorDataErrorsEvent { get; set; }

    UserDataErrorsEventHandler UserDataErrorsEvent { get; set; }
  }
}
