using Microsoft.Practices.Composite.Presentation.Events;

namespace PRINENOR.Controls.Events
{
    /// <summary>
    /// The application's one event between shell, tree, widgets and devices; WidgetInfo.EventName
    /// tells what happened.
    /// </summary>
    public class UpdateControlEvent : CompositePresentationEvent<WidgetInfo>
    {
    }
}
