/*
 * Reads a disconnect response document through the FdtXmlParser base: the communication reference
 * and any communication error text. Neither getter parses its value or throws on bad content.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM
{
    public class DisconnectResponse : FdtXmlParser
    {
        public DisconnectResponse(string schemaPath)
            : base(schemaPath)
        {

        }

        /// <summary>
        /// Returns the value as found, including null or empty; only the log depends on the empty
        /// check.
        /// </summary>
        public string GetCommunicationReference()
        {
            string strcommunicationReference = string.Empty;
            string communicationReference = base.GetAttribute("communicationReference", "DisconnectResponse");

            if (string.IsNullOrEmpty(communicationReference))
            {
                Log.Error("DisconnectResponse::GetCommunicationReference: Failed to get communicationReference attribute, communicationReference attribute is NULL");
            }

            return communicationReference;
        }


        /// <summary>
        /// Non-empty text means the disconnect reported an error. The text is logged when present
        /// and returned unchanged, so null or empty means no error was reported.
        /// </summary>
        public string GetCommunicationError()
        {
            string strCommErrorReason = string.Empty;
            string communicationError = base.GetAttribute("communicationError", "fdt:CommunicationError");
            
            if (!string.IsNullOrEmpty(communicationError))
            {
                Log.Error("DisconnectResponse::GetCommunicationError: Failed to get communicationError in fdt:CommunicationError");
            }

            return communicationError;
        }


    }
}
