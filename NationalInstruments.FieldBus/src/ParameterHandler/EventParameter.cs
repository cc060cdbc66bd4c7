namespace NationalInstruments.FieldBus.ParameterHandler
{
	/// <summary>
	/// An event object; events are received through FBObject.WaitAlert, so it holds no
	/// elements.
	/// </summary>
	public class EventParameter : Parameter
	{
		/// <summary>
		/// Only this assembly can construct one; its type is always ODT_EVENT.
		/// </summary>
		internal EventParameter()
		{
			type = ParameterType.ODT_EVENT;
		}
	}
}
