namespace SOLRELIO.DTM
{
    /// <summary>
    /// User level of a frame session that joined in terminal (observer) mode.
    /// </summary>
    public static class FDTTerminalServerMode
    {
        /// <summary>
        /// A terminal session holds the observer level.
        /// </summary>
        public const int Terminal = (int)FDTUserLevel.observer;
    }
}
