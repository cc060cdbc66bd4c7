/*
 * Reads the fields of a connect response document through the FdtXmlParser base: the communication
 * error block, the long address parts, the device identity, the tag, the preamble count and the
 * master role. Every getter queries the base parser by attribute and element name and does not
 * throw on bad content. When a value is missing or does not parse, integer getters return -1,
 * boolean getters return false and the byte getter returns 0, each with an error log.
 * IsErrorResponse tells whether the error-block getters apply; the other getters read the fields
 * of a successful connect. SetTag is the only writer.
 */
using SOLRELIO.DTM;

namespace SOLRELIO.HartDTM
{
    public class ConnectResponse : FdtXmlParser
    {
        public ConnectResponse(string schemaPath)
            : base(schemaPath)
        {
        }

        /// <summary>
        /// Returns true exactly when the communicationError attribute of fdt:CommunicationError is
        /// non-empty. Only the presence of the text is tested, not its content, so any value, such
        /// as "Timeout", gives true.
        /// </summary>
        public bool IsErrorResponse()
        {
            bool error = false;
            
            string strCommErrorReason = base.GetAttribute("communicationError", "fdt:CommunicationError");
            if (!string.IsNullOrEmpty(strCommErrorReason))
            {
                Log.Debug(string.Format("ConnectResponse::IsErrorResponse: Failed to get CommunicationError attribute"));
                error = true;
            }
            
            return error;
        }

        /// <summary>
        /// Returns the attribute text unchanged, which is null or empty when there is no error
        /// block. The error log is written only when a reason is present, so a log entry here goes
        /// with an actual communication error.
        /// </summary>
        public string GetCommunicationErrorString()
        {
            string strCommErrorString = string.Empty;
            
            string strCommErrorReason = base.GetAttribute("communicationError", "fdt:CommunicationError");
            if (!string.IsNullOrEmpty(strCommErrorReason))
            {
                Log.Error("ConnectResponse::GetCommunicationErrorString: Failed to get communicationError in fdt:CommunicationError");
            }

            return strCommErrorReason;
        }        

        /// <summary>
        /// Follows the same pattern as the reason getter but reads the tag attribute of the error
        /// block. The log is written only when a tag was found.
        /// </summary>
        public string GetCommunicationErrorTag()
        {
            string strTag = string.Empty;
            string tag = base.GetAttribute("tag", "fdt:CommunicationError");
            if (!string.IsNullOrEmpty(tag))
            {
                Log.Error("ConnectResponse::GetCommunicationErrorTag: Failed to get tag in fdt:CommunicationError");
            }

            return tag;
        }

        /// <summary>
        /// Reads the descriptor attribute of the error block and returns it unchanged, logging only
        /// when a descriptor is present.
        /// </summary>
        public string GetCommunicationErrorDescriptor()
        {
            string strDescriptor = string.Empty;
            string descriptor = base.GetAttribute("descriptor", "fdt:CommunicationError");
            if (!string.IsNullOrEmpty(descriptor))
            {
                Log.Error("ConnectResponse::GetCommunicationErrorDescriptor: Failed to get descriptor in fdt:CommunicationError");
            }

            return descriptor;
        }


        /// <summary>
        /// Parses errorCode as a decimal byte. Values outside 0 to 255, such as "300" or "-1", fail
        /// byte.TryParse and give 0. A missing attribute also gives 0, so here a code of 0 cannot
        /// be told apart from a failure.
        /// </summary>
        public byte GetCommunicationErrorData()
        {
            byte errorData = 0;
            string strErrData = base.GetAttribute("errorCode", "fdt:CommunicationError");
            if (string.IsNullOrEmpty(strErrData))
            {
                Log.Error("ConnectResponse::GetCommunicationErrorData: Failed to get errorCode in fdt:CommunicationError");
                return errorData;
            }

            if (byte.TryParse(strErrData, out errorData) == false)
            {
                errorData = 0;
                Log.Error("ConnectResponse::GetCommunicationErrorData: Failed to Parse errData attribute");
            }

            return errorData;
        }
       
        

        /// <summary>
        /// This getter and the four after it share one shape: read an attribute of the LongAddress
        /// element, return -1 if it is missing, otherwise int.TryParse it and fall back to -1. A
        /// real value of -1 cannot be expressed, so any negative result means the value is
        /// unavailable.
        /// </summary>
        public int GetAddress1()
        {
            int address1 = -1;
            string strAddress1 = base.GetAttribute("address1", "LongAddress");

            if (string.IsNullOrEmpty(strAddress1))
            {
                Log.Error("ConnectResponse::GetAddress1: Failed to get address1 attribute, longAddress is NULL");
                return address1;
            }

            if (int.TryParse(strAddress1, out address1) == false)
            {
                address1 = -1;
                Log.Error("ConnectResponse::GetAddress1: Failed to Parse longAddress attribute");
            }

            return address1;
        }

        public int GetAddress2()
        {
            int longAddress2 = -1;
            string strAddress2 = base.GetAttribute("address2", "LongAddress");

            if (string.IsNullOrEmpty(strAddress2))
            {
                Log.Error("ConnectResponse::GetAddress2: Failed to get LongAddress attribute, longAddress is NULL");
                return longAddress2;
            }

            if (int.TryParse(strAddress2, out longAddress2) == false)
            {
                longAddress2 = -1;
                Log.Error("ConnectResponse::GetAddress2: Failed to Parse longAddress attribute");
            }

            return longAddress2;
        }

        public int GetAddress3()
        {
            int longAddress3 = -1;
            string strAddress3 = base.GetAttribute("address3", "LongAddress");

            if (string.IsNullOrEmpty(strAddress3))
            {
                Log.Error("ConnectResponse::GetAddress3: Failed to get address3 attribute, longAddress is NULL");
                return longAddress3;
            }

            if (int.TryParse(strAddress3, out longAddress3) == false)
            {
                longAddress3 = -1;
                Log.Error("ConnectResponse::GetAddress3: Failed to Parse longAddress attribute");
            }

            return longAddress3;
        }

        /// <summary>
        /// Reads the deviceTypeId attribute of the LongAddress element.
        /// </summary>
        public int GetDeviceId()
        {
            int deviceId = -1;
            string strDeviceID = base.GetAttribute("deviceTypeId", "LongAddress");

            if (string.IsNullOrEmpty(strDeviceID))
            {
                Log.Error("ConnectResponse::GetDeviceId: Failed to get deviceTypeId attribute, deviceTypeId is NULL");
                return deviceId;
            }

            if (int.TryParse(strDeviceID, out deviceId) == false)
            {
                deviceId = -1;
                Log.Error("ConnectResponse::GetDeviceId: Failed to Parse deviceTypeId attribute");
            }

            return deviceId;
        }

        public int GetManufacturerId()
        {
            int deviceMfr = -1;
            string strDeviceMfr = base.GetAttribute("manufacturerId", "LongAddress");

            if (string.IsNullOrEmpty(strDeviceMfr))
            {
                Log.Error("ConnectResponse::GetManufacturerId: Failed to get manufacturerId attribute, manufacturer is NULL");
                return deviceMfr;
            }

            if (int.TryParse(strDeviceMfr, out deviceMfr) == false)
            {
                deviceMfr = -1;
                Log.Error("ConnectResponse::GetManufacturerId: Failed to Parse manufacturer attribute");
            }

            return deviceMfr;
        }

        /// <summary>
        /// Unlike the getters above, this one reads an attribute named LongAddress on the
        /// ConnectResponse element. bool.TryParse accepts only "true" or "false", in any letter
        /// case. A value such as "1" or "yes" is logged and read as false, the same as a missing
        /// attribute.
        /// </summary>
        public bool IsLongAddressSupported()
        {
            bool supported = false;
            string strIsLongAddrSupported = base.GetAttribute("LongAddress", "ConnectResponse");

            if (string.IsNullOrEmpty(strIsLongAddrSupported))
            {
                Log.Error("ConnectResponse::IsLongAddressSupported: Failed to get LongAddress attribute, supported is NULL");
                return supported;
            }

            if (bool.TryParse(strIsLongAddrSupported, out supported) == false)
            {
                supported = false;
                Log.Error("ConnectResponse::IsLongAddressSupported: Failed to Parse manufacturer attribute, FdtXmlParser pointer is NULL");
            }

            return supported;
        }

        /// <summary>
        /// Reads ShortAddress from the ConnectResponse element itself, a different place from
        /// ConnectRequest, which reads shortAddress from a ShortAddress element. A result of -1
        /// marks missing or unparsable text.
        /// </summary>
        public int GetShortAddress()
        {
            int shortaddress = -1;
            string strShortAddress = base.GetAttribute("ShortAddress", "ConnectResponse");

            if (string.IsNullOrEmpty(strShortAddress))
            {
                Log.Error("ConnectResponse::GetShortAddress: Failed to get ShortAddress attribute, address is NULL");
                return shortaddress;
            }

            if (int.TryParse(strShortAddress, out shortaddress) == false)
            {
                shortaddress = -1;
                Log.Error("ConnectResponse::GetShortAddress: Failed to Parse address attribute");
            }

            return shortaddress;
        }

        /// <summary>
        /// Returns the reference string unchanged, including null or empty; the empty check only
        /// decides whether to log.
        /// </summary>
        public string GetCommunicationReference()
        {
            string strCommReference = string.Empty;
            string commReference = base.GetAttribute("communicationReference", "ConnectResponse");

            if (string.IsNullOrEmpty(commReference))
            {
                Log.Error("ConnectResponse::GetCommunicationReference: Failed to get communicationReference attribute, commReference is NULL");
            }

            return commReference;
        }

        /// <summary>
        /// Reads the tag attribute, not fdt:tag as ConnectRequest does. A missing value is logged
        /// and returned as it is.
        /// </summary>
        public string GetTag()
        {
            string tag = base.GetAttribute("tag", "ConnectResponse");

            if (string.IsNullOrEmpty(tag))
            {
                Log.Error("ConnectResponse::GetTag: Failed to get tag attribute, tag is NULL");
            }

            return tag;
        }

        /// <summary>
        /// Writes the tag attribute of ConnectResponse and returns the status of the base update; a
        /// false result is logged.
        /// </summary>
        public bool SetTag(string tag)
        {
                bool status = base.UpdateAttribute("tag", tag, "ConnectResponse");
                if (!status)
                {
                    Log.Error("ConnectResponse::SetTag: Failed to Update tag attribute");
                }
               

                return status;
           
        }

        /// <summary>
        /// A result of -1 marks a missing or non-numeric preambleCount. A count of 0 parses
        /// normally and is returned as 0.
        /// </summary>
        public int GetPreambleCount()
        {
            int preamble = -1;
            string strPreambleCount = base.GetAttribute("preambleCount", "ConnectResponse");

            if (string.IsNullOrEmpty(strPreambleCount))
            {
                Log.Error("ConnectResponse::GetPreambleCount: Failed to get preambleCount attribute, preamble is NULL");
                return preamble;
            }

            if (int.TryParse(strPreambleCount, out preamble) == false)
            {
                preamble = -1;
                Log.Error("ConnectResponse::GetPreambleCount: Failed to Parse preamble attribute");
            }

            return preamble;
        }

        /// <summary>
        /// Uses the same bool parsing rule as IsLongAddressSupported: anything other than "true" or
        /// "false" in any letter case is logged and read as false, and so is a missing attribute. A
        /// false result alone therefore does not prove that the attribute said false.
        /// </summary>
        public bool IsPrimaryMaster()
        {
            bool primaryMaster = false;
            string strPrimaryMaster = base.GetAttribute("primaryMaster", "ConnectResponse");

            if (string.IsNullOrEmpty(strPrimaryMaster))
            {
                Log.Error("ConnectResponse::IsPrimaryMaster: Failed to get primaryMaster attribute, primaryMaster attribute is NULL");
                return primaryMaster;
            }

            if (bool.TryParse(strPrimaryMaster, out primaryMaster) == false)
            {
                primaryMaster = false;
                Log.Error("ConnectResponse::IsPrimaryMaster: Failed to Parse primaryMaster attribute");
            }

            return primaryMaster;

        }    

    }
}
