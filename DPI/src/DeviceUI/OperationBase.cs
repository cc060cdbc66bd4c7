/*
 * Base class for UI operations: it holds the operation's name, device, control and operation
 * definitions and a widget controller, and resolves localized strings through the device's
 * resource provider.
 */
using System;
using SOLRELIO.Network;
using SOLRELIO.Client;
using SOLRELIO.Localization;
using SOLRELIO.Common;
using SOLRELIO.UI;

namespace SOLRELIO.DeviceUI
{
    public class OperationBase
    {
        public string Name { get; set; }

        public IDevice Device { get; set; }
        public ControlDefinition ControlDefinition { get; set; }
        protected IWidgetController _WidgetController { get; set; }
        public OperationDefinition OperationDefinition { get; set; }

        /// <summary>
        /// Reads through Device on every access, so Device must be set before this or GetString is
        /// used, or a NullReferenceException follows.
        /// </summary>
        public IResourceProvider ResourceProvider
        {
            get { return Device.ResourceProvider; }
        }

        /// <summary>
        /// Only the widget controller is supplied here; the other properties are assigned
        /// afterwards.
        /// </summary>
        public OperationBase(IWidgetController deviceDataConfiguration)
        {
            _WidgetController = deviceDataConfiguration;
        }

        public string GetString(string ID)
        {
            return ResourceProvider.GetString(ID);
        }

        /// <summary>
        /// Returns false in the base class; subclasses may override it.
        /// </summary>
        public virtual bool DeathByStupidity()
        {
            return false;
        }

        #region IDisposable Overrides
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Clears the held references without disposing the objects they point to.
        /// </summary>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (Device != null)
                {
                    Device = null;
                }
                if (OperationDefinition != null)
                {
                    OperationDefinition = null;
                }
                if (_WidgetController != null)
                {
                    _WidgetController = null;
                }
                if (ControlDefinition != null)
                {
                    ControlDefinition = null;
                }
            }
        }
        #endregion
    }
}
