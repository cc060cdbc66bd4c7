using SOLRELIO.Common;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Defines a single item value and responded status code
    /// </summary>
    public class XTERS232ItemValueResult : XTERS232ItemValue
    {
        /// <summary>
        /// Status code returned by device
        /// </summary>
        public uint StatusCode { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public XTERS232ItemValueResult()
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="tag">tag value</param>
        public XTERS232ItemValueResult(XTERS232CommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="tag">tag value</param>
        /// <param name="value">value to the tag</param>
        /// <param name="statusCode">status code value</param>
        public XTERS232ItemValueResult(XTERS232CommandDefinition tag, object value, uint statusCode)
            : base(tag, value)
        {
            // Keeps the status code the device reported alongside the item value.
            StatusCode = statusCode;
        }
    }
}
