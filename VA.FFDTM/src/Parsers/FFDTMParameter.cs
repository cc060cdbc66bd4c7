/*
 * Reads and writes device settings in the FDT parameter XML held by the DtmParameter base: slave
 * address, PD tag, device ID, this node, this link, node ID and VFD selector. Each accessor walks
 * the element path from the document root through private helpers on every call. GetH1NmaVfdNode
 * finds the H1NmaVfd element under BusInformation and UserDefinedBus, GetNMAVFDNodes takes a named
 * child of it, and GetDlmeBasicInfoNode continues through DlmeBasic to DlmeBasicInfo. Nothing is
 * cached, so every call sees the document as it is now. Each missing element or bad value is
 * logged, getters fall back to -1, 0 or an empty string, and setters just return.
 */
using System;
using System.Xml.Linq;
using SOLRELIO.Common;
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which wraps the parameter to be passed for the configuration
	/// </summary>
	public class FFDTMParameter : DtmParameter
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFDTMParameter"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		/// <param name="fdtReleaseVersion">The FDT release version.</param>
		/// <param name="fdaDeviceConfiguration">The FDA device configuration.</param>
		public FFDTMParameter(string schemaPath, int fdtReleaseVersion, FDADeviceConfiguration fdaDeviceConfiguration)
			: base(schemaPath, fdtReleaseVersion, fdaDeviceConfiguration)
		{
		}

		#region SLAVE_ADDRESS
		/// <summary>
		/// Gets the slave address.
		/// </summary>
		/// <returns>Returns the Slave Address or -1 on Failure</returns>
		public Int32 GetSlaveAddress()
		{
			// -1 is the failure value both when the attribute is missing and when it will not
			// parse, so callers compare against -1 rather than checking a flag.
			Int32 slaveAddress = -1;
			// This base-class overload takes an element name, here SlaveAddress. The property
			// accessors below instead pass an XElement they found by walking the tree.
			string szSlaveAddress = GetAttribute("slaveAddress", "SlaveAddress");
			if (string.IsNullOrEmpty(szSlaveAddress))
			{
				Log.Error("FFDTMParameter::GetSlaveAddress: Failed to get slaveAddress attribute, address node is NULL");
				return slaveAddress;
			}
			// Int32.TryParse writes 0 into its out argument when it fails, so the failure branch
			// has to put -1 back. For example, "12a" would otherwise come back as 0, which looks
			// like a valid address.
			if(!Int32.TryParse(szSlaveAddress, out slaveAddress))
			{
				slaveAddress = -1;
				Log.Error("FFDTMParameter::GetSlaveAddress: Unable to Parse slaveAddress attribute");
			}

			return slaveAddress;
		}

		/// <summary>
		/// Sets the slave address.
		/// </summary>
		/// <param name="slaveAddress">The slave address.</param>
		/// <returns>Returns True on Success or False on Failure</returns>
		public Boolean SetSlaveAddress(Int32 slaveAddress)
		{
			// The integer is written as its decimal string, so 5 becomes "5", the same form
			// GetSlaveAddress parses back. Both return paths give the UpdateAttribute result; the
			// branch only adds the log entry.
			Boolean isSlaveAddressUpdated = UpdateAttribute("slaveAddress", slaveAddress.ToString(), "SlaveAddress");
			if (!isSlaveAddressUpdated)
			{
				Log.Error("FFDTMParameter::SetSlaveAddress: Failed to Update slaveAddress attribute");
				return isSlaveAddressUpdated;
			}

			return isSlaveAddressUpdated;
		}
		#endregion

		#region ADDRESS_ASSIGNMENT
		public String PDTag
		{
			get
			{
				// An empty string is the fallback for every failed step, so an empty result cannot
				// tell a missing element from an empty tag.
				String szPDTag = String.Empty;
				// The path is H1NmaVfd, then ffmanage:SMIB, then ffmanage:AddressAssignment, then
				// fftypes:PdTag. Each level is fetched again on every access, so changes made to
				// the document elsewhere show up at once.
				XElement smibNode = GetNMAVFDNodes("ffmanage:SMIB");
				if (smibNode == null)
				{
					Log.Error("FFDTMParameter:PDTag:Failed to get a PDTag Value, Unable to retrive the SMIB Node");
					return szPDTag;
				}
				XElement addressAssignment = GetElement("ffmanage:AddressAssignment", smibNode);
				if(addressAssignment == null)
				{
					Log.Error("FFDTMParameter:PDTag:Failed to get a PDTag Value, Unable to retrive the Addressing Assignment Node");
					return szPDTag;
				}
				XElement pdTagElement = GetElement("fftypes:PdTag", addressAssignment);
				if (pdTagElement == null)
				{
					Log.Error("FFDTMParameter:PDTag:Failed to get a PDTag Value, Unable to retrive the fftypes:PdTag Node");
					return szPDTag;
				}
				// The tag is held in the fdt:tag attribute of the PdTag element. Whatever
				// GetAttribute gives back is returned unchanged, and only the empty case adds a
				// log entry.
				szPDTag = GetAttribute("fdt:tag", pdTagElement);
				if (string.IsNullOrEmpty(szPDTag))
				{
					Log.Error("FFDTMParameter:PDTag:Failed to get a PDTag Value, Unable to retrive the tag attribute");
					return szPDTag;
				}
				return szPDTag;
			}
			set
			{
				// The setter walks the same path as the getter. If any element is absent, the new
				// value is dropped with only a log entry, because a property setter cannot return
				// a status. Callers that need confirmation should read PDTag back.
				XElement smibNode = GetNMAVFDNodes("ffmanage:SMIB");
				if (smibNode == null)
				{
					Log.Error("FFDTMParameter:PDTag:Failed to set a PDTag Value, Unable to retrive the SMIB Node");
					return;
				}
				XElement addressAssignment = GetElement("ffmanage:AddressAssignment", smibNode);
				if(addressAssignment == null)
				{
					Log.Error("FFDTMParameter:PDTag:Failed to set a PDTag Value, Unable to retrive the Addressing Assignment Node");
					return;
				}
				XElement pdTagElement = GetElement("fftypes:PdTag", addressAssignment);
				if (pdTagElement == null)
				{
					Log.Error("FFDTMParameter:PDTag:Failed to set a PDTag Value, Unable to retrive the fftypes:PdTag Node");
					return;
				}
				// This code only updates an existing PdTag element. It never creates the SMIB,
				// AddressAssignment or PdTag elements itself.
				if(!UpdateAttribute("fdt:tag", value, pdTagElement))
				{
					Log.Error("FFDTMParameter:PDTag:Failed to set a PDTag Value, Unable to retrive the fdt:tag Node");
					return;
				}
			}
		}

		/// <summary>
		/// Follows the same SMIB and AddressAssignment path as PDTag, but reads and writes the
		/// devID attribute of fftypes:DeviceId. The value stays a string and is never parsed.
		/// </summary>
		public String SMIBDeviceID
		{
			get
			{
				// As with PDTag, an empty string is returned for every failure, so it cannot be
				// told apart from an empty device ID.
				String szDeviceId = String.Empty;
				XElement smibNode = GetNMAVFDNodes("ffmanage:SMIB");
				if (smibNode == null)
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to get a DeviceID Value, Unable to retrive the ffmanage:SMIB Node");
					return szDeviceId;
				}
				XElement addressAssignment = GetElement("ffmanage:AddressAssignment", smibNode);
				if(addressAssignment == null)
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to get a DeviceID Value, Unable to retrive the ffmanage:AddressAssignment Node");
					return szDeviceId;
				}
				XElement deviceIdElement = GetElement("fftypes:DeviceId", addressAssignment);
				if (deviceIdElement == null)
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to get a DeviceID Value, Unable to retrive the fftypes:DeviceId Node");
					return szDeviceId;
				}
				// The getter and the setter must use the same attribute name, devID, or an ID that
				// was written would not be read back.
				szDeviceId = GetAttribute("devID", deviceIdElement);
				if (string.IsNullOrEmpty(szDeviceId))
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to get a DeviceID Value, Unable to retrive the devId attribute");
					return szDeviceId;
				}
				return szDeviceId;
			}
			set
			{
				XElement smibNode = GetNMAVFDNodes("ffmanage:SMIB");
				if (smibNode == null)
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to set a DeviceID Value, Unable to retrive the ffmanage:SMIB Node");
					return;
				}
				XElement addressAssignment = GetElement("ffmanage:AddressAssignment", smibNode);
				if(addressAssignment == null)
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to set a DeviceID Value, Unable to retrive the ffmanage:AddressAssignment Node");
					return;
				}
				XElement deviceIdElement = GetElement("fftypes:DeviceId", addressAssignment);
				if (deviceIdElement == null)
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to set a DeviceID Value, Unable to retrive the fftypes:DeviceId Node");
					return;
				}
				// The value is written as given with no format check, so any string the caller
				// passes ends up in devID.
				if(!UpdateAttribute("devID", value, deviceIdElement))
				{
					Log.Error("FFDTMParameter:smDeviceID:Failed to set a DeviceID Value, Unable to retrive the devID attribute");
					return;
				}
			}
		}
		#endregion

		#region NMA_DLME_BASIC_INFO_NODES
		/// <summary>
		/// Gets or sets this node.
		/// </summary>
		/// <value>
		/// This node.
		/// </value>
		public int ThisNode
		{
			get
			{
				// 0 is returned when NMIB, ThisNode or the attribute is missing, and also when
				// parsing fails, because int.TryParse leaves 0 in thisNode. A real node value of 0
				// therefore looks the same as a failure.
				int thisNode = 0;
				// GetDlmeBasicInfoNode walks H1NmaVfd, ffmanage:NMIB, ffmanage:DlmeBasic and
				// ffmanage:DlmeBasicInfo. ThisNode is a child element of DlmeBasicInfo, and the
				// number is held in its thisNode attribute.
				XElement dlmeBasicInfoNode = GetDlmeBasicInfoNode("ffmanage:NMIB");
				if (dlmeBasicInfoNode == null)
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to get a thisNode Value, Unable to retrive the ffmanage:NMIB Node");
					return thisNode;
				}
				XElement thisNodeElement = GetElement("ffmanage:ThisNode", dlmeBasicInfoNode);
				if (thisNodeElement == null)
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to get a thisNode Value, Unable to retrive the ffmanage:ThisNode Node");
					return thisNode;
				}
				string szThisNode = GetAttribute("thisNode", thisNodeElement);
				if (string.IsNullOrEmpty(szThisNode))
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to get a thisNode Value, Unable to retrive the thisNode attribute");
					return thisNode;
				}
				if (!int.TryParse(szThisNode, out thisNode))
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to get a thisNode Value, failed to parse the value of thisNode attribute");
					return thisNode;
				}
				return thisNode;
			}
			set
			{
				XElement dlmeBasicInfoNode = GetDlmeBasicInfoNode("ffmanage:NMIB");
				if (dlmeBasicInfoNode == null)
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to set a thisNode Value, Unable to retrive the ffmanage:NMIB Node");
					return;
				}
				XElement thisNodeElement = GetElement("ffmanage:ThisNode", dlmeBasicInfoNode);
				if (thisNodeElement == null)
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to set a thisNode Value, Unable to retrive the ffmanage:ThisNode Node");
					return;
				}
				// Writes the decimal string, so 16 becomes "16". A failure at any step is only
				// logged and the old value stays.
				if (!UpdateAttribute("thisNode", value.ToString(), thisNodeElement))
				{
					Log.Error("FFDTMParameter:ThisNode:Failed to set a thisNode Value, Unable to retrive the thisNode attribute");
					return;
				}
			}
		}

		/// <summary>
		/// Gets or sets this link.
		/// </summary>
		/// <value>
		/// This link.
		/// </value>
		public int ThisLink
		{
			get
			{
				// Same steps as ThisNode, but uses the ffmanage:ThisLink element and its thisLink
				// attribute. A parse failure again leaves the 0 from int.TryParse.
				int thisLink = 0;
				XElement dlmeBasicInfoNode = GetDlmeBasicInfoNode("ffmanage:NMIB");
				if (dlmeBasicInfoNode == null)
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to get a thisLink Value, Unable to retrive the ffmanage:NMIB Node");
					return thisLink;
				}
				XElement thisLinkElement = GetElement("ffmanage:ThisLink", dlmeBasicInfoNode);
				if (thisLinkElement == null)
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to get a thisLink Value, Unable to retrive the ffmanage:ThisLink Node");
					return thisLink;
				}
				string szThisLink = GetAttribute("thisLink", thisLinkElement);
				if (string.IsNullOrEmpty(szThisLink))
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to get a thisLink Value, Unable to retrive the thisLink attribute");
					return thisLink;
				}
				if (!int.TryParse(szThisLink, out thisLink))
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to get a thisLink Value, failed to parse the value of thisLink attribute");
					return thisLink;
				}
				return thisLink;
			}
			set
			{
				XElement dlmeBasicInfoNode = GetDlmeBasicInfoNode("ffmanage:NMIB");
				if (dlmeBasicInfoNode == null)
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to set a thisLink Value, Unable to retrive the ffmanage:NMIB Node");
					return;
				}
				XElement thisLinkElement = GetElement("ffmanage:ThisLink", dlmeBasicInfoNode);
				if (thisLinkElement == null)
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to set a thisLink Value, Unable to retrive the ffmanage:ThisLink Node");
					return;
				}
				// The setter needs the ThisLink element to exist already. It writes only the
				// attribute and never adds elements.
				if(!UpdateAttribute("thisLink", value.ToString(), thisLinkElement))
				{
					Log.Error("FFDTMParameter:ThisLink:Failed to set a thisLink Value, Unable to retrive the thisLink attribute");
					return;
				}
			}
		}
		#endregion

		#region NM_AV_FD_MACROCYCLE_H1_NMAVFD_ELEMENTS
		/// <summary>
		/// Gets or sets the node identifier.
		/// </summary>
		/// <value>
		/// The node identifier.
		/// </value>
		public Int32 NodeID
		{
			get
			{
				// 0 is both the default and the failure value, as in ThisNode.
				Int32 nodeId = 0;
				XElement h1NmaVfdNode = GetH1NmaVfdNode();
				if (h1NmaVfdNode == null)
				{
					Log.Error("FFDTMParameter:NodeID:Failed to get a nodeId Value, Unable to retrive the H1NmaVfd Node");
					return nodeId;
				}

				// nodeId and selector are attributes directly on the H1NmaVfd element, not on
				// child elements like the SMIB and NMIB values.
				string szNodeID = GetAttribute("fftypes:nodeId", h1NmaVfdNode);
				if (string.IsNullOrEmpty(szNodeID))
				{
					Log.Error("FFDTMParameter:NodeID:Failed to get a nodeId Value, Unable to retrive the fftypes:nodeId attribute");
					return nodeId;
				}
				if (!Int32.TryParse(szNodeID, out nodeId))
				{
					Log.Error("FFDTMParameter:NodeID:Failed to get a nodeId Value, failed to parse the value of fftypes:nodeId attribute");
					return nodeId;
				}
				return nodeId;
			}
			set
			{
				XElement h1NmaVfdNode = GetH1NmaVfdNode();
				if (h1NmaVfdNode == null)
				{
					Log.Error("FFDTMParameter:NodeID:Failed to set a nodeId Value, Unable to retrive the H1NmaVfd Node");
					return;
				}
				if(!UpdateAttribute("fftypes:nodeId", value.ToString(), h1NmaVfdNode))
				{
					Log.Error("FFDTMParameter:NodeID:Failed to set a nodeId Value, Unable to retrive the fftypes:nodeId attribute");
					return;
				}
			}
		}

		/// <summary>
		/// Gets the vfd selector.
		/// </summary>
		/// <value>
		/// The vfd selector.
		/// </value>
		public Int32 VfdSelector
		{
			get
			{
				// Shares the H1NmaVfd lookup with NodeID. On any failure it returns 0, including
				// the 0 that Int32.TryParse writes when parsing fails.
				Int32 vfdSel = 0;
				XElement h1NmaVfdNode = GetH1NmaVfdNode();
				if (h1NmaVfdNode == null)
				{
					Log.Error("FFDTMParameter:VfdSelector:Failed to get a vfdSelector Value, Unable to retrive the H1NmaVfd Node");
					return vfdSel;
				}

				string szVfdSel = GetAttribute("fftypes:selector", h1NmaVfdNode);
				if (string.IsNullOrEmpty(szVfdSel))
				{
					Log.Error("FFDTMParameter:VfdSelector:Failed to get a vfdSelector Value, Unable to retrive the fftypes:selector attribute");
					return vfdSel;
				}
				if (!Int32.TryParse(szVfdSel, out vfdSel))
				{
					Log.Error("FFDTMParameter:VfdSelector:Failed to get a vfdSelector Value, failed to parse the value of fftypes:selector attribute");
					return vfdSel;
				}
				return vfdSel;
			}
			set
			{
				XElement h1NmaVfdNode = GetH1NmaVfdNode();
				if (h1NmaVfdNode == null)
				{
					Log.Error("FFDTMParameter:VfdSelector:Failed to set a vfdSelector Value, Unable to retrive the H1NmaVfd Node");
					return;
				}
				if(!UpdateAttribute("fftypes:selector", value.ToString(), h1NmaVfdNode))
				{
					Log.Error("FFDTMParameter:VfdSelector:Failed to set a vfdSelector Value, Unable to retrive the fftypes:selector attribute");
					return;
				}
			}
		}
		#endregion

		#region FFDTMParameter_XML_PARSER_HELPER_METHODS
		/// <summary>
		/// Obtains the H1NMAVFD Node from FDT Schema for TDC3 communication.
		/// </summary>
		/// <returns>Returns the valid XElement instance for H1NMAVFD</returns>
		private XElement GetH1NmaVfdNode()
		{
			// Null is returned at the first missing level, and every caller checks for null before
			// going deeper.
			XElement h1NmaVfdNode = null;
			// The one-argument GetElement searches from the document root. The path then continues
			// through UserDefinedBus.
			XElement busInformationElement = GetElement("BusInformation");
			if (busInformationElement == null)
			{
				Log.Error("FFDTMParameter:GetH1NmaVfdNode:Failed to get a H1NmaVfd node, Unable to retrive the BusInformation Parent node");
				return h1NmaVfdNode;
			}
			XElement userDefinedBusElement = GetElement("UserDefinedBus", busInformationElement);
			if (userDefinedBusElement == null)
			{
				Log.Error("FFDTMParameter:GetH1NmaVfdNode:Failed to get a H1NmaVfd node, Unable to retrive the UserDefinedBus Parent node");
				return h1NmaVfdNode;
			}
			// The ListOfH1NmaVfds element must be present, otherwise null is returned before the
			// H1NmaVfd lookup.
			XElement listOfH1NmaVfdsNode = GetElement("ffmanage:ListOfH1NmaVfds", userDefinedBusElement);
			if (listOfH1NmaVfdsNode == null)
			{
				Log.Error("FFDTMParameter:GetH1NmaVfdNode:Failed to get a H1NmaVfd node, Unable to retrive the ffmanage:ListOfH1NmaVfds Parent node");
				return h1NmaVfdNode;
			}
			h1NmaVfdNode = GetElement("ffmanage:H1NmaVfd", userDefinedBusElement);
			if (h1NmaVfdNode == null)
			{
				Log.Error("FFDTMParameter:GetH1NmaVfdNode:Failed to get a H1NmaVfd node, Unable to retrive the ffmanage:H1NmaVfd node");
				return h1NmaVfdNode;
			}
			return h1NmaVfdNode;
		}

		/// <summary>
		/// Obtains the specified Node from FDT Schema for TDC3 communication.
		/// </summary>
		/// <param name="name">The name of the node to be Obtained.</param>
		/// <returns>Returns the valid XElement instance</returns>
		private XElement GetNMAVFDNodes(string name)
		{
			// The name picks which child of H1NmaVfd is returned. This class passes ffmanage:SMIB
			// for the addressing values, and ffmanage:NMIB through GetDlmeBasicInfoNode.
			XElement smibNode = null;
			XElement h1NmaVfd = GetH1NmaVfdNode();
			if (h1NmaVfd == null)
			{
				Log.Error("FFDTMParameter:GetNMAVFDNodes:Failed to get a NMAVFD nodes, Unable to retrive the H1NmaVfd Parent node");
				return smibNode;
			}
			smibNode = GetElement(name, h1NmaVfd);
			if (smibNode == null)
			{
				// The requested name goes into the message so the log shows which child was
				// missing.
				Log.Error(string.Format("FFDTMParameter:GetNMAVFDNodes:Failed to get a NMAVFD nodes, Unable to retrive the {0} node from H1NmaVfds Parent node", name));
				return smibNode;
			}
			return smibNode;
		}

		/// <summary>
		/// Obtains the DlmeBasicInfoNode by specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>Returns DlmeBasicInfoNode on Success or Null on Failure</returns>
		private XElement GetDlmeBasicInfoNode(string name)
		{
			XElement dlmeBasicInfoElement = null;
			// The name is passed straight to GetNMAVFDNodes. The callers here always pass
			// ffmanage:NMIB.
			XElement ffManageNMIBNodes = GetNMAVFDNodes(name);
			if (ffManageNMIBNodes == null)
			{
				Log.Error(string.Format("FFDTMParameter:GetDlmeBasicInfoNode:Failed to get a DlmeBasicInfo node, Unable to retrive the {0} node from NMAVFD nodes", name));
				return dlmeBasicInfoElement;
			}
			XElement dlmeBasic = GetElement("ffmanage:DlmeBasic", ffManageNMIBNodes);
			if (dlmeBasic == null)
			{
				Log.Error("FFDTMParameter:GetDlmeBasicInfoNode:Failed to get a DlmeBasicInfo node, Unable to retrive the ffmanage:DlmeBasic node");
				return dlmeBasicInfoElement;
			}
			// DlmeBasicInfo is the parent of both the ThisNode and the ThisLink elements.
			dlmeBasicInfoElement = GetElement("ffmanage:DlmeBasicInfo", dlmeBasic);
			if (dlmeBasicInfoElement == null)
			{
				Log.Error("FFDTMParameter:GetDlmeBasicInfoNode:Failed to get a DlmeBasicInfo node, Unable to retrive the ffmanage:DlmeBasicInfo node");
				return dlmeBasicInfoElement;
			}
			return dlmeBasicInfoElement;
		}
		#endregion
	}
}
