using System;

namespace Belreto.Lantavo.SEHAManager.MVC
{
    public class MVCError
    {
        public MVCError(string id, MVCErrorType errorType, string errorMessage, object additionalInfo)
        {
            this.ID = id;
            this.ErrorType = errorType;
            this.ErrorMessage = errorMessage;
            this.AdditionalInfo = additionalInfo;
        }

        public string ID
        {
            get;
            private set;
        }

        public MVCErrorType ErrorType
        {
            get;
            private set;
        }

        public string ErrorMessage
        {
            get;
            private set;
        }

        public Object AdditionalInfo
        {
            get;
            private set;
        }

        /// <summary>
        /// Written by the handler of the communication error event, and read back right after it is
        /// raised to choose retry, ignore or break.
        /// </summary>
        public MVCErrorAction ActionOnError
        {
            get;
            set;
        }
                
    }
}
