/*
 * Reads fields out of a connect response document through the base FdtXmlParser attribute lookup.
 * It takes the communication reference from the ConnectResponse element, and the error value, tag
 * and descriptor from the fdt:CommunicationError element. Each getter returns the looked-up string
 * unchanged and only logs when it is null or empty, so callers must check the result themselves.
 * IsCommunicationError and GetCommunicationErrorString read the same attribute, one as a flag and
 * one as text.
 */
namespace SOLRELIO.FFDTM.Parsers
{
    using SOLRELIO.DTM;

    public class FFH1ConnectResponse : FdtXmlParser
    {
        #region Constructor
        public FFH1ConnectResponse(string schemaPath, string protocolId)
            : base(schemaPath, protocolId)
        {
        }
        #endregion

        #region MemberFunctions

        #region Public Functions

        public string GetCommunicationReference()
        {
            // The attribute name carries the fftypes prefix while the element name ConnectResponse
            // has none; both are passed to the base lookup as they stand.
            string commReference = this.GetAttribute("fftypes:communicationReference", "ConnectResponse");

            if (string.IsNullOrEmpty(commReference))
            {
                Log.Error("FFH1ConnecResponse::GetCommunicationReference: Failed to get communication reference");
            }

            return commReference;
        }

        public bool IsCommunicationError()
        {
            bool commErrorStatus = false;
            // A response counts as an error only when this attribute has text; a missing or empty
            // attribute leaves the flag false.
            string commError = this.GetAttribute("communicationError", "fdt:CommunicationError");

            if (!string.IsNullOrEmpty(commError))
            {
                commErrorStatus = true;
                Log.Error(string.Format("FFH1ConnecResponse::IsCommunicationError: Communication error return with value {0}", commError));
            }

            return commErrorStatus;
        }

        public string GetCommunicationErrorString()
        {
            string commError = null;
            commError = this.GetAttribute("communicationError", "fdt:CommunicationError");

            // An empty value here is the normal case, so it is logged at Debug; the null or empty
            // value is still returned as is.
            if (string.IsNullOrEmpty(commError))
            {
                Log.Debug("FFH1ConnectResponse::GetCommunicationErrorString: ConnectResponse is Valid");
            }
            else
            {
                Log.Error(string.Format("FFH1ConnectResponse::GetCommunicationErrorString: Communication error is {0}", commError));
            }

            return commError;
        }

        public string GetCommunicationErrorTag()
        {
            string tag = this.GetAttribute("tag", "fdt:CommunicationError");

            if (string.IsNullOrEmpty(tag))
            {
                Log.Error("FFH1ConnectResponse::GetCommunicationErrorTag: Failed to get tag in fdt:CommunicationError");
            }

            return tag;
        }

        public string GetCommunicationErrorDescriptor()
        {
            string descriptor = this.GetAttribute("descriptor", "fdt:CommunicationError");

            if (string.IsNullOrEmpty(descriptor))
            {
                Log.Error("FFH1ConnectResponse::GetCommunicationErrorDescriptor: Failed to get descriptor in fdt:CommunicationError");
            }

            return descriptor;
        }

        #endregion Public Functions

        #endregion MemberFunctions
    }
}
