using SOLRELIO.Common;

namespace SOLRELIO.Network
{
    /// <summary>
    /// Interface <see cref="IChannelResponse"/>
    /// </summary>
    public interface IChannelResponse
    {
        /// <summary>
        /// Gets or sets the raw data value of the response.
        /// </summary>
        /// <value>The data value.</value>
        byte[] Data { get; set; }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        StatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the diagnostic info.
        /// </summary>
        /// <value>The diagnostic info.</value>
        DiagnosticInfo DiagnosticInfo { get; set; }

        /// <summary>
        /// Gets or sets the data value.
        /// </summary>
        /// <value>The data value.</value>
        object DataValue { get; set; }

        /// <summary>
        /// Gets or sets the data values.
        /// </summary>
        /// <value>The data value.</value>
        object[] DataValues { get; set; }
    }
}
