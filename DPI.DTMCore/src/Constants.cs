/*
 * Holds the shared string keys, state names, request names, data type names, log categories,
 * application names, status names and path fragments used across the DTM core, with no logic of
 * its own. The path constants are fragments that join into longer relative paths. Several keys
 * appear in more than one class with the same text.
 */
namespace SOLRELIO.DTM
{
    public class DTMConstants
    {
        public const string DTM_DATA_STATE = "DtmDataState";
        public const string DTM_STORAGE_STATE = "DtmStorageState";
        public const string DTM_NAME = "DtmName";
        public const string OFFLINEDATA = "OffLineData";
        public const string SIMULATION = "Simulation";
        public const string CHANNEL_DATA = "ChannelData";
        public const string BUSADDRESS = "BusAddress";
        public const string LANGUAGECODE = "LanguageCode";
        public const string CHANNELMODULESECTION = "channelModuleSection";
        public const string CHANNELSECTION = "channelSection";
        public const string PARAM_DTMSTATE_MACHINE = "DTM_STATE_MACHINE";
        public const string PARAM_ADDRESS_1 = "Address1";
        public const string PARAM_ADDRESS_2 = "Address2";
        public const string PARAM_ADDRESS_3 = "Address3";
        public const string PARAM_DEVICE_TAG = "DeviceTag";
        public const string PARAM_EXTENDEDIDENTIFIER = "ExtendedIdentifier";
        /// <summary>
        /// Starts with a backslash so it can be appended directly to a directory path: a folder X
        /// gives X\AppData\Images\devicesmall.ico.
        /// </summary>
        public const string DEVICESMALL_ICON = @"\AppData\Images\devicesmall.ico";
        /// <summary>
        /// A composite format string: string.Format with an argument X gives _X.Application.lang,
        /// so the {0} placeholder must stay in the text.
        /// </summary>
        public const string LOCALIZATION_FILE_PATH = "_{0}.Application.lang";
        public const string SUPPORTEDBUSCATEGORY = "SupportedBusCategories";
        public const string HART_Wireless = "HART_Wireless";
        public const string PRIVATE_DIALOG_ENABLED = "PrivateDialogEnabled";
        public const string METHOD_PROGRESS = "MethodProgress";
        public const string CHANGE_COUNTER_MAP = "ChangeCounterMap";
        public const string DTMINFO = "DtmInfo";
        public const int ENGLISH = 1033;

        //DTM Constants        
        public const string DTMHARTDATABASEPATH = "DTM" + @"\" + "DTMDatabase.xml";        
        /// <summary>
        /// Refers to DTMFFPROTOCOLPATH, which is declared further down; constants may do this
        /// regardless of order. It evaluates to DTM\, then the folder named by FFPROTOCOLPATH, then
        /// DTMDatabase.xml.
        /// </summary>
        public const string DTMFFDATABASEPATH = DTMFFPROTOCOLPATH + "DTMDatabase.xml";
        /// <summary>
        /// Each protocol path ends with a backslash so that a file name can be appended directly,
        /// as DTMFFDATABASEPATH does.
        /// </summary>
        public const string HARTPROTOCOLPATH = "036D1498-387B-11D4-86E1-00E0987270B9" + @"\";
        /// <summary>
        /// Equals DTMPATH followed by HARTPROTOCOLPATH but is written out as its own literal, so
        /// changing either of those does not update this one.
        /// </summary>
        public const string DTMHARTPROTOCOLPATH = @"DTM\036D1498-387B-11D4-86E1-00E0987270B9" + @"\";
        public const string FFPROTOCOLPATH = "036D1691-387B-11D4-86E1-00E0987270B9" + @"\";
        /// <summary>
        /// DTMPATH plus the FFPROTOCOLPATH folder, kept as a separate literal in the same way as
        /// the HART pair.
        /// </summary>
        public const string DTMFFPROTOCOLPATH = @"DTM\036D1691-387B-11D4-86E1-00E0987270B9" + @"\";
        public const string DTMPATH = "DTM" + @"\";
        /// <summary>
        /// The leading backslash lets it follow a directory path that has no trailing separator.
        /// </summary>
        public const string LORSAVANEXE = @"\" + "LorsaVan.exe";                
        public const string DTMARGUMENT = "ISDTM";
        public const string FDTARGUMENT = "ISFDT";
    }

    public class DTMDataConstants
    {
        /// <summary>
        /// Aliases DTMConstants.DTM_NAME, so both always hold the same text. The other keys in this
        /// class that match DTMConstants entries, such as LANGUAGE_CODE and CHANGE_COUNTER_MAP, are
        /// separate literals.
        /// </summary>
        public const string DTM_NAME = DTMConstants.DTM_NAME;
        public const string LANGUAGE_CODE = "LanguageCode";
        public const string DEVICE_TAG = "DeviceTag";
        public const string IS_METHOD_RUNNING = "IsMethodRunning";
        public const string CHANGE_COUNTER_MAP = "ChangeCounterMap";
        public const string PARAMETER_LABEL = "ParameterLabel";
        public const string USER_LEVEL = "UserLevel";
        public const string SYSTEM_TAG = "SystemTag";
        public const string ACTIVEX_VIEW_DEFINITION = "ActiveXViewDefinition";
        public const string SCHEMA_PATH = "SchemaPath";
        public const string RESOURCE_FILENAME = "ResourceFileName";
        public const string DTM_STATE = "DtmState";
    }

    /// <summary>
    /// Unlike the other classes here, these are static fields rather than constants. They are set
    /// at type initialization, can be reassigned at runtime, and cannot be used as switch case
    /// labels.
    /// </summary>
    public class DTMDataState
    {
        public static string Default = "default";
        public static string ValidModified = "validModified";
        public static string InvalidModified = "invalidModified";
        public static string AllDataLoaded = "allDataLoaded";
        public static string Zombie = "zombie";
    }

    public class DTMStorageState
    {
        public const string Transient = "transient";
        public const string Persistent = "persistent";
    }    

    /// <summary>
    /// Several names come in pairs, a base name and one with a 1_2 suffix, e.g. GetFunctions and
    /// GetFunctions1_2. The two are distinct strings.
    /// </summary>
    public class FDTXmlFiles
    {
        public const string GetFunctions = "GetFunctions";
        public const string GetFunctions1_2 = "GetFunctions1_2";
        public const string GetInvalidDeviceFunctions = "GetInvalidDeviceFunctions";
        public const string GetOfflineFunctions = "GetOfflineFunctions";
        public const string GetOfflineFunctions1_2 = "GetOfflineFunctions1_2";
        public const string GetInformation = "GetInformation";
        public const string GetDocumentation = "GetDocumentation";
        public const string GetOnlineCompare = "GetOnlineCompare";
        public const string GetDeviceStatus = "GetDeviceStatus";
        public const string GetUserMessage = "GetUserMessage";
        public const string GetVariableAuditTrail = "GetVariableAuditTrail";
        public const string GetSingleDeviceItemListInstance = "GetSingleDeviceItemListInstance";
        public const string GetSingleDeviceReadResponse = "GetSingleDeviceReadResponse";
        public const string GetSingleDeviceWriteResponse = "GetSingleDeviceWriteResponse";
        public const string GetBasicChannelParameter = "GetBasicChannelParameter";
        public const string GetDataExchangeRequest = "GetDataExchangeRequest";
        public const string GetConnectionRequest = "GetConnectionRequest";
        public const string GetExtendedConnectionRequest = "GetExtendedConnectionRequest";
        public const string GetDisconnectRequest = "GetDisconnectRequest";
        public const string GetChannelParameter = "GetChannelParameter";
        public const string GetChannelParameter1_2 = "GetChannelParameter1_2";
        public const string GetDTMParameterInstance = "GetDTMParameterInstance";
        public const string GetDTMParameterInstance1_2 = "GetDTMParameterInstance1_2";
        public const string GetDeviceIdentification = "GetDeviceIdentification";
        public const string GetWirelessDeviceIdentification = "GetWirelessDeviceIdentification";
        public const string GetDefaultChannelConfiguration = "GetDefaultChannelConfiguration";
        public const string GetChannelModuleDefinition = "GetChannelModuleDefinition";
    }

    public class FdtDataTypes
    {
        public const string Bool = "bool";
        public const string Byte = "byte";
        public const string Int = "int";
        public const string Float = "float";
        public const string Ascii = "ascii";
        public const string PackedAscii = "packedAscii";
        public const string Time = "time";
        public const string Date = "date";
        public const string BitString = "bitString";
        public const string Enumerator = "enumerator";
    }

    public class LogTypes
    {
        public const string Debug = "Debug";
        public const string Info = "Info";
        public const string Warning = "Warning";
        public const string Error = "Error";
        public const string Fatal = "Fatal";
        public const string EnterBlock = "EnterBlock";
        public const string LeaveBlock = "LeaveBlock";
        public const string Exception = "Exception";
    }

    public class fdtApplictionID
    {
        public const string OnlineParameterize = "OnlineParameterize";
        public const string OfflineParameterize = "OfflineParameterize";
        public const string About = "About";
        public const string ChannelParameterize = "ChannelParameterize";
        public const string OfflineCompare = "OfflineCompare";
        public const string OnlineCompare = "OnlineCompare";
    }

    public class DeviceStatusType
    {
        public const string Failed = "Failed";
        public const string Maintanance = "Maintanance";
        public const string Advisory = "Advisory";
        public const string OutOfSpecification = "OutOfSpecification";
        public const string FunctionCheck = "FunctionCheck";
        public const string Good = "Good";
    }
}
