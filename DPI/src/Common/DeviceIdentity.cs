/*
 * Holds a device's identification as string key-value entries in its NamedProperties base, with
 * typed properties that write values as strings and convert them back when read. Both constructors
 * run Initialize, which sets the local host name and fills UID, ADDRESS, DEVICETYPECODE,
 * SOFTWAREVERSIONID and DEVICECODE when absent, the four numeric ones with -1. Split and ToString
 * move these entries to and from "KEY=VALUE;" text. DeviceID is built from host, connection type,
 * port and address the first time it is read empty, and Text builds a display label from address,
 * tag, type code and model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    #region DeviceIdentity Class
    /// <summary>
    /// Communication device identification preferences.
    /// </summary>
    [Serializable]
    public class DeviceIdentity : NamedProperties
    {
        #region Public Properties
        public Guid UID
        {
            get
            {
                // why not failsafe - because we auto create as new guid on 
                // NamedProperties initialization only if it has never ever existed
                return GetValueAsGuid("UID");
            }
            // Stored with Guid.ToString(), the hyphenated form that the Guid constructor in
            // GetValueAsGuid parses back; other text under UID makes that constructor throw
            // FormatException.
            set { base["UID"] = value.ToString(); }
        }

        public string DeviceID
        {
            get
            {
                string deviceIDValue = GetFailSafeString("DEVICEID");
                // An empty ID is built on demand; UpdateDeviceID stores it through the setter, so
                // it is read again here rather than returned from that method.
                if (string.IsNullOrEmpty(deviceIDValue))
                {
                    UpdateDeviceID();
                    deviceIDValue = GetFailSafeString("DEVICEID");
                }
                return deviceIDValue;
            }
            set { base["DEVICEID"] = value; }
        }

        public string Port
        {
            get { return GetFailSafeString("PORT"); }
            set { base["PORT"] = value; }
        }

        public string HostName
        {
            get { return GetValueAsString("HOST"); }
            set { base["HOST"] = value; }
        }

        public string DisplayName
        {
            get { return GetValueAsString("DISPLAYNAME"); }
            set { base["DISPLAYNAME"] = value; }
        }

        public string DeviceName
        {
            get { return GetFailSafeString("DEVICENAME"); }
            set { base["DEVICENAME"] = value; }
        }

        public string VendorName
        {
            get { return GetValueAsString("VENDORNAME"); }
            set { base["VENDORNAME"] = value; }
        }

        public int DeviceTypeCode
        {
            get { return GetValueAsInteger("DEVICETYPECODE"); }
            set { base["DEVICETYPECODE"] = Convert.ToString(value); }
        }
        /// <summary>
        /// For SmartLink
        /// </summary>
        public string DeviceTag
        {
            get { return GetFailSafeString("DEVICETAG"); }
            set { base["DEVICETAG"] = value; }
        }

        /// <summary>
        /// Only in diagnostics 
        /// </summary>
        public int DevRevision
        {
            get { return GetValueAsInteger("DEVREVISION"); }
            set { base["DEVREVISION"] = Convert.ToString(value); }
        }

        public int SoftwareRevision
        {
            get { return GetValueAsInteger("SOFTWAREVERSIONID"); }
            set { base["SOFTWAREVERSIONID"] = Convert.ToString(value); }
        }

        /// <summary>
        /// Only for FF devices
        /// </summary>
        public string ParameterSetVersion
        {
            get
            {

                // Nothing was passed so these devices just won't have this entry
                if (!Keys.Contains("PARAMETERSETVERSION"))
                {
                    return string.Empty;
                }

                return GetValueAsString("PARAMETERSETVERSION");
            }
            set { base["PARAMETERSETVERSION"] = Convert.ToString(value); }
        }

        public string VersionText
        {
            get { return GetFailSafeString("VERSION_TEXT"); }
            set { base["VERSION_TEXT"] = value; }
        }

        public int MuxAddress
        {
            get { return GetValueAsInteger("MUXADDRESS"); }
            set { base["MUXADDRESS"] = Convert.ToString(value); }
        }

        public int Address
        {
            get { return GetValueAsInteger("ADDRESS"); }
            set { base["ADDRESS"] = Convert.ToString(value); }
        }

        public int PollingAddress
        {
            get { return GetValueAsInteger("POLLINGADDRESS"); }
            set { base["POLLINGADDRESS"] = Convert.ToString(value); }
        }

        public string ConnectionType
        {
            get { return GetFailSafeString("CONNECTIONTYPE"); }
            set { base["CONNECTIONTYPE"] = value; }
        }

        public string DeviceModel
        {
            get { return GetFailSafeString("DeviceModel"); }
            set { base["DeviceModel"] = value; }
        }

        public string DeviceType
        {
            get { return GetFailSafeString("DEVICETYPE"); }
            set { base["DEVICETYPE"] = value; }
        }

        public string Text
        {
            get
            {
                string adressString = String.Empty;

                // Initialize stores -1 when no ADDRESS or DEVICETYPECODE was given, and -1 hides
                // that part. The "000" format pads to three digits: address 5, tag "PT-101", type
                // code 12 and model "X" give "005: PT-101, 12 (X)"; with both codes -1 only
                // "PT-101" remains. Any other negative address is still padded, so -5 shows as
                // "-005".
                adressString += Address == -1 ? String.Empty : Address.ToString("000");
                adressString += Address == -1 ? String.Empty : ": ";
                adressString += DeviceTag;

                adressString += DeviceTypeCode == -1 ? String.Empty : ", ";
                adressString += DeviceTypeCode == -1 ? String.Empty : DeviceTypeCode.ToString();

                // The model is appended only when non-empty, so no empty "()" ever appears.
                if (!string.IsNullOrEmpty(DeviceModel))
                {
                    adressString += " (" + DeviceModel + ")";
                }

                return adressString;
            }
        }

        public string ProtocolType
        {
            get { return GetFailSafeString("PROTOCOLTYPE"); }
            set { base["PROTOCOLTYPE"] = value; }
        }
        /// <summary>
        /// Used for SmartLink
        /// </summary>
        public bool IsSupported
        {
            get { return GetValueAsBoolean("ISSUPPORTED"); }
            set { base["ISSUPPORTED"] = Convert.ToString(value); }
        }
        /// <summary>
        /// Used for SmartLink
        /// </summary>
        public bool IsDortaTroFromTools
        {
            get { return GetValueAsBoolean("IsDortaTroFromTools"); }
            set { base["IsDortaTroFromTools"] = Convert.ToString(value); }
        }
        public string UserName
        {
            get { return GetValueAsString("UserName"); }
            set { base["UserName"] = value; }
        }
        /// <summary>
        /// Used to set up the options for different types of positioners.
        /// </summary>
        public string ActuatorType
        {
            get { return GetFailSafeString("ACTUATORTYPE"); }
            set { base["ACTUATORTYPE"] = value; }
        }
        /// <summary>
        /// Used to set up the options for different types of positioners.
        /// </summary>
        public string ActuatorNumber
        {
            get { return GetFailSafeString("ACTUATORNUMBER"); }
            set { base["ACTUATORNUMBER"] = value; }
        }
        public string ControlNumber
        {
            get { return GetFailSafeString("CONTROLNUMBER"); }
            set { base["CONTROLNUMBER"] = value; }
        }
        public string DisplaySerialNumber
        {
            get { return GetFailSafeString("DISPLAYSERIALNUMBER"); }
            set { base["DISPLAYSERIALNUMBER"] = value; }
        }
        public string DisplayLogikBasisFirmwareNumber
        {
            get { return GetFailSafeString("DISPLAYLOGIKBASISFIRMWARENUMBER"); }
            set { base["DISPLAYLOGIKBASISFIRMWARENUMBER"] = value; }
        }
        public string SerialNumber
        {
            get { return GetFailSafeString("SERIALNUMBER"); }
            set { base["SERIALNUMBER"] = value; }
        }

        public int DeviceCode
        {
            get { return GetValueAsInteger("DEVICECODE"); }
            set { base["DEVICECODE"] = Convert.ToString(value); }
        }

        public int UserLevel
        {
            get { return GetValueAsInteger("USER_LEVEL"); }
            set { base["USER_LEVEL"] = Convert.ToString(value); }
        }

        public int VendorCode
        {
            get { return GetValueAsInteger("VENDOR"); }
            set { base["VENDOR"] = Convert.ToString(value); }
        }

        /// <summary>
        /// For Hart Modem
        /// </summary>
        public long HartDeviceID
        {
            get { return GetValueAsLong("HARTDEVICEID"); }
            set { base["HARTDEVICEID"] = Convert.ToString(value); }
        }

        /// <summary>
        /// For Hart Modem
        /// </summary>
        public string HARTUNIQUEID
        {
            get
            {
                // Global 4-20mA AO in the USA does not have a unique ID (Hardware Units).
                if (!Keys.Contains("HART_UNIQUE_ID"))
                {
                    return string.Empty;
                }
                return GetValueAsString("HART_UNIQUE_ID");
            }
            set { base["HART_UNIQUE_ID"] = Convert.ToString(value); }
        }

        /// <summary>
        /// For Hart Modem
        /// </summary>
        public long HartDeviceMfgID
        {
            get { return GetValueAsLong("HARTDEVICE_MFG_ID"); }
            set { base["HARTDEVICE_MFG_ID"] = Convert.ToString(value); }
        }

        public string TransmitterRevision
        {
            get { return GetFailSafeString("TRANSMITTERREVISION"); }
            set { base["TRANSMITTERREVISION"] = value; }
        }

        public int HARTRevision
        {
            get { return GetValueAsInteger("HART_Revision"); }
            set { base["HART_Revision"] = Convert.ToString(value); }
        }

        public int ManufacturerID
        {
            get { return GetValueAsInteger("MANUFACTUREID"); }
            set { base["MANUFACTUREID"] = Convert.ToString(value); }
        }

        public string ModbusSlaveAddress
        {
            get { return GetFailSafeString("MODBUSSLAVEADDRESS"); }
            set { base["MODBUSSLAVEADDRESS"] = Convert.ToString(value); }
        }

        public int MuxDeviceTypeCode
        {
            get { return GetValueAsInteger("MUXDEVICETYPECODE"); }
            set { base["MUXDEVICETYPECODE"] = Convert.ToString(value); }
        }

        public int MuxManufacturerID
        {
            get { return GetValueAsInteger("MUXMANUFACTUREID"); }
            set { base["MUXMANUFACTUREID"] = Convert.ToString(value); }
        }

        public long MuxHartDeviceID
        {
            get { return GetValueAsLong("MUXHARTDEVICEID"); }
            set { base["MUXHARTDEVICEID"] = Convert.ToString(value); }
        }

        public string PlantServer
        {
            get { return GetFailSafeString("PLANTSERVER"); }
            set { base["PLANTSERVER"] = Convert.ToString(value); }
        }

        public string CommunicationReference
        {
            get { return GetFailSafeString("COMMUNICATIONREFERENCE"); }
            set { base["COMMUNICATIONREFERENCE"] = value; }
        }

        public bool BluetoothCOMPort
        {
            get { return GetValueAsBoolean("BluetoothCOMPort"); }
            set { base["BluetoothCOMPort"] = Convert.ToString(value); }
        }

        public string FFDeviceID
        {
            get { return GetFailSafeString("FFDEVICEID"); }
            set { base["FFDEVICEID"] = value; }
        }

        public int COMDTMUserLevel
        {
            get { return GetValueAsInteger("COMDTMUserLevel"); }
            set { base["COMDTMUserLevel"] = Convert.ToString(value); }
        }
        #endregion

        #region Constructor
        public DeviceIdentity()
        {
            Initialize();
        }

        public DeviceIdentity(IDictionary<string, string> dictionary)
            : base(dictionary)
        {
            Initialize();
        }
        #endregion Constructor

        #region Public Static Method
        /// <summary>
        /// Splits a communication deviceIdentity string.
        /// </summary>
        /// <example>UID=X12A9..;ADDRESS=1;DEVICETYPECODE=1;</example>
        /// <param name="connectionString"> Hookup key-value pairs. </param>
        /// <returns> A new DeviceIdentity intialized with the connectionstring entries. </returns>
        public static DeviceIdentity Split(string connectionString)
        {
            // Empty or null input is rejected here, before any DeviceIdentity is created.
            Guard.ArgumentNotNullOrEmptyString(connectionString, "connectionString");

            string[] allKeyValues = connectionString.Split(';');
            // The new instance has already run Initialize, so every default and the local HOST are
            // in place before the parsed entries are written. A HOST or UID entry in the text
            // therefore replaces them, whereas the dictionary constructor replaces HOST
            // afterwards.
            DeviceIdentity communicationDeviceIdentity = new DeviceIdentity();
            foreach (string eachKeyValue in allKeyValues)
            {
                // Pieces without '=' are skipped, and only the text before a second '=' is kept as
                // the value: "A=x=y" stores "x" under "A". Keys and values are not trimmed, "=5"
                // stores under an empty key, and a repeated key is written again in order, so its
                // last value is the one written last.
                string[] keyValueSplit = eachKeyValue.Split('=');
                if (keyValueSplit != null && keyValueSplit.Length > 1)
                {
                    communicationDeviceIdentity[keyValueSplit[0]] = keyValueSplit[1];
                }
            }
            return communicationDeviceIdentity;
        }
        #endregion

        /// <summary>
        /// Being virtual and called from both constructors, an override in a derived class runs
        /// before that class's own constructor body.
        /// </summary>
        public virtual void Initialize()
        {
            // This runs in both constructors after the base has loaded any dictionary, so a HOST
            // entry passed in is always replaced by the local host name, and a new GUID is created
            // only when no UID entry exists.
            HostName = Dns.GetHostName();
            if (!ContainsKey("UID")) { UID = Guid.NewGuid(); }
            // The -1 defaults are the values that Text treats as "not set"; existing entries are
            // left untouched.
            if (!ContainsKey("ADDRESS")) { Address = -1; }
            if (!ContainsKey("DEVICETYPECODE")) { DeviceTypeCode = -1; }
            if (!ContainsKey("SOFTWAREVERSIONID")) { SoftwareRevision = -1; }
            if (!ContainsKey("DEVICECODE")) { DeviceCode = -1; }
        }

        public static string ToString(DeviceIdentity namedProperties)
        {
            // An instance with no entries is rejected, which cannot happen after Initialize has
            // run on it.
            Guard.CollectionNotNullOrEmpty(namedProperties, "namedProperties");

            StringBuilder connectionString = new StringBuilder();

            // Entries come out in the base collection's enumeration order, each followed by ';',
            // so the result always ends with a trailing separator that Split ignores. Values that
            // contain ';' or '=' do not survive a round trip through Split.
            foreach (var keyValuePair in namedProperties)
            {
                connectionString.Append(keyValuePair.Key);
                connectionString.Append("=");
                connectionString.Append(keyValuePair.Value);
                connectionString.Append(";");
            }
            return connectionString.ToString();
        }

        public int GetValueAsInteger(string key)
        {
            // Convert.ToInt32 turns null into 0, throws FormatException for non-numeric text and
            // OverflowException outside the int range; the -1 defaults written by Initialize read
            // back as -1.
            return Convert.ToInt32(this[key]);
        }

        public bool GetValueAsBoolean(string key)
        {
            // Convert.ToBoolean accepts "True" or "False" in any case, which is what the bool
            // setters write; null gives false and other text throws FormatException.
            return Convert.ToBoolean(this[key]);
        }

        public string GetValueAsString(string key)
        {
            return Convert.ToString(this[key]);
        }

        public Guid GetValueAsGuid(string key)
        {
            Guid value = Guid.Empty;
            // A null or empty key, or a key that is absent, yields Guid.Empty instead of throwing.
            if (string.IsNullOrEmpty(key) || !ContainsKey(key))
            {
                return value;
            }

            string valueString = Convert.ToString(this[key]);

            // An entry that is present but empty also yields Guid.Empty.
            if (!string.IsNullOrEmpty(valueString))
            {
                value = new Guid(valueString);
            }

            return value;
        }

        /// <summary>
        /// Gets a value cast as a valuedType(long)
        /// </summary>
        /// <param name="key"> Tag used to lookup value. </param>
        /// <returns> An long. </returns>
        public long GetValueAsLong(string key)
        {
            // Same rules as GetValueAsInteger but over the long range, which the HART ID
            // properties use.
            return Convert.ToInt64(this[key]);
        }

        /// <summary>
        /// Create a Uniquely usable Device ID of the following format:
        /// 
        /// device://HOST_NAME/CONNECTION_TYPE/Port/Address
        /// 
        /// e.g.
        ///     device://WORKSTATION-01/solrelio.hart.serial/COM5/0
        ///     device://WORKSTATION-01/solrelio.ff.visualfield/0
        /// </summary>
        private void UpdateDeviceID()
        {
            // Host
            DeviceID = "device://" + HostName + "/" + ConnectionType + "/";

            // The comparison is exact and case-sensitive; only for this connection type does the
            // stored IPADDRESS value get its own segment between connection type and port.
            if (ConnectionType == "solrelio.modbus.serial.tcp" && ContainsKey("IPADDRESS"))
            {
                DeviceID += base["IPADDRESS"].ToString() + "/";
            }

            DeviceID += Port + "/" + Address.ToString();
        }
    }
    #endregion DeviceIdentity Class
}
