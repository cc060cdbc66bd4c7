
/*
 * Writes vendor version details and the basic channel's tag and id into an FDT XML document held
 * by the FdtXmlParser base class, which is built from a schema path. Each setter passes an
 * attribute name, a value and an owning element name to the inherited UpdateAttribute. A failed
 * update is only logged and the remaining updates still run, so neither method reports success or
 * failure to its caller.
 */
namespace SOLRELIO.DTM
{
    public class BasicChannelParameter : FdtXmlParser
    {
        #region Constructor
        public BasicChannelParameter(string schemaPath) : base(schemaPath) { }
        #endregion

        #region Member Functions  
        /// <summary>
        /// All four attributes go on the fdt:VersionInformation element in the order name, vendor,
        /// version, date, and a failure in one does not stop the later ones.
        /// </summary>
        public void SetVendorInformation(string dtmName, string vendorName, string dtmVersion, string date)
        {
            bool success = UpdateAttribute("name", dtmName, "fdt:VersionInformation");
            if (!success)
            {
                Log.Error(string.Format("BasicChannelParameter::SetVendorInformation: Failed to update the {0} attribute", dtmName));
            }

            success = UpdateAttribute("vendor", vendorName, "fdt:VersionInformation");
            if (!success)
            {
                Log.Error(string.Format("BasicChannelParameter::SetVendorInformation: Failed to update the {0} attribute", vendorName));
            }

            success = UpdateAttribute("version", dtmVersion, "fdt:VersionInformation");
            if (!success)
            {
                Log.Error(string.Format("BasicChannelParameter::SetVendorInformation: Failed to update the {0} attribute", dtmVersion ));    
            }

            success = UpdateAttribute("date", date, "fdt:VersionInformation");
            if (!success)
            {
                Log.Error(string.Format("BasicChannelParameter::SetVendorInformation: Failed to update the {0} attribute", date));
            }
        }

        /// <summary>
        /// Here the attribute names carry the fdt: prefix while the element name FDTBasicChannel
        /// has none; both strings are passed to UpdateAttribute as given.
        /// </summary>
        public void SetBasicChannel(string tag, string id)
        {
            bool success = UpdateAttribute("fdt:tag", tag, "FDTBasicChannel");
            if (!success)
            {
                Log.Error(string.Format("BasicChannelParameter::SetVendorInformation: Failed to update the {0} attribute", tag));
            }

            success = UpdateAttribute("fdt:id", id, "FDTBasicChannel");
            if (!success)
            {
                Log.Error(string.Format("BasicChannelParameter::SetVendorInformation: Failed to update the {0} attribute", id));
            } 
        }

        #endregion
    }
}
