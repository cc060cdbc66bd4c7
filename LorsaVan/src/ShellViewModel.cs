/*
 * View model for the main window. It keeps the title, rebuilt from "res_ApplicationTitle" on each
 * language change and extended with the selected device's tag on "OnUpdateUIEvent". It relays
 * "OnTaskBarEvent" and "OnWindowCloseEvent" from the shared UpdateControlEvent to its own Refresh
 * and Close events, and publishes "OnWindowSizeChangeEvent" on request.
 */
using System;
using PRINENOR.Controls;
using PRINENOR.Controls.Events;
using SOLRELIO.Localization;
using SOLRELIO.UI;
using Microsoft.Practices.Composite.Events;
using SOLRELIO.Windows;

namespace PRINENOR
{
    /// <summary>
    /// Shell Forms/UI Model
    /// </summary>
    public class ShellViewModel : BaseViewModel
    {
        /// <summary>
        /// Raised for "OnTaskBarEvent", and only when a handler is attached.
        /// </summary>
        public event OnRefreshDelegate Refresh;
        public event OnClosedDelegate Close;

        #region Instance Variables

        private string _ApplicationTitle;
        /// <summary>
        /// Holds the localized title without a device suffix, so that selecting another device
        /// replaces the suffix rather than adding to it.
        /// </summary>
        private string LorsaVanBasicTitle = string.Empty;

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Gets or sets the application title
        /// </summary>
        public string ApplicationTitle
        {
            get { return _ApplicationTitle; }
            set
            {
                _ApplicationTitle = value;
                this.OnPropertyChanged("ApplicationTitle");
            }
        }        

        public Boolean IsFDT { get; set; }

        #endregion
        /// <summary>
        /// Shell View Model constrctor
        /// </summary>
        /// <param name="unityContainer">IUnityContainer</param>
        /// <param name="resourceProvider">IResourceProvider</param>
        /// <param name="eventAggregator">IEventAggregator</param>
        public ShellViewModel(IDPIContainer unityContainer, IResourceProvider resourceProvider, IEventAggregator eventAggregator)
            : base(unityContainer, eventAggregator, resourceProvider)
        {
            LorsaVanBasicTitle = string.Empty;
            _ApplicationTitle = string.Empty;

            // Subscribes only when the base class supplied the event, so without it no title
            // update, refresh or close is relayed.
            if (_UpdateControlEvent != null)
                _UpdateControlEvent.Subscribe(this.UpdateEvent);

            // Sets the initial title in the current culture at construction.
            this.OnLanguageChanged(string.Empty);
        }

        /// <summary>
        /// On Language Changed Event
        /// </summary>
        /// <param name="culture"></param>
        public override void OnLanguageChanged(string culture)
        {
            // Resets both fields, which also drops any device suffix until the next
            // "OnUpdateUIEvent".
            this.LorsaVanBasicTitle = this.ApplicationTitle = this.ResourceProvider.GetString("res_ApplicationTitle");
        }

        public override void UpdateEvent(WidgetInfo widgetInfo)
        {
            // Any other event name, or a null argument, is ignored.
            if (widgetInfo == null || (widgetInfo.EventName != "OnTaskBarEvent" && widgetInfo.EventName != "OnWindowCloseEvent" && widgetInfo.EventName != "OnUpdateUIEvent"))
            {
                return;
            }

            if (widgetInfo.EventName == "OnUpdateUIEvent")
            {
                if (widgetInfo.ObjectNode is DeviceNode)
                {
                    // The tag is read through dynamic from DeviceInfo["DEVICETAG"]; a title "T"
                    // and tag "A1" give "T - A1".
                    ApplicationTitle = this.LorsaVanBasicTitle + " - " + ((dynamic)widgetInfo.ObjectNode).DeviceInfo["DEVICETAG"];
                }
                else
                    ApplicationTitle = this.LorsaVanBasicTitle;
            }

            if (widgetInfo.EventName == "OnTaskBarEvent")
            {
                if (Refresh != null)
                {
                    // Refreshing Application window
                    Refresh();
                }
            }
            if (widgetInfo.EventName == "OnWindowCloseEvent")
            {
                if (Close != null)
                {
                    // Close Application window
                    Close();
                }
            }
        }

        internal void UpdateControlEventPublish()
        {
            // Publishes a window-size event with an empty ObjectInfo for other subscribers.
            _UpdateControlEvent.Publish(new WidgetInfo() { EventName = "OnWindowSizeChangeEvent", ObjectInfo = String.Empty });
        }

        /// <summary>
        /// Adds nothing to the base disposal.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            base.Dispose(isDisposable);
        }
    }
}
