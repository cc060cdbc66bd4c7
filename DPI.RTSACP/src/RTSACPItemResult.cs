/*
 * Pairs an item built from a command definition with a settable unsigned status code that defaults
 * to zero.
 */
namespace SOLRELIO.RTSACP
{
	public class RTSACPItemResult : RTSACPItem
	{
		public RTSACPItemResult()
			: base()
		{
		}

		public RTSACPItemResult(RTSACPCommandDefinition tag)
			: base(tag)
		{
		}

		public RTSACPItemResult(RTSACPCommandDefinition tag, uint statusCode)
			: base(tag)
		{
			StatusCode = statusCode;
		}

		public uint StatusCode { get; set; }
	}
}
