/*
 * Fills in the header of an FDT print document. LoadFromFile loads an XML template through the
 * FdtXmlParser base and records the namespace bound to the "fdt" prefix. SetHeader then writes a
 * localized title and the DTM's identification fields into attributes of the root node, the
 * fdt:VersionInformation element and the GraphicReference element. The injected device supplies
 * both the resource provider used for localization and the operation mode that decides the offline
 * prefix. SetHeader works on _FDTRootNode, so it expects a document to have been loaded first.
 */
namespace SOLRELIO.DTM
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using SOLRELIO.Common;

    /// <summary>
    /// The DocumentInstance class contains methods for loading an XML and setting
    /// header details.
    /// </summary>
    public class DocumentInstance : FdtXmlParser
    {
        /// <summary>
        /// Set only after a successful LoadFromFile; it is null until then, and also null if the
        /// template declares no "fdt" prefix.
        /// </summary>
        private XNamespace _FdtNameSpace;
        private SOLRELIO.Localization.IResourceProvider _ResourceProvider;
        private DtmInfo _DtmInfo;
        private SOLRELIO.DTMDevice.IServerDevice _Device;

        /// <summary>
        /// The device is dereferenced right away, so it must not be null; dtmInfo may be null,
        /// which makes SetHeader return false.
        /// </summary>
        public DocumentInstance(SOLRELIO.DTMDevice.IServerDevice device, DtmInfo dtmInfo, string schemaPath) : base(schemaPath)
        {
            this._Device = device;
            // The provider is taken from the device once here, and SetHeader uses this stored
            // reference for every localized string.
            this._ResourceProvider = this._Device.ResourceProvider;
            this._DtmInfo = dtmInfo;
        }

        public override bool LoadFromFile(string xmlFilePath)
        {
            bool status = base.LoadFromFile(xmlFilePath);
            if (status)
            {
                // Read only when the base load succeeded, so a failed load leaves the previous
                // namespace value in place.
                this._FdtNameSpace = this._FDTRootNode.GetNamespaceOfPrefix("fdt");
            }
            else
            {
                Log.Error(String.Format("DocumentInstance::LoadFromFile: Failed to load xml resource file from the path {0}", xmlFilePath));
            }
            return status;
        }

        /// <summary>
        /// The SetHeader method is used to set the header section of the print result.
        /// </summary>
        /// <param name="groupDefinition"> Print definition whose label is used as the title.</param>
        /// <returns>A Boolean value indicating whether the header has been successfully set.</returns>
        public bool SetHeader(SOLRELIO.Common.PrintDefinition groupDefinition)
        {
            // Stays false and is returned unchanged when the DTM info check below fails.
            bool status = false;
            String header = string.Empty;

            // Check Parameters.
            if (this._DtmInfo == null)
            {
                Log.Error("DocumentInstance::SetHeader: DeviceDefinition pointer is NULL, Returning False");
                return status;
            }

            // Get Group definition name to set header section.
            string name = this._ResourceProvider.GetString(groupDefinition.Label);

            //prefix Offline with the heading, if Device is not in Online.
            if (this._Device.OperationMode == OperationMode.Offline)
            {
                // The offline text is joined to the title with no separator. For example, if
                // "res_Offline" resolves to "Offline " and the label resolves to "Settings", the
                // title becomes "Offline Settings".
                name = this._ResourceProvider.GetString("res_Offline") + name;
            }

            //Update Attribute Values.
            status = this.UpdateAttribute("title", name, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the title attribute");
            }

            // Each update reassigns status, and a failure is only logged, so the remaining
            // attributes are still attempted.
            status = this.UpdateAttribute("fdt:classificationId", this._DtmInfo.ClassificationID, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the fdt:classificationId attribute");
            }

            status = this.UpdateAttribute("fdt:manufacturerId", this._DtmInfo.ManufacturerID, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the fdt:manufacturerId attribute");
            }

            status = this.UpdateAttribute("fdt:deviceTypeId", this._DtmInfo.DeviceTypeID, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the fdt:deviceTypeId attribute");
            }

            status = this.UpdateAttribute("fdt:descriptor", this._DtmInfo.Descriptor, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the fdt:descriptor attribute");
            }

            // The same Date value is written twice: here on the root, and later as the date
            // attribute of fdt:VersionInformation.
            status = this.UpdateAttribute("fdt:date", this._DtmInfo.Date, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the fdt:date attribute");
            }

            status = this.UpdateAttribute("dtmi:deviceTypeInformation", this._DtmInfo.DeviceTypeInformation, this._FDTRootNode);
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the dtmi:deviceTypeInformation attribute");
            }

            // The two-argument lookups pass the element name as a string, so a template without
            // fdt:VersionInformation or GraphicReference makes these updates fail and log.
            status = this.UpdateAttribute("name", this._DtmInfo.Name, "fdt:VersionInformation");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the name attribute");
            }

            status = this.UpdateAttribute("vendor", this._DtmInfo.VendorName, "fdt:VersionInformation");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the vendor attribute");
            }

            status = this.UpdateAttribute("version", this._DtmInfo.Version, "fdt:VersionInformation");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the version attribute");
            }

            status = this.UpdateAttribute("date", this._DtmInfo.Date, "fdt:VersionInformation");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the date attribute");
            }

            status = this.UpdateAttribute("descriptor", this._DtmInfo.Descriptor, "fdt:VersionInformation");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the descriptor attribute");
            }

            // GraphicReference gets the DTM name as its title, not the localized group title that
            // the root received.
            status = this.UpdateAttribute("title", this._DtmInfo.Name, "GraphicReference");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the title attribute");
            }

            status = this.UpdateAttribute("fdt:descriptor", this._DtmInfo.Descriptor, "GraphicReference");
            if (!status)
            {
                Log.Error("DocumentInstance::SetHeader: Failed to Update the fdt:descriptor attribute");
            }

            // The serialized root is used only for the debug log below.
            header = this._FDTRootNode.ToString();
            Log.Debug(String.Format("DocumentInstance::SetHeader: printing Header {0}", header));
            // Only the outcome of the last update, fdt:descriptor on GraphicReference, is
            // returned; earlier failures show up only in the log.
            return status;
        }

        /// <summary>
        /// The GetStatus method converts a status code to a string values that
        /// represent success or failure.
        /// </summary>
        /// <param name="statusCode"> Variable status code.</param>
        /// <returns> Status in string format.</returns>
        private string GetStatus(StatusCode statusCode)
        {
            string printStatus = string.Empty;
            // Any code that IsGood rejects becomes "error", so warning-like codes are not
            // distinguished from failures.
            if (SOLRELIO.Common.StatusCode.IsGood(statusCode))
            {
                printStatus = "ok";
            }
            else
            {
                printStatus = "error";
            }
            return printStatus;
        }
    }
}
