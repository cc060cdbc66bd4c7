/*
 * Fills in a read request document by writing the index, sub-index and communication reference
 * into elements found through the base FdtXmlParser lookups. SetReadRequestData is the entry point
 * and calls the three private setters in that order. Each setter locates its target element,
 * updates one attribute and returns whether every step succeeded. The index is reached through
 * fms:FmsReadRequest and then fms:AccessSpecificationVar, the sub-index is looked up from
 * fms:FmsReadRequest, and the communication reference is an attribute of fms:FmsReadRequest
 * itself. The document is changed in place, so a failed call can leave earlier values already
 * written.
 */
namespace SOLRELIO.FFDTM.Parsers
{
    using System.Xml.Linq;
    using SOLRELIO.DTM;

    public class FFH1ReadRequest : FdtXmlParser
    {
        #region Constructor

        public FFH1ReadRequest(string schemaPath, string protocolId)
            : base(schemaPath, protocolId)
        {
        }

        #endregion

        #region Methods

        #region PublicMethods

        /// <summary>
        /// Integers are turned into strings with ToString, so 5 becomes "5" and a zero sub-index
        /// becomes "0", which SetSubIndex treats as a request to drop the element. Only a failed
        /// index stops the call early. After that, failures are logged and the remaining setters
        /// still run, and the returned value is the result of the communication-reference step.
        /// </summary>
        public bool SetReadRequestData(int index, int subIndex, string communicationRef)
        {
            bool lAddToLog = false;

            lAddToLog = this.SetIndex(index.ToString());

            if (!lAddToLog)
            {
                Log.Error("FFH1ReadRequest::SetReadRequestData: Failed to set index value to xml, returning false");
                return lAddToLog;
            }

            lAddToLog = this.SetSubIndex(subIndex.ToString());
            if (!lAddToLog)
            {
                Log.Error("FFH1ReadRequest::SetReadRequestData: Failed to set subIndex value to xml.");
            }

            lAddToLog = this.SetCommunicationReference(communicationRef);

            if (!lAddToLog)
            {
                Log.Error("FFH1ReadRequest::SetReadRequestData: Failed to set CommunicationReference value to xml.");
            }

            return lAddToLog;
        }

        #endregion PublicMethods

        #region PrivateHelpers
        
        private bool SetIndex(string index)
        {
            bool result = false;

            // The empty check only logs; the method still goes on to look up the elements and
            // write the value.
            if (string.IsNullOrEmpty(index))
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to set index. index is null or Empty");
            }

            // The element path is walked one level at a time, and a missing level ends the method
            // with false before anything is written.
            XElement rootElement = this.GetElement("fms:FmsReadRequest");

            if (rootElement == null)
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to set index. Unable to get root element");
                return result;
            }

            XElement accessSpecificationVar = this.GetElement("fms:AccessSpecificationVar", rootElement);

            if (accessSpecificationVar == null)
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to set index. Unable to get AccessSpecificationVar element");
                return result;
            }

            XElement indexElement = this.GetElement("fftypes:Index", accessSpecificationVar);

            if (indexElement == null)
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to set index. Unable to get fftypes:Index element");
                return result;
            }

            result = this.UpdateAttribute("fdt:index", index, indexElement);

            if (!result)
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to Update index attribute");
            }

            return result;
        }

        private bool SetSubIndex(string subIndex)
        {
            bool result = false;

            if (string.IsNullOrEmpty(subIndex))
            {
                Log.Error("FFH1ReadRequest::SetSubIndex: Failed to set subIndex. subIndex is null or Empty");
            }            

            XElement rootElement = this.GetElement("fms:FmsReadRequest");

            if (rootElement == null)
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to set index. Unable to get root element");
                return result;
            }            

            XElement subIndexElement = this.GetElement("fftypes:SubIndex", rootElement);

            if (subIndexElement == null)
            {
                Log.Error("FFH1ReadRequest::SetIndex: Failed to set index. Unable to get fftypes:SubIndex element");
                return result;
            }

            // A sub-index of "0" is handled by removing the fftypes:SubIndex element rather than
            // setting its attribute. For example, SetReadRequestData(5, 0, ref) yields a request
            // with no SubIndex element, while a sub-index of 3 sets the subIndex attribute to "3".
            if (subIndex == "0")
            {
                result = this.RemoveElement(subIndexElement);
                if (!result)
                {
                    Log.Error("FFH1ReadRequest::SetIndex: Unable to remove fftypes:SubIndex element");
                    return result;
                }
            }
            else
            {
                result = this.UpdateAttribute("subIndex", subIndex, subIndexElement);

                if (!result)
                {
                    Log.Error("FFH1ReadRequest::SetSubIndex: Failed to Update SetSubIndex attribute");
                }
            }
            return result;
        }

        private bool SetCommunicationReference(string communicationReference)
        {
            if (string.IsNullOrEmpty(communicationReference))
            {
                Log.Error("FFH1ReadRequest::SetCommunicationReference: Failed to set communicationReference. communicationReference is null or Empty");
            }

            // Unlike the other setters, this passes the element name rather than an element,
            // leaving the lookup of fms:FmsReadRequest to the base UpdateAttribute overload.
            bool result = this.UpdateAttribute("fftypes:communicationReference", communicationReference, "fms:FmsReadRequest");          

            if (!result)
            {
                Log.Error("FFH1ReadRequest::SetCommunicationReference: Failed to Update communicationReference attribute");
            }

            return result;
        }
        #endregion PrivateHelpers

        #endregion Methods

    }
}
