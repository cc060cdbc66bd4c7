namespace SOLRELIO.Data
{
    /// <summary>
    /// State of the widget / device.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Whether a widget or device entry is being created, edited or removed.
        /// </summary>
        New = 0,
        Edit,
        Delete
    }
}
