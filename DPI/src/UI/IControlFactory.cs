using SOLRELIO.Network;
using SOLRELIO.Common;

namespace SOLRELIO.UI
{    
    /// <summary>
    /// Provides a method to creat dpi controls
    /// </summary>
    public interface IControlFactory
    {
        /// <summary>
        /// Builds a widget for a device inside a container, resolving what it needs through
        /// dpiContainer.
        /// </summary>
        IWidget CreateWidget(IDPIContainer dpiContainer, IDevice device, IContainerControl DPIContainer, ControlDefinition controlDefinition);
        /// <summary>
        /// CreateControl builds a new control. InitializeControl wires an existing element to its
        /// widget and container.
        /// </summary>
        IControl CreateControl(IWidgetController widget, IContainerControl DPIContainer, ControlDefinition controlDefinition);
        IControl InitializeControl(IControl uiElement,IWidgetController widget,IContainerControl DPIContainer,ControlDefinition controlDefinition);
        /// <summary>
        /// To support the tab index for the controls
        /// </summary>
        /// <returns>Integer</returns>
        int GetTabOrder();
    }
}
