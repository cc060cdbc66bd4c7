namespace Belreto.Lantavo.SEHAManager.MVC.Controller
{
    using Belreto.Lantavo.SEHAManager.MVC.View;
    using System.Collections.Generic;

    public abstract class ControllerBase : IController
    {
        protected event ActuatorCommunicationErrorEventHandler m_ActuatorCommunicationErrorEvent;
        protected event ActuatorDataErrorsEventHandler m_ActuatorDataErrorsEvent;
        protected event UserDataErrorsEventHandler m_UserDataErrorsEvent;
        
        public ControllerBase()
        {}

        public ActuatorCommunicationErrorEventHandler ActuatorCommunicationErrorEvent
        {
            get => m_ActuatorCommunicationErrorEvent;
            set => m_ActuatorCommunicationErrorEvent = value;
        }

        public ActuatorDataErrorsEventHandler ActuatorDataErrorsEvent
        {
            get => m_ActuatorDataErrorsEvent;
            set => m_ActuatorDataErrorsEvent = value;
        }

        public UserDataErrorsEventHandler UserDataErrorsEvent
        {
            get => m_UserDataErrorsEvent;
            set => m_UserDataErrorsEvent = value;
        }

        public abstract void Refresh(IView view, out bool stopAllProcess);
        public abstract void Update(IView view, out bool stopAllProcess);
        public abstract void Undo(IView view);

        protected void RaiseActuatorCommunicationErrorEvent(MVCError mvcError)
        {
            if (m_ActuatorCommunicationErrorEvent != null)
            {
                m_ActuatorCommunicationErrorEvent(mvcError);
            }
        }

        protected void RaiseActuatorDataErrorsEvent(IList<MVCError> listMVCError)
        {
            if (m_ActuatorDataErrorsEvent != null)
            {
                m_ActuatorDataErrorsEvent(listMVCError);
            }
        }

        protected void RaiseUserDataErrorsEvent(IList<MVCError> listMVCError)
        {
            if (m_UserDataErrorsEvent != null)
            {
                m_UserDataErrorsEvent(listMVCError);
            }
        }

        /// <summary>
        /// Invoke the event to ask the action to Retry, Ignore or Break
        /// </summary>
        /// <param name="id"></param>
        /// <param name="errorMessage"></param>
        /// <param name="stop"></param>
        /// <returns></returns>
        protected bool RetryProcessReadWrite(string id, string errorMessage, out bool stop)
        {
            // If no handler sets an action, the default value of ActionOnError decides the result.
            bool retry = false;
            stop = false;
            MVCError err = new MVCError(id, MVCErrorType.ProtocolException, errorMessage, null);

            RaiseActuatorCommunicationErrorEvent(err);

            // Ignore returns false with stop false; Retry returns true; Break sets stop.
            switch (err.ActionOnError)
            {
                case MVCErrorAction.Ignore:
                    retry = false;
                    break;
                case MVCErrorAction.Retry:
                    retry = true;
                    break;
                case MVCErrorAction.Break:
                    stop = true;
                    break;
            }

            return retry;
        }
               
        /// <summary>
        /// Tenta di calcolare la data a partire da una stringa, se il formato non è giusto torna false altrimenti true
        /// </summary>
        /// <param name="sDate"></param>
        /// <returns></returns>
        protected bool tryCalculateDate(string sDate)
        {
            try
            {
                int day;
                int month;
                int year;

                string[] split1 = sDate.Split('/');
                day = int.Parse(split1[0]);
                month = int.Parse(split1[1]);
                year = int.Parse(split1[2]);
                System.DateTime d = new System.DateTime(year, month, day);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Tenta di calcolare il tempo a partire da una stringa, se il formato non è giusto torna false altrimenti true
        /// </summary>
        /// <param name="sTime"></param>
        /// <returns></returns>
        protected bool tryCalculateTime(string sTime)
        {
            try
            {
                int hour;
                int minute;
                int second;

                string[] split1 = sTime.Split('.');
                hour = int.Parse(split1[0]);
                minute = int.Parse(split1[1]);
                second = int.Parse(split1[2]);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
