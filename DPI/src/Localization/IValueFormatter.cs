using System;
using SOLRELIO.Common;
using SOLRELIO.Network;

namespace SOLRELIO.Localization
{
    /// <summary>
    /// Formats values of a device for display.
    /// </summary>
    public interface IValueFormatter : IDisposable
    {
        /// <summary>
        /// Formats the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="formatString">The format.</param>
        /// <returns>The formatted text.</returns>
        string Format(object value, string formatString);

        /// <summary>
        /// Initializes the formatter.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Gets or sets the device.
        /// </summary>
        IDevice Device { get; set; }

        /// <summary>
        /// Gets or sets the formatter definition.
        /// </summary>
        FormatterDefinition Definition { get; set; }
    }
}
