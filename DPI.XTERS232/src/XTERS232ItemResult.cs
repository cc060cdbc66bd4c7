using SOLRELIO.Common;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Defines a item value and responded status code
    /// </summary>
    public class XTERS232ItemResult : XTERS232Item
    {
        /// <summary>
        /// Status code returned by device
        /// </summary>
        public uint StatusCode { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public XTERS232ItemResult()
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="tag">tag value</param>
        public XTERS232ItemResult(XTERS232CommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Parameterized constructor
        /// </summary>
        /// <param name="tag">tag value</param>
        /// <param name="statusCode">status code value</param>
        public XTERS232ItemResult(XTERS232CommandDefinition tag, uint statusCode)
            : base(tag)
        {
            // Keeps the status code the device reported for this item.
            StatusCode = statusCode;
        }
    }
}
