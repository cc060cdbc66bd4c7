using SOLRELIO.Network;

namespace SOLRELIO.Data
{
	/// <summary>
	/// A Class for unit Variable inherites as ENUMVariable
	/// </summary>
	public class UnitVariable : EnumVariable
	{
		#region Constructors area
		/// <summary>
		/// Initializes like EnumVariable, also loading the enumeration named by Definition.Enum.
		/// </summary>
		public UnitVariable(string name, IDevice device) : base(name, device)
		{
		}
		#endregion
	}
}
