using SOLRELIO.Common;
using Jigfdt.Fdt100;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using System.Xml;

namespace SOLRELIO.DTM
{
    // Handles transactions to grab all export items that our FDADeviceConfiguration know about.
    //
    // Will grab all single device ExportItems from our FDADeviceConfiguration, then build the XML required to return this message along with
    // the instance descriptions and send it to FDT. Expects this to be invoked from a thread pool thread.
    //
    internal class SingleDeviceItemListManager : SingleDeviceManagerBase
    {
        public SingleDeviceItemListManager(DeviceDTMBase dtm, string invokeId)
            : base(dtm, invokeId)
        {

        }
        /// <summary>
        /// Returns an empty string when loading fails, and Execute then sends the host nothing. A
        /// null export list still yields the template XML with no items.
        /// </summary>
        public string BuildSingleDeviceItemListXml()
        {
            string xml = string.Empty;

            Initialize();

            if (_DtmEvents == null || _Dtm == null || _Dtm.FDADeviceConfiguration == null)
            {
                Log.Error("SingleDeviceItemListManager::BuildSingleDeviceItemListXml: _DtmEvents or _Dtm or FDADeviceConfiguration pointer is null, Returning Empty response");
                return xml;
            }

            //Get the xml resource

            SingleDeviceData responseData = new SingleDeviceData(this._FrameSchemaPath);
            string resourcePath = _Dtm.GetResourcePath("GetSingleDeviceItemListInstance");

            if (string.IsNullOrEmpty(resourcePath))
            {
                Log.Error(string.Format("SingleDeviceItemListManager::BuildSingleDeviceItemListXml: Failed to get SingleDeviceData resource xml {0} from package", "GetSingleDeviceItemListInstance"));
                return xml;
            }
            bool loadedSuccess = responseData.LoadFromFile(resourcePath);
            if (!loadedSuccess)
            {
                Log.Error(string.Format("SingleDeviceItemListManager::BuildSingleDeviceItemListXml: Failed to load singleDeviceData resource {0}", resourcePath));
                return xml;
            }

            // A null list gets a valid but empty response instead of the empty string that the
            // earlier failures give.
            List<ExportItemDefinition> exportDefinitions = _Dtm.FDADeviceConfiguration.GetExportItems();

            if (exportDefinitions == null)
            {
                Log.Error("SingleDeviceItemListManager::BuildSingleDeviceItemListXml: DeviceItemList is empty");  // SLDM could have gotten us into this state.
                xml = responseData.Build();  // Return a valid XML response without any device items, so it does not freak out.
                return xml;
            }

            //as these are the default ones check if it exists in the package configuration. If the package configuration does not have device Id
            //then these should removed.
            if (exportDefinitions.Where(E => E.ID == "0").FirstOrDefault() == null)
            {
                Log.Debug("SingleDeviceItemListManager::BuildSingleDeviceItemListXml: Export Item with Id zero been removed");
                // The template carries a default item for ID "0". It is dropped when the
                // configuration has no export item with that ID.
                responseData.ClearDefaultDtmItem();
            }

            foreach (ExportItemDefinition exportItemDefinition in exportDefinitions)
            {
                // ID "0" is skipped here because the template already holds its entry. Null
                // entries are skipped too.
                if (exportItemDefinition != null && exportItemDefinition.ID != "0")
                {
                    VariableDefinition variableDefinition = _Dtm.GetVariableDefinition(exportItemDefinition.Name);
                    // Export items with no matching variable definition are left out of the list
                    // without any log entry.
                    if (variableDefinition != null)
                    {
                        string variableName = exportItemDefinition.Name;   // Can't always use rawMeasureDefinition.Label because it might be the same for two different variables. But until it happens..
                        string variableType = Utility.GetFdtDataType(variableDefinition.DataType);

                        string pca = "specific";
                        string variableLabel = variableDefinition.Label;

                        // Always 1, whatever the variable's access.
                        int variableWrite = 1; // We don't support Write for this.  A minor FDT wrinkle where if it is one, we get a failure event.  A minor bothersome thing - and doesn't match our ICD.
                        // Exact, case-sensitive match. Only "Read" gives 0, so "read" or
                        // "ReadWrite" give 1.
                        int variableReadOnly = variableDefinition.Access == "Read" ? 0 : 1;
                        string variableSourceName = "DTMMaster";     // When we have two PAs running, we might have to make this one DTM..
                        string variableProcessItemReference = variableDefinition.Name;
                        string variableInteractionType = "diagnostic"; // This is more than a warning - it should be able to support ContainerNotification but not supported by FDT yet.

                        responseData.AddDtmItemInfo(exportItemDefinition.ID, variableName, variableType, pca, variableLabel,
                           variableWrite, variableReadOnly, variableSourceName, variableProcessItemReference, variableInteractionType);
                    }
                }
            }

            xml = responseData.Build();

            return xml;
        }
        /// <summary>
        /// The host gets no response when the XML is empty, when cancellation was requested during
        /// the build, or when the events object lacks the data-access interface.
        /// </summary>
        public override void Execute()
        {
            string itemListXml = BuildSingleDeviceItemListXml();
            if (string.IsNullOrEmpty(itemListXml))
            {
                Log.Error("SingleDeviceItemListManager::Execute: Failed to create Single Device Item List Xml");
                return;
            }
            if (this.CancellationToken != null && this.CancellationToken.IsCancellationRequested)
            {
                return;
            }

            if (_DtmEvents == null)
            {
                Log.Error("SingleDeviceItemListManager::Execute: _DtmEvents pointer is null");
                return;
            }

            // A failed cast drops the response without logging.
            IDtmSingleDeviceDataAccessEvents singleDeviceDataAccessEvents = _DtmEvents as IDtmSingleDeviceDataAccessEvents;
            if (singleDeviceDataAccessEvents != null)
            {
                singleDeviceDataAccessEvents.OnItemListResponse(_InvokeID, itemListXml);
            }
        }
    }
}
