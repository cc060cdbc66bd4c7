namespace PRINENOR.Controls.Events
{
    /// <summary>
    /// Payload of UpdateControlEvent: the name of what happened and what it concerns.
    /// </summary>
    public class WidgetInfo
    {
        /// <summary>
        /// Name of the event, e.g. "OnUpdateUIEvent".
        /// </summary>
        public string EventName { get; set; }

        /// <summary>
        /// The node or object the event is about.
        /// </summary>
        public object ObjectNode { get; set; }

        /// <summary>
        /// Further information to the event.
        /// </summary>
        public object ObjectInfo { get; set; }

        /// <summary>
        /// The widget the event is meant for.
        /// </summary>
        public string WidgetName { get; set; }
    }
}
