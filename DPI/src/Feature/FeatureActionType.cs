namespace SOLRELIO.Feature
{
    /// <summary>
    /// Defines the feature action type.
    /// </summary>
    public enum FeatureActionType
    {
        /// <summary>
        /// Whether a feature was added or removed in a change notification.
        /// </summary>
        Added,
        Removed
    }
}
