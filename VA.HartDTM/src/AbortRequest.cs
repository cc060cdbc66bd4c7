/*
 * Reads and updates the communicationReference attribute of the Abort element in an XML document
 * handled by the FdtXmlParser base. Both methods log a failure and pass the base result through
 * unchanged.
 */
using SOLRELIO.Common;
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM    
{    
    /// <summary>
    /// This class will provide information of Abort.xml which is FDT defined Xml
    /// </summary>
    public class AbortRequest : FdtXmlParser
    {        
        public AbortRequest(string schemaPath)
            : base(schemaPath)            
        {            
        }

        /// <summary>
        /// Get the communicationReference
        /// </summary>
        public string GetCommunicationReference()
        {
            string communicationReference                = string.Empty;
            // A missing or empty attribute is logged but still returned as is, so callers must
            // test for null or empty themselves.
            var strCommunicationReference                 = GetAttribute("communicationReference", "Abort");
            if (string.IsNullOrEmpty(strCommunicationReference))
            {
                Log.Error("Abort::GetCommunicationReference: Failed to get communicationReference attribute, communicationReference attribute is NULL");
            }
            return strCommunicationReference;           
        }

        /// <summary>
        /// Update the communicationReference , based on the DTM
        /// </summary>
        public bool SetCommunicationReference(string communicationReference)
        {
            // The bool from UpdateAttribute is the only failure signal; nothing is thrown here.
            bool isSuccess                              = UpdateAttribute("communicationReference", communicationReference, "Abort");
            if (!isSuccess)
            {
                Log.Error("Abort::SetCommunicationReference: Failed to Update communicationReference attibute");
            }            
            return isSuccess;
        }
    }
}
