using System;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Contains the value of a XTERS232 data item and the data
    /// item metadata in the CommunicationDefinition.
    /// </summary>
    public class XTERS232ItemValue : XTERS232Item
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the XTERS232ItemValue
        /// class.
        /// </summary>
        public XTERS232ItemValue()
        {
        }

        /// <summary>
        /// Initializes a new instance of the XTERS232ItemValue
        /// class and sets field to a supplied value.
        /// </summary>
        /// <param name="tag">
        /// The metadata to assign to the
        /// <see cref="XTERS232Item.Definition">XTERS232Item.Definition</see>
        /// property.
        /// </param>
        public XTERS232ItemValue(XTERS232CommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Initializes a new instance of the XTERS232ItemValue
        /// class and sets fields to supplied values.
        /// </summary>
        /// <param name="tag">
        /// The metadata to assign to the
        /// <see cref="XTERS232Item.Definition">XTERS232Item.Definition</see>
        /// property.
        /// </param>
        /// <param name="value">
        /// The item value to assign to the
        /// <see cref="Value">Value</see> property.
        /// </param>
        public XTERS232ItemValue(XTERS232CommandDefinition tag, Object value)
            : base(tag)
        {
            Value = value;
        } 
        #endregion

        public Object Value { get; set; }

        /// <summary>
        /// A raw status code for this item's value, kept separate from the value itself.
        /// </summary>
        public uint StatusCode { get; set; }
    }
}
