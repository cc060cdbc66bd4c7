/*
 * Shared string constants for property keys, XML attribute names, path fragments, registry key
 * parts and user messages. The connector builds device item paths from DEVICEID and BLOCK, for
 * example "/DeviceID/" + id + "/BLOCK/" for Fieldbus.
 */
namespace SOLRELIO.DortaTro
{
    public class Constants
    {
        public const string HART_UNIQUE_ID = "HART_UNIQUE_ID";
        public const string AMSTAG = "AMSTAG";
        public const string AMSUSERNAME = "AMSUSERNAME";
        public const string DEVICE_ID = "DeviceId";
        public const string PLANT_SERVER_NAME = "PLANTSERVERNAME";
        /// <summary>
        /// The constant named DEVICE holds the value "PhysicalNetwork", not a device key.
        /// </summary>
        public const string DEVICE = "PhysicalNetwork";
        public const string ApplicationName = "\\LorsaVan.exe";
        public const string PROTOCOL = "PROTOCOL";
        public const string HART_DEVICE_TYPE = "HART_DEVICE_TYPE";
        public const string HART_DEVICE_REVISION = "HART_DEVICE_REVISION";
        public const string HART_MANUFACTURER_ID_CODE = "HART_MANUFACTURER_ID_CODE";
        public const string OPCMONIKER = "OPCMONIKER";
        public const string DEVICEID = "/DeviceID/";
        public const string DEVICE_TYPE_ID = "DEVICE_TYPE_ID";
        public const string DEVICE_REVISION = "DEVICE_REVISION";
        public const string BLOCK = "/BLOCK/";
        /// <summary>
        /// AMS_DEVICE_LIST and AMSDEVICELIST hold the same text, and the leading backslash lets
        /// either one be appended to a folder path.
        /// </summary>
        public const string AMS_DEVICE_LIST = "\\AMSDeviceList.xml";
        public const string AMSID = "AMSId";
        public const string AMS_TAG = "AMSTag";
        public const string DEVICEREVISION = "DevRev";
        public const string PROTOCOL_LOWER = "Protocol";
        public const string RAWHARTCOMMAND = "RawHartCmd";
        public const string NETWORK = "NETWORK";
        public const string NETWORKNAME = "Name";
        public const string AMSDEVICELIST = "\\AMSDeviceList.xml";
        public const string VALVEAUTOMATION = "Valve Automation";
        public const string LANTAVO = "Lantavo";
        public const string MODEM = "Modem";
        public const string AMSNODE = "AMSNODE";
        public const string AMSMAXVERSION = "MAJOR_VERSION";
        public const string AMSMINVERSION = "MINOR_VERSION";
        /// <summary>
        /// Joined in order, CLSID, GUID and LOCALSERVER give CLSID\&lt;GUID&gt;\LocalServer32, the
        /// registry key form COM uses for a local server.
        /// </summary>
        public const string CLSID = "CLSID\\";
        public const string GUID = "{B9EC919A-EAF1-4433-800F-9001DAF6530F}";
        public const string LOCALSERVER = "\\LocalServer32";
        public const string DORTATRO = "DortaTro";
        public const string CONNECTED = "Connected";
        /// <summary>
        /// These manufacturer IDs are strings, matching the string MfrId on AMSDeviceType.
        /// </summary>
        public const string MTLMANFACTUREID = "64";
        public const string PFMANFACTUREID = "93";
        public const string SNAPONSOLO = "LorsaVan DORTATRO must be launched from an EIM, Bettis actuator AMS Device Manager application.";
        /// <summary>
        /// FIELDBUS is the short text "FF", while the connector matches the longer word Fieldbus.
        /// </summary>
        public const string FIELDBUS = "FF";
    }
}
