namespace NationalInstruments.FieldBus.ParameterHandler
{
	/// <summary>
	/// A program invocation object; it holds no elements.
	/// </summary>
	public class PIParameter : Parameter
	{
		/// <summary>
		/// Only this assembly can construct one; its type is always ODT_PI.
		/// </summary>
		internal PIParameter()
		{
			type = ParameterType.ODT_PI;
		}
	}
}
