using System;
using System.Collections;
using System.Runtime.InteropServices;
using NationalInstruments.FieldBus.Wrapper;
using NationalInstruments.FieldBus.ExceptionHandler;
using NationalInstruments.FieldBus.ParameterHandler; 

namespace NationalInstruments.FieldBus
{
	/// <summary>
	/// Fieldbus Device Management Information Base (MIB) object.
	/// This object is not directly created by the user, rather it is
	/// found within the <SeeAlso cref="NationalInstruments.FieldBus.Device">Device</SeeAlso>
	/// class. Use <SeeAlso cref="NationalInstruments.FieldBus.Device.GetMib">
	/// GetMib</SeeAlso> to obtain this class.  The <B>Read</B> functions are useful for
	/// troubleshooting a bad Fieldbus connection as well as just verifying network topology.
	/// </summary>
	public class Mib : FBObject, IParameter
	{
		/// <summary>
		/// Opens an instance of the Mib class.
		/// </summary>
		public override void Open()
		{
			// A nonzero ud means the MIB VFD is already open, so repeated calls cost nothing. The
			// by-name and by-index reads rely on this and call Open every time.
			if(ud != 0)
				return;
			// Opens the VFD named "MIB" under the parent's descriptor, so the parent must already
			// hold a valid ud. On success the handle is written straight into this.ud.
			switch((ErrorCode)nifb.nifOpenVfd(parent.ud, "MIB", out this.ud))
			{
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_COMM_ERROR:
					throw new FBCommunicationErrorException();
				case ErrorCode.E_OBSOLETE_DESC:
					throw new FBObsoleteDescriptorException();
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_BAD_DEVICE_DATA:
					throw new FBBadDeviceDataException();
					
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException();
				default:
					throw new FBUnknownException();
			}
		}

		/// <summary>
		/// Updates the state of the Mib class.
		/// </summary>
		public override void Update()
		{
		}

		/// <summary>
		/// Cache of parameters read through this MIB, searched by name and emptied in
		/// CloseChildren.
		/// </summary>
		private ArrayList parameters = new ArrayList();

		/// <summary>
		/// Returns a Parameter class instance based on a parameter's name.
		/// This function throws an exception if no parameter by
		/// that name exists.
		/// </summary>
		/// <param name="name">The name of the parameter to find.  (Such as, for example,
		/// "LOCAL_ADDRESS")</param>
		/// <returns>An instance of the Parameter class.</returns>
		public Parameter ReadParameterByName(string name)
		{
			if(name == null)
			{
				throw new ArgumentNullException();
			}

			// Ensure ud is set
			this.Open();

			// Return a cached instance on an exact, case-sensitive name match. The cache stores
			// the trimmed name, so a name with trailing spaces misses here and queries the driver
			// again.
			foreach(Parameter p in parameters)
				if(p.Name == name)
				{
					return p;
				}
			nifObjTypeList_t objTypeList_t;
			short bufferLength;

			// The object size becomes Parameter.size; the type lookup follows, and both must
			// succeed before any Parameter is built.
			switch((ErrorCode)nifb.nifGetObjectSize(ud, name, out bufferLength))
			{
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				case ErrorCode.E_OBSOLETE_DESC:
					throw new FBObsoleteDescriptorException();
				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
					throw new FBSymbolFileNotFoundException();
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException();
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException();
				default:
					throw new FBUnknownException();
			}
			
			switch((ErrorCode)nifb.nifGetObjectType(ud, name, out objTypeList_t))
			{
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_TIMEOUT:
					throw new FBTimeoutException();
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException();
				default:
					throw new FBUnknownException();
			}

			// CreateInstance returns null for an object type it cannot map, which is reported as
			// not found.
			Parameter parameter = Parameter.CreateInstance(objTypeList_t, this);
			if(parameter == null)
			{
				throw new FBNotFoundException();
			}
			
			// Set name, size and parent before SetElementName and Read, which run on the new
			// instance after these fields are filled in.
			parameter.name = name.TrimEnd();
			parameter.size = bufferLength;
			parameter.parent = this;
			parameter.SetElementName();
			parameter.Read();
			parameters.Add(parameter);
			return parameter;
		}


		/// <summary>
		/// Returns a Parameter class instance based on a parameter's index.  This function
		/// throws an exception if the index is out of range and not enough
		/// data is present within the device.
		/// </summary>
		/// <param name="index">The index of the parameter to find.</param>
		/// <returns>An instance of the Parameter class.</returns>
		public Parameter ReadParameterByIndex(int index)
		{
			this.Open();
			
			ErrorCode error;
			string objName;
			nifObjTypeList_t objectTypeList_t;
			short total_buffer_size = 0;

			error = (ErrorCode)nifb.nifGetObjectName(this.ud, interMac.NIFB_ORDINAL(index), out objName);
			switch(error)
			{
				case ErrorCode.E_DEVICE_CHANGED:
					throw new FBDeviceChangedException();
				case ErrorCode.E_VFD_CHANGED:
					throw new FBVfdChangedException();
				case ErrorCode.E_COMM_ERROR:
					throw new FBCommunicationErrorException();
				case ErrorCode.E_OBSOLETE_BLOCK:
					throw new FBObsoleteBlockException();
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_NOT_FOUND:
				// E_NOT_FOUND is let through with E_OK, so a missing name does not stop the
				// lookup; the ordinal is used as the name instead.
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_APPLICATION_UNREACHABLE:
					throw new FBUnknownException();
				case ErrorCode.E_SYMBOL_FILE_NOT_FOUND:
					throw new FBSymbolFileNotFoundException();
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException();
				default:
					throw new FBUnknownException();
			}

			// When nifGetObjectName found no name, the ordinal string itself becomes the object
			// name; the type lookup and the cached Parameter.Name both use
			// it.
			if(error == ErrorCode.E_NOT_FOUND)
				objName = interMac.NIFB_ORDINAL(index);
			
			switch((ErrorCode)nifb.nifGetObjectType(this.ud, objName, out objectTypeList_t))
			{
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				case ErrorCode.E_BAD_ARGUMENT:
					throw new FBBadArgumentException();
				case ErrorCode.E_MULTIPLE:
					throw new FBMultipleException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				case ErrorCode.E_SERVER_CONNECTION_LOST:
					throw new FBServerConnectionLostException();
				case ErrorCode.E_TIMEOUT:
					throw new FBTimeoutException();
				case ErrorCode.E_OTHER:
					throw new FBNotFoundException();
				default:
					throw new FBUnknownException();
			}

			Parameter parameter = Parameter.CreateInstance(objectTypeList_t, this);
			if(parameter == null)
			{
				throw new FBNotFoundException();
			}
			
			parameter.name = objName.TrimEnd();
			// Size is the sum of element sizes here, while ReadParameterByName asks the driver for
			// it. Each objSize is cast to short, so a sum past 32767 wraps negative.
			foreach(nifObjElem_t obj in objectTypeList_t.allElems)
			{
				total_buffer_size += (short)obj.objSize;
			}
			parameter.size = total_buffer_size;
			parameter.parent = this;
			parameter.SetElementName();
			parameter.Read();
			// Unlike the by-name path, there is no cache check first, so each call by index reads
			// the device and adds another entry, even for the same index.
			parameters.Add(parameter);
			return parameter;
		}

		internal Mib()
		{}

		internal override void CloseChildren()
		{
			// Cached parameters are only dropped, not closed; the next read by name queries the
			// driver again.
			this.parameters.Clear();
		}
	}

	/// <summary>
	/// The class representing the session object.  This class is not directly created by
	/// the user, rather it is returned as a child class from the root object,
	/// <SeeAlso cref="NationalInstruments.FieldBus.System">System</SeeAlso>.  Therefore, to
	/// obtain the Session object, use 
	/// <SeeAlso cref="NationalInstruments.FieldBus.System.CreateSession">CreateSession</SeeAlso>.
	/// <br>
	/// The session handles (under the hood) the dynamic variables and the initialization
	/// and network management event notices posted to and from the OPC server when
	/// connecting to the FF software.
	/// </br>
	/// <br>Many of the methods associated with this class are synchronous; that is, the
	/// methods do not terminate until the call has been processed by the OPC server. In these
	/// cases when a call is unsuccessful an exception is thrown.</br>
	/// Descriptions of exceptions for synchronous calls can be found by navigating to
	/// <A href="../../fnexpanded.chm::/platform/statconv.htm">Code
	/// Conversion Values</A>.
	/// </summary>
	public class Session : FBObject
	{
		ArrayList links = new ArrayList();

		/// <summary>
		/// Default constructor for the session object.
		/// </summary>
		public Session()
		{}

		/// <summary>
		/// Read accessor for the links of the Session class.
		/// </summary>
		public ArrayList Links
		{
			// The live list is returned, so callers see changes made by Update and can also change
			// it themselves.
			get
			{
				return links;
			}
		}

		/// <summary>
		/// Performs the masked operation of updating the fieldbus interfaces
		/// parseable by this session object.
		/// </summary>
		public override void Update()
		{
			ErrorCode error;
			nifInterfaceInfoEx_t[] interfaceList_t;

			error = (ErrorCode)nifb.nifGetInterfaceListEx(ud, out interfaceList_t);
			switch(error)
			{
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_CONFIG_ERROR:
					throw new FBConfigErrorException();
				case ErrorCode.E_INVALID_DESCRIPTOR:
					throw new FBInvalidDescriptorException();
				case ErrorCode.E_NOT_FOUND:
					throw new FBNotFoundException();
				default:
					throw new FBUnknownException();
			}

			// Mark every known link dead first; only those matched in the interface list below are
			// revived, so a link survives an update only if the server still reports it.
			foreach(Link l in links)
			{
				l.isAlive = false;
			}
			bool found;
			foreach(nifInterfaceInfoEx_t info in interfaceList_t)
			{
				found = false;
				foreach(Link l in links)
				{
					// Match on the trimmed device ID, the same form stored in Link.id, so existing
					// links keep their identity across updates instead of being recreated.
					if(l.Id == info.deviceID.TrimEnd())
					{
						l.isAlive = true;
						found = true;
						break;
					}
				}
				if(!found)
				{
					Link l = new Link();
					l.id = info.deviceID.TrimEnd();
					l.tag = info.interfaceName.TrimEnd();
					l.type = (LinkType)info.type;
					l.parent = this;
					links.Add(l);
				}
			}

			// Walk backwards so RemoveAt(i) does not shift entries still to be visited; links not
			// reported by the server this time are closed and dropped.
			for(int i = links.Count - 1;i >= 0;i--)
			{
				if(!(links[i] as Link).isAlive) {(links[i] as Link).Close(); links.RemoveAt(i);}
			}
		}

		/// <summary>
		/// Opens an instance of the Session class.
		/// </summary>
		public override void Open()
		{
			// Open is idempotent on ud; the interface list is loaded only on the first successful
			// open, and later calls do not refresh it.
			if(this.ud != 0)
				return;
			switch((ErrorCode)nifb.nifOpenSession(null, out this.ud))
			{
				case ErrorCode.E_OK:
					break;
				case ErrorCode.E_SERVER_NOT_RESPONDING:
					throw new FBServerNotRespondingException();
				case ErrorCode.E_RESOURCES:
					throw new FBResourceException();
				default:
					throw new FBUnknownException();
			}
			// Fill the link list right after the session opens, so lookups by id or tag find links
			// without an explicit Update.
			this.Update();
		}

		/// <summary>
		/// Gets the device link associated with the token.
		/// </summary>
		/// <param name="id">The string token.</param>
		/// <returns>The device link associated with the token.</returns>
		public Link GetLinkById(string id)
		{
			if(id == null)
			{
				throw new ArgumentNullException();
			}

			// Opening on demand means a lookup on a fresh session runs an initial Update before
			// searching.
			this.Open();

			foreach(Link l in links)
			{
				// Only the argument is trimmed here; the stored Id was trimmed when the link was
				// created, so trailing spaces on either side still match.
				if(id.TrimEnd() == l.Id)
				{
					return l;
				}
			}

			throw new FBNotFoundException();
		}

		/// <summary>
		/// Gets the link info associated with the tag.
		/// </summary>
		/// <param name="tag">The string tag.</param>
		/// <returns>The device link info associated with the tag.</returns>
		public Link GetLinkByTag(string tag)
		{
			if(tag == null)
			{
				throw new ArgumentNullException();
			}

			this.Open();

			foreach(Link l in links)
			{
				if(tag.TrimEnd() == l.Tag)
				{
					return l;
				}
			}

			throw new FBNotFoundException();
		}

		/// <summary>
		/// Close each link before clearing the list, so no link is dropped while still open.
		/// </summary>
		internal override void CloseChildren()
		{
			foreach(Link l in links)
			{
				l.Close();
			}
			links.Clear();
		}
	}

}
