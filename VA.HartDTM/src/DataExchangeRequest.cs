/*
 * Builds and reads a data exchange request document through the FdtXmlParser base. The command
 * number and communication reference sit on the DataExchangeRequest element, and the payload sits
 * in the byteArray attribute of fdt:CommunicationData. Setters return the status of the base
 * update and log a false result; getters log a failure and return sentinel values.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM
{
    public class DataExchangeRequest : FdtXmlParser
    {
        public DataExchangeRequest(string schemaPath)
            : base(schemaPath)
        {
        }

        /// <summary>
        /// A result of -1 marks a missing attribute or text that int.TryParse rejects.
        /// </summary>
        public int GetCommandNumber()
        {
            int commNumber = -1;
            string strCommNumber = base.GetAttribute("commandNumber", "DataExchangeRequest");

           
            if (string.IsNullOrEmpty(strCommNumber))
            {
                Log.Error("DataExchangeRequest::GetCommandNumber: Failed to get commandNumber attribute, commNumber attribute is NULL");
                return commNumber;
            }

            if (int.TryParse(strCommNumber, out commNumber) == false)
            {
                commNumber = -1;
                Log.Error("DataExchangeRequest::GetCommandNumber: Failed to Parse commNumber attribute");
            }

            return commNumber;
        }

        /// <summary>
        /// The number goes to the base as its decimal ToString text, so 3 becomes "3", which the
        /// int.TryParse in GetCommandNumber accepts.
        /// </summary>
        public bool SetCommandNumber(int commandNumber)
        {

            bool status = base.UpdateAttribute("commandNumber", commandNumber.ToString(), "DataExchangeRequest");
            if (!status)
            {
                Log.Error("DataExchangeRequest::SetCommandNumber: Failed Update commandNumber attibute");
            }

            return status;

        }


        public string GetCommunicationReference()
        {
            string strcommunicationReference = string.Empty;
            string communicationReference = base.GetAttribute("communicationReference", "DataExchangeRequest");

            if (string.IsNullOrEmpty(communicationReference))
            {
                Log.Error("DataExchangeRequest::GetCommunicationReference: Failed to get communicationReference attribute, communicationReference attribute is NULL");
            }

            return communicationReference;
        }
        /// <summary>
        /// Passes the string straight to the base without a null check, unlike SetData.
        /// </summary>
        public bool SetCommunicationReference(string communicationReference)
        {


            bool status = base.UpdateAttribute("communicationReference", communicationReference, "DataExchangeRequest");
            if (!status)
            {
                Log.Error("DataExchangeRequest::SetCommunicationReference: Failed to Update communicationReference attibute");
            }

            return status;

        }

        /// <summary>
        /// A null payload is rejected with false before the base is called. An empty string is not
        /// rejected and goes on to the base. A failed update is logged only at debug level, unlike
        /// the other setters.
        /// </summary>
        public bool SetData(string data)
        {
            bool status = false;

            if (data == null)
            {
                Log.Error("DataExchangeRequest::UpdateAttribute:Failed to Update byteArray attribute. command Data is null,Returning False");
                return status;
            }

            status = base.UpdateAttribute("byteArray", data, "fdt:CommunicationData");
            if (!status)
            {
                Log.Debug("DataExchangeRequest::SetData: Failed to Update byteArray attibute");
            }
            return status;

        }
    }
}
