namespace Belreto.Lantavo.SEHAManager.Mediators
{
    /// <summary>
    /// Outcome of a command sent to the actuator. A new instance defaults to Ok, the first enum
    /// value, with null Message and AdditionalInfo.
    /// </summary>
    public class CommandResult
    {
        public enum CommandResultState
        {
            Ok,
            Failed
        }

        private CommandResultState m_CommandResultState;
        private string m_Message;
        private object m_AdditionalInfo;

        #region constructors
        public CommandResult()
        {
        }

        #region Public property

        public CommandResultState ResultState
        {
            get { return m_CommandResultState; }
            set { m_CommandResultState = value; }
        }

        public string Message
        {
            get { return m_Message; }
            set { m_Message = value; }
        }

        /// <summary>
        /// Typed as object; for procedure commands it holds the boxed int id.
        /// </summary>
        public object AdditionalInfo
        {
            get { return m_AdditionalInfo; }
            set { m_AdditionalInfo = value; }
        }

        #endregion
        #endregion
    }
}
