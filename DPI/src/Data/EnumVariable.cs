/*
 * Adds an enumeration lookup to the common variable setup when the variable's definition names an
 * enumeration.
 */
using SOLRELIO.Common;
using SOLRELIO.Network;
using System;

namespace SOLRELIO.Data
{
	public class EnumVariable : Variable
	{
		#region Constructors area
		public EnumVariable(string name, IDevice device) : base(name, device)
		{
		}
		#endregion

		#region Public Functions Area
		public override void Initialize()
		{
			// This must run first because it loads Definition, which the next line reads.
			base.Initialize();
			if (string.IsNullOrEmpty(this.Definition.Enum) == false)
			{
				this.Enumeration = this.Device.GetEnumeration(Definition.Enum);
			}
		}
		#endregion
	}
}
