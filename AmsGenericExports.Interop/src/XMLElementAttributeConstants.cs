/*
 * Supplies fixed strings that, going by their prefixes, serve as element names, attribute names
 * and enumerated values for structured export and query messages. The messages cover device lists,
 * events, calibration and verification results, calibration schedules, physical networks, system,
 * user and license information, and device command data. Every member is a public const string on
 * one static class, so callers use an identifier instead of a literal, and the compiler copies
 * each value into the calling code. Each constant carries the LPWStr marshaling attribute, the
 * null-terminated UTF-16 string form. Several identifiers share one value, and some values differ
 * only in letter case, so the identifier chosen decides exactly which text is produced or matched.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
namespace Velledex.AMS.Public.AmsGenericExports.Interop
{
    /// <summary>
    /// Being static, the class cannot be instantiated or derived from, and its members are reached
    /// as XMLElementAttributeConstants.NAME. Because every member is const, any of them can serve
    /// as a switch case label or an attribute argument. Another assembly picks up a changed value
    /// only after it is rebuilt, because the old text stays compiled into it.
    /// </summary>
    public static class XMLElementAttributeConstants
    {
        #region Root Element
        /// <summary>
        /// If this name is used for the document element, it can appear only once per document,
        /// because XML allows exactly one root element.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_ROOT = "Root";
        #endregion

        #region Common_Names
        /// <summary>
        /// StartDateTime and EndDateTime are element names and differ from the BeginDate and
        /// EndDate attribute names below, so code looking for one spelling will not find the other.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_START_DATE_TIME = "StartDateTime";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_END_DATE_TIME = "EndDateTime";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_EXPORT_PARAMS = "AMSExportParams";
        #endregion

        #region Device_Structures

        #region Common_Names

       
        /// <summary>
        /// From here the ATTRNAME_ values are attribute names. Ordinal string comparison, the
        /// default for == and string.Equals, is case-sensitive, so each must be matched with
        /// exactly this capitalisation.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_CLIENT_ID = "ClientId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BEGIN_DATE = "BeginDate";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_END_DATE = "EndDate";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BY_DEVICE = "ByDevice";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_USE_NEXT_CAL_SCHEDULE_DATE = "UseNextCalScheduleDate";
        /// <summary>
        /// The text produced is the shortened IncEventDetail, not the full words of the identifier,
        /// so anything searching exported text must look for this value.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_INCLUDE_EVENT_DETAIL = "IncEventDetail";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_EVENT_LIST_FILTER = "EventListFilter";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_EVENT_ROW_COUNT = "EventRowCount";
        /// <summary>
        /// The two direction values defined in this class, Prev and Next, appear further down as
        /// ENUM_DIRECTION_PREV and ENUM_DIRECTION_NEXT.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_RETRIEVE_DIRECTION = "RetrieveDirection";
        /// <summary>
        /// Unlike its neighbours, this constant carries the ELMTNAME prefix, so it names an element
        /// and not an attribute.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_LAST_EVENT_ID = "LastEventId";

        //Device Parameters
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_HIERARCHY = "Hierarchy";
        /// <summary>
        /// AMSDevices, AMSFilters and PlantServers are plural element names. Their singular
        /// counterparts, AMSDevice, AMSSimpleFilter and Server, are declared separately further
        /// down.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_DEVICES = "AMSDevices";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_FILTERS = "AMSFilters";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PLANT_SERVERS = "PlantServers";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEVICE_DISPOSITION = "DeviceDisposition";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ASSIGNED = "Assigned";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_COUNT = "Count";
        /// <summary>
        /// Prev and Next are values, not names, and they match only with this exact capitalisation.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_DIRECTION_PREV = "Prev";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_DIRECTION_NEXT = "Next";
        /// <summary>
        /// Type is also the value of ATTRNAME_BLOCKTYPE and RECORDSET_COLUMN_TYPE, so all three
        /// produce identical text. Changing one value would make them differ while the other two
        /// stay the same.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TYPE = "Type";
        /// <summary>
        /// Index is also the value of ATTRNAME_BLOCKINDEX, so output written with either identifier
        /// is indistinguishable.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_INDEX = "Index";
        /// <summary>
        /// The ENUM_TYPE_ values are single compact words without spaces, unlike the ELMTVALUE_
        /// texts declared later.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_ROUTE = "Route";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_PLANT_AREA = "PlantArea";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_SERVER_COLLECTION = "AMSServerCollection";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_AMS_WEB_SERVER = "AMSWebServer";
        /// <summary>
        /// These compact tokens sit beside the spaced ELMTVALUE_PHYSICAL_ texts near the end of the
        /// device section. A token such as PhysicalNetList never compares equal to Physical Network
        /// List, so any conversion between the two forms needs an explicit pairing.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_PHYSICAL_NET_LIST = "PhysicalNetList";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_PHYSICAL_HIERARCHY = "PhysicalHierarchy";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_PHYSICAL_DEV_LIST_WITH_PATH = "PhysicalDevListWithPath";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_TYPE_PHYSICAL_DEV_LIST_WITHOUT_PATH = "PhysicalDevListWithoutPath";

        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEVICE_LIST = "DeviceList";
      
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EVENT_LIST = "EventList";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PLANT_AREAS = "PlantAreas";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ROUTE_LIST = "RouteList";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CAL_RESULT_LIST = "CalResultList";
        /// <summary>
        /// Source names an attribute, while ATTRVALUE_LIST_SOURCE on the next line is a fixed
        /// value, AMS, not a name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SOURCE = "Source";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRVALUE_LIST_SOURCE = "AMS";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SERVER = "Server";
        /// <summary>
        /// AMSDevice is the singular of AMSDevices. Both names are separate literals, so renaming
        /// one does not rename the other.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_DEVICE = "AMSDevice";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_SIMPLE_FILTER = "AMSSimpleFilter";

        /// <summary>
        /// Operator and CriteriaName are attribute names declared beside the AMSSimpleFilter
        /// element name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_OPERATOR = "Operator";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_CRITERIA_NAME = "CriteriaName";
        /// <summary>
        /// The declaration order of these names sets no nesting between them. Any parent-child
        /// structure among FolderName, RouteName, Area, Unit and the module elements comes from the
        /// code that builds or reads the document.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_FOLDER_NAME = "FolderName";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ROUTE_NAME = "RouteName";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ROUTE_STATUS = "RouteStatus";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AREA = "Area";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_UNIT = "Unit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EQUIPMENT_MODULE = "EquipmentModule";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CONTROL_MODULE = "ControlModule";

        /// <summary>
        /// ErrorInfo, ErrorNumber and ErrorDescription are element names. They differ from the
        /// Errors, Error and ErrorName names used in the calibration section.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ERROR_INFO = "ErrorInfo";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ERROR_NUMBER = "ErrorNumber";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ERROR_DESCRIPTION = "ErrorDescription";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEVICE = "Device";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_BLOCK_TYPE = "BlockType";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_BLOCK_INDEX = "BlockIndex";
        /// <summary>
        /// This value contains a space, unlike BlockIndex just above. XML names cannot contain
        /// spaces, so it is not usable as an element or attribute name, only as text such as a
        /// label or a column value.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_BLOCK_SPACE_INDEX = "Block Index";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ALLBLOKCS = "AllBlocks";
        /// <summary>
        /// AMSTag differs from the AmsTag value of ATRBTNAME_AMSTAG only in case, so a
        /// case-sensitive comparison treats them as unrelated names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AMS_TAG = "AMSTag";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_PLANTSERVER = "PlantServer";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AMS_ID = "AMSId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MANUFACTURER = "Manufacturer";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MANUFACTURER_ID = "ManufacturerId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEV_TYPE = "DevType";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEV_TYPE_CODE = "DevTypeCode";
        /// <summary>
        /// The text produced is DevRev, not the spelled-out identifier.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEV_REVISION = "DevRev";
        /// <summary>
        /// SN is also the value of ATTRNAME_SERIAL_NUMBER. One is listed as an element name and the
        /// other as an attribute name, but the text is the same.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SERIAL_NUMBER = "SN";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_HART_ADDRESS = "HartAddress";
        /// <summary>
        /// SNConv is the only serial-number-style name here that keeps an SN prefix. The FF and PB
        /// variants below produce FFDeviceId and PBDeviceId instead.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SN_CONVENTIONAL = "SNConv";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_HART_DEVICE_ID = "HartDeviceId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_HART_LONG_ADDRESS = "HartLongAddress";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_HART_FINAL_ASSEMBLY = "HartFinalAssembly";
        /// <summary>
        /// Although the identifiers say SN, the text produced is FFDeviceId, and PBDeviceId for the
        /// next constant, so matching must use these values.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SN_FF = "FFDeviceId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SN_PB = "PBDeviceId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_PROTOCOL = "Protocol";
        /// <summary>
        /// Status is also the value of ELMTNAME_STATUS in the Status region, while Status2 is a
        /// separate attribute name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_STATUS = "Status";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_STATUS2 = "Status2";
        /// <summary>
        /// PROT_REV is the only attribute value in this group written in upper case with an
        /// underscore, and it matches only in that exact form.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_PROT_REV = "PROT_REV";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SIS_DEVICE = "SISDevice";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MAJOR_CATEGORY = "MajorCategory";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MINOR_CATEGORY = "MinorCategory";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEVICE_DESCRIPTION = "DeviceDescription";
        /// <summary>
        /// Blocks, BlockInfo and Block are three distinct element names. Their attributes Index,
        /// Name and Type share text with the general ATTRNAME_INDEX, ATTRNAME_NAME and
        /// ATTRNAME_TYPE.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_BLOCKS = "Blocks";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_BLOCK_INFO = "BlockInfo";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_BLOCK = "Block";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BLOCKINDEX = "Index";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BLOCKNAME = "Name";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BLOCKTYPE = "Type";
        /// <summary>
        /// AmsPath differs from the AMSPath value of ATTRNAME_AMS_PATH only in case, so the two are
        /// different names under case-sensitive comparison.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AMSPATH = "AmsPath";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_IDENTSTATUS = "IdentStatus";
        /// <summary>
        /// NetworkInfo is an element name, while NetworkId, NetworkName and NetworkKind are
        /// attribute names. NetworkKind is distinct from the plain Kind used by ATTRNAME_NET_KIND
        /// and ATTRNAME_NODE_KIND.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_NETWORKINFO = "NetworkInfo";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NETWORKID = "NetworkId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NETWORKNAME = "NetworkName";
		[MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NETWORKKIND = "NetworkKind";
        /// <summary>
        /// DeviceSpecificParams is one of several parameter container names in this class, along
        /// with DeviceParams, HARTParams and Params. They are distinct strings and do not match
        /// each other.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEVICE_SPECIFIC_PARAMS = "DeviceSpecificParams";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PARAM = "Param";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SECTION = "Section";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EDDLMENU = "EDDLMenu";
        /// <summary>
        /// Label is also the value of AMS_LICENSE_INFO_LABEL and RECORDSET_COLUMN_LABEL.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_LABEL = "Label";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_STYLE = "Style";
        /// <summary>
        /// Units is also the value of RECORDSET_COLUMN_UNITS.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_UNITS = "Units";
        /// <summary>
        /// User is also the value of AMS_USER_INFO_REQUEST_USERNAME.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_USER = "User";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ROLE = "Role";
        /// <summary>
        /// Tech and AMSUser are the two role values defined in this class.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_ROLE_TECH = "Tech";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ENUM_ROLE_AMS_USER = "AMSUser";

        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EVENT = "Event";
        /// <summary>
        /// EventId is an element name, while EventIdDay and EventIdFraction are two separate
        /// attribute names. A reader expecting only one of these forms will not see the other.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EVENT_ID = "EventId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_EVENT_ID_DAY = "EventIdDay";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_EVENT_ID_FRACTION = "EventIdFraction";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DATE_TIME = "DateTime";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_COMPUTER_ID = "ComputerId";
        /// <summary>
        /// The attribute text is the short IP, not the full words of the identifier.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_COMPUTER_IP = "IP";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_CATEGORY = "Category";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_REASON = "Reason";
        /// <summary>
        /// EventDetail and DiagnosticEventDetail are two element names; the second does not contain
        /// the first as a full match.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EVENT_DETAIL = "EventDetail";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DIAGNOSTIC_EVENT_DETAIL = "DiagnosticEventDetail";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SEVERITY = "Severity";
        /// <summary>
        /// This identifier begins with ELMNAME, not ELMTNAME, so a search for every element
        /// constant by the longer prefix misses it.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMNAME_HELP_ITEM = "HelpItem";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_POSSIBLE_CAUSE = "PossibleCause";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_RECOMMENDED_ACTION = "RecommendedAction";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PARAMETER = "Parameter";
        /// <summary>
        /// Name is shared by ATTRNAME_BLOCKNAME and ATTRNAME_NET_NAME.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NAME = "Name";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ALERT_DETAIL = "AlertDetail";
        /// <summary>
        /// StatusBits, MoreStatusByteNum, MoreStatusBits and ByteNumber are four separate attribute
        /// names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_STATUS_BITS = "StatusBits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MORE_STATUS_BYTE_NUM = "MoreStatusByteNum";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MORE_STATUS_BITS = "MoreStatusBits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BYTE_NUMBER = "ByteNumber";
        /// <summary>
        /// AlertId, AlertTypeUid and AlertTypeName are separate attribute names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ALERT_ID = "AlertId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ALERT_TYPE_UID = "AlertTypeUid";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ALERT_TYPE_NAME = "AlertTypeName";

         //Cal Result
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CAL_RESULT = "CalResult";
        /// <summary>
        /// HartTag differs from the plain Tag of ATRBTNAME_HART_TAG, so the two identifiers with
        /// similar names produce different text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_HART_TAG = "HartTag";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEVICE_TAG = "DeviceTag";
        /// <summary>
        /// MaxErrorLimit, NotificationLimit and AdjLimit are attribute names. Limit and LimitValue,
        /// declared later for calibration errors, are further distinct names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MAX_ERROR_LIMIT = "MaxErrorLimit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NOTIFICATION_LIMIT = "NotificationLimit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ADJ_LIMIT = "AdjLimit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CRITICAL = "Critical";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEVICE_INFO = "DeviceInfo";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CALIBRATION_RESULT = "CalibrationResult";
        /// <summary>
        /// InputRange and OutputRange are element names, while Low and High on the following lines
        /// are attribute names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_INPUT_RANGE = "InputRange";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_OUTPUT_RANGE = "OutputRange";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_LOW = "Low";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_HIGH = "High";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_INSTRUCTIONS = "Instructions";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SETUP_INSTRUCTIONS = "SetupInstructions";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CLEANUP_INSTRUCTIONS = "CleanupInstructions";
        /// <summary>
        /// DevCalData is a distinct element name from DevVerificationData and ExternalLabData,
        /// declared further down.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEV_CAL_DATA = "DevCalData";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CAL_DATE = "CalDate";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TEMP_STD = "TempStd";
        /// <summary>
        /// WorkOrder and ServiceNote are singular forms. WorkOrderNumber and ServiceNotes, declared
        /// in the verification group, are different strings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_WORK_ORDER = "WorkOrder";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SERVICE_REASON = "ServiceReason";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SERVICE_NOTE = "ServiceNote";
        /// <summary>
        /// AmbientTemp is an element name, while Temperature, Value and Description are attribute
        /// names. Description is also the value of ATTRNAME_NODE_DESCRIPTION.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMBIENT_TEMP = "AmbientTemp";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TEMPERATURE = "Temperature";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_VALUE = "Value";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DESCRIPTION = "Description";
        /// <summary>
        /// Connection is an element name, while PoweredBy, InputGenerated, InputMeasured and
        /// OutputMeasured are attribute names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CONNECTION = "Connection";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_POWERED_BY = "PoweredBy";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_INPUT_GENERATED = "InputGenerated";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_INPUT_MEASURED = "InputMeasured";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_OUTPUT_MEASURED = "OutputMeasured";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TEST_EQUIPMENT = "TestEquipment";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MODEL = "Model";
        /// <summary>
        /// SN is also the value of ELMTNAME_SERIAL_NUMBER.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SERIAL_NUMBER = "SN";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_DEVICE_IDENTIFIER = "DeviceIdentifier";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_BLOCK_NAME = "BlockName";
        /// <summary>
        /// LastCalDate is an element name, while CalInterval is an attribute name distinct from the
        /// CalibrationInterval element declared in the verification group.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_LAST_CAL_DATE = "LastCalDate";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_CAL_INTERVAL = "CalInterval";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_RELATIONSHIP = "Relationship";
        /// <summary>
        /// Errors and Error are element names, while ErrorName, Limit and LimitValue are attribute
        /// names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ERRORS = "Errors";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_ERROR = "Error";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ERROR_NAME = "ErrorName";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_LIMIT = "Limit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_LIMIT_VALUE = "LimitValue";
        /// <summary>
        /// AsFound and AsLeft each appear twice, once as an element name and once as an attribute
        /// name, with identical text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AS_FOUND = "AsFound";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AS_LEFT = "AsLeft";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AS_FOUND = "AsFound";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AS_LEFT = "AsLeft";
        /// <summary>
        /// AsFoundResult and AsLeftResult are separate attribute names and do not match AsFound or
        /// AsLeft.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AS_FOUND_RESULT = "AsFoundResult";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AS_LEFT_RESULT = "AsLeftResult";
        /// <summary>
        /// Result is also the value of ATTRNAME_RESULT, declared later as an attribute name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_RESULT = "Result";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SWITCH_RESULT = "SwitchResult";
        /// <summary>
        /// Tolerance, RampTime and ExpectedDeadband are each declared twice, as element and as
        /// attribute names, with the same text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TOLERANCE = "Tolerance";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_RAMP_TIME = "RampTime";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXPECTED_DEADBAND = "ExpectedDeadband";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TRIP_DIRECTION = "TripDirection";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TEST_RESET_POINT = "TestResetPoint";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TOLERANCE = "Tolerance";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_EXPECTED_DEADBAND = "ExpectedDeadband";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_RAMP_TIME = "RampTime";
        /// <summary>
        /// The attribute texts are Input, Output, OutputError and OutputErrorPercent, not the TEST_
        /// wording of the identifiers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TEST_POINT = "TestPoint";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TEST_INPUT = "Input";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TEST_OUTPUT = "Output";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TEST_OUTPUT_ERROR = "OutputError";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_TEST_OUTPUT_ERROR_PERCENT = "OutputErrorPercent";
        /// <summary>
        /// The switch test attributes produce SetPoint, TripPoint, ResetPoint, Deadband and related
        /// texts without any switch or test prefix.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_SET_POINT = "SetPoint";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_TRIP_POINT = "TripPoint";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_TRIP_ERROR = "TripError";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_TRIP_ERROR_PERCENT = "TripErrorPercent";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_RESET_POINT = "ResetPoint";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_RESET_TRIP = "ResetTrip";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_DEADBAND = "Deadband";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_IDEAL_DEADBAND = "IdealDeadband";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_DEADBAND_ERROR = "DeadbandError";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_SWITCH_TEST_DEADBAND_ERROR_PERCENT = "DeadbandErrorPercent";
        /// <summary>
        /// VerificationResult, VerificationResults, DevVerificationData and VerificationData are
        /// four distinct element names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_VERIFICATION_RESULT = "VerificationResult";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_VERIFICATION_RESULTS = "VerificationResults";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEV_VERIFICATION_DATA = "DevVerificationData";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_VERIFICATION_DATE = "VerificationDate";
        /// <summary>
        /// WorkOrderNumber and ServiceNotes differ from WorkOrder and ServiceNote declared earlier.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_WORK_ORDER_NUMBER = "WorkOrderNumber";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_SERVICE_NOTES = "ServiceNotes";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CALIBRATION_INTERVAL = "CalibrationInterval";
        /// <summary>
        /// The MUT and Ref names come in pairs, such as MUTTotalizerUnits and RefTotalizerUnits or
        /// MUTPulseFactor and RefPulseFactor, each a separate element name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_MUT_TOTALIZER_UNITS = "MUTTotalizerUnits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_REF_TOTALIZER_UNITS = "RefTotalizerUnits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TEST_FLUID = "TestFluid";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_TEST_FLUID_DENSITY = "TestFluidDensity";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_REPEATABILITY_LIMIT = "RepeatabilityLimit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CRITICAL_SERVICE = "CriticalService";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_MUT_PULSE_FACTOR = "MUTPulseFactor";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_REF_PULSE_FACTOR = "RefPulseFactor";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_FLUID_TEMP = "FluidTemp";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_FLUID_PRESSURE = "FluidPressure";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_VERIFICATION_ERRORS = "VerificationErrors";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_ACTUAL = "Actual";
        /// <summary>
        /// The ATTRVAL_ constants are values, not names. N/A contains a slash, which XML names
        /// cannot contain, so it can only appear as text content or an attribute value.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRVAL_MAXIMUM_ERROR = "MaximumError";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRVAL_NOT_APPLICABLE = "N/A";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRVAL_REPEATABILITY = "Repeatability";
        /// <summary>
        /// LoopTest is also the value of ELMTNAME_LOOP_TEST, declared later.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRVAL_LOOP_TEST = "LoopTest";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_RESULT = "Result";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_VERIFICATION_DATA = "VerificationData";
        /// <summary>
        /// RunRate is an element name, while Run, FlowRate and FlowRateUnits are attribute names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_RUN_RATE = "RunRate";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_RUN = "Run";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_FLOW_RATE = "FlowRate";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_FLOW_RATE_UNITS = "FlowRateUnits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_REF_START = "RefStart";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_REF_END = "RefEnd";
        /// <summary>
        /// Despite the TOTAL in the identifier, the text produced is RefDelta.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_REF_TOTAL = "RefDelta";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_REF_UNITS = "RefUnits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MUT_START = "MUTStart";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MUT_END = "MUTEnd";
        /// <summary>
        /// Despite the TOTAL in the identifier, the text produced is MUTDelta.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MUT_TOTAL = "MUTDelta";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MUT_UNITS = "MUTUnits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_PERCENT_ERROR = "PercentError";
        /// <summary>
        /// LoopTest, MaximumLoopError and LoopExecution are element names, while Point, Expected
        /// and Measured below are attribute names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_LOOP_TEST = "LoopTest";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_MAXIMUM_LOOP_ERROR = "MaximumLoopError";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_LOOP_EXECUTION = "LoopExecution";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_POINT = "Point";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_EXPECTED = "Expected";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_MEASURED = "Measured";
        /// <summary>
        /// This identifier begins with ATRBNAME, a prefix used nowhere else in the class, so a
        /// search by the ATTRNAME or ATRBTNAME prefix misses it.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBNAME_NONE = "None";

        //Cal Schedule
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CAL_SCHEDULE = "CalSchedule";
        /// <summary>
        /// GeneratedDateTime differs from StartDateTime, EndDateTime and the DateTime element.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_GENERATED_DATE_TIME = "GeneratedDateTime";
        /// <summary>
        /// The text produced is the shortened CalSchedEvent.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CAL_SCHEDULE_EVENT = "CalSchedEvent";
        /// <summary>
        /// NextCalDate is distinct from LastCalDate and CalDate.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_NEXT_CAL_DATE = "NextCalDate";


        /// <summary>
        /// ExternalLabResult, ExternalLabResults and ExternalLabData are element names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXTERNAL_LAB_RESULT = "ExternalLabResult";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXTERNAL_LAB_RESULTS = "ExternalLabResults";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXTERNAL_LAB_DATA = "ExternalLabData";
        /// <summary>
        /// The texts produced are CertificationRef, CertificationLab and CalLabAddress, none of
        /// which contains the ExternalLab wording of the identifiers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXTERNAL_LAB_REFERENCE = "CertificationRef";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXTERNAL_LAB_NAME = "CertificationLab";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_EXTERNAL_LAB_ADDRESS = "CalLabAddress";


        /// <summary>
        /// Define values for Device manifestation type
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTVALUE_PHYSICAL_NET_LIST = "Physical Network List";

        /// <summary>
        /// These values contain spaces, so they cannot serve as XML names, only as text. Each pairs
        /// by wording with a compact ENUM_TYPE_PHYSICAL_ token, but no comparison between the two
        /// forms matches.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTVALUE_PHYSICAL_HIERARCHY = "Physical Hierarchy";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTVALUE_PHYSICAL_DEV_LIST_WITH_PATH = "Physical Device List with Path";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTVALUE_PHYSICAL_DEV_LIST_WITHOUT_PATH = "Physical Device List without Path";

        /// <summary>
        /// AMSServer is also the value of ATTRNAME_AMS_SERVER in the physical network region.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AMS_SERVER = "AMSServer";
        /// <summary>
        /// The text produced is Network, not PhysicalNet, and Level for the next element.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PHYSICAL_NET = "Network";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_NET_LEVEL = "Level";
        /// <summary>
        /// Kind is shared with ATTRNAME_NET_KIND, and Description on the following line is shared
        /// with ATTRNAME_DESCRIPTION.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NODE_KIND = "Kind";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NODE_DESCRIPTION = "Description";
        /// <summary>
        /// Moniker is defined only once in this class.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NODE_MONIKER = "Moniker";

        #endregion
        #region Hart_Communicator_Specific
        /// <summary>
        /// DeviceParams is distinct from DeviceSpecificParams, HARTParams and Params.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEVICEPARAMS = "DeviceParams";
        #endregion

        #region AO_Device
        /// <summary>
        /// The texts produced are MapFile and XferFunc, shorter than or different from the wording
        /// of the identifiers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_MAP_FILE_VERIFIED = "MapFile";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_TRANSFER_CODE = "XferFunc";
        /// <summary>
        /// ProbeType, NumSensorWires and ColdJuncComp are attribute names with shortened spellings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PROBE_TYE = "ProbeType";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_NUMBER_OF_SENSOR_WIRES = "NumSensorWires";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_COLD_JUNCTION = "ColdJuncComp";
        /// <summary>
        /// WaveFormName and Amplitude are the remaining attribute names in this group.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_WAVE_FORM = "WaveFormName";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_AMPLITUDE = "Amplitude";
        #endregion

        #region Distributor_Device
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DISTRIBUTOR = "Distributor";
        #endregion

        #region PV_Device
        /// <summary>
        /// PV is an element name. The attributes below are written with shortened forms such as
        /// SensorSN, EngUnits and MinSpan.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PV = "PV";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_SENSOR_SERIAL_NUMBER = "SensorSN";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_ENGINEERING_UNITS = "EngUnits";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_DAMPING = "Damping";
        /// <summary>
        /// UpperRangeValue, LowerRangeValue and RangeUnits are also the values of the AO constants
        /// in the next group, so PV and AO range attributes produce identical text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_UPPER_RANGE_VALUE = "UpperRangeValue";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_LOWER_RANGE_VALUE = "LowerRangeValue";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_MINIMUM_SPAN = "MinSpan";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_RANGE_UNITS = "RangeUnits";
        /// <summary>
        /// The text produced is UpperSensorLimit, and LowerSensorLimit for the next constant, while
        /// the identifiers use the abbreviations USL and LSL.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_USL = "UpperSensorLimit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_LSL = "LowerSensorLimit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_PV_SENSOR_UNITS = "SensorUnits";
        #endregion

        #region AO_Device
        /// <summary>
        /// AO is an element name, and AlarmType is the only attribute name in this group that is
        /// not shared with the PV group.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_AO = "AO";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_AO_ALARM_TYPE = "AlarmType";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_AO_UPPER_RANGE_VALUE = "UpperRangeValue";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_AO_LOWER_RANGE_VALUE = "LowerRangeValue";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_AO_RANGE_UNITS = "RangeUnits";
        #endregion

        #region HART_Commob
        /// <summary>
        /// HARTParams is an element name. The attributes below use short forms such as Tag, DevId
        /// and PollAddr, not the HART wording of the identifiers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_HARTPARAMS = "HARTParams";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_TAG = "Tag";
        /// <summary>
        /// DevId differs from HartDeviceId in ATTRNAME_HART_DEVICE_ID, so the two identifiers
        /// produce different attribute names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_DEVICE_IDENTIFIER = "DevId";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_POLL_ADDRESS = "PollAddr";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_UNIVERSAL_REV = "UnivRev";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_FIELD_DEVICE_REV = "FieldDevRev";
        /// <summary>
        /// ReqPreambles and PhysSignalCode are the texts produced for these two constants.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_NUMBER_OF_HART_REQUEST_PREAMBLES = "ReqPreambles";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_PHYSICAL_SIGNAL_CODE = "PhysSignalCode";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_DESCRIPTOR = "DevDescriptor";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_MESSAGE = "DevMsg";
        /// <summary>
        /// The device date is spread over three attributes, DevDateYear, DevDateMonth and
        /// DevDateDay, and not carried as one date string.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_DATE_YEAR = "DevDateYear";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_DATE_MONTH = "DevDateMonth";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_DATE_DAY = "DevDateDay";
        /// <summary>
        /// The texts produced are HrdwrRev, SftwrRev and WriteProt.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_HARDWARE_REV = "HrdwrRev";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_SOFTWARE_REV = "SftwrRev";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DEVICE_WRITE_PROTECT = "WriteProt";
        /// <summary>
        /// BurstMode, BurstOption and FinalAssyNumber are the last attribute names in this group.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_BURST_MODE = "BurstMode";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_HART_BURST_OPTION = "BurstOption";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_FINAL_ASSEMBLY_NUMBER = "FinalAssyNumber";
        #endregion

        #endregion

        #region AMS_System_Structures

        #region AMS_System_Info
        /// <summary>
        /// AMSSystemInfoResponse and AMSSystemInfoRequest, declared below, are separate names for
        /// the response and the request.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SYSTEM_INFO_RESPONSE = "AMSSystemInfoResponse";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_SECTION = "AMSLicenseInfo";
        /// <summary>
        /// These four count names, together with AMSCustAccessCode, are declared beside the
        /// AMSLicenseInfo section name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_PLANT_SERVER_COUNT = "AMSPlantServerCount";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_TAG_COUNT = "AMSTagCount";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_WEB_CLIENT_COUNT = "AMSWebClientCount";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_VALVELINK_TAG_COUNT = "ValveLinkTagCount";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_CUST_ACCESS_CODE = "AMSCustAccessCode";
        /// <summary>
        /// ProductCodes, Bit, Number, Label and Value are names declared together. Label and Value
        /// share text with ATTRNAME_LABEL and ATTRNAME_VALUE.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_PRODUCT_CODE_SECTION = "ProductCodes";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_PRODUCT_CODE_BIT = "Bit";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_BITNUMBER = "Number";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_LABEL = "Label";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_LICENSE_INFO_VALUE = "Value";
        /// <summary>
        /// AMSVersionInformation is a section name, while AMSVersionNumber and AMSServicePackNumber
        /// are declared with it.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_VERSION_INFO_SECTION = "AMSVersionInformation";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_VERSION_INFO_AMS_VERSION_NUMBER = "AMSVersionNumber";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_VERSION_INFO_SERV_PACK_NUMBER = "AMSServicePackNumber";
        /// <summary>
        /// AMSInstallTypeInformation and AMSInstallType are two separate names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_INSTALLTYPE_INFO_SECTION = "AMSInstallTypeInformation";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_INSTALLTYPE = "AMSInstallType";

        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SYSTEM_INFO_REQUEST = "AMSSystemInfoRequest";
        /// <summary>
        /// AMSInfoFilter and Element are the two filter names declared for the system info request.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SYSTEM_REQUEST_FILTER = "AMSInfoFilter";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SYSTEM_REQUEST_FILTER_ELEMENT = "Element";
        #endregion

        #region AMS_User_Info
        /// <summary>
        /// Request and response names come in pairs, such as AMSUserInformationRequest and
        /// AMSUserInformationResponse or AMSPermissionsRequest and AMSPermissionsResponse.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_INFO_REQUEST = "AMSUserInformationRequest";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_INFO_PERMISSION_REQUEST = "AMSPermissionsRequest";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_INFO_REQUEST_USERNAME = "User";
        /// <summary>
        /// SSOID is also the value of AMS_SSOID_VALIDATION_SSOID.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_INFO_REQUEST_SSOID = "SSOID";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_INFO_RESPONSE = "AMSUserInformationResponse";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_INFO_PERMISSION_RESPONSE = "AMSPermissionsResponse";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_USER_PERMISSION = "AMSUserPermission";
        #endregion

        #region AMS_Password_Validation
        /// <summary>
        /// These constants hold only the request, response and field names, such as Password, not
        /// any credential value.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_PASSWORD_VALIDATION_REQUEST = "AMSPasswordValidationRequest";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_PASSWORD_VALIDATION_RESPONSE = "AMSPasswordValidationResponse";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_PASSWORD_VALIDATION_PASSWORD = "Password";
        #endregion

        #region AMS_SSOID_Validation
        /// <summary>
        /// The SSOID validation names mirror the password validation names, with their own request
        /// and response strings.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SSOID_VALIDATION_REQUEST = "AMSSSOIDValidationRequest";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SSOID_VALIDATION_RESPONSE = "AMSSSOIDValidationResponse";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SSOID_VALIDATION_SSOID = "SSOID";
        #endregion

        #region AMS_ESignature_Confirmation
        /// <summary>
        /// ESignatureInformation is a section name, and ConfirmationText is declared with it.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ESIGNATURE_INFO_SECTION = "ESignatureInformation";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_ESIGNATURE_CONFIRMATION_TEXT = "ConfirmationText";
        #endregion

        #region Device_Count_By_Protocol
        /// <summary>
        /// DeviceCountByProtocol is a section name, and DeviceCount is declared with it.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string DEVICE_COUNT_BY_PROTOCOL_INFO_SECTION = "DeviceCountByProtocol";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string AMS_SYSTEM_INFO_DEVICE_COUNT = "DeviceCount";
        #endregion
        #endregion

       

        #region Device_Command_Structures
     

        #region Device_Info
      
        /// <summary>
        /// IncludeBlockInfo is an attribute name. The constants after it are values, not names.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_INCLUDE_BLOCK_INFO = "IncludeBlockInfo";
        /// <summary>
        /// T, R and F are single-letter block type values, distinct from the upper-case words
        /// TRANSDUCER, RESOURCE and FUNCTION that follow. A case-sensitive comparison against t, r
        /// or f does not match.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNVALUE_BLOCK_TYPE_TRANSDUCER = "T";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNVALUE_BLOCK_TYPE_RESOURCE = "R";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNVALUE_BLOCK_TYPE_FUNCTION = "F";
        /// <summary>
        /// These upper-case words are declared as name prefixes. A prefix check such as StartsWith
        /// with ordinal comparison matches Transducer or transducer only if it ignores case.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNVALUE_BLOCK_NAME_PREFIX_TRANSDUCER = "TRANSDUCER";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNVALUE_BLOCK_NAME_PREFIX_RESOURCE = "RESOURCE";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNVALUE_BLOCK_NAME_PREFIX_FUNCTION = "FUNCTION";
        #endregion

        #region Status
        /// <summary>
        /// Status, Conditions and Condition are element names. Status shares its text with
        /// ATTRNAME_STATUS.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_STATUS = "Status";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CONDITIONS = "Conditions";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_CONDITION = "Condition";
        #endregion
        #region Help
        /// <summary>
        /// Params and Help are element names. Help also appears as RECORDSET_COLUMN_HELP.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PARAMS = "Params";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_HELP = "Help";
        /// <summary>
        /// AmsTag differs only in case from the AMSTag value of ATTRNAME_AMS_TAG.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_AMSTAG = "AmsTag";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_GETHELPSTRING = "GetHelpString";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DATETIMERETRIEVED = "DateTimeRetrieved";
        /// <summary>
        /// DominantBlock, Suppressed and Enabled are attribute names. Suppressed shares its text
        /// with VALUE_SUPPRESSED.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_DOMINANTBLOCK = "DominantBlock";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_SUPPRESSED = "Suppressed";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATRBTNAME_ENABLED = "Enabled";
        #endregion

        #region Values
        /// <summary>
        /// Device is also the value of ELMTNAME_DEVICE, so this value and that element name produce
        /// identical text.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_DEVICE = "Device";
        /// <summary>
        /// PW_Status, Non_PW_Status, PW_Alert and Failed are values containing underscores.
        /// Maintenance and Advisory are plain words.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_PWSTATUS = "PW_Status";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_NONPWSTATUS = "Non_PW_Status";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_FAILED = "Failed";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_PWALERT = "PW_Alert";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_MAINTENANCE = "Maintenance";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_ADVISORY = "Advisory";
        /// <summary>
        /// true and false are lower case, the canonical form of an XML Schema boolean. They differ
        /// from Yes and No below.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_TRUE = "true";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_FALSE = "false";
        /// <summary>
        /// ACTIVE, INACTIVE and DISABLE are upper-case forms. Active, Inactive and Disable below
        /// are mixed-case forms of the same words, and a case-sensitive comparison treats each pair
        /// as different.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_ACTIVE_UPPER = "ACTIVE";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_INACTIVE_UPPER = "INACTIVE";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_DISABLE_UPPER = "DISABLE";
        /// <summary>
        /// No and Yes are a separate pair of values from true and false.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_NO = "No";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_YES = "Yes";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_INACTIVE = "Inactive";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_ACTIVE = "Active";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_SUPPRESSED = "Suppressed";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_DISABLE = "Disable";
        /// <summary>
        /// Read and Sensor are standalone values in this group.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_READ = "Read";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_EMPTY = "";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string VALUE_SENSOR = "Sensor";
        #endregion
        #region RecordSetTag
        /// <summary>
        /// These constants are named as column names. Section, Label, Help, Type and Units share
        /// text with element and attribute names elsewhere in the class.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string RECORDSET_COLUMN_SECTION = "Section";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string RECORDSET_COLUMN_LABEL = "Label";
        /// <summary>
        /// ValueAsString is the only column name here not shared with another constant.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string RECORDSET_COLUMN_VALUEASSTRING = "ValueAsString";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string RECORDSET_COLUMN_HELP = "Help";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string RECORDSET_COLUMN_TYPE = "Type";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string RECORDSET_COLUMN_UNITS = "Units";
        #endregion

        #endregion


        #region For Physical Network List
        /// <summary>
        /// PhysicalNetworks, Devices and PhysicalNetwork are element names. PhysicalNetwork is
        /// distinct from the Network value of ELMTNAME_PHYSICAL_NET.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PHYSICAL_NETS = "PhysicalNetworks";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_DEVICES = "Devices";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ELMTNAME_PHYSICAL_NETWORK = "PhysicalNetwork";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AMS_SERVER = "AMSServer";
        /// <summary>
        /// KEY and NetworkKEYREF are attribute names, both with upper-case KEY, and they match only
        /// in that case.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_KEY = "KEY";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NET_NAME = "Name";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NET_KIND = "Kind";
        /// <summary>
        /// AsyncCommDepth is an attribute name found only in this group.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NET_ASYNC_COMM_DEPTH = "AsyncCommDepth";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_NET_REF_KEY = "NetworkKEYREF";
        /// <summary>
        /// AMSPath differs from the AmsPath value of ATTRNAME_AMSPATH only in case.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_AMS_PATH = "AMSPath";
        /// <summary>
        /// ConnectionState is an attribute name, while Connected on the next line is a value, not a
        /// name.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTRNAME_CONNECTIONSTATE = "ConnectionState";
        [MarshalAs(UnmanagedType.LPWStr)]
        public const string ATTR_VALUE_CONNECTED = "Connected";
        #endregion For Physical Network List
    }

   
}
