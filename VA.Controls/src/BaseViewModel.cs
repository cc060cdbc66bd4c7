using Microsoft.Practices.Composite.Events;
using PRINENOR.Controls.Events;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using SOLRELIO.UI;

namespace PRINENOR.Controls
{
    /// <summary>
    /// Base of the view models: the container, the resource provider (a language change calls
    /// OnLanguageChanged) and the application's UpdateControlEvent.
    /// </summary>
    public class BaseViewModel : SOLRELIOBase
    {
        protected IEventAggregator _EventAggregator;

        protected UpdateControlEvent _UpdateControlEvent;

        public BaseViewModel(IDPIContainer unityContainer, IEventAggregator eventAggregator, IResourceProvider resourceProvider)
            : base(unityContainer, resourceProvider)
        {
            _EventAggregator = eventAggregator;
            // A null aggregator leaves _UpdateControlEvent null; Dispose tests for that before
            // unsubscribing.
            if (eventAggregator != null)
            {
                _UpdateControlEvent = eventAggregator.GetEvent<UpdateControlEvent>();
            }
            if (resourceProvider != null)
            {
                // The handler keeps this view model reachable from the provider until Dispose
                // removes it.
                resourceProvider.LanguageChanged += OnLanguageChanged;
            }
        }

        /// <summary>
        /// The user interface language has changed to the given culture.
        /// </summary>
        public virtual void OnLanguageChanged(string culture)
        {
        }

        /// <summary>
        /// An UpdateControlEvent was published (the derived view model subscribes it).
        /// </summary>
        public virtual void UpdateEvent(WidgetInfo widgetInfo)
        {
        }

        protected override void Dispose(bool isDisposable)
        {
            // Subscriptions are released only when isDisposable is true; the base is called in
            // both cases.
            if (isDisposable)
            {
                if (ResourceProvider != null)
                {
                    ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }
                if (_UpdateControlEvent != null)
                {
                    // This removes the UpdateEvent handler that derived view models subscribe.
                    // Setting the field to null makes a second Dispose skip the unsubscribe.
                    _UpdateControlEvent.Unsubscribe(UpdateEvent);
                    _UpdateControlEvent = null;
                }
                _EventAggregator = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
