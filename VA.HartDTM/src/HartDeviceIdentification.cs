/*
 * Sets two attributes of a HART device identification XML document through the inherited
 * UpdateAttribute: the manufacturer identification code, converted from an int, and the device
 * type ID, passed through as a string. Each setter logs a failure and returns false.
 */
using System.Diagnostics.CodeAnalysis;
using SOLRELIO.DTM;
using System.Xml.XPath;

namespace SOLRELIO.HartDTM
{
    public class HartDeviceIdentification : FdtXmlParser
    {
        public HartDeviceIdentification(string schemaPath, string protocolId) : base(schemaPath, protocolId) { }

        /// <summary>
        /// The numeric ID is written as decimal text, so 38 becomes "38".
        /// </summary>
        public bool SetManufacturerID(int manufacturerId)
        {
            bool retValue = base.UpdateAttribute("hartident:manufacturerIdentificationCode", manufacturerId.ToString(), "IdManufacturer");
            if (retValue == false)
                Log.Error("HartDeviceIdentification::SetManufacturerID: Failed to Update hartident:manufacturerIdentificationCode attribute");
            return retValue;
        }

        public bool SetDeviceTypeID(string deviceTypeId)
        {
            bool retValue = base.UpdateAttribute("hartident:deviceTypeID", deviceTypeId, "IdTypeID");
            if (retValue == false)
                Log.Error("HartDeviceIdentification::SetDeviceTypeID: Failed to Update hartident:deviceTypeID attribute");
            return retValue;
        }
    }
}
