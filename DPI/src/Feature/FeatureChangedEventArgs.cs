using System;

namespace SOLRELIO.Feature
{
    /// <summary>
    /// The event argument for feature changed to handle feature action
    /// </summary>
    public class FeatureChangedEventArgs : EventArgs
    {

        /// <summary>
        /// Name of the feature.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Action type of the feature.
        /// </summary>
        public FeatureActionType ActionType { get; protected set; }

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureChangedEventArgs"/> class.
        /// </summary>
        /// <param name="featureName">Name of the feature.</param>
        /// <param name="featureChanged">Type of the feature action.</param>
        public FeatureChangedEventArgs(string featureName, FeatureActionType featureChanged)
        {
            // Both properties are set only here or by subclasses.
            this.Name = featureName;
            this.ActionType = featureChanged;
        }

        #endregion

    }

}
