/*
 * Fills in an FMS write request held by the base parser. SetWriteRequestData is the entry point:
 * it turns the integer index and sub-index into strings and passes them, with the command data and
 * the communication reference, to private setters. Each setter updates one attribute under the
 * fms:FmsWriteRequest root. The index and sub-index must both succeed before the data and the
 * reference are attempted. A sub-index of zero removes the fftypes:SubIndex element instead of
 * writing a value into it.
 */
using SOLRELIO.DTM;
using System.Xml.Linq;

namespace SOLRELIO.FFDTM.Parsers
{
    public class FFH1WriteRequest : FdtXmlParser
    {
        public FFH1WriteRequest(string schemaPath, string protocolID)
                : base(schemaPath, protocolID)
        {
        }

        /// <summary>
        /// A failed index or sub-index stops here with false. The data and reference steps both run
        /// regardless, and false is returned if either of them fails.
        /// </summary>
        public bool SetWriteRequestData(int index, int subIndex, string commRef, string cmdData)
        {
            bool bRet = false;
            bRet = SetIndex(index.ToString());
            if (!bRet)
            {
                Log.Error("FFH1WriteRequest::SetWriteRequestData: Failed to set index, returning false");
                return bRet;
            }
            bRet = SetSubIndex(subIndex.ToString());
            if (!bRet)
            {
                Log.Error("FFH1WriteRequest::SetWriteRequestData: Failed to set subIndex, returning false");
                return bRet;
            }
            // Unlike the two steps above, a data failure is only logged and kept in bRet, so
            // execution falls through to the reference step.
            bRet = SetCommunicationData(cmdData);
            if (!bRet)
            {
                Log.Error("FFH1WriteRequest::SetWriteRequestData: Failed to set CommunicationData");
            }
            bool bRefRet = SetCommunicationReference(commRef);
            if (!bRefRet)
            {
                Log.Error("FFH1WriteRequest::SetWriteRequestData: Failed to set Communication Reference");
            }
            // For example, if the index and sub-index are set and the data fails but the reference
            // succeeds, the result is still false.
            return bRet && bRefRet;
        }

        /// <summary>
        /// Walks from fms:FmsWriteRequest to fms:AccessSpecificationVar to fftypes:Index and
        /// returns false at the first missing element. It then writes the value into that element's
        /// fdt:index attribute.
        /// </summary>
        private bool SetIndex(string index)
        {
            bool bRet = false;
            // A null or empty value is only logged here; execution continues and the value is
            // still passed to UpdateAttribute.
            if (string.IsNullOrEmpty(index))
            {
                Log.Error("FFH1WriteRequest::SetIndex: Failed to set index. index is null or Empty");
            }
            XElement eleRoot = GetElement("fms:FmsWriteRequest");
            if (eleRoot == null)
            {
                Log.Error("FFH1WriteRequest::SetIndex: Failed to set index. Unable to get root element");
                return bRet;
            }
            XElement eleAccessSpecification = GetElement("fms:AccessSpecificationVar", eleRoot);
            if (eleAccessSpecification == null)
            {
                Log.Error("FFH1WriteRequest::SetIndex: Failed to set index. Unable to get AccessSpecificationVar element");
                return bRet;
            }
            XElement eleIndex = GetElement("fftypes:Index", eleAccessSpecification);
            if (eleIndex == null)
            {
                Log.Error("FFH1WriteRequest::SetIndex: Failed to set index. Unable to get fftypes:Index element");
                return bRet;
            }
            bRet = UpdateAttribute("fdt:index", index, eleIndex);
            if (!bRet)
            {
                Log.Error("FFH1WriteRequest::SetIndex: Failed to Update index attribute");
            }
            return bRet;
        }

        /// <summary>
        /// Looks up fftypes:SubIndex from the root element, not through AccessSpecificationVar as
        /// SetIndex does.
        /// </summary>
        private bool SetSubIndex(string subIndex)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(subIndex))
            {
                Log.Error("FFH1WriteRequest::SetSubIndex: Failed to set subIndex. subIndex is null or Empty");
            }
            XElement eleRoot = GetElement("fms:FmsWriteRequest");
            if (eleRoot == null)
            {
                Log.Error("FFH1WriteRequest::SetSubIndex: Failed to set index. Unable to get root element");
                return bRet;
            }
            var eleSubIndex = GetElement("fftypes:SubIndex", eleRoot);
            if (eleSubIndex == null)
            {
                Log.Error("FFH1WriteRequest::SetSubIndex: Failed to set index. Unable to get fftypes:SubIndex element");
                return bRet;
            }
            // if value is 0, remove the SubIndex element
            if (subIndex == "0")
            {
                bRet = RemoveElement(eleSubIndex);
                if (!bRet)
                {
                    Log.Error("FFH1WriteRequest::SetSubIndex: Unable to remove fftypes:SubIndex element");
                    return bRet;
                }
            }
            // update if value is non-zero
            else
            {
                bRet = UpdateAttribute("subIndex", subIndex, eleSubIndex);
                if (!bRet)
                {
                    Log.Error("FFH1WriteRequest::SetSubIndex: Failed to Update SetSubIndex attribute");
                }
            }

            return bRet;
        }

        /// <summary>
        /// Uses the overload of UpdateAttribute that takes an element name, so this method looks up
        /// no element itself. A null or empty reference is logged but still passed on.
        /// </summary>
        private bool SetCommunicationReference(string communicationReference)
        {
            if (string.IsNullOrEmpty(communicationReference))
            {
                Log.Error("FFH1WriteRequest::SetCommunicationReference: Failed to set communicationReference. communicationReference is null or Empty");
            }
            bool bRet = UpdateAttribute("fftypes:communicationReference", communicationReference, "fms:FmsWriteRequest");
            if (!bRet)
            {
                Log.Error("FFH1WriteRequest::SetCommunicationReference: Failed to Update communicationReference attribute");
            }
            return bRet;

        }

        /// <summary>
        /// Writes cmdData unchanged into the byteArray attribute of fdt:CommunicationData, which is
        /// found under the root. No conversion or format check is done on the string here, and a
        /// null or empty value is only logged.
        /// </summary>
        private bool SetCommunicationData(string communicationData)
        {
            bool bRet = false;
            if (string.IsNullOrEmpty(communicationData))
            {
                Log.Error("WriteRequest::SetCommunicationData: Failed to set communicationData. communicationData is null or Empty");
            }
            XElement eleRoot = GetElement("fms:FmsWriteRequest");
            if (eleRoot == null)
            {
                Log.Error("FFH1WriteRequest::SetCommunicationData: Failed to set index. Unable to get root element");
                return bRet;
            }
            XElement eleCommunicationData = GetElement("fdt:CommunicationData", eleRoot);
            if (eleCommunicationData == null)
            {
                Log.Error("FFH1WriteRequest::SetCommunicationData: Failed to set index. Unable to get fdt:CommunicationData element");
                return bRet;
            }
            bRet = UpdateAttribute("byteArray", communicationData, eleCommunicationData);
            if (!bRet)
            {
                Log.Error("WriteRequest::SetCommunicationData: Failed to Update byteArray attribute, returning false");
                return bRet;
            }
            return bRet;
        }
    }
}
