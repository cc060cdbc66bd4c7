using SOLRELIO.Network;
using System;
using System.Linq;
  
namespace SOLRELIO.Feature
{
    /// <summary>
    /// The base class for features which have a name and can be enabled or disabled.
    /// </summary>
    public abstract class FeatureBase : IFeature
    {
        /// <summary>
        /// The actual device object, since the device object can be used to do all device operation.
        /// </summary>
        protected IDevice _Device;

        /// <summary>
        /// The feature data
        /// </summary>
        protected string _Value;

        /// <summary>
        /// Indicates whether this feature is initialized
        /// </summary>
        protected bool _IsInitiazed;

        /// <summary>
        /// The handler list sits in a private field behind explicit add and remove accessors, so
        /// only this class raises the event.
        /// </summary>
        private FeatureChangedDelegate _FeatureChanged;
        /// <summary>
        /// The event is raised, when the feature state changed in run-time.
        /// </summary>
        public event FeatureChangedDelegate FeatureChanged
        {
            // Handlers are kept in subscription order and are called in that order when the event
            // is raised.
            add
            {
                this._FeatureChanged += value;
            }
            remove
            {
                this._FeatureChanged -= value;
            }
        }

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureBase"/> class.
        /// </summary>
        /// <param name="value">Feature value</param>
        /// <param name="device">Device instance</param>
        public FeatureBase(string value, IDevice device)
        {
            // The device may be null here as well, since nothing is checked.
            this._Value = value;
            this._Device = device;
        }

        // Alternate Constructor is required for BMS to use it in the offline context
        // As the device instance would not be available while the App is in offline mode
        /// <summary>
        /// Constructor for abstract class initialization of BMS feature
        /// </summary>
        /// <param name="value"> Feature value passed by BMS tool</param>
        public FeatureBase(string value)
        {
            // _Device stays null in this case, so subclasses built this way must not use the
            // device.
            this._Value = value;
        }

        #endregion

        #region - Public

        /// <summary>
        /// Tells whether the feature named by the expression operand is enabled.
        /// </summary>
        public abstract bool IsFeatureEnabled(string name);

        /// <summary>
        /// This routine is specifically for animations features
        /// Closes any resources opened for this feature/animation, such as timer etc.
        /// DevicePresenter will call this method on the Animation features, when switching
        /// from one view to other, to ensure that no resource is open.
        /// </summary>
        public virtual void Close()
        {
            // Clears the device and the value, so the feature cannot be used after Close.
            this._Device = null;
            this._Value = null;
        }

        #region Feature changed event handling

        /// <summary>
        /// Called when [feature changed].
        /// </summary>
        /// <param name="featureName">Name of the feature.</param>
        /// <param name="e">The <see cref="Feature.FeatureActionType"/> instance containing the event data.</param>
        protected void OnFeatureChanged(string featureName, FeatureActionType e)
        {
            // Wraps the name and action in new event args before raising.
            this.OnFeatureChanged(new FeatureChangedEventArgs(featureName, e));
        }

        /// <summary>
        /// Called when [feature changed].
        /// </summary>
        /// <param name="args">The <see cref="Feature.FeatureChangedEventArgs"/> instance containing the event data.</param>
        protected void OnFeatureChanged(FeatureChangedEventArgs args)
        {
            // The event is raised synchronously on the caller's thread, with this feature as the
            // sender.
            if (this._FeatureChanged != null)
            {
                // A handler that throws stops the handlers after it, and the exception reaches the
                // caller of OnFeatureChanged.
                this._FeatureChanged(this, args);
            }
        }
        #endregion

        #region Feature Initialize Regarding Methods Copy
        /// <summary>
        /// Initializes the feature.
        /// </summary>
        public virtual void InitializeFeature()
        {
            // do nothing. This method will be implemented by the inheriting classes.
        }

        /// <summary>
        /// Determines whether the function block is initialized and is ready to be used.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsInitialized()
        {
            // This class never sets the flag, so this returns false unless a subclass sets
            // _IsInitiazed or overrides the method.
            return _IsInitiazed;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting
        /// unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Unlike Close, this leaves _Value set. A second call finds the device already null
            // and changes nothing.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose on the features
        /// </summary>
        /// <param name="disposable">disposable flag</param>
        protected virtual void Dispose(bool disposable)
        {
            // Only the device reference is released. Event subscribers stay attached.
            if (disposable)
            {
                // dispose managed state and then set them to null.
                if (this._Device != null)
                {
                    // After this, subclasses that read _Device.Identity throw when asked about a
                    // feature.
                    this._Device = null;
                }
            }
        }
        #endregion
        #endregion
    }
}
