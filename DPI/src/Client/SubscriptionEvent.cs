/*
 * Read-response event arguments that also carry the device, set once at construction and read-only
 * afterwards.
 */
using SOLRELIO.Network;

namespace SOLRELIO.Client
{
	public class SubscriptionEvent : ResultValueItemsEventArgs
	{
		private IDevice _Device;

		public IDevice Device
		{
			get { return _Device; }
		}
		
		#region Constructor

		public SubscriptionEvent(ReadResponse response, IDevice device) : base (response)
		{
			_Device = device;
		}

		#endregion
	}
}
