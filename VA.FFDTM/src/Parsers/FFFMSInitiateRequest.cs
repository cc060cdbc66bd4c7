/*
 * Fills in the FMS initiate request XML held by the FdtXmlParser base, writing caller values onto
 * the fms:FmsInitiateRequest element and onto its fftypes:DataLinkAddress and fftypes:VfdTag child
 * elements. These elements must already exist in the document, and the three setters are
 * independent of one another. Failures are logged and reported as false.
 */
using System.Xml.Linq;
using SOLRELIO.Common;
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
	/// <summary>
	/// Concrete class which returns the Parsed Fms Initiate Request XML Document
	/// </summary>
	public class FFFMSInitiateRequest : FdtXmlParser
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FFFMSInitiateRequest"/> class.
		/// </summary>
		/// <param name="schemaPath">The schema path.</param>
		public FFFMSInitiateRequest(string schemaPath)
			: base(schemaPath)
		{
		}

		/// <summary>
		/// Sets the Requests Initiate Params
		/// </summary>
		/// <param name="connectOption"></param>
		/// <param name="comReference"></param>
		/// <param name="tag"></param>
		/// <returns></returns>
		public bool SetFMSInitiateRequestParam(string connectOption, string comReference, string tag)
		{
			// The attributes are written one at a time in the order connectOption, communication
			// reference, tag, and the method stops at the first failure. Attributes written
			// earlier stay changed, so a failed tag update still leaves connectOption and
			// communicationReference written.
			bool isSuccessful = false;
			isSuccessful = UpdateAttribute("connectOption", connectOption, "fms:FmsInitiateRequest");
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam: Failed to update the connectOption attribute, returning false");
				return isSuccessful;
			}
			isSuccessful = UpdateAttribute("fftypes:communicationReference", comReference, "fms:FmsInitiateRequest");
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam: Failed to update Communication Reference attribute, returning false");
				return isSuccessful;
			}
			isSuccessful = UpdateAttribute("fdt:tag", tag, "fms:FmsInitiateRequest");
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam: Failed to update tag attribute, returning false");
				return isSuccessful;
			}
			return isSuccessful;
		}

		/// <summary>
		/// Sets the data link address.
		/// </summary>
		/// <param name="linkId">The link identifier.</param>
		/// <param name="nodeId">The node identifier.</param>
		/// <param name="selector">The selector.</param>
		/// <returns></returns>
		public bool SetDataLinkAddress(int linkId, int nodeId, int selector)
		{
			bool isSuccessful = false;
			// Starts from the document root and then needs an existing DataLinkAddress child.
			// Neither element is created here.
			XElement fmsInitiateRequestNode = GetElement("fms:FmsInitiateRequest");
			if(fmsInitiateRequestNode == null)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to get FmSInitiateRequest element, returning false");
				return isSuccessful;
			}
			XElement dataLinkAddress = GetElement("fftypes:DataLinkAddress", fmsInitiateRequestNode);

			if(dataLinkAddress == null)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to get fftypes:DataLinkAddress element from FmsInitiateRequest, returning false");
				return isSuccessful;
			}
			// The integers are written as decimal strings, so a linkId of 4660 becomes "4660".
			isSuccessful = UpdateAttribute("linkId", linkId.ToString(), dataLinkAddress);
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to update value to linkId attribute");
			}
			isSuccessful = UpdateAttribute("nodeId", nodeId.ToString(), dataLinkAddress);
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to update value to nodeId attribute");
			}
			isSuccessful = UpdateAttribute("selector", selector.ToString(), dataLinkAddress);
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to update value to selector attribute");
			}
			return isSuccessful;
		}

		/// <summary>
		/// Sets the VFD tag.
		/// </summary>
		/// <param name="vfdTag">The VFD tag.</param>
		/// <returns></returns>
		public bool SetVfdTag (string vfdTag)
		{
			bool isSuccessful = false;
			XElement fmsInitiateRequestNode = GetElement("fms:FmsInitiateRequest");
			if(fmsInitiateRequestNode == null)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to get FmSInitiateRequest element, returning false");
				return isSuccessful;
			}
			// The VfdTag child must already be present under FmsInitiateRequest. Only its vfdTag
			// attribute is written.
			XElement vfdTagNode = GetElement("fftypes:VfdTag", fmsInitiateRequestNode);

			if(vfdTagNode == null)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to get fftypes:vfdTag element from FmsInitiateRequest, returning false");
				return isSuccessful;
			}
			isSuccessful = UpdateAttribute("vfdTag", vfdTag, vfdTagNode);
			if(!isSuccessful)
			{
				Log.Error("FFFMSInitiateRequest::SetFMSInitiateRequestParam:Failed to update value to vfdTag attribute, returning false");
			}
			return isSuccessful;
		}
	}
}
