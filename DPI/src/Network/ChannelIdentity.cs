namespace SOLRELIO.Network
{
	/// <summary>
	/// Unique Identifier for a channel, based on the DataSource
	/// </summary>
	public class ChannelIdentity
	{
		#region declarations
		protected int _HashKey;
		protected string _UniqueKey;
		#endregion

		#region properties
		/// <summary>
		/// Read-only; only subclasses can assign _UniqueKey.
		/// </summary>
		public string UniqueKey
		{
			get { return _UniqueKey; }
		}
		#endregion
	}
}
