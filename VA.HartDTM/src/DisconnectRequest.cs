/*
 * Reads and writes the communication reference of a disconnect request document through the
 * FdtXmlParser base; it is the only field this class touches.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM
{
    public class DisconnectRequest : FdtXmlParser
    {
        public DisconnectRequest(string schemaPath)
            : base(schemaPath)
        {
        }

        /// <summary>
        /// Returns the value as found, including null or empty; the empty check only decides
        /// whether to log.
        /// </summary>
        public string GetCommunicationReference()
        {
            string strcommunicationReference = string.Empty;
            string communicationReference = base.GetAttribute("communicationReference", "DisconnectRequest");

            if (string.IsNullOrEmpty(communicationReference))
            {
                Log.Error("DisconnectRequest::GetCommunicationReference: Failed to get communicationReference attribute, communicationReference attribute is NULL");
            }

            return communicationReference;
        }

        /// <summary>
        /// Returns the status of the base update and logs a false result. The string is passed on
        /// without a null check.
        /// </summary>
        public bool SetCommunicationReference(string communicationReference)
        {

            bool status = base.UpdateAttribute("communicationReference", communicationReference, "DisconnectRequest");
            if (!status)
            {
                Log.Error("DisconnectRequest::SetCommunicationReference: Failed to Update communicationReference attribute");
            }

            return status;
        }
    }
}
