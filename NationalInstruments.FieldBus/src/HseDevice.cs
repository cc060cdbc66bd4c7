using System;
using System.Text;

namespace NationalInstruments.FieldBus
{
	/// <summary>
	/// The HSE Device class supports identification of FF devices.
	/// </summary>
	public class HseDevice : Device 
	{
		/// <summary>
		/// The ip address of the device.
		/// </summary>
		internal uint ipAddress;

		/// <summary>
		/// The device index of the HSE device.
		/// </summary>
		internal ushort deviceIndex;

		/// <summary>
		/// The max device index of the HSE device.
		/// </summary>
		internal ushort maxDeviceIndex;

		/// <summary>
		/// The HSE repeat time of the HSE device.
		/// </summary>
		internal uint hseRepeatTime;

		/// <summary>
		/// The State of the HSE Device.
		/// </summary>
		internal byte state;

		/// <summary>
		/// The type of the HSE device.
		/// </summary>
		internal byte type;

		/// <summary>
		/// The Device redundancy State of the HSE Device.
		/// </summary>
		internal byte deviceRedundancyState;

		/// <summary>
		/// The duplicate detect state of the HSE Device.
		/// </summary>
		internal byte duplicateDetectionState;

		/// <summary>
		/// The Lan redundancy port of the HSE Device.
		/// </summary>
		internal ushort lanRedundancyPort;

		/// <summary>
		/// The annunciation version number of the HSE Device.
		/// </summary>
		internal uint annunciationVersionNumber;

		/// <summary>
		/// The hse device version number of the HSE Device.
		/// </summary>
		internal uint hseDeviceVersionNumber;
		
		/// <summary>
		/// The number of h1 ports of the HSE Device.
		/// </summary>
		internal uint numberOfH1Ports;

		/// <summary>
		/// The h1 version list of the HSE Device.
		/// </summary>
		internal int[] h1VersionList;

		/// <summary>
		/// Gets the ip address of the HSE Device.
		/// </summary>
		/// <value>uint value.</value>
		public uint IPAddress
		{
			get
			{
				return this.ipAddress;
			}
		}
		/// <summary>
		/// Gets the device index of the HSE Device.
		/// </summary>
		/// <value>ushort value.</value>
		public ushort DeviceIndex
		{
			get
			{
				return this.deviceIndex;
			}
		}

		/// <summary>
		/// Gets the max device index of the HSE Device.
		/// </summary>
		/// <value>ushort.</value>
		public ushort MaxDeviceIndex
		{
			get
			{
				return this.maxDeviceIndex;
			}
		}

		/// <summary>
		/// Gets the HSE Repeat time of the HSE Device.
		/// </summary>
		/// <value>uint value.</value>
		public uint HseRepeatTime
		{
			get
			{
				return this.hseRepeatTime;
			}
		}

		/// <summary>
		/// Gets the state of the HSE Device.
		/// </summary>
		/// <value>byte value.</value>
		public byte State
		{
			get
			{
				return this.state;
			}
		}
		/// <summary>
		/// Gets the type of the HSE Device.
		/// </summary>
		/// <value>byte value.</value>
		public byte Type
		{
			get
			{
				return this.type;
			}
		}

		/// <summary>
		/// Gets the device Redundancy state of the HSE Device.
		/// </summary>
		/// <value>byte value.</value>
		public byte DeviceRedundancyState
		{
			get
			{
				return this.deviceRedundancyState;
			}
		}

		/// <summary>
		/// Gets the Duplicate detection State of the HSE Device.
		/// </summary>
		/// <value>byte value.</value>
		public byte DuplicateDetectionState
		{
			get
			{
				return this.duplicateDetectionState;
			}
		}

		/// <summary>
		/// Gets the Lan Redundancy port of the HSE Device.
		/// </summary>
		/// <value>ushort value.</value>
		public ushort LanRedundancyPort
		{
			get
			{
				return this.lanRedundancyPort;
			}
		}

		/// <summary>
		/// Gets the annunciation version number of the HSE Device.
		/// </summary>
		/// <value>uint value.</value>
		public uint AnnunciationVersionNumber
		{
			get
			{
				return this.annunciationVersionNumber;
			}
		}

		/// <summary>
		/// Gets the HSE device version number of the HSE Device.
		/// </summary>
		/// <value>uint value.</value>
		public uint HseDeviceVersionNumber
		{
			get
			{
				return this.hseDeviceVersionNumber;
			}
		}

		/// <summary>
		/// Gets the number of h1 ports of the HSE Device.
		/// </summary>
		/// <value>uint value.</value>
		public uint NumberOfH1Ports
		{
			get
			{
				return this.numberOfH1Ports;
			}
		}
		/// <summary>
		/// Gets the h1 version list of the HSE Device.
		/// </summary>
		/// <value>An array of ints.</value>
		public int[] H1VersionList
		{
			get
			{
				// Returns a copy so callers cannot alter the stored list through the array they
				// get; each read allocates a new array of the same length.
				return (int[])h1VersionList.Clone();
			}
		}
		/// <summary>
		/// Returns the textual display for the Hse Device.
		/// </summary>
		/// <returns>The properties of the device as text.</returns>
		public override string ToString()
		{
			// Emits one "Name=value" pair per line, each preceded by "\n", so the header stays on
			// the first line and the text ends with a single trailing newline; byte and numeric
			// fields print as plain decimal numbers.
			StringBuilder property=new StringBuilder();
			property.Append("HSE Device Property");
			property.Append("\nID=");
			// The id and tag fields belong to the Device base class and are printed ahead of the
			// HSE-specific fields.
			property.Append(id);
			property.Append("\nTag=");
			property.Append(tag);
			property.Append("\nIPAddress=");
			// The address is appended as a single unsigned decimal number, not in dotted form.
			property.Append(ipAddress);
			property.Append("\nDeviceIndex=");
			property.Append(deviceIndex);
			property.Append("\nMaxDeviceIndex=");
			property.Append(maxDeviceIndex);
			property.Append("\nHSERepeatTime=");
			property.Append(hseRepeatTime);
			property.Append("\nState=");
			property.Append(state);
			property.Append("\nType=");
			property.Append(type);
			property.Append("\nDeviceRedundancyState=");
			property.Append(deviceRedundancyState);
			property.Append("\nDuplicateDetectionState=");
			property.Append(duplicateDetectionState);
			property.Append("\nLanRedundancyPort=");
			property.Append(lanRedundancyPort);
			property.Append("\nAnnunciationVersionNumber=");
			property.Append(annunciationVersionNumber);
			property.Append("\nHSEDeviceVersionNumber=");
			property.Append(hseDeviceVersionNumber);
			property.Append("\nNumberOfH1Ports=");
			property.Append(numberOfH1Ports);
			// Loops on numberOfH1Ports rather than the array length, so the count must never
			// exceed h1VersionList.Length or the indexing throws IndexOutOfRangeException; a count
			// of zero prints no entries.
			for (int i=0;i<numberOfH1Ports;i++)
			{
				property.Append("\nH1VersionList[");
				property.Append(i);
				property.Append("]=");
				property.Append(h1VersionList[i]);
			}
			property.Append("\n");
			return property.ToString();
		}

		/// <summary>
		/// Internal so only code in this assembly creates instances and fills the internal fields
		/// directly; h1VersionList stays null until set, and H1VersionList or ToString with a
		/// nonzero port count fail before then.
		/// </summary>
		internal HseDevice()
		{
		}
	}
}
