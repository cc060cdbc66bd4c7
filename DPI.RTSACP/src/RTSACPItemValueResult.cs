/*
 * Adds to an item value, built from a command definition and an optional value, a settable
 * unsigned status code that defaults to zero.
 */
namespace SOLRELIO.RTSACP
{
	public class RTSACPItemValueResult:RTSACPItemValue
	{
		public RTSACPItemValueResult(): base() { }

		public RTSACPItemValueResult(RTSACPCommandDefinition tag): base(tag) { }
		
		public RTSACPItemValueResult(RTSACPCommandDefinition tag, object value, uint statusCode): base(tag, value)
		{
			StatusCode = statusCode;
		}

		public uint StatusCode { get; set; }
	}
}
