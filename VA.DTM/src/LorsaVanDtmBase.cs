/*
 * Device DTM base whose overrides mostly return fixed values, empty strings or true. Connect,
 * disconnect, parameter, channel, compare and print requests therefore do nothing here. Only
 * device identification does work: it loads an identification file from a protocol-specific folder
 * and builds XML from it.
 */
using System;
using System.Collections.Generic;

using SOLRELIO.DTM;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Application;

namespace PRINENOR.DTM
{
	public class LorsaVanDtmBase : DeviceDTMBase
	{
		public LorsaVanDtmBase(string dtmDevTypeID, string activeXProgID)
			: base(dtmDevTypeID, activeXProgID)
		{
		}

		protected override string HandleDeviceIdentificationInformation(string request, string protocolId)
		{
			string depXml = string.Empty;
			string devIdFile = string.Empty;

			// With no protocol the result is an empty string, the same value returned when parsing
			// fails.
			if (string.IsNullOrEmpty(protocolId))
			{
				return depXml;
			}

			devIdFile = GetResourcePath("GetDeviceIdentification");

			// The protocol is compared case-insensitively with the HART enum description. Every
			// other protocol, including an unrecognised one, uses the second folder prefix.
			if (protocolId.ToLower().ToString() == EnumUtility.GetEnumDescription(Protocols.HART).ToLower().ToString())
			{
				devIdFile = "036D1498-387B-11D4-86E1-00E0987270B9\\" + devIdFile;
			}
			else
			{
				devIdFile = "036D1691-387B-11D4-86E1-00E0987270B9\\" + devIdFile;
			}

			FdtXmlParser parser = new FdtXmlParser(_FrameSchemaPath, protocolId);
			// On failure the error is logged and also reported to the frame, and the caller gets
			// an empty string.
			if (!parser.LoadFromFile(devIdFile))
			{
				Log.Error(string.Format("LorsaVanDtmBase::HandleDeviceIdentificationInformation: Parsing Failed for the Device Identification file {0}",devIdFile));
				ReportErrorToFrame("Error. Unable to get the Device Identification Information");
				return depXml;
			}

			depXml = parser.Build();

			return depXml;
		}

		protected override string GetSupportedProtocolID(Dictionary<string, string> busCategories)
		{
			// Reports no protocol whatever bus categories are passed.
			return string.Empty;
		}

		public override string PrepareConnectionRequest()
		{
			return string.Empty;
		}

		protected override string PrepareDisconnectRequest()
		{
			return string.Empty;
		}
		
		protected override bool HandleOfflineCompare(string currentParameterXml, string otherParameterXml)
		{
			return true;
		}

		protected override string BuildPrintReport(PrintDefinition groupDefinition)
		{
			return string.Empty;
		}

		protected override string HandleGetParameters(string parameterPath)
		{
			return string.Empty;
		}

		protected override bool HandleSetParameters(string parameterPath, string FdtXmlDocumenth)
		{
			return true;
		}

		public override string HandleGetChannelData(string parameterPath, string protocolId, string channelName)
		{
			return string.Empty;
		}

		public override bool HandleSetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML)
		{
			return true;
		}

		protected override bool HandleConnectResponse(string response)
		{
			return true;
		}

		protected override bool HandleDisconnectResponse(string response)
		{
			return true;
		}

		protected override void HandleInitializeChannel(ChannelType type)
		{
		}
	}
}
