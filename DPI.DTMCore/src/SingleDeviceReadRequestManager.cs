/*
 * Answers a single-device read request by producing one XML response from a template resource in
 * the package. For each selected item ID it looks up the export variable, reads it through the DTM
 * when the device is connected and not being released, and adds a good, bad or communication-error
 * entry. DtmSelectionItemIDs must be set before a build, or the build returns an empty string.
 * Execute builds the response with BuildSingleDeviceReadResponseXml and gives up on an empty
 * result or a cancellation request. Otherwise it passes the XML and the invoke ID to
 * OnReadResponse when the events object supports single-device data access. Item ID "0" is
 * reported as a numeric device status code through AddDeviceStatusDtmItem.
 */
using SOLRELIO.Common;
using Jigfdt.Fdt100;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System.Xml;

namespace SOLRELIO.DTM
{
    // Handles the single device read request transaction.
    internal class SingleDeviceReadRequestManager : SingleDeviceManagerBase
    {
        /// <summary>
        /// IDs of the items to read, with response entries added in the same order. A null list
        /// makes both builders return an empty string, and null or empty entries in it are skipped.
        /// </summary>
        private List<string> _DtmSelectionItemIDs;
        public List<string> DtmSelectionItemIDs
        {
            get { return _DtmSelectionItemIDs; }
            set { _DtmSelectionItemIDs = value; }
        }

        /// <summary>
        /// Only hands the DTM and invoke ID to the base. Initialize is called later, in each
        /// builder, not here.
        /// </summary>
        public SingleDeviceReadRequestManager(DeviceDTMBase dtm, string invokeId)
            : base(dtm, invokeId)
        {

        }
        //Called by Execute method to generate the response xml
        public string BuildSingleDeviceReadResponseXml()
        {
            string xml = string.Empty;

            // Checked before Initialize, so a missing selection list returns an empty string
            // without looking up the resource or reading the device.
            if (_DtmSelectionItemIDs == null)
            {
                return xml;
            }

            // Must run before _FrameSchemaPath is used on the next line to create the response.
            Initialize();

            SingleDeviceReadResponse singleDeviceReadResponse = new SingleDeviceReadResponse(_FrameSchemaPath);
            string resourcePath = _Dtm.GetResourcePath("GetSingleDeviceReadResponse");

            // A missing or unloadable template returns an empty string, which Execute treats as a
            // failure and answers nothing.
            if (string.IsNullOrEmpty(resourcePath))
            {
                Log.Error(string.Format("SingleDeviceReadRequestManager::BuildSingleDeviceReadResponseXml: singleDeviceReadResponse xml resource {0} is not defined in the package", "GetSingleDeviceReadResponse"));
                return xml;
            }

            bool loadedSuccess = singleDeviceReadResponse.LoadFromFile(resourcePath);
            if (!loadedSuccess)
            {
                Log.Error(string.Format("SingleDeviceItemListManager::BuildSingleDeviceReadResponseXml: Failed to load singleDeviceReadResponse xml resource {0}", resourcePath));
                return xml;
            }
            // Each ID yields at most one entry. In this builder, an ID whose export variable
            // definition is null gets no entry at all.
            foreach (var idString in _DtmSelectionItemIDs)
            {
                if (!string.IsNullOrEmpty(idString))
                {
                    // Cancellation is checked once per item and returns the empty string, so a
                    // partly filled response is discarded rather than built.
                    if (_CancellationToken != null && _CancellationToken.IsCancellationRequested)
                    {
                        return xml;
                    }
                    //Handles the read transaction and creates the response

                    VariableDefinition variableDefinition = _Dtm.GetExportVariableDefinition(idString);

                    if (variableDefinition != null && _Dtm != null)
                    {
                        string variableName = variableDefinition.Name;
                        string value = string.Empty;  // Could be null as well..  Hopefully.
                        string status = "good";
                        // These defaults are what the communication-error entry carries when the
                        // device is disconnected or being released: status "good" and error
                        // "noConnection".
                        string error = "noConnection";
                        string timeStamp = GetCurrentTimeStamp();

                        //Connectivity and field value read validations
                        if (!_Dtm.IsPrepareToReleaseCalled && _Dtm.ConnectionStatus == CommunicationStatus.Connected)
                        {
                            // The device is read by the variable's name from its definition, not
                            // by the export ID.
                            Item fieldToRead = new Item() { Name = variableName };

                            // Define a local variable to receive the value from the Read method

                            ItemValueResult valueFromRead;

                            // Define a local variable to receive diagnostic information from the Read method

                            DiagnosticInfo diagnostic = null;

                            // Define an operation context for diagnostic purposes

                            OperationContext context =
                                new OperationContext()
                                {
                                    OperationMode = _ConnectionState == CommunicationStatus.Connected ? OperationMode.Online : OperationMode.Offline
                                };

                            // Read the value

                            StatusCode code = _Dtm.Read(context, fieldToRead, out valueFromRead, out diagnostic);
                            // Any status code that is not good gives "bad". This status is stored
                            // in every kind of entry added below.
                            status = StatusCode.IsGood(code) ? "good" : "bad";

                            // Boolean-like values become 1 or 0 before they are turned into text.
                            // For example, a value whose text is "True" is stored as 1 and
                            // reported as "1". ToLower makes the comparison case-insensitive.
                            if (valueFromRead.Value != null)
                            {
                                if (valueFromRead.Value.ToString().ToLower() == "true")
                                {
                                    valueFromRead.Value = 1;
                                }
                                else if (valueFromRead.Value.ToString().ToLower() == "false")
                                {
                                    valueFromRead.Value = 0;
                                }
                            }
                            // A null value is reported as an empty string. For item "0", that
                            // empty string later maps to status code "0".
                            value = valueFromRead.Value != null ? valueFromRead.Value.ToString() : string.Empty;

                            if (StatusCode.IsGood(code))
                            {
                                string variableType = Utility.GetFdtDataType(variableDefinition.DataType);

                                // ID "0" is the device status item, so its text is translated into
                                // a numeric code instead of being sent as read.
                                if (idString.Equals("0"))
                                {
                                    AddDeviceStatusDtmItem(singleDeviceReadResponse, idString, timeStamp, status, value);
                                }
                                else
                                {
                                    singleDeviceReadResponse.AddDtmItemInfo(idString, timeStamp, status, variableType, value);
                                }
                            }
                            else
                            {
                                // A bad read replaces the default "noConnection" with
                                // "invalidValue". The entry carries no value and no type.
                                error = "invalidValue";
                                singleDeviceReadResponse.AddDtmItemInfoWithError(idString, timeStamp, status, error);
                            }
                        }
                        else
                        {
                            // The connection test failed, so the entry keeps the default status
                            // and error and also carries the system tag.
                            singleDeviceReadResponse.AddDtmItemInfoWithComError(idString, timeStamp, status, error, _SystemTag);
                        }

                    }
                }
            }
            // Reached only when every selected ID was handled without cancellation.
            xml = singleDeviceReadResponse.Build();
            return xml;
        }
        //Called by Execute method to generate the response xml
        public string BuildSingleInstanceReadResponseXml()
        {
            string xml = string.Empty;

            if (_DtmSelectionItemIDs == null)
            {
                return xml;
            }

            Initialize();

            // Follows the same template and flow as BuildSingleDeviceReadResponseXml, with three
            // differences. The read always uses online mode, true or false values are not
            // converted to 1 or 0, and an ID without an export variable definition gets an error
            // entry instead of being skipped.
            SingleDeviceReadResponse singleDeviceReadResponse = new SingleDeviceReadResponse(_FrameSchemaPath);
            string resourcePath = _Dtm.GetResourcePath("GetSingleDeviceReadResponse");

            if (string.IsNullOrEmpty(resourcePath))
            {
                Log.Error(string.Format("SingleDeviceReadRequestManager::BuildSingleDeviceReadResponseXml: singleDeviceReadResponse xml resource {0} is not defined in the package", "GetSingleDeviceReadResponse"));
                return xml;
            }

            bool loadedSuccess = singleDeviceReadResponse.LoadFromFile(resourcePath);
            if (!loadedSuccess)
            {
                Log.Error(string.Format("SingleDeviceItemListManager::BuildSingleDeviceReadResponseXml: Failed to load singleDeviceReadResponse xml resource {0}", resourcePath));
                return xml;
            }
            foreach (var idString in _DtmSelectionItemIDs)
            {
                if (!string.IsNullOrEmpty(idString))
                {
                    
                    if (_CancellationToken != null && _CancellationToken.IsCancellationRequested)
                    {
                        return xml;
                    }
                    //Handles the read transaction and creates the response

                    VariableDefinition variableDefinition = _Dtm.GetExportVariableDefinition(idString);
                    // Declared before the definition check because the missing-definition branch
                    // below also needs the status, error and timestamp.
                    string value = string.Empty;  // Could be null as well..  Hopefully.
                    string status = "good";
                    string error = "noConnection";
                    string timeStamp = GetCurrentTimeStamp();

                    if (variableDefinition != null && _Dtm != null)
                    {

                        string variableName = variableDefinition.Name;

                        //Connectivity and field value read validations
                        if (!_Dtm.IsPrepareToReleaseCalled && _Dtm.ConnectionStatus == CommunicationStatus.Connected)
                        {
                            Item fieldToRead = new Item() { Name = variableName };

                            // Define a local variable to receive the value from the Read method

                            ItemValueResult valueFromRead;

                            // Define a local variable to receive diagnostic information from the Read method

                            DiagnosticInfo diagnostic = null;

                            // Define an operation context for diagnostic purposes

                            OperationContext context =
                                new OperationContext()
                                {
                                    OperationMode = OperationMode.Online
                                };

                            // Read the value

                            StatusCode code = _Dtm.Read(context, fieldToRead, out valueFromRead, out diagnostic);
                            status = StatusCode.IsGood(code) ? "good" : "bad";

                            // There is no true/false conversion here, so the value's text is used
                            // exactly as ToString gives it.
                            value = valueFromRead.Value != null ? valueFromRead.Value.ToString() : string.Empty;

                            if (StatusCode.IsGood(code))
                            {
                                string variableType = Utility.GetFdtDataType(variableDefinition.DataType);
                                if (idString.Equals("0"))
                                {
                                    AddDeviceStatusDtmItem(singleDeviceReadResponse, idString, timeStamp, status, value);
                                }
                                else
                                {
                                    singleDeviceReadResponse.AddDtmItemInfo(idString, timeStamp, status, variableType, value);
                                }
                            }
                            else
                            {
                                error = "invalidValue";
                                singleDeviceReadResponse.AddDtmItemInfoWithError(idString, timeStamp, status, error);
                            }
                        }
                        else
                        {
                            singleDeviceReadResponse.AddDtmItemInfoWithComError(idString, timeStamp, status, error, _SystemTag);
                        }

                    }
                    else
                    {
                        // Unknown IDs still produce an entry. As a result, every non-empty
                        // selected ID appears in this response unless cancellation stops the
                        // build.
                        error = "invalidValue";
                        singleDeviceReadResponse.AddDtmItemInfoWithError(idString, timeStamp, status, error);
                    }
                }
            }
            xml = singleDeviceReadResponse.Build();
            return xml;
        }

        /// <summary>
        /// Uses only BuildSingleDeviceReadResponseXml. A cancellation requested while the XML is
        /// being built is caught by the check that follows, and no response is sent.
        /// </summary>
        public override void Execute()
        {
            string readResponseXml = BuildSingleDeviceReadResponseXml();

            if (string.IsNullOrEmpty(readResponseXml))
            {
                Log.Error("SingleDeviceReadRequestManager::Execute: Failed to create Single Device Read Response Xml");
                return;
            }
            if (this.CancellationToken != null && this.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (_DtmEvents == null)
            {
                Log.Error("SingleDeviceReadRequestManager::ExecuteRequest: IDtmEvents pointer is null");
                return;
            }

            // If the events object does not implement IDtmSingleDeviceDataAccessEvents, the built
            // response is dropped without a log entry.
            IDtmSingleDeviceDataAccessEvents singleDeviceDataAccessEvents = _DtmEvents as IDtmSingleDeviceDataAccessEvents;
            if (singleDeviceDataAccessEvents != null)
            {
                singleDeviceDataAccessEvents.OnReadResponse(_InvokeID, readResponseXml);
            }
        }

        /// <summary>
        /// Method to Add DeviceStatus when a DeviceBlock as object id zero
        /// </summary>
        /// <param name="singleDeviceReadResponse"></param>
        /// <param name="id"></param>
        /// <param name="timeStamp"></param>
        /// <param name="status"></param>
        /// <param name="result"></param>
        private void AddDeviceStatusDtmItem(SingleDeviceReadResponse singleDeviceReadResponse, string id, string timeStamp, string status, string result)
        {
            // Maps the status text read for item "0" to a numeric code. For example, "Failed"
            // becomes "3", and "Good" or an empty string become "0". Matching is case-sensitive,
            // and any text not listed gets "255", the same code as "Advisory".
            switch (result)
            {
                case "Failed":
                    result = "3";
                    break;
                case "Maintanance":
                    result = "1";
                    break;
                case "Advisory":
                    result = "255";
                    break;
                case "OutOfSpecification":
                    result = "4";
                    break;
                case "FunctionCheck":
                    result = "7";
                    break;
                case "Good":
                case ""://Empty device status means 'normal' from field bus.
                    result = "0";
                    break;
                default:
                    result = "255";
                    break;
            }

            // Always reported with FDT type "byte", whatever the variable's own data type is, and
            // with the status passed in from the read.
            singleDeviceReadResponse.AddDtmItemInfo(id, timeStamp, status, "byte", result);
        }
    }
}
