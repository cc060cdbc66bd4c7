namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
  /// <summary>
  /// Raised for a single communication error.
  /// </summary>
  public delegate void ActuatorCommunicationErrorEventHandler(MVCError mvcError);
}
