#region NameSpaces
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SOLRELIO.Application;
using SOLRELIO.DTM.COM;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Util;
using C5;
#endregion NameSpaces

namespace SOLRELIO.DTM
{
    /// <summary>
    /// Base class for all device DTMs
    /// </summary>
    public abstract class GenericDeviceDTM : IGenericDeviceDTM, IDtm, IDtmInformation, UCOMIPersistStreamInit, UCOMIPersist, UCOMIPersistPropertyBag, IFdtEvents, IFdtCommunicationEvents, IDtmDocumentation, IDtmApplication, IDtmDiagnosis, IDtmActiveXInformation, IDtmParameter, IDtmOnlineParameter, IDtmOnlineDiagnosis, IDtmChannel, IDtmImportExport, IDeviceDtm
    {
        #region Instance-Fields
        /// <summary>
        /// Dictionary to hold the persist attributes.
        /// </summary>
        private Dictionary<string, string> _PersisAttributes;
        /// <summary>
        /// Path of the DTM assembly
        /// </summary>
        protected String _DTMPath = String.Empty;
        /// <summary>
        /// Base DTM object
        /// </summary>
        protected DeviceDTMBase _DtmBase;
        /// <summary>
        /// stores whether the container is fdt or network dtm
        /// </summary>
        private static bool _IsFDT;
        /// <summary>
        /// DTM navigation Data
        /// </summary>
        static NavigationData _NavigationData;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the pointer to device DTM base
        /// </summary>
        public DeviceDTMBase DtmBase
        {
            // May be null until a subclass's Initialize or protocol setup assigns it. Most members
            // below dereference it without a check.
            get { return _DtmBase; }
        }

        /// <summary>
        /// Gets/Sets NavigationData.
        /// </summary>
        public static NavigationData NavigationData
        {
            // Static, so one navigation snapshot is shared by every DTM instance in the process.
            get { return _NavigationData; }
            // Assigning here replaces the snapshot for every instance, and it is what
            // SerializeDTMInformation writes next. StartApplication overwrites it again from the
            // file.
            set { _NavigationData = value; }
        }
        #endregion

        #region Abstract Methods
        /// <summary>
        /// Initializes the DTM.
        /// </summary>
        protected abstract void Initialize();

        /// <summary>
        /// Notifies a DTM event to the user interface.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="eventParameter">Parameter of the event.</param>
        public abstract void NotifyDTMEventToUI(string eventName, string eventParameter);

        /// <summary>
        /// Launches the DTM application.
        /// </summary>
        /// <param name="invokeId">Invoke Id from the controller</param>
        /// <param name="functionCall">A function which describes a starting point in the user interface</param>
        /// <param name="windowTitle">Default title for DTM application window</param>
        /// <param name="dtm">DTM instance</param>
        /// <returns></returns>
        public abstract bool LaunchApplication(string invokeId, string functionCall, string windowTitle, IDtm dtm);

        /// <summary>
        /// Initializes the protocol specific device DTM base.
        /// </summary>
        /// <param name="protocolId">Protocol ID</param>
        public abstract void InitializeProtocolDeviceDTMBase(string protocolId);

        /// <summary>
        /// Initializes the protocol specific device DTM base while loading from a persisted stream.
        /// </summary>
        /// <param name="protocolId">Protocol ID</param>
        public abstract void InitializeProtocolDeviceDTMBaseFromStream(string protocolId);

        /// <summary>
        /// Exits the DTM application.
        /// </summary>
        /// <param name="invokeId">Invoke Id of the application session</param>
        /// <param name="dtm">DTM instance</param>
        /// <returns></returns>
        public abstract bool ExitApplication(string invokeId, IDtm dtm);
        #endregion

        #region Template Methods
        /// <summary>
        /// Constructor of GenericDeviceDTM
        /// </summary>
        public GenericDeviceDTM()
        {
            
        }

        /// <summary>
        /// Initializes the DTM - From IDTM interface
        /// </summary>
        /// <param name="systemTag"></param>
        /// <param name="container"></param>
        /// <returns></returns>
        public virtual bool Environment(string systemTag, IFdtContainer container)
        {
            // _DtmBase must be assigned before the frame calls Environment, because nothing in
            // this method creates it.
            return _DtmBase.IDtm_Environment(systemTag, container);
        }

        /// <summary>
        /// Prepares the DTM to be released - From IDTM interface
        /// </summary>
        /// <returns></returns>
        public virtual bool PrepareToRelease()
        {
            return _DtmBase.IDtm_PrepareToRelease();
        }

        /// <summary>
        /// Intializes the device with default values - From IDTM interface
        /// </summary>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        public virtual bool InitNew(string deviceType)
        {
            // The protocol base must be built before IDtm_InitNew runs, because that call goes to
            // whichever _DtmBase the protocol setup installed. An empty protocol id leaves the
            // existing base in place.
            string protocolId = GetProtocolID(deviceType);
            if (!string.IsNullOrEmpty(protocolId))
            {
                    InitializeProtocolDeviceDTMBase(protocolId);
            }
            // If protocol setup did not run, this call goes to the base that was already present.
            return _DtmBase.IDtm_InitNew(deviceType);
        }

        /// <summary>
        /// Invokes the DTM Configs - From IDTM interface
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns></returns>
        public virtual bool Config(string userInfo)
        {
            return _DtmBase.IDtm_Config(userInfo);
        }

        /// <summary>
        /// Sets the DTM Communication - From IDTM interface
        /// </summary>
        /// <param name="communication"></param>
        /// <returns></returns>
        public virtual bool SetCommunication(IFdtCommunication communication)
        {
            return _DtmBase.IDtm_SetCommunication(communication);
        }

        /// <summary>
        /// Prepares the DTM for releasing communication - From IDTM interface
        /// </summary>
        /// <returns></returns>
        public virtual bool PrepareToReleaseCommunication()
        {
            // The order matters here. The registry entry and the shared session file are cleared
            // while CommunicationReference still holds its value, and only then is the core asked
            // to release communication.
            ObjectRegistry.GetInstance().RemoveComponentInstance(_DtmBase.CommunicationReference, typeof(DeviceDTMBase));
            // This works on the in-memory snapshot from the last DeserializeNetworkData. The file
            // is not reloaded first, so the next call writes this process's copy over whatever
            // other processes stored since then.
            UpdateDeviceDTMInformation();
            // Writes the shared session file, so other users see that this session is no longer
            // open.
            SerializeDTMInformation();

            // This returns the core's result. The registry removal and file rewrite above have
            // already happened even if the core returns false.
            return _DtmBase.IDtm_PrepareToReleaseCommunication();
        }

        /// <summary>
        /// Releases the DTM communication - From IDTM interface
        /// </summary>
        /// <returns></returns>
        public virtual bool ReleaseCommunication()
        {
            return _DtmBase.IDtm_ReleaseCommunication();
        }

        /// <summary>
        /// Prepares the DTM to delete - From IDTM interface
        /// </summary>
        /// <returns></returns>
        public virtual bool PrepareToDelete()
        {
            return _DtmBase.IDtm_PrepareToDelete();
        }

        /// <summary>
        /// Set Languadge for the DTM UI - From IDTM interface
        /// </summary>
        /// <param name="languageId"></param>
        /// <returns></returns>
        public virtual bool SetLanguage(int languageId)
        {
            // OnLanguageChanged is raised only when the core reports a change, and it receives the
            // core's LanguageID, not the requested languageId.
            bool IsLanguageChanged = _DtmBase.IDtm_SetLanguage(languageId);
            if (IsLanguageChanged)
                OnLanguageChanged(_DtmBase.LanguageID);
            
            return IsLanguageChanged;
        }
        #endregion

        #region IDTM Interface Funtions

        /// <summary>
        /// Gets the available functions - From IDTM interface
        /// </summary>
        /// <param name="operationPhaseXML"></param>
        /// <returns></returns>
        public virtual string GetFunctions(string operationPhaseXML)
        {
            return _DtmBase.IDtm_GetFunctions(operationPhaseXML);
        }

        /// <summary>
        /// Invokes the request for the given function - From IDTM interface
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="functionXML"></param>
        /// <returns></returns>
        public virtual bool InvokeFunctionRequest(string invokeId, string functionXML)
        {
            return _DtmBase.IDtm_InvokeFunctionRequest(invokeId, functionXML);
        }

        /// <summary>
        /// Sets private dialog display as enable or disable for the DTM - From IDTM interface
        /// </summary>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public virtual bool PrivateDialogEnabled(bool enabled)
        {
            return _DtmBase.IDtm_PrivateDialogEnabled(enabled);
        }
        #endregion

        #region IDTMInformation Interface Functions

        /// <summary>
        /// Gets the DTM and device information - From IDTMInformation interface
        /// </summary>
        /// <returns></returns>
        public virtual string GetInformation()
        {
            return _DtmBase.IDtmInformation_GetInformation();
        }

        #endregion

        #region UCOMIPersistPropertyBag Interface Functions

        /// <summary>
        ///  Initializes the DTM - From UCOMIPersistPropertyBag interface
        /// </summary>
        void UCOMIPersistPropertyBag.InitNew()
        {
            // Initialize runs first so a subclass can create _DtmBase before InitNew is called on
            // it. The stream-init InitNew follows the same order, and the two must stay in step.
            Initialize();
            _DtmBase.InitNew();
        }

        /// <summary>
        /// Loads the DTM from the given persist data - From UCOMIPersistPropertyBag interface
        /// </summary>
        /// <param name="pPropBag"></param>
        /// <param name="pErrorLog"></param>
        void UCOMIPersistPropertyBag.Load(UCOMIPropertyBag pPropBag, UCOMIErrorLog pErrorLog)
        {
            // The protocol id is read from the same bag before the core loads it, so the matching
            // protocol base exists when IDtm_UCOMIPersistPropertyBag_Load runs.
            string protocolId = GetProtocolIdFromStream(pPropBag, pErrorLog);
            if (!string.IsNullOrEmpty(protocolId))
            {
                InitializeProtocolDeviceDTMBaseFromStream(protocolId);
            }
            _DtmBase.IDtm_UCOMIPersistPropertyBag_Load(pPropBag, pErrorLog);
        }

        /// <summary>
        /// Save the DTM to the given Persist data - From UCOMIPersistPropertyBag interface
        /// </summary>
        /// <param name="pPropBag"></param>
        /// <param name="fClearDirty"></param>
        /// <param name="fSaveAllProperties"></param>
        void UCOMIPersistPropertyBag.Save(UCOMIPropertyBag pPropBag, bool fClearDirty, bool fSaveAllProperties)
        {
            Log.EnterBlockMessage("GenericDeviceDTM::UCOMIPersistPropertyBag.Save");
            _DtmBase.IDtm_UCOMIPersistPropertyBag_Save(pPropBag, fClearDirty, fSaveAllProperties);
        }

        /// <summary>
        /// Gets the ClassId of the DTM - From UCOMIPersistPropertyBag interface
        /// </summary>
        /// <param name="pClassID"></param>
        void UCOMIPersistPropertyBag.GetClassID(out Guid pClassID)
        {
            Log.EnterBlockMessage("GenericDeviceDTM::UCOMIPersistPropertyBag.GetClassID");
            _DtmBase.IDtm_UCOMIPersistPropertyBag_GetClassID(out pClassID);
        }
        #endregion

        #region UCOMIPersist Interface Functions

        /// <summary>
        /// Gets the ClassId of the DTM - From UCOMIPersist interface
        /// </summary>
        /// <param name="pClassID"></param>
        void UCOMIPersist.GetClassID(out Guid pClassID)
        {
            Log.EnterBlockMessage("GenericDeviceDTM::UCOMIPersist.GetClassID");
            // UCOMIPersist reuses the property bag variant of the core call.
            // UCOMIPersistStreamInit.GetClassID uses its own variant.
            _DtmBase.IDtm_UCOMIPersistPropertyBag_GetClassID(out pClassID);
        }
        #endregion

        #region UCOMIPersistStreamInit Interface Functions
        /// <summary>
        /// Gets the ClassId of the DTM - From UCOMIPersistStreamInit interface
        /// </summary>
        /// <param name="pClassID"></param>
        void UCOMIPersistStreamInit.GetClassID(out Guid pClassID)
        {
            _DtmBase.IDtm_UCOMIPersistStreamInit_GetClassID(out pClassID);
        }

        /// <summary>
        /// Gets the maximum size of DTM persistant information stream - From UCOMIPersistStreamInit interface
        /// </summary>
        /// <param name="pcbSize"></param>
        void UCOMIPersistStreamInit.GetSizeMax(out long pcbSize)
        {
            _DtmBase.IDtm_UCOMIPersistStreamInit_GetSizeMax(out pcbSize);
        }

        /// <summary>
        /// Initialize the DTM - From UCOMIPersistStreamInit interface
        /// </summary>
        void UCOMIPersistStreamInit.InitNew()
        {
            Initialize();
            _DtmBase.InitNew();
        }

        /// <summary>
        /// Indicated wether the device is dirty - From UCOMIPersistStreamInit interface
        /// </summary>
        /// <returns></returns>
        int UCOMIPersistStreamInit.IsDirty()
        {
            return _DtmBase.IDtm_UCOMIPersistStreamInit_IsDirty();
        }

        /// <summary>
        /// Loads the persistant information to the DTM - From UCOMIPersistStreamInit interface
        /// </summary>
        /// <param name="pStream"></param>
        void UCOMIPersistStreamInit.Load(UCOMIStream pStream)
        {
            // The stream is read here to find the protocol id and persist attributes, before the
            // core reads the same stream.
            string protocolId = GetProtocolIdFromStream(pStream);
            if (!string.IsNullOrEmpty(protocolId))
            {
                InitializeProtocolDeviceDTMBaseFromStream(protocolId);
            }
            // Hands over the attributes captured by GetProtocolIdFromStream, which must run first.
            // Values left over from an earlier load can carry into this one, because that method
            // assigns the field on every call.
            _DtmBase.PersistAttributes = _PersisAttributes;
            // PersistAttributes is assigned even when protocolId is empty, so an existing base
            // still receives the attributes read from this stream.
            _DtmBase.IDtm_UCOMIPersistStreamInit_Load(pStream);
        }

        /// <summary>
        /// Reads the persisted DtmInfo entry from the stream to get the bus category id. As a side
        /// effect, it captures the stream's persist attributes in _PersisAttributes. Returns an
        /// empty string when the entry cannot be read or lists no protocols.
        /// </summary>
        private string GetProtocolIdFromStream(UCOMIStream pStream)
        {
            // An empty id tells Load to keep the current base instead of building a
            // protocol-specific one.
            string protocolId = string.Empty;
            object obj = null;
            ReadPersistManager rPersist;
            rPersist = new ReadPersistManager(pStream);
            // A constructor never returns null, so this check is always true.
            if (rPersist != null)
            {
               // This assignment is unconditional, so the field becomes null when the stream
               // carries no attributes, and that null is what Load hands to the core. It also
               // happens before the DtmInfo read, so the attributes are kept even when that read
               // fails and an empty id is returned.
               _PersisAttributes =  rPersist.PersistAttributes;
                // The stored value is expected to be DtmInfo XML in string form. A non-string
                // value turns into null through the 'as' cast, and Deserialize is then given null.
                if (!rPersist.Read("DtmInfo", ref obj))
                {
                    Log.Error("DeviceDTMBase::GetProtocolIdFromStream: Reading DtmInfo from Stream Persist Failed");
                    return protocolId;
                }
                DtmInfo dtmInfoObj = Serializer<DtmInfo>.Deserialize(obj as string);
                // A DtmInfo with an empty protocol list also yields the empty id.
                if (dtmInfoObj != null && dtmInfoObj.SupportedProtocols != null && dtmInfoObj.SupportedProtocols.Count > 0)
                {
                    // Every non-null entry overwrites protocolId, so the last supported protocol
                    // in the list wins. For example, with [A, null, B] the result is B.
                    dtmInfoObj.SupportedProtocols.ForEach(B =>
                    {
                        if (B != null)
                        {
                            protocolId = B.BusCategoryID;
                        }
                    });

                }
            }
            return protocolId;
        }
        #endregion

        #region UCOMIPersistPropertyBag Interface Functions
        /// <summary>
        /// This is the property bag counterpart of the stream overload. It reads the same DtmInfo
        /// entry and returns the bus category id of the last non-null supported protocol, or an
        /// empty string.
        /// </summary>
        private string GetProtocolIdFromStream(UCOMIPropertyBag pPropBag, UCOMIErrorLog pErrorLog)
        {
            string protocolId = string.Empty;
            object obj = null;
            ReadPersistManager rPersist;
            rPersist = new ReadPersistManager(pPropBag, pErrorLog);
            if (rPersist != null)
            {
                // Unlike the stream overload, this one keeps the previous attributes when the bag
                // yields none. Note that Load(UCOMIPropertyBag) never passes _PersisAttributes to
                // the core.
                if (rPersist.PersistAttributes != null)
                {
                    _PersisAttributes = rPersist.PersistAttributes;
                }
                if (!rPersist.Read("DtmInfo", ref obj))
                {
                    Log.Error("DeviceDTMBase::GetProtocolIdFromStream: Reading DtmInfo from Stream Persist Failed");
                    return protocolId;
                }
                DtmInfo dtmInfoObj = Serializer<DtmInfo>.Deserialize(obj as string);
                if (dtmInfoObj != null && dtmInfoObj.SupportedProtocols != null && dtmInfoObj.SupportedProtocols.Count > 0)
                {
                    // Last non-null protocol wins, the same as in the stream overload.
                    dtmInfoObj.SupportedProtocols.ForEach(B =>
                    {
                        if (B != null)
                        {
                            protocolId = B.BusCategoryID;
                        }
                    });

                }
            }
            return protocolId;
        }

        /// <summary>
        /// Saves the DTM persistant information - From UCOMIPersistStreamInit interface
        /// </summary>
        /// <param name="pStream"></param>
        /// <param name="fClearDirty"></param>
        void UCOMIPersistStreamInit.Save(UCOMIStream pStream, bool fClearDirty)
        {
            _DtmBase.IDtm_UCOMIPersistStreamInit_Save(pStream, fClearDirty);
        }
        #endregion

        #region DTM Export / Import

        /// <summary>
        /// Export the xml configuration of the DTM.
        /// </summary>
        /// <param name="stream">Stream to log Exported Xml.</param>
        /// <returns></returns>
        public virtual bool Export(UCOMIStream stream)
        {
            bool IsExported = false;
            // Export and Import return false when no base is assigned. Most other members here
            // throw a NullReferenceException in that case.
            if (_DtmBase != null)
            {
                IsExported = _DtmBase.HandleExport(stream);
            }
            return IsExported;
        }

        /// <summary>
        /// Imports xml configuration into the DTM.
        /// </summary>
        /// <param name="stream">Stream containing the Xml configuration</param>
        /// <returns></returns>
        public virtual bool Import(UCOMIStream stream)
        {
            bool IsImported = false;
            if (_DtmBase != null)
            {
                IsImported = _DtmBase.HandleImport(stream);
            }
            return IsImported;
        }

        #endregion

        #region IDtmApplication Implementation

        /// <summary>
        /// Causes this DTM to exit (or to return to) the application.
        /// </summary>
        /// <param name="invokeId">Unique, identifier for the application session. The controller chooses this identifier
        /// and the DTM This function causes the DTM to shut down the application during which it was created In
        /// response to the Launch Application function invocation.</param>
        /// <returns>True means return to application - false means return to design.</returns>
        bool IDtmApplication.ExitApplication(string invokeId)
        {
            Log.EnterBlockMessage(string.Concat(" IDtmApplication.ExitApplication. invokeId : ", invokeId));
            // Passes this instance as the dtm argument, so the subclass receives the same object
            // the frame called.
            return ExitApplication(invokeId, this);
        }

        /// <summary>
        /// Starts the DTM application
        /// </summary>
        /// <param name="invokeId">Invoke Id from the controller</param>
        /// <param name="functionCall">A function which describes a starting point in the user interface</param>
        /// <param name="windowTitle">Default title for DTM application window</param>
        /// <returns>A Boolean value indicating success or failiure in launching the application.</returns>
        bool IDtmApplication.StartApplication(string invokeId, string functionCall, string windowTitle)
        {
            Log.EnterBlockMessage(string.Concat(" IDtmApplication.StartApplication. invokeId : ",invokeId, " functionCall : ", functionCall, "windowsTitle : ", windowTitle));
            // Records the Windows login name, so the session check below can compare it with the
            // user who launched the running session.
            _DtmBase.ClientUserName = System.Environment.UserName.ToString();


            // Reloads the shared session file from disk on every start, so sessions opened by
            // other users or processes are seen.
            DeserializeNetworkData();
            // A blocked start still returns true to the frame, so the container sees success but
            // no application is launched and ApplicationInvokeId is not set.
            if (HandleFDTTerminalService())
            {
                return true;
            }

            // This is set before LaunchApplication, so the id is already in place while the
            // application starts. It is not cleared if LaunchApplication returns false.
            _DtmBase.ApplicationInvokeId = invokeId;
            return LaunchApplication(invokeId, functionCall, windowTitle, this);
        }

        /// <summary>
        /// Handles the FDTTerminalService
        /// </summary>
        /// <returns></returns>
        private bool HandleFDTTerminalService()
        {
            // True means the start is blocked, and StartApplication returns without launching.
            bool showPrompt = false;

            // The check applies only when more than one communication DTM is listed and at least
            // one device in the file is marked as launched.
            if (_NavigationData != null && _NavigationData.ComDTMCollection != null &&
                _NavigationData.ComDTMCollection.Count > 1 && CheckIsLaunched())
            {
                // This is computed once for the whole snapshot, not per communication DTM. Every
                // matching entry below is compared against the same user name.
                string launchedUserName = GetLaunchedUserName();
                // This comes from this DTM's own DtmInfo. When it lists no supported protocols the
                // result is an empty string, and then only communication DTMs whose ProtocolID is
                // also an empty string can match.
                string launchedProtocolId = GetBusCategoryID();
                foreach (var comDtm in _NavigationData.ComDTMCollection)
                {
                // Observers (Terminal mode) are skipped. Only communication DTMs on the same bus
                // category as this DTM are checked.
                if (comDtm != null && comDtm.DeviceDTMCollection != null && comDtm.UserLevel != FDTTerminalServerMode.Terminal && comDtm.ProtocolID == launchedProtocolId)
                    {
                        // The name match uses ordinal, case-sensitive string equality. DtmInfo
                        // must be set at this point, because this lookup does not check it the way
                        // GetBusCategoryID does.
                        var isFind =
                            comDtm.DeviceDTMCollection.Where(D => D.InfoName == _DtmBase.DtmInfo.Name).FirstOrDefault();
                        // The dialog fires when this device's entry exists but is not launched,
                        // and the launching user is a different user. If the same device name is
                        // listed more than once, only the first entry is checked.
                        if (isFind != null && !isFind.IsLaunched && launchedUserName != _DtmBase.ClientUserName)
                        {
                            // The return value is ignored and only an OK button is offered, so the
                            // user's reply never changes the outcome. The start is blocked either
                            // way.
                            ShowUserDialog(MessageType.messageInformation.ToString(), "LorsaVan",
                                "LorsaVan is already running with different user other than observer. Please login as observer.",
                                MessageButtons.buttonsOk.ToString(),
                                MessageDefault.buttonOk.ToString());
                            // The dialog can be shown more than once if several communication DTMs
                            // match.
                            showPrompt = true;
                        }
                    }
                }
            }
            return showPrompt;
        }

        private bool CheckIsLaunched()
        {
            // One launched device anywhere in the snapshot is enough, whichever user or bus
            // category it belongs to.
            bool result = false;
            // Scans every device in the navigation data. The caller has already confirmed that
            // ComDTMCollection is non-null.
            _NavigationData.ComDTMCollection.ForEach(C =>
            {
                if (C != null && C.DeviceDTMCollection != null)
                {
                    C.DeviceDTMCollection.ForEach(D =>
                    {
                        if (D.IsLaunched)
                        {
                            result = true;
                        }
                    });
                }
            });

            return result;
        }

        private string GetLaunchedUserName()
        {
            string userName = string.Empty;
            _NavigationData.ComDTMCollection.ForEach(C =>
            {
                if (C != null && C.DeviceDTMCollection != null)
                {
                    C.DeviceDTMCollection.ForEach(D =>
                    {
                        // If several devices are launched, the user of the last one found wins.
                        if (D.IsLaunched)
                        {
                            // The name comes from the communication DTM that holds the launched
                            // device, not from the device entry itself.
                            userName = C.UserName;
                        }
                    });
                }
            });
            return userName;
        }

        private string GetBusCategoryID()
        {
            string protocolId = string.Empty;
            // Any missing link in the chain gives an empty id rather than an exception.
            if (_DtmBase != null && _DtmBase.DtmInfo != null && _DtmBase.DtmInfo.SupportedProtocols != null)
            {
                // Same rule as loading: the last non-null supported protocol gives the id.
                _DtmBase.DtmInfo.SupportedProtocols.ForEach(B =>
                {
                    if (B != null)
                    {
                        protocolId = B.BusCategoryID;
                    }
                });
              
            }
            return protocolId;
        }
        #endregion


        #region DPIDTMApplication

        /// <summary>
        /// ExpireCache() instructs the DTM Framework to expire all the cached parameters.
        /// </summary>
        /// <returns></returns>
        public bool ExpireCache()
        {
            // Returns false with a log entry rather than throwing when no base is assigned.
            if (_DtmBase == null)
            {
                Log.Error("GenericDeviceDTM::ExpireAllCachedParameters: Failed to expire all cached parameters. Dtm pointer is null");
                return false;
            }
            return _DtmBase.ExpireCache();
        }

        /// <summary>
        /// Instructs the DTM Framework to expire the cached parameters.
        /// </summary>
        /// <param name="parameters">XML string consisting of parameters to be expired. Parameter names in XML are based on FDT15 specification.
        /// XML also supports repetition of parameters for different Hierarchies.</param>
        /// <returns></returns>
        public bool ExpireCacheParameters(string parameters)
        {
            if (_DtmBase == null)
            {
                Log.Error("GenericDeviceDTM::ExpireCachedParameters: Failed to expire all cached parameters. Dtm pointer is null");
                return false;
            }
            return _DtmBase.ExpireCacheParameters(parameters);
        }

        /// <summary>
        /// Reads the device parameter items
        /// </summary>
        /// <param name="context">Input parameter containing the properties of the operation</param>
        /// <param name="itemsToRead">Input parameter containing the serialized string of multiple items to read</param>
        /// <param name="result">Output parameter containing the serialized result object of the operation</param>
        /// <param name="diagInfo">Output parameter containing the serialized diagnostic object of the operation</param>
        /// <returns></returns>
        public int Read(string context, string itemsToRead, out string result, out string diagInfo)
        {
            StatusCode sc = StatusCode.Bad;
            // Out parameters must be assigned before any return, so the early Bad returns below
            // hand back empty strings.
            result = diagInfo = string.Empty;

            // Both inputs are deserialized before the core is called. If either fails, the call
            // returns Bad with empty result and diagInfo strings.
            ItemCollection readItems = Serializer<ItemCollection>.Deserialize(itemsToRead);
            // itemsToRead is checked before context, so when both are invalid only the itemsToRead
            // failure is logged.
            if (readItems == null)
            {
                Log.Error("GenericDeviceDTM::ReadAsync: Failed to Deserialize itemsToRead Data,Returning Bad StatusCode");
                return (int)sc.Code;
            }
            
            OperationContext opCxt = Serializer<OperationContext>.Deserialize(context);
            if (opCxt == null)
            {
                Log.Error("GenericDeviceDTM::ReadAsync: Failed to Deserialize context Data, returning Bad StatusCode");
                return (int)sc.Code;
            }
            ItemValueResultCollection readResults = null;
            DiagnosticInfoCollection diag = null;

            // There is no null check on _DtmBase here, unlike ExpireCache, so a missing base
            // throws instead of returning Bad.
            sc = _DtmBase.Read(opCxt, readItems, out readResults, out diag);            

            // Results are serialized even when the status code is not good. Whatever the core set,
            // possibly null, goes into the output strings.
            result = Serializer<ItemValueResultCollection>.Serialize(readResults);
            diagInfo = Serializer<DiagnosticInfoCollection>.Serialize(diag);

            return (int)sc.Code;           
        }

        /// <summary>
        /// Writes the device parameters
        /// </summary>
        /// <param name="context">Input parameter containing the properties of the operation</param>
        /// <param name="itemsToWrite">Input parameter containing the serialized string of multiple items to write along with item values</param>
        /// <param name="results">Output parameter containing the serialized result object of the operation</param>
        /// <param name="diagInfo">Output parameter containing the serialized diagnostic object of the operation</param>
        /// <returns></returns>
        public int Write(string context, string itemsToWrite, out string results, out string diagInfo)
        {
            StatusCode sc = StatusCode.Bad;
            results = diagInfo = string.Empty;

            // Same contract as Read: if deserialization fails, the call returns Bad before
            // anything reaches the device.
            ItemValueCollection writeItems = Serializer<ItemValueCollection>.Deserialize(itemsToWrite);
            if (writeItems == null)
            {
                Log.Error("GenericDeviceDTM::WriteAsync: Failed to Deserialize itemsToWrite Data,Returning Bad StatusCode");
                return (int)sc.Code;
            }

            OperationContext opCxt = Serializer<OperationContext>.Deserialize(context);
            if (opCxt == null)
            {
                Log.Error("GenericDeviceDTM::WriteAsync: Failed to Deserialize context Data,Returning Bad StatusCode");
                return (int)sc.Code;
            }
            ItemResultCollection writeResults = null;
            DiagnosticInfoCollection diag = null;

            sc = _DtmBase.Write(opCxt, writeItems, out writeResults, out diag);
            // As in Read, the results are serialized even when the status code is not good.
            results = Serializer<ItemResultCollection>.Serialize(writeResults);
            diagInfo = Serializer<DiagnosticInfoCollection>.Serialize(diag);

            return (int)sc.Code;
        }
        #endregion

        #region IFDTEvent Interface Implementation

        /// <summary>
        /// Receives the Notification that a child parameter has changed in one of the connected devices.
        /// </summary>
        /// <param name="systemTag">Identifier for the device node.</param>
        public virtual void OnChildParameterChanged(string systemTag)
        {
            _DtmBase.IFdtEvents_OnChildParameterChanged(systemTag);
        }

        /// <summary>
        /// Notifies to lock the data set belonging to a specific DTM.
        /// </summary>
        /// <param name="systemTag">Identifies the device node to be locked.</param>
        /// <param name="userName">The name of the user who has acquired a lock on a data set belonging to a specific device.</param>
        public virtual void OnLockDataSet(string systemTag, string userName)
        {
            _DtmBase.IFdtEvents_OnLockDataSet(systemTag, userName);
        }

        /// <summary>
        /// Notifies a device DTM that a parameter has been changed.
        /// </summary>
        /// <param name="systemTag">The unique tag identifying the device.</param>
        /// <param name="parameter">XML - The changed parameter.</param>
        public virtual void OnParameterChanged(string systemTag, string parameter)
        {
            _DtmBase.IFdtEvents_OnParameterChanged(systemTag, parameter);
        }

        /// <summary>
        /// Notifies to unclock the data set bleonging to a specific DTM.
        /// </summary>
        /// <param name="systemTag">Unique identifier for the device node.</param>
        /// <param name="userName">The name of the user lock.</param>
        /// <returns>Indication of success.</returns>
        public virtual bool OnUnlockDataSet(string systemTag, string userName)
        {
            return _DtmBase.IFdtEvents_OnUnlockDataSet(systemTag, userName);
        }
        #endregion

        #region IFdtCommunicationEvents Interface Implementation

        /// <summary>
        /// Notification that a communication-DTM was terminated unexpectedly.
        /// </summary>
        /// <param name="communicationReference"></param>
        public virtual void OnAbort(string communicationReference)
        {
            // Same cleanup as PrepareToReleaseCommunication, but it uses the reference supplied by
            // the frame to remove the registry entry. Note that UpdateDeviceDTMInformation still
            // matches on _DtmBase.CommunicationReference.
            ObjectRegistry.GetInstance().RemoveComponentInstance(communicationReference, typeof(DeviceDTMBase));
            UpdateDeviceDTMInformation();
            SerializeDTMInformation();
            // The core is notified last, after the shared session file has been rewritten without
            // this DTM's entry.
            _DtmBase.IFdtCommunicationEvents_OnAbort(communicationReference);
        }

        /// <summary>
        /// Returns the response to the pending Asynchronous Connect Request 
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="response"></param>
        public virtual void OnConnectResponse(string invokeId, string response)
        {
            _DtmBase.IFdtCommunicationEvents_OnConnectResponse(invokeId, response);
        }

        /// <summary>
        /// Returns the response to the pending Disconnect Request.
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="response"></param>
        public virtual void OnDisconnectResponse(string invokeId, string response)
        {
            _DtmBase.IFdtCommunicationEvents_OnDisconnectResponse(invokeId, response);
        }
        #endregion

        #region Navigation information

        /// <summary>
        /// Updates the DeviceDTM information to the collection.
        /// </summary>
        private void UpdateDeviceDTMInformation()
        {
            // With no snapshot loaded there is nothing to remove. The SerializeDTMInformation call
            // that follows also does nothing when the snapshot is null.
            if (_NavigationData == null || _NavigationData.ComDTMCollection == null)
            {
                return;
            }
            // Emptied communication DTMs are collected first and removed after the loop, because
            // removing them while the foreach runs would invalidate the enumerator.
            List<ComDTM> removeList = new List<ComDTM>();
            // Device entries are matched on CommunicationReference with string equality. If the
            // current reference is null, entries whose reference is also null are the ones
            // removed.
            foreach (var comDTM in _NavigationData.ComDTMCollection)
            {
                // Only the first device entry with this communication reference is removed from
                // each communication DTM.
                var dtmItemFound = comDTM.DeviceDTMCollection == null ? null : comDTM.DeviceDTMCollection.Find(D => D.CommunicationReference == _DtmBase.CommunicationReference);
                if (dtmItemFound != null)
                {
                    comDTM.DeviceDTMCollection.Remove(dtmItemFound);
                }
                // Any communication DTM with no devices left is dropped, even one that was already
                // empty before this call.
                if (comDTM.DeviceDTMCollection == null || comDTM.DeviceDTMCollection.Count <= 0)
                {
                    removeList.Add(comDTM);
                }
            }

            removeList.ForEach(cd =>
            {
                if (_NavigationData.ComDTMCollection != null && _NavigationData.ComDTMCollection.Count > 0)
                {

                    _NavigationData.ComDTMCollection.Remove(cd);
                }
            });
        }

        /// <summary>
        /// Deserializes the fdtdtminformation.xml
        /// </summary>
        public static void DeserializeNetworkData()
        {
            string strPath = String.Empty;
            // Non-FDT containers use a separate file, so the two modes never share session state.
            if (_IsFDT)
            {
                strPath = App.GetAbsoultePath("FDTDTMInformation.xml");
            }
            else
            {
                strPath = App.GetAbsoultePath("DTMInformation.xml");
            }
            // A missing file means no session is open, and gives an empty snapshot instead of
            // null.
            if (!File.Exists(strPath))
            {
                _NavigationData = new NavigationData();
                return;
            }
            using (TextReader reader = new StreamReader(strPath))
            {
                if (reader != null)
                {
                    string strXml = reader.ReadToEnd();
                    // No exception handling here: a malformed or locked file propagates to
                    // StartApplication.
                    _NavigationData = Serializer<NavigationData>.DeserializeObject(strXml);
                    reader.Close();
                    reader.Dispose();
                }
            }
        }

        /// <summary>
        /// Serializes the DTM Information.
        /// </summary>
        public static void SerializeDTMInformation()
        {
            // The path choice must match DeserializeNetworkData exactly. Otherwise sessions
            // written here would never be read back by StartApplication.
            string fileName = String.Empty;
            if (_IsFDT)
            {
                fileName = App.GetAbsoultePath("FDTDTMInformation.xml");
            }
            else
            {
                fileName = App.GetAbsoultePath("DTMInformation.xml");
            }
            TextWriter netWorkWriter = null;
            try
            {
                // The return inside try still runs finally, but the writer is null at that point,
                // so nothing is touched.
                if (_NavigationData == null)
                {
                    return;
                }
                // Serialization happens before the writer is created. StreamWriter empties the
                // file as soon as it opens it, so with this order a serialization exception leaves
                // the previous file contents intact instead of an empty file.
                string netXml = Serializer<NavigationData>.SerializeObject(_NavigationData);
                // StreamWriter overwrites the whole file. A concurrent writer in another process
                // loses its changes (last writer wins).
                netWorkWriter = new StreamWriter(fileName);
                if (netWorkWriter != null)
                {
                    netWorkWriter.Write(netXml);
                }
            }
            catch (Exception exp)
            {
                // Write failures are logged and swallowed, so the shared file may keep out-of-date
                // session entries.
                Log.ErrorException(exp.Message, exp);
            }
            finally
            {
                if (netWorkWriter != null)
                {
                    netWorkWriter.Flush();
                    netWorkWriter.Close();
                    netWorkWriter.Dispose();
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Local event to indicate a language change.
        /// </summary>
        /// <param name="languageID"></param>
        protected virtual void OnLanguageChanged(int languageID)
        {
        }
        #endregion

        #region IFdtCommunicationEvents Interface Implementation

        /// <summary>
        ///  Notifies the completion of a transaction between the device EDD Communication Channel Functions and the device.
        /// </summary>
        /// <param name="invokeId">The unique reference between the pending request the response.</param>
        /// <param name="response">Xml string containing the response that corresponds to the request.</param>
        void IFdtCommunicationEvents.OnTransactionResponse(string invokeId, string response)
        {
            _DtmBase.IFdtCommunicationEvents_OnTransactionResponse(invokeId, response);
        }

        #endregion

        #region IDtmDocumentation Support

        /// <summary>
        /// Gets the link to Generate the documetation
        /// </summary>
        /// <param name="functionCall"></param>
        /// <returns></returns>
        public virtual string GetDocumentation(string functionCall)
        {
            return _DtmBase.IDtmDocumentation_GetDocumentation(functionCall);
        }
        #endregion

        #region IDtmDiagnosis Support

        /// <summary>
        /// Compare between the online device and offline device configuration.
        /// </summary>
        /// <returns></returns>
        bool IDtmDiagnosis.Compare()
        {
            return _DtmBase.IDtmDiagnosis_Compare();
        }

        /// <summary>
        /// Used to trigger the comparison function. 
        /// </summary>
        /// <param name="systemTag">Identifier of the node to be diagnosed.</param>
        /// <returns></returns>
        public virtual bool InitCompare(string systemTag)
        {
            return _DtmBase.IDtmDiagnosis_InitCompare(systemTag);
        }

        /// <summary>
        /// Shut down the comparison process.
        /// </summary>
        /// <returns></returns>
        public virtual bool ReleaseCompare()
        {
            return _DtmBase.IDtmDiagnosis_ReleaseCompare();
        }

        /// <summary>
        /// Verify performs an offline configuration check.
        /// </summary>
        /// <returns></returns>
        public virtual bool Verify()
        {
            return _DtmBase.IDtmDiagnosis_Verify();
        }
        #endregion

        #region IDtmActiveXInformation Implementation

        /// <summary>
        /// This function returns the Id of the GUID of the ActiveX class that is used to present the user interface for 
        /// the specific function application call
        /// </summary>
        /// <param name="functionCall"></param>
        /// <returns></returns>
        public virtual string GetActiveXGuid (string functionCall)
        {
            return _DtmBase.IDtmActiveXInformation_GetActiveXGuid(functionCall);
        }

        /// <summary>
        /// Returns the ProgId of the ActiveX control class that is used to present the user interface for 
        /// the specific function application call.
        /// </summary>
        /// <param name="functionCall"></param>
        /// <returns></returns>
        public virtual string GetActiveXProgId(string functionCall)
        {
            return _DtmBase.IDtmActiveXInformation_GetActiveXProgId(functionCall);
        }
        #endregion

        #region IDtmParameter

        /// <summary>
        /// Gets the Complete set of parameter values from the DTM
        /// </summary>
        /// <param name="parameterPath"></param>
        /// <returns></returns>
        public virtual string GetParameters(string parameterPath)
        {
            return _DtmBase.IDtmParameter_GetParameters(parameterPath);
         }

        /// <summary>
        /// Sets the Complete set of parameters to the DTM
        /// </summary>
        /// <param name="parameterPath"></param>
        /// <param name="FdtXmlDocument"></param>
        /// <returns></returns>
        public virtual bool SetParameters(string parameterPath, string FdtXmlDocument)
        {
            return _DtmBase.IDtmParameter_SetParameters(parameterPath, FdtXmlDocument);
        }
        #endregion

        #region IDtmOnlineParameter

        /// <summary>
        /// Requests the DTM to handle any on-going communication or action.
        /// </summary>
        /// <param name="invokeId"></param>
        /// <returns></returns>
        public virtual bool CancelAction(string invokeId)
        {
            return _DtmBase.IDtmOnlineParameter_CancelAction(invokeId);
        }

        /// <summary>
        /// Requests the DTM to write values from the DTM parameterset to the device.
        /// </summary>
        /// <param name="invokeId">The unique identifier for this download request.</param>
        /// <param name="parameterPath">Xml representation of segmental path.(Empty denotes the complete set to be downloaded)</param>
        /// <returns></returns>
        public virtual bool DownloadRequest(string invokeId, string parameterPath)
        {
            return _DtmBase.IDtmOnlineParameter_DownloadRequest(invokeId, parameterPath);
        }

        /// <summary>
        /// Requests the DTM to upload device values to the DTM parameterset.
        /// </summary>
        /// <param name="invokeId">The unique identifier for this upload request.</param>
        /// <param name="parameterPath">Xml representation of segmental path.(Empty denotes the complete set to be upload)</param>
        /// <returns></returns>
        public virtual bool UploadRequest(string invokeId, string parameterPath)
        {
            return _DtmBase.IDtmOnlineParameter_UploadRequest(invokeId, parameterPath);
        }
        #endregion

        #region IDtmOnlineDiagnosis

        /// <summary>
        /// Online device Comparison.
        /// </summary>
        /// <returns></returns>
        string IDtmOnlineDiagnosis.Compare()
        {
            return _DtmBase.IDtmOnlineDiagnosis_Compare();
        }

        /// <summary>
        /// Online device status information.
        /// </summary>
        /// <returns></returns>
        public virtual string GetDeviceStatus()
        {
            return _DtmBase.IDtmOnlineDiagnosis_GetDeviceStatus();
        }
        #endregion

        #region IGenericAuditTrail

        /// <summary>
        /// Delimit the start of a sequence of events that form a single operation.
        /// </summary>
        /// <returns></returns>
        public virtual bool StartAuditSequence()
        {
            return _DtmBase.IGenericAuditTrail_StartAuditSequence();
        }

        /// <summary>
        /// Delimit the end of a sequence of events that form a single operation.
        /// </summary>
        /// <returns></returns>
        public virtual bool EndAuditSequence()
        {
            return _DtmBase.IGenericAuditTrail_EndAuditSequence();
        }

        /// <summary>
        /// Makes an entry in the audit trail log.
        /// </summary>
        /// <param name="logEntry"></param>
        public virtual void AuditTrailEvent(string logEntry)
        {
            _DtmBase.IGenericAuditTrail_AuditTrailEvent(logEntry);
        }
        #endregion

        #region IDtmChannel

        /// <summary>
        /// Gets list of channels.
        /// </summary>
        /// <returns></returns>
        public virtual IFdtChannelCollection GetChannels()
        {
            return _DtmBase.IDtmChannel_GetChannels();
        }
        #endregion

        #region Misc

        /// <summary>
        /// Get the DTM parameter data.
        /// </summary>
        /// <param name="parameterName">Device parameter name</param>
        /// <param name="extendedData">Optional information</param>
        /// <returns>Device Parameter Value</returns>
        public string GetDTMData(string parameterName, string extendedData = "")
        {
            return _DtmBase.GetApplicationData(parameterName, extendedData);
        }

        /// <summary>
        /// Set the DTM parameter data.
        /// </summary>
        /// <param name="parameterName">Device parameter name</param>
        /// <param name="value">Device parameter value</param>
        public void SetDTMData(string parameterName, string value)
        {
            _DtmBase.SetApplicationData(parameterName, value);
        }

        /// <summary>
        /// Gets the channel parameters information.
        /// </summary>
        /// <param name="parameterPath">Path in device tree where the parameter to be get/set</param>
        /// <param name="protocolId">Protocol ID of the channel parameter</param>
        /// <param name="channelName">Channel name of the channel parameter</param>
        /// <returns></returns>
        public string GetChannelData(String parameterPath, string protocolId, string channelName)
        {
            return _DtmBase.HandleGetChannelData(parameterPath, protocolId, channelName);
        }

        /// <summary>
        /// Sets the channel parameters information.
        /// </summary>
        /// <param name="parameterPath">Path in device tree where the parameter to be set</param>
        /// <param name="protocolId">Protocol ID of the channel parameter</param>
        /// <param name="channelName">Channel name of the channel parameter</param>
        /// <param name="channelParamXML">Channel parameter information XML</param>
        /// <returns></returns>
        public bool SetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML)
        {
            return _DtmBase.HandleSetChannelData(parameterPath, protocolId, channelName, channelParamXML);
        }

        #endregion


        #region IDPIDtmApplication Members
        /// <summary>
        /// Shows the user dialog.
        /// </summary>
        /// <param name="msgType">Message warning level.</param>
        /// <param name="title">Message caption.</param>
        /// <param name="msgContent">Message text.</param>
        /// <param name="msgButtons">Message Buttons to be displayed.</param>
        /// <param name="msgDefaultButton">Message default button to be marked as active.</param>
        /// <returns>Name of the button selected.</returns>
        public string ShowUserDialog(string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton)
        {
            return _DtmBase.ShowUserDialog(msgType, title, msgContent, msgButtons, msgDefaultButton);
        }

        /// <summary>
        /// Registers ActiveX control to DTM
        /// </summary>
        /// <param name="invokeID">Invoke ID got during StartApplication</param>
        /// <param name="activeXCtrl">DTM Activex</param>
        public void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl)
        {
            _DtmBase.RegisterActiveX(invokeID, activeXCtrl);
        }

        /// <summary>
        /// UnRegisters ActiveX control from DTM
        /// </summary>
        /// <param name="invokeID">Invoke ID of the ActiveX control</param>
        public void UnRegisterActiveX(string invokeID)
        {
            _DtmBase.UnRegisterActiveX(invokeID);
        }

        /// <summary>
        /// Gets the Frame container Information
        /// </summary>
        /// <returns></returns>
        public IFdtContainer GetFrameContainer()
        {
            // Returns null when no base is assigned, so callers must check the result.
            if (_DtmBase != null)
            {
                return _DtmBase.FdtContainer;
            }
            return null;
        }

        /// <summary>
        /// Enables the DTM to carry out the save request from clients.
        /// </summary>
        /// <returns></returns>
        public bool SaveRequest()
        {
            return _DtmBase.SaveRequest();
        }

        /// <summary>
        /// Gets the activex information.
        /// </summary>
        /// <param name="functionXml">XML string defining the screen information.</param>
        /// <returns></returns>
        public string GetActivexInformation(string functionXml)
        {
            string activeXViewDefinitionXml = string.Empty;
            // A null view definition produces an empty string, not serialized null.
            var actViewDef = _DtmBase.GetActiveXViewDefinition(functionXml);
            if (actViewDef != null)
            {
                activeXViewDefinitionXml = Serializer<ActiveXViewDefinition>.Serialize(actViewDef);
            }
            return activeXViewDefinitionXml;
        }

        /// <summary>
        /// Cancel any pending/ongoing requests based on sessionID.
        /// </summary>
        /// <param name="sessionID">ID representing a particular operation session.</param>
        /// <param name="ignoreWriteRequests">Boolean value to decide if write request under current session need to be skipped.</param>
        public void CancelRequests(string sessionID, bool ignoreWriteRequests = true)
        {
            // Without a base the call does nothing and reports nothing. With the default
            // ignoreWriteRequests of true, write requests in the session are skipped.
            if (_DtmBase != null)
            {
                this._DtmBase.CancelRequests(sessionID, ignoreWriteRequests);
            }
        }

        /// <summary>
        /// Parses the device type XML against the frame schema and returns its bus category.
        /// Returns an empty string, with a log entry, when deviceType is null or empty, when the
        /// schema path is missing, or when the XML fails to load.
        /// </summary>
        private string GetProtocolID(string deviceType)
        {
            string protocolId = string.Empty;
            if (string.IsNullOrEmpty(deviceType))
            {
                Log.Error("GenericDeviceDTM :: GetProtocolID:Failed to load DeviceType information.DeviceType is Null or Empty.");
                return protocolId;
            }
            // The device type XML can be parsed only against the frame schema. Without the schema
            // path, an empty id is returned and InitNew keeps the current base.
            if (string.IsNullOrEmpty(_DtmBase.FrameSchemaPath))
            {
                Log.Error("GenericDeviceDTM :: GetProtocolID:Failed to load DeviceType information.FrameSchemapath is Null or Empty.");
                return protocolId;
            }
            // FrameSchemaPath comes from the base that exists before InitNew swaps in the
            // protocol-specific one. A base must therefore already be assigned when InitNew is
            // called, even though it may be replaced right after. A null or empty deviceType
            // returns above without touching _DtmBase.
            var device = new DeviceType(_DtmBase.FrameSchemaPath);
            var isSuccess = device.LoadXml(deviceType);
            if (!isSuccess)
            {
                Log.Error("GenericDeviceDTM :: GetProtocolID:Failed to load DeviceType information.");
                return protocolId;
            }
            // The bus category from the device type becomes the protocol id used to choose the
            // protocol-specific base.
            protocolId = device.GetBusCategory();
            return protocolId;
        }

        #endregion
    }

}
