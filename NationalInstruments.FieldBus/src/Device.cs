using System;
using System.Text;
using System.Collections;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.Wrapper;

namespace NationalInstruments.FieldBus
{
	/// <summary>
	/// A class that supplies a node and some information.  This class
	/// will perform actions on your behalf when the corresponding function
	/// is called such as opening and closing the Node.
	/// </summary>
	/// <remarks>
	/// A <see cref="T:NationalInstruments.FieldBus.Device"/> cannot be instantiated, except within the
	/// NationalInstruments.Fieldbus namespace[1] through the <see cref="P:NationalInstruments.FieldBus.Link.Devices"></see> property.
	/// This object will perform actions on the network.  For example, closing the
	/// node (its tags, VFDs, Alerts, etc.) will disable Publish/Subscribe for all variables on the node.
	/// [1]Transducer blocks can access this class.
	/// </remarks>
	public class Device : FBObject
	{
		#region Fields

		/// <summary>
		/// id and tag are stored with trailing white space trimmed, and the lookups in this class
		/// and in Link compare against these trimmed values.
		/// </summary>
		internal string id = "";
		internal string tag = "";
		internal byte nodeAddress;
		internal uint flags;
		private Mib mib = new Mib();
		private ArrayList vfds = new ArrayList();

		#endregion

		/// <summary>
		/// Only code in this assembly can create a device. Link.Update fills the fields after
		/// construction and sets parent before the device is opened.
		/// </summary>
		internal Device()
		{
		}

		#region Properties

		/// <summary>
		/// The identifier for this Fieldbus device.
		/// </summary>
		public string Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// The tag name for this Fieldbus device.
		/// </summary>
		public string Tag
		{
			get
			{
				return this.tag;
			}
		}

		/// <summary>
		/// The Fieldbus device's address.
		/// </summary>
		public byte NodeAddress
		{
			get
			{
				return this.nodeAddress;
			}
		}

		/// <summary>
		/// A numeric flag that represents various information about
		/// the device and the manner in which it communicates.
		/// </summary>
		public uint Flags
		{
			get
			{
				return this.flags;
			}
		}

		/// <summary>
		/// The <see cref="T:NationalInstruments.FieldBus.Mib"/> associated with the device.
		/// </summary>
		public Mib Mib
		{
			get
			{
				return this.mib;
			}
		}

		/// <summary>
		/// Each virtual field device on this device.
		/// Each element in the list is a <see cref="T:NationalInstruments.FieldBus.Vfd"/> type.
		/// </summary>
		public ArrayList Vfds
		{
			get
			{
				return this.vfds;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// This method is used internally.  It is called to close all the subparts of this object.
		/// This method closes all opened <see cref="T:NationalInstruments.FieldBus.Vfd"/>s and the <see cref="T:NationalInstruments.FieldBus.Device"/>'s <see cref="T:NationalInstruments.FieldBus.Mib"/>.
		/// </summary>
		internal override void CloseChildren()
		{
			// Each VFD is closed before the list is emptied, because after Clear there is no
			// reference left to close it with. The Mib is closed last.
			foreach(Vfd vfd in this.vfds)
			{
				vfd.Close();
			}
			vfds.Clear();
			mib.Close();
		}

		/// <summary>
		/// The Update method is called by NationalInstruments.FieldBus.Link.Update().  This method gets the status
		/// of this object from the API.
		/// </summary>
		/// <remarks>
		/// If you need this particular device to be updated, call
		/// NationalInstruments.FieldBus.Link.Update followed by  NationalInstruments.FieldBus.Device.Update.
		/// </remarks>
		public override void Update()
		{
			// Returns a list of this device's VFD.
			ExceptionHandler.ErrorCode status = (ExceptionHandler.ErrorCode)nifb.nifGetVFDList(this.ud, out nifVFDInfo_t[] vfdInfo);
			// Any status other than E_OK throws before the VFDs are marked, so a failed call
			// leaves the list exactly as it was.
			switch(status)
			{
				case ExceptionHandler.ErrorCode.E_OK:
					break;
				case ExceptionHandler.ErrorCode.E_COMM_ERROR:
					throw (new ExceptionHandler.FBCommunicationErrorException());
				case ExceptionHandler.ErrorCode.E_SERVER_CONNECTION_LOST:
					throw (new ExceptionHandler.FBServerConnectionLostException());
				case ExceptionHandler.ErrorCode.E_BAD_DEVICE_DATA:
					throw (new ExceptionHandler.FBBadDeviceDataException());
				case ExceptionHandler.ErrorCode.E_INVALID_DESCRIPTOR:
					throw (new ExceptionHandler.FBInvalidDescriptorException());
				case ExceptionHandler.ErrorCode.E_SM_NOT_OPERATIONAL:
					throw (new ExceptionHandler.FBSmNotOperationalException());
				case ExceptionHandler.ErrorCode.E_OBSOLETE_DESC:
					throw (new ExceptionHandler.FBObsoleteDescriptorException());
				default:
					throw (new ExceptionHandler.FBUnknownException());
			}
			
			// Every known VFD is marked gone here. The loop below marks the ones the driver still
			// reports, and the sweep at the end removes the rest.
			foreach(Vfd vfd in this.vfds)
			{
				vfd.isAlive = false;
			}
			
			// This loops through the VFD array that was returned when the API
			// was called.  Then for each VFD it will see if the VFD already
			// exists.
			foreach (nifVFDInfo_t vfd_item in vfdInfo)
			{
				bool isFound = false;
				// Matching is by trimmed tag only. A VFD already in the list keeps the counts,
				// model and vendor read when it was first added, and they are not refreshed here.
				// If the driver returns one tag twice, the second entry matches the VFD just
				// added, so each tag appears once.
				foreach (Vfd vfd in this.vfds)
				{
					if (vfd.Tag == vfd_item.vfdTag.TrimEnd(new char[0]))	 //existing
					{
						vfd.isAlive = true;
						isFound = true;
						break;
					}
				}
				if (!isFound) //add new parsed vfd to device tree
				{
					Vfd vfd = new Vfd();
					vfd.model = vfd_item.model;
					vfd.numberOfActionObjects = vfd_item.numActionObjects;
					vfd.numberOfAlertObjects = vfd_item.numAlertObjects;
					vfd.numberOfDomainObjects = vfd_item.numDomainObjects;
					vfd.numberOfFunctionBlocks = vfd_item.numFunctionBlocks;
					vfd.numberOfLinkObjects = vfd_item.numLinkObjects;
					vfd.numberOfTotalObjects = vfd_item.totalObjects;
					vfd.numberOfTransducerBlocks = vfd_item.numTransducerBlocks;
					vfd.numberOfTrendObjects = vfd_item.numTrendObjects;
					vfd.odVersion = vfd_item.ODVersion;
					vfd.revision = vfd_item.revision.TrimEnd(new char[0]);
					vfd.tag = vfd_item.vfdTag.TrimEnd(new char[0]);
					vfd.vendor = vfd_item.vendor.TrimEnd(new char[0]);
					vfd.parent = this;
					vfds.Add(vfd);
				}
			}
			//scan through and eliminate VFDs that don't exist.
			for (int i = this.vfds.Count - 1; i >= 0; i--)
			{
				// The loop runs from the end so that RemoveAt only shifts entries already checked.
				// With five VFDs, removing index 2 moves indexes 3 and 4, which were visited
				// first. Each VFD is closed while the list still holds it.
				if (!(this.vfds[i] as Vfd).isAlive)
				{
					(this.vfds[i] as Vfd).Close();
					this.vfds.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// This method is used internally.  It is called to open a device and update
		/// all information associated with this node.  In order for a <see cref="NationalInstruments.FieldBus.Device"/>
		/// to work, it must open the device and update its internal data structures.
		/// </summary>
		public override void Open()
		{
			// Once ud is nonzero, Open returns at once. The lookups below call Open, but only the
			// first call refreshes the VFD list; later calls search the list from the last Update.
			if(this.ud != 0)
				return;
			// The parent link must already be open, since its descriptor is passed here. On any
			// failure status the switch throws, and neither the Mib nor the VFD list is touched.
			ExceptionHandler.ErrorCode status = (ExceptionHandler.ErrorCode)nifb.nifOpenPhysicalDevice(this.parent.ud , 1, this.id, out this.ud);
			switch(status)
			{
				case ExceptionHandler.ErrorCode.E_OK:
					break;
				case ExceptionHandler.ErrorCode.E_COMM_ERROR:
					throw (new ExceptionHandler.FBCommunicationErrorException());
				case ExceptionHandler.ErrorCode.E_SERVER_CONNECTION_LOST:
					throw (new ExceptionHandler.FBServerConnectionLostException());
				case ExceptionHandler.ErrorCode.E_INVALID_DESCRIPTOR:
					throw (new ExceptionHandler.FBInvalidDescriptorException());
				case ExceptionHandler.ErrorCode.E_RESOURCES:
					throw (new ExceptionHandler.FBResourceException());
				case ExceptionHandler.ErrorCode.E_MULTIPLE:
					throw (new ExceptionHandler.FBMultipleException());
				case ExceptionHandler.ErrorCode.E_OBSOLETE_DESC:
					throw (new ExceptionHandler.FBObsoleteDescriptorException());
				default:
					throw (new ExceptionHandler.FBUnknownException());
			}
			//Opens the device's MIB.
			this.mib.parent = this;
			// parent is assigned just above so the Mib is tied to this device before it opens.
			// Update runs after this because it needs the descriptor that the open call wrote into
			// ud.
			this.mib.Open();
			//Updates all information described above.
			this.Update();
		}

		/// <summary>
		/// This method is used internally.  It is called to get members from this <see cref="NationalInstruments.FieldBus.Device"/>.
		/// </summary>
		/// <param name="tag"></param>
		/// <returns></returns>
		public Vfd GetVfdByTag(string tag)
		{
			// A null tag throws before Open, so no driver call is made.
			if (tag == null)
			{
				throw new ArgumentNullException();
			}
			// Make sure the result of the last UpdateStatus() is still valid.
			Open();

			// Step through each of the members until we find one that matches
			// the identifier string that the user passed in.  If we find a match
			// then return a reference to that object.
			foreach (Vfd item in vfds)
			{
				// Only the caller's trailing white space is trimmed. The comparison is ordinal and
				// case-sensitive, so "FT-1  " finds "FT-1" but "ft-1" does not.
				if(tag.TrimEnd(new char[0]) == item.Tag)
				{
					return item;
				}
			}
			// If the code is reached here, then there was no match.
			throw (new ExceptionHandler.FBNotFoundException());
		}

		/// <summary>
		/// Gets the <see cref="P:NationalInstruments.FieldBus.Vfd"/> specified by an ordinalNumber.
		/// </summary>
		/// <remarks>You must call <see cref="M:NationalInstruments.FieldBus.Link.Update"/> before calling <see cref="M:NationalInstruments.FieldBus.Device.GetVfdByOrdinalNumber(System.Int32)"/></remarks>
		/// <param name="ordinalNumber">
		/// The ordinal number, represets the position in the <see cref="T:System.Collections.ArrayList">ArrayList</see> <see cref="P:NationalInstruments.FieldBus.Device.Vfds"/> of the object of interest.
		/// </param>
		/// <returns>The <see cref="P:NationalInstruments.FieldBus.Vfd"/> represented by the ordinal number</returns>
		public Vfd GetVfdByOrdinalNumber(int ordinalNumber)
		{
			//Make sure the result of the last UpdateStatus() is still valid.
			this.Open();
			// Valid positions are 0 to Count - 1. With three VFDs, 3 or -1 throws
			// FBNotFoundException rather than ArgumentOutOfRangeException. Update appends new VFDs
			// and removes gone ones, so a position can change between updates.
			if (!(ordinalNumber >= 0 && ordinalNumber < this.vfds.Count)) 
			{
				throw (new ExceptionHandler.FBNotFoundException());
			}
			else
			{
				return (this.vfds[ordinalNumber] as Vfd);
			}
		}

		#endregion

		#region ToString
		/// <summary>
		/// Puts the <see cref="T:NationalInstruments.FieldBus.Device"/> into a string format.
		/// </summary>
		/// <remarks>This method returns all properties of <see cref="T:NationalInstruments.FieldBus.Device"/> as a string.
		/// </remarks>
		/// <returns>
		/// A string containing all the properties of the <see cref="T:NationalInstruments.FieldBus.Device"/>
		/// </returns>
		public override String ToString()
		{
			// Only id, tag and node address are written. Flags, the Mib and the VFDs are left out.
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append("Device Property:");
			strBuilder.Append("\nID=");
			strBuilder.Append(this.id);
			strBuilder.Append("\nTag=");
			strBuilder.Append(this.tag);
			strBuilder.Append("\nnodeAddress=");
			strBuilder.Append(this.nodeAddress);
			strBuilder.Append("\n");
			return strBuilder.ToString();
		}
		#endregion
	}
}
