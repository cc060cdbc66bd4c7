using System;
using System.ComponentModel;
using SOLRELIO.Localization;
using SOLRELIO.UI;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Base class for all libray objects.
    /// </summary>
    public class DPIBase : INotifyPropertyChanged, IDisposable
    {
        #region Events

        /// <summary>
        /// Property change notification event implementation.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { _Handler += value; }
            remove { _Handler -= value; }
        }

        #endregion

        #region Protected members

        /// <summary>
        /// Unity container instance.
        /// </summary>
        public IDPIContainer UnityContainer = null;

        /// <summary>
        /// Resource provider instance.
        /// </summary>
        public IResourceProvider ResourceProvider = null;

        /// <summary>
        /// Event handler reference for unregistering of events.
        /// </summary>
        private PropertyChangedEventHandler _Handler = null;

        #endregion

        #region Constructors


        /// <summary>
        /// Initializes a new instance of the <see cref="DPIBase"/> class.
        /// </summary>
        public DPIBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DPIBase"/> class.
        /// </summary>
        /// <param name="unityContainer">Unity container instance.</param>
        /// <param name="resourceProvider">Resource provider instance.</param>
        public DPIBase(IDPIContainer unityContainer, IResourceProvider resourceProvider)
        {
            UnityContainer = unityContainer;
            ResourceProvider = resourceProvider;
        }
        #endregion

        #region Event notifications

        /// <summary>
        /// Notifies about some property change.
        /// </summary>
        /// <param name="info">Name of the property that has been changed.</param>
        protected void OnPropertyChanged(string info)
        {
            // Checking for null avoids a NullReferenceException when no one is subscribed. A
            // handler unsubscribing on another thread can still race with this check.
            if (_Handler != null)
            {
                _Handler(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Performs object disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs object disposal.
        /// </summary>
        /// <param name="isDisposable">Tue if disposing context.</param>
        protected virtual void Dispose(bool isDisposable)
        {
            // Only the references are cleared. The container and the resource provider are not
            // disposed, because this object does not own them.
            if (isDisposable)
            {
                UnityContainer = null;
                ResourceProvider = null;
            }
        }

        #endregion
    }
}
