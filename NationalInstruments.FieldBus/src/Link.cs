using System;
using System.Text;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.Wrapper;
using System.Collections;

namespace NationalInstruments.FieldBus
{
	/// <summary>
	/// This classes represents a link and some additional information about
	/// a particular link.
	/// </summary>
	/// <remarks>
	/// Note that this class cannot be instantiated within the
	/// NationalInstruments.FieldBus namespace<sup>[1]</sup>. You can obtain a
	/// <see cref="T:NationalInstruments.FieldBus.Link"/> object through the <see cref="P:NationalInstruments.FieldBus.Fieldbus.Links"/>
	/// property described as part of the parent object <see cref="T:NationalInstruments.FieldBus.Fieldbus"/>.
	/// <para><SUP>[1]</SUP>You cannot create new a <see cref="T:NationalInstruments.FieldBus.Fieldbus"/> object unless you are a child of 
	/// <see cref="T:NationalInstruments.FieldBus.Fieldbus"/>.</para>
	/// </remarks>
	public class Link : FBObject
	{
		// Tag
		internal string tag = "";
		// Id
		internal string id = "";
		// Type
		internal LinkType type = LinkType.LINK_BUS;
		/// <summary>
		/// This list holds both Device and HseDevice objects, and the sweep in Update reads each
		/// entry as a Device.
		/// </summary>
		private ArrayList devices = new ArrayList();
		/// <summary>
		/// This is the revision returned by the last successful device-list call. It is zero until
		/// the first one succeeds.
		/// </summary>
		private ushort myRevision;

		internal Link()
		{
		}

		#region Properties
		/// <summary>
		/// The tag name of the link.
		/// </summary>
		public string Tag
		{
			get
			{
				return this.tag;
			}
		}

		/// <summary>
		/// A string identifying the physical network.
		/// </summary>
		public string Id
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// The <see cref="T:NationalInstruments.FieldBus.LinkType"/> of the Fieldbus Link used to
		/// open the <see cref="T:NationalInstruments.FieldBus.Link"/>.
		/// </summary>
		public LinkType Type
		{
			get
			{
				return this.type;
			}
		}

		/// <summary>
		/// Every <see cref="T:NationalInstruments.FieldBus.Device"/> on the Fieldbus.
		/// </summary>
		public ArrayList Devices
		{
			get
			{
				return this.devices;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// This method is used internally.  It is called to close all the subparts of this object.
		/// </summary>
		internal override void CloseChildren()
		{
			// Each device is closed before the list is cleared, since after Clear none could be
			// reached to close.
			foreach (Device device in devices)
			{
				device.Close();
			}
			this.devices.Clear();
		}

		/// <summary>
		/// Calling this method will update the device list without using the cached revision number.
		/// </summary>
		/// <remarks>
		/// For more usage information on this method, see the Update metohd of the Fieldbus class.
		/// </remarks>
		public override void Update()
		{
			this.Update(false);
		}

		/// <summary>
		/// Calling this method will update the device list that you have.
		/// With the ref revision number.  The method will determine if the information is still
		/// valid.  If there are any changes, it will update the list.  Otherwise no
		/// changes will be made.
		/// </summary>
		/// <remarks>
		/// For more usage information on this method, see the Update method of the Fieldbus class.
		/// </remarks>
		public void Update(bool requestNew)
		{
			// Zero is passed unless requestNew is true, so Update() and Open always request the
			// list without the cached revision.
			ushort revision = 0;
			if (requestNew)
			{
				revision = this.myRevision;
			}
			nifDeviceInfo_t[] devicesInfo;

			// revision is passed by ref, and the driver writes back the revision of the list it
			// returned.
			ExceptionHandler.ErrorCode status = (ExceptionHandler.ErrorCode)nifb.nifGetDeviceList(this.ud, out devicesInfo, ref revision);
			switch(status)
			{
				case ExceptionHandler.ErrorCode.E_OK:
					break;
				case ExceptionHandler.ErrorCode.E_SERVER_CONNECTION_LOST:
					throw (new ExceptionHandler.FBServerConnectionLostException());
				case ExceptionHandler.ErrorCode.E_COMM_ERROR:
					throw (new ExceptionHandler.FBCommunicationErrorException());
				case ExceptionHandler.ErrorCode.E_INVALID_DESCRIPTOR:
					throw (new ExceptionHandler.FBInvalidDescriptorException());
				case ExceptionHandler.ErrorCode.E_OBSOLETE_DESC:
					throw (new ExceptionHandler.FBObsoleteDescriptorException());
				default:
					throw (new ExceptionHandler.FBUnknownException());
			}
			// Save the revision number so it is available for use
			// in the next call to Update(true).
			this.myRevision = revision;
			
			// Because any error throws before this point, a failed call leaves both the devices
			// and myRevision unchanged. From here on, every device is marked gone and matches are
			// marked alive again. The rest are closed and removed at the end.
			foreach(Device device in this.devices)
			{
				device.isAlive = false;
			}

			foreach (nifDeviceInfo_t device_item in devicesInfo)
			{
				bool isFound = false;

				foreach (Device device in this.devices)
				{
					// Devices are matched by trimmed id, not tag. An existing device keeps the
					// tag, flags and address it was created with, even if the driver now reports
					// different ones.
					if (device.Id == device_item.deviceID.TrimEnd(new char[0]))	 //existing
					{
						device.isAlive = true;
						isFound = true;
						break;
					}
				}
				
				if (!isFound)
				{
					// If either bit of the mask 0x30 is set, an HseDevice is created instead of a
					// plain Device. For example, flags 0x10 or 0x20 give an HseDevice, and flags
					// 0x40 gives a plain Device.
					if(((uint)device_item.flags & (uint)(0x00000030)) == 0)
					{
						Device device = new Device();
						
						device.tag = device_item.pdTag.TrimEnd(new char[0]);
						device.id = device_item.deviceID.TrimEnd(new char[0]);
						device.flags = device_item.flags;
						device.nodeAddress = device_item.nodeAddress;
						device.parent = this;

						this.devices.Add(device);
					}
					else
					{
						HseDevice hseDevice = new HseDevice();
						hseDevice.tag = device_item.pdTag.TrimEnd(new char[0]);
						hseDevice.id = device_item.deviceID.TrimEnd(new char[0]);
						hseDevice.flags = device_item.flags;
						hseDevice.nodeAddress = device_item.nodeAddress;
						// The five assignments above repeat those of the plain Device branch. Keep
						// the two branches in step when a shared field is added.
						hseDevice.ipAddress     =  device_item.HseDeviceInfo.IpAddress;
						hseDevice.deviceIndex   =  device_item.HseDeviceInfo.deviceIndex;
						hseDevice.annunciationVersionNumber =  device_item.HseDeviceInfo.annunciationVersionNumber;
						hseDevice.deviceRedundancyState =  device_item.HseDeviceInfo.deviceRedundancyState;
						hseDevice.duplicateDetectionState = device_item.HseDeviceInfo.duplicateDetectionState;
						hseDevice.hseDeviceVersionNumber = device_item.HseDeviceInfo.hseDeviceVersionNumber;
						hseDevice.hseRepeatTime = device_item.HseDeviceInfo.hseRepeatTime;
						hseDevice.lanRedundancyPort =  device_item.HseDeviceInfo.lanRedundancyPort;
						hseDevice.maxDeviceIndex =  device_item.HseDeviceInfo.maxDeviceIndex;
						hseDevice.numberOfH1Ports =  device_item.HseDeviceInfo.numH1Ports;
						hseDevice.state =  device_item.HseDeviceInfo.state;
						hseDevice.type =  device_item.HseDeviceInfo.type;
						hseDevice.h1VersionList = device_item.HseDeviceInfo.h1VersionList;
						hseDevice.parent = this;
						this.devices.Add(hseDevice);
					}
				}
			}

			// The loop runs from the end so that RemoveAt only shifts entries already checked.
			// Each device is closed before it leaves the list.
			for (int i = this.devices.Count - 1; i >= 0; i--)
			{
				if(!(this.devices[i] as Device).isAlive)
				{
					(this.devices[i] as Device).Close();
					this.devices.RemoveAt(i);
				}
			}
		}

		/// <summary>
		/// This method is used internally.  It is called to open a link and update
		/// all information associated with this link.  In order for a <see cref="NationalInstruments.FieldBus.Link"/>
		/// to work, it must open the link and update its internal data structures.
		/// </summary>
		public override void Open()
		{
			// Once ud is nonzero, Open returns at once, so the lookups below refresh the device
			// list only on the first open.
			if((this.ud) != 0)
				return;
			// The link is opened by tag on the parent's descriptor, so the parent must be open
			// first. A failure status throws before Update runs.
			ExceptionHandler.ErrorCode status = (ExceptionHandler.ErrorCode)nifb.nifOpenLink(this.parent.ud, 0, this.tag, 0, out this.ud);
			switch(status)
			{
				case ExceptionHandler.ErrorCode.E_OK:
					break;
				case ExceptionHandler.ErrorCode.E_SERVER_CONNECTION_LOST:
					throw (new ExceptionHandler.FBServerConnectionLostException());
				case ExceptionHandler.ErrorCode.E_INVALID_DESCRIPTOR:
					throw (new ExceptionHandler.FBInvalidDescriptorException());
				case ExceptionHandler.ErrorCode.E_CONFIG_ERROR:
					throw (new ExceptionHandler.FBConfigErrorException());
				case ExceptionHandler.ErrorCode.E_RESOURCES:
					throw (new ExceptionHandler.FBResourceException());
				case ExceptionHandler.ErrorCode.E_OBSOLETE_DESC:
					throw (new ExceptionHandler.FBObsoleteDescriptorException());
				default:
					throw (new ExceptionHandler.FBUnknownException());
			}
			// Updates all information described above.
			this.Update();
		}

		#region ToString
		/// <summary>
		/// Puts the <see cref="T:NationalInstruments.FieldBus.Link"/> into a string format.
		/// </summary>
		/// <remarks>This method returns all properties of <see cref="T:NationalInstruments.FieldBus.Link"/> as a string.
		/// </remarks>
		/// <returns>
		/// A string containing all the properties of the <see cref="T:NationalInstruments.FieldBus.Link"/>
		/// </returns>
		public override String ToString()
		{
			StringBuilder strBuilder = new StringBuilder();
			strBuilder.Append("Link Property: ");
			strBuilder.Append("\nID=");
			strBuilder.Append(this.id);
			strBuilder.Append("\nTag=");
			strBuilder.Append(this.tag);
			strBuilder.Append("\nType=");
			strBuilder.Append(this.type);
			strBuilder.Append("\n");
			return strBuilder.ToString();
		}
		#endregion

		/// <summary>
		/// Gets the <see cref="P:NationalInstruments.FieldBus.Device"/> specified by an id.
		/// </summary>
		/// <remarks>You must call <see cref="M:NationalInstruments.FieldBus.Link.Update"/> before calling <see cref="M:NationalInstruments.FieldBus.Link.GetDeviceById(System.String)"/></remarks>
		/// <param name="id">The id of the device being searched for.
		/// </param>
		/// <returns>The <see cref="P:NationalInstruments.FieldBus.Device"/> represented by the id.</returns>
		public Device GetDeviceById(string id)
		{
			// A null id throws before Open, so no driver call is made.
			if (id == null)
			{
				throw new ArgumentNullException();
			}
			// Make sure the result of the last UpdateStatus() is still valid.
			Open();

			// Step through each of the members until we find one that matches
			// the identifier string that the user passed in.  If we find a match
			// then return a reference to that object.
			foreach (Device item in devices)
			{
				// Only the caller's trailing white space is trimmed. The comparison is ordinal and
				// case-sensitive.
				if(id.TrimEnd(new char[0]) == item.Id)
				{
					return item;
				}
			}
			// If the code is reached here, then there was no match.
			throw (new ExceptionHandler.FBNotFoundException());
		}

		/// <summary>
		/// Gets the <see cref="P:NationalInstruments.FieldBus.Device"/> represented by the tagName.
		/// </summary>
		/// <param name="tag">The tag of the device you are looking for.
		/// </param>
		/// <returns>The <see cref="P:NationalInstruments.FieldBus.Device"/> represented by the tag.</returns>
		public Device GetDeviceByTag(string tag)
		{
			if (tag == null)
			{
				throw new ArgumentNullException();
			}
			// Make sure the result of the last UpdateStatus() is still valid.
			Open();
			// Step through each of the members until we find one that matches
			// the identifier string that the user passed in.  If we find a match
			// then return a reference to that object.
			foreach (Device item in devices)
			{
				// Devices are merged by id, so several may share a tag. The first one in list
				// order is returned.
				if(tag.TrimEnd(new char[0]) == item.Tag)
				{
					return item;
				}
			}
			// If the code is reached here, then there was no match.
			throw (new ExceptionHandler.FBNotFoundException());
		}

		#endregion
	}
}
