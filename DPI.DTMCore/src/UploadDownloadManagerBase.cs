using System;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;

using SOLRELIO.Data;
using SOLRELIO.Common;


using StatusCode = SOLRELIO.Common.StatusCode;
using SOLRELIO.Configuration;

namespace SOLRELIO.DTM
{
    /// <summary>
    /// This class provides information about all Feature box in the DTM
    /// </summary>
    public class UploadDownloadManagerBase : IDisposable
    {
        #region Protected Member Variables

        /// <summary>
        /// An instance of Dtm to which the feature box belongs to
        /// </summary>
        protected DeviceDTMBase _Dtm = null;

        /// <summary>
        /// As the features are read from the device, the corresponding frame DTMs
        /// need to be notified about it. This count represents the number of items
        /// the frame DTM has requested earlier to Read/Write/Upload/Download
        /// </summary>
        protected int _NoOfItems = 0;

        /// <summary>
        /// When cancelled this token indicates the request is cancelled
        /// </summary>
        protected CancellationToken _CancelToken;

        /// <summary>
        ///  This is to reduce the frequency of reading data from the device
        /// </summary>
        protected AutoResetEvent _AllFeatureReadEvent = null;

        #endregion Protected Member Variables


        #region Public Properties

        /// <summary>
        /// An Instance of DTM to which the feature box belongs to 
        /// </summary>
        public DeviceDTMBase Dtm
        {
            get{return _Dtm;}
            // Initialize only succeeds once this holds a non-null DTM. Every status bar and
            // localization helper below checks it again on each call, so clearing it later makes
            // them log and return.
            set{_Dtm = value;}
        }
        
        /// <summary>
        /// Represents the system tag, which uniquely identifies an instance of RCTDTM
        /// </summary>
        public string SystemTag { get { return _SystemTag; } set { _SystemTag = value; } }

        /// <summary>
        /// Represents the unique identifier of a request
        /// </summary>
        public string InvokeID { get { return _InvokeId; } set { _InvokeId = value; } }

        /// <summary>
        /// Represents the unique identifier of a request, received from the frame DTM
        /// </summary>
        protected string _InvokeId = string.Empty;

        /// <summary>
        /// Represents the system tag, which uniquely identifies an instance of RCTDTM
        /// </summary>
        protected string _SystemTag = string.Empty;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the UploadDownloadManagerBase class
        /// </summary>
		public UploadDownloadManagerBase()
        {
            // The event starts unsignalled so a later wait blocks until
            // FeatureManager_OnAllFeaturesReadComplete sets it; Dispose closes it and clears the
            // field.
            _AllFeatureReadEvent = new AutoResetEvent(false);
        }

        #endregion


        #region Public Methods 

        /// <summary>
        /// Initializes the Upload Download Operation the token is status to be cancelled
        /// </summary>
        /// <returns>true if initialized properly otherwise false</returns>
        public bool Initialize(CancellationToken cancelToken)
        {           
             // The token is stored before the null check, so even a failed initialization leaves
             // the caller's token in place.
             _CancelToken = cancelToken;
             
            //Check if underlying object is still valid 
            if (_Dtm == null)
            {
                // Start disposes the manager when this returns false, so a manager without a DTM
                // is not used again after this failure.
                Log.Error("UploadDownloadManagerBase::Initialize: _Dtm pointer is Null");
                return false;
            }            

            // A non-null DTM is the only condition tested; the token is stored but not checked for
            // cancellation here.
            return true;
        }
        
        /// <summary>
        /// Initializes status bar dialog
        /// </summary>
        protected void InitializeStatusBar()
        {                    
            // Each status bar helper logs and returns when no DTM is attached, so the progress
            // calls are never fatal to an upload.
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::InitializeStatusBar: Unable to dispay StatusBar. Dtm pointer is null.");
                return;
            }

            _Dtm.InitializeProgressBar();
        }

        /// <summary>
        /// Displays status bar
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="title"></param>        
        protected void DisplayStatusBar(short percentage, string title)
        {
            // The percentage is passed on unchanged with no clamping. Start computes it from
            // sections completed before the current one, so it ranges from 0 up to below 100.
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::DisplayStatusBar: Unable to dispay StatusBar. Dtm pointer is null.");
                return;
            }

            //Display status bar and the cancel button should be parked on
            _Dtm.DisplayProgressBar(percentage, title, true);
        }

        /// <summary>
        /// Closes status bar dialog
        /// </summary>
        protected void CloseStatusBar()
        {   
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::CloseStatusBar: Unable to close StatusBar. Dtm pointer is null.");
                return;
            }

            // Start calls this on each of its exits after InitializeStatusBar, including the
            // cancelled ones, so the dialog does not stay open.
            _Dtm.CloseProgressBar();
        }

        /// <summary>
        /// Gets the localized string based on the language selected
        /// </summary>
        /// <param name="itemLabel"></param>
        /// <returns></returns>
        protected string GetLocalizedString(string itemLabel)
        {
            // When no DTM is attached the label itself is returned, so the caller always gets a
            // non-null text if it passed one.
            string localizedString = itemLabel;
            if (_Dtm == null)
            {
                Log.Error("UploadDownloadManagerBase::GetLocalizedString: Unable to get the localized string. _Dtm pointer is null.");
                return localizedString;
            }

            // Whatever the DTM returns is passed back as is, and itemLabel is not used as a
            // fallback for a null or empty result.
            localizedString = _Dtm.GetLocalizedString(itemLabel);
            return localizedString;
        }
        #endregion Methods

        #region IDisposable Members
        
        /// <summary>
        /// Dispose the underlying resources of the object
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) releases the wait event, and SuppressFinalize follows because the
            // class declares no finalizer work of its own.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implements the Disposable pattern for the underlying object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing is released when disposing is false, so only an explicit Dispose call closes
            // the event and forces the collection.
            if (disposing)
            {
                // The field is set to null after Close so a second Dispose call, or a later Set or
                // Reset guarded by a null check, does nothing.
                if (_AllFeatureReadEvent != null)
                {
                    // After Close the handle can no longer be set or waited on. The null
                    // assignment below is what makes FeatureManager_OnAllFeaturesReadComplete skip
                    // it.
                    _AllFeatureReadEvent.Close();
                    _AllFeatureReadEvent = null;
                }

                // A full collection is forced and waited on during every explicit dispose, so
                // Dispose can block the calling thread.
                GC.Collect();
                try
                {
                    GC.WaitForFullGCComplete();
                }
                catch (NotImplementedException)
                {
                    // Mono lacks it; GC.Collect has finished the collection already.
                }
            } 
        }

        #endregion
    }
}
