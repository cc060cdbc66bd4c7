/*
 * Fills in an identify request held by the base parser. The communication reference goes onto the
 * SmIdentifyRequest element, and then the link, node and selector numbers go onto the
 * fftypes:DataLinkAddress element as decimal strings.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{

    public class FFH1SMIdentityrequest : FdtXmlParser
    {
        public FFH1SMIdentityrequest(string schemaPath, string protocolID) : base(schemaPath, protocolID)
        {

        }

        /// <summary>
        /// Runs the four attribute updates in a fixed order and returns false at the first one that
        /// fails, logging which one it was. Updates made before a failure are not undone here, and
        /// true comes back only when all four succeed.
        /// </summary>
        public bool UpdateSMIdentityParam(string comReference, int linkId, int nodeId, int selector)
        {
            bool bResult = false;
            bResult = UpdateAttribute("fftypes:communicationReference", comReference, "SmIdentifyRequest");
            if (!bResult)
            {
                Log.Error("FFH1SMIdentityrequest::UpdateSMIdentityParam:Failed to update the communication Reference, returning false");
                return bResult;
            }
            // The integers are written with ToString, so a linkId of 3 becomes the attribute value
            // "3".
            bResult = UpdateAttribute("linkId", linkId.ToString(), "fftypes:DataLinkAddress");
            if (!bResult)
            {
                Log.Error("FFH1SMIdentityrequest::UpdateSMIdentityParam:Failed to update the linkId to DatalinkAddress, returning false");
                return bResult;
            }
            bResult = UpdateAttribute("nodeId", nodeId.ToString(), "fftypes:DataLinkAddress");
            if (!bResult)
            {
                Log.Error("FFH1SMIdentityrequest::UpdateSMIdentityParam:Failed to update the nodeId to DatalinkAddress, returning false");
                return bResult;
            }
            bResult = UpdateAttribute("selector", selector.ToString(), "fftypes:DataLinkAddress");
            if (!bResult)
            {
                Log.Error("FFH1SMIdentityrequest::UpdateSMIdentityParam:Failed to update the selector to DatalinkAddress, returning false");
                return bResult;
            }
            return bResult;
        }
    }
}
