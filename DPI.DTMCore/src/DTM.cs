using System;
using System.Collections.Generic;
using System.Linq;
namespace SOLRELIO.DTM {
    /// <summary>
    /// This class gives access to all information about the device like Manufacturer ID and Device type Id, DTM Device Type ID, Supported Business categories and more
    /// </summary>
    public class DeviceType : FdtXmlParser {
        /// <summary>
        /// Constructor for Device Type
        /// </summary>
        /// <param name="schemaPath">Schema File Path</param>
        public DeviceType(string schemaPath)
            : base(schemaPath) {
        }

        /// <summary>
        /// Method to load the xml file data
        /// </summary>
        /// <param name="xmlString">XML string</param>
        /// <returns>Returns true if successful or false</returns>
        public override bool LoadXml(string xmlString) {
            // A null xmlString throws NullReferenceException at the Contains check below, before
            // the base load runs.
            var stringToParse = xmlString;
            // The default namespace declaration is stripped before parsing. If it stayed, every
            // unprefixed element in the document would belong to that namespace. If the
            // declaration is absent, the string is parsed unchanged and the miss is only logged.
            if (xmlString.Contains(@"xmlns=""x-schema:DTMInitSchema.xml""")) {
                // Only this exact double-quoted spelling is recognised, so a single-quoted or
                // differently spaced declaration is left in place. Replace removes every
                // occurrence of the text, not only the one on the root element.
                stringToParse = xmlString.Replace(@"xmlns=""x-schema:DTMInitSchema.xml""", string.Empty);
            }
            else {
                Log.Error("FDT1.2.1: DeviceType::LoadXml:String not found");
            }
            // The base load runs on the stripped string, not on the original xmlString.
            var bRetVal = base.LoadXml(stringToParse);
            if (bRetVal) {
                // A document that parses but has no fdt:DtmDeviceType node still makes LoadXml
                // return false, so callers can treat true as "this is a device type document".
                var xeRootElement = GetElement("fdt:DtmDeviceType"); //Find DtmDeviceType node
                if (xeRootElement == null) {
                    // Nothing here undoes the base load, so the parsed document stays loaded even
                    // though false is returned.
                    bRetVal = false;
                }
            }
            else {
                // A failed base load is logged at Info level, not Error.
                Log.Info("FDT1.2.1: DeviceType :: LoadXml - Failed to load xml.");
            }
            return bRetVal;
        }

        /// <summary>
        /// Method that returns the list of supported protocols by this DTM
        /// </summary>
        /// <returns>Protowol list</returns>
        public List<SupportedProtocols> GetSupportedBusCategories() {
            // The method never returns null. Callers get an empty list when nothing usable is
            // found.
            var protocol = new List<SupportedProtocols>();

            //Get the Name and ID
            var xeRootElement = GetElement("fdt:BusCategories");
            if (xeRootElement == null) {
                Log.Error("FDT1.2.1: DeviceType::GetSupportedBusCategories:Failed to get protocolID, rootElement (BusCategories) is null");
                return protocol;
            }

            // Each child of fdt:BusCategories yields at most one entry. The entry is tied to the
            // fdt:CommunicationTypeEntry found under that child.
            foreach (var entry in xeRootElement.Elements()) {
                if (entry == null) {
                    continue;
                }
                var deviceTypeCategoryName = GetAttribute("busCategoryName", entry);
                // An empty busCategoryName or busCategory is only logged. The entry is still added
                // with the empty or null value.
                if (string.IsNullOrEmpty(deviceTypeCategoryName)) {
                    Log.Error("FDT1.2.1: DeviceType::GetSupportedBusCategories:Failed to get busCategoryInformation, busCategoryName is empty");
                }
                var deviceTypeCategory = GetAttribute("busCategory", entry);
                if (string.IsNullOrEmpty(deviceTypeCategory)) {
                    Log.Error("FDT1.2.1: DeviceType::GetSupportedBusCategories:Failed to get busCategoryInformation, busCategoryID is empty");
                }
                var commType = GetElement("fdt:CommunicationTypeEntry", entry);
                // Entries without a communication type element, or with an empty
                // communicationType, are left out of the result. An empty list therefore can mean
                // either a missing fdt:BusCategories or no usable entries.
                if (commType == null) {
                    Log.Info("FDT1.2.1: DeviceType::GetSupportedBusCategories: Element is null");
                    continue;
                }
                var communicationType = GetAttribute("communicationType", commType);
                if (string.IsNullOrEmpty(communicationType)) {
                    continue;
                }
                // The busCategory attribute goes into BusCategoryID, not into a property with a
                // matching name.
                var supportedProtocol = new SupportedProtocols {
                    BusCategoryID = deviceTypeCategory,
                    BusCategoryName = deviceTypeCategoryName,
                    CommunicationType = communicationType
                };
                protocol.Add(supportedProtocol);
            }
            return protocol;
        }

        /// <summary>
        /// Method that returns the supported language list for this DTM
        /// </summary>
        /// <returns>Language list</returns>
        public List<long> GetSupportedLanguages() {
            // The result keeps document order and may contain duplicates or several -1 values.
            var language = new List<long>();
            //Get the list of languages.
            var xeRootElement = GetElement("fdt:SupportedLanguages");
            //Validate Root element
            if (xeRootElement == null || xeRootElement.Elements() == null) {
                Log.Error("DeviceType::GetSupportedLanguages: languages attribute is NULL,failed to get fdt:SupportedLanguages Element");
                return language;
            }

            //Iterate through the list
            foreach (var languages in xeRootElement.Elements()) {
                if (languages == null) {
                    continue;
                }
                // The value is parsed as int and then widened to long when added. Text beyond the
                // int range fails the parse.
                var iLanguage = -1;

                //Get the Attribute 
                var strLanguage = GetAttribute("languageId", languages);
                // Entries with a missing or empty languageId are skipped entirely and add nothing
                // to the list.
                if (string.IsNullOrEmpty(strLanguage)) {
                    continue;
                }
                // A languageId that is present but not numeric is still added, as -1. For example,
                // "abc" adds -1, while an empty value adds nothing.
                if (!int.TryParse(strLanguage, out iLanguage)) {
                    Log.Error("DeviceType::GetSupportedLanguages: Failed to parse the languageID attribute");
                    iLanguage = -1;
                }
                language.Add(iLanguage);
            }
            return language;
        }

        /// <summary>
        /// Method that returns the DTMDeviceTypeID
        /// </summary>
        /// <returns>strDtmDeviceTypeID attribute</returns>
        public string GetDtmDeviceTypeID() {
            string strDtmDeviceTypeID = null;
            // The initial null is overwritten at once, so callers receive exactly what
            // GetAttribute returns for a missing attribute.
            strDtmDeviceTypeID = GetAttribute("dtmDevTypeID", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strDtmDeviceTypeID)) {
                Log.Error("DeviceType::GetDtmDeviceTypeID: deviceTypeID attribute is NULL,failed to get dtmDevTypeID Element");
            }
            return strDtmDeviceTypeID;
        }

        /// <summary>
        /// Method that returns the vendor name for this DTM
        /// </summary>
        /// <returns>attribute vendorName</returns>
        public string GetVendorName() {
            string strVendorName = null;
            strVendorName = GetAttribute("vendor", "fdt:VersionInformation");
            if (string.IsNullOrEmpty(strVendorName)) {
                Log.Error("DeviceType::GetVendorName: vendorName attribute is NULL,failed to get vendor Element");
            }
            return strVendorName;
        }

        /// <summary>
        /// Method that returns the descriptor for this DTM
        /// </summary>
        /// <returns>attribute descriptor</returns>
        public string GetDeviceDescriptor() {
            //Get Device Descriptor
            string strDeviceDescriptor = null;
            strDeviceDescriptor = GetAttribute("descriptor", "fdt:VersionInformation");
            if (string.IsNullOrEmpty(strDeviceDescriptor)) {
                Log.Error("DeviceType::GetDeviceDescriptor: descriptor attribute is NULL,failed to get descriptor Element");
            }
            return strDeviceDescriptor;
        }

        /// <summary>
        /// Method that returns the Manufacturer ID
        /// </summary>
        /// <returns>strmanufacturerId attribute</returns>
        public string GetManufacturerID() {
            string strmanufacturerId = string.Empty;
            // The string.Empty start value is replaced by the GetAttribute result before it can be
            // returned. Both return paths yield that same result.
            strmanufacturerId = GetAttribute("manufacturerId", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strmanufacturerId)) {
                Log.Error("DeviceType::GetManufacturerID: strmanufacturerId attribute is NULL,failed to get manufacturerId Element");
                return strmanufacturerId;
            }
            return strmanufacturerId;
        }
        /// <summary>
        /// Method that returns the Device Type ID
        /// </summary>
        /// <returns>strDeviceTypeId attribute</returns>
        public string GetDeviceTypeID() {
            string strDeviceTypeId = string.Empty;
            // As in GetManufacturerID, the value returned on both paths is the GetAttribute
            // result.
            strDeviceTypeId = GetAttribute("deviceTypeId", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strDeviceTypeId)) {
                Log.Error("DeviceType::GetDeviceTypeID: strdeviceTypeId attribute is NULL,failed to get deviceTypeId Element");
                return strDeviceTypeId;
            }
            return strDeviceTypeId;
        }

        /// <summary>
        /// Method that returns the DTM Device Type ID Version
        /// </summary>
        /// <returns>strdtmDevTypeIDVersion attribute</returns>
        public int GetDtmDevTypeIDVersion() {
            // -1 is returned both when the attribute is missing and when it is not a valid int. A
            // caller cannot tell the two cases apart from the result.
            var iDtmDevTypeIDVersion = -1;
            var strDtmDevTypeIDVersion = GetAttribute("dtmDevTypeIDVersion", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strDtmDevTypeIDVersion)) {
                Log.Error("DeviceType::GetDtmDevTypeIDVersion: strdtmDevTypeIDVersion attribute is NULL,failed to get dtmDevTypeIDVersion Element");
                return iDtmDevTypeIDVersion;
            }
            // TryParse sets the out value to 0 on failure, so it is reset to -1 here.
            if (!int.TryParse(strDtmDevTypeIDVersion, out iDtmDevTypeIDVersion)) {
                Log.Error("DeviceType::GetDtmDevTypeIDVersion: Failed to parse the strdtmDevTypeIDVersion attribute");
                iDtmDevTypeIDVersion = -1;
            }
            return iDtmDevTypeIDVersion;
        }

        /// <summary>
        /// Method that returns the Date of DTM release
        /// </summary>
        /// <returns>attribute dtmDate</returns>
        public string GetDtmDate() {
            //Get DTM Date
            string strDtmDate = null;
            strDtmDate = GetAttribute("date", "fdt:VersionInformation");
            if (string.IsNullOrEmpty(strDtmDate)) {
                Log.Error("DeviceType::GetDtmDate: dtmDate attribute is NULL,failed to get date Element");
            }
            return strDtmDate;
        }

        /// <summary>
        /// Method that returns the name of the DTM
        /// </summary>
        /// <returns>attribute dtmName</returns>
        public string GetDtmName() {
            //Get DTM Name
            string strDtmName = null;
            strDtmName = GetAttribute("name", "fdt:VersionInformation");
            if (string.IsNullOrEmpty(strDtmName)) {
                Log.Error("DeviceType::GetDtmName: dtmName attribute is NULL,failed to get name Element");
            }
            return strDtmName;
        }

        /// <summary>
        /// Method that returns the version for this DTM
        /// </summary>
        /// <returns>attribute dtmVersion</returns>
        public string GetDtmVersion() {
            //Get DTM Version
            string strDtmVersion = null;
            strDtmVersion = GetAttribute("version", "fdt:VersionInformation");
            if (string.IsNullOrEmpty(strDtmVersion)) {
                Log.Error("DeviceType::GetDtmVersion: dtmVersion attribute is NULL,failed to get version Element");
            }
            return strDtmVersion;
        }

        /// <summary>
        /// Method that returns the Classification ID
        /// </summary>
        /// <returns>attribute ClassificationId</returns>
        public string GetClassificationId() {
            //Get DTM ClassificationID
            string strClassificationId = null;
            strClassificationId = GetAttribute("classificationId", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strClassificationId)) {
                Log.Error("DeviceType::GetClassificationId: classificationId attribute is NULL");
            }
            return strClassificationId;
        }

        /// <summary>
        /// Method that returns the device type information
        /// </summary>
        /// <returns>Host Help Url</returns>
        public string GetDeviceTypeInformation() {
            //Get DTM DeviceTypeInformation
            var strDeviceTypeInformation = string.Empty;
            strDeviceTypeInformation = GetAttribute("deviceTypeInformation", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strDeviceTypeInformation)) {
                Log.Error("DeviceType::GetDeviceTypeInformation: deviceTypeInformation attribute is NULL");
            }
            return strDeviceTypeInformation;
        }

        /// <summary>
        /// Method that returns the device type information path
        /// </summary>
        /// <returns>Host Info Url</returns>
        public string GetDeviceTypeInformationPath() {
            //Get DTM DeviceTypeInformation
            var strDeviceTypePath = string.Empty;
            strDeviceTypePath = GetAttribute("deviceTypeInformationPath", "fdt:DtmDeviceType");
            if (string.IsNullOrEmpty(strDeviceTypePath)) {
                Log.Error("DeviceType::GetDeviceTypeInformation: deviceTypeInformationPath attribute is NULL");
            }
            return strDeviceTypePath;
        }

        /// <summary>
        /// Method that returns the device icon path
        /// </summary>
        /// <returns>Device icon path</returns>
        public string GetDeviceIconPath() {
            //Get Device Icon, Calling the element reader for the Device Icon
            var strDeviceIconPath = string.Empty;
            //Get the Attribut
            strDeviceIconPath = GetAttribute("path", "fdt:DeviceIcon");
            if (string.IsNullOrEmpty(strDeviceIconPath)) {
                Log.Error("DeviceType::GetDeviceIconPath:Failed to get device Icon attribute, unable to get device icon path");
            }
            return strDeviceIconPath;
        }

        /// <summary>
        /// Method that returns the attribute BusCategory
        /// </summary>
        /// <returns>attribute BusCategory</returns>
        public string GetBusCategory() {
            var strReturnValue = string.Empty;
            //Get the Bus Category element
            var xeRootElement = GetElement("fdt:BusCategories");
            // Only the presence of fdt:BusCategories is checked here. The value then comes from a
            // separate lookup of fdt:BusCategory, so an empty string is returned both when the
            // container is missing and when the attribute is absent.
            if (xeRootElement == null || xeRootElement.Elements() == null) {
                Log.Error("DeviceType::GetBusCategory: BusCategories attribute is NULL,failed to get fdt:BusCategories Element");
                return strReturnValue;
            }
            //Get the BusCategory Element
            strReturnValue = GetAttribute("busCategory", "fdt:BusCategory");
            return strReturnValue;
        }

    }

    /// <summary>
    /// Class that handles to frame information of the device type
    /// </summary>
    public class FrameInformation : FdtXmlParser {
        /// <summary>
        /// Constructor to initialize the scheme path
        /// </summary>
        /// <param name="schemaPath">Schema File Path</param>
        public FrameInformation(string schemaPath)
            : base(schemaPath) {
        }

        /// <summary>
        /// Method that returns the major version of the device type
        /// </summary>
        /// <returns>Attribute major version</returns>
        public int GetMajorVersion() {
            // Major version defaults to -1 when the attribute is missing. Minor, release and build
            // default to 0 instead, so a missing major reads differently from a missing minor.
            var majorVersion = -1;
            // The version attributes are read from fdtvers:FDTVersion, which uses a different
            // prefix from the fdt: elements read by DeviceType.
            var strMajorVersion = GetAttribute("major", "fdtvers:FDTVersion");
            if (string.IsNullOrEmpty(strMajorVersion)) {
                Log.Error("FrameInformation::GetMajorVersion: strMajorVersion attribute is NULL, Failed to get major Element");
                return majorVersion;
            }
            // An unparseable major gives -1, the same value as a missing one.
            if (!int.TryParse(strMajorVersion, out majorVersion)) {
                Log.Error("FrameInformation::GetMajorVersion: Failed to parse the strMajorVersion attribute");
                majorVersion = -1;
            }
            return majorVersion;
        }

        /// <summary>
        /// Method that returns the minor version of the device type
        /// </summary>
        /// <returns>Attribute minor version</returns>
        public int GetMinorVersion() {
            // A missing minor attribute returns 0, but an unparseable one returns -1. For example,
            // no attribute gives 0, and "x" gives -1.
            var minorVersion = 0;
            var strMinorVersion = GetAttribute("minor", "fdtvers:FDTVersion");
            if (string.IsNullOrEmpty(strMinorVersion)) {
                Log.Error("FrameInformation::GetMajorVersion: strMinorVersion attribute is NULL,Failed to get minor Element");
                return minorVersion;
            }
            // TryParse leaves 0 on failure, so the value is set to -1 explicitly to mark
            // unparseable text.
            if (!int.TryParse(strMinorVersion, out minorVersion)) {
                Log.Error("FrameInformation::GetMinorVersion: Failed to parse the strMinorVersion attribute");
                minorVersion = -1;
            }
            return minorVersion;
        }

        /// <summary>
        /// Method that returns the release version of the device type
        /// </summary>
        /// <returns>Attribute ReleaseVersion</returns>
        public int GetReleaseVersion() {
            // Same rule as minor: missing gives 0, unparseable gives -1.
            var releaseVersion = 0;
            var strReleaseVersion = GetAttribute("release", "fdtvers:FDTVersion");
            if (string.IsNullOrEmpty(strReleaseVersion)) {
                Log.Error("FrameInformation::GetReleaseVersion: strReleaseVersion attribute is NULL,Failed to get release Element");
                return releaseVersion;
            }
            if (!int.TryParse(strReleaseVersion, out releaseVersion)) {
                Log.Error("FrameInformation::GetReleaseVersion: Failed to parse the strReleaseVersion attribute");
                releaseVersion = -1;
            }
            return releaseVersion;
        }

        /// <summary>
        /// Method that returns the build version of the device type
        /// </summary>
        /// <returns>BuildVersion attribute</returns>
        public int GetBuildVersion() {
            // Same rule as minor: missing gives 0, unparseable gives -1.
            var buildVersion = 0;
            var strBuildVersion = GetAttribute("build", "fdtvers:FDTVersion");
            if (string.IsNullOrEmpty(strBuildVersion)) {
                Log.Error("FrameInformation::GetReleaseVersion: strBuildVersion attribute is NULL,Failed to get build Element");
                return buildVersion;
            }
            if (!int.TryParse(strBuildVersion, out buildVersion)) {
                Log.Error("FrameInformation::GetBuildVersion: Failed to parse the strBuildVersion attribute");
                buildVersion = -1;
            }
            return buildVersion;
        }
    }

    /// <summary>
    /// Class to handle the parent information of the device type
    /// </summary>
    public class ParentInformation : FdtXmlParser {
        /// <summary>
        /// Constructor to initialize schema path
        /// </summary>
        /// <param name="schemaPath">Schema File Path</param>
        public ParentInformation(string schemaPath)
            : base(schemaPath) {
        }

        /// <summary>
        /// Method that returns the major version of the device type
        /// </summary>
        /// <returns>Attribute major version</returns>
        public int GetMajorVersion() {
            // This class reads nothing from its document. Each version getter always returns 0.
            return 0;
        }

        /// <summary>
        /// Method that returns the minor version of the device type
        /// </summary>
        /// <returns>Attribute minor version</returns>
        public int GetMinorVersion() {
            // Always 0, whatever was loaded.
            return 0;
        }

        /// <summary>
        /// Method that returns the release version of the device type
        /// </summary>
        /// <returns>Attribute ReleaseVersion</returns>
        public int GetReleaseVersion() {
            // Always 0, whatever was loaded.
            return 0;
        }

        /// <summary>
        /// Method that returns the build version of the device type
        /// </summary>
        /// <returns>BuildVersion attribute</returns>
        public int GetBuildVersion() {
            // Always 0, whatever was loaded.
            return 0;
        }
    }

    /// <summary>
    /// This class has all the itemlist for the single device read write request.
    /// </summary>
    public class SingleDeviceData : FdtXmlParser {
        /// <summary>
        /// Constructor to initialize schema path
        /// </summary>
        /// <param name="schemaPath">Schema File Path</param>
        public SingleDeviceData(string schemaPath)
            : base(schemaPath) {

        }

        /// <summary>
        /// Method that add dtm items to fill proper data at runtime
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="name">Item name</param>
        /// <param name="dataType">Item data type</param>
        /// <param name="itemType">Item dtm item type</param>
        /// <param name="label">label</param>
        /// <param name="readAccess">Read access</param>
        /// <param name="writeAccess">Write access</param>
        /// <param name="applicationDomain">Application domain</param>
        /// <param name="semanticId">Semantic ID</param>
        /// <param name="itemKind">Item Kind</param>
        /// <returns>Returns true if successful or false otherwise</returns>
        public bool AddDtmItemInfo(
            string id, string name, string dataType,
            string itemType, string label, int readAccess,
            int writeAccess, string applicationDomain, string semanticId,
            string itemKind) {
            // The item element is built completely before it is attached to DtmItemInfoList. Any
            // early return leaves the loaded document unchanged.
            var dtmItemInfoElement = CreateElement("DtmItemInfo");
            if (dtmItemInfoElement == null) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: dtmItemInfo attribute is NULL,Failed to Create the DtmItemInfo Element");
                return false;
            }
            // A failed attribute is logged and building continues. bRetVal is overwritten at each
            // step, so only the itemKind result reaches the caller.
            var bRetVal = AddAttribute("fdt:id", id, dtmItemInfoElement);
            // Attribute names are written exactly as given. fdt:id, fdt:name, fdt:dataType,
            // fdt:readAccess and fdt:writeAccess carry the prefix, while itemType, label,
            // applicationDomain, semanticId and itemKind do not.
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the id attribute");
            }
            bRetVal = AddAttribute("fdt:name", name, dtmItemInfoElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the name attribute");
            }
            bRetVal = AddAttribute("fdt:dataType", dataType, dtmItemInfoElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the dataType attribute");
            }
            bRetVal = AddAttribute("itemType", itemType, dtmItemInfoElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the itemType attribute");
            }
            bRetVal = AddAttribute("label", label, dtmItemInfoElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the label attribute");
            }
            // Access values are written with int.ToString(), so 1 becomes "1".
            bRetVal = AddAttribute("fdt:readAccess", readAccess.ToString(), dtmItemInfoElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the readAccess attribute");
            }
            bRetVal = AddAttribute("fdt:writeAccess", writeAccess.ToString(), dtmItemInfoElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the writeAccess attribute");
            }

            var semanticInformationElement = CreateElement("fdt:SemanticInformation");
            if (semanticInformationElement == null) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: semanticInformation attribute is NULL,Failed to Create the fdt:SemanticInformation Element");
                return false;
            }
            // SemanticInformation is attached before ItemKind, which fixes the child order inside
            // DtmItemInfo.
            dtmItemInfoElement.Add(semanticInformationElement);
            bRetVal = AddAttribute("applicationDomain", applicationDomain, semanticInformationElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the applicationDomain attribute");
            }
            bRetVal = AddAttribute("semanticId", semanticId, semanticInformationElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the semanticId attribute");
            }

            var itemKindElement = CreateElement("ItemKind");
            if (itemKindElement == null) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: itemKindElement attribute is NULL,Failed to Create the ItemKind Element");
                return false;
            }
            dtmItemInfoElement.Add(itemKindElement);
            bRetVal = AddAttribute("itemKind", itemKind, itemKindElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceData::AddDtmItemInfo: Failed to Add the itemKind attribute");
            }
            // If DtmItemInfoList is not in the loaded document, the finished element is dropped
            // and false is returned.
            var myElement = GetElement("DtmItemInfoList");
            // This failure is not logged, unlike the element creation failures above.
            if (myElement == null) {
                return false;
            }
            // New items are appended after any existing DtmItemInfo entries. Call
            // ClearDefaultDtmItem first to drop a template entry.
            myElement.Add(dtmItemInfoElement);
            return bRetVal;
        }

        /// <summary>
        /// Method that clears all dtm entries
        /// </summary>
        /// <returns>Returns true id success or false</returns>
        public bool ClearDefaultDtmItem() {
            var bRetVal = false;
            // The result is whatever RemoveElement reports. A false result is only logged.
            bRetVal = RemoveElement("DtmItemInfo");
            if (!bRetVal) {
                Log.Error("SingleDeviceData::ClearDefaultDtmItem: Failed to Remove the DtmItemInfo attribute");
            }
            return bRetVal;
        }

    }

    /// <summary>
    /// Class that handle single device read requests
    /// </summary>
    public class SingleDeviceReadRequest : FdtXmlParser {
        /// <summary>
        /// Constructors that initializes the schema path
        /// </summary>
        /// <param name="schemaPath">Schema File Path</param>
        public SingleDeviceReadRequest(string schemaPath)
            : base(schemaPath) {
        }
        /// <summary>
        /// Method that returns a list of item selections
        /// </summary>
        /// <returns>Returns dtm item selection list</returns>
        public List<string> GetDtmItemSelectionList() {
            // The list never returns null. An empty list covers both a missing
            // DtmItemSelectionList and a list with no ids.
            var dtmItemSelectionList = new List<string>();
            var rootElement = GetElement("DtmItemSelectionList");
            if (rootElement == null || rootElement.Elements() == null) {
                Log.Error("SingleDeviceReadRequest::GetDtmItemSelectionList: dtmItemSelectionList attribute is NULL, Failed to get DtmItemSelectionList Element");
                return dtmItemSelectionList;
            }
            foreach (var item in rootElement.Elements()) {
                if (item == null) {
                    continue;
                }
                var itemId = GetAttribute("fdt:id", item);
                // Empty ids and repeated ids are skipped. The first occurrence keeps its place, so
                // order follows the document. For example, ids a, b, a give [a, b].
                if (string.IsNullOrEmpty(itemId) || dtmItemSelectionList.Contains(itemId)) {
                    continue;
                }
                dtmItemSelectionList.Add(itemId);           
            }
            return dtmItemSelectionList;
        }
    }

	/// <summary>
    /// Class that handle single device read responses
    /// </summary>
    internal class SingleDeviceReadResponse : FdtXmlParser {
        /// <summary>
        /// Constructor that initializes the schema path
        /// </summary>
        /// <param name="schemaPath">Schema file path</param>
        public SingleDeviceReadResponse(string schemaPath)
            : base(schemaPath) {

        }
        /// <summary>
        /// Removes the DtmItem element returned by GetElement. Returns false when there is none, so
        /// a repeated call after the template item is gone reports false.
        /// </summary>
        protected override bool RemoveDefaultElement() {
            var childElement = GetElement("DtmItem");
            if (childElement == null) {
                Log.Error("SingleDeviceReadResponse::RemoveDefaultElement: Failed to get DtmItem Element, Returning False");
                return false;
            }
            // Remove detaches the element from its parent, which takes it out of the loaded
            // document.
            childElement.Remove();//Remove DtmItem
            return true;
        }

        /// <summary>
        /// Method that adds a dtm item info
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="timeStamp">time stamp</param>
        /// <param name="qualityBits"></param>
        /// <param name="dataType">Dta type</param>
        /// <param name="data">Data</param>
        /// <returns>Returns true if success or false otherwise</returns>
        public bool AddDtmItemInfo(string id, string timeStamp, string qualityBits, string dataType, string data) {
            // The item is assembled fully and is attached to DtmItemList only at the end. Any
            // early false leaves the response document unchanged.
            var dtmItemElement = CreateElement("DtmItem");
            if (dtmItemElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to Create DtmItem Element, Returning False");
                return false;
            }
            // Attribute failures are logged but do not change the result. Once the list exists,
            // the method returns true even if attributes were missing.
            var bRetVal = AddAttribute("fdt:id", id, dtmItemElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add id attribute");
            }

            var timeStampElement = CreateElement("TimeStamp");
            if (timeStampElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: timeStampElement attribute is NULL,Failed to Create TimeStamp Element");
                return false;
            }
            // Child order inside DtmItem is TimeStamp, Quality, then Variant.
            dtmItemElement.Add(timeStampElement);
            bRetVal = AddAttribute("fdt:time", timeStamp, timeStampElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add time attribute");
            }

            var qualityElement = CreateElement("Quality");
            if (qualityElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: qualityElement attribute is NULL,Failed to Create Quality Element");
                return false;
            }
            dtmItemElement.Add(qualityElement);
            bRetVal = AddAttribute("qualityBits", qualityBits, qualityElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add qualityBits attribute");
            }
            var variantElem = CreateElement("fdt:Variant");
            if (variantElem == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: variantElement attribute is NULL,Failed to Create fdt:Variant Element");
                return false;
            }
            dtmItemElement.Add(variantElem);

            // This attribute is written before the data-type match below. A dataType outside the
            // seven listed kinds, or one differing in case such as "Int", still gets this
            // attribute but no data child, so data is not written at all.
            bRetVal = AddAttribute("dataType", dataType, variantElem);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add dataType attribute");
            }

            // based on the datatype we are adding the data part accordingly. 
            if (dataType == "byte" || dataType == "int" || dataType == "float") {
                var numberData = CreateElement("fdt:NumberData");
                if (numberData == null) {
                    Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: numberDataElement attribute is NULL,Failed to Create fdt:NumberData Element");
                    return false;
                }
                // data is written as text and is not checked against dataType. For example, "abc"
                // with dataType "int" is stored unchanged.
                bRetVal = AddAttribute("number", data, numberData);
                if (!bRetVal) {
                    Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add number attribute");
                }
                // The data child is attached after its attribute is set, so a failed attribute
                // still leaves an empty NumberData element.
                variantElem.Add(numberData);
            } else if (dataType == "ascii" || dataType == "packedAscii") {
                var stringData = CreateElement("fdt:StringData");
                if (stringData == null) {
                    Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: stringDataElement attribute is NULL,Failed to Create fdt:StringData Element");
                    return false;
                }
                bRetVal = AddAttribute("string", data, stringData);
                if (!bRetVal) {
                    Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add string attribute");
                }
                variantElem.Add(stringData);
            } else if (dataType == "time" || dataType == "date") {
                var timeData = CreateElement("fdt:TimeData");
                if (timeData == null) {
                    Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: timeDataElement attribute is NULL,Failed to Create fdt:TimeData Element");
                    return false;
                }
                // time and date both use fdt:TimeData and its time attribute, so the data child
                // does not tell the two kinds apart.
                bRetVal = AddAttribute("time", data, timeData);
                if (!bRetVal) {
                    Log.Error("SingleDeviceReadResponse::AddDtmItemInfo: Failed to add time attribute");
                }
                variantElem.Add(timeData);
            }

            // Returns false only when DtmItemList is missing, in which case nothing is added.
            var dtmItemListElements = GetElement("DtmItemList");
            if (dtmItemListElements == null) {
                return false;
            }
            dtmItemListElements.Add(dtmItemElement);
            return true;
        }

        /// <summary>
        /// Method that adds a dtm item info with communication error
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="timeStamp">Time stamp</param>
        /// <param name="qualityBits">Quality bits</param>
        /// <param name="communicationError">Com error</param>
        /// <param name="tag">tag</param>
        /// <returns>Returns true if success or fasle otherwise</returns>
        public bool AddDtmItemInfoWithComError(string id, string timeStamp, string qualityBits, string communicationError, string tag) {
            // Same build-then-attach order as AddDtmItemInfo. Here the ItemError element with a
            // CommunicationError child takes the place of Variant.
            var dtmItemElement = CreateElement("DtmItem");
            // Unlike AddDtmItemInfo, a failure to create DtmItem, ItemError or
            // fdt:CommunicationError returns false with no log entry.
            if (dtmItemElement == null) {
                return false;
            }
            var bRetVal = AddAttribute("fdt:id", id, dtmItemElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: Failed to add id attribute");
            }

            var timeStampElement = CreateElement("TimeStamp");
            if (timeStampElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: timeStampElement attribute is NULL,Failed to Create TimeStamp Element");
                return false;
            }
            dtmItemElement.Add(timeStampElement);
            bRetVal = AddAttribute("fdt:time", timeStamp, timeStampElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: Failed to add time attribute");
            }

            var qualityElement = CreateElement("Quality");
            if (qualityElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: qualityElement attribute is NULL,Failed to Create Quality Element");
                return false;
            }
            dtmItemElement.Add(qualityElement);
            bRetVal = AddAttribute("qualityBits", qualityBits, qualityElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: Failed to add qualityBits attribute");
            }
            var itemErrorElement = CreateElement("ItemError");
            if (itemErrorElement == null) {
                return false;
            }
            // ItemError is attached to the item before its CommunicationError child is created. An
            // early return still leaves the document untouched, because the item itself has not
            // been attached yet.
            dtmItemElement.Add(itemErrorElement);
            var comElement = CreateElement("fdt:CommunicationError");
            if (comElement == null) {
                return false;
            }
            // tag is written even if communicationError failed. Neither result changes the return
            // value once DtmItemList exists.
            bRetVal = AddAttribute("communicationError", communicationError, comElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: Failed to add communicationError attribute");
            }
            // The communicationError and tag attributes both go on the single
            // fdt:CommunicationError element.
            bRetVal = AddAttribute("tag", tag, comElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithComError: Failed to add tag attribute");
            }
            itemErrorElement.Add(comElement);

            var dtmItemListElements = GetElement("DtmItemList");
            if (dtmItemListElements == null) {
                return false;
            }
            dtmItemListElements.Add(dtmItemElement);
            return true;
        }

        /// <summary>
        /// Method that adds a dtm item info with error
        /// </summary>
        /// <param name="id">ID</param>
        /// <param name="timeStamp">Time stamp</param>
        /// <param name="qualityBits">Quality bits</param>
        /// <param name="errorDescription">Error description</param>
        /// <returns>Returns true if success or false otherwise</returns>
        public bool AddDtmItemInfoWithError(string id,
            string timeStamp, string qualityBits, string errorDescription) {
            // Same build-then-attach order as the other Add methods, with an ItemErrorDescription
            // child under ItemError.
            var dtmItemElement = CreateElement("DtmItem");
            // A failure to create DtmItem returns false without a log entry.
            if (dtmItemElement == null) {
                return false;
            }
            var bRetVal = AddAttribute("fdt:id", id, dtmItemElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: Failed to add id attribute");
            }

            var timeStampElement = CreateElement("TimeStamp");
            if (timeStampElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: timeStampElement attribute is NULL,Failed to Create TimeStamp Element");
                return false;
            }
            dtmItemElement.Add(timeStampElement);
            bRetVal = AddAttribute("fdt:time", timeStamp, timeStampElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: Failed to add time attribute");
            }
            var qualityElement = CreateElement("Quality");
            if (qualityElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: Failed to Create Quality attribute");
                return false;
            }
            dtmItemElement.Add(qualityElement);
            bRetVal = AddAttribute("qualityBits", qualityBits, qualityElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: Failed to add qualityBits attribute");
            }
            var itemErrorElement = CreateElement("ItemError");
            if (itemErrorElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: ItemErrorElement attribute is NULL,Failed to Create ItemError Element");
                return false;
            }
            dtmItemElement.Add(itemErrorElement);
            var itemErrorDescElement = CreateElement("ItemErrorDescription");
            if (itemErrorDescElement == null) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: itemErrorDescElement attribute is NULL,Failed to Create ItemErrorDescription Element");
                return false;
            }
            // Attribute failures are logged only. The method returns true once DtmItemList exists.
            bRetVal = AddAttribute("itemErrorDescription", errorDescription, itemErrorDescElement);
            if (!bRetVal) {
                Log.Error("SingleDeviceReadResponse::AddDtmItemInfoWithError: Failed to add itemErrorDescription attribute");
            }
            itemErrorElement.Add(itemErrorDescElement);

            var dtmItemListElements = GetElement("DtmItemList");
            if (dtmItemListElements == null) {
                return false;
            }
            dtmItemListElements.Add(dtmItemElement);
            return true;
        }

     
    }

    /// <summary>
    /// Class that handle single device write requests
    /// </summary>
    internal class SingleDeviceWriteRequest : FdtXmlParser {
        /// <summary>
        /// Holds item id mapped to the value text taken from each write request item. It is filled
        /// only by a successful LoadXml.
        /// </summary>
        private Dictionary<string, string> _WriteRequests;
        /// <summary>
        /// The property returns the live dictionary, not a copy. Caller changes therefore stay in
        /// it until the next successful LoadXml clears it.
        /// </summary>
        public Dictionary<string, string> WriteRequests { get { return _WriteRequests; } }
        public SingleDeviceWriteRequest(string schemaPath)
            : base(schemaPath) {
            // Created once here and never replaced, so WriteRequests is never null.
            _WriteRequests = new Dictionary<string, string>();
        }

        /// <summary>
        /// Method to load the xml file data
        /// </summary>
        /// <param name="xmlFilePath">XML file path</param>
        /// <returns>Returns true if successful or false</returns>
        public override bool LoadXml(string xmlFilePath) {
            // Values are parsed only after the base load succeeds. On failure the dictionary keeps
            // whatever it held before.
            var retVal = base.LoadXml(xmlFilePath);
            if (retVal) {
                // Each successful load clears the dictionary before parsing, so only items from
                // the latest document are kept.
                _WriteRequests.Clear();
                // A duplicate id makes ParseRequestData throw. The exception leaves LoadXml after
                // the base load has already succeeded, and the dictionary is left partly filled.
                ParseRequestData();
            } else {
                Log.Error(string.Format("SingleDeviceWriteRequest::LoadXml: Failed to Load XmlFile From Path {0}", xmlFilePath));
            }
            return retVal;
        }

        /// <summary>
        /// Walks the direct children of DtmItemList, taking each item's id and the value from the
        /// first child of its fdt:Variant.
        /// </summary>
        private void ParseRequestData() {
            //Iterate Through itemList and capture each item ID and Value
            var itemSelectionList = GetElement("DtmItemList");
            if (itemSelectionList == null || itemSelectionList.Elements() == null) {
                Log.Error("SingleDeviceWriteRequest::ParseRequestData: dtmItemList attribute is NULL, Failed to get DtmItemList Element");
                return;
            }
            foreach (var item in itemSelectionList.Elements()) {
                if (item == null) {
                    continue;
                }
                //Get ID
                var itemId = GetAttribute("fdt:id", item);
                // Items without an id are logged and skipped, and their values are never read.
                if (string.IsNullOrEmpty(itemId)) {
                    Log.Error(string.Format("SingleDeviceWriteRequest::ParseRequestData: Unable to get the ID for the DtmItem {0}", item.ToString()));
                    continue;
                }
                //Get Value
                var itemValue = (string)null;
                // Items with no fdt:Variant, or a Variant with no child elements, are skipped
                // silently, without a log entry.
                var variantElem = GetElement("fdt:Variant", item);
                if (variantElem != null) {
                    // Only the first child of the Variant is read. Any further data elements are
                    // ignored.
                    var targetInfo = variantElem.Elements().FirstOrDefault();
                    if (targetInfo != null) {
                        //Determine what type of Data part is selected
                        var name = targetInfo.Name.LocalName;

                        if (name == "NumberData") {
                            // The attribute names number, string and time match those written by
                            // SingleDeviceReadResponse.AddDtmItemInfo.
                            itemValue = GetAttribute("number", targetInfo);
                        } else if (name == "StringData") {
                            itemValue = GetAttribute("string", targetInfo);
                        } else if (name == "TimeData") {
                            itemValue = GetAttribute("time", targetInfo);
                        }
                        // Only null is rejected. An empty value string is stored. An unknown data
                        // element kind leaves the value null, so that item is logged and skipped.
                        if (itemValue == null) {
                            Log.Error(string.Format("SingleDeviceWriteRequest::ParseRequestData: Unable to get the value for the DtmItem {0}", item.ToString()));
                            continue;
                        }
                        // A second item with the same id in one document throws ArgumentException
                        // here and stops the parse. Earlier items stay in the dictionary.
                        WriteRequests.Add(itemId, itemValue);
                    }
                }
            }
        }
    }
}
