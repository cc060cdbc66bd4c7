namespace PRINENOR.Controls
{
    /// <summary>
    /// The window is asked to refresh.
    /// </summary>
    public delegate void OnRefreshDelegate();

    /// <summary>
    /// The window is asked to close.
    /// </summary>
    public delegate void OnClosedDelegate();
}
