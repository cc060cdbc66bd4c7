/*
 * Reads a data exchange response document through the FdtXmlParser base: the command number,
 * communication reference, burst flag, status block and hex-encoded reply bytes. A
 * communicationError attribute in fdt:CommunicationError marks the exchange as failed, and both
 * IsValidResponse and GetCommunicationError test for it. GetDeviceStatusType tells which of
 * CommunicationStatus or CommandResponse is present; GetCommunicationStatus or GetCommandResposne
 * then reads that value. When data is missing or does not parse, integer getters return -1 and the
 * bool getter returns false.
 */
using SOLRELIO.DTM;
using System;
using System.Linq;

namespace SOLRELIO.HartDTM
{
    public class DataExchangeResponse : FdtXmlParser
    {
        public DataExchangeResponse(string schemaPath)
            : base(schemaPath)
        {
        }

        /// <summary>
        /// A result of -1 marks a missing or unparsable commandNumber.
        /// </summary>
        public int GetCommandNumber()
        {
            int commNumber = -1;
            string strCommNumber = base.GetAttribute("commandNumber", "DataExchangeResponse");

            if (string.IsNullOrEmpty(strCommNumber))
            {
                Log.Error("DataExchangeResponse::GetCommandNumber: Failed to get commandNumber attribute, commNumber is NULL");
                return commNumber;
            }

            if (int.TryParse(strCommNumber, out commNumber) == false)
            {
                commNumber = -1;
                Log.Error("DataExchangeResponse::GetCommandNumber: Failed to Parse commNumber attribute");
            }

            return commNumber;
        }
        
        public string GetCommunicationReference()
        {
            string strcommunicationReference = string.Empty;
            string communicationReference = base.GetAttribute("communicationReference", "DataExchangeResponse");

            if (string.IsNullOrEmpty(communicationReference))
            {
                Log.Error("DataExchangeResponse::GetCommunicationReference: Failed to get communicationReference attribute, communicationReference attribute is NULL");
            }

            return communicationReference;
        }

        /// <summary>
        /// Returns the error text as found, which is null or empty when the exchange succeeded. A
        /// non-empty value is logged together with its text.
        /// </summary>
        public string GetCommunicationError()
        {
            string CommError = string.Empty;
            CommError = base.GetAttribute("communicationError", "fdt:CommunicationError");
            
            if (!string.IsNullOrEmpty(CommError))
            {
                Log.Error(string.Format("DataExchangeResponse::GetCommunicationError: Communication error is {0}", CommError));
            }
           return CommError;
         

        }

        /// <summary>
        /// bool.TryParse accepts only "true" or "false" in any letter case. Anything else, or a
        /// missing attribute, reads as false.
        /// </summary>
        public bool GetIsBurstFrame()
        {
            bool isBurstFrame = false;
            string strBurstFrame = base.GetAttribute("burstFrame", "DataExchangeResponse");

            if (string.IsNullOrEmpty(strBurstFrame))
            {
                Log.Error("DataExchangeResponse::GetIsBurstFrame: Failed to get burstFrame attribute, strBurstFrame is NULL");
                return isBurstFrame;
            }

            if (bool.TryParse(strBurstFrame, out isBurstFrame) == false)
            {
                isBurstFrame = false;
                Log.Error("DataExchangeResponse::GetIsBurstFrame: Failed to Parse strBurstFrame attribute");
            }

            return isBurstFrame;
        }

        /// <summary>
        /// The result starts as null and becomes an empty array when a communication error is
        /// present. It is then replaced by the decoded bytes whenever byteArray has text. So a
        /// clean response with no data gives null, an errored response with no data gives an empty
        /// array, and any response with data gives the decoded bytes.
        /// </summary>
        public byte[] GetTransactionResponse()
        {

            byte[] cmdData = null;

            if (IsValidResponse() == false)
            {
                Log.Error("DataExchangeResponse::GetTransactionResponse: Invalid Response");
                cmdData = new byte[0];
            }
            string commResponse = base.GetAttribute("byteArray", "fdt:CommunicationData");

            if (!string.IsNullOrEmpty(commResponse))
            {
                // Takes every even index and converts the two characters there as base 16. For
                // example, "0A1F" gives indexes 0 and 2 and the bytes {0x0A, 0x1F}. The text must
                // have an even length and contain only hex digits, or Substring or Convert.ToByte
                // throws.
                byte[] bArray = Enumerable.Range(0, commResponse.Length)
                 .Where(x => x % 2 == 0)
                 .Select(x => Convert.ToByte(commResponse.Substring(x, 2), 16))
                 .ToArray();


                cmdData = new byte[bArray.Length];
                Buffer.BlockCopy(bArray, 0, cmdData, 0, bArray.Length);

            }

            return cmdData;

        }
        /// <summary>
        /// Returns true when no communicationError text is present. The local named error holds
        /// this validity result, not an error flag.
        /// </summary>
        private bool IsValidResponse()
        {
            bool error = true;
            string strCommOverRun = base.GetAttribute("communicationError", "fdt:CommunicationError");
            if (!string.IsNullOrEmpty(strCommOverRun))
            {
                error = false;
            }

            return error;
        }

        /// <summary>
        /// A result of -1 marks a missing or non-numeric deviceStatus on the Status element.
        /// </summary>
        public int GetDeviceStatus()
        {
            int deviceStatus = -1;
            string strDeviceStatus = base.GetAttribute("deviceStatus", "Status");

            if (string.IsNullOrEmpty(strDeviceStatus))
            {
                Log.Error("DataExchangeResponse::GetDeviceStatus: Failed to get deviceStatus attribute, strDeviceStatus attribute is NULL");
                return deviceStatus;
            }

            if (int.TryParse(strDeviceStatus, out deviceStatus) == false)
            {
                Log.Error("DataExchangeResponse::GetDeviceStatus: Failed to Parse strDeviceStatus attribute");
                deviceStatus = -1;
            }

            return deviceStatus;
        }

        /// <summary>
        /// CommandResponse is checked last, so when both attributes are present it wins. When
        /// neither is present, HartUnkownResponse is returned.
        /// </summary>
        public HartStatusResponseType GetDeviceStatusType()
        {
            HartStatusResponseType deviceStatusType = HartStatusResponseType.HartUnkownResponse;
            string strCommunicationStatus = base.GetAttribute("CommunicationStatus", "Status");

            if (!string.IsNullOrEmpty(strCommunicationStatus))
            {
                deviceStatusType = HartStatusResponseType.HartCommunicationStatus;
            }

            string strCommandResponse = base.GetAttribute("CommandResponse", "Status");
            if (!string.IsNullOrEmpty(strCommandResponse))
            {
                deviceStatusType = HartStatusResponseType.HartCommandResponse;
            }

            return deviceStatusType;

        }

        /// <summary>
        /// Reads the value attribute of the CommunicationStatus element. A missing value is logged
        /// only at debug level and gives -1.
        /// </summary>
        public int GetCommunicationStatus()
        {
            int commStatus = -1;
            string strcommunicationStatus = base.GetAttribute("value", "CommunicationStatus");

            if (string.IsNullOrEmpty(strcommunicationStatus))
            {
                Log.Debug("DataExchangeResponse::GetCommunicationStatus: Failed to get value attribute, strcommunicationStatus attribute is NULL");
                return commStatus;
            }
            if (int.TryParse(strcommunicationStatus, out commStatus) == false)
            {
                commStatus = -1;
                Log.Error("DataExchangeResponse::GetCommunicationStatus: Failed to Parse strcommunicationStatus attribute");
            }

            return commStatus;
        }

        /// <summary>
        /// Only unparsable text is logged; in both the missing and the unparsable case the result
        /// is -1.
        /// </summary>
        public int GetCommandResposne()
        {
            int commResponse = -1;
            string strcommandResponse = base.GetAttribute("value", "CommandResponse");

            if (string.IsNullOrEmpty(strcommandResponse))
            {
                /*This is a case when no Command Status response is available in DataExchange Rsp */
                return commResponse;
            }
            if (int.TryParse(strcommandResponse, out commResponse) == false)
            {
                commResponse = -1;
                Log.Error("DataExchangeResponse::GetCommandResposne: Failed to Parse strcommandResponse attribute");
            }

            return commResponse;
        }
    }
}
