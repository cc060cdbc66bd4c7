/*
 * Operation that asks the widget controller's widget to close itself.
 */
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.Network;
using SOLRELIO.Localization;
using SOLRELIO.UI;

namespace SOLRELIO.DeviceUI.Operations
{
    public class CloseOperation :OperationBase, IOperation
    {
        public CloseOperation(IWidgetController DeviceDataConfiguration)
            : base(DeviceDataConfiguration)
        {
        }

        /// <summary>
        /// Returns true even when no widget is attached and nothing is requested; _WidgetController
        /// itself must not be null.
        /// </summary>
        public bool Execute()
        {
            if (_WidgetController.Widget != null)
            {
                _WidgetController.Widget.OnRequestCloseDeviceWidget();
            }
            return true;
        }
    }
}
