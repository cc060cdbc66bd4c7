/*
 * Pairs a HartItem built from a command definition with a value of any type and a 32-bit status
 * code, both settable after construction.
 */
using System;
using SOLRELIO.Definitions;

namespace SOLRELIO.HART
{
    public class HartItemValue : HartItem
    {
        #region Public Properties

        public Object Value
        {
            get;
            set;
        }

        public UInt32 StatusCode
        {
            get;
            set;
        }

        #endregion

        #region Constructors

        public HartItemValue()
        {
        }

        public HartItemValue(HartCommandDefinition tag)
            : base(tag)
        {
        }

        /// <summary>
        /// Only Value is set here; StatusCode stays 0 until it is assigned.
        /// </summary>
        public HartItemValue(HartCommandDefinition tag, Object value)
            : base(tag)
        {
            Value = value;
        }

        #endregion
    } 
}
