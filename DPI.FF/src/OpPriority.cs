namespace SOLRELIO.FF
{
    /// <summary>
    /// Request priorities for OperationContext.Priority; the channel queue serves the lowest value
    /// first (the default is 4).
    /// </summary>
    public static class OpPriority
    {
        /// <summary>
        /// Served ahead of requests left at the default priority of 4.
        /// </summary>
        public const int High = 1;
    }
}
