using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.HART;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// AMS device Identity mapper.This class contains all AMS parameters to pass between DortaTro and AMS as input.
    /// </summary>
    public class AMSDeviceIdentity : SOLRELIO.Common.DeviceIdentity
    {
        /// <summary>
        /// AMS Device Identity Constructor
        /// </summary>
        public AMSDeviceIdentity() : base()
        { }

        /// <summary>
        /// AMS Target tag. This is used to load the device.
        /// </summary>
        public string AMSTag
        {
            // Each property is stored under its own key in the base identity; the getter returns a
            // fail-safe string when the key is missing.
            get { return GetFailSafeString("AMSTAG"); }
            // The setter writes the same key that the getter reads. Changing the key string in
            // only one accessor would make the property lose its stored value.
            set { this["AMSTAG"] = value; }
        }

        /// <summary>
        /// DEVICE ID of the instance on which AMS is being working. DeviceID is the tag name by which OPC server refer the instance in which device needs to be mounted.
        /// </summary>
        public string DeviceId
        {
            get { return GetFailSafeString("DeviceId"); }
            set { this["DeviceId"] = value; }
        }

        /// <summary>
        /// Hart Unique ID .This Property  represents the hex number as a string .
        /// </summary>
        public string HARTUNIQUEID
        {
            // The value is stored under HART_UNIQUE_ID, which differs from the property name.
            get { return GetFailSafeString("HART_UNIQUE_ID"); }
            set { this["HART_UNIQUE_ID"] = value; }
        }

        /// <summary>
        /// AMS PlantServer name. This is nothing but the DCS server (plantserver) on which device needs to be opened. 
        /// </summary>
        public string AMSPlantServer
        {
            // Stored under PLANTSERVERNAME, the connection property the AMS channels connect to.
            get { return GetFailSafeString("PLANTSERVERNAME"); }
            set { this["PLANTSERVERNAME"] = value; }
        }

        /// <summary>
        /// Node id on which DCS server is running. 
        /// </summary>
        public string AMSNode
        {
            // Like the other properties, AMSNODE is an entry in the base identity rather than a
            // field, so other code that reads the same key sees this value.
            get { return GetFailSafeString("AMSNODE"); }
            set { this["AMSNODE"] = value; }
        }

        /// <summary>
        /// AMS DTM Major version 
        /// </summary>
        public string AMSMaxVersion
        {
            // The key is MAJOR_VERSION even though the property is named AMSMaxVersion.
            get { return GetFailSafeString("MAJOR_VERSION"); }
            set { this["MAJOR_VERSION"] = value; }
        }

        /// <summary>
        /// AMS DTM Minor version
        /// </summary>
        public string AMSMinVersion
        {
            // The key is MINOR_VERSION even though the property is named AMSMinVersion.
            get { return GetFailSafeString("MINOR_VERSION"); }
            set { this["MINOR_VERSION"] = value; }
        }
    }
}
