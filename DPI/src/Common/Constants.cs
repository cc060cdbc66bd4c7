/*
 * Collects compile-time constants shared across the program: configuration key names, section and
 * file names, connection-type identifiers, data-type names, serial and timing numbers, register
 * ranges, device identifiers, date formats and user-facing message text. Every member is const, so
 * each value is copied into every assembly that uses it when that assembly is compiled, and
 * changing a value means rebuilding those callers. Several constants share a value or have a value
 * that differs from their name, as noted where it matters. ConditionManager uses Priorities.High
 * for its read, and it names its section in the same camelCase style as the section constants
 * here.
 */
using System;
using System.Linq;
using System.Text;

namespace SOLRELIO.Common
{
    /// <summary>
    /// Consists of Constants
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Separator of the parts of a key or a qualified name.
        /// </summary>
        public const string PERIOD = ".";

        /// <summary>
        /// Relative path with backslash separators; if it is opened as it stands, it resolves
        /// against the process's current directory. The EOL_ variant below differs only in the
        /// prefix of the file name.
        /// </summary>
        public const string FrameworkConfiguration = "Repositories\\FrameworkConfiguration.xml";
        public const string EOL_FrameworkConfiguration = "Repositories\\EOL_FrameworkConfiguration.xml";
        /// <summary>
        /// Bare file name with no folder, unlike the two paths above, so the directory comes from
        /// whatever path it is joined to.
        /// </summary>
        public const string PREFERENCEFILENAME = "PreferenceSetting.xml";
        /// <summary>
        /// From here the values are mostly upper-case words equal to their constant names. Ordinal
        /// lookups will not match other spellings of the case.
        /// </summary>
        public const string PORT = "PORT";
        public const string STOPBITS = "STOPBITS";
        public const string PARITY = "PARITY";
        public const string BAUDRATE = "BAUDRATE";
        public const string ADDRESS = "ADDRESS";
        public const string POLLINGADDRESS = "POLLINGADDRESS";
        public const string IPADDRESS = "IPADDRESS";
        public const string STARTIPADDRESS = "STARTIPADDRESS";
        public const string ENDIPADDRESS = "ENDIPADDRESS";
        public const string TCPPORT = "TCPPORT";
        public const string ADDRESSSET = "ADDRESSSET";
        public const string MASTERTYPE = "MASTERTYPE";
        public const string CONNECTIONTYPE = "CONNECTIONTYPE";
        public const string HOST = "HOST";
        public const string DEVICETAG = "DEVICETAG";
        public const string DEVICETYPECODE = "DEVICETYPECODE";
        public const string DEVICETYPE = "DEVICETYPE";
        public const string DEVICEID = "DEVICEID";
        /// <summary>
        /// VENDOR_CODE and VENDORCODE both hold "VENDOR", so either name reaches the same key.
        /// Changing one value without the other would split them.
        /// </summary>
        public const string VENDOR_CODE = "VENDOR";
        public const string VERSION = "VERSION";
        public const string MAX_TIMEOUT = "MAX_TIMEOUT";
        public const string ESTIMATED_TIME = "ESTIMATED_TIME";
        public const string DEVICENAME = "DEVICENAME";
        public const string VENDORNAME = "VENDORNAME";
        public const string VERSION_TEXT = "VERSION_TEXT";
        public const string FEATURE_KEY = "FEATURE_KEY";
        /// <summary>
        /// Holds mixed-case "UserName", unlike the upper-case keys around it, so lookups must use
        /// exactly this case.
        /// </summary>
        public const string USERNAME = "UserName";
        public const string MODE = "MODE";
        public const string BTSourceDeviceName = "BT_SOURCE_DEVICE_NAME";
        public const string BTSourceDeviceAddress = "BT_SOURCE_DEVICE_ADDRESS";
        public const string BTDestinationDeviceName = "BT_DEST_DEVICE_NAME";
        public const string BTDestinationDeviceAddress = "BT_DEST_DEVICE_ADDRESS";
        public const string BTActuatorAddress = "BT_ACTUATOR_ADDRESS";
        public const string BT_PIN = "1234";
        public const string DELAY = "DELAY";
        public const string OPERATOR_ID = "OPERATOR_ID";
        public const string XTERS232_USERID = "XTERS232_USERID";
        public const string SYSTEM_INFO = "SYSTEM_INFO";
        public const string ISSUPPORTED = "ISSUPPORTED";
        /// <summary>
        /// Mixed case like USERNAME, so its value differs from its name.
        /// </summary>
        public const string DEVICEMODEL = "DeviceModel";
        public const string UID = "UID";
        public const string DEVICECODE = "DEVICECODE";
        public const string SOFTWAREVERSIONID = "SOFTWAREVERSIONID";
        public const string HARTDEVICEID = "HARTDEVICEID";
        public const string HARTDEVICE_MFG_ID = "HARTDEVICE_MFG_ID";
        public const string HART_Revision = "HART_Revision";
        public const string TRANSMITTERREVISION = "TRANSMITTERREVISION";
        public const string MANUFACTUREID = "MANUFACTUREID";
        public const string MODBUSSLAVEADDRESS = "MODBUSSLAVEADDRESS";
        public const string ACTUATORTYPE = "ACTUATORTYPE";
        public const string SERIALNUMBER = "SERIALNUMBER";
        public const string FIRMWAREREVISION = "FIRMWAREREVISION";
        public const string MUXADDRESS = "MUXADDRESS";
        public const string PROTOCOLTYPE = "PROTOCOLTYPE";
        public const string DISPLAYNAME = "DISPLAYNAME";
        public const string MUXADDRESSRANGE = "MUXADDRESSRANGE";
        public const string ISMULTIDROPENABLED = "ISMULTIDROPENABLED";
        public const string PORTHANDLER = "PORTHANDLER";
        public const string VENDORCODE = "VENDOR";
        public const string AMSDEVICEID = "AMSDEVICEID";
        public const string PLANTSERVER = "PLANTSERVER";
        public const string MUXDEVICETYPECODE = "MUXDEVICETYPECODE";
        public const string MUXMANUFACTUREID = "MUXMANUFACTUREID";
        public const string MUXHARTDEVICEID = "MUXHARTDEVICEID";
        public const string ISPOWERMODEENABLED = "ISPOWERMODEENABLED";
        public const string FFDEVICEID = "FFDEVICEID";
        public const string HART_UNIQUE_ID = "HART_UNIQUE_ID";
        public const string IsLoadConfiguration = "IsLoadConfiguration";
        public const string PARAMETERSETVERSION = "PARAMETERSETVERSION";
        public const string DEVREVISION = "DEVREVISION";
        public const string BLUETOOTHTYPE = "BLUETOOTH_TYPE";
        public const string ACTUATORNUMBER = "ACTUATORNUMBER";
        public const string CONTROLNUMBER = "CONTROLNUMBER";
        public const string DISPLAYSERIALNUMBER = "DISPLAYSERIALNUMBER";
        public const string DISPLAYLOGIKBASISFIRMWARENUMBER = "DISPLAYLOGIKBASISFIRMWARENUMBER";
        /// <summary>
        /// Capitalized state words; compared text has to match this capitalization under ordinal
        /// comparison.
        /// </summary>
        public const string Active = "Active";
        public const string Inactive = "Inactive";

        /// <summary>
        /// This block uses PascalCase values instead of upper case, so for example LANGUAGE holds
        /// "Language".
        /// </summary>
        public const string LANGUAGE = "Language";
        public const string INDICATORTYPE = "IndicatorType";
        public const string NETWORKTREESTATE = "NetworkTreeState";
        public const string SHOWONLYVENDERSUPPORTEDDEVICES = "ShowOnlyVendorSupportedDevices";
        public const string ISSERVICERUNNING = "IsServiceRunning";
        public const string PREFERENCESETTING = "PreferenceSetting";
        public const string PLACEHOLDERICON = "PlaceHolderIcon";
        public const string LORSAVANSERVICE = "LorsaVanService";
        public const string IsRDMSlaveInBackground = "IsRDMSlaveInBackground";
        public const string IsRawValueInPositionDial = "IsRawValueInPositionDial";
        public const string IsTemperatureinDegFahrenheit = "IsTemperatureinDegFahrenheit";
        public const string VA_SetPointPort = "VA_SetPointPort";
        public const string VA_SetPointPercentage = "VA_SetPointPercentage";
        /// <summary>
        /// LOGGING_IN holds "Started" and LOGGING_OUT holds "Finished". The values share no words
        /// with the names, so search by value when tracing this text.
        /// </summary>
        public const string LOGGING_IN = "Started";
        public const string LOGGING_OUT = "Finished";
        public const string ISRDMSLAVE = "IsRDMSlave";
        public const string OVER_BLUETOOTH = "OVER_BLUETOOTH";
        public const string ISENCRYPTED = "ISENCRYPTED";
        /// <summary>
        /// PositionRaw holds "Position", while MPAPositionRaw further down holds "PositionRaw". The
        /// names and values cross over, so check the value before picking one.
        /// </summary>
        public const string PositionRaw = "Position";
        public const string READWRITE = "ReadWrite";
        public const string IsXTERS232 = "IsXTERS232";
        /// <summary>
        /// The value does not match the constant's name.
        /// </summary>
        public const string IsSNAPONFROMTOOLS = "IsDortaTroFromTools";
        public const string IsSNAPONLAUNCHFROMDEVICE = "IsSnapLaunchFromDevice";
        //NetworkType
        public const string COM = "COM";
        /// <summary>
        /// Holds upper-case "HART", while the Hart constant further down holds "Hart"; under
        /// ordinal comparison these are different strings.
        /// </summary>
        public const string HART = "HART";
        public const string Modbus = "Modbus";
        /// <summary>
        /// Begins with a dash, unlike the other values, so it reads as a command-line switch rather
        /// than a lookup key.
        /// </summary>
        public const string EMBEDDING = "-Embedding";
        public const string Bluetooth = "Bluetooth";
        public const string RS232 = "RS232";
        public const string ADDITION = "Addition";
        public const string SUBTRACTION = "Subtraction";
        public const string MULTIPLICATION = "Multiplication";
        public const string DIVISION = "Division";
        public const string COMMANDSTATUS = "CommandStatus";
        public const string TRANSACTION = "Transaction";
        public const string REPLY = "Reply";
        public const string REQUEST = "Request";
        public const string OPCLICENSEKEY = "OPC_LICENSE_KEY_PLACEHOLDER";
        public const string HARTFRAME = "HART_Frame";
        /// <summary>
        /// VALUE begins with a slash and PARAM has a slash at both ends. For example, "Device" +
        /// PARAM + "Speed" + VALUE gives "Device/Param/Speed/Value".
        /// </summary>
        public const string VALUE = "/Value";
        public const string PARAM = "/Param/";
        public const string Fieldbus = "Fieldbus";
        public const string WriteCommand = "WriteCommand";
        public const string VA_Tag = "VA_Tag";
        public const string VA_XTERS232Tag = "VA_XTERS232Tag";
        /// <summary>
        /// Starts with a backslash, so on Windows Path.Combine(base, LogPath) returns LogPath alone
        /// and drops base. Plain concatenation onto a directory without a trailing separator keeps
        /// the directory.
        /// </summary>
        public const string LogPath = "\\Logs\\Application.log";
        /// <summary>
        /// Same camelCase style as "conditionSection" in ConditionManager; GetSection lookups pass
        /// these exact spellings.
        /// </summary>
        public const string VARIABLESECTION = "variableSection";
        public const string TYPESECTION = "typeSection";
        public const string CommandSection = "commandSection";
        public const string ModbusSection = "modbusSection";
        public const string FeatureSection = "featureSection";
        public const string WidgetSection = "widgetSection";
        public const string NavigationSection = "navigationSection";
        /// <summary>
        /// Bare file names with no folder; the location comes from whatever path they are joined
        /// to.
        /// </summary>
        public const string DTMInformation = "DTMInformation.xml";
        public const string FDTDTMInformation = "FDTDTMInformation.xml"; 
        /// <summary>
        /// ISDTMAPPLICATION holds "ISDTM", while the constant named ISDTM holds "dtm". Reading
        /// Constants.ISDTM therefore gives the lower-case word, not its own name.
        /// </summary>
        public const string ISDTMAPPLICATION = "ISDTM";
        /// <summary>
        /// DTMCLSID + DTMGUID + INPROCSERVER32 joins into the Windows registry form
        /// CLSID\{guid}\InprocServer32; the trailing and leading backslashes supply the separators.
        /// </summary>
        public const string DTMCLSID = "CLSID\\";
        public const string DTMGUID = "{EA82BEB9-E65B-4198-9BF6-89C32B8BC0AF}";
        public const string INPROCSERVER32 = "\\InprocServer32";
        public const string ISDTM = "dtm";
        public const string COMMUNICATIONREFERENCE = "COMMUNICATIONREFERENCE";
        public const string ISFDT = "ISFDT";
        public const string MM = "mm";
        public const string REFRESHDTMNAVIGATATION = "RefreshDTMNavigation";
        public const string DTM = "DTM";
        public const string MESSAGEINFORMATION = "messageInformation";
        public const string COMDTMUserLevel = "COMDTMUserLevel";
        /// <summary>
        /// User-facing message text rather than a key, so changing the wording changes only what is
        /// shown.
        /// </summary>
        public const string DTMLOGIN = "LorsaVan is already running with different user other than observer. Please login as observer.";
        public const string APPLICATION_RUNNING = "LorsaVan is currently busy with another device. Cancel the current operation in LorsaVan or wait for it to complete, close the tag, then try again.";
        public const string SNAPONSOLO = "LorsaVan DORTATRO must be launched from an EIM, Pellalor actuator AMS Device Manager application.";
        public const string DTMSOLO = "LorsaVan DTM must be launched from an EIM, Pellalor actuator FDT frame application.";
        public const string APPLICATION_TITLE = "LorsaVan";
        /// <summary>
        /// Same English wording as the message .NET gives the ArgumentOutOfRangeException that
        /// DateTime's Add methods throw when the result falls outside DateTime's range. The UserMsg
        /// constant below is the text meant for display.
        /// </summary>
        public const string UnrepresentableDateTimeError = "The added or subtracted value results in an un-representable DateTime.";
        public const string UnrepresentableDateTimeUserMsg = "Please provide the initial datetime value in valid range.";
        public const string AnalogOutput2Row = "AnalogOutput2Row";
        public const string TEC2000= "TEC2000";
        public const string VA_AuxiliaryControlModule = "VA_AuxiliaryControlModule";
        /// <summary>
        /// Both this prompt and the next end in a yes/no question, but with opposite meanings: yes
        /// here means continue, while yes to SCREEN_RESOLUTION_FAIL means close.
        /// </summary>
        public const string MIN_REQUIREMENT_FAIL = "Your computer does not meet the minimum requirement to execute LorsaVan. LorsaVan may not work properly. For details please refer the system requirement section in LorsaVan user manual. Would like to still continue?";
        public const string SCREEN_RESOLUTION_FAIL = "Screen Resolution is below supported resolution.LorsaVan may not work properly. For details please refer the Hardware Requirements section in LorsaVan user manual. Would like to close the application?";
        public const string MEMORY_CHK_FAILURE_MSG = "Exception occured while fetching physical memory detail.";
        /// <summary>
        /// The suffix digits equal the values, so numeric order 352 &lt; 354 &lt; 361 matches the
        /// name order.
        /// </summary>
        public const int  M2CP_v354 = 354;
        public const int M2CP_v352 = 352;
        public const int M2CP_v361 = 361;
        /// <summary>
        /// A pair of values: 3 for entering and 0 for leaving.
        /// </summary>
        public const int EHOFFEnterSetupMode = 3;
        public const int EHOFFExitSetupMode = 0;

        //constants used for DTM 
        public const string MPAPositionRaw = "PositionRaw";
        public const string PortCalibrationWindow = "PortCalibrationWindow";

        public const string LiveEncoderValue = "LiveEncoderValue";
        public const string HARTNetwork = "HARTNetwork";
        /// <summary>
        /// The string "4", not an int, so compare it with strings or parse it first.
        /// </summary>
        public const string NetworkBlock = "4";
        public const string MenuNamesToHide = "MenuNamesToHide";
        /// <summary>
        /// Together with MIN_SCREEN_WIDTH this gives a 1024 x 768 minimum. For example, 1366 x 768
        /// meets both values, while 1280 x 720 falls short on height.
        /// </summary>
        public const int MIN_SCREEN_HEIGHT = 768;
        public const int MIN_SCREEN_WIDTH = 1024;
        public const int MIN_RAM_REQUIRED = 2;
        /// <summary>
        /// NoOfBitsInOneByte and DataBits are separate constants that both hold 8, so changing one
        /// leaves the other as it is.
        /// </summary>
        public const int NoOfBitsInOneByte = 8;

        public const string BluetoothCOMPort = "BluetoothCOMPort";
        public const string RTSACP = "RTSACP";
        public const string USER_LEVEL = "USER_LEVEL";
        public const string USER_PASSWORD = "USER_PASSWORD";

        /// <summary>
        /// These two equal short.MinValue and short.MaxValue, the ends of the signed 16-bit range.
        /// </summary>
        public const int RTSInvalidLowerEnumValue = -32768;
        public const int RTSInvalidUpperEnumValue = 32767;
        /// <summary>
        /// 32778 exceeds short.MaxValue (32767), so it fits in ushort or int but not in short.
        /// EHOSoftwareRevision (32771) is the same case.
        /// </summary>
        public const int RTSSoftwareRevision = 32778;
        /// <summary>
        /// 99999 exceeds ushort.MaxValue (65535), so it needs at least an int.
        /// </summary>
        public const int BIFFIEOLSoftwareRevision = 99999;
        public const int EHOSoftwareRevision = 32771;
        public const int DeviceCode = 0;
        public const int RTSACPBaudRate = 115200;
        
        /// <summary>
        /// Combined with RTSACPBaudRate, 115200 / 10 = 11520 characters a second, about 86.8
        /// microseconds per character.
        /// </summary>
        public const int CharacterBitsInFrame = 10;

        public const int DataCountSizeForException = 1;       
        public const int TotalDatalengthForReadAndWrite = 1036;


        public const int TotalFrameCRClength = 4;
        public const int DataLengthSize = 2;
        public const int MaxBufferSize = 10024;
        /// <summary>
        /// Same value as DefaultDelay and CONST_1000, but each is a separate constant.
        /// </summary>
        public const int TotalTimeoutPeriod = 1000;


        /// <summary>
        /// Three separate zero-based start indexes that all hold 0.
        /// </summary>
        public const int FrameStartPosition = 0;
        public const int CurrentPositionOfFrame = 0;
        public const int CursorPositionInFrame = 0;
        /// <summary>
        /// DefaultTimeOutDelay and TimeoutPeriodForBluetooth both hold 2000; no unit is stated
        /// here.
        /// </summary>
        public const int DefaultTimeOutDelay = 2000;
        public const int DefaultDelay = 1000;
        public const int DataBits = 8;
        public const int FW_CRC_Command_Length = 5;


        public const int TimeoutPeriodForBluetooth = 2000;

        /// <summary>
        /// 255 equals byte.MaxValue, so a count up to this limit fits in a byte.
        /// </summary>
        public const int MaximumDevices = 255;

        public const string Hart = "Hart";
        public const string Irda = "Irda";
        /// <summary>
        /// Display names: ModbusRTU and ModbusASCII contain a space, unlike the key-style values
        /// elsewhere.
        /// </summary>
        public const string ModbusRTU = "Modbus RTU";
        public const string ModbusASCII = "Modbus ASCII";
        public const string Unknown = "Unknown";

        /// <summary>
        /// Typed as byte; 0xA5 is 165 in decimal.
        /// </summary>
        public const byte RTS_FW_DW_STARTBYTE = 0XA5;

        /// <summary>
        /// In .NET custom formats "/" is the culture's date separator, so these two may print
        /// another separator under some cultures. The Slashed form escapes it to force a literal
        /// slash.
        /// </summary>
        public const string DateFormat_MMDDYYYY = "MM/dd/yyyy";
        public const string DateFormat_DDMMYYYY = "dd/MM/yyyy";
        public const string DateFormat_DDMMYYYYSlashed = @"dd\/MM\/yyyy";
        /// <summary>
        /// HH is the 24-hour clock (00-23); hh is the 12-hour clock and is paired with tt for the
        /// AM/PM designator.
        /// </summary>
        public const string TimeFormat_HHmmss = "HH:mm:ss";
        public const string TimeFormat_hhmmsstt = "hh:mm:ss tt";
        public const string DateTimeFormat_MMddyyyy_hhmmsstt = "MM/dd/yyyy hh:mm:ss tt";
        /// <summary>
        /// Same value as DataType.UTCDateTime.
        /// </summary>
        public const string UTCDateTime = "UTCDateTime";

        public const string RTSActuatorType = "RTSActuatorType";
              
        public const string RTSDefaultPassword = "RTSDefaultPassword";

        /// <summary>
        /// The leading and trailing backslashes let RegisterMappingFolderPath +
        /// RegisterMappingFileName join into \Devices\RTS\RegisterMapping\RegisterMapping.xml. The
        /// leading backslash brings the same Path.Combine behavior as LogPath.
        /// </summary>
        public const string RegisterMappingFolderPath = "\\Devices\\RTS\\RegisterMapping\\";
        public const string RegisterMappingFileName = "RegisterMapping.xml";
        
        public const string RegisterMappingFileSchema = "RegisterMappingSchema.xsd";

        public const string IPString = "IPString";
        public const string KKSNumber = "KKSNumber";
        public const string DefaultOptionMask = "Default";
        public const string KKSCompactString = "KKSCompactString";

        /// <summary>
        /// As a per-read cap, 48 means 300 registers would take 7 reads (six of 48 and one of 12),
        /// while 125 would take 3.
        /// </summary>
        public const int RTSACPMaxRandomRegisterReadAllowed = 125;
        public const int ModbusMaxRegisterReadAllowed = 48;

        /// <summary>
        /// 4000 lies between the maximum-value start (3000) and the function-and-permission start
        /// (5000).
        /// </summary>
        public const int FormatAndUnitStartingRegister = 4000;
        /// <summary>
        /// 0x002 to 0x1FF is 2 to 511, which is 510 registers counted inclusively.
        /// </summary>
        public const int StartingRegisterNumber = 0x002;
        public const int LastRegisterNumber = 0x1FF;

        /// <summary>
        /// Holds the same value as TotalTimeoutPeriod and DefaultDelay, but is separate, so
        /// changing any of them leaves the others as they are.
        /// </summary>
        public const int CONST_1000 = 1000;

        public const int MinimumValueStartingRegister = 2000;							// 2000 - 3000 register is for minimum value
        public const int MaximumValueStartingRegister = 3000; 						// 2000 - 3000 register is for maximum value
        public const int FunctionAndPermissionStartingRegister = 5000;						// 5000 - 6999 Registers are for functions and permission w.r.t option mask
        public const int OptionMaskStartingRegister = 7000;						// 7000 - 7014 Registers are for option mask
        /// <summary>
        /// 7000 to 7014 inclusive is 15 registers.
        /// </summary>
        public const int OptionMaskLastRegister = 7014;
        public const int ParameterCategoryVisibilityStartingRegister = 8001;       //8001 - 8053
        /// <summary>
        /// 8001 to 8053 inclusive is 53 registers.
        /// </summary>
        public const int ParameterCategoryVisiblitityLastRegister = 8053;
        public const int CommandPermissionStartingRegister = 8500;                   //8500 - 8536
        /// <summary>
        /// 8500 to 8536 inclusive is 37 registers.
        /// </summary>
        public const int CommandPermissionLastRegister = 8536;

        public const string RTSConfigSchemaFileName = "RTSConfigSchema.xsd";

        /// <summary>
        /// Device type code 126 here and 127 for LatestDeviceTypeCodeForXTEOrICON further down
        /// differ by one; DeviceTypeCodeForRTS_HART is 114. All three fit in a byte.
        /// </summary>
        public const int LegacyDeviceTypeCodeForXTEOrICON = 126;
        /// <summary>
        /// These IDs run from 36863 (ICON2K) to 36871 with no gaps or repeats, and all fit in
        /// ushort.
        /// </summary>
        public const int XTE3KLegacyDeviceSoftwareVersionID = 36864;
        public const int ICON3KLegacyDeviceSoftwareVersionID = 36865;
        public const int XTE3KLatestDeviceSoftwareVersionID = 36866;
        public const int ICON3KLatestDeviceSoftwareVersionID = 36867;
        public const int ICON2KLegacyDeviceSoftwareVersionID = 36863;
        public const int EFS2KDeviceSoftwareVersionID = 36868;
        public const int EFS3KDeviceSoftwareVersionID = 36869;
        public const int F012KDeviceSoftwareVersionID = 36870;
        public const int F013KDeviceSoftwareVersionID = 36871;

        public const string Object301ValueForLantavo = "ICO";
        public const string Object301ValueForLantavo_IC3 = "IC3";
        public const string Object301ValueForPellalor = "XTE";
        public const string ActTagName = "ACT";

        

        /// <summary>
        /// Revision strings: ordinal comparison orders "9.04" before "9.44", but would put "10.00"
        /// before "9.00", so parse them before comparing by size.
        /// </summary>
        public const string XTEICON_LegacyBaseBoardSupportedRev = "9.04";
        public const string XTEICON_RevampBaseBoardSupportedRev = "9.44";
        public const string ICON2K_MinimumBaseBoardSupportedRev = "4.00";
        public const string ICON2K_MaximumBaseBoardSupportedRev = "9.00";
        public const string ICON2K_BLEBaseBoardSupportedRev = "7.03";
        public const string XTEICON_BLEMinimumBaseBoardSupportedRev = "9.11";
        public const int LatestDeviceTypeCodeForXTEOrICON = 127;
        public const int DeviceTypeCodeForRTS_HART = 114;
        
        public const string LEGACY = "Legacy";
        /// <summary>
        /// The string "2000", not an int.
        /// </summary>
        public const string TwoThousand = "2000";
        /// <summary>
        /// The digits "1" and "0" are stored as strings, so they do not equal the ints 1 and 0.
        /// </summary>
        public const string LogicCardMfgForPellalor = "1";
        public const string LogicCardMfgForLantavo = "0";


        /// <summary>
        /// Held as strings one apart, like the ints 126 and 127 above; compare them as strings or
        /// parse them first.
        /// </summary>
        public const string LegacyDeviceTypeIDForXTEOrICON = "46974";
        public const string LatestDeviceTypeIDForXTEOrICON = "46975";

    }

    /// <summary>
    /// Each value equals its constant's name, so nameof(DeviceNames.X) and DeviceNames.X give the
    /// same text.
    /// </summary>
    public class DeviceNames
    {
        /// <summary>
        /// Same value as Constants.TEC2000.
        /// </summary>
        public const string TEC2000 = "TEC2000";
        public const string MPA = "MPA";
        public const string M2CP = "M2CP";
        public const string HQDCM33 = "HQDCM33";
        public const string HQDCM32 = "HQDCM32";
        public const string TEC2 = "TEC2";
        public const string Model500 = "Model500";
        public const string EHO = "EHO";
        public const string RTS = "RTS";
        public const string XTE3000 = "XTE3000";
        public const string ICON3000 = "ICON3000";
        public const string ICON2000 = "ICON2000";
        public const string EFS = "EFS";
        public const string F01 = "F01";
        public const string AMSUNKNOWN = "AMSUNKNOWN";
        public const string TEC2M500 = "TEC2M500";
        public const string BIFFIEOL = "BIFFIEOL";
        

    }

    /// <summary>
    /// Consists of Serial Properties
    /// </summary>
    public class ParityType
    {
        /// <summary>
        /// No parity check occurs.
        /// </summary>        
        public const int None = 0;
        /// <summary>
        /// Sets the parity bit so that the count of bits set is an odd number.
        /// </summary>

        public const int Odd = 1;
        /// <summary>
        /// Sets the parity bit so that the count of bits set is an even number.
        /// </summary>

        public const int Even = 2;
        /// <summary>
        /// Leaves the parity bit set to 1.
        /// </summary>

        public const int Mark = 3;
        /// <summary>
        /// Leaves the parity bit set to 0.
        /// </summary>

        public const int Space = 4;
    }

    /// <summary>
    /// These numbers differ from System.IO.Ports.StopBits, where One is 1, Two is 2 and
    /// OnePointFive is 3, so a direct cast does not carry the meaning across.
    /// </summary>
    public class StopBitsType
    {
        /// <summary>
        /// One stop bit is used.
        /// </summary>
        public const int One = 0;
        /// <summary>
        /// 1.5 stop bits are used.
        /// </summary>

        public const int OnePointFive = 1;
        /// <summary>
        /// Two stop bits are used.
        /// </summary>

        public const int Two = 2;
    }



    /// <summary>
    /// Consists of Connection Types
    /// </summary>
    public class ConnectionType
    {
        /// <summary>
        /// Rtu Type
        /// </summary>
        public const string RTU = "solrelio.modbus.serial.rtu";
        /// <summary>
        /// Rtu Slave Type
        /// </summary>
        public const string RTUSLAVE = "solrelio.modbus.serial.rtuSlave";
        /// <summary>
        /// Tcp Type
        /// </summary>
        public const string TCP = "solrelio.modbus.serial.tcp";
        /// <summary>
        /// Ascii Type
        /// </summary>
        public const string ASCII = "solrelio.modbus.serial.ascii";
        /// <summary>
        /// HART MODEM Type
        /// </summary>
        public const string BEL202 = "solrelio.hart.serial.bel202";
        /// <summary>
        /// HART RS485 Type
        /// </summary>
        public const string RS485 = "solrelio.hart.serial.rs485";
        /// <summary>
        /// NIFF Type
        /// </summary>
        public const string NIFF = "solrelio.ni.ff";
        /// <summary>
        /// MTL Multiplexer Type
        /// </summary>
        public const string MTLMUX = "solrelio.multiplexer.rs485";
        /// <summary>
        /// AMS Type
        /// </summary>
        public const string AMS = "solrelio.ams";
        /// <summary>
        /// HART DTM Type
        /// </summary>
        public const string HARTDTM = "solrelio.dtm.hart";
        /// <summary>
        /// FF DTM Type
        /// </summary>
        public const string FFDTM = "solrelio.dtm.ff";
        /// <summary>
        /// MBBLUE Type
        /// </summary>
        public const string ModbusOverBluetooth = "solrelio.modbus.serial.bluetooth";
        /// <summary>
        /// OFFLINE Type
        /// </summary>
        public const string OFFLINE = "solrelio.modbus.serial.offline";
        /// <summary>
        /// XTE OFFLINE Type
        /// </summary>
        public const string XTEOFFLINE = "solrelio.xters232.serial.offline";
        /// <summary>
        /// HART MODEM Type
        /// </summary>
        public const string HARTMODEM = "solrelio.hart.serial.bel202";
        /// <summary>
        /// HART MULTIPLEXER Type
        /// </summary>
        public const string HARTMULTIPLEXER = "solrelio.multiplexer.rs485";
        /// <summary>
        /// VELLEDEX FF Type
        /// </summary>
        public const string VELLEDEXFF = "solrelio.velledex.ff";
        /// <summary>
        /// HART DORTATRO Type
        /// </summary>
        public const string HARTSNAPON = "solrelio.DortaTro.Hart";
        /// <summary>
        /// FF DORTATRO Type
        /// </summary>
        public const string FFSNAPON = "solrelio.DortaTro.Fieldbus";
        /// <summary>
        /// XTERS 232 Type
        /// </summary>
        public const string XTERS232 = "solrelio.xters232.serial.rs232";
        /// <summary>
        /// XTERS 232 Bluetooth Type
        /// </summary>
        public const string XTERS232OverBluetooth = "solrelio.xters232.serial.bluetooth";
        /// <summary>
        /// RTSACPBLUE Type
        /// </summary>
        public const string RTSACPOverBluetooth = "solrelio.rtsacp.serial.bluetooth";
        /// <summary>
        /// RTSACP OFFLINE Type
        /// </summary>
        public const string RTSACPOFFLINE = "solrelio.rtsacp.serial.offline";
        /// <summary>
        /// RTS ACP Type
        /// </summary>
        public const string RTSACP = "solrelio.rtsacp.serial.rtsacp";
        /// <summary>
        /// FF Offline Type
        /// </summary>
        public const string FFOffline = "solrelio.ff.serial.offline";

    }
    /// <summary>
    /// Consists of Data Type which would be used in creation of Repository.xml
    /// </summary>
    public class DataType
    {
        /// <summary>
        /// Boolean Type
        /// </summary>
        public const string Bool = "Bool";
        /// <summary>
        /// Byte Type
        /// </summary>                
        public const string Byte = "Byte";
        /// <summary>
        /// 8 bit Int Type
        /// </summary>
        public const string Int8 = "Int8";
        /// <summary>
        /// 16 bit Int Type
        /// </summary>
        public const string Int16 = "Int16";
        /// <summary>
        /// 24 bit Int Type
        /// </summary>
        public const string Int24 = "Int24";
        /// <summary>
        /// 32 bit Int Type
        /// </summary>
        public const string Int32 = "Int32";
        /// <summary>
        /// Float Type
        /// </summary>
        public const string Float = "Float";
        /// <summary>
        /// Packed Type
        /// </summary>
        public const string Packed = "Packed";
        /// <summary>
        /// String Type
        /// </summary>
        public const string String = "String";
        /// <summary>
        /// Date Type
        /// </summary>
        public const string Date = "Date";
        /// <summary>
        /// BCD Date Type
        /// </summary>
        public const string BCDDate = "BCDDate";
        /// <summary>
        /// 8 bit Unsigned Int Type
        /// </summary>
        public const string UInt8 = "UInt8";
        /// <summary>
        /// 16 bit Unsigned Int Type
        /// </summary>
        public const string UInt16 = "UInt16";
        /// <summary>
        /// 32 bit Unsigned Int Type
        /// </summary>
        public const string UInt32 = "UInt32";
        /// <summary>
        /// Bit Type
        /// </summary>
        public const string Bit = "Bit";
        /// <summary>
        /// Bits Type
        /// </summary>
        public const string Bits = "Bits";
        /// <summary>
        /// Ascii Type
        /// </summary>
        public const string Ascii = "Ascii";
        /// <summary>
        /// 64 bit Unsigned Int Type
        /// </summary>
        public const string UInt64 = "UInt64";
        /// <summary>
        /// 64 bit Int Type
        /// </summary>
        public const string Int64 = "Int64";
        /// <summary>
        /// Time Type
        /// </summary>
        public const string Time = "Time";
        /// <summary>
        /// BCD 12 Hour Time Type
        /// </summary>
        public const string BCD12HrTime = "BCD12HrTime";
        /// <summary>
        /// Time Diff Type
        /// </summary>
        public const string TimeDiff = "TimeDiff";
        /// <summary>
        /// Generic Int Type
        /// </summary>
        public const string Int = "Int";
        /// <summary>
        /// 24 bit UnSigned Int Type
        /// </summary>
        public const string UInt24 = "UInt24";
        /// <summary>
        /// Double Type
        /// </summary>
        public const string Double = "Double";

        /// <summary>
        /// BitStatus Type
        /// </summary>
        public const string BitStatus = "BitStatus";
        /// <summary>
        /// UInt32 BigEndian Type
        /// </summary>
        public const string UInt32BigEndian = "UInt32BigEndian";
        /// <summary>
        /// Float2Byte Type
        /// </summary>
        public const string Float2Byte = "Float2Byte";
        /// <summary>
        /// UTC DateTime Type
        /// </summary>
        public const string UTCDateTime = "UTCDateTime";
        /// <summary>
        /// ByteArray Type
        /// </summary>
        public const string BYTEARRAY = "BYTEARRAY";
        /// <summary>
        /// 24 Hour Time Type
        /// </summary>
        public const string Time24Hr = "Time24Hr";
    }

    /// <summary>
    /// Smaller values carry the more urgent names, from Critical at 0 to None at 4;
    /// ConditionManager's read passes High, which is 1.
    /// </summary>
    public class Priorities
    {
        public const int Critical = 0;
        public const int High = 1;
        public const int Medium = 2;
        public const int Low = 3;
        public const int None = 4;
    }
    
    /// <summary>
    /// Structure that stores Bluetooth FWD Encryption values
    /// </summary>
    public struct BTFWDEncryption
    {
        /// <summary>
        /// FW Download via Bluetooth
        /// </summary>
        public bool IsFWDViaBluetooth;
        /// <summary>
        /// Encryption Required
        /// </summary>
        public bool IsEncryptionRequired;
        
        /// <summary>
        /// Constructor for structure
        /// </summary>
        /// <param name="_IsBluetoothON">FW Download via Bluetooth</param>
        /// <param name="_IsEncryptionRequired">Is_encryption enabled</param>
        public BTFWDEncryption(bool _IsBluetoothON,bool _IsEncryptionRequired)
        {
            // The first argument fills IsFWDViaBluetooth and the second fills
            // IsEncryptionRequired. Both are bool, so swapping them at a call site still compiles.
            IsFWDViaBluetooth = _IsBluetoothON;
            IsEncryptionRequired = _IsEncryptionRequired;
        }
    }
}
