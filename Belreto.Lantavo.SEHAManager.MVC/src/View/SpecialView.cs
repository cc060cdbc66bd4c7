namespace Belreto.Lantavo.SEHAManager.MVC.View
{
    using System.Collections.Generic;
    using System.ComponentModel;

    public class SpecialView : IView
    {        
        public SpecialView(MVCActionType action, Dictionary<string, object> viewData, string viewName)
        {
            this.ViewData = viewData;            
            this.Action = action;
            this.ViewName = viewName;
            // Keys is a copy taken at construction; keys added to ViewData later are not included,
            // and changing values does not change it.
            this.Keys = new string[this.ViewData.Keys.Count];
            this.ViewData.Keys.CopyTo(this.Keys, 0);
        }

        /// <summary>
        /// Azione tra Refresh|Update|Undo
        /// </summary>
        public MVCActionType Action
        {
            get;
            set;
        }
        
        /// <summary>
        /// dati in input e output
        /// </summary>
        public Dictionary<string, object> ViewData
        {
            get;
            private set;
        }

        /// <summary>
        /// chiavi che corrispondono al ViewData
        /// </summary>
        public string[] Keys
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Nome dell'implementazione
        /// </summary>
        public string ViewName
        {
            get;
            private set;
        }
        
        public AfterViewRefresh ActionAfterViewRefresh
        {
            get;
            set;
        }

        public AfterViewUndo ActionAfterViewUndo
        {
            get;
            set;
        }

        public AfterViewUpdate ActionAfterViewUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// The attribute is only metadata; the property itself starts as false unless a subclass or
        /// caller sets it.
        /// </summary>
        [DefaultValue(true)]
        public bool NotificateErrorOnView
        {
            get;
            set;
        }
    }
}
