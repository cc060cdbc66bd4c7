using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Edits a device status XML document through the FdtXmlParser base, which is built from the
    /// schema at the given path.
    /// </summary>
    public class DeviceStatus : FdtXmlParser
    {
        /// <summary>
        /// c' tor
        /// </summary>
        public DeviceStatus(string schemaPath)
            : base(schemaPath)
        { }

        /// <summary>
        /// This method is used for updating the status flag
        /// </summary>
        /// <param name="statusFlag">updated status flag</param>
        /// <returns>true if sucessfull</returns>
        public bool SetStatusFlag(string statusFlag)
        {
            bool rc = false;

            // The attribute name carries the fdt prefix while deviceInitiatedCommunication below
            // does not; the two should not be made to match without checking the schema.
            rc = UpdateAttribute("fdt:statusFlag", statusFlag, "DtmDeviceStatus");
            if (!rc)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusFlag: Failed to Update statusFlag attribute");
            }
            return rc;
        }

        /// <summary>
        /// Sets the deviceInitiatedCommunication attribute on DtmDeviceStatus; returns false and
        /// logs when UpdateAttribute reports a failure.
        /// </summary>
        public bool SetDeviceInitiatedCommunication(string deviceInitiatedCommunication)
        {
            bool rc = false;

            rc = UpdateAttribute("deviceInitiatedCommunication", deviceInitiatedCommunication, "DtmDeviceStatus");
            if (!rc)
            {
                // The log shows the value that failed, not the attribute name.
                SOLRELIO.Log.Error(string.Format("DeviceStatus::SetDeviceInitiatedCommunication: Failed to Update {0} attribute", deviceInitiatedCommunication));
            }
            return rc;
        }


        /// <summary>
        /// This method sets the status entry for the Device. It is adding an new element
        /// </summary>
        /// <param name="index">the index of the entry </param>
        /// <param name="name">Name of the Entry</param>
        /// <param name="descriptor">Description</param>
        /// <returns>true if sucessfull</returns>
        public bool SetStatusEntry(int index, string name, string descriptor)
        {
            // Holds false until the first attribute is added, so either failed CreateElement call
            // returns false.
            bool rc = false;
            // Enumeration entry Element
            var enumeratorEntryElement = CreateElement("fdt:StatusInformation");
            if (enumeratorEntryElement == null)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusEntry: Failed to create StatusInformation element.");
                return rc;
            }

            // Elements are built first and attached only at the end, so an early return leaves the
            // document unchanged.
            var enumerationEntry = CreateElement("fdt:EnumeratorEntry");
            if (enumerationEntry == null)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusEntry: Failed to create EnumeratorEntry element.");
                return rc;
            }

            // Add index attribute
            rc = AddAttribute("index", index.ToString(), enumerationEntry);
            if (!rc)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusEntry: Failed to Add index attribute, Returning False");
                return rc;
            }

            // Add name attribute
            rc = AddAttribute("name", name, enumerationEntry);
            if (!rc)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusEntry: Failed to Add name attribute, Returning False");
                return rc;
            }

            // Add descriptor attribute
            rc = AddAttribute("descriptor", descriptor, enumerationEntry);
            if (!rc)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusEntry: Failed to Add descriptor attribute, Returning False");
                return rc;
            }

            // Attach Enumeration entry to EnumerationEntry Element
            enumeratorEntryElement.Add(enumerationEntry);

            // Attach EnumerationEntry Element to Current Node
            var currentElement = GetElement("DtmDeviceStatus");
            // If DtmDeviceStatus is missing the built entry is discarded and false returned, even
            // though every attribute was added.
            if (currentElement == null)
            {
                SOLRELIO.Log.Error("DeviceStatus::SetStatusEntry: Failed to get DtmDeviceStatus Xelement.");
                // rc is still true here from the last AddAttribute, so it has to be reset for the
                // missing parent to be reported as a failure.
                rc = false;
            }
            else
            {
                // Each call appends a new StatusInformation element; an existing entry with the
                // same index is neither replaced nor checked for.
                currentElement.Add(enumeratorEntryElement);
            }

            // True only when all three attributes were added and the entry was attached under
            // DtmDeviceStatus.
            return rc;
        }
    }
}
