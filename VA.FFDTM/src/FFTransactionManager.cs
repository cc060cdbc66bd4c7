/*
 * Turns queued Foundation Fieldbus channel queries into read or write request XML and hands them
 * to the base transaction manager. When the response XML arrives, it completes each query's
 * AsyncQueryResult. ExecuteRequest builds an FFFrame from the query's bytes, PrepareRequestXml
 * picks the read or write builder, and base.TransactionRequest sends the XML under the query's
 * session ID. HandleTransactionResponse parses the reply, resends through ExecuteRequest while
 * retries remain, maps device error codes through _ErrorCodeMap to message IDs, and sets
 * _TransactionEvent once the result is complete. Both methods work on the shared _CurrentRequest,
 * so a response is applied to whichever query is current when it arrives.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using SOLRELIO.DTM;
using SOLRELIO.Network;
using SOLRELIO.FF;
using SOLRELIO.FFDTM.Parsers;
using SOLRELIO.Util;

namespace SOLRELIO.FFDTM
{
    /// <summary>
    /// Relies on base-class state (_CurrentRequest, _SchemaPath, _CommunicationReference,
    /// _TransactionEvent) being set before ExecuteRequest or HandleTransactionResponse runs.
    /// </summary>
    public class FFTransactionManager : TransactionManager
    {
        #region Private Members
        /// <summary>
        /// Maps hexadecimal error strings from FMS responses, plus the key "Good", to message IDs;
        /// it is filled once in the constructor and read by GetErrorDefinition.
        /// </summary>
        private Dictionary<string, string> _ErrorCodeMap;
        #endregion

        #region Constructor
        /// <summary>
        /// The timeout is in the same unit the base class uses for _TransactionTimeout, and the
        /// protocol ID is the description text of Protocols.FoundationFieldbus, which is passed to every request
        /// and response parser.
        /// </summary>
        public FFTransactionManager(GlobalInterfaceTableManger git)
            : base(git)
        {
            _TransactionTimeout = 20000;
            _ProtocolID = EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus);
            // The map has to exist before any response is handled, because GetErrorDefinition
            // indexes it directly.
            InitializeErrorMap();
        }
        #endregion

        /// <summary>
        /// Returns false when the query or its AsyncQueryResult is missing or no request XML could
        /// be built. Returns true after base.TransactionRequest has been called, whatever that call
        /// returned; a refused send is reported through the completed async result instead.
        /// </summary>
        protected override bool ExecuteRequest()
        {
            bool bRetVal = false;
            if (_CurrentRequest == null)
            {
                Log.Error("FFTransactionManager::ExecuteRequest: IChannelQuery pointer is Null.");
                return bRetVal;
            }

            // Every outcome is reported through the async result, so without it there is nowhere
            // to write a status and the method stops.
            AsyncQueryResult asyncResult = _CurrentRequest.AsyncResult as AsyncQueryResult;
            if (asyncResult == null)
            {
                Log.Error("FFTransactionManager::ExecuteRequest: AsyncResult pointer is Null.");
                return bRetVal;
            }


            string requestXml = String.Empty;
            byte[] reqData = _CurrentRequest.Data as byte[];
            FFFrame frame = null;

            // A payload of exactly 118 bytes is wrapped as it is in a new frame built with the
            // fixed arguments 1296, 0 and false. Any other length is unpacked by
            // FFFrame.DTMUnpack, and the builders read the frame's Index, SubIndex and Data.
            if (reqData.Length == 118)
            {
                frame = new FFFrame(1296, 0, false);
                frame.Data = reqData;
            }
            else
            {
                frame = FFFrame.DTMUnpack(reqData);
            }
            
            requestXml = PrepareRequestXml(_CurrentRequest, frame);

            //XML is null, write into the response stream.
            if (String.IsNullOrEmpty(requestXml))
            {
                // The builders return an empty string when the template fails to load or
                // _CommunicationReference is empty, so the query is finished here with
                // BadCommunicationError and nothing is sent.
                asyncResult.Response.Data = null;
                asyncResult.Response.StatusCode = SOLRELIO.Common.FDAStatusCodes.BadCommunicationError;
                asyncResult.IsCompleted = true;
                return bRetVal;
            }

            string invokeId = _CurrentRequest.Context.SessionID.ToString();
            bRetVal = base.TransactionRequest(invokeId, requestXml);
            // A refused request is completed here with BadCommunicationError so the async result
            // carries the failure.
            if (!bRetVal)
            {
                Log.Error(String.Format("FFTransactionManager::ExecuteCommand:Communication pointer is rejecting transaction request for the frame {0}", frame));
                asyncResult.IsCompleted = true;
                asyncResult.Response.Data = null;
                asyncResult.Response.StatusCode = SOLRELIO.Common.FDAStatusCodes.BadCommunicationError;
            }
            return true;
        }

        #region Helper Methods

        /// <summary>
        /// Loads the write template named by the GetWriteRequest resource under a fixed folder
        /// prefix, then fills in the frame's index and subindex, the communication reference and
        /// the frame data as hex text. Returns an empty string if the template fails to load or no
        /// communication reference is set.
        /// </summary>
        private string PrepareWriteTransactionRequest(FFFrame frame)
        {
            string requestXml = String.Empty;
            string resPath = GetResourcePath("GetWriteRequest");
            resPath = @"036D1691-387B-11D4-86E1-00E0987270B9\" + resPath;
            // The using block disposes the builder on every return path, including the early empty
            // returns.
            using (FFH1WriteRequest writeRequest = new FFH1WriteRequest(_SchemaPath, _ProtocolID))
            {
                if (!writeRequest.LoadFromFile(resPath))
                {
                    Log.Error("FFTransactionManager::PrepareWriteTransactionRequest. Failed to load Write Request xml Schema.");
                    return requestXml;
                }

                if (String.IsNullOrEmpty(_CommunicationReference))
                {
                    return requestXml;
                }

                // Frame bytes become uppercase hex with no separators: {0x0A, 0xFF} gives "0A-FF"
                // from BitConverter.ToString, then "0AFF" once the dashes are removed.
                string data = BitConverter.ToString(frame.Data);
                data = data.Replace("-", "");
                writeRequest.SetWriteRequestData(frame.Index, frame.SubIndex, _CommunicationReference, data);
                requestXml = writeRequest.Build();
            }
            return requestXml;
        }

        /// <summary>
        /// Follows the same steps as the write builder but uses the read template and sends no
        /// data: only index, subindex and the communication reference go into the request.
        /// </summary>
        private string PrepareReadTransactionRequest(FFFrame frame)
        {
            string requestXml = String.Empty;
            string resPath = GetResourcePath("GetReadRequest");
            resPath = @"036D1691-387B-11D4-86E1-00E0987270B9\" + resPath;
            using (FFH1ReadRequest connectRequest = new FFH1ReadRequest(_SchemaPath,_ProtocolID))
            {
                if (!connectRequest.LoadFromFile(resPath))
                {
                    Log.Error("FFTransactionManager::PrepareReadTransactionRequest. Failed to load Connection Request xml Schema.");
                    return requestXml;
                }

                if (String.IsNullOrEmpty(_CommunicationReference))
                {
                    return requestXml;
                }

                connectRequest.SetReadRequestData(frame.Index, frame.SubIndex, _CommunicationReference);
                requestXml = connectRequest.Build();
            }
            return requestXml;
        }

        /// <summary>
        /// Builds the error reported to the caller: the code is the hex value of the error string
        /// and the message ID is its mapped label, so "50A" gives Code 1290 and MessageID
        /// FIELDBUSSERVICERESERVED_LABEL. A string with no entry in _ErrorCodeMap makes the
        /// dictionary indexer throw KeyNotFoundException.
        /// </summary>
        private SOLRELIO.Common.ErrorDefinition GetErrorDefinition(string errorResponse)
        {
            SOLRELIO.Common.ErrorDefinition errorDef = new SOLRELIO.Common.ErrorDefinition()
            {
                Code = (uint)GetErrorStringHexValue(errorResponse),
                Classification = "Error",
                MessageID = _ErrorCodeMap[errorResponse]
            };

            return errorDef;
        }

        /// <summary>
        /// Parses the string as hexadecimal with no 0x prefix: "A13" gives 10*256 + 1*16 + 3 =
        /// 2579.
        /// </summary>
        private int GetErrorStringHexValue(string errorString)
        {
            return Int32.Parse(errorString, System.Globalization.NumberStyles.HexNumber);
        }


        /// <summary>
        /// Keys must match the response parser's error string exactly, including case and leading
        /// zeros. Add throws on a repeated key, but repeated labels, such as those for 50D and 50E,
        /// are allowed.
        /// </summary>
        private void InitializeErrorMap()
        {
            _ErrorCodeMap = new Dictionary<string, string>();
            _ErrorCodeMap.Add("Good", "no_command_specific_errors");
            _ErrorCodeMap.Add("000", "OTHERS_LABEL");
            _ErrorCodeMap.Add("100", "FIELDBUSVFDSTATEOTHER_LABEL");
            _ErrorCodeMap.Add("200", "FIELDBUSAPPREFOTHER_LABEL");
            _ErrorCodeMap.Add("201", "FIELDBUSAPPREFUNREACHABLE_LABEL");
            _ErrorCodeMap.Add("300", "FIELDBUSDEFINITIONOTHER_LABEL");
            _ErrorCodeMap.Add("301", "FIELDBUSDEFINITIONOBJECTUNDEFINED_LABEL");
            _ErrorCodeMap.Add("302", "FIELDBUSDEFINITIONATTRINCONSISTENT_LABEL");
            _ErrorCodeMap.Add("303", "FIELDBUSDEFINITIONNAMEEXISTS_LABEL");
            _ErrorCodeMap.Add("400", "FIELDBUSRESOURCEOTHER_LABEL");
            _ErrorCodeMap.Add("401", "FIELDBUSRESOURCEMEMORYUNAVAILABLE_LABEL");
            _ErrorCodeMap.Add("402", "FIELDBUSRESOURCEOUTSTANDINGSESSIONEXCEEDED_LABEL");
            _ErrorCodeMap.Add("403", "FIELDBUSRESOURCEMAXSESSIONSEXCEEDED_LABEL");
            _ErrorCodeMap.Add("404", "FIELDBUSRESOURCEOBJCREATIONFAILURE_LABEL");
            _ErrorCodeMap.Add("500", "FIELDBUSSERVICEOTHER_LABEL");
            _ErrorCodeMap.Add("501", "FIELDBUSSERVICEOBJSTATECONFLICT_LABEL");
            _ErrorCodeMap.Add("502", "FIELDBUSSERVICEPDUSIZE_LABEL");
            _ErrorCodeMap.Add("503", "FIELDBUSSERVICEOBJCONSTRAINTCONFLICT_LABEL");
            _ErrorCodeMap.Add("504", "FIELDBUSSERVICEPARAMINCONSISTENT_LABEL");
            _ErrorCodeMap.Add("505", "FIELDBUSSERVICEILLEGALPARAM_LABEL");
            _ErrorCodeMap.Add("506", "FIELDBUSSERVICEUNSUPPORTEDSERVICE_LABEL");
            _ErrorCodeMap.Add("507", "FIELDBUSSERVICEUNSUPPORTEDVERSION_LABEL");
            _ErrorCodeMap.Add("508", "FIELDBUSSERVICEINVALIDOPTIONS_LABEL");
            _ErrorCodeMap.Add("509", "FIELDBUSSERVICEUNSUPPORTEDPROTOCOL_LABEL");
            _ErrorCodeMap.Add("50A", "FIELDBUSSERVICERESERVED_LABEL");
            _ErrorCodeMap.Add("50B", "FIELDBUSSERVICEPARAMMISMATCH_LABEL");
            _ErrorCodeMap.Add("50C", "FIELDBUSSERVICEASSIGNALREADYMADE_LABEL");
            _ErrorCodeMap.Add("50D", "FIELDBUSSERVICERESPONSETIMEOUT_LABEL");
            _ErrorCodeMap.Add("50E", "FIELDBUSSERVICERESPONSETIMEOUT_LABEL");
            _ErrorCodeMap.Add("50F", "FIELDBUSSERVICEDUPLICATEPDTAG_LABEL");
            _ErrorCodeMap.Add("600", "FIELDBUSACCESSOTHER_LABEL");
            _ErrorCodeMap.Add("601", "FIELDBUSACCESSOBJECTINVALIDATED_LABEL");
            _ErrorCodeMap.Add("602", "FIELDBUSACCESSHARDWAREFAULT_LABEL");
            _ErrorCodeMap.Add("603", "FIELDBUSACCESSINVALIDADDRESS_LABEL");
            _ErrorCodeMap.Add("604", "FIELDBUSSERVICERESERVED_LABEL");
            _ErrorCodeMap.Add("605", "FIELDBUSACCESSATTRINCONSISTENT_LABEL");
            _ErrorCodeMap.Add("606", "FIELDBUSACCESSUNSUPPORTED_LABEL");
            _ErrorCodeMap.Add("607", "FIELDBUSACCESSOBJECTNONEXISTENT_LABEL");
            _ErrorCodeMap.Add("608", "FIELDBUSACCESSTYPECONFLICT_LABEL");
            _ErrorCodeMap.Add("609", "FIELDBUSACCESSNAMEDACCESSUNSUPPORTED_LABEL");
            _ErrorCodeMap.Add("60A", "FIELDBUSACCESSELEMENTUNSUPPORTED_LABEL");
            _ErrorCodeMap.Add("60B", "FIELDBUSACCESSCONFIGACCESSALREADYOPEN_LABEL");
            _ErrorCodeMap.Add("60C", "FIELDBUSACCESSRESERVED_LABEL");
            _ErrorCodeMap.Add("60D", "FIELDBUSUNRECOGNIZEDFDAADDRESS_LABEL");
            _ErrorCodeMap.Add("700", "FIELDBUSODOTHER_LABEL");
            _ErrorCodeMap.Add("701", "FIELDBUSODNAMELENGTHOVERFLOW_LABEL");
            _ErrorCodeMap.Add("702", "FIELDBUSODOVERFLOW_LABEL");
            _ErrorCodeMap.Add("703", "FIELDBUSODWRITEPROTECTED_LABEL");
            _ErrorCodeMap.Add("704", "FIELDBUSODEXTENSIONLENGTHOVERFLOW_LABEL");
            _ErrorCodeMap.Add("705", "FIELDBUSODDESCRIPTIONLENGTHOVERFLOW_LABEL");
            _ErrorCodeMap.Add("706", "FIELDBUSODOPERATIONALPROBLEM_LABEL");
            _ErrorCodeMap.Add("707", "FIELDBUSODHSETOH1NOTSUPPORTED_LABEL");
            _ErrorCodeMap.Add("708", "FieldbusBadCommunicationError_Label");
            _ErrorCodeMap.Add("709", "FieldbusBltinNoMemory_Label");
            _ErrorCodeMap.Add("70A", "FieldbusBltinVarNotFound_Label");
            _ErrorCodeMap.Add("70B", "FieldbusBltinBadID_Label");
            _ErrorCodeMap.Add("70C", "FieldbusBltinNoDataToSend_Label");
            _ErrorCodeMap.Add("70D", "FieldbusBltinWorngDataType_Label");
            _ErrorCodeMap.Add("70E", "FieldbusBltinNoRespCodes_Label");
            _ErrorCodeMap.Add("70F", "FieldbusBltinBadMethodID_Label");
            _ErrorCodeMap.Add("710", "FieldbusBltinBufferTooSmall_Label");
            _ErrorCodeMap.Add("711", "FieldbusBltinCanNotReadVariable_Label");
            _ErrorCodeMap.Add("712", "FieldbusBltinInvalidPrompt_Label");
            _ErrorCodeMap.Add("713", "FieldbusBltinNoLanguageString_Label");
            _ErrorCodeMap.Add("714", "FieldbusBltinFailResponseCode_Label");
            _ErrorCodeMap.Add("715", "FieldbusBltinFailCommError_Label");
            _ErrorCodeMap.Add("716", "FieldbusBltinNotImplemented_Label");
            _ErrorCodeMap.Add("717", "FieldbusBltinBadItemType_Label");
            _ErrorCodeMap.Add("718", "FieldbusBltinValueNotSet_Label");
            _ErrorCodeMap.Add("800", "FIELDBUSOTHEROTHER_LABEL");
            _ErrorCodeMap.Add("905", "FIELDBUSREJECTPDUSIZE_LABEL");
            _ErrorCodeMap.Add("A00", "FIELDBUSH1OTHER_LABEL");
            _ErrorCodeMap.Add("A01", "FIELDBUSH1INSUFFICIENTRESOURCES_LABEL");
            _ErrorCodeMap.Add("A02", "FIELDBUSH1SENDINGQUEUEFULL_LABEL");
            _ErrorCodeMap.Add("A03", "FIELDBUSH1TIMEOUTBEFORETRANSMISSION_LABEL");
            _ErrorCodeMap.Add("A04", "FIELDBUSH1REASONUNSPECIFIED_LABEL");
            _ErrorCodeMap.Add("A05", "FIELDBUSH1FAILEDSET_PD_TAG_LABEL");
            _ErrorCodeMap.Add("A06", "FIELDBUSH1FAILEDWHO_HAS_PD_TAG_LABEL");
            _ErrorCodeMap.Add("A07", "FIELDBUSH1FAILEDSET_ADDR_LABEL");
            _ErrorCodeMap.Add("A08", "FIELDBUSH1FAILEDIDENTIFY_LABEL");
            _ErrorCodeMap.Add("A09", "FIELDBUSH1FAILEDENABLE_SM_OP_LABEL");
            _ErrorCodeMap.Add("A0A", "FIELDBUSH1FAILEDCLEAR_ADDRESS_LABEL");
            _ErrorCodeMap.Add("A0B", "FIELDBUSH1MULTIRESPONSEWHO_HAS_PD_TAG_LABEL");
            _ErrorCodeMap.Add("A0C", "FIELDBUSH1NOTMATCHPD_TAGANDWHO_HAS_PD_TAG_LABEL");
            _ErrorCodeMap.Add("A0D", "FIELDBUSH1NOTMATCHPD_TAGANDIDENTIFY_LABEL");
            _ErrorCodeMap.Add("A0E", "FIELDBUSH1NOTMATCHDEV_IDANDIDENTIFY_LABEL");
            _ErrorCodeMap.Add("A0F", "FIELDBUSH1REMOTEERRORINVALIDSTATE_LABEL");
            _ErrorCodeMap.Add("A10", "FIELDBUSH1REMOTEERRORPDTAG_LABEL");
            _ErrorCodeMap.Add("A11", "FIELDBUSH1REMOTEERRORDEVID_LABEL");
            _ErrorCodeMap.Add("A12", "FIELDBUSH1REMOTEERRORSMIB_LABEL");
            _ErrorCodeMap.Add("A13", "FIELDBUSH1REMOTEERRORSTARTINGSM_LABEL");
            _ErrorCodeMap.Add("B00", "FIELDBUSFMSOTHER_LABEL");
            _ErrorCodeMap.Add("B01", "FIELDBUSFMSMAXFMSPDUSIZEINSUFFICIENT_LABEL");
            _ErrorCodeMap.Add("B02", "FIELDBUSFMSFEATURENOTSUPPORTED_LABEL");
            _ErrorCodeMap.Add("B03", "FIELDBUSFMSVERSIONODINCOMPATIBLE_LABEL");
            _ErrorCodeMap.Add("B04", "FIELDBUSFMSUSERINITIATEDENIED_LABEL");
            _ErrorCodeMap.Add("B05", "FIELDBUSFMSPASSWORDERROR_LABEL");
            _ErrorCodeMap.Add("B06", "FIELDBUSFMSPROFILENUMBERINCOMPATIBLE_LABEL");
        }
        #endregion



        /// <summary>
        /// Completes the current query from the response XML. The status starts as
        /// BadCommunicationError and is replaced only on a recognised outcome. The invokeId
        /// argument is not consulted; the reply is applied to _CurrentRequest.
        /// </summary>
        public override void HandleTransactionResponse(string invokeId, string responseXml)
        {
            AsyncQueryResult asyncResult = _CurrentRequest.AsyncResult as AsyncQueryResult;
            asyncResult.Response.StatusCode = SOLRELIO.Common.FDAStatusCodes.BadCommunicationError;

            // The response parser is disposed when the using block ends, before the async result
            // is marked complete.
            using (FFFMSResponse readResponse = new FFFMSResponse(_SchemaPath))
            {
                if (!readResponse.LoadXml(responseXml))
                {
                    Log.Error("FFTransactionManager::HandleTransactionResponse:Failed to load response xml.");
                    asyncResult.Response.StatusCode = SOLRELIO.Common.StatusCode.Bad;
                    return;
                }
                else
                {
                    // An invalid response is resent while NumberOfRetry is below RetryCount, and
                    // the device error becomes the final status once the count is reached. With
                    // RetryCount 3, NumberOfRetry 1 resends and NumberOfRetry 3 reports the error.
                    if (!readResponse.IsValidResponse())
                    {
                        AsyncQueryResult res = _CurrentRequest.AsyncResult as AsyncQueryResult;
                        if (_CurrentRequest.Context.NumberOfRetry >= res.RetryCount)
                        {
                            // If no error code can be read, the status stays BadCommunicationError
                            // and the query still completes below.
                            string errorString = readResponse.GetErrorCode();
                            if (String.IsNullOrEmpty(errorString))
                            {
                                Log.Error("FFTransactionManager::HandleTransactionResponse:Failed to get error from the response xml.");
                            }
                            else
                            {
                                SOLRELIO.Common.ErrorDefinition err =  GetErrorDefinition(errorString);
                                asyncResult.Response.StatusCode = new SOLRELIO.Common.StatusCode(err);
                                Log.Error(String.Format("FFTransactionManager::HandleTransactionResponse:Failed response xml : {0}", responseXml));
                            }
                        }
                        else
                        {
                            // The resend goes through ExecuteRequest, and this call returns
                            // without completing the query or setting the event, so the result
                            // waits for the next response.
                            ExecuteRequest();
                            return;
                        }
                    }
                    else
                    {
                        // Only read responses carry data; any other valid response reports Good
                        // and leaves the response data unchanged.
                        if (readResponse.IsReadResponse())
                        {

                            byte[] data = readResponse.GetResponseData();
                            asyncResult.Response.Data = data;
                            asyncResult.Response.StatusCode = SOLRELIO.Common.StatusCode.Good;
                        }
                        else
                        {
                            asyncResult.Response.StatusCode = SOLRELIO.Common.StatusCode.Good;
                        }
                    }
                }
            }
            // The result is marked complete before the event is set, so whatever waits on
            // _TransactionEvent finds the final status already written.
            asyncResult.IsCompleted = true;
            if (_TransactionEvent != null)
            {
                _TransactionEvent.Set();
            }
        }

        /// <summary>
        /// Chooses the builder by the query's IsWriteRequest flag. Both builders return an empty
        /// string on failure, and ExecuteRequest treats that as a communication error.
        /// </summary>
        public string PrepareRequestXml(IChannelQuery query, FFFrame ffframe)
        {
            string requestXml = String.Empty;
            if (query.IsWriteRequest)
            {
                requestXml = PrepareWriteTransactionRequest(ffframe);
            }
            else
            {
                requestXml = PrepareReadTransactionRequest(ffframe);
            }
            return requestXml;
        }
    }
}
