namespace SOLRELIO.DTM
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// The OnlineCompare class contains methods for loading an XML and updating
    /// the XML and attributes.
    /// </summary>
    public class OnlineCompare : FdtXmlParser
    {
        /// <summary>
        /// Initializes a new instance of the OnlineCompare class.
        /// </summary>
        /// <param name="schemaPath">Schema location path.</param>
        public OnlineCompare(string schemaPath) : base(schemaPath)
        {
        }
        #region Public Methods (3)

        /// <summary>
        /// The SetStatusFlag method is used to update the status flag in the XML.
        /// </summary>
        /// <param name="statusFlag">Status flag value.</param>
        /// <returns>A Boolean value indicating whether the status flag has been successfully
        /// updated in the XML.</returns>
        public bool SetStatusFlag(string statusFlag)
        {
            // Whatever UpdateAttribute returns is what gets returned here, so the initial false is
            // never used.
            bool status = false;

            // Update Status Flag attribute.
            status = this.UpdateAttribute("statusFlag", statusFlag, "CompareResult");
            if (!status)
            {
                Log.Error("OnlineCompare::SetStatusFlag: Failed to Update statusFlag Attribute");
            }
            return status;
        }

        /// <summary>
        /// The SetStatusEntry method is used to update the status entry in the XML.
        /// </summary>
        /// <param name="index">Status index.</param>
        /// <param name="name">Status name.</param>
        /// <param name="descriptor">Status description.</param>
        /// <returns>A Boolean value indicating whether status has been successfully entered.</returns>
        public bool SetStatusEntry(int index, string name, string descriptor)
        {
            bool status = false;
            XElement statusInformationElem = null;

            // Get the Comapre Result element.
            XElement compareResultElement = this.GetElement("CompareResult");
            if (compareResultElement == null)
            {
                Log.Error("OnlineCompare::SetStatusEntry: Failed to get CompareResult Element");
                status = false;
                return status;
            }

            // Get the status information element.
            statusInformationElem = this.GetElement("fdt:StatusInformation", compareResultElement);
            if (statusInformationElem == null)
            {
                // If not available, create and add to the compare result element.
                statusInformationElem = this.CreateElement("fdt:StatusInformation");
                if (statusInformationElem == null)
                {
                    Log.Error("OnlineCompare::SetStatusEntry: Failed to Create fdt:StatusInformation Element");
                    return status;
                }
                // The container is attached before the entry is built. If building the entry
                // fails, an empty StatusInformation element is left behind.
                compareResultElement.Add(statusInformationElem);
            }

            // Now create the enumerator entry element.
            XElement enumeratorEntryElement = this.CreateElement("fdt:EnumeratorEntry");
            if (enumeratorEntryElement == null)
            {
                Log.Error("OnlineCompare::SetStatusEntry: Failed to Create the fdt:EnumeratorEntry Element");
                return status;
            }

            // Set the enumerator entry index value.
            status = this.AddAttribute("index", index.ToString(), enumeratorEntryElement);
            if (!status)
            {
                Log.Error("OnlineCompare::SetStatusEntry: Failed to Add the index Attribute");
                return status;
            }

            // Set the enumerator entry name.
            status = this.AddAttribute("name", name, enumeratorEntryElement);
            if (!status)
            {
                Log.Error("OnlineCompare::SetStatusEntry: Failed to Add the name Attribute");
                return status;
            }

            // Set the enumerator entry descriptor value.
            status = this.AddAttribute("descriptor", descriptor, enumeratorEntryElement);
            if (!status)
            {
                Log.Error("OnlineCompare::SetStatusEntry: Failed to Add the descriptor Attribute");
                return status;
            }
            // Indexes are not checked for duplicates. Calling this twice with the same index adds
            // two entries.
            statusInformationElem.Add(enumeratorEntryElement);
            return status;
        }

        /// <summary>
        /// The SetCommunicationError method is used to update the communication
        /// error in to the compare result XML.
        /// </summary>
        /// <param name="errorMsg">Error message.</param>
        /// <param name="tag">Device tag name.</param>
        /// <returns>A Boolean value indicating whether the communication error
        /// has been successfully updated in the XML.</returns>
        public bool SetCommunicationError(string errorMsg, string tag)
        {
            bool status = false;

            // Create child element >> CommunicationError.
            XElement comErrElement = this.CreateElement("fdt:CommunicationError");
            if (comErrElement == null)
            {
                Log.Error("OnlineCompare::SetCommunicationError: Unable to create CommunicationError element.");
                return status;
            }

            // Set the message attribute.
            status = this.AddAttribute("communicationError", errorMsg, comErrElement);
            if (!status)
            {
                Log.Error("OnlineCompare::SetCommunicationError: Unable to set communicationError  attribute.");
                return status;
            }

            // Set the Device Tag attribute.
            status = this.AddAttribute("tag", tag, comErrElement);
            if (!status)
            {
                Log.Error("OnlineCompare::SetCommunicationError: Unable to set tag attribute.");
                return status;
            }

            // Remove CompareResult element.
            status = this.RemoveElement("CompareResult");
            if (!status)
            {
                Log.Error("OnlineCompare::SetCommunicationError: Failed to remove CompareResult Element, Retrurning False.");
                return status;
            }

            // Add child to the fdtRootnode.
            if (this._FDTRootNode == null)
            {
                status = false;
                return status;
            }
            this._FDTRootNode.Add(comErrElement);
            return status;
        }
        #endregion Public Methods
    }
}
