using System;

namespace SOLRELIO.Common
{
    /// <summary>
    /// A cached device parameter whose value stays usable until it is invalidated or expires, after
    /// which it needs an update.
    /// </summary>
    public interface ICachedParameter : IDisposable
    {
        /// <summary>
        /// Gets the name of the parameter.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        object Value { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is expired.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is expired; otherwise, <c>false</c>.
        /// </value>
        bool IsExpired { get; }

        /// <summary>
        /// Sets the expired.
        /// </summary>
        /// <returns></returns>
        void InValidate();

        /// <summary>
        /// Updates the specified parameter value.
        /// </summary>
        /// <param name="value">The value.</param>
        void Update(object value);
    }
}
