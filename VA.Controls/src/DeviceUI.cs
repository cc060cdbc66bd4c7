using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Events;
using PRINENOR.Controls.Events;
using SOLRELIO;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.UI;

namespace PRINENOR.Controls
{
    /// <summary>
    /// A device as the user interface uses it: the device model of ClientFDADevice plus the
    /// application's event, the state flags the views set, the actuator and control mode lists,
    /// the current actuator mode and the device's widget controllers.
    /// </summary>
    public class DeviceUI : ClientFDADevice
    {
        /// <summary>
        /// GetActutorMode tests these names in this order (stop, setup, local, remote), so when
        /// several are set the earlier one wins.
        /// </summary>
        private const string VAR_STOPMODE = "VA_StopMode";
        private const string VAR_SETUPMODE = "VA_SetupMode";
        private const string VAR_LOCALMODE = "VA_LocalMode";
        private const string VAR_REMOTEMODE = "VA_RemoteMode";

        protected IEventAggregator _EventAggregator;

        private string _ActuatorModeName = string.Empty;

        public DeviceUI(IDPIContainer unityContainer, IDataSource dataSource)
            : base(dataSource)
        {
            UnityContainer = unityContainer;
            // unityContainer must not be null, because it is dereferenced here.
            _EventAggregator = unityContainer.Resolve<IEventAggregator>();
            if (_EventAggregator != null)
            {
                // UpdateControlEvent stays null when the container resolves no aggregator.
                UpdateControlEvent = _EventAggregator.GetEvent<UpdateControlEvent>();
            }
        }

        #region Properties

        /// <summary>
        /// The application's event (null when the container has no event aggregator).
        /// </summary>
        public UpdateControlEvent UpdateControlEvent { get; protected set; }

        /// <summary>
        /// The device answers (communication status 0).
        /// </summary>
        public bool IsActive { get; set; }

        public bool IsStopped { get; set; }

        /// <summary>
        /// A background task uses the device; no dialogs are shown for it.
        /// </summary>
        public bool IsBackgroundTask { get; set; }

        public bool IsDataMonitoring { get; set; }

        /// <summary>
        /// A database node, not a live device, is selected in the tree.
        /// </summary>
        public bool IsDataBaseNodeSelected { get; set; }

        /// <summary>
        /// The actuator modes the device offers.
        /// </summary>
        public List<EnumItem> ActuatorMode { get; set; }

        /// <summary>
        /// The control modes the device offers.
        /// </summary>
        public List<EnumItem> ControlMode { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The items of an enumeration of the device's FDA, with their localized labels; empty when
        /// the device has no such enumeration.
        /// </summary>
        public List<EnumItem> GetEnumList(string enumerationName)
        {
            var items = new List<EnumItem>();
            EnumerationDefinition enumeration = GetEnumeration(enumerationName);
            if (enumeration == null || enumeration.Children == null)
            {
                return items;
            }
            // OfType skips children that are not EnumItemDefinition, including null entries.
            foreach (EnumItemDefinition definition in enumeration.Children.OfType<EnumItemDefinition>())
            {
                // Without a resource provider, the label itself is used as the text.
                string text = ResourceProvider != null ? ResourceProvider.GetString(definition.Label) : definition.Label;
                items.Add(new EnumItem(definition.Name, definition.Value, text));
            }
            return items;
        }

        /// <summary>
        /// The widget controllers of the device: the one of the given name, or all for an empty
        /// name.
        /// </summary>
        /// <param name="activeOnly">Only the widget set shown now (WidgetSetName).</param>
        public List<IWidgetController> GetControllers(string widgetName, bool activeOnly)
        {
            var controllers = new List<IWidgetController>();
            if (WidgetCollection == null)
            {
                return controllers;
            }
            foreach (IWidgetController controller in WidgetCollection.OfType<IWidgetController>())
            {
                // A null or empty widgetName matches every controller. With activeOnly, a
                // controller must also be named WidgetSetName. For example, widgetName "A",
                // activeOnly true and WidgetSetName "B" give an empty list.
                if ((string.IsNullOrEmpty(widgetName) || controller.Name == widgetName)
                    && (!activeOnly || controller.Name == WidgetSetName))
                {
                    controllers.Add(controller);
                }
            }
            return controllers;
        }

        /// <summary>
        /// Readies the device for its views: the features that the views' conditions test.
        /// </summary>
        public void InitializeUI()
        {
            // Features are initialized once; later calls do nothing.
            if (!IsFeatureInitialized())
            {
                InitializeFeatures();
            }
        }

        /// <summary>
        /// Opens a widget set of the device's UI configuration: its controller is made once and
        /// kept; enable activates it (its data is read and kept up to date), otherwise it is
        /// deactivated.
        /// </summary>
        public void LaunchWidget(string widgetSetName, bool enable)
        {
            if (string.IsNullOrEmpty(widgetSetName))
            {
                return;
            }
            // An existing controller is reused, so repeated launches neither rebuild nor re-add
            // it.
            WidgetController controller = GetWidget(widgetSetName) as WidgetController;
            // Without a device configuration no controller can be made, and an unknown set name
            // ends the call below.
            if (controller == null && _Deviceconfiguration != null)
            {
                WidgetDefinition definition = _Deviceconfiguration.GetWidgetDefinition(widgetSetName);
                if (definition == null)
                {
                    Log.Error("DeviceUI::LaunchWidget: no widget set " + widgetSetName);
                    return;
                }
                controller = new WidgetController(this) { Definition = definition };
                AddWidget(controller);
            }
            // This is null here only when there is no device configuration and no existing
            // controller.
            if (controller == null)
            {
                return;
            }
            if (enable)
            {
                controller.WidgetActivate();
            }
            else
            {
                controller.WidgetDeactivate();
            }
        }

        /// <summary>
        /// Records the actuator mode set by a write (the name of its mode variable).
        /// </summary>
        public void UpdateActuatorMode(string actuatorModeName)
        {
            // null is stored as empty, so the recorded mode is never null.
            _ActuatorModeName = actuatorModeName ?? string.Empty;
        }

        /// <summary>
        /// The name of the mode variable (stop, setup, local or remote) that the device reports as
        /// set; the mode recorded last when the device cannot be read.
        /// </summary>
        public string GetActutorMode()
        {
            foreach (string mode in new[] { VAR_STOPMODE, VAR_SETUPMODE, VAR_LOCALMODE, VAR_REMOTEMODE })
            {
                object value;
                // A failed read of any variable stops the scan and returns the mode recorded last.
                // This happens even when earlier variables were read and found not set.
                if (!StatusCode.IsGood(Read(mode, out value)))
                {
                    return _ActuatorModeName;
                }
                if (IsSet(value))
                {
                    _ActuatorModeName = mode;
                    return mode;
                }
            }
            // All four were read and none is set, so the recorded mode is cleared.
            _ActuatorModeName = string.Empty;
            return _ActuatorModeName;
        }

        /// <summary>
        /// For an XTE over RS232: the stop mode variable's name when the device reports stop mode,
        /// else empty; the mode recorded last when the device cannot be read.
        /// </summary>
        public string GetXTERS232ActuatorMode()
        {
            object value;
            // Only stop mode is read here. Any other mode the device is in gives empty.
            if (!StatusCode.IsGood(Read(VAR_STOPMODE, out value)))
            {
                return _ActuatorModeName;
            }
            _ActuatorModeName = IsSet(value) ? VAR_STOPMODE : string.Empty;
            return _ActuatorModeName;
        }

        private static bool IsSet(object value)
        {
            if (value == null)
            {
                return false;
            }
            bool boolValue;
            // "True" or "False" text is taken as a bool. Otherwise any number other than 0 counts
            // as set: 1 or -1.5 is set, 0 is not, and other text is not.
            if (bool.TryParse(value.ToString(), out boolValue))
            {
                return boolValue;
            }
            double number;
            return double.TryParse(value.ToString(), out number) && number != 0;
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only references are dropped here; nothing is unsubscribed.
                UpdateControlEvent = null;
                _EventAggregator = null;
            }
            base.Dispose(isDisposable);
        }

        #endregion
    }
}
