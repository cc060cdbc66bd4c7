/*
 * Turns a set of write requests, keyed by exported variable ID with text values, into device
 * writes and an XML write response, then passes that response to the single-device data-access
 * event sink. Execute calls Initialize and checks that the response template resource can be found
 * and loaded. It then calls BuildSingleDeviceWriteResponseXml, which loads its own copy of the
 * template, converts each value with GetFormattedValue, calls _Dtm.Write for each item and adds
 * one success or error entry per request. WriteRequests must be set before Execute runs. A null
 * dictionary, a missing or unloadable template, or a cancellation gives an empty result, and
 * Execute then raises no event.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// _Dtm, _InvokeID, _FrameSchemaPath, _ConnectionState, _CancellationToken and _DtmEvents are
    /// not declared here, so they come from SingleDeviceManagerBase; this class only reads them.
    /// </summary>
    internal class SingleDeviceWriteRequestManager : SingleDeviceManagerBase
    {
        /// <summary>
        /// PropertyName: WriteRequests
        /// PropertyDescription: Get/Set WriteRequests
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> _WriteRequests;
        /// <summary>
        /// Keys are export variable IDs looked up with GetExportVariableDefinition, and values are
        /// the text to write; the dictionary's enumeration order sets the order of the writes and
        /// of the response entries.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> WriteRequests
        {
            get { return _WriteRequests; }
            set { _WriteRequests = value; }
        }

        public SingleDeviceWriteRequestManager(DeviceDTMBase dtm, string invokeId) : base(dtm, invokeId)
        {

        }
        /// <summary>
        /// Returns an empty string when the requests or the DTM are null, when the template
        /// resource is missing or fails to load, or when cancellation is seen between items; in
        /// that last case the partly filled response is dropped even though earlier writes were
        /// already made.
        /// </summary>
        public string BuildSingleDeviceWriteResponseXml()
        {
            string singleDeviceWriteResponse = string.Empty;
            if (_WriteRequests == null || _Dtm == null)
            {
                Log.Error("SingleDeviceWriteRequestManager::BuildSingleDeviceWriteResponseXml: _Dtm or _Dtm.SOLRELIOApp or _WriteRequests Pointers are NULL");
                return singleDeviceWriteResponse;
            }

            // Created from the frame schema path and filled from the template file before any item
            // entry is added.
            SingleDeviceWriteResponse singleDeviceWriteResponseObj = new SingleDeviceWriteResponse(_FrameSchemaPath);
            string xmlFilePath = _Dtm.GetResourcePath("GetSingleDeviceWriteResponse");
            if (string.IsNullOrEmpty(xmlFilePath))
            {
                Log.Error(string.Format("SingleDeviceWriteRequestManager::BuildSingleDeviceWriteResponseXml: singleDeviceWriteResponse xml resource {0} is not defined in the package", "GetSingleDeviceWriteResponse"));
                return singleDeviceWriteResponse;
            }

            bool isSuccess = singleDeviceWriteResponseObj.LoadFromFile(xmlFilePath);
            if (!isSuccess)
            {
                Log.Error(string.Format("SingleDeviceWriteRequestManager::BuildSingleDeviceWriteResponseXml: Failed to load singleDeviceWriteResponse Xml resource {0}", xmlFilePath));
                return singleDeviceWriteResponse;
            }

            foreach (var writeReq in _WriteRequests)
            {
                // Checked before each item, so cancellation stops further writes but cannot undo
                // the writes already made.
                if (_CancellationToken != null && _CancellationToken.IsCancellationRequested)
                {
                    return singleDeviceWriteResponse;
                }

                SOLRELIO.Common.VariableDefinition variableDefinition = _Dtm.GetExportVariableDefinition(writeReq.Key);
                string operationStatus = string.Empty;
                // These defaults feed the error entries: an unknown ID is reported with status
                // good and code invalidValue, and a failed write with status bad and code
                // noConnection, whatever status code or diagnostic the write returned.
                string operationStatusCode = "good";
                string errorCode = "noConnection";
                string timeStamp = GetCurrentTimeStamp();
                if (variableDefinition == null)
                {
                    Log.Error(string.Format("SingleDeviceWriteRequestManager::BuildSingleDeviceWriteResponse: DataItem not found for the ID {0}", writeReq.Key));
                    errorCode = "invalidValue";
                    singleDeviceWriteResponseObj.AddDtmItemInfoWithError(writeReq.Key, timeStamp, operationStatusCode, errorCode);
                    continue;
                }
                SOLRELIO.Data.ItemResult changedItemResult = null;
                SOLRELIO.Common.DiagnosticInfo diagnosticInfo = null;

                // Can return null for an unknown data type, an empty value or text that does not
                // parse. Text that does not parse is reported as invalidValue; other nulls are
                // passed to Write as is.
                object itemValueObj = GetFormattedValue(variableDefinition, writeReq.Value);
                // Example: for an Int32 variable with value "abc", int.TryParse fails, the value
                // is null and the text is non-empty, so the item gets bad/invalidValue and Write
                // is never called.
                if (itemValueObj == null && !string.IsNullOrEmpty(writeReq.Value) &&
                    Array.IndexOf(new[] { "Bool", "Byte", "Int16", "Int24", "Int32", "UInt16", "UInt32", "Float" }, variableDefinition.DataType) >= 0)
                {
                    Log.Error(string.Format("SingleDeviceWriteRequestManager::BuildSingleDeviceWriteResponse: Value {0} is not valid for the ID {1}", writeReq.Value, writeReq.Key));
                    singleDeviceWriteResponseObj.AddDtmItemInfoWithError(writeReq.Key, timeStamp, "bad", "invalidValue");
                    continue;
                }

                // The item is addressed by the variable definition's Name, not by the request key.
                SOLRELIO.Data.ItemValue itemValue = new SOLRELIO.Data.ItemValue { Name = variableDefinition.Name, Value = itemValueObj };
                // Every write uses priority 1, and the mode is Online only when the inherited
                // connection state is Connected, otherwise Offline.
                SOLRELIO.Common.OperationContext operationContext = new SOLRELIO.Common.OperationContext()
                {
                    Priority = 1,
                    OperationMode = _ConnectionState == CommunicationStatus.Connected ? SOLRELIO.Common.OperationMode.Online : SOLRELIO.Common.OperationMode.Offline
                };

                SOLRELIO.Common.StatusCode statusCode = _Dtm.Write(operationContext, itemValue, out changedItemResult, out diagnosticInfo);

                operationStatusCode = SOLRELIO.Common.StatusCode.IsGood(statusCode) == true ? "good" : "bad";

                if (SOLRELIO.Common.StatusCode.IsGood(statusCode))
                {
                    // On success the response echoes the request's original text, not the
                    // converted value, with the data type name mapped by Utility.GetFdtDataType.
                    string dataTypeString = Utility.GetFdtDataType(variableDefinition.DataType);
                    singleDeviceWriteResponseObj.AddDtmItemInfo(writeReq.Key, timeStamp, operationStatusCode, dataTypeString, writeReq.Value);
                }
                else
                {
                    singleDeviceWriteResponseObj.AddDtmItemInfoWithError(writeReq.Key, timeStamp, operationStatusCode, errorCode);
                }
            }

            // Build runs only after every request has an entry, so the response has exactly one
            // entry per dictionary key.
            singleDeviceWriteResponse = singleDeviceWriteResponseObj.Build();
            return singleDeviceWriteResponse;
        }

        /// <summary>
        /// Initialize is called before any other step, and the response is delivered only through
        /// the event sink, never returned.
        /// </summary>
        public override void Execute()
        {
            Initialize();

            SingleDeviceWriteResponse singleDeviceWriteResponse = new SingleDeviceWriteResponse(_FrameSchemaPath);

            string xmlFilePath = _Dtm.GetResourcePath("GetSingleDeviceWriteResponse");
            if (string.IsNullOrEmpty(xmlFilePath))
            {
                Log.Error(string.Format("SingleDeviceWriteRequestManager::Execute: singleDeviceWriteResponse xml resource {0} is not defined in the package", "GetSingleDeviceWriteResponse"));
                return;
            }

            bool isSuccess = singleDeviceWriteResponse.LoadFromFile(xmlFilePath);
            if (!isSuccess)
            {
                Log.Error(string.Format("SingleDeviceWriteRequestManager::Execute: Failed to load singleDeviceWriteResponse Xml resource {0}", xmlFilePath));
                return;
            }

            string singleDeviceWriteResponseXml = BuildSingleDeviceWriteResponseXml();

            if (string.IsNullOrEmpty(singleDeviceWriteResponseXml))
            {
                Log.Error("SingleDeviceWriteRequestManager::Execute: Failed to create Single Device Write Response Xml");
                return;
            }

            // A cancellation seen after the XML is built still suppresses the event.
            if (CancellationToken != null && CancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (_DtmEvents == null)
            {
                Log.Error("SingleDeviceWriteRequestManager::Execute: _DtmEvents pointer is null");
                return;
            }

            // If the event sink does not implement the single-device data-access events interface,
            // the response is dropped without a log entry; otherwise it is sent with this
            // manager's invoke ID so the receiver can match it to its request.
            Jigfdt.Fdt100.IDtmSingleDeviceDataAccessEvents singleDeviceDataAccessEvents = _DtmEvents as Jigfdt.Fdt100.IDtmSingleDeviceDataAccessEvents;

            if (singleDeviceDataAccessEvents != null)
                singleDeviceDataAccessEvents.OnWriteResponse(_InvokeID, singleDeviceWriteResponseXml);
        }

        /// <summary>
        /// Maps the variable's data type name to a CLR value. If parsing fails, null is returned.
        /// </summary>
        private object GetFormattedValue(SOLRELIO.Common.VariableDefinition variableDefinition, string stringValue)
        {
            object objectValue = null;
            if (variableDefinition != null)
            {
                string dataType = variableDefinition.DataType;
                switch (dataType)
                {
                    // bool.TryParse accepts true or false in any letter case.
                    case "Bool":
                        {
                            if (!string.IsNullOrEmpty(stringValue))
                            {
                                bool boolValue = false;
                                if (bool.TryParse(stringValue, out boolValue))
                                    objectValue = boolValue;
                                // The item list gives Bool as the FDT type byte, so 0 and 1 come too.
                                else if (stringValue == "0" || stringValue == "1")
                                    objectValue = stringValue == "1";
                            }
                            break;
                        }
                    // Only 0 to 255 parse; anything outside that range or non-numeric yields null.
                    case "Byte":
                        {
                            if (!string.IsNullOrEmpty(stringValue))
                            {
                                byte byteValue = new byte();
                                if (byte.TryParse(stringValue, out byteValue))
                                    objectValue = byteValue;
                            }
                            break;
                        }
                    // All three sizes parse into int, so for example 70000 is accepted for an
                    // Int16 variable with no check against the 16 or 24 bit range.
                    case "Int16":
                    case "Int24":
                    case "Int32":
                        {
                            if (!string.IsNullOrEmpty(stringValue))
                            {
                                int intValue = new int();
                                if (int.TryParse(stringValue, out intValue))
                                    objectValue = intValue;
                            }
                            break;
                        }
                    // Both sizes become uint; a negative number such as -1 fails to parse and
                    // yields null.
                    case "UInt16":
                    case "UInt32":
                        {
                            if (!string.IsNullOrEmpty(stringValue))
                            {
                                uint uintValue = new uint();
                                if (uint.TryParse(stringValue, out uintValue))
                                    objectValue = uintValue;
                            }
                            break;
                        }
                    // Any input passes through unchanged, including an empty string, so a String
                    // item never takes the invalidValue path.
                    case "String":
                        {
                            objectValue = Convert.ToString(stringValue);
                            break;
                        }
                    // float.TryParse uses the current thread culture, so which decimal separator
                    // is accepted depends on that culture.
                    case "Float":
                        {
                            if (!string.IsNullOrEmpty(stringValue))
                            {
                                float floatValue = new float();
                                if (float.TryParse(stringValue, out floatValue))
                                    objectValue = floatValue;
                            }
                            break;
                        }
                    // Any type name not listed gives null, which the caller passes to Write
                    // unchanged.
                    default:
                        {
                            objectValue = null;
                            break;
                        }
                }
            }
            else
            {
                objectValue = null;
            }
            return objectValue;
        }
    }
}
