/*
 * Reads values out of an SM identify response document through the FdtXmlParser base helpers
 * GetElement and GetAttribute. The communication reference is read straight from
 * SmIdentifyResponse. The entry tag and device ID are read from its nested
 * SmIdentifyResponseEntry. The reason code is read from an SmStandardResponse element instead.
 * Each getter logs when a value is missing and hands back what it found, or string.Empty when a
 * required element is absent.
 */
using System;
using SOLRELIO.DTM;
using System.Xml.Linq;

namespace SOLRELIO.FFDTM.Parsers
{
    public class FFH1SMIdentityResponse : FdtXmlParser
	{
		public FFH1SMIdentityResponse(string schemaPath,string protocolID)
			: base(schemaPath)
		{
		}

		/// <summary>
		/// Reads the prefixed attribute directly off SmIdentifyResponse. A null or empty result is
		/// logged only at debug level and is returned unchanged, so callers must check it
		/// themselves.
		/// </summary>
		public string GetCommunicationReference()
		{
            var retVal = base.GetAttribute("fftypes:communicationReference", "SmIdentifyResponse");
            if (string.IsNullOrEmpty(retVal))
            {
                Log.Debug(String.Format("FFH1SMIdentityResponse::GetCommunicationReference:Communication Reference return empty"));
            }
            return retVal;
		}

        /// <summary>
        /// Walks SmIdentifyResponse and then its SmIdentifyResponseEntry child, and returns that
        /// entry's fdt:tag. If either element is missing, it logs an error and returns
        /// string.Empty.
        /// </summary>
        public string GetResponseEntryTag()
        {
            string responseTag = string.Empty;

            XElement root = base.GetElement("SmIdentifyResponse");
            if (root == null)
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetResponseEntryTag:Failed to get response entry tag, root element is null"));
                return responseTag;
            }

            XElement responseEntry = base.GetElement("SmIdentifyResponseEntry", root);
            if (responseEntry == null)
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetResponseEntryTag:Failed to get response entry tag, response entry element is null"));
                return responseTag;
            }

            responseTag = base.GetAttribute("fdt:tag", responseEntry);
            if (string.IsNullOrEmpty(responseTag))
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetResponseEntryTag:Failed to get response entry tag, response entry tag return null"));
            }

            return responseTag;

        }

        /// <summary>
        /// Does the same two-level lookup as GetResponseEntryTag but reads fftypes:devID. The log
        /// texts still say "tag", so search for this method name rather than the wording when
        /// tracing logs.
        /// </summary>
        public string GetResponseEntryDeviceID()
        {
            string deviceID = string.Empty;

            XElement root = base.GetElement("SmIdentifyResponse");
            if (root == null)
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetResponseEntryDeviceID:Failed to get response entry tag, root element is null"));
                return deviceID;
            }

            XElement responseEntry = base.GetElement("SmIdentifyResponseEntry", root);
            if (responseEntry == null)
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetResponseEntryDeviceID:Failed to get response entry tag, response entry element is null"));
                return deviceID;
            }

            deviceID = base.GetAttribute("fftypes:devID", responseEntry);
            if (string.IsNullOrEmpty(deviceID))
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetResponseEntryDeviceID:Failed to get response entry tag, response entry tag return null"));
            }

            return deviceID;

        }


		/// <summary>
		/// Returns true only when the fdt:CommunicationError element carries a non-empty
		/// communicationError attribute. The error text itself is written to the log and not
		/// returned.
		/// </summary>
		public bool IsCommunicationError()
		{
			bool bRetVal = false;
			string strErrorMessage = base.GetAttribute("communicationError", "fdt:CommunicationError");
			if(!string.IsNullOrEmpty(strErrorMessage))
			{
				bRetVal = true;
				Log.Error(string.Format("FFH1SMIdentityResponse::IsCommunicationError: Communication error return with value {0}", strErrorMessage));
			}
			return bRetVal;
		}

        /// <summary>
        /// Looks in SmStandardResponse rather than SmIdentifyResponse, so it yields a value only
        /// when the document holds that element. Otherwise it logs and returns string.Empty.
        /// </summary>
        public string GetReasonCode()
        {
            string reasonCode = string.Empty;
            XElement root = base.GetElement("SmStandardResponse");
            if (root == null)
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetReasonCode:Unable to get the reason code, SmStandardResponse element is null"));
                return reasonCode;
            }
            reasonCode = base.GetAttribute("reasonCode", root);
            if (string.IsNullOrEmpty(reasonCode))
            {
                Log.Error(String.Format("FFH1SMIdentityResponse::GetReasonCode:ReasonCode is empty"));
            }
            return reasonCode;
        }
	}
}
