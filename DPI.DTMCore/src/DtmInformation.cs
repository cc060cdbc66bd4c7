using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// DtmInformation Class Fetch & Sets data to DTM Information xml file
    /// Classname          : DtmInformation
    /// Base Class         : FdtXmlParser
    /// Description        : This class Fetch & Sets data to DTM Information xml file
    /// </summary>
    public class DtmInformation : FdtXmlParser
    {
        /// <summary>
        /// Zero means the file uses the schema without release/build and device type ID attributes;
        /// any non-zero value enables writing them.
        /// </summary>
        private int _FdtReleaseVersion;
        /// <summary>
        /// Empty until a load reaches the VersionInformation name. A later load that fails at the
        /// base parse or at a missing VersionInformation element keeps the previous name. A load
        /// that finds an empty name overwrites it with what GetAttribute returned.
        /// </summary>
        public string DtmName
        {
            get { return _DtmName; }
        }

        private string _DtmName = string.Empty;
        #region Constructor
        /// <summary>
        /// The release version is fixed for the lifetime of the object. UpdateFDTVersion and
        /// AddDeviceDtmType read it on every call to decide whether the release, build, path and
        /// device type ID attributes are written.
        /// </summary>
        public DtmInformation(string schemaPath, int fdtReleaseVersion) : base(schemaPath)
        {
            _FdtReleaseVersion = fdtReleaseVersion;
        }
        #endregion Constructor

        #region Member Functions
        /// <summary>
        /// Load the xml into XDocument object.
        /// </summary>
        /// <param name="xmlFilePath">The XML file</param>
        public override bool LoadFromFile(string xmlFilePath)
        {
            //Load the xml
            bool result = base.LoadFromFile(xmlFilePath);
            // A base parse failure returns before VersionInformation is inspected, so DtmName is
            // not touched.
            if (!result)
            {
                Log.Error(string.Format("DtmInformation::LoadFromFile:Faile to load the xml {0}", xmlFilePath));
                return false;
            }

            //Get the DTM name to identify the core dtm
            XElement versionInfoNode = GetElement("fdt:VersionInformation");
            if (versionInfoNode == null)
            {
                Log.Error("DtmInformation::LoadFromFile:Unable to get versionInformation element, returning false");
                return false;
            }

            // The name is stored only after a successful load; it stays at its previous value when
            // loading fails before this point.
            _DtmName = GetAttribute("name", versionInfoNode);

            // A file without a VersionInformation name is treated as a failed load even though the
            // XML itself was parsed.
            if (string.IsNullOrEmpty(_DtmName))
            {
                Log.Error("DtmInformation::LoadFromFile:Faile to get the attribute name from fdt:VersionInformation, returning false");
                return false;
            }

            // Reaching this point means every check passed, so the value returned here is always
            // true.
            return result;
        }

        /// <summary>
        /// This function Update the version attributes
        /// </summary>
        /// <param name="majorVersion">Major version of the fdt</param>
        /// <param name="minorVersion">Minor version of the fdt</param>
        /// <param name="release">release version of the fdt</param>
        /// <param name="build">build version of the fdt</param>
        public bool UpdateFDTVersion(int majorVersion, int minorVersion, int release = 0, int build = 0)
        {
            // With a non-zero release version, release and build are written before major and
            // minor, and any failure returns at once. Attributes written by earlier steps stay in
            // the document, so a failed minor update leaves the new release, build and major in
            // place.
            bool isUpdated = false;
            //update release version based FDT release version
            if (_FdtReleaseVersion != 0)
            {
                // Release and build go through AddAttribute, while major and minor below go
                // through UpdateAttribute. With the default arguments the text "0" is written for
                // both release and build.
                isUpdated = AddAttribute("release", release.ToString(), "FDTVersion");

                if (!isUpdated)
                {
                    Log.Error(string.Format("DtmInformation::UpdateFDTVersion: Failed to Add the {0} attribute, Returning False",release));
                    return isUpdated;
                }

                isUpdated = AddAttribute("build", build.ToString(), "FDTVersion");
                if (!isUpdated)
                {
                    Log.Error(string.Format("DtmInformation::UpdateFDTVersion: Failed to Add the {0} attribute, Returning False", build));
                    return isUpdated;
                }
            }
            // Update the attribute major
            isUpdated = UpdateAttribute("major",
                                        majorVersion.ToString(), 
                                        "FDTVersion");
            if (!isUpdated)
            {
                Log.Error(string.Format("DtmInformation::UpdateFDTVersion: Failed to Update the {0} attribute, Returning False", majorVersion));
                return isUpdated;
            }
            // Update the attribute minor
            isUpdated = UpdateAttribute("minor",
                                         minorVersion.ToString(),
                                         "FDTVersion");
            if (!isUpdated)
            {
                Log.Error(string.Format("DtmInformation::UpdateFDTVersion: Failed to Update the {0} attribute, Returning False", minorVersion));
                return isUpdated;
            }
           
            // True here only when every attempted step succeeded.
            return isUpdated;
        }

        /// <summary>
        /// Returns the outcome of the last step attempted; intermediate failures are logged and
        /// overwritten by later results, so true does not mean every attribute was added.
        /// </summary>
        public bool AddDeviceDtmType(SOLRELIO.Common.DataSourceDefinition dataSourceDefinition, SOLRELIO.Common.DeviceDefinition deviceDefinition, string deviceIconPath, string dtmDevTypeID, string deviceTypeInfo = null,string deviceTypeInfoPath = null)
        {
            bool result = false;

            // Both definitions are needed. The device code and sub device type select the element,
            // and the device definition also supplies the dtmDevTypeIDVersion value.
            if (dataSourceDefinition == null || deviceDefinition == null)
            {
                Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add Device DTM types. DTM Device definition is Null.");
                return result;
            }

            //Get the device type element
            XElement deviceType = GetDtmDeviceType(deviceDefinition.DeviceCode, dataSourceDefinition.SubDeviceType);
            // No matching device type returns false without logging here.
            if (deviceType == null)
            {
                return result;
            }

            //Add deviceTypeInformation attribute when it is given
            if (!string.IsNullOrEmpty(deviceTypeInfo))
            {
                //Add Device Type information
                result = AddAttribute("deviceTypeInformation",
                                        deviceTypeInfo,
                                        deviceType);
                // deviceTypeInformation is written for any release version, whereas the path
                // attribute below is written only when the release version is non-zero.
                if (!result)
                {
                    Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add the deviceTypeInformation attribute");
                }
            }
            //Add deviceTypeInformationPath in FDT Release exists
            if (!string.IsNullOrEmpty(deviceTypeInfoPath) && (_FdtReleaseVersion != 0))
            {
                //Add Device Type information path
                result = AddAttribute("deviceTypeInformationPath",
                                        deviceTypeInfoPath,
                                        deviceType);
                if (!result)
                {
                    Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add the deviceTypeInformationPath attribute");
                }
            }
                
            //update dtmDevTypeID & dtmDevTypeIDVersion only when FDT release version is not 0
             if(_FdtReleaseVersion != 0)
            {

                //Add Device DTM Type ID
                result = AddAttribute("dtmDevTypeID",
                                        dtmDevTypeID,
                                        deviceType);
                if (!result)
                {
                    Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add the dtmDevTypeID attribute");
                }

                //Add DevciceDTM Device ID
                if (string.IsNullOrEmpty(deviceDefinition.DeviceType))
                {
                    Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add Device DTM type. DeviceType attribute not found in device registry.");
                    return result;
                }
                result = AddAttribute("dtmDevTypeIDVersion",
                                        deviceDefinition.DeviceType,
                                        deviceType);
                if (!result)
                {
                    Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add the dtmDevTypeIDVersion attribute");
                }
            }
            //Add Device Icon
            XElement deviceIcon = GetElement("fdt:DeviceIcon", deviceType);
            // A missing DeviceIcon element returns whatever the previous step produced, which may
            // be true.
            if (deviceIcon == null)
            {
                Log.Error("DtmInformation::AddDeviceDtmType: Failed to Create the fdt:DeviceIcon attribute, Returning False");
                return result;
            }
            // Add the attribute path
            result = UpdateAttribute("path",
                                                      deviceIconPath,
                                                      deviceIcon);
            // A failed icon path update is logged but still reported as success.
            if (!result)
            {
                result = true;
                Log.Error("DtmInformation::AddDeviceDtmType: Failed to Add path attribute");
            }

            return result;
        }

        /// <summary>
        /// Get the DTM deviceType from DTM information file
        /// </summary>
        /// <param name="deviceTypeCode">Device type Id related to selected device(ex:HART,BRAIN)</param>
        /// <param name="subDeviceTypeCode">subDeviceTypeCode related to selected device</param>
        public XElement GetDtmDeviceType(string deviceTypeCode, string subDeviceTypeCode)
        {
            // This element is looked up without the fdt prefix that the other lookups in this
            // class use. A missing element yields null without a log entry.
            XElement deviceTypes = GetElement("DtmDeviceTypes");
            if (deviceTypes == null)
            {
                return null;
            }

            XElement selectedDeviceType = null;
            //Search the deviceTypes node for the matching device type
            foreach (XElement dtmType in deviceTypes.Elements())
            {
                // Only direct children are examined, in document order. The first one matching
                // both codes is returned.
                string typeId = GetAttribute("deviceTypeId", dtmType);
                string subTypeId = GetAttribute("subDeviceType", dtmType);
                // One child lacking either attribute aborts the whole search with null, even if a
                // later child would match.
                if (string.IsNullOrEmpty(typeId) || string.IsNullOrEmpty(subTypeId))
                {
                    Log.Error("DtmInformation::GetDtmDeviceType:Failed to get DtmDeviceTypeID, unable to retrieve device TypeID attribute");
                    return null;
                }
                // string.Equals is ordinal and case-sensitive, so "hart" does not match "HART". A
                // null code never matches, because Equals(null) returns false.
                if (typeId.Equals(deviceTypeCode) && subTypeId.Equals(subDeviceTypeCode))
                {
                    selectedDeviceType = dtmType;
                    break;
                }
            }
            return selectedDeviceType;
        }

        /// <summary>
        /// Get the Supported Bus Categories from DTM information file
        /// </summary>
        public Dictionary<string, string> GetSupportedBusCategories()
        {
            // The dictionary is never null; a missing BusCategories element yields an empty one.
            Dictionary<string, string> busCategories = new Dictionary<string, string>();

            XElement rootElement = GetElement("fdt:BusCategories");
            if (rootElement == null)
            {
                Log.Error("DtmInformation::GetSupportedBusCategories:Failed to get protocolID, rootElement (BusCategories) is null");
                return busCategories;
            }

            foreach(XElement busCategory in rootElement.Elements())
            {
                if(busCategory != null)
                {
                    string busCategoryInfo = GetAttribute("busCategoryName", busCategory);
                    // Empty names or IDs are only logged and still added, so an empty key can
                    // appear in the result.
                    if (string.IsNullOrEmpty(busCategoryInfo))
                    {
                        Log.Error("DtmInformation::GetSupportedBusCategories:Failed to get busCategoryInformation, busCategoryName is empty");
                    }

                    string busCategoryId = GetAttribute("busCategory", busCategory);
                    if (string.IsNullOrEmpty(busCategoryId))
                    {
                        Log.Error("DtmInformation::GetSupportedBusCategories:Failed to get busCategoryInformation, busCategoryID is empty");
                    }
                    // Only the first entry for a given name is kept; later entries with the same
                    // name, including further empty names, are skipped.
                    if (busCategoryInfo != null && !busCategories.ContainsKey(busCategoryInfo))
                    {
                        // Keys are bus category names and values are their bus category IDs, so
                        // callers look up an ID by its name.
                        busCategories.Add(busCategoryInfo, busCategoryId);
                    }
                }
            }

            return busCategories;
        }

        #endregion


    }
}
