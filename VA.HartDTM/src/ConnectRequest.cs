/*
 * Wraps a connect request document held by the FdtXmlParser base and exposes its tag and short
 * address as typed values. Each getter queries the base parser and reports failure through a
 * sentinel value plus an error log, without throwing. Each setter returns the status of the base
 * update.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM
{
    public class ConnectRequest : FdtXmlParser
    {
        public ConnectRequest(string schemaPath)
            : base(schemaPath)
        {
        }

        /// <summary>
        /// Returns the raw attribute value. An absent or empty tag is logged but still returned as
        /// it is, so callers must check for null or empty themselves.
        /// </summary>
        public string GetTag()
        {
            string ConnectRequestTag = base.GetAttribute("fdt:tag", "ConnectRequest");
            if (string.IsNullOrEmpty(ConnectRequestTag))
            {
                Log.Error("ConnectRequest::GetTag: Failed to get fdt:tag attribute, tag attribute is NULL");
            }

            return ConnectRequestTag;
        }

        public bool SetTag(string tag)
        {

            bool status = base.UpdateAttribute("fdt:tag", tag, "ConnectRequest");
            if (!status)
            {
                Log.Error("ConnectRequest::SetTag: Failed to Update fdt:tag attribute");
            }

            return status;
        }

        /// <summary>
        /// A result of -1 means either that the attribute is missing or that int.TryParse rejected
        /// its text, such as "0x05" or "five".
        /// </summary>
        public int GetShortAddress()
        {
            int polladdress = -1;
            string strPollAddress = base.GetAttribute("shortAddress", "ShortAddress");
                   
            if (string.IsNullOrEmpty(strPollAddress))
            {
                Log.Error("ConnectRequest::GetShortAddress: Failed to get shortAddress attribute, address attribute is NULL");
                return polladdress;
            }

            if (int.TryParse(strPollAddress, out polladdress) == false)
            {
                polladdress = -1;
                Log.Error("ConnectRequest::GetShortAddress: Failed to Parse address attribute");
            }

            return polladdress;
        }

        public bool SetShortAddress(int shortAddress)
        {

                bool status = base.UpdateAttribute("shortAddress", shortAddress.ToString(), "ShortAddress");
                if (!status)
                {
                    Log.Error("ConnectRequest::SetShortAddress: Failed to Update shortAddress attribute");
                }


                return status;

        }
    }
}
