/*
 * Extends the DTM channel definition with an integer command number bound to the "commandNumber"
 * configuration XML field.
 */
using SOLRELIO.DTM;
using SOLRELIO.Configuration;

namespace SOLRELIO.HartDTM
{
	public class HartChannelDefinition : DTMChannelDefinition
	{
		#region Attributes : SOLRELIO.Configuration.ConfigXMLFieldAttribute
		[ConfigXMLField("commandNumber")]
		public int CommandNumber { get; set; }
		#endregion
	}
}
