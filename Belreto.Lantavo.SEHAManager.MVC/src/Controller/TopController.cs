using Belreto.Lantavo.SEHAManager.MVC.View;
using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
  /// <summary>
  /// Single shared controller that picks a controller by view name and forwards its error events to
  /// its own subscribers.
  /// </summary>
  public class TopController : IController
  {
    /// <summary>
    /// The one instance built here is the one MVCMediator subscribes to, so every controller's
    /// errors reach the mediator through it.
    /// </summary>
    private static volatile TopController instance;
    private static object syncRoot = new object();

    /// <summary>
    /// These public event fields back the properties below, so += on the event and assignment
    /// through a property change the same delegate list.
    /// </summary>
    public event ActuatorCommunicationErrorEventHandler m_ActuatorCommunicationErrorEvent;

    public event ActuatorDataErrorsEventHandler m_ActuatorDataErrorsEvent;

    public event UserDataErrorsEventHandler m_UserDataErrorsEvent;

    private TopController()
    {
    }

    /// <summary>
    /// Double-checked locking; the volatile field lets the unlocked first check see a fully built
    /// instance.
    /// </summary>
    public static TopController Create()
    {
      if (TopController.instance == null)
      {
        lock (TopController.syncRoot)
        {
          if (TopController.instance == null)
            TopController.instance = new TopController();
        }
      }
      return TopController.instance;
    }

    /// <summary>
    /// An unknown view name yields null, so Refresh, Undo and Update throw NullReferenceException
    /// for it.
    /// </summary>
    private IController getController(string viewName)
    {
      // View names match by exact, case-sensitive string equality. A view that must be handled
      // needs its own case here.
      switch (viewName)
      {
        case "standard":
          return new StandardController();
        case "graphCurve":
          return new GraphCurveController();
        default:
          return null;
      }
    }

    /// <summary>
    /// stopAllProcess comes straight from the chosen controller. ProcessData ends its view loop
    /// when it comes back true.
    /// </summary>
    public void Refresh(IView view, out bool stopAllProcess)
    {
      IController controller = this.getController(view.ViewName);
      // Handlers are attached to a fresh controller on every call, so no subscription outlives the
      // call.
      controller.ActuatorCommunicationErrorEvent += new ActuatorCommunicationErrorEventHandler(this.raiseActuatorCommunicationErrorEvent);
      controller.ActuatorDataErrorsEvent += new ActuatorDataErrorsEventHandler(this.raiseActuatorDataErrorsEvent);
      controller.UserDataErrorsEvent += new UserDataErrorsEventHandler(this.raiseUserDataErrorsEvent);
      controller.Refresh(view, out stopAllProcess);
    }

    /// <summary>
    /// Undo has no stop flag, so an undo view never ends a ProcessData run by itself.
    /// </summary>
    public void Undo(IView view)
    {
      IController controller = this.getController(view.ViewName);
      controller.ActuatorCommunicationErrorEvent += new ActuatorCommunicationErrorEventHandler(this.raiseActuatorCommunicationErrorEvent);
      controller.ActuatorDataErrorsEvent += new ActuatorDataErrorsEventHandler(this.raiseActuatorDataErrorsEvent);
      controller.UserDataErrorsEvent += new UserDataErrorsEventHandler(this.raiseUserDataErrorsEvent);
      controller.Undo(view);
    }

    public void Update(IView view, out bool stopAllProcess)
    {
      IController controller = this.getController(view.ViewName);
      controller.ActuatorCommunicationErrorEvent += new ActuatorCommunicationErrorEventHandler(this.raiseActuatorCommunicationErrorEvent);
      controller.ActuatorDataErrorsEvent += new ActuatorDataErrorsEventHandler(this.raiseActuatorDataErrorsEvent);
      controller.UserDataErrorsEvent += new UserDataErrorsEventHandler(this.raiseUserDataErrorsEvent);
      controller.Update(view, out stopAllProcess);
    }

    /// <summary>
    /// Set replaces every subscriber rather than adding one.
    /// </summary>
    public ActuatorCommunicationErrorEventHandler ActuatorCommunicationErrorEvent
    {
      get => this.m_ActuatorCommunicationErrorEvent;
      set => this.m_ActuatorCommunicationErrorEvent = value;
    }

    public ActuatorDataErrorsEventHandler ActuatorDataErrorsEvent
    {
      get => this.m_ActuatorDataErrorsEvent;
      set => this.m_ActuatorDataErrorsEvent = value;
    }

    public UserDataErrorsEventHandler UserDataErrorsEvent
    {
      get => this.m_UserDataErrorsEvent;
      set => this.m_UserDataErrorsEvent = value;
    }

    /// <summary>
    /// Raising with no subscriber does nothing.
    /// </summary>
    private void raiseActuatorCommunicationErrorEvent(MVCError mvcError)
    {
      if (this.m_ActuatorCommunicationErrorEvent == null)
        return;
      this.m_ActuatorCommunicationErrorEvent(mvcError);
    }

    /// <summary>
    /// Same no-subscriber rule as the communication error raiser. The list is passed on as
    /// received.
    /// </summary>
    private void raiseActuatorDataErrorsEvent(IList<MVCError> listMVCError)
    {
      if (this.m_ActuatorDataErrorsEvent == null)
        return;
      this.m_ActuatorDataErrorsEvent(listMVCError);
    }

    private void raiseUserDataErrorsEvent(IList<MVCError> listMVCError)
    {
      if (this.m_UserDataErrorsEvent == null)
        return;
      this.m_UserDataErrorsEvent(listMVCError);
    }
  }
}
