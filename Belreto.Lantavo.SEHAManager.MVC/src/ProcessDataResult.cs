using System.Collections.Generic;

namespace Belreto.Lantavo.SEHAManager.MVC
{
    /// <summary>
    /// Carries both error lists back from a run; they are the mediator's live lists, so they are
    /// cleared on its next ProcessData call.
    /// </summary>
    public class ProcessDataResult
    {
        public ProcessDataResult(IList<MVCError> validationDataErrors, IList<MVCError> actuatorDataErrors)
        {
            this.ValidationDataErrors = validationDataErrors;
            this.ActuatorDataErrors = actuatorDataErrors;
        }

        public IList<MVCError> ValidationDataErrors
        {
            get;
            set;
        }

        public IList<MVCError> ActuatorDataErrors
        {
            get;
            set;
        }
    }
}
