using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Xml.XPath;
using System.Resources;
using System.Windows.Forms;
using SOLRELIO.DTMDevice;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;

// FDT .Net Interface
namespace SOLRELIO.DTM
{
    #region DownloadManager Class

    /// <summary>
    /// Download class handles the download operation
    /// </summary>
    public class DownloadManager : UploadDownloadManagerBase
    {
        #region Public Methods and Operators

        /// <summary>
        /// Gets the list of download items for Chronologically sorted in context of
        /// product/layout
        /// </summary>
        /// <returns>returns list of download item names.</returns>
        protected List<List<string>> GetDownloadItemsOrderMap()
        {
            var itemList = new List<List<string>>();
            // Returning an empty list here leads Start to report "No items to download".
            if (_Dtm == null || _Dtm.OnlineDevice == null || _Dtm.OnlineDevice.DataSource == null)
            {
                return itemList;
            }

            // The result from the data source is passed on as is. Only a missing DTM, device or
            // data source produces the empty list.
            itemList = _Dtm.OnlineDevice.DataSource.GetDownloadItemsInChronologicalOrder();

            return itemList;
        }


        /// <summary>
        /// Override this method if you do not download from thumbnail.
        /// Then this method may become obsolete.
        /// </summary>
        /// <returns>True if download is possible, otherwise false.</returns>
        protected virtual bool CanDownload()
        {
            // The default allows every download. CanDownload is called once per Start, after
            // Initialize succeeds.
            return true;
        }

        /// <summary>
        /// Starts the download process.
        /// </summary>
        /// <param name="cancelToken">Use a Cancellation token to cancel operations.</param>
        public virtual void Start(CancellationToken cancelToken)
        {
            // When Initialize fails, the manager is disposed without any finish notification to
            // the DTM.
            var result = Initialize(cancelToken);

            if (!result)
            {
                Log.Error("DownloadManager::Start: Failed to Initialize download operation. Download Failed");

                Dispose();

                return;
            }

            var canDownload = CanDownload();

            if (!canDownload)
            {
                Log.Error("DownloadManager::Start: canDownload is false, Download finished.");

                // A refused download is reported as finished with a false result before disposal.
                _Dtm.OnDownloadFinished(_InvokeId, false);

                Dispose();

                return;
            }

            var isDownloadCancelled = false;
            InitializeStatusBar();

            // This check comes after InitializeStatusBar, so the bar has to be closed here as
            // well.
            if (_Dtm == null || _Dtm.OnlineDevice == null)
            {
                Log.Error("UploadManager::Start:Failed to upload the data, Dtm or Device pointer is null");
                CloseStatusBar();
                if (_Dtm != null)
                {
                    _Dtm.OnDownloadFinished(_InvokeId, false);
                }
                return;
            }

            // Reset the all feature read event.
            if (_AllFeatureReadEvent != null)
            {
                // The event is reset so that a later wait only completes after a fresh
                // FeatureManager_OnAllFeaturesReadComplete call.
                _AllFeatureReadEvent.Reset();
            }

            if (isDownloadCancelled)
            {
                CloseStatusBar();
                return;
            }

            // Each inner list is one group of item names. Groups are downloaded in the order the
            // data source returns them.
            var downloadItemsOrderMap = this.GetDownloadItemsOrderMap();

            // Item count.
            _NoOfItems = downloadItemsOrderMap.Count;

            // Number of item downloaded.
            var itemsDownloaded = 0;
            short statusBarPercentage = 1;
            var isDownloadOperationFailed = false;
            Log.Debug(string.Format("DownloadManager::Start: Number of items to download = {0}", _NoOfItems));

            foreach (var downloadItems in downloadItemsOrderMap)
            {
                if (downloadItems == null)
                {
                    Log.Error("DownloadManager::Start: downloadItems Pointer is null, doesn't Contain any items to Download.");
                    continue;
                }

                // Cancellation is also checked only between groups. A group that has started
                // always finishes its read and write first.
                if (cancelToken.IsCancellationRequested)
                {
                    isDownloadCancelled = true;
                    Log.Debug("DownloadManager::Start: Download operation cancelled by the user.");
                    break;
                }

                // if the connection status is not CommunicationStatus.Connected then stop download operation.
                if (Dtm.ConnectionStatus != CommunicationStatus.Connected)
                {
                    isDownloadOperationFailed = true;
                    Log.Debug("DownloadManager::Start: Device disconnected. Download operation failed");
                    break;
                }

                if (downloadItems != null)
                {
                    // Display status bar
                    var statusBarText = new StringBuilder();
                    statusBarText.Append("Downloading ");
                    var readItemCollection = new ItemCollection();
                    // item is newly part of DTM call FeatureSetMatched() to check if we can include the item
                    var IncludeItem = true;
                    foreach (var downloadItemName in downloadItems)
                    {
                        if (string.IsNullOrEmpty(downloadItemName))
                        {
                            Log.Error("DownloadManager::Start: uploadItemName doesn't contain item to Upload, uploadItemName Pointer is NULL");
                            continue;
                        }

                        // Get the variable definition from the item name.
                        var downloadItemDef = _Dtm.GetVariableDefinition(downloadItemName);
                        if (downloadItemDef == null)
                        {
                            Log.Error("DownloadManager::Start: Failed to get VariableDefinition, downloadItemDef Pointer is NULL");
                            continue;
                        }

                        if (!string.IsNullOrEmpty(downloadItemDef.IncludeIf))
                        {
                            // A single item whose IncludeIf does not match the device feature set
                            // drops the whole group. Items already added to readItemCollection are
                            // discarded as well, since the read below is skipped.
                            IncludeItem = _Dtm.OnlineDevice.IsFeatureSetMatch(downloadItemDef.IncludeIf);
                            if (!IncludeItem) // break this foreach loop if the item is not part of the DD
                                break;
                        }                     

                        statusBarText.Append(GetLocalizedString(downloadItemDef.Label));

                        // Add item name to read item collection list.
                        readItemCollection.Add(new Item(downloadItemDef.Name));

                        // Percentage comes from groups finished before this one, so the first
                        // group shows 0 and the bar never reaches 100 inside the loop. With 4
                        // groups and 3 done, 3 / 4 = 0.75 and the bar shows 75. The float casts
                        // keep the division from truncating to 0.
                        var downloadPercentage = ((float)itemsDownloaded / (float)_NoOfItems);
                        statusBarPercentage = (short)(downloadPercentage * 100);

                        DisplayStatusBar(statusBarPercentage, statusBarText.ToString());

                        // Non parameter view items, display first item name in the Status Bar.
                        if (downloadItems.Count > 1)
                        {
                            // In a group with several items, the text is reset after each item, so
                            // the bar only ever shows one label at a time. A group with a single
                            // item keeps its label.
                            statusBarText.Replace(statusBarText.ToString(), "Downloading ");
                        }
                    }

                    // A group whose IncludeIf fails is counted as downloaded without being read or
                    // written. Because of this count, a run where every group is excluded still
                    // avoids the "No items to download" error at the end.
                    if (!IncludeItem)
                    {
                        itemsDownloaded++;
                        continue; // break if the item is not part of the DD
                    }

                    // Execute read operation from the file.
                    ItemValueResultCollection readItemValue;
                    DiagnosticInfoCollection readDiagnosticCollection;
                    var statusCode = _Dtm.Read(new OperationContext(), readItemCollection, out readItemValue,
                                               out readDiagnosticCollection);                
                    if (StatusCode.IsGood(statusCode))
                    {
                        var writeItemValue = new ItemValueCollection();
                        ItemResultCollection writeItemResult = null;

                        // Create item value then write the item value back to freestanding device.
                        foreach (var itemValue in readItemValue)
                        {
                            if (itemValue != null)
                            {
                                var itemValueCollection = new ItemValue
                                    {
                                        Name = itemValue.Name,
                                        Value = itemValue.Value
                                    };
                                writeItemValue.Add(itemValueCollection);
                            }
                        }

                        // The write goes out to the device with Priority 1. The values are
                        // the ones just read from the stored configuration, copied item by item.
                        var operationContext = new OperationContext { Priority = 1, OperationMode = OperationMode.Online };
                        statusCode = _Dtm.Write(operationContext, writeItemValue, out writeItemResult,
                                                out readDiagnosticCollection);

                        // A null status counts as a failure, just like an error status.
                        if (SOLRELIO.Common.StatusCode.IsError(statusCode) || statusCode == null)
                        {
                            isDownloadOperationFailed = true;
                            // When the DTM is being released, the loop stops at the first failed
                            // write. Finish is still reported as successful and the manager is
                            // disposed, so the summary after the loop never runs.
                            if (_Dtm.IsPrepareToReleaseCalled)
                            {
                                CloseStatusBar();
                                Log.Debug(string.Format("DownloadManager::Start: Download operation completed. Number of items downloaded = {0}", itemsDownloaded));
                                _Dtm.OnDownloadFinished(_InvokeId, true);
                                Dispose();
                                return;
                            }
                            else
                            {
                                // In every other case the failure is reported to the frame,
                                // listing each item that was written. The loop then carries on
                                // with the next group, and the final result is false.
                                var generalErrorMsg = new StringBuilder();
                                generalErrorMsg.AppendLine("Write Item Failed for the below Items.");
                                foreach (var item in writeItemValue)
                                {
                                    var downloadItemDef = _Dtm.GetVariableDefinition(item.Name);

                                    generalErrorMsg.AppendLine(GetLocalizedString(downloadItemDef.Label));
                                }
                                _Dtm.ReportErrorToFrame(generalErrorMsg.ToString());
                            }
                        }
                    }
                    else
                    {
                        // A failed read is logged and turns the final result to false, as nothing
                        // of the group was written.
                        isDownloadOperationFailed = true;
                        var errorMsg = new StringBuilder("Read Offline failed for the below Items.");
                        foreach (var item in readItemCollection)
                        {
                            var downloadItemDef = _Dtm.GetVariableDefinition(item.Name);
                            errorMsg.AppendLine(GetLocalizedString(downloadItemDef.Label));
                        }
                        Log.Error(string.Format("DownloadHandler::Start: {0}",
                                                 errorMsg.ToString()));                    
                    }
                    // Increment the download items count.
                    itemsDownloaded++;
                }
            }
            CloseStatusBar();

            // On cancellation, OnDownloadFinished is never raised. Only the status bar gets
            // closed.
            if (!isDownloadCancelled)
            {
                var resultStatus = true;
                // Zero processed groups covers an empty order map and a map made only of null
                // groups.
                if (itemsDownloaded <= 0)
                {
                    _Dtm.ReportErrorToFrame("No items to download, data exchange impossible!!!");
                    Log.Error(string.Format("DownloadHandler::Start: {0}", "No items to download, data exchange impossible!!!"));
                    resultStatus = false;
                }
                else if (isDownloadOperationFailed)
                {
                    Log.Error("DownloadHandler::Start: download operation failed");
                    resultStatus = false;
                }
                _Dtm.OnDownloadFinished(_InvokeId, resultStatus);
                resultStatus = false;
            }
        }

        /// <summary> Feature read complete method to reset all feature read event.</summary>
        public void FeatureManager_OnAllFeaturesReadComplete()
        {
            // Set all feature read event. If event is shot excute other operation.
            if (_AllFeatureReadEvent != null)
            {
                // Releases whatever is waiting for all features to be read.
                _AllFeatureReadEvent.Set();
            }
        }

        #endregion
        #region Protected Methods

        /// <summary>
        /// Gets the list of item names to download.
        /// </summary>
        /// <returns>returns list of item names.</returns>
        protected ItemCollection GetDownloadItemCollection()
        {
            // With no DTM or configuration, this returns an empty collection rather than null.
            return _Dtm != null && _Dtm.FDADeviceConfiguration != null
                       ? _Dtm.FDADeviceConfiguration.GetDownloadItemCollection()
                       : new ItemCollection();
        }

        #endregion
        #region IDisposable Members

        /// <summary>
        /// Perfroms the application-defined tasks associated with freeing, releasing, or resetting 
        /// unmanaged resources.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> [disposing].</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion
    }

    #endregion

} //end namespace SOLRELIO.DTM
