namespace Belreto.Lantavo.SEHAManager.MVC.View
{
    using System.Collections.Generic;

    
    public class StandardView : SpecialView
    {
        public StandardView(MVCActionType mvcActionType, Dictionary<string, object> viewData) : 
            base(mvcActionType, viewData, "standard")
        {
            // Standard views raise their errors to the mediator.
            NotificateErrorOnView = true; // Maintain old behaviour
        }
    }
}
