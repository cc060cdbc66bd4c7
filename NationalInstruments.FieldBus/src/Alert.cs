namespace NationalInstruments.FieldBus
{
	// Summary:
	//     Describes a FOUNDATION Fieldbus alert and provides access to its properties. 
	public class Alert 
	{
		// Summary:
		//     Gets the type of the alert.
		//
		// Returns:
		//     One of the AlertType values.
		public AlertType Type 
		{
			get
			{
				return (NationalInstruments.FieldBus.AlertType)type; 
			}
		}

		/// <summary>
		/// Until set, this holds the zero value of AlertType.
		/// </summary>
		internal AlertType type;

		// Summary:
		//     Gets the tag of the alert’s device.
		//
		// Returns:
		//     The tag of the alert’s device.
		public string DeviceTag 
		{ 
			get
			{
				return deviceTag;
			} 
		}

		// Summary:
		//     Gets the tag of the alert’s block, or an empty string if the alert
		//     does not belong to a block.
		//
		// Returns:
		//     The tag of the alert’s block, or an empty string if the alert does
		//     not belong to a block.
		public string BlockTag 
		{ 
			get
			{
				return blockTag;
			} 
		}

		// Summary:
		//     Gets the alert’s name, or an empty string if the alert name does
		//     not have a known name mapping.
		//
		// Returns:
		//     The alert’s name, or an empty string if the alert name does not
		//     have a known name mapping.
		public string Name { 
			get
			{
				return name;
			} 
		}
		
		// Summary:
		//     Gets the alert’s key data byte.
		//
		// Returns:
		//     The alert’s key.
		public byte Key 
		{ 
			get
			{
				return key;
			} 
		}

		// Summary:
		//     Gets the standard sub-type field of the alert.
		//
		// Returns:
		//     The standard sub-type field of the alert.
		public byte StandardType 
		{ 
			get
			{
				return standardType;
			} 
		}

		// Summary:
		//     Gets the manufacturer type field of the alert.
		//
		// Returns:
		//     The manufacturer type field of the alert.
		public byte ManufactoryType 
		{ 
			get
			{
				return manufactoryType;
			} 
		}

		// Summary:
		//     Gets the message type field of the alert.
		//
		// Returns:
		//     The message type field of the alert.
		public byte MessageType 
		{ 
			get
			{
				return messageType;
			} 
		}

		// Summary:
		//     Gets the priority field of the alert.
		//
		// Returns:
		//     The priority field of the alert.
		public byte Priority 
		{ 
			get
			{
				return priority;
			} 
		}

		// Summary:
		//     Gets the timestamp field of the alert.
		//
		// Returns:
		//     The timestamp field of the alert.
		public FBTime Timestamp { 
			get
			{
				return timestamp;
			} 
		}

		// Summary:
		//     Gets the subcode field of the alert.
		//
		// Returns:
		//     The subcode field of the alert.
		public ushort SubCode 
		{ 
			get
			{
				return subCode;
			} 
		}

		// Summary:
		//     Gets the unit type of the alert.
		//
		// Returns:
		//     The unit type of the alert.
		public ushort UnitType 
		{ 
			get
			{
				return unitType;
			} 
		}

		// Summary:
		//     Gets the data field of the alert.
		//
		// Returns:
		//     The data field of the alert.
		public object Data { 
			get
			{
				return data;
			} 
		}

		/// <summary>
		/// Numeric fields stay zero until filled, so an unset field reads the same as a real zero.
		/// </summary>
		internal byte key;
		internal byte standardType;
		internal byte manufactoryType;
		internal byte messageType;
		internal byte priority;
		internal ushort subCode;
		internal ushort unitType;
		
		/// <summary>
		/// Tags and name start as empty strings, so an alert whose tags or name are never filled
		/// reads as empty rather than null, as the property summaries describe.
		/// </summary>
		internal string deviceTag = "";
		internal string blockTag = "";
		internal string name = "";
		/// <summary>
		/// Timestamp starts as a new FBTime instead of being left unset.
		/// </summary>
		internal FBTime timestamp = new FBTime();
		/// <summary>
		/// Data has no default, so Data returns null until it is filled.
		/// </summary>
		internal object data;

		/// <summary>
		/// The constructor is internal, so only this assembly creates alerts; it fills the internal
		/// fields after construction, and callers see only read-only properties.
		/// </summary>
		internal Alert()
		{
		}
	}
}
