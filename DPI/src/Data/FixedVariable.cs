/*
 * A Variable subtype that adds no behaviour; name and device go straight to the base.
 */
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
	public class FixedVariable : Variable
	{
		#region Constructors area
		public FixedVariable(string name, IDevice device) : base(name, device)
		{
			
		}
		#endregion
	}
}
