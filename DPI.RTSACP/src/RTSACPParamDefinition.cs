/*
 * Holds one parameter entry from the RTS ACP configuration, with each property mapped through
 * ConfigXMLFieldAttribute to the named XML attribute. Until they are set, Index and Position are
 * -1, Length and BitPosition are 0, IsConstantParam is false and ProcessItemName is empty.
 */
using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
	/// <summary>
	/// Definition for a parameterName tag in RTS Acp xml
	/// </summary>
	public class RTSACPParamDefinition : ElementDefinition
	{
        [ConfigXMLFieldAttribute("index")]
        public int Index { get; set; } = -1;

        [ConfigXMLFieldAttribute("position")]
        public int Position { get; set; } = -1;

        [ConfigXMLFieldAttribute("length")]
        public int Length { get; set; } = 0;

        [ConfigXMLFieldAttribute("isConstantParam")]
        public bool IsConstantParam { get; set; } = false;

        [ConfigXMLFieldAttribute("bitPosition")]
		public int BitPosition { get; set; } = 0;

		private string _DataType = string.Empty;

		private string _ProcessItemName = string.Empty;

        [ConfigXMLFieldAttribute("processItemName")]
        public virtual string ProcessItemName
        {
            get {return _ProcessItemName; }
            set { _ProcessItemName = value; }
        }
	}
}
