namespace Belreto.Lantavo.SEHAManager.MVC
{
    using Domain.Actuator;
    using Domain.Actuator.Protocol;
    using Language;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using MVC.Controller;
    using MVC.View;

    /// <summary>
    /// Gestisce la comunicazione tra i tre oggetti View Model Controller
    /// </summary>
    /// <seealso cref="IView" />
    /// <seealso cref="IController" />
    /// <seealso cref="IMVCGraphicUserInterface" />
    public class MVCMediator
    {
        private static volatile MVCMediator instance;
        private static object syncRoot = new Object();
        /// <summary>
        /// The form of the run in progress. It is replaced at the start of each ProcessData and
        /// read by every progress and error handler below, so those always report to the latest
        /// form.
        /// </summary>
        private IMVCGraphicUserInterface m_operationForm;
        private IController m_topController;

        private MVCMediator()
        {
            // The two lists are created once here. ProcessData only clears and refills them.
            this.ListActuatorDataError = new List<MVCError>();
            this.ListUserDataError = new List<MVCError>();
            // The handlers are attached once, for the single instance, so they never run twice for
            // one event.
            m_topController = TopController.Create();
            ((TopController)m_topController).m_ActuatorDataErrorsEvent += ActuatorDataErrorsHandler;
            ((TopController)m_topController).m_UserDataErrorsEvent += UserDataErrorsHandler;
            ((TopController)m_topController).m_ActuatorCommunicationErrorEvent += ActuatorCommunicationErrorHandler;
        }

        /// <summary>
        /// Double-checked lock: the volatile field keeps a second thread from seeing a half-built
        /// instance.
        /// </summary>
        public static MVCMediator Create()
        {
            if (instance == null)
            {
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new MVCMediator();
                }
            }
            return instance;
        }

        public IList<MVCError> ListUserDataError
        {
            get;
            private set;
        }

        public IList<MVCError> ListActuatorDataError
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Runs the views in order and stops after the first view whose controller asks to stop.
        /// Errors from a single run are sent to the form, then returned.
        /// </summary>
        public ProcessDataResult ProcessData(IMVCGraphicUserInterface form)
        {
            // Set before any view runs, because the controllers can raise errors and progress
            // events during the loop, and those handlers read it.
            m_operationForm = form;

            // The lists are emptied in place, not replaced, so each run starts clean.
            this.ListUserDataError.Clear();
            this.ListActuatorDataError.Clear();

            // Stays false across Undo views, which pass no flag, so only Refresh and Update can
            // end the run.
            bool stopProcess = false;

            // Views run in the order the form lists them. A view with any other action is skipped,
            // but the stop check still runs.
            foreach (var view in m_operationForm.Views)
            {
                switch (view.Action)
                {
                    case MVCActionType.Refresh:
                        // The progress handlers are attached only while this one view runs, and
                        // then removed, so messages are tied to the form of the current run.
                        Actuator.CurrentActuator.ObjectReadEvent += objectReadEvent;
                        // The protocol object can be null, so the waiting-message hook is only
                        // attached when there is one.
                        if (Actuator.CurrentActuator.ActuatorProtocol != null)
                        {
                            Actuator.CurrentActuator.ActuatorProtocol.WaitingForObjectEvent += ActuatorProtocol_WaitinfForObjectEvent;
                        }
                        m_topController.Refresh(view, out stopProcess);
                        if (Actuator.CurrentActuator.ActuatorProtocol != null)
                        {
                            Actuator.CurrentActuator.ActuatorProtocol.WaitingForObjectEvent -= ActuatorProtocol_WaitinfForObjectEvent;
                        }
                        Actuator.CurrentActuator.ObjectReadEvent -= objectReadEvent;
                        break;
                    case MVCActionType.Undo:
                        m_topController.Undo(view);
                        break;
                    case MVCActionType.Update:
                        Actuator.CurrentActuator.ObjectWrittenEvent += objectWriteEvent;
                        m_topController.Update(view, out stopProcess);
                        Actuator.CurrentActuator.ObjectWrittenEvent -= objectWriteEvent;
                        break;
                }
                // Checked after the view has finished, so errors raised by the stopping view are
                // still collected and sent below.
                if (stopProcess == true) break;
            }

            // User data errors go to the form before actuator data errors. An empty list is not
            // sent, so a run with no errors never calls MVCErrorsHandler.
            if (ListUserDataError.Count > 0)
                sendUserDataErrorToForm(ListUserDataError);

            if (ListActuatorDataError.Count > 0)
                sendActuatorDataErrorToForm(ListActuatorDataError);

            return new ProcessDataResult(ListUserDataError, ListActuatorDataError);
        }

        /// <summary>
        /// A failed text lookup leaves an empty message, which is still sent, so the form gets one
        /// call per event.
        /// </summary>
        private void ActuatorProtocol_WaitinfForObjectEvent(int id)
        {
            string messageText = "";
            try
            {
                messageText = LanguageManager.getString(LanguageManager.Message.WaitingForObject, id.ToString());
            }
            catch
            {
                messageText = "";
            }
            // A Form is reached through Invoke so its handler runs on the UI thread; any other
            // interface is called directly.
            if (m_operationForm is Form)
            {
                ((Form)m_operationForm).Invoke(m_operationForm.MessageHandler, new object[] { messageText });
            }
            else // from-to file
            {
                m_operationForm.MessageHandler(messageText);
            }
        }

        /// <summary>
        /// Attached only while a Refresh view runs.
        /// </summary>
        private void objectReadEvent(IComplexObject e, Actuator sender)
        {
            string messageText = "";
            try
            {
                messageText = LanguageManager.getString(LanguageManager.Message.ReadingObject, e.ID, e.ShortName);
            }
            catch
            {
                messageText = "";
            }
            if (m_operationForm is Form)
            {   
                ((Form)m_operationForm).Invoke(m_operationForm.MessageHandler, new object[] { messageText });
            }
            else // from-to file
            {
                m_operationForm.MessageHandler(messageText);
            }
        }

        /// <summary>
        /// Attached only while an Update view runs.
        /// </summary>
        private void objectWriteEvent(IComplexObject e, Actuator sender)
        {
            string messageText = "";
            try
            {
                messageText = LanguageManager.getString(LanguageManager.Message.WritingObject, e.ID, e.ShortName);
            }
            catch
            {
                messageText = "";
            }
            if (m_operationForm is Form)
            {
                ((Form)m_operationForm).Invoke(m_operationForm.MessageHandler, new object[] { messageText });
            }
            else // from-to file
            {
                m_operationForm.MessageHandler(messageText);
            }
        }

        /// <summary>
        /// Unlike the progress handlers, this calls the form directly even when it is a Form, so it
        /// runs on whichever thread raised the error. A failed text lookup here is not caught.
        /// </summary>
        private void ActuatorCommunicationErrorHandler(MVCError mvcError)
        {
            // The form is expected to set mvcError.ActionOnError synchronously; the controller
            // reads it as soon as this returns.
            m_operationForm.retryIgnoreCancel(LanguageManager.getString(LanguageManager.Message.CommunicationError) + ": " + mvcError.ErrorMessage, mvcError);
        }

        /// <summary>
        /// Appends rather than replaces, so errors from every view of one run add up until the next
        /// ProcessData clears them.
        /// </summary>
        private void ActuatorDataErrorsHandler(IList<MVCError> listActuatorDataError)
        {
            if (this.ListActuatorDataError != null)
            {
                foreach (var aMVCError in listActuatorDataError)
                {
                    this.ListActuatorDataError.Add(aMVCError);
                }
            }
        }

        private void UserDataErrorsHandler(IList<MVCError> listUserDataError)
        {
            // The errors are added to the list, so errors of every view in one run are kept.
            foreach (var aMVCError in listUserDataError)
            {
                this.ListUserDataError.Add(aMVCError);
            }
        }

        private void sendUserDataErrorToForm(IList<MVCError> listMVCError)
        {
            if (m_operationForm is Form)
            {
                ((Form)m_operationForm).Invoke(m_operationForm.MVCErrorsHandler, new object[] { listMVCError });
            }
            else // from-to file
            {
                m_operationForm.MVCErrorsHandler(listMVCError);
            }
        }

        /// <summary>
        /// Both error kinds go through the same MVCErrorsHandler, with one call per kind.
        /// </summary>
        private void sendActuatorDataErrorToForm(IList<MVCError> listActuatorDataError)
        {
            if (m_operationForm is Form)
            {
                ((Form)m_operationForm).Invoke(m_operationForm.MVCErrorsHandler, new object[] { listActuatorDataError });
            }
            else // from-to file
            {
                m_operationForm.MVCErrorsHandler(listActuatorDataError);
            }
        }
    }
}
