using System;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The variable interface to provide FDA value, status and write operation 
    /// </summary>
    public interface IVariable : IDisposable
    {
        /// <summary>
        /// Gets the variable name.
        /// </summary>
        /// <value>The variable name..</value>
        string Name { get; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value..</value>
        object Value { get; }

        /// <summary>
        /// Gets the updated.
        /// </summary>
        /// <value>The updated.</value>
        DateTime Updated { get; }

        /// <summary>
        /// Value Changed delegate.
        /// </summary>
        event ValueChangedDelegate ValueChanged;

        /// <summary>
        /// Gets the device.
        /// </summary>
        /// <value>The device.</value>
        IDevice Device { get; }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>The unit.</value>
        IVariable Unit { get; }

        /// <summary>
        /// Gets or sets the refresh variables.
        /// </summary>
        /// <value>The refresh variables.</value>
        VariableCollection RefreshVariables { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="SOLRELIO.Data.IVariable"/> is expired.
        /// </summary>
        /// <value><c>true</c> if expired; otherwise, <c>false</c>.</value>
        bool IsExpired { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is cacheable.
        /// </summary>
        /// <value><c>true</c> if this instance is cacheable; otherwise, <c>false</c>.</value>
        bool IsCacheable { get; }

        /// <summary>
        /// Gets the formatter.
        /// </summary>
        /// <value>The formatter.</value>
        IValueFormatter Formatter { get; }

        /// <summary>
        /// Gets the last read time stamp.
        /// </summary>
        /// <value>The last read time stamp.</value>
        DateTime LastReadTimeStamp { get; }

        /// <summary>
        /// Initializes the variable
        /// </summary>
        void Initialize();

        /// <summary>
        /// Update value.
        /// </summary>
        /// <param name="value">The value.</param>
        void UpdateValue(object value);

        /// <summary>
        /// Update value.
        /// </summary>
        /// <param name="valueResult">ItemValueResult instance containing value, status code and timestamps.</param>
        void UpdateValue(ItemValueResult valueResult);

        /// <summary>
        /// Update the old value with the current Value
        /// </summary>
        void UpdateOldValue();

        /// <summary>
        /// Fires the value changed.
        /// </summary>
        void FireValueChanged();

        /// <summary>
        /// Closes this instance.
        /// </summary>
        void Close();
    }
}
