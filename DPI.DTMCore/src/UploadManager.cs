using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.DTM;

using System.Reflection;

using StatusCode = SOLRELIO.Common.StatusCode;
using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
	/// <summary>
	/// Contains data and details about any changed items of a Feature
	/// </summary>
	public class UploadManager : UploadDownloadManagerBase
	{
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the UploadManager class
        /// </summary>
		public UploadManager()
        {
        }

		/// <summary>
        /// This method ties up all the elements to get the upload items collection and ordered by chronological
		/// </summary>
		/// <returns>Returns the List of Upload Items Order based on the sections.Item Order</returns>
        protected List<List<string>> GeUploadItemsOrderMap()
		{
			// An empty list is returned when any link in the DTM, device or data source chain is
			// null, so the caller sees zero sections instead of an exception.
			List<List<string>> uploadItemsMap = new List<List<string>>();

            if (_Dtm == null || _Dtm.OnlineDevice == null || _Dtm.OnlineDevice.DataSource == null)
			{
				return uploadItemsMap;
			}

            // Each inner list is one section of item names, and the outer order is the order
            // sections are read in.
            uploadItemsMap = _Dtm.OnlineDevice.DataSource.GetUploadItemsInChronologicalOrder();

			return uploadItemsMap;
		}
        #endregion


        #region Public Methods

        /// <summary>
        /// Starts the Upload Manager
        /// </summary>
        public virtual void Start(CancellationToken cancelToken)
        {
            // On a failed initialization the manager disposes itself, so this instance cannot be
            // started again.
            bool initialized = base.Initialize(cancelToken);
            // Dispose closes the wait event and forces a collection. No status bar has been opened
            // yet, and OnUploadFinished is not called on this path.
            if (!initialized)
            {
                Log.Error("UploadManager::Start: Failed to Initialize upload operation. Upload Failed");
                Dispose();
                return;
            }

			//Create DeviceData and ItemCollection for all the upload items
            List<List<string>> uploadItems = GeUploadItemsOrderMap();

            // Set the NoOfFeaturesToBeUploaded.
            _NoOfItems = uploadItems.Count;

            // Mark the flag for read over of all the items
            int noOfItemsUploaded = 0;

            // Intialize the status bar to 1 percent
            short statusBarPercentage = 1;

            // This flag represents the status of the upload
            bool isUploadFailed = false;

            // _NoOfItems counts sections, not item names, and null sections are included. For
            // example, 3 sections of which one is null give a denominator of 3, while at most 2
            // sections are counted as processed.
            Log.Debug(string.Format("UploadManager::Start: Number of items to upload = {0}", _NoOfItems));

            this.InitializeStatusBar();

            // This check comes after InitializeStatusBar, which already logs and returns on a null
            // DTM, so the dialog is closed here on both paths.
            if (_Dtm == null || _Dtm.OnlineDevice == null)
            {
                Log.Error("UploadManager::Start:Failed to upload the data, Dtm or Device pointer is null");
                CloseStatusBar();
                _Dtm.OnUploadFinished(_InvokeId, false);
                return;
            }

            //CR-44987
            if (_AllFeatureReadEvent != null) 
			{
				// Reset clears any signal left over from an earlier run, so a wait only sees
				// completion from this upload.
				_AllFeatureReadEvent.Reset();
			}


            // A cancel requested before the loop closes the dialog and returns without calling
            // OnUploadFinished.
            if (cancelToken.IsCancellationRequested)
            {
                //Close the status bar 
                CloseStatusBar();
                return;
            }

            // Null sections are skipped before the counter is incremented, so they never count
            // toward noOfItemsUploaded or the progress.
            foreach (List<string> uploadItemsPerSection in uploadItems)
            {
                if (uploadItemsPerSection == null)
                {
                    Log.Error("UploadManager::Start: uploadItems doesn't exist in the FDA Configuration");
                    continue;
                }

                // Cancellation is checked once per section, so a section whose read has started
                // still finishes.
                if (cancelToken.IsCancellationRequested)
                {
                    // Breaking here leaves isUploadFailed as it was; the cancel check after the
                    // loop then suppresses OnUploadFinished altogether.
                    break;
                }

                // A lost connection ends the loop and marks the upload failed, and the remaining
                // sections are skipped.
                if (Dtm.ConnectionStatus != CommunicationStatus.Connected)
                {
                    // isUploadFailed makes OnUploadFinished report false unless cancellation has
                    // been requested by the time the loop ends.
                    isUploadFailed = true;
                    break;
                }

                //CR 49402 : Changed code to Display the parameter names rather than the section names.
                StringBuilder progressTitle = new StringBuilder();
                progressTitle.Append("Uploading ");

                // Only names with a definition are added, so a section whose names are all unknown
                // still reaches Read with an empty collection.
                ItemCollection uploadItemCollection = new ItemCollection();
                foreach (string uploadItemName in uploadItemsPerSection)
                {
                    if (string.IsNullOrEmpty(uploadItemName))
                    {
                        Log.Error("UploadManager::Start: uploadItemName doesn't contain item to Upload, uploadItemName Pointer is NULL");
                        continue;
                    }

                    VariableDefinition uploadItemDef = _Dtm.GetVariableDefinition(uploadItemName);
                    if (uploadItemDef == null)
                    {
                        Log.Error("UploadManager::Start: Failed to get VariableDefinition, uploadItemDef Pointer is NULL");
                        continue;
                    }

                    progressTitle.Append(this.GetLocalizedString(uploadItemDef.Label));
                    // Items are requested under uploadItemDef.Name rather than the raw name from
                    // the order map, and the offline write uses the names returned by the read.
                    uploadItemCollection.Add(new Item(uploadItemDef.Name));

                    // The percentage uses sections completed before this one, for example 2 of 8
                    // sections gives 25, so it stays the same for every item in a section.
                    statusBarPercentage =
                        (short)(((float)noOfItemsUploaded / (float)_NoOfItems) * 100);

                    this.DisplayStatusBar(statusBarPercentage, progressTitle.ToString());

                    // In a section with several items the title is reset after each item so it
                    // shows one parameter name at a time; a single-item title keeps its name.
                    if (uploadItemsPerSection.Count > 1)
                    {
                        progressTitle.Replace(progressTitle.ToString(), "Uploading ");
                    }
                }

                ItemValueResultCollection itemValReadRes;
                DiagnosticInfoCollection diagInfo;
                // Values are read from the device in online mode and then written without a mode
                // set, which copies them into the offline dataset.
                OperationContext operationContext = new OperationContext()
                {
                    OperationMode = SOLRELIO.Common.OperationMode.Online,
                    Priority = (byte)1
                };

                StatusCode readStatusCode = _Dtm.Read(operationContext, uploadItemCollection, out itemValReadRes, out diagInfo);
                // Any status that IsGood rejects takes the failure branch, so warning-level
                // results are treated as failed reads here.
                if (StatusCode.IsGood(readStatusCode))
                {
                    ItemValueCollection itemValWrite = new ItemValueCollection();
                    foreach (ItemValueResult itemValRes in itemValReadRes)
                    {
                        // Null results are skipped, so only the values actually returned are
                        // written offline.
                        if (itemValRes == null)
                        {
                            continue;
                        }

                        ItemValue val = new ItemValue();
                        val.Name = itemValRes.Name;
                        val.Value = itemValRes.Value;

                        itemValWrite.Add(val);
                    }

                    ItemResultCollection itemResultCollection;
                    StatusCode offWriteStatus = _Dtm.Write(new OperationContext(), itemValWrite, out itemResultCollection, out diagInfo);
                    // An offline write error is logged only; it does not mark the upload failed or
                    // get reported to the frame.
                    if (StatusCode.IsError(offWriteStatus))
                    {
                        // Every entry of itemResultCollection is listed in the message, not only
                        // the entries that failed.
                        StringBuilder applyError = new StringBuilder("Write Offline failed for the below Item(s)." + Environment.NewLine);
                        foreach (var itemResult in itemResultCollection)
                        {
                            VariableDefinition item = _Dtm.GetVariableDefinition(itemResult.Name);
                            applyError.AppendLine(this.GetLocalizedString(item.Label));
                        }
                        Log.Error(string.Format("UploadManager::Start: {0}", applyError.ToString()));
                    }
                }
                else
                {
                    // A failed read is reported to the frame and marks the upload failed, but the
                    // loop still moves on to the next section.
                    StringBuilder uploadError = new StringBuilder("Read failed for the below Item(s)." + Environment.NewLine);
                    foreach (ItemValue itemVal in itemValReadRes)
                    {
                        VariableDefinition item = _Dtm.GetVariableDefinition(itemVal.Name);
                        uploadError.AppendLine(this.GetLocalizedString(item.Label));
                    }

                    // Each failed section sends its own message to the frame, so several failed
                    // sections produce several messages.
                    _Dtm.ReportErrorToFrame(uploadError.ToString());
                    isUploadFailed = true;
                }

                // The counter goes up for every section that was processed, whether its read
                // succeeded or not.
                noOfItemsUploaded++;
            }

            // The dialog is closed before the result is reported, on both the completed and the
            // cancelled paths.
            CloseStatusBar();

            //Tell the Frames DTM the status of upload
            if (!cancelToken.IsCancellationRequested)
            {
                // Outcome examples: 4 sections with one failed read report false; 4 sections all
                // read report true; a cancel at any point before this check reports nothing.
                bool uploadCompleted = true;

                // Zero processed sections, for example from an empty order map, counts as a
                // failure even when no read failed.
                if (noOfItemsUploaded <= 0)
                {
                    _Dtm.ReportErrorToFrame("No items to upload, data exchange impossible!!!");
                    uploadCompleted = false;
                }
                else if (isUploadFailed)
                {
                    uploadCompleted = false;
                }

                // Reached once per run on the non-cancelled path only. The early cancel return and
                // the cancel break never call OnUploadFinished.
                _Dtm.OnUploadFinished(_InvokeId, uploadCompleted);
            }
        }

        /// <summary>
        /// Handles the event fired when all items in the upload list has been read
        /// </summary>
        public void FeatureManager_OnAllFeaturesReadComplete()
        {
            // This variable is used to make the upload Thread wait until all item in the _ItemListToBeUploaded List has been read
            // This is to prevent multiple reads to the device while all items in the _ItemListToBeUploaded is being read.
            if (_AllFeatureReadEvent != null)
            {
                // Signals the upload thread waiting on this event that every item has been read,
                // so it does not read from the device again.
                _AllFeatureReadEvent.Set();
            }
        }

        /// <summary>
        /// Gets the Upload Item Collection for Diagnosis
        /// </summary>
        /// <returns></returns>
        protected ItemCollection GetUploadItemCollection()
        {
            if (_Dtm != null)
            {
                // When no DTM is attached an empty collection is returned instead of null.
                return _Dtm.GetUploadItemCollection();
            }

            return new ItemCollection();
        }

        /// <summary>
        /// Implements the Disposable pattern for the underlying object
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion Methods

    }
}
