using System;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    /// <summary>
    /// Class that hold the method for Event notification
    /// </summary>
    public class ActuatorEventArg : EventArgs
    {
        private string m_Message;

        /// <summary>
        /// Constructor for the ActuatorEventArg class 
        /// </summary>
        public ActuatorEventArg(string message)
        {
            // The message is stored exactly as passed; null is accepted and returned unchanged by
            // Message.
            this.m_Message = message;
        }

        public string Message
        {
            get { return m_Message; }
        }

    }
}
