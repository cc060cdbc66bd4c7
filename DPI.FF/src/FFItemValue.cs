/*
 * Holds a command item's value and status code, built with or without a value.
 */
using System;

namespace SOLRELIO.FF
{
    using Common;

    public class FFItemValue : FFItem
    {
        public System.Object Value { get; set; }

        public uint StatusCode { get; set; }


        public FFItemValue() { }

        public FFItemValue(FFCommandDefinition tag) : base(tag) { }
		
		public FFItemValue(FFCommandDefinition tag, System.Object value) : base(tag) 
		{
			this.Value = value;
		}
    }
}
