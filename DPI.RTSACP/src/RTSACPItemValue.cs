namespace SOLRELIO.RTSACP
{
    /// <summary>
    /// RTSAC Item with its value
    /// </summary>
    public class RTSACPItemValue : RTSACPItem
    {
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>
        /// The status code.
        /// </value>
        public uint StatusCode
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPItemValue"/> class.
        /// </summary>
        public RTSACPItemValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPItemValue"/> class.
        /// </summary>
        public RTSACPItemValue(RTSACPCommandDefinition tag)
            :base(tag)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTSACPItemValue"/> class.
        /// </summary>
        /// <param name="tag">Command Definition</param>
        /// <param name="value">The value.</param>
        public RTSACPItemValue(RTSACPCommandDefinition tag, object value)
            : base(tag)            
        {
            Value = value;
        }
    }
}
