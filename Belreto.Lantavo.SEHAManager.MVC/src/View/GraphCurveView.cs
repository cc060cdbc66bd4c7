namespace Belreto.Lantavo.SEHAManager.MVC.View
{
    using System.Collections.Generic;

    public class GraphCurveView : SpecialView
    {
        public GraphCurveView(MVCActionType mvcActionType, Dictionary<string, object> viewData) :
            base(mvcActionType, viewData, "graphCurve")
        {
            // Graph views raise their errors to the mediator.
            NotificateErrorOnView = true; // Maintain old behaviour
        }        
    }
}
