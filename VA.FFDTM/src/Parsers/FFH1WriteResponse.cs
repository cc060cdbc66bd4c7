/*
 * Parses a write response by reusing FFFMSResponse and adds a lookup of the WriteResponse
 * communication reference.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.FFDTM.Parsers
{
    public class FFH1WriteResponse : FFFMSResponse
    {
        public FFH1WriteResponse(string schemaPath)
            : base(schemaPath)
        {

        }

        /// <summary>
        /// Unlike the SM identify parser, this uses an attribute name without a namespace prefix. A
        /// missing value is logged as an error and returned unchanged.
        /// </summary>
        public string GetCommunicationReference()
        {
            string retVal = string.Empty;
            retVal = base.GetAttribute("communicationReference", "WriteResponse");

            if (string.IsNullOrEmpty(retVal))
            {
                Log.Error("FFH1WriteResponse::GetCommunicationReference: WriteResponse Failed,commReference attribute is NULL");
            }
            return retVal;
        }
    }
}
