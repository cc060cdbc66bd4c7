using System;

namespace SOLRELIO.Feature
{
    /// <summary>
    /// Interface <see cref="IFeature"/>
    /// </summary>
    public interface IFeature: IDisposable
    {
        /// <summary>
        /// Determines whether the feature is enabled.
        /// </summary>
        bool IsFeatureEnabled( string name);

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();

        /// <summary>
        /// Must run before IsInitialized returns true and before feature checks are meaningful.
        /// </summary>
        void InitializeFeature();

        /// <summary>
        /// Determines whether this instance is initialized.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </returns>
        bool IsInitialized();

        /// <summary>
        /// Raised when a feature is added or removed.
        /// </summary>
        event FeatureChangedDelegate FeatureChanged;
        
    }
}
