using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using SOLRELIO.Core;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using System.Threading;
using System.Reflection;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Base for all bound data items. It keeps the device value and the user value apart. Every
    /// bindable setter stores its value and raises PropertyChanged even when the new value equals
    /// the old one.
    /// </summary>
    public abstract class DataItemBase : DPIBase
    {

        protected IDevice _Device;
        /// <summary>
        /// The base SetValue writes only _UserValue, so a user edit leaves the last device reading
        /// here untouched.
        /// </summary>
        protected object _DeviceValue;
        protected object _UserValue;

        protected IResourceProvider _ResourceProvider
        {
            get
            {
                // This returns null once Dispose has cleared the device.
                if (_Device != null)
                {
                    return _Device.ResourceProvider;
                }
                else
                {
                    return null;
                }
            }
        }



        protected bool _IsChecked = false;
        /// <summary>
        /// Good matches the initial IsHot value of false, the same pairing that the IsHot setter
        /// keeps.
        /// </summary>
        protected SOLRELIO.Common.IOStatus _Status = Common.IOStatus.Good;

        protected bool _IsHot = false;
        protected bool _IsVisible = true;
        protected bool _IsEnabled = true;

        protected bool _TextChangeNotify = false;
        private bool _IsHighlight = false;
        private string _Label = string.Empty;

        /// <summary>
        /// The border starts out as the string form of a transparent color, so no border shows
        /// until a color is set.
        /// </summary>
        private string _DataItemBorderBrushColor = Colors.Transparent.ToString();
        private string _DataItemTooltip = string.Empty;
        private bool _DataItemTooltipIsEnable = false;

        private bool _IsBtnToActuatorEnable = false;
        private bool _IsBtnToDataSetEnable = false;

        /// <summary>
        /// Occurs when the user changes a data item value.
        /// </summary>
        public event DataItemEventArgs.DataItemValueChangedEventDelegate UserChangedDataItem;

        /// <summary>
        /// Occurs when the device value of a data item changes.
        /// </summary>
        public event DataItemEventArgs.DataItemValueChangedEventDelegate DeviceValueChanged;

        /// <summary>
        /// Used to raise the DeviceValueChanged event in classes inheriting from DataItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnDeviceValueChanged(object sender, DataItemEventArgs e)
        {
            // The sender argument is not used. Listeners always receive this item as the sender.
            if (DeviceValueChanged != null)
            {
                // Unlike OnPropertyChanged, this does not catch listener exceptions. A throwing
                // listener stops the rest of the list, and the exception reaches the caller.
                DeviceValueChanged(this, e);
            }
        }


        /// <summary>
        /// Used to raise the UserValueChanged event in classes inheriting from DataItem
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnUserValueChanged(object sender, DataItemEventArgs e)
        {
            // The sender argument is not used. Listeners always receive this item as the sender.
            if (UserChangedDataItem != null)
            {
                // As with DeviceValueChanged, a listener exception is not caught here and reaches
                // the caller.
                UserChangedDataItem(this, e);
            }
        }

        //Constructor
        public DataItemBase(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base()
        {
            Definition = dataItemDefinition;
            // The definition is stored before the comparer is built because the comparer takes its
            // data type. A null definition throws here.
            ValueCompare = new ValueComparer(Definition.DataType);
            this._Device = device;
            // The handler stays subscribed until Dispose removes it, so the provider keeps this
            // item reachable until then. The device must not be null here, and neither may its
            // resource provider.
            _Device.ResourceProvider.LanguageChanged += new SOLRELIO.Localization.LanguageChangedDelegate(OnCultureChanged);
        }


        /// <summary>
        /// Method called when the language has changed.
        /// </summary>
        /// <param name="culture"></param>
        public virtual void OnCultureChanged(string culture)
        {
        }


        #region "BindingProperties"

        /// <summary>
        /// Gets the definition of the data item.
        /// </summary>
        public SOLRELIO.Common.VariableDefinition Definition
        {
            get;
            // Dispose sets this to null, which is why the getters below check it first. If a
            // derived class replaces the definition, the comparer built in the constructor still
            // keeps the old data type.
            protected set;
        }

        /// <summary>
        /// Gets a value indicating whether this item is a device item.
        /// </summary>
        public bool IsDeviceItem
        {
            get
            {
                if (Definition == null) 
                    return false;

                // A Source of null or any other name apart from "Application" and "Screen" also
                // counts as a device item.
                if (Definition.Source == "Device")
                    return true;

                if (Definition.Source != "Application" && Definition.Source != "Screen")
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this item is static.
        /// </summary>
        public bool IsStaticItem
        {
            get
            {
                // The comparison is ordinal and case-sensitive, so a StorageType of "static" does
                // not count as static.
                if (Definition == null) return false;
                if (Definition.StorageType == "Static")
                    return true;

                return false;
            }
        }


        /// <summary>
        /// Gets or sets the value of the data item.
        /// </summary>
        public object DeviceValue
        {
            get
            {
                return _DeviceValue;
            }
            set
            {
                // This raises only PropertyChanged. DeviceValueChanged listeners are told only
                // when a derived class calls OnDeviceValueChanged.
                _DeviceValue = value;
                OnPropertyChanged("DeviceValue");
            }
        }


        /// <summary>
        /// Gets or sets the border color.
        /// </summary>
        public string DataItemBorderBrushColor
        {
            get
            {
                return _DataItemBorderBrushColor;
            }
            set
            {
                _DataItemBorderBrushColor = value;
                OnPropertyChanged("DataItemBorderBrushColor");
            }
        }

        /// <summary>
        ///  Gets or sets the tooltip.
        /// </summary>
        public string DataItemTooltip
        {
            get
            {
                return _DataItemTooltip;
            }
            set
            {
                _DataItemTooltip = value;
                OnPropertyChanged("DataItemTooltip");
            }
        }

        /// <summary>
        /// Gets or sets whether the tooltip is enable.
        /// </summary>
        public bool DataItemTooltipIsEnable
        {
            get
            {
                return _DataItemTooltipIsEnable;
            }
            set
            {
                _DataItemTooltipIsEnable = value;
                OnPropertyChanged("DataItemTooltipIsEnable");
            }
        }

        /// <summary>
        /// Gets or sets the user value of the data item.
        /// </summary>
        public object Value
        {
            get
            {
                // Stays null until the first non-null assignment succeeds, and becomes null again
                // after a SetValue that throws.
                return _UserValue;
            }

            set
            {
                try
                {
                    // A null assignment is ignored, and the previous user value stays. This setter
                    // raises no change notification itself.
                    if (value != null)
                    {
                        // SetValue is virtual, so a derived override decides what is stored and
                        // whether a notification is raised.
                        SetValue(value);
                    }
                }
                catch (Exception ex)
                {
                    // If an override of SetValue throws, the error is logged and the user value
                    // becomes null instead of being passed on to the binding.
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                        "Exception captured in DataItemBase", ex);
                    _UserValue = null;
                }
            }
        }


        /// <summary>
        /// Gets or Sets whether the data item is checked.
        /// </summary>
        public bool Checked
        {
            get
            {
                return _IsChecked;
            }
            set
            {
                _IsChecked = value;

                OnPropertyChanged("Checked");
            }
        }

        /// <summary>
        /// Gets or sets the status of the data item.
        /// </summary>
        public SOLRELIO.Common.IOStatus Status
        {
            get
            {
                return _Status;
            }
            set
            {
                // Setting Status directly leaves IsHot unchanged, so the two can disagree until
                // IsHot is next assigned.
                _Status = value;
                OnPropertyChanged("Status");
            }
        }


        /// <summary>
        /// Gets or sets whether the data item is "hot".
        /// </summary>
        public bool IsHot
        {
            get
            {
                return _IsHot;
            }
            set
            {
                _IsHot = value;
                OnPropertyChanged("IsHot");
                // Status follows the hot state and raises its own notification after IsHot.
                // Clearing IsHot sets Good and overwrites whatever status was set before.
                if (value)
                    this.Status = Common.IOStatus.Edit;
                else
                    this.Status = Common.IOStatus.Good;
            }

        }

        /// <summary>
        /// Gets or sets whether the data item is visible.
        /// </summary>
        public bool Visible
        {
            get
            {
                return _IsVisible;
            }
            set
            {
                _IsVisible = value;

                OnPropertyChanged("Visible");
            }
        }


        /// <summary>
        /// Gets or sets whether the data item is Enable.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("Enabled");
            }
        }


        /// <summary>
        /// Gets the name of the data item.
        /// </summary>
        public string Name
        {
            get
            {
                if (Definition == null) return string.Empty;

                return Definition.Name;
            }
        }

        /// <summary>
        /// Gets or sets whether the data item is highlighted.
        /// </summary>
        public bool IsHighlight
        {
            get
            {
                return _IsHighlight;
            }

            set
            {
                _IsHighlight = value;
                OnPropertyChanged("IsHighlight");
            }
        }


        /// <summary>
        /// Gets or sets the label associated with the data item.
        /// </summary>
        public string Label
        {
            get
            {
                return _Label;
            }
            set
            {
                _Label = value;
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// Gets a value indicating whether this item is dependent on another item.
        /// </summary>
        public bool IsDependentItem
        {
            get
            {
                if (Definition == null)
                    return false;

                if (Definition.IsDependentItem)
                    return true;

                return false;
            }
        }



        /// <summary>
        /// Gets or sets whether the button to the actuator is enabled.
        /// </summary>
        public bool IsBtnToActuatorEnable
        {
            get
            {
                return _IsBtnToActuatorEnable;
            }
            set
            {
                _IsBtnToActuatorEnable = value;

                OnPropertyChanged("IsBtnToActuatorEnable");
            }
        }


        /// <summary>
        /// Gets or sets whether the button to the data set is enabled.
        /// </summary>
        public bool IsBtnToDataSetEnable
        {
            get
            {
                return _IsBtnToDataSetEnable;
            }
            set
            {
                _IsBtnToDataSetEnable = value;

                OnPropertyChanged("IsBtnToDataSetEnable");
            }
        }

        #endregion



        #region "Support methods"




        /// <summary>
        /// Gets or sets the value comparer used to compare the new data item value against the existing value.
        /// </summary>
        public ValueComparer ValueCompare { get; set; }

        /// <summary>
        /// Occurs when a property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method used to call the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName"></param>
        protected void OnPropertyChanged(string propertyName)
        {
            // An exception from a handler is logged and swallowed. The setter that called this has
            // already stored its new value, so the value stays.
            try
            {
                if (PropertyChanged != null)
                {
                    // Handlers run synchronously on the calling thread. If one throws, handlers
                    // later in the list are not called for this change.
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                        Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                                              string.Format("Exception captured in OnPropertyChanged for property {0} ", propertyName), ex);
            }
        }


        /// <summary>
        /// Get the collection of related data items
        /// </summary>
        /// <returns></returns>
        public virtual ItemCollection GetRelatedDataItems()
        {
            ItemCollection RelatedDataItemsDictionary = new ItemCollection();

            try
            {
                // This method always returns a collection and never null. If the definition is
                // null, the exception is caught and the collection comes back empty.
                if (!Definition.ContainsElement("RelatedItems"))
                {
                    return RelatedDataItemsDictionary;
                }

                // The as cast gives null when RelatedItems is some other kind of element, and then
                // the empty collection is returned.
                GroupDefinition relatedItems = Definition.GetElement("RelatedItems") as GroupDefinition;

                if (relatedItems == null || relatedItems.Children == null)
                {
                    return RelatedDataItemsDictionary;
                }

                // Each child is cast to GroupItemDefinition. A child of another type throws, and
                // then only the items added before it are returned. Only names are copied, and
                // duplicates are kept.
                foreach (GroupItemDefinition item in relatedItems.Children) 
                {
                    Item it = new Item();
                    it.Name = item.Name;
                    RelatedDataItemsDictionary.Add(it);
                }

            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                            Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name,
                            "Exception raised:" + ex.Message, ex);
            }

            return RelatedDataItemsDictionary;
        }


        /// <summary>
        /// The base version does nothing. Derived items override it to react to a related item's
        /// result.
        /// </summary>
        public virtual void UpdateRelatedItem(ItemValueResult itemValueResult)
        { 
        }

        /// <summary>
        /// Sets the user value.
        /// </summary>
        /// <param name="value"></param>
        public virtual void SetValue(object value)
        {
            // The base version only stores the value. It does no comparison and raises no
            // notification.
            _UserValue = value;
        }


        #endregion


        #region IDisposable Members

        protected override void Dispose(bool isDisposable)
        {
            // When called with false, only the base class is disposed. The device link, the
            // language handler and the stored values are left as they are.
            if (isDisposable)  // disposing of managed resources
            {
                if (_Device != null)
                {
                    if (_Device.ResourceProvider != null)
                    {
                        // This removes the handler even though it is a new delegate instance,
                        // because delegates compare equal by target and method. It has to run
                        // before the device is cleared, since the provider is reached only through
                        // the device.
                        _Device.ResourceProvider.LanguageChanged -= new SOLRELIO.Localization.LanguageChangedDelegate(OnCultureChanged);
                    }
                    _Device = null;
                }

                // After disposal, Name returns an empty string, IsDeviceItem, IsStaticItem and
                // IsDependentItem return false, and _ResourceProvider returns null.
                Definition = null;
                _UserValue = null;
                _DeviceValue = null;
                // Clearing these drops every DeviceValueChanged and UserChangedDataItem listener,
                // so they get no further calls from this item.
                DeviceValueChanged = null;
                UserChangedDataItem = null;
            }

            // The base class is disposed last, after this class has released its own links.
            base.Dispose(isDisposable);
        }
        #endregion
    }
}
