using System;
namespace SOLRELIO.Client
{
    /// <summary>
    /// This interface is for enable device features.
    /// </summary>
    public interface IFeatureManager : IDisposable
    {
        /// <summary>
        /// Initialize the features.
        /// </summary>
        void InitializeFeatures();

        /// <summary>
        /// Determines whether [is feature set match] [the specified expression string].
        /// </summary>
        /// <param name="expressionString">The expression string.</param>
        /// <returns></returns>
        bool IsFeatureSetMatch(string expressionString);

        /// <summary>
        /// Determines whether [is feature enabled] [the specified name].
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        bool IsFeatureEnabled(string name);

        /// <summary>
        /// Clears this instance.
        /// </summary>
        void Clear();

        /// <summary>
        /// Determines whether [is feature initialized].
        /// </summary>
        /// <returns><c>true</c> if [is feature initialized]; otherwise, <c>false</c>.</returns>
        bool IsFeatureInitialized();
    }
}
