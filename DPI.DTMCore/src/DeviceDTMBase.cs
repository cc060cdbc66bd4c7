/*
 * Forms the shared base of a device DTM driven by an FDT frame: a lifecycle state in _DtmState
 * gates each frame-facing entry point, moving from Up through the Created states, NewEnabled or
 * Running, Configured and the communication states to Zombie or Destroyed. Read and Write send
 * Online requests to an online device and all other modes to an offline device, both built by
 * derived classes. Connects, disconnects and transactions are answered through
 * IFdtCommunicationEvents calls, which release AutoResetEvent waiters. Upload, download and single
 * device requests run on pool threads with cancellation tokens, and persistence stores a fixed set
 * of named values.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Localization;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Util;
using SOLRELIO.DTMDevice;
using DeviceReadCallback = SOLRELIO.DTMDevice.DeviceReadCallback;
using DeviceWriteCallback = SOLRELIO.DTMDevice.DeviceWriteCallback;



namespace SOLRELIO.DTM
{
    /// <summary>
    /// Base class for device DTMs.
    /// </summary>
    public abstract class DeviceDTMBase :  IDisposable
    {
        #region Private Members
        
        /// <summary>
        /// Dialog side of the container, cast in IDtm_Environment; null when the container does not
        /// implement IFdtDialog, in which case ShowUserDialog returns "No" without showing
        /// anything.
        /// </summary>
        private Jigfdt.Fdt100.IFdtDialog _FdtDialog = null;        
        /// <summary>
        /// Read by ExitFrame to keep the nested dispatcher frame in IDtmOnlineDiagnosis_Compare
        /// running; the worker thread clears it when its online read finishes.
        /// </summary>
        private bool _IsContinue = true;
        /// <summary>
        /// Set once by the constructor and never changed. IDtmActiveXInformation_GetActiveXProgId
        /// returns it as is, and IDtmActiveXInformation_GetActiveXGuid resolves it with
        /// CLSIDFromProgID, so every function with a view definition maps to this one ProgID.
        /// </summary>
        private string _ActiveXProgID = string.Empty;
        /// <summary>
        /// Recreated by each ExecuteCommand call and set by HandleTransactionResponse, so only the
        /// most recent command's waiter is released by a response.
        /// </summary>
        protected AutoResetEvent _WaitForResponse = null;
        /// <summary>
        /// True while an item list request is pending; OnConnectResponse then signals online at
        /// once instead of queuing device validation.
        /// </summary>
        protected bool _IsReadItemListRequest = false;
        private string _UpDownloadInvokeId = string.Empty;
        /// <summary>
        /// While true, cache expiry is refused and IDtm_PrepareToReleaseCommunication returns
        /// false.
        /// </summary>
        protected bool _UploadDownloadInProgress = false;
        private string _ReadWriteRequestInvokeId = string.Empty;
        /// <summary>
        /// Audit trail side of the container, cast in IDtm_Environment. It is null when the
        /// container does not implement IDtmAuditTrailEvents; the start and end sequence calls then
        /// return false and the audit event call only logs.
        /// </summary>
        private Jigfdt.Fdt100.IDtmAuditTrailEvents _AuditTrailEvents = null;
        /// <summary>
        /// Nesting depth of audit sequences; the container transaction starts only on 0 to 1 and
        /// ends only on 1 to 0.
        /// </summary>
        private int _AuditSeqCount = 0;
        /// <summary>
        /// Set by IDtm_SetCommunication and cleared by IDtm_ReleaseCommunication or by a null
        /// communication. HandleSetCommunication and the disconnect in
        /// IDtm_PrepareToReleaseCommunication call it directly, while TransactionRequest fetches
        /// the same interface through the GIT so it can run on any thread.
        /// </summary>
        protected Jigfdt.Fdt100.IFdtCommunication _Communication = null;
        /// <summary>
        /// Exists only between an upload or download request and CloseUploadDownloadRequest;
        /// IDtmOnlineParameter_CancelAction cancels through it.
        /// </summary>
        private CancellationTokenSource _UpdownloadCancelTokenSource = null;
        /// <summary>
        /// Keyed by invoke id, one entry per single device read, write or item list request; the
        /// entry is removed when that request's worker finishes.
        /// </summary>
        private Dictionary<String, CancellationTokenSource> _DeviceAccessCancelTokenSource = null;
        /// <summary>
        /// System tag saved by IDtmDiagnosis_InitCompare and used by IDtmDiagnosis_Compare and
        /// IDtmDiagnosis_ReleaseCompare to look up the other instance.
        /// </summary>
        private string _OtherInstanceDTMTag = string.Empty;
        /// <summary>
        /// Loaded from DTM\ViewConfiguration.xml by Initialize; GetViewDefinition reads its "views"
        /// section, so Initialize must run before any view lookup.
        /// </summary>
        private Configuration.Configuration _FunctionScreenConfiguration = null;
        /// <summary>
        /// Backing delegate for the DeviceValidate event. ValidateDevice invokes it on a pool
        /// thread after a good connect response, and treats an empty delegate as a valid device.
        /// </summary>
        private DeviceValidationDelegate _DeviceValidate = null;
        #endregion
        #region Protected members

        /// <summary>
        /// Created afresh by HandleSetCommunication and set then nulled by SetOnlineSignalEvent, so
        /// each connect attempt releases its waiters once.
        /// </summary>
        protected AutoResetEvent _OnlineEvent = null;
        /// <summary>
        /// Created per disconnect request in IDtm_PrepareToReleaseCommunication and released by
        /// SetOfflineSignalEvent; IDtm_ReleaseCommunication waits on it.
        /// </summary>
        protected AutoResetEvent _OfflineEvent = null;
        /// <summary>
        /// Exists only while a single device read request runs; IDtm_PrepareToReleaseCommunication
        /// waits on it so communication is not released mid-read.
        /// </summary>
        protected AutoResetEvent _ReadRequestEvent = null;
        /// <summary>
        /// Language ids that IDtm_SetLanguage accepts, checked through IsLanguageSupported. The
        /// constructor's one-entry list is replaced in IDtm_InitNew by the list read from the
        /// device type XML.
        /// </summary>
        protected List<long> _SupportedLanguages = null;
        /// <summary>
        /// Object handed to Initialize. HandleSetCommunication passes it, cast to
        /// IFdtCommunicationEvents, as the event sink of ConnectRequest, and the property bag class
        /// id is read from the GuidAttribute on its type.
        /// </summary>
        protected IDeviceDtm _GenericDtm = null;
        /// <summary>
        /// The container cast to IDtmEvents in IDtm_Environment. The notification helpers near the
        /// end of the class send every frame event through it, and wrap each call so a container
        /// exception is only logged.
        /// </summary>
        protected Jigfdt.Fdt100.IDtmEvents _DtmEvents = null;
        protected SOLRELIO.Common.DeviceRegistry _DeviceRegistry = null;
        /// <summary>
        /// Supplies upload, download and export item lists, variable definitions and print groups;
        /// this class reads it but does not assign it. Most helpers fall back to an empty
        /// collection, an empty string or null while it is unset, but IsUnknownParametersAreChanged
        /// and WriteExportVariablesToOfflineDataBase dereference it directly once an export item
        /// exists.
        /// </summary>
        protected SOLRELIO.Common.FDADeviceConfiguration _FDADeviceConfiguration = null;
        /// <summary>
        /// Global interface table wrapper created in the constructor. IDtm_Environment registers
        /// the container and its event sink here, and IDtm_SetCommunication registers the
        /// communication interface, each keyed by the interface GUID, so pool threads can fetch
        /// them.
        /// </summary>
        protected GlobalInterfaceTableManger _GIT = null;
        /// <summary>
        /// Handed to the frame as the IFdtChannelCollection by HandleGetChannelsCollection;
        /// IDtm_PrepareToRelease empties it and Dispose disposes it.
        /// </summary>
        protected ChannelDictionary _ChannelsDictionary = null;
        /// <summary>
        /// Filled by IDtm_HandleFrameInfo. A release of 0 picks the resource files ending in 1_2 in
        /// IDtm_GetFunctions and IsPrintEnabledForFunctionID, and makes HandleSetCommunication
        /// treat a ConnectRequest that returned false as sent.
        /// </summary>
        protected int _FdtReleaseVersion = 0;
        protected int _FdtBuildVersion = 0;
        /// <summary>
        /// The four parent version fields are filled by HandleParentInformation from the parent
        /// information of a second-style connect response; this class does not read them
        /// afterwards.
        /// </summary>
        protected int _ParentMajorVersion = 0;
        protected int _ParentMinorVersion = 0;
        protected int _ParentBuildVersion = 0;
        protected int _ParentReleaseVersion = 0;
        /// <summary>
        /// Stored by IDtm_PrivateDialogEnabled; this class keeps the value but does not consult it.
        /// </summary>
        protected bool _IsPrivateDialogEnabled = false;
        /// <summary>
        /// Created in IDtm_Environment for the container and system tag. LockDataSet, UnlockDataSet
        /// and the container's lock and unlock events all go through it, and the two container
        /// event handlers use it without a null check.
        /// </summary>
        protected DataSetManager _DataSetManager = null;
        /// <summary>
        /// Built from the user information XML in IDtm_Config. Its level decides whether downloads,
        /// parameter sets and stream save or load are allowed; GetUserLevel reports 0 while it is
        /// null.
        /// </summary>
        protected DtmUser _DtmUser = null;
        /// <summary>
        /// Persisted under the ChannelData name. ReadFromStream replaces it with the deserialized
        /// value before HandleInitializeChannel runs with PersistenceChannel.
        /// </summary>
        protected DTMPersistantChannelConfiguration _ChannelConfiguration = null;
        /// <summary>
        /// Queue that ExecuteCommand puts channel queries on and that HandleTransactionResponse
        /// forwards responses to. It is not created here; OnAbort stops and drops it through
        /// DisposeTransactionManager.
        /// </summary>
        protected ITransactionManager _TransactionManager = null;
        /// <summary>
        /// Target of every Read and Write whose mode is not Online, and of offline data import and
        /// export. BuildOfflineDevice is where derived classes create it; Dispose sets
        /// CurrentApplicationType.ISDTM around its disposal.
        /// </summary>
        protected IServerDevice _OfflineDevice = null;
        /// <summary>
        /// Target of Online reads and writes. BuildOnlineDevice creates it after
        /// HandleConnectResponse accepts a connect, and a good disconnect response disconnects and
        /// disposes its data source and itself.
        /// </summary>
        protected IServerDevice _OnlineDevice = null;
        protected DeviceDefinition _DeviceDefinition = null;
        /// <summary>
        /// Created in the constructor with only the device type id, filled from the device type XML
        /// by IDtm_InitNew, replaced by the deserialized DtmInfo value on load, and serialized back
        /// under DtmInfo on save.
        /// </summary>
        protected DtmInfo _DtmInfo = null;
        /// <summary>
        /// Source of localized strings. It is not assigned here, so while it is null GetLabel
        /// returns an empty string and GetLocalizedString returns the name it was given.
        /// </summary>
        protected IResourceProvider _ResourceProvider = null;
        #endregion

        #region Protected Properties
        /// <summary>
        /// Set when the frame starts releasing communication; upload, download and device
        /// validation check it and skip device work once it is set.
        /// </summary>
        protected bool _PrepareToReleaseCalled = false;
        /// <summary>
        /// Frame-assigned tag, set in IDtm_Environment before the container check. It accompanies
        /// nearly every container call, and DisplayProgressBar and OnPreparedToRelease send nothing
        /// while it is empty.
        /// </summary>
        protected string _SystemTag;
        /// <summary>
        /// Passed as the protocol argument of ConnectRequest; apart from its initializer this class
        /// never assigns it.
        /// </summary>
        protected string _ProtocolID = String.Empty;
        /// <summary>
        /// Set from the DTM name in the device type XML by IDtm_InitNew and from the DeviceTag
        /// persisted value on load. It appears in the abort message, titles the validation dialog
        /// and is returned for the DeviceTag application data key.
        /// </summary>
        protected string _DeviceTag = String.Empty;
        /// <summary>
        /// Recomputed inside the HandleGetInformation loop and handed to each device type entry
        /// added there.
        /// </summary>
        protected string _SmallIconPath = String.Empty;
        /// <summary>
        /// Lifecycle state; nearly every public entry point checks it against a list of allowed
        /// states before doing work.
        /// </summary>
        protected DTMState _DtmState = DTMState.Up;
        /// <summary>
        /// Data state written under DtmDataState. It is Default after init, AllDataLoaded after
        /// OnDownloadFinished (for either result) or a good upload, ValidModified after a failed
        /// upload from any other state, and Zombie after IDtm_PrepareToDelete.
        /// </summary>
        protected string _DtmDataState = DTMDataState.Default;
        /// <summary>
        /// "transient" makes IsDirty report 1; a save sets "persistent" and a successful upload
        /// sets it back to "transient".
        /// </summary>
        protected string _DtmStorageState = "transient";
        /// <summary>
        /// Major and minor default to 1 and 2 until IDtm_HandleFrameInfo loads frame information;
        /// HandleGetInformation writes all four FDT version fields into the information XML.
        /// </summary>
        protected int _FdtMajorVersion = 1;
        protected int _FdtMinorVersion = 2;
        protected string _SystemGuiLabel = string.Empty;
        /// <summary>
        /// Set in IDtm_Environment. Parent lookups and both diagnosis compare calls cast it to
        /// IFdtTopology, and GetFunctionId reads its schema path directly, so that call needs the
        /// container to be set.
        /// </summary>
        private Jigfdt.Fdt100.IFdtContainer _FdtContainer = null;
        /// <summary>
        /// Invoke id to control map. Any entry blocks IDtm_PrepareToDelete, and
        /// IDtm_PrepareToRelease closes every control and clears the map.
        /// </summary>
        private Dictionary<string, IDeviceDTMActiveXControl> _ActiveXControlMap = null;
        protected string _ApplicationDomain = string.Empty;
        /// <summary>
        /// Device type id given to the constructor.
        /// IDtmInformation2_GetDeviceIdentificationInformation rejects requests naming a different
        /// non-empty id, and HandleGetInformation passes it with each added device type.
        /// </summary>
        protected string _DtmDevTypeID = String.Empty;
        /// <summary>
        /// Taken from the device type XML in IDtm_InitNew, or on load from the registry's
        /// MaxVersion when the persisted DeviceTypeID names a registered device.
        /// </summary>
        protected string _DtmDevTypeIDVersion = string.Empty;
        /// <summary>
        /// Opaque text stored and returned under the ChangeCounterMap application data key; this
        /// class does not interpret it.
        /// </summary>
        protected string _ConfigChangeCounterData = string.Empty;
        /// <summary>
        /// Persisted under DtmName and returned for the DtmName application data key. Within this
        /// class only ReadFromStream assigns it, so a new instance writes an empty name until a
        /// derived class sets one.
        /// </summary>
        protected string _Name = String.Empty;
        /// <summary>
        /// Schema path from the container, set in IDtm_Environment. Every XML helper in this class
        /// is constructed with it, so XML handled before that call is parsed against an empty path.
        /// </summary>
        protected string _FrameSchemaPath = String.Empty;
        /// <summary>
        /// 0x0409 is the fallback language; IDtm_SetLanguage reverts to it for unsupported ids.
        /// </summary>
        protected int _LanguageID = 0x0409;
        /// <summary>
        /// Milliseconds WaitForOnlineSignalEvent blocks for a connect response; 30000 is 30 s.
        /// </summary>
        protected int _ConnectionTimeOut = 30000;
        /// <summary>
        /// Milliseconds IDtm_ReleaseCommunication waits for a disconnect response; 10000 is 10 s.
        /// </summary>
        protected int _DisConnectionTimeOut = 10000;
        /// <summary>
        /// Connected is set only once a good connect response has built the online device; OnAbort
        /// sets Aborted, failed validation sets InvalidDevice, and release and failed connects set
        /// NotConnected. IDtm_GetFunctions picks its function file from this value.
        /// </summary>
        protected CommunicationStatus _ConnectionStatus;//by default DTM connection state is not connected
        /// <summary>
        /// Refreshed from the topology through GetParentDTMTag on every good connect response.
        /// </summary>
        protected string _ParentTag;
        protected string _ParentChannel;
        /// <summary>
        /// Persisted under BusAddress and exposed as DTMBusAddress.
        /// </summary>
        protected int _BusAddress;
        /// <summary>
        /// Set by any good online write; reset at the start of each upload or download request.
        /// </summary>
        protected bool _DataModifiedInDevice = false;
        /// <summary>
        /// Milliseconds, kept as a string and converted with Convert.ToInt32 in ExecuteCommand, so
        /// it must hold a valid integer or the call throws.
        /// </summary>
        protected string _HartCommunicationTimeout = "1500";
        /// <summary>
        /// Stored and exposed only; ExecuteCommand waits with the HART timeout, not this one.
        /// </summary>
        protected string _FFCommunicationTimeout = "1500";
        /// <summary>
        /// Emptied when a connect starts and after a good disconnect; this class does not set it to
        /// anything else.
        /// </summary>
        protected string _CommunicationReference = string.Empty;
        /// <summary>
        /// When it holds entries, IStream_Load hands it to the ReadPersistManager before reading;
        /// Dispose clears it and drops it.
        /// </summary>
        private Dictionary<string, string> _PersistAttributes = null;
        protected string _ClientUserName = string.Empty;

        #region public Properties Defined in Host Interface Implementaion
        /// <summary>
        /// Loaded from DTM\DTMDatabase.xml by InitializeDTMDataBase. GetResourcePath maps every
        /// resource name through it, so the function lists, user message, device status, compare
        /// and information templates cannot load before Initialize or after Dispose.
        /// </summary>
        protected DataBaseConfiguration _DataBaseConfiguration = null;
        private DeviceIdentity _Identity = null;
        #endregion
        #endregion

        #region Native methods
        /// <summary>
        /// Used only by GetSizeMax to get a temporary memory stream that the persisted data is
        /// written into to measure its size.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CreateStreamOnHGlobal")]
        private static extern int CreateStreamOnHGlobal(IntPtr hGlobal, bool fDeleteOnRelease, out UCOMIStream ppstm);

        /// <summary>
        /// Resolves the ActiveX ProgID to a class id; a return of 0 (S_OK) means success.
        /// </summary>
        [DllImport("ole32.dll", EntryPoint = "CLSIDFromProgID")]
        private static extern int CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);
        #endregion

        #region Abstract methods
        /// <summary>
        /// Produces the identification XML once the request's device type id has been accepted.
        /// </summary>
        protected abstract string HandleDeviceIdentificationInformation(string request, string protocolId);
        /// <summary>
        /// Called with DefaultChannel after HandleInitNew succeeds and with PersistenceChannel
        /// after a load has restored the channel configuration.
        /// </summary>
        protected abstract void HandleInitializeChannel(ChannelType type);
        protected abstract string GetSupportedProtocolID(Dictionary<string, string> busCategories);
        /// <summary>
        /// Supplies the connect XML that HandleSetCommunication sends with ConnectRequest.
        /// </summary>
        public abstract string PrepareConnectionRequest();
        /// <summary>
        /// An empty result skips the disconnect request in IDtm_PrepareToReleaseCommunication, and
        /// no offline event is created, so IDtm_ReleaseCommunication does not wait.
        /// </summary>
        protected abstract string PrepareDisconnectRequest();
        /// <summary>
        /// Its result is the result of IDtmDiagnosis_Compare, given this instance's and the other
        /// instance's parameter XML, both fetched with the path "FDT".
        /// </summary>
        protected abstract bool HandleOfflineCompare(string currentParameterXml, string otherParameterXml);
        /// <summary>
        /// Turns the print group found for a function id into the documentation XML.
        /// </summary>
        protected abstract string BuildPrintReport(PrintDefinition groupDefinition);
        /// <summary>
        /// Called with "FDT" by the diagnosis compare and with the frame's path (empty from
        /// OnParameterChanged) by IDtmParameter_GetParameters.
        /// </summary>
        protected abstract string HandleGetParameters(string parameterPath);
        /// <summary>
        /// Receives a null parameter path when the call comes from IFdtEvents_OnParameterChanged.
        /// </summary>
        protected abstract bool HandleSetParameters(string parameterPath, string FdtXmlDocumenth);
        public abstract string HandleGetChannelData(string parameterPath, string protocolId, string channelName);
        public abstract bool HandleSetChannelData(string parameterPath, string protocolId, string channelName, string channelParamXML);
        /// <summary>
        /// True leads to the online device being built and the status set Connected; false leaves
        /// CommunicationSet and NotConnected and releases online waiters.
        /// </summary>
        protected abstract bool HandleConnectResponse(string response);
        /// <summary>
        /// True makes the online device be disconnected and disposed and the state
        /// CommunicationSet; false puts the state back to Online.
        /// </summary>
        protected abstract bool HandleDisconnectResponse(string response);
        #endregion

        #region Public Properties
        public SOLRELIO.Common.FDADeviceConfiguration FDADeviceConfiguration
        {
            get { return _FDADeviceConfiguration; }
        }
        public IServerDevice OfflineDevice
        {
            get { return _OfflineDevice; }
        }
        public IServerDevice OnlineDevice
        {
            get { return _OnlineDevice; }
        }
        public DeviceDefinition DeviceDefinition
        {
            get { return _DeviceDefinition; }
        }
        public DtmInfo DtmInfo
        {
            get { return _DtmInfo; }
        }
        public string Name
        {
            get { return _Name; }
        }
        public IResourceProvider ResourceProvider
        {
            get { return _ResourceProvider; }
        }
        /// <summary>
        /// True from the start of a communication release until the next HandleSetCommunication
        /// clears it.
        /// </summary>
        public bool IsPrepareToReleaseCalled
        {
            get { return _PrepareToReleaseCalled; }
        }
        public string FrameSchemaPath
        {
            get { return _FrameSchemaPath; }
        }
        public int LanguageID
        {
            get { return _LanguageID; }
        }
        public string SystemTag
        {
            get { return _SystemTag; }
            private set { _SystemTag = value; }
        }
        public DTMState DtmState
        {
            get { return _DtmState; }
            private set { _DtmState = value; }
        }
        public Jigfdt.Fdt100.IFdtContainer FdtContainer
        {
            get { return _FdtContainer; }
            private set { _FdtContainer = value; }
        }
        public Dictionary<string, IDeviceDTMActiveXControl> ActiveXControlMap
        {
            get { return _ActiveXControlMap; }
        }
        public CommunicationStatus ConnectionStatus
        {
            get { return _ConnectionStatus; }
            set { _ConnectionStatus = value; }
        }
        /// <summary>
        /// Milliseconds; WaitForOnlineSignalEvent reads the value at each call, so a change applies
        /// to the next wait.
        /// </summary>
        public int ConnectionTimeOut
        {
            get { return _ConnectionTimeOut; }
            set { _ConnectionTimeOut = value; }
        }
        public int DisConnectionTimeOut
        {
            get { return _DisConnectionTimeOut; }
            set { _DisConnectionTimeOut = value; }
        }
        public string ParentTag
        {
            get { return _ParentTag; }
            set { _ParentTag = value; }
        }
        public string ParentChannel
        {
            get { return _ParentChannel; }
            set { _ParentChannel = value; }
        }
        public string ProtocolID
        {
            get { return _ProtocolID; }
            private set { _ProtocolID = value; }
        }
        public DtmUser DtmUser
        {
            get { return _DtmUser; }
        }
        /// <summary>
        /// The DTM* device identity values below are plain storage; this base class does not read
        /// them.
        /// </summary>
        public int DTMDeviceCode { get; set; }
        public int DTMPollingAddress { get; set; }
        public string DTMDeviceTag { get; set; }
        public string DTMDeviceModel { get; set; }
        public int DTMManufactureId { get; set; }
        public long DTMDeviceId { get; set; }
        public int DTMDeviceTypeCode { get; set; }
        /// <summary>
        /// Stored for callers; this class neither sets nor reads it.
        /// </summary>
        public string ApplicationInvokeId { get; set; }
        public int DTMSoftwareVersionId { get; set; }
        /// <summary>
        /// Set through SetApplicationData with the MethodProgress key. While it is true, upload and
        /// download requests show a message and return false.
        /// </summary>
        public bool IsMethodProgress { get; set; }
        /// <summary>
        /// Same storage as the persisted BusAddress value.
        /// </summary>
        public int DTMBusAddress
        {
            get { return _BusAddress; }
            set { _BusAddress = value; }
        }
        public ITransactionManager TransactionManager
        {
            get { return _TransactionManager; }
        }
        public string SystemGuiLabel
        {
            get { return _SystemGuiLabel; }
        }
        public string HartCommunicationTimeout
        {
            get { return _HartCommunicationTimeout; }
            set { _HartCommunicationTimeout = value; }
        }
        public string FFCommunicationTimeout
        {
            get { return _FFCommunicationTimeout; }
            set { _FFCommunicationTimeout = value; }
        }
        public Dictionary<string, string> PersistAttributes
        {
            get { return _PersistAttributes; }
            set { _PersistAttributes = value; }
        }
        public string CommunicationReference
        {
            get { return _CommunicationReference; }
        }
        public string ClientUserName
        {
            get { return _ClientUserName; }
            set { _ClientUserName = value; }
        }
        public DeviceIdentity Identity
        {
            get { return _Identity; }
            set { _Identity = value; }
        }
        #endregion

        #region Events
        /// <summary>
        /// Only the last handler's result counts when several are attached, since a multicast
        /// delegate returns its last return value.
        /// </summary>
        public event DeviceValidationDelegate DeviceValidate
        {
            add { _DeviceValidate += value; }
            remove { _DeviceValidate -= value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// constructs a device DTM Base object
        /// </summary>
        /// <param name="dtmDevTypeID"></param>
        public DeviceDTMBase(string dtmDevTypeID, string activeXProgID)
        {
            // DtmInfo starts with only the device type id; the rest comes from IDtm_InitNew or
            // from the persisted DtmInfo value on load.
            _DtmInfo = new DtmInfo() { DtmDevTypeID = dtmDevTypeID };
            _ActiveXProgID = activeXProgID;
            _DtmDevTypeID = dtmDevTypeID;
            // Created here because IDtm_Environment, the first container call, registers the
            // container in it straight away.
            _GIT = new GlobalInterfaceTableManger();
            _DtmState = DTMState.Up;
            _DtmStorageState = "transient";
            _DtmDataState = DTMDataState.Default;
            _ConnectionStatus = CommunicationStatus.NotConnected;//by default no connection
            _ActiveXControlMap = new Dictionary<string, IDeviceDTMActiveXControl>();
            // English (0x0409) is the only language supported until IDtm_InitNew replaces this
            // list from the device type XML.
            _SupportedLanguages = new List<long>() { 0x0409 };
            // Must exist before any single device request, because the token helpers index it
            // without a null check.
            _DeviceAccessCancelTokenSource = new Dictionary<string, CancellationTokenSource>();
            _ChannelConfiguration = new DTMPersistantChannelConfiguration();
            _ChannelsDictionary = new ChannelDictionary();
        }
        #endregion
        #region Public methods
        /// <summary>
        /// Shows the frame's progress bar at 1 percent. It sends nothing until IDtm_Environment has
        /// set the event sink and the system tag.
        /// </summary>
        public void InitializeProgressBar()
        {
            DisplayProgressBar(1, "Initializing", true);
        }
        /// <summary>
        /// Reports 100 percent with show set to false, which takes the bar away again.
        /// </summary>
        public void CloseProgressBar()
        {
            DisplayProgressBar(100, "Done", false);
        }

        /// <summary>
        /// Gets the user level of the current DTM user
        /// </summary>
        /// <returns></returns>
        protected int GetUserLevel()
        {
            if (_DtmUser == null)
            {
                return 0;
            }
            // The enum's numeric value; GetApplicationData returns it as text for the UserLevel
            // key.
            return (int)_DtmUser.UserLevel;
        }

        /// <summary>
        /// Loads the device registry configuration
        /// </summary>
        /// <returns></returns>
        protected bool InitializeDeviceRegistry()
        {
            bool success = false;
            // Loads the shared registry configuration with an empty path; HandleGetInformation and
            // ReadFromStream read device definitions from it afterwards, so this must succeed
            // before either runs.
            success = DeviceRegistry.Configuration.Load(string.Empty);
            if (!success)
            {
                Log.Error("DeviceDTMBase::Initialize: Failed to Load DeviceRegistry configuration, Returning False");
            }
            else
            {
                Log.Debug("DeviceDTMBase:: InitializeDTMDataBase: Device registry loaded.");
            }
            return success;
        }

        /// <summary>
        /// Loads the DTM database configuration
        /// </summary>
        /// <returns></returns>
        protected virtual bool InitializeDTMDataBase()
        {
            bool success = false;
            // Resolved against the application folder; the loaded configuration is what
            // GetResourcePath asks for resource file paths.
            string configFilePath = SOLRELIO.Application.App.GetAbsoultePath("DTM\\DTMDatabase.xml");
            _DataBaseConfiguration = new DataBaseConfiguration();
            success = _DataBaseConfiguration.Load(configFilePath);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase:: InitializeDTMDataBase: Loading Config File {0}  Failed. DTM will not load as expected", configFilePath));
            }
            else
            {
                Log.Debug("DeviceDTMBase:: InitializeDTMDataBase: Database Configuration loaded");
            }
            return success;
        }

        /// <summary>
        /// Initializes DTMs and reads from a database
        /// Derived classes should override this function.
        /// </summary>
        /// <returns></returns>
        public virtual bool Initialize(IDeviceDtm genericDtm)
        {
            // Stored before any loading, so the connect sink and the property bag class id are
            // available even if a later load fails.
            _GenericDtm = genericDtm;
            bool initialized = InitializeDTMDataBase();
            if (!initialized)
            {
                return initialized;
            }
            initialized = LoadFunctionScreenConfiguration();
            return initialized;
        }

        /// <summary>
        /// Duplicate invoke ids are ignored, so the first control registered under an id stays.
        /// </summary>
        public void RegisterActiveX(string invokeID, IDeviceDTMActiveXControl activeXCtrl)
        {
            if (_ActiveXControlMap != null)
            {
                if (!_ActiveXControlMap.ContainsKey(invokeID))
                {
                    _ActiveXControlMap.Add(invokeID, activeXCtrl);
                }
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::RegisterActiveX : ActiveXControlMap is NULL"));
            }
        }
        /// <summary>
        /// Also logs the null message when the map exists but the id is simply not registered.
        /// </summary>
        public void UnRegisterActiveX(string invokeID)
        {
            if (_ActiveXControlMap != null && _ActiveXControlMap.ContainsKey(invokeID))
            {
                _ActiveXControlMap.Remove(invokeID);
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::UnRegisterActiveX : ActiveXControlMap is NULL"));
            }
        }

        /// <summary>
        /// Executes a HART Command whether DTM is connected or offline by queuing the entire request to transaction manager
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public virtual AsyncQueryResult ExecuteCommand(IChannelQuery query)
        {
            if (query == null)
            {
                Log.Error("DeviceDTMBase::ExecuteCommand: IChannelQuery pointer is Null.");
                return null;
            }
            // The query carries this result object, so the transaction manager can fill it when
            // the matching response arrives while this thread waits.
            AsyncQueryResult _CommandResult = new AsyncQueryResult();
            query.AsyncResult = _CommandResult;
            if (_TransactionManager == null)
            {
                // With no transaction manager the result comes back already completed and failed,
                // with the "No Connection" diagnostic.
                _CommandResult.Response.StatusCode = FDAStatusCodes.BadUnknownResponse;
                _CommandResult.Response.Data = null;
                _CommandResult.IsCompleted = true;
                _CommandResult.Response.DiagnosticInfo = new DiagnosticInfo() { StatusCode = FDAStatusCodes.BadCommunicationError, AdditionalInfo = "No Connection" };
                return _CommandResult;
            }
            bool result = _TransactionManager.Enqueue(query);
            // A rejected enqueue still falls through to the wait below, so the caller waits out
            // the full timeout even for this failure.
            if (!result)
            {
                _CommandResult.Response.StatusCode = FDAStatusCodes.BadUnknownResponse;
                _CommandResult.Response.Data = null;
                _CommandResult.IsCompleted = true;
                _CommandResult.Response.DiagnosticInfo = new DiagnosticInfo() { StatusCode = FDAStatusCodes.BadCommunicationError, AdditionalInfo = "No Connection" };
            }
            _WaitForResponse = new AutoResetEvent(false);
            // Blocks the caller for up to the HART timeout, 1500 ms with the default text "1500".
            // The same result object comes back whether the wait was released by a response or ran
            // out.
            _WaitForResponse.WaitOne(Convert.ToInt32(_HartCommunicationTimeout));
            return _CommandResult;
        }
        /// <summary>
        /// Only sends while Connected; the interface is fetched from the GIT so the call can run on
        /// any thread.
        /// </summary>
        public bool TransactionRequest(string requestID, string xmlRequestData)
        {
            bool result = false;
            if (_ConnectionStatus == CommunicationStatus.Connected)
            {
                // The interface GUID is the GIT key under which IDtm_SetCommunication registered
                // the communication object.
                Guid comGuid = typeof(Jigfdt.Fdt100.IFdtCommunication).GUID;
                try
                {
                    Object communicationObject = _GIT.GetInterfaceFromGlobal(comGuid);
                    if (communicationObject != null)
                    {
                        // An object that does not cast to IFdtCommunication leaves the result
                        // false without any log entry.
                        Jigfdt.Fdt100.IFdtCommunication communication = communicationObject as Jigfdt.Fdt100.IFdtCommunication;
                        if (communication != null)
                        {
                            result = communication.TransactionRequest(requestID, xmlRequestData);
                        }
                    }
                    else
                    {
                        Log.Error(string.Format("DeviceDtmBase::TransactionRequest: Unable to get the IFdtCommunication interface from GIT"));
                    }
                }
                catch (InvalidComObjectException exception)
                {
                    Log.ErrorException("DeviceDtmBase::TransactionRequest: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", exception);
                }
                catch (TargetException exception)
                {
                    Log.ErrorException("DeviceDtmBase::TransactionRequest: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", exception);
                }
                catch (Exception exception)
                {
                    Log.ErrorException("DeviceDtmBase::TransactionRequest: Unable to typecast the  the IFdtCommunication interface from GIT. {0}", exception);
                }
                finally
                {
                    // The finally unregisters the communication interface from the GIT after every
                    // attempt, successful or not.
                    if (_GIT != null)
                    {
                        _GIT.UnRegisterInterfaceFromGlobal(comGuid);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Handles Transaction response by firing an async event that should be implemented in derived classes for type cast to IIORequest response type and proceed request
        /// </summary>
        /// <param name="invokeID"></param>
        /// <param name="response"></param>
        public virtual void HandleTransactionResponse(string invokeID, string response)
        {
            if (_TransactionManager != null)
            {
                // The response goes to the transaction manager before the event is set, so the
                // waiting query's result is filled in before ExecuteCommand wakes up. With no
                // transaction manager nothing is released.
                _TransactionManager.HandleTransactionResponse(invokeID, response);
                if (_WaitForResponse != null)
                {
                    _WaitForResponse.Set();
                }
            }
        }
        /// <summary>
        /// Request a Save which invokes an IFdtEvents_OnRequestSave from the container. Will cause Jigfdt.COMInterop.UCOMIPropertyBag.Save() to be invoked if true is returned.
        /// </summary>
        /// <returns></returns>
        public bool SaveRequest()
        {
            bool resultOfRequest = false;
            if (_FdtContainer == null)
            {
                Log.Error("DeviceDTMBase::SaveRequest: FDTContainer is NULL.");
                return resultOfRequest;
            }
            // The container decides whether to save; when it agrees, it drives the property bag
            // Save call on this DTM.
            resultOfRequest = _FdtContainer.SaveRequest(_SystemTag);
            if (!resultOfRequest)
            {
                Log.Error("DeviceDTMBase::SaveRequest: Frame Container rejected the save request");
            }
            return resultOfRequest;
        }
        /// <summary>
        /// Checks wheather supported protocol ID present in device type xml
        /// </summary>
        /// <param name="protocolId"></param>
        /// <returns></returns>
        protected bool IsFdtDeviceTypeSupported(string protocolId)

        {
            bool supported = false;
            // Matches against the bus categories read in IDtm_InitNew with ordinal, case-sensitive
            // string equality; SupportedProtocols must not be null here because the query does not
            // guard it.
            var info = _DtmInfo.SupportedProtocols.Where(P => P.BusCategoryID.Equals(protocolId)).FirstOrDefault();
            if (info != null)
            {
                supported = true;
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::IsFdtDeviceTypeSupported : returning false. Protocol ID {0} is not supported. ", protocolId));
            }
            return supported;
        }

        /// <summary>
        /// Gets a label from string table of Resource provider
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string GetLabel(string name)
        {
            string result = string.Empty;
            if (string.IsNullOrEmpty(name))
            {
                Log.Error("DeviceDTMBase::GetLabel : Failed to get label. string is Null or Empty");
                return result;
            }
            if (_ResourceProvider != null)
            {
                // Without a resource provider the label stays empty, whereas GetLocalizedString
                // would return the name itself.
                result = _ResourceProvider.GetString(name);
            }
            return result;
        }
        /// <summary>
        /// To obtain the function id from the function xml.
        /// </summary>
        /// <param name="functionXml"></param>
        /// <returns></returns>
        private int GetFunctionId(string functionXml)
        {
            int functionId = -1;
            // Uses the container's schema path rather than the cached _FrameSchemaPath, so
            // _FdtContainer must already be set.
            DTMFunctionCall call = new DTMFunctionCall(_FdtContainer.GetXmlSchemaPath());
            bool result = call.LoadXml(functionXml);
            if (!result)
            {
                Log.Error("DeviceDTMBase::GetFunctionId: Failed to get function Id.Failed to load function xml");
                return functionId;
            }
            // -1 is both the parser's missing value and this method's failure value, so the two
            // cannot be told apart by callers.
            if (call.FunctionID == -1)
            {
                Log.Error("DeviceDTMBase::GetFunctionId: Function Id is not found in FunctionXml");
                return functionId;
            }
            functionId = call.FunctionID;
            return functionId;
        }

        /// <summary>
        /// Gets the application data based on the parameter name passed
        /// </summary>
        /// <param name="parameterName">Name of the parameter</param>
        /// <returns>returns the requested value for the parameter name passed</returns>
        public virtual string GetApplicationData(string parameterName, string extendedData="")
        {
            // Unknown keys and an empty or null key all return an empty string; extendedData is
            // used only by the ParameterLabel, ActiveXViewDefinition and ResourceFileName keys.
            string returnValue = string.Empty;
            if (!string.IsNullOrEmpty(parameterName))
            {
                switch (parameterName)
                {
                    case "DtmName":
                        returnValue = _Name;
                        break;
                    case "DeviceTag":
                        returnValue = _DeviceTag;
                        break;
                    case "SystemTag":
                        returnValue = _SystemTag;
                        break;
                    case "IsMethodRunning":
                        // bool.ToString gives "True" or "False".
                        returnValue = IsMethodProgress.ToString();
                        break;
                    case "UserLevel":
                        returnValue = GetUserLevel().ToString();
                        break;
                    case "LanguageCode":
                        // Decimal text, so the default 0x0409 comes back as "1033".
                        returnValue = _LanguageID.ToString();
                        break;
                    case "ParameterLabel":
                        // extendedData holds the label name; without a resource provider the name
                        // itself is returned.
                        returnValue = GetLocalizedString(extendedData);
                        break;                       
                    case "DtmState":
                        // The numeric value of the state enum, not its name.
                        returnValue = ((int)DtmState).ToString();
                        break;
                    case "ActiveXViewDefinition":
                        // extendedData holds the function call XML; a function with no view leaves
                        // the result empty.
                        ActiveXViewDefinition activeXViewDef = GetActiveXViewDefinition(extendedData);
                        if (activeXViewDef == null)
                        {
                            break;
                        }
                        returnValue = Serializer<ActiveXViewDefinition>.Serialize(activeXViewDef);
                        break;
                    case "ChangeCounterMap":
                        returnValue = _ConfigChangeCounterData;
                        break;
                    case "SchemaPath":
                        returnValue = _FrameSchemaPath;
                        break;
                    case "ResourceFileName":
                        // extendedData holds a logical resource name, mapped through the database
                        // configuration.
                        returnValue = GetResourcePath(extendedData);
                        break;
                    default:
                        break;
                }
            }

            return returnValue;
        }
        /// <summary>
        /// Sets a parameter name and data to be set in application data
        /// </summary>
        /// <param name="parameterName">Name of the parameter</param>
        /// <param name="data">data to be set.</param>
        public virtual void SetApplicationData(string parameterName, string data)
        {
            if (!string.IsNullOrEmpty(parameterName))
            {
                switch (parameterName)
                {
                    case "MethodProgress":
                        // Case-insensitive: any value other than "true" clears the flag.
                        IsMethodProgress = data.ToLower() == "true" ? true : false;
                        break;
                    case "ChangeCounterMap":
                        _ConfigChangeCounterData = data;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads a single parameter from device or offline database
        /// </summary>
        /// <param name="context">OperationContext - Defines the operation Mode (via OperationMode) and Priority in which to perform the data Access</param>
        /// <param name="itemToRead">Parameter tag name to be Read</param>
        /// <param name="result">ItemValueResult - Defines the observed value of the parameter as ItemValue</param>
        /// <param name="diagnosticInfo">DiagnosticInfo - Additional Information for the result of the read operation.</param>
        /// <returns>StatusCode as Good on Success</returns>
        public StatusCode Read(OperationContext context, Item itemToRead,
         [Out] out ItemValueResult result, [Out] out DiagnosticInfo diagnosticInfo)
        {
            StatusCode returnStatus = StatusCode.Bad;
            result = null;
            // Both outputs start null so every early return leaves them assigned.
            diagnosticInfo = null;

            // Only OperationMode.Online reaches the device; every other mode is served by the
            // offline device.
            if (context.OperationMode == OperationMode.Online)
            {
                if (_OnlineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Read : Failed to read parameters. Online Device is null.");
                    return returnStatus;
                }
                returnStatus = _OnlineDevice.Read(context, itemToRead,
              out result, out diagnosticInfo);
            }
            else
            {
                if (_OfflineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Read : Failed to read parameters. Offline Device is null.");
                    return returnStatus;
                }
                returnStatus = _OfflineDevice.Read(context, itemToRead,
              out result, out diagnosticInfo);
            }
            return returnStatus;
        }

        /// <summary>
        /// Reads a parameter from device or offline database
        /// </summary>
        /// <param name="context">OperationContext - Defines the operation Mode (via OperationMode) and Priority in which to perform the data Access</param>
        /// <param name="itemsToRead">Parameter tag name to be Read</param>
        /// <param name="results">ItemValueResult - Defines the observed value of the parameter as ItemValue</param>
        /// <param name="diagnosticInfoCollection">DiagnosticInfo - Additional Information for the result of the read operation.</param>
        /// <returns>StatusCode as Good on Success</returns>
        public StatusCode Read(OperationContext context, ItemCollection itemsToRead,
         [Out] out ItemValueResultCollection results, [Out] out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode returnStatus = StatusCode.Bad;
            results = null;
            diagnosticInfoCollection = null;

            // Same routing as the single-item overload; a missing device returns Bad with both
            // outputs null.
            if (context.OperationMode == OperationMode.Online)
            {
                if (_OnlineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Read : Failed to read parameters. Online Device is null.");
                    return returnStatus;
                }
                returnStatus = _OnlineDevice.Read(context, itemsToRead,
              out results, out diagnosticInfoCollection);

            }
            else
            {
                if (_OfflineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Read : Failed to read parameters. Offline Device is null.");
                    return returnStatus;
                }
                returnStatus = _OfflineDevice.Read(context, itemsToRead,
              out results, out diagnosticInfoCollection);
            }
            return returnStatus;
        }

        /// <summary>
        /// Performs asynchronous read.
        /// </summary>
        /// <param name="context">OperationContext - Defines the operation Mode (via OperationMode) and Priority in which to perform the data Access</param>
        /// <param name="itemsToRead">Parameter tag name to be Read</param>
        /// <param name="deviceReadcallback">Callback function which will be called after device layer got read response</param>
        /// <returns>async object</returns>
        public System.IAsyncResult ReadAsync(OperationContext context, ItemCollection itemsToRead,
         DeviceReadCallback deviceReadcallback)
        {
            // A null return means nothing was started and the callback will not be called.
            System.IAsyncResult result = null;

            if (context.OperationMode == OperationMode.Online)
            {
                if (_OnlineDevice == null)
                {
                    Log.Error(string.Format("DeviceDTMBase::ReadAsync : Failed to read the parameters from Online device. Online Device is null."));
                    return result;
                }
                result = _OnlineDevice.ReadAsync(context, itemsToRead,
                       deviceReadcallback);
            }
            else
            {
                if (_OfflineDevice == null)
                {
                    Log.Error(string.Format("DeviceDTMBase::ReadAsync : Failed to read the parameters from Offline device. Offline Device is null."));
                    return result;
                }
                result = _OfflineDevice.ReadAsync(context, itemsToRead,
                       deviceReadcallback);
            }
            return result;
        }

        /// <summary>
        /// Writes a parameter to device or offline database
        /// </summary>
        /// <param name="context">OperationContext - Defines the operation Mode (via OperationMode) and Priority in which to perform the data Access.</param>
        /// <param name="itemsToWrite">Item tag name and value to be set using ItemValue</param>
        /// <param name="results">ItemResultCollection - Defines the validity of the setting ( the echo write response)</param>
        /// <param name="diagnosticInfoCollection">DiagnosticInfo - Additional Information for the result of the read operation.</param>
        /// <returns>Status code as Good on Success</returns>
        public StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite,
         [Out] out ItemResultCollection results, [Out] out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode statusCode = StatusCode.Bad;
            results = null;
            diagnosticInfoCollection = null;
            // When the lock fails the caller gets an empty result collection rather than null.
            if (!LockDataSet())
            {
                Log.Error("DeviceDtmBase::Write: lock dataset failed");
                results = new ItemResultCollection();
                return statusCode;
            }
            // The lock is taken before the mode is checked, so offline writes also need the
            // dataset lock; LockDataSet counts a lock that is already held as success.
            if (context.OperationMode == OperationMode.Online)
            {
                if (_OnlineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Write :Failed to write parameters. Online Device is null.");
                    return statusCode;
                }
                statusCode = _OnlineDevice.Write(context, itemsToWrite,
              out results, out diagnosticInfoCollection);
                // Only a good online write marks the device modified; offline writes leave the
                // flag alone.
                if (StatusCode.IsGood(statusCode))
                {
                    _DataModifiedInDevice = true;
                }
            }
            else
            {
                if (_OfflineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Write : Failed to write parameters. Offline Device is null.");
                    return statusCode;
                }
                statusCode = _OfflineDevice.Write(context, itemsToWrite,
              out results, out diagnosticInfoCollection);                

            }
            return statusCode;
        }

        /// <summary>
        /// Writes a parameter to device or offline database
        /// </summary>
        /// <param name="context">OperationContext - Defines the operation Mode (via OperationMode) and Priority in which to perform the data Access.</param>
        /// <param name="itemToWrite">Item tag name and value to be set using ItemValue</param>
        /// <param name="result">Defines the validity of the setting ( the echo write response)</param>
        /// <param name="diagnosticInfo">DiagnosticInfo - Additional Information for the result of the read operation.</param>
        /// <returns>Status code as Good on Success</returns>
        public StatusCode Write(OperationContext context, ItemValue itemToWrite,
      [Out] out ItemResult result, [Out] out DiagnosticInfo diagnosticInfo)
        {
            StatusCode statusCode = StatusCode.Bad;
            result = null;
            diagnosticInfo = null;
            // Unlike the collection overload, a failed lock leaves the result null here.
            if (!LockDataSet())
            {
                Log.Error("DeviceDtmBase::Write:Failed to write parameters. lock dataset failed");
                return statusCode;
            }
            if (context.OperationMode == OperationMode.Online)
            {
                if (_OnlineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Write : Failed to write parameters. Online Device is null.");
                    return statusCode;
                }
                statusCode = _OnlineDevice.Write(context, itemToWrite,
              out result, out diagnosticInfo);
                if (StatusCode.IsGood(statusCode))
                {
                    _DataModifiedInDevice = true;
                }
            }
            else
            {
                if (_OfflineDevice == null)
                {
                    Log.Error("DeviceDTMBase::Write : Failed to write parameters. Offline Device is null.");
                    return statusCode;
                }
                statusCode = _OfflineDevice.Write(context, itemToWrite,
              out result, out diagnosticInfo);
            }
            return statusCode;
        }

        /// <summary>
        /// Performs asynchronous write.
        /// </summary>
        /// <param name="context">OperationContext - Defines the operation Mode (via OperationMode) and Priority in which to perform the data Access</param>
        /// <param name="itemsToWrite">Item tag name and value to be set using ItemValue</param>
        /// <param name="deviceWriteCallback">Callback function which will be called after device layer got write response</param>
        /// <returns>async object</returns>
        public System.IAsyncResult WriteAsync(OperationContext context, ItemValueCollection itemsToWrite,
         DeviceWriteCallback deviceWriteCallback)
        {
            System.IAsyncResult result = null;

            // No dataset lock is taken on this asynchronous path, unlike the two synchronous
            // writes.
            if (context.OperationMode == OperationMode.Online)
            {
                if (_OnlineDevice == null)
                {
                    Log.Error("DeviceDTMBase::WriteAsync : Failed to write parameters. Online Device is null.");
                    return result;
                }
                // Wraps the caller's callback so a good response marks the device modified before
                // the caller sees it; a null callback is allowed.
                result = _OnlineDevice.WriteAsync(context, itemsToWrite, (SOLRELIO.Client.WriteResponse response) =>
                {
                    if (StatusCode.IsGood(response.Status))
                    {
                        _DataModifiedInDevice = true;
                    }
                    if (deviceWriteCallback != null)
                    {
                        deviceWriteCallback(response);
                    }
                });
            }
            else
            {
                if (_OfflineDevice == null)
                {
                    Log.Error("DeviceDTMBase::WriteAsync : Failed to write parameters. Offline Device is null.");
                    return result;
                }
                // Offline writes hand the callback over unchanged, so they never set the modified
                // flag.
                result = _OfflineDevice.WriteAsync(context, itemsToWrite, deviceWriteCallback);
            }
            return result;
        }
        /// <summary>
        /// Maps a logical resource name such as GetFunctions or GetUserMessage to a file path
        /// through the database configuration; empty before Initialize loads it and after Dispose.
        /// </summary>
        public string GetResourcePath(string fileName)
        {
            if (_DataBaseConfiguration == null)
            {
                Log.Error("DeviceDTMBase::GetResourcePath : DataBase Configuration is NULL");
                return string.Empty;
            }
            return _DataBaseConfiguration.GetFilePath(fileName);
        }
        /// <summary>
        /// Gets the ActiveX view definition
        /// </summary>
        /// <param name="functionXml"></param>
        /// <returns></returns>
        public ActiveXViewDefinition GetActiveXViewDefinition(string functionXml)
        {
            ActiveXViewDefinition activeXView = null;

            // A function XML that does not parse gives -1, which is then looked up like any other
            // id.
            int functionCall = GetFunctionId(functionXml);
            FunctionViewDefinition definition = GetViewDefinition(functionCall);
            if (definition == null)
            {
                Log.Error(string.Format("DeviceDTMBase :: GetActiveXViewDefinition : Failed to get view definition for functionId {0}, View Definition is Null", functionCall));
                return activeXView;
            }
            // Copies the view's id, menu, mode and application id into the ActiveX definition that
            // GetApplicationData serializes for the frame.
            ActiveXViewDefinition viewDef = new ActiveXViewDefinition();
            viewDef.FunctionID = definition.FunctionId;
            viewDef.Menu = definition.Menu;
            // Enum.Parse throws when the configured Mode text is not an OperationMode name.
            viewDef.Mode = (OperationMode)Enum.Parse(typeof(OperationMode), definition.Mode);
            viewDef.ApplicationID = definition.ApplicationID;
            activeXView = viewDef;
            return activeXView;
        }

        /// <summary>
        /// Returns the first FunctionViewDefinition in the "views" section with a matching id, or
        /// null.
        /// </summary>
        private FunctionViewDefinition GetViewDefinition(int functionCode)
        {
            FunctionViewDefinition functionViewDefinition = null;
            Section configFileSection = _FunctionScreenConfiguration.GetSection("views");
            if (configFileSection == null || configFileSection.Children == null)
            {
                Log.Error(string.Format("DeviceDTMBase::GetViewDefinition: Failed to get Section {0}, configFileSection or children is Null", configFileSection));
                return functionViewDefinition;
            }
            // Children that are not FunctionViewDefinition are passed over instead of failing a
            // cast.
            IConfigurationElement configElement = configFileSection.Children.Where((IConfigurationElement C) =>
             {
                return C is FunctionViewDefinition && ((C as FunctionViewDefinition).FunctionId == functionCode);
             }).FirstOrDefault();

            if (configElement == null)
            {
                Log.Error(string.Format("DeviceDTMBase::GetViewDefinition: Failed to get the View Definition for the Section {0}", configFileSection));
                return functionViewDefinition;
            }
            functionViewDefinition = configElement as FunctionViewDefinition;
            return functionViewDefinition;
        }
        /// <summary>
        /// To Load a Function Screen Configuration file that map the methods to respective dll
        /// </summary>
        /// <returns></returns>
        protected bool LoadFunctionScreenConfiguration()
        {
            bool success = false;
            String configFilePath = SOLRELIO.Application.App.GetAbsoultePath("DTM\\ViewConfiguration.xml");
            // The new configuration replaces the earlier one even when this load fails, so a
            // failed reload leaves an unloaded configuration behind.
            _FunctionScreenConfiguration = new Configuration.Configuration();
            success = _FunctionScreenConfiguration.Load(configFilePath);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::LoadFunctionScreenConfiguration : Failed to load the View Configuration file."));
            }
            else
            {
                Log.Debug("DeviceDTMBase::LoadFunctionScreenConfiguration : Function and view mapping configuarion is loaded.");
            }

            return success;
        }

        /// <summary>
        /// Cancel the requests sent against the specified session ID
        /// </summary>
        /// <param name="sessionID"></param>
        /// <param name="ignoreWriteRequests"></param>
        public void CancelRequests(string sessionID, bool ignoreWriteRequests = true)
        {
            // Cancels on both devices and removes queued transactions for the session;
            // ignoreWriteRequests, true by default, is passed on unchanged to all three.
            if (_OnlineDevice != null)
            {
                _OnlineDevice.CancelRequests(sessionID, ignoreWriteRequests);
            }
            if (_OfflineDevice != null)
            {
                _OfflineDevice.CancelRequests(sessionID, ignoreWriteRequests);
            }
            if (_TransactionManager != null)
            {
                _TransactionManager.DequeueBySessionID(sessionID, ignoreWriteRequests);
            }
        }
        /// <summary>
        /// Expires cache
        /// </summary>
        /// <returns></returns>
        public bool ExpireCache()
        {
            bool result = false;
            if (_UploadDownloadInProgress)
            {
                return result;
            }
            // With no online device there is no cache to expire and the result stays false.
            if (_OnlineDevice != null)
            {
                result = _OnlineDevice.ExpireCache();
            }

            return result;
        }
        /// <summary>
        /// Expires cache for specific parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public bool ExpireCacheParameters(string parameters)
        {
            bool result = false;
            if (_UploadDownloadInProgress)
            {
                return result;
            }
            // parameters holds a List<string> of parameter names in the Serializer format.
            Object list = Serializer<List<string>>.Deserialize(parameters);
            // This condition is true only when list is null; a non-null object of another type is
            // caught by the cast check below.
            if (list == null && !(list is List<string>))
            {
                Log.Error("DeviceDTMBase::ExpireCachedParameters:Failed to expire the cache parmeters, failed to deserialize the parameter list");
                return result;
            }
            List<string> parameterNames = list as List<string>;
            if (parameterNames == null)
            {
                Log.Error("DeviceDTMBase::ExpireCachedParameters:Failed to expire the cache parmeters, failed to cast the parameterlist");
                return result;
            }
            if (_OnlineDevice != null)
            {
                result = _OnlineDevice.ExpireCacheParameters(parameterNames);
            }
            return result;
        }

        /// <summary>
        /// Stops the manager before disposing it and then drops the reference, so ExecuteCommand
        /// afterwards answers at once with the No Connection failure.
        /// </summary>
        protected void DisposeTransactionManager()
        {
            if (_TransactionManager != null)
            {
                _TransactionManager.Stop();
                _TransactionManager.Dispose();
                _TransactionManager = null;
            }
        }

        /// <summary>
        /// Builds the offline device
        /// </summary>
        /// <returns></returns>
        protected virtual bool BuildOfflineDevice()
        {
            // The base version builds nothing and reports success. IDtm_InitNew does not use this
            // result, while ReadFromStream stops loading when it is false.
            return true;
        }

        /// <summary>
        /// Builds the online device
        /// </summary>
        /// <returns></returns>
        protected virtual bool BuildOnlineDevice()
        {
            // The base version builds nothing and reports success;
            // IFdtCommunicationEvents_OnConnectResponse treats false as a failed connect and
            // releases online waiters.
            return true;
        }

        /// <summary>
        /// True only when both maps have the same count and every key exists with an equal value. A
        /// null value in the other map counts as equal.
        /// </summary>
        public bool CompareDtmParameters(Dictionary<string, string> currentDtmParameters, Dictionary<string, string> otherDtmParameters)
        {
            bool result = true;

            if (currentDtmParameters == null || otherDtmParameters == null)
            {
                Log.Error("DeviceDTMBase::CompareDtmParameters:Failed to compare the both dtmParameters, arguments are null");
                return false;
            }
            if (!currentDtmParameters.Count.Equals(otherDtmParameters.Count))
            {
                Log.Error("DeviceDTMBase::CompareDtmParameters:Failed to compare the both dtmParameters, count is not matching for both dtmParameters");
                return false;
            }
            foreach (var dtmParameter in currentDtmParameters)
            {
                string otherDTmParameterValue = string.Empty;
                // A key absent from the other map ends the loop with the result false.
                if (!otherDtmParameters.TryGetValue(dtmParameter.Key, out otherDTmParameterValue))
                {
                    result = false;
                    break;
                }
                // Example: current {A:"1"} against other {A:null} counts as equal, but current
                // {A:null} against other {A:"1"} is unequal, since "1" never equals null.
                if (otherDTmParameterValue != null && !otherDTmParameterValue.Equals(dtmParameter.Value))
                {
                    result = false;
                    break;
                }
                else
                {
                    continue;
                }
            }
            return result;
        }
        #endregion

        #region Dispose function

        /// <summary>
        /// Releases all the resources used while closing the DTM.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Devices are disconnected before disposal. The offline device is disposed with
        /// CurrentApplicationType.ISDTM set to true, and the flag is reset afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The events are dropped rather than set, so a thread already waiting on one keeps
                // waiting until its own timeout.
                if (_WaitForResponse != null)
                {
                    _WaitForResponse = null;
                }
                if (_ActiveXControlMap != null)
                {
                    _ActiveXControlMap.Clear();
                    _ActiveXControlMap = null;
                }
                if (_OfflineDevice != null)
                {
                    _OfflineDevice.Disconnect();
                    Common.CurrentApplicationType.ISDTM = true;
                    _OfflineDevice.Dispose();
                    Common.CurrentApplicationType.ISDTM = false;
                    _OfflineDevice = null;
                }

                if (_PersistAttributes != null)
                {
                    _PersistAttributes.Clear();
                    _PersistAttributes = null;
                }

                if (_OnlineDevice != null)
                {
                    _OnlineDevice.Disconnect();
                    _OnlineDevice.Dispose();
                    _OnlineDevice = null;
                }

                if (_OnlineEvent != null)
                {
                    _OnlineEvent = null;
                }

                if (_ReadRequestEvent != null)
                {
                    _ReadRequestEvent = null;
                }

                if (_AuditTrailEvents != null)
                {
                    _AuditTrailEvents = null;
                }

                if (_FdtContainer != null)
                {
                    _FdtContainer = null;
                }
                if (_FdtDialog != null)
                {
                    _FdtDialog = null;
                }

                // After this, GetResourcePath returns empty, so no resource template can load.
                if (_DataBaseConfiguration != null)
                {
                    _DataBaseConfiguration.Dispose();
                    _DataBaseConfiguration = null;
                }

                if (_UpdownloadCancelTokenSource != null)
                {
                    _UpdownloadCancelTokenSource = null;
                }

                if (_DeviceAccessCancelTokenSource != null)
                {
                    foreach (var token in _DeviceAccessCancelTokenSource)
                    {
                        if (token.Value != null)
                        {
                            var value = token.Value;
                            if (value != null)
                            {
                                value = null;
                            }
                        }
                    }
                }

                if (_ChannelConfiguration != null)
                {
                    _ChannelConfiguration = null;
                }
                if (_ChannelsDictionary != null)
                {
                    _ChannelsDictionary.Dispose();
                    _ChannelsDictionary = null;
                }
                if (_SupportedLanguages != null)
                {
                    _SupportedLanguages.Clear();
                    _SupportedLanguages = null;
                }

                if (_DataSetManager != null)
                {
                    _DataSetManager = null;
                }

                // After this the DtmInfo property returns null.
                if (_DtmInfo != null)
                {
                    _DtmInfo.Dispose();
                    _DtmInfo = null;
                }

                if (_GIT != null)
                {
                    _GIT.Dispose();
                    _GIT = null;
                }
            }
            // Runs on every Dispose call, including Dispose(false), and blocks until the full
            // collection finishes.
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
        #endregion

        #region Implements IDtmSingleDeviceDataAccess methods
        /// <summary>
        /// Cancels the single device data access request of the given invoke id
        /// </summary>
        /// <param name="invokeId"></param>
        /// <returns></returns>
        public bool IDtmSingleDeviceDataAccess_CancelRequest(string invokeId)
        {
            bool result = false;
            // The token exists only while the request's worker runs; once the worker removes it,
            // this returns false.
            CancellationTokenSource cancelTokenSource = GetSingleDeviceRequestToken(invokeId);
            if (cancelTokenSource != null)
            {
                Log.Debug("DeviceDtmBase::IDtmSingleDeviceDataAccess_CancelRequest: Upload/Download operation cancelled by User event");
                // Cancel only signals the token; the item list, read or write manager decides when
                // to stop.
                cancelTokenSource.Cancel();
                result = true;
            }
            else
            {
                Log.Debug("DeviceDTMBase::IDtmSingleDeviceDataAccess_CancelRequest: Upload/Download operation finished");
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Runs on a pool thread; the frame gets the result through the item list manager, not a
        /// return value.
        /// </summary>
        public void IDtmSingleDeviceDataAccess_ItemListRequest(string invokeId)
        {
            // Item lists are allowed in Configured and the communication states; Up, the Created
            // states, NewEnabled and Running are refused.
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmSingleDeviceDataAccess_ItemListRequest: One of the DTM State machine Failed, Current State = {0}", _DtmState));
                return;
            }
            // Only the next read request clears this flag again; write requests leave it as set
            // here.
            _IsReadItemListRequest = true;
            // The token is registered before the worker is queued, so a cancel can find it as soon
            // as this method returns.
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            AddSingleDeviceRequestToken(invokeId, cancelTokenSource);
            ThreadPool.QueueUserWorkItem((state) =>
            {
                ProcessItemListRequest(invokeId);
            });
        }

        /// <summary>
        /// _ReadRequestEvent is created before the worker is queued, so
        /// IDtm_PrepareToReleaseCommunication can wait for this read.
        /// </summary>
        public void IDtmSingleDeviceDataAccess_ReadRequest(string invokeId, string itemSelectionList)
        {
            // Cleared so a connect started by this read goes through device validation before
            // online waiters are released.
            _IsReadItemListRequest = false;
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            AddSingleDeviceRequestToken(invokeId, cancelTokenSource);
            _ReadRequestEvent = new AutoResetEvent(false);
            ThreadPool.QueueUserWorkItem((state) =>
            {
                ProcessReadRequest(invokeId, itemSelectionList);
            });
        }

        /// <summary>
        /// Registers the token and queues the write; like the read request, no DTM state check is
        /// made here.
        /// </summary>
        public void IDtmSingleDeviceDataAccess_WriteRequest(string invokeId, string itemList)
        {
            CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
            AddSingleDeviceRequestToken(invokeId, cancelTokenSource);
            ThreadPool.QueueUserWorkItem((state) =>
            {
                ProcessWriteRequest(invokeId, itemList);
            });
        }

        /// <summary>
        /// No connect step: the item list manager works with whatever connection exists. The token
        /// is removed only after the manager is disposed, so a cancel during Execute still finds
        /// it.
        /// </summary>
        private void ProcessItemListRequest(string invokeId)
        {
            CancellationTokenSource cancelTokenSource = GetSingleDeviceRequestToken(invokeId);
            SingleDeviceItemListManager itemListManager = new SingleDeviceItemListManager(this, invokeId);
            itemListManager.CancellationToken = cancelTokenSource.Token;
            using (itemListManager)
            {
                itemListManager.Execute();
            }
            RemoveSingleDeviceRequestToken(invokeId);
        }

        /// <summary>
        /// Parses the frame's selection XML into DTM item ids; returns null when the XML does not
        /// load, and callers pass that null on to the read manager.
        /// </summary>
        private List<string> GetDtmSelectionItemIDs(string itemSelectionList)
        {
            List<string> selectionItemIDs = null;
            SingleDeviceReadRequest readRequest = new SingleDeviceReadRequest(_FrameSchemaPath);
            bool success = readRequest.LoadXml(itemSelectionList);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::GetDtmSelectionItemIDs: Unable to load the SingleDeviceReadRequest SelectionList Xml resource {0}", itemSelectionList));
                return selectionItemIDs;
            }
            selectionItemIDs = readRequest.GetDtmItemSelectionList();
            return selectionItemIDs;
        }

        /// <summary>
        /// Starts a connection if none is running and waits up to ConnectionTimeOut; the read then
        /// runs with whatever connection state results.
        /// </summary>
        private void ProcessReadRequest(string invokeId, string itemSelectionList)
        {
            if (_ConnectionStatus != CommunicationStatus.Connected)
            {
                // A connect already under way is not restarted; the worker only waits for it.
                if (_DtmState != DTMState.GoingOnline)
                {
                    Log.Debug("DeviceDtmBase::ProcessReadRequest: _EventOnline Reseted");
                    HandleSetCommunication();
                }
                // Up to ConnectionTimeOut, 30000 ms by default, before the read manager runs.
                WaitForOnlineSignalEvent();
            }
            CancellationTokenSource cancelTokenSource = GetSingleDeviceRequestToken(invokeId);
            List<string> selectionItemIDs = GetDtmSelectionItemIDs(itemSelectionList);
            SingleDeviceReadRequestManager readRequestManager = new SingleDeviceReadRequestManager(this, invokeId);
            readRequestManager.DtmSelectionItemIDs = selectionItemIDs;
            readRequestManager.CancellationToken = cancelTokenSource.Token;
            readRequestManager.ConnectionState = _ConnectionStatus;
            using (readRequestManager)
            {
                readRequestManager.Execute();
            }
            RemoveSingleDeviceRequestToken(invokeId);
            if (_ReadRequestEvent != null)
            {
                // Signals any IDtm_PrepareToReleaseCommunication waiting for this read to end.
                _ReadRequestEvent.Set();
            }
            _ReadRequestEvent = null;
        }

        /// <summary>
        /// A duplicate invoke id keeps the first token and logs the error; the second request then
        /// shares the first one's token.
        /// </summary>
        private void AddSingleDeviceRequestToken(string invokeId, CancellationTokenSource token)
        {
            if (!_DeviceAccessCancelTokenSource.ContainsKey(invokeId))
            {
                _DeviceAccessCancelTokenSource.Add(invokeId, token);
                return;
            }
            Log.Error(string.Format("DeviceDTMBase::AddSingleDeviceRequestToken: Failed to add the CancellationToken {0}, _DeviceAccessCancelTokenSource pointer is Null", token));
        }

        /// <summary>
        /// Called by each worker when it finishes; an id that is not registered is only logged.
        /// </summary>
        private void RemoveSingleDeviceRequestToken(string invokeId)
        {
            if (_DeviceAccessCancelTokenSource.ContainsKey(invokeId))
            {
                _DeviceAccessCancelTokenSource.Remove(invokeId);
                return;
            }
            Log.Error("DeviceDTMBase::RemoveSingleDeviceRequestToken: Failed to Remove the CancellationToken {0}, _DeviceAccessCancelTokenSource pointer is Null");
        }

        /// <summary>
        /// Returns null for an unknown id. The three workers read .Token from the result directly,
        /// so their id must still be registered when they start.
        /// </summary>
        private CancellationTokenSource GetSingleDeviceRequestToken(string invokeId)
        {
            if (!_DeviceAccessCancelTokenSource.ContainsKey(invokeId))
            {
                return null;
            }
            return _DeviceAccessCancelTokenSource[invokeId];
        }

        private void ProcessWriteRequest(string invokeId, string itemList)
        {
            // Same connect-and-wait step as ProcessReadRequest.
            if (_ConnectionStatus != CommunicationStatus.Connected)
            {
                if (_DtmState != DTMState.GoingOnline)
                {
                    HandleSetCommunication();
                }
                WaitForOnlineSignalEvent();
            }
            Dictionary<string, string> itemsToWrite = GetItemsToWrite(itemList);
            // An empty or unparseable write list returns here without removing the token, so it
            // stays in the dictionary.
            if (itemsToWrite == null || itemsToWrite.Count <= 0)
            {
                Log.Error("DeviceDTMBase::ProcessWriteRequest: Failed to get itemsToWriteCollection, returning the items without grouping");
                return;
            }
            CancellationTokenSource cancelTokenSource = GetSingleDeviceRequestToken(invokeId);
            SingleDeviceWriteRequestManager writeRequestManager = new SingleDeviceWriteRequestManager(this, invokeId);
            writeRequestManager.WriteRequests = itemsToWrite;
            writeRequestManager.CancellationToken = cancelTokenSource.Token;
            writeRequestManager.ConnectionState = _ConnectionStatus;
            using (writeRequestManager)
            {
                writeRequestManager.Execute();
            }
            RemoveSingleDeviceRequestToken(invokeId);
        }

        /// <summary>
        /// Returns the item id to value pairs from the write XML, or null when the XML does not
        /// load.
        /// </summary>
        private Dictionary<string, string> GetItemsToWrite(string itemList)
        {
            SingleDeviceWriteRequest writeRequest = new SingleDeviceWriteRequest(_FrameSchemaPath);
            bool success = writeRequest.LoadXml(itemList);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::GetItemsToWrite: Unable to load the SingleDeviceWriteRequest Xml resource {0}", itemList));
                return null;
            }
            return writeRequest.WriteRequests;
        }
        #endregion

        #region Implements IDtmSingleInstanceDataAccess methods
        /// <summary>
        /// Builds the item list synchronously, with no token and no connect step.
        /// </summary>
        public string IDtmSingleInstanceDataAccess_GetItemList()
        {
            string itemListXml = string.Empty;
            // Guid.Empty is passed as the invoke id for these synchronous single-instance calls.
            using (SingleDeviceItemListManager itemListManager = new SingleDeviceItemListManager(this, Guid.Empty.ToString()))
            {
                itemListXml = itemListManager.BuildSingleDeviceItemListXml();
            }
            return itemListXml;
        }

        /// <summary>
        /// Served by the read manager's single-instance path and returned directly as XML, with no
        /// pool thread or connect.
        /// </summary>
        public string IDtmSingleInstanceDataAccess_Read(string itemSelectionList)
        {
            string readResponseXml = string.Empty;
            List<string> selectionItemIDs = GetDtmSelectionItemIDs(itemSelectionList);
            // A null selection list is only logged; the manager is still built with it.
            if (selectionItemIDs == null)
            {
                Log.Error("DeviceDTMBase::IDtmSingleInstanceDataAccess_Read: dtmSelectionItemIDs pointer is NULL");
            }
            using (SingleDeviceReadRequestManager readRequestManager = new SingleDeviceReadRequestManager(this, Guid.Empty.ToString()) { DtmSelectionItemIDs = selectionItemIDs })
            {
                readResponseXml = readRequestManager.BuildSingleInstanceReadResponseXml();
            }
            return readResponseXml;
        }

        /// <summary>
        /// A loadable but empty write list still builds a response here, whereas
        /// ProcessWriteRequest stops on an empty list.
        /// </summary>
        public string IDtmSingleInstanceDataAccess_Write(string itemList)
        {
            string writeResponseXml = string.Empty;
            Dictionary<string, string> itemsToWrite = GetItemsToWrite(itemList);
            if (itemsToWrite == null)
            {
                Log.Error("DeviceDTMBase::IDtmSingleInstanceDataAccess_Write: Failed to get itemsToWriteCollection, returning the items without grouping");
                return writeResponseXml;
            }
            using (SingleDeviceWriteRequestManager writeRequestManager = new SingleDeviceWriteRequestManager(this, Guid.Empty.ToString()) { WriteRequests = itemsToWrite })
            {
                writeResponseXml = writeRequestManager.BuildSingleDeviceWriteResponseXml();
            }
            return writeResponseXml;
        }

        /// <summary>
        /// Export ids map to variables through the device configuration; GetDeviceStatus asks for
        /// id "0".
        /// </summary>
        public VariableDefinition GetExportVariableDefinition(string exportItemId)
        {
            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceDTMBase::GetExportVariableDefinition: Failed to get Export VariableDefinition. FDA Configuration object is null");
                return null;
            }
            return _FDADeviceConfiguration.GetExportVariableDefinition(exportItemId);
        }
        #endregion

        #region Implements IDTM methods
        /// <summary>
        /// Reads the frame application version information
        /// </summary>
        /// <param name="frameInfo"></param>
        /// <returns></returns>
        public bool IDtm_HandleFrameInfo(string frameInfo)
        {
            FrameInformation frameInformation = new FrameInformation(_FrameSchemaPath);
            bool success = frameInformation.LoadXml(frameInfo);
            if (success && frameInformation != null)
            {
                _FdtMajorVersion = frameInformation.GetMajorVersion();
                _FdtMinorVersion = frameInformation.GetMinorVersion();
                _FdtReleaseVersion = frameInformation.GetReleaseVersion();
                _FdtBuildVersion = frameInformation.GetBuildVersion();
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_HandleFrameInfo.Failed to load the FrameInformation Xml Resource {0}", frameInfo));
            }
            // Returns true even when the XML does not load, leaving the four version fields as
            // they were (1, 2, 0 and 0 unless set before).
            return true;
        }

        /// <summary>
        /// Sets the system GUI label of the DTM instance
        /// </summary>
        /// <param name="systemGuiLabelXml"></param>
        /// <returns></returns>
        public bool IDtm_SetSystemGuiLabel(string systemGuiLabelXml)
        {
            // The label can be set only once per instance; later calls return false.
            if (!string.IsNullOrEmpty(_SystemGuiLabel))
            {
                Log.Info("DeviceDTMBase::IDtm_SetSystemGuiLabel: SystemGuiLabel already set for this DTM instance. Returning false");
                return false;
            }
            // Allowed from NewEnabled through the communication states; any other state, such as
            // Up, NewCreated or Zombie, is refused.
            if (_DtmState != DTMState.NewEnabled && _DtmState != DTMState.Running && _DtmState != DTMState.Configured &&
               _DtmState != DTMState.GoingOffline && _DtmState != DTMState.Online && _DtmState != DTMState.GoingOnline && _DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_SetSystemGuiLabel: State machine Failed, Current State = {0} and Returning False", _DtmState));
                return false;
            }
            SystemGUILabel guiLabel = new SystemGUILabel(_FrameSchemaPath);
            bool success = guiLabel.LoadXml(systemGuiLabelXml);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_SetSystemGuiLabel.Failed to load SystemGUILabel Xml Resource {0}", systemGuiLabelXml));
                return false;
            }
            _SystemGuiLabel = guiLabel.GetGuiLabel();
            return true;
        }

        /// <summary>
        /// Gets the device identification information for the requested device type
        /// </summary>
        /// <param name="request"></param>
        /// <param name="protocolId"></param>
        /// <returns></returns>
        public string IDtmInformation2_GetDeviceIdentificationInformation(string request, string protocolId)
        {
            string identificationXml = string.Empty;
            // The same states as IDtm_SetSystemGuiLabel are accepted.
            if (_DtmState != DTMState.NewEnabled && _DtmState != DTMState.Running && _DtmState != DTMState.Configured &&
               _DtmState != DTMState.GoingOffline && _DtmState != DTMState.Online && _DtmState != DTMState.GoingOnline && _DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmInformation2_GetDeviceIdentificationInformation: State machine failed, DTMState = {0}", _DtmState));
                return identificationXml;
            }
            DeviceType deviceTypeXmlSchema = new DeviceType(_FrameSchemaPath);
            bool success = deviceTypeXmlSchema.LoadXml(request);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmInformation2_GetDeviceIdentificationInformation: Failed to load deviceType xml schema {0}", request));
                return identificationXml;
            }
            string deviceTypeId = deviceTypeXmlSchema.GetDtmDeviceTypeID();
            // An empty device type id in the request is accepted; only a different, non-empty id
            // is rejected.
            if (!string.IsNullOrEmpty(deviceTypeId) && !deviceTypeId.Equals(_DtmDevTypeID))
            {
                Log.Error("DeviceDTMBase::IDtmInformation2_GetDeviceIdentificationInformation: deviceTypeId is not supported");
                ReportErrorToFrame("DTM deviceID is not supported; Not possible to send device identificationInformation");
                return identificationXml;
            }
            identificationXml = HandleDeviceIdentificationInformation(request, protocolId);
            return identificationXml;
        }

        /// <summary>
        /// Sets the system context when the DTM is instantiated.
        /// Any events from the DTM will call the device provided method using this system tag.
        /// </summary>
        /// <param name="systemTag"></param>
        /// <param name="container"></param>
        public bool IDtm_Environment(string systemTag, Jigfdt.Fdt100.IFdtContainer container)
        {

            // Only valid after InitNew or a persistence load, which leave NewCreated or
            // ExistingCreated.
            if ((_DtmState != DTMState.NewCreated) && (_DtmState != DTMState.ExistingCreated))
            {
                Log.Error(string.Format(" DeviceDTMBase::IDtm_Environment state machine failed, current state ={0}", _DtmState));
                return false;
            }

            // The system tag is stored before the container check, so a null container still
            // leaves it set.
            _SystemTag = systemTag;

            if (container == null)
            {
                Log.Error(" DeviceDTMBase::IDtm_Environment: Container is NULL");
                return false;
            }

            _FdtContainer = container;
            // The container and its event sink go into the GIT so worker threads can reach them.
            _GIT.RegisterInterfaceInGlobal(container, typeof(Jigfdt.Fdt100.IFdtContainer).GUID);
            // A container without IDtmEvents is refused after it has already been registered in
            // the GIT, and the state stays where it was.
            _DtmEvents = _FdtContainer as Jigfdt.Fdt100.IDtmEvents;
            if (_DtmEvents == null)
            {
                Log.Error(" DeviceDTMBase::IDtm_Environment: DTMEvents is NULL");
                return false;
            }

            _GIT.RegisterInterfaceInGlobal(_DtmEvents, typeof(Jigfdt.Fdt100.IDtmEvents).GUID);
            // Dialog and audit trail support are optional; a container without them still
            // initializes.
            _FdtDialog = container as Jigfdt.Fdt100.IFdtDialog;
            if (_FdtDialog == null)
            {
                Log.Error("DeviceDTMBase::IDtm_Environment: IFdtDialog is NULL");
            }

            _AuditTrailEvents = container as Jigfdt.Fdt100.IDtmAuditTrailEvents;
            if (_AuditTrailEvents == null)
            {
                Log.Error("DeviceDTMBase::IDtm_Environment : _AuditTrailEvents is NULL");
            }
            // Every XML helper depends on this path, so an empty one fails the whole call.
            _FrameSchemaPath = _FdtContainer.GetXmlSchemaPath();
            if (string.IsNullOrEmpty(_FrameSchemaPath))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_Environment : Could not get Schema path {0} from frame.", _FrameSchemaPath));
                return false;
            }
            Log.Debug(string.Format("DeviceDTMBase::IDtm_Environment: XML Schema Loaded from {0}", _FrameSchemaPath));

            // One dataset manager for this container and system tag; it backs LockDataSet,
            // UnlockDataSet and the container's lock events.
            _DataSetManager = new DataSetManager(_FdtContainer, _SystemTag);
            // NewCreated becomes NewEnabled, ready for IDtm_InitNew; ExistingCreated becomes
            // Running for an instance loaded from persistence.
            if (_DtmState == DTMState.NewCreated)
            {
                _DtmState = DTMState.NewEnabled;
            }
            else if (_DtmState == DTMState.ExistingCreated)
            {
                _DtmState = DTMState.Running;
            }
            return true;

        }

        /// <summary>
        /// Gets the parent DTM tag
        /// </summary>
        /// <returns>returns the parent tag</returns>
        public string GetParentDTMTag()
        {
            string parentDTMTag = string.Empty;
            // Walks from this DTM's node to its parent's system tag, fetches the parent DTM, and
            // reads the device tag out of the parent's parameter XML.
            Jigfdt.Fdt100.IFdtTopology topology = _FdtContainer as Jigfdt.Fdt100.IFdtTopology;
            if (topology == null)
            {
                Log.Error("DeviceDTMBase::GetParentDTMTag:Failed to get parent dtm tag, FDT Topology pointer is null");
                return parentDTMTag;
            }

            string parentNodeXml = topology.GetParentNodes(_SystemTag);
            if (string.IsNullOrEmpty(parentNodeXml))
            {
                Log.Error(string.Format("DeviceDTMBase::GetParentDTMTag:Failed to get parent dtm tag, parent node is null for the SystemTag {0}", _SystemTag));
                return parentDTMTag;
            }

            DTMParentTag parentTagXmlSchema = new DTMParentTag(_FrameSchemaPath);
            bool result = parentTagXmlSchema.LoadXml(parentNodeXml);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::GetParentDTMTag:Failed to get parent dtm tag, unable to load Parent Node xml {0}", parentNodeXml));
                return parentDTMTag;
            }

            string systemTag = parentTagXmlSchema.GetParentSystemTag();
            if (string.IsNullOrEmpty(systemTag))
            {
                Log.Error("DeviceDTMBase::GetParentDTMTag:Failed to get parent dtm tag, unable to get parentSytemTag");
                return parentDTMTag;
            }

            // Paired with ReleaseDtmForSystemTag near the end of the method on the paths that
            // reach it.
            Jigfdt.Fdt100.IDtm parentDTM = topology.GetDtmForSystemTag(systemTag);
            if (parentDTM == null)
            {
                Log.Error(string.Format("DeviceDTMBase::GetParentDTMTag:Failed to get parent dtm tag, unable to get parentDTM from the Parent System Tag {0}", systemTag));
                return parentDTMTag;
            }

            Jigfdt.Fdt100.IDtmParameter dtmParameter = parentDTM as Jigfdt.Fdt100.IDtmParameter;
            // A parent without IDtmParameter, or with empty parameters, gives an empty tag.
            if (dtmParameter != null)
            {
                string parameterXml = dtmParameter.GetParameters(string.Empty);
                if (!string.IsNullOrEmpty(parameterXml))
                {
                    ParentDtmInformation dtmInfo = new ParentDtmInformation(_FrameSchemaPath);
                    result = dtmInfo.LoadXml(parameterXml);
                    if (!result)
                    {
                        Log.Error("DeviceDTMBase::GetParentDTMTag:Failed to load the parent dtm Information XML");
                        return parentDTMTag;
                    }
                    parentDTMTag = dtmInfo.GetParentDeviceTag();
                }
            }
            if (topology != null)
            {
                topology.ReleaseDtmForSystemTag(systemTag);
                topology = null;
            }
            return parentDTMTag;
        }
        /// <summary>
        /// Gets the parent DTM communication channel
        /// </summary>
        /// <returns></returns>
        public string GetParentDTMChannel()
        {

            // Same walk as GetParentDTMTag; only the last step differs, reading the parent's
            // device channel instead of its tag.
            string parentDTMChannel = string.Empty;
            Jigfdt.Fdt100.IFdtTopology topology = _FdtContainer as Jigfdt.Fdt100.IFdtTopology;
            if (topology == null)
            {
                Log.Error("DeviceDTMBase::GetParentDTMChannel:Failed to get parent dtm tag, FDT Topology pointer is null");
                return parentDTMChannel;
            }

            string parentNodeXml = topology.GetParentNodes(_SystemTag);
            if (string.IsNullOrEmpty(parentNodeXml))
            {
                Log.Error(string.Format("DeviceDTMBase::GetParentDTMChannel:Failed to get parent dtm tag, parent node is null for the SystemTag {0}", _SystemTag));
                return parentDTMChannel;
            }

            DTMParentTag parentTagXmlSchema = new DTMParentTag(_FrameSchemaPath);
            bool result = parentTagXmlSchema.LoadXml(parentNodeXml);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::GetParentDTMChannel:Failed to get parent dtm tag, unable to load Parent Node xml {0}", parentNodeXml));
                return parentDTMChannel;
            }

            string systemTag = parentTagXmlSchema.GetParentSystemTag();
            if (string.IsNullOrEmpty(systemTag))
            {
                Log.Error("DeviceDTMBase::GetParentDTMChannel:Failed to get parent dtm tag, unable to get parentSytemTag");
                return parentDTMChannel;
            }

            Jigfdt.Fdt100.IDtm parentDTM = topology.GetDtmForSystemTag(systemTag);
            if (parentDTM == null)
            {
                Log.Error(string.Format("DeviceDTMBase::GetParentDTMChannel:Failed to get parent dtm tag, unable to get parentDTM from the Parent System Tag {0}", systemTag));
                return parentDTMChannel;
            }

            Jigfdt.Fdt100.IDtmParameter dtmParameter = parentDTM as Jigfdt.Fdt100.IDtmParameter;
            if (dtmParameter != null)
            {
                string parameterXml = dtmParameter.GetParameters(string.Empty);
                if (!string.IsNullOrEmpty(parameterXml))
                {
                    ParentDtmInformation dtmInfo = new ParentDtmInformation(_FrameSchemaPath);
                    result = dtmInfo.LoadXml(parameterXml);
                    if (!result)
                    {
                        Log.Error("DeviceDTMBase::GetParentDTMChannel:Failed to load the parent dtm Information XML");
                        return parentDTMChannel;
                    }
                    parentDTMChannel = dtmInfo.GetParentDeviceChannel();
                }
            }
            if (topology != null)
            {
                topology.ReleaseDtmForSystemTag(systemTag);
                topology = null;
            }
            return parentDTMChannel;
        }

        /// <summary>
        /// Signals DTM that the container is shutting down so that it can clean up.
        /// </summary>
        public bool IDtm_PrepareToRelease()
        {
            // Only NewEnabled, Configured or Destroyed may release; Running and the communication
            // states are refused.
            if ((_DtmState != DTMState.NewEnabled) && (_DtmState != DTMState.Configured) && (_DtmState != DTMState.Destroyed))
            {
                Log.Error(string.Format("DeviceDTMBase:IDtm_PrepareToRelease: State machine Failed : Current State = {0}", _DtmState));
                return false;
            }
            // Controls are closed first, while _DtmEvents still exists to carry the close
            // requests.
            CloseAllActiveXControls();
            if (_ChannelsDictionary != null)
            {
                _ChannelsDictionary.RemoveAll();
            }
            _DtmState = DTMState.Zombie;
            if (!_GIT.UnRegisterInterfaceFromGlobal(typeof(Jigfdt.Fdt100.IFdtContainer).GUID, true))
            {
                Log.Error("DeviceDtmBase::IDtm_PrepareToRelease: RevokeInterfaceFromGlobal failed for IFdtContainer while removing comm interface from GIT");
            }
            // The frame is told before Dispose, because Dispose drops the event sink and the
            // system tag would no longer reach it.
            OnPreparedToRelease();
            Dispose();
            Log.LeaveBlockMessage(string.Format("Leaving : DeviceDTMBase::NotifyPreparedToRelease"));
            return true;
        }

        /// <summary>
        /// Initializes DTM to default values based on the current device type ID.
        /// </summary>
        /// <param name="deviceType"></param>
        public bool IDtm_InitNew(string deviceType)
        {
            // Only a fresh instance that has passed IDtm_Environment can be initialized this way.
            if ((_DtmState != DTMState.NewEnabled))
            {
                Log.Error(string.Format("DeviceDTMBase:IDtm_InitNew. InitNew state machine failed, current state = {0}", _DtmState));
                return false;
            }

            // Goes on even when the XML does not load, so the getters below then read from the
            // unloaded schema.
            DeviceType deviceTypeXmlSchema = new DeviceType(_FrameSchemaPath);
            bool result = deviceTypeXmlSchema.LoadXml(deviceType);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_InitNew: Failed to load DtmInformation Xml Schema from {0}", deviceType));
            }
            else
            {
                Log.Debug(string.Format("DeviceDTMBase::IDtm_InitNew: DtmInformation Xml Schema is loaded. DeviceType Xml = {0}", deviceType));
            }
            _DtmInfo.SupportedProtocols = deviceTypeXmlSchema.GetSupportedBusCategories();
            if (_DtmInfo.SupportedProtocols == null || _DtmInfo.SupportedProtocols.Count <= 0)
            {
                Log.Error(string.Format("DeviceDtmBase::IDtm_InitNew: Protocol id not given by frame application. Invalid device configuration {0}", deviceType));
            }
            // With a null language list, IsLanguageSupported is always false and every
            // IDtm_SetLanguage call falls back to 0x0409.
            _SupportedLanguages = _DtmInfo.SupportedLanguages = deviceTypeXmlSchema.GetSupportedLanguages();
            _DeviceTag = _DtmInfo.Name = deviceTypeXmlSchema.GetDtmName();
            _DtmInfo.Date = deviceTypeXmlSchema.GetDtmDate();
            _DtmInfo.Version = deviceTypeXmlSchema.GetDtmVersion();
            _DtmInfo.Descriptor = deviceTypeXmlSchema.GetDeviceDescriptor();
            _DtmInfo.VendorName = deviceTypeXmlSchema.GetVendorName();
            _DtmInfo.DeviceTypeID = deviceTypeXmlSchema.GetDeviceTypeID();
            _DtmDevTypeIDVersion = _DtmInfo.DtmDevTypeIDVersion = deviceTypeXmlSchema.GetDtmDevTypeIDVersion().ToString();
            _DtmInfo.ManufacturerID = deviceTypeXmlSchema.GetManufacturerID();
            _DtmInfo.ClassificationID = deviceTypeXmlSchema.GetClassificationId();
            _DtmInfo.DeviceTypeInformation = deviceTypeXmlSchema.GetDeviceTypeInformation();
            // The state becomes Running before the devices are built, so a failed HandleInitNew
            // still leaves Running.
            _DtmState = DTMState.Running;
            _DtmDataState = DTMDataState.Default;
            // The result of BuildOfflineDevice is overwritten by HandleInitNew, so a failed
            // offline build does not stop initialization.
            result = BuildOfflineDevice();
            result = HandleInitNew(deviceTypeXmlSchema);
            if (result)
            {
                HandleInitializeChannel(ChannelType.DefaultChannel);
            }
            else
            {
                Log.Error("DeviceDTMBase::IDtm_InitNew: HandleInitNew is failed , returning false.");
            }
            // Returns true whatever the XML load and HandleInitNew results were.
            return true;
        }

        /// <summary>
        /// Configures FDA Device Type DTM by sending User name and other user detail of container using XML file.
        /// </summary>
        /// <param name="userInfo"></param>
        public bool IDtm_Config(string userInfo)
        {
            // Configuration follows InitNew or a load; both leave Running.
            if (_DtmState != DTMState.Running)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_Config: State machine failed, current state = {0} ", _DtmState));
                return false;
            }
            UserInformation userInformation = new UserInformation(_FrameSchemaPath);
            bool result = userInformation.LoadXml(userInfo);
            if (!result)
            {
                Log.Error(string.Format(" DeviceDTMBase::IDtm_Config: Config Failed to get user information from {0}", userInfo));
                return false;
            }
            Log.Debug(string.Format("DeviceDTMBase::IDtm_Config: UserInformation Xml is loaded. UserInformation Xml = {0}", userInfo));
            // Replaces any earlier user; this level decides downloads, parameter sets and stream
            // save or load.
            _DtmUser = new DtmUser(userInformation);
            // Configured is the state IDtm_SetCommunication needs before it accepts a real
            // communication pointer.
            _DtmState = DTMState.Configured;
            return true;
        }

        /// <summary>
        /// Sets communications for the device DTM.
        /// </summary>
        /// <param name="communication"></param>
        public bool IDtm_SetCommunication(Jigfdt.Fdt100.IFdtCommunication communication)
        {
            bool result = false;
            // A null pointer withdraws communication: the state is forced to CommunicationSet from
            // any state and the call returns true.
            if (communication == null)
            {
                Log.Error("DeviceDtmBase::IDtm_SetCommunication: Icommunication pointer is NULL");
                result = true;
                _Communication = null;
                _DtmState = DTMState.CommunicationSet;
                bool unRegisterInterface = _GIT.UnRegisterInterfaceFromGlobal(typeof(Jigfdt.Fdt100.IFdtCommunication).GUID);
                if (!unRegisterInterface)
                {
                    Log.Error(string.Format("DeviceDtmBase::IDtm_SetCommunicatio: Failed to unregister IFdtCommunication from InterfaceFromGlobal"));
                }
                return result;
            }
            // A real pointer is accepted only in Configured.
            if (_DtmState != DTMState.Configured)
            {
                Log.Error(string.Format("DeviceDtmBase::IDtm_SetCommunication: state machine failed, current state = {0}", _DtmState));
                return result;
            }
            // Registered in the GIT so worker threads can reach the interface, then a connect is
            // started at once.
            _Communication = communication;
            //register interface in Global
            _GIT.RegisterInterfaceInGlobal(communication, typeof(Jigfdt.Fdt100.IFdtCommunication).GUID);
            result = HandleSetCommunication();

            return result;
        }

        /// <summary>
        /// Called when is about to release the communication.
        /// Derived classes should override this function.
        /// </summary>
        public virtual bool IDtm_PrepareToReleaseCommunication()
        {
            // Set first so upload, download and validation workers running during the waits below
            // see it and skip device work.
            _PrepareToReleaseCalled = true;
            // A pending connect is given up to ConnectionTimeOut to finish before the state
            // decides whether a disconnect is needed.
            if (_DtmState == DTMState.GoingOnline)
            {
                WaitForOnlineSignalEvent();
            }
            if (_ReadRequestEvent != null)
            {
                // Waits with no real limit for a running single device read to finish.
                _ReadRequestEvent.WaitOne(int.MaxValue);
            }
            // Checked after the waits, so a connect that failed during them and left
            // CommunicationSet still passes.
            if (_DtmState != DTMState.GoingOffline && _DtmState != DTMState.Online && _DtmState != DTMState.GoingOnline && _DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: state machine Failed. Current state : {0}", _DtmState));
                return false;
            }
            // An upload or download still running refuses the release;
            // IDtmOnlineParameter_CancelAction clears this flag.
            if (_UploadDownloadInProgress)
            {
                Log.Error("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: Upload or Download in progress, unable to release communication and returning false ");
                return false;
            }
            if (_DtmEvents == null)
            {
                Log.Error("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: DTMEvents Pointer is NULL. Returning False. ");
                return false;
            }
            bool result = true;
            // Only GoingOnline and Online send a disconnect; CommunicationSet and GoingOffline go
            // straight to the frame notification.
            if (_DtmState == DTMState.GoingOnline || _DtmState == DTMState.Online)
            {
                string disConnectXml = PrepareDisconnectRequest();
                if (!string.IsNullOrEmpty(disConnectXml))
                {
                    if (_Communication == null)
                    {
                        Log.Error("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication : Communication is NULL. Returning false. ");
                        return false;
                    }
                    Log.Debug(string.Format("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: DisConnect Request Xml = {0}", disConnectXml));
                    // Created before the request so a fast disconnect response finds it to set.
                    _OfflineEvent = new AutoResetEvent(false);
                    // A fresh invoke id for each disconnect.
                    string guId = Guid.NewGuid().ToString();
                    try
                    {
                        result = _Communication.DisconnectRequest(guId, disConnectXml);
                    }
                    catch (Exception exception)
                    {
                        Log.ErrorException("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication:{0}", exception);
                    }
                    if (result)
                    {
                        Log.Debug("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: Disconnect request Processed Successfully.");
                    }
                    else
                    {
                        // When the disconnect cannot be sent, the offline event is released at
                        // once so IDtm_ReleaseCommunication does not wait out its timeout.
                        SetOfflineSignalEvent();
                        Log.Error("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: Disconnect request failed.");
                    }
                    // Gives the disconnect response a short head start before the frame is told
                    // communication is being released.
                    Thread.Sleep(750);
                }
                else
                {
                    Log.Error("DeviceDTMBase:: IDtm_PrepareToReleaseCommunication: disconnectXML is null");
                }
            }
            // The frame is notified and the status set NotConnected whatever the disconnect
            // result; the state itself is left to the disconnect response.
            OnPreparedToReleaseCommunication(_SystemTag);
            _ConnectionStatus = CommunicationStatus.NotConnected;
            OnFunctionChanged();
            return result;
        }

        /// <summary>
        /// After calling this function, it is guaranteed that any events being produced by the DTM have been handled
        /// and that the IFdtCommunication provided earlier is no longer valid.
        /// </summary>
        public bool IDtm_ReleaseCommunication()
        {

            // Waits up to DisConnectionTimeOut, 10000 ms by default, for the disconnect response;
            // returns at once when no disconnect was sent.
            WaitForOfflineSignalEvent();
            // A wrong state is only logged; the state is forced to Configured either way.
            if (_DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format(" DeviceDTMBase::IDtm_ReleaseCommunication: state machine failed, current state = {0} ", _DtmState));
            }
            _DtmState = DTMState.Configured;
            _GIT.UnRegisterInterfaceFromGlobal(typeof(Jigfdt.Fdt100.IFdtCommunication).GUID, true);
            _Communication = null;
            _ConnectionStatus = CommunicationStatus.NotConnected;
            OnFunctionChanged();
            return true;
        }

        /// <summary>
        /// Prepares the device DTM ready to be deleted if all resources are in place and ready to blow away.

        /// </summary>
        public bool IDtm_PrepareToDelete()
        {
            if (_DtmState != DTMState.Configured)
            {
                Log.Error(string.Format(" DeviceDTMBase::IDtm_PrepareToDelete: state machine failed, current state = {0} ", _DtmState));
                return false;
            }

            // Any registered ActiveX control blocks deletion.
            if (_ActiveXControlMap.Count > 0)
            {
                Log.Error(string.Format(" DeviceDTMBase::IDtm_PrepareToDelete: {0} is active", _ActiveXControlMap.Count));
                return false;
            }
            _DtmState = DTMState.Destroyed;
            _DtmDataState = DTMDataState.Zombie;
            return true;
        }

        /// <summary>
        /// Defines which language the container will be using in language neutral strings provided by the device DTM.
        /// </summary>
        /// <param name="languageId"></param>
        public bool IDtm_SetLanguage(int languageId)
        {
            // Example: with only 0x0409 in the list, a request for 0x0407 sets 0x0409 and returns
            // false.
            bool isLanguageSupported = false;
            if (IsLanguageSupported(languageId))
            {
                _LanguageID = languageId;
                Log.Debug(string.Format("DeviceDTMBase::IDtm_SetLanguage: Language has been changed to {0}", _LanguageID));
                isLanguageSupported = true;
            }
            else
            {
                _LanguageID = 0x409;// set default value as en_US
                Log.Error(string.Format("DeviceDTMBase::IDtm_SetLanguage: DTM does not support language ID {0} ", languageId));
            }

            if (_ResourceProvider == null)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_SetLanguage:Failed to load resource file for the language ID {0}. _resource provider object is null", _LanguageID));
                return isLanguageSupported;
            }
            
            return isLanguageSupported;

        }


        /// <summary>
        /// Gets information about which functions are available.
        /// </summary>
        /// <param name="operationPhaseXML"></param>
        /// <returns></returns>
        public string IDtm_GetFunctions(string operationPhaseXML)
        {

            // A pending connect is waited for so the chosen function file matches the connect
            // outcome.
            if (_DtmState == DTMState.GoingOnline)
            {
                WaitForOnlineSignalEvent();
            }
            string xml = string.Empty;
            if (_DtmState != DTMState.Running && _DtmState != DTMState.Configured &&
                _DtmState != DTMState.GoingOffline && _DtmState != DTMState.Online && _DtmState != DTMState.GoingOnline && _DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_GetFunctions: State machine failed, current state ={0} and returning Empty Xml ", _DtmState));
                return xml;
            }
            DTMGetFunctions dtm = new DTMGetFunctions(_FrameSchemaPath);
            bool result = dtm.LoadXml(operationPhaseXML);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_GetFunctions: Failed to load the operation phase xml {0}", operationPhaseXML));
                return xml;
            }
            Log.Debug("DeviceDTMBase::IDtm_GetFunctions: operation phase xml loaded successfully");

            // The phase must be present, but its value does not change which file is chosen.
            string operationId = dtm.GetOperationPhase();
            if (string.IsNullOrEmpty(operationId))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_GetFunctions: operationID {0} is not provided by frame application and returning Empty Xml", operationId));
                return xml;
            }
            
                // An unknown connection status keeps "GetFunctions".
                string filePath = "GetFunctions";
                switch (_ConnectionStatus)
                {
                    case CommunicationStatus.Connected:
                    Log.Info("DeviceDTMBase::IDtm_GetFunctions: Connection Status - Connected");
                    // Example: a connected DTM under a frame reporting release 0 loads
                    // GetFunctions1_2 instead of GetFunctions.
                    filePath = _FdtReleaseVersion != 0 ? "GetFunctions" : "GetFunctions1_2";
                        break;
                    case CommunicationStatus.InvalidDevice:
                    Log.Info("DeviceDTMBase::IDtm_GetFunctions: Connection Status - InvalidDevice");
                    filePath = "GetInvalidDeviceFunctions";
                        break;
                    case CommunicationStatus.NotConnected:
                case CommunicationStatus.Aborted:
                    Log.Info("DeviceDTMBase::IDtm_GetFunctions: Connection Status - Not Connected or Aborted");
                filePath = _FdtReleaseVersion != 0 ? "GetOfflineFunctions" : "GetOfflineFunctions1_2";
                        break;
                    default:
                        break;
                }
                // The chosen name is mapped to a file path, loaded and rebuilt as the XML returned
                // to the frame.
                string getFunctionPath = GetResourcePath(filePath);
                FdtXmlParser functionsXml = new FdtXmlParser(_FrameSchemaPath);
                result = functionsXml.LoadFromFile(getFunctionPath);
                if (!result)
                {
                    Log.Error(string.Format("DeviceDTMBase::IDtm_GetFunctions: Failed to load the function xml from path : {0}. Returning Empty Xml", getFunctionPath));
                    return xml;
                }
                xml = functionsXml.Build();
                Log.Debug(string.Format("DeviceDTMBase::IDtm_GetFunctions: returning Xml {0}", xml));
            
            return xml;


        }

        /// <summary>
        /// Asks the device DTM to invoke the function specified.
        /// </summary>
        /// <param name="functionXML"></param>
        /// <returns></returns>
        public bool IDtm_InvokeFunctionRequest(string invokeId, string functionXML)
        {
            // Always refuses; functions are not invoked through this call.
            return false;
        }
        /// <summary>
        /// Tells the device DTM that the container is allowed to show private dialogs on the screen.
        /// </summary>
        /// <param name="enabled"></param>
        /// <returns></returns>
        public bool IDtm_PrivateDialogEnabled(bool enabled)
        {
            // Private dialogs can be switched in Configured and the communication states only.
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format(" IDtmDeviceDTMBase::IDtm_PrivateDialogEnabled: State machine Failed. current DTM State = {0} ", _DtmState));
                return false;
            }
            Log.Debug(string.Format("DeviceDTMBase::IDtm_PrivateDialogEnabled: Private Dialog Enable State = {0}", enabled));
            _IsPrivateDialogEnabled = enabled;
            return true;
        }
        /// <summary>
        /// Hook for derived classes, given the loaded device type schema; true makes IDtm_InitNew
        /// initialize the default channel.
        /// </summary>
        protected virtual bool HandleInitNew(DeviceType deviceType)
        {
            return true;
        }

        /// <summary>
        /// Resets the release flag and the online event, then sends ConnectRequest. The response
        /// arrives later through OnConnectResponse. Any failure releases online waiters at once.
        /// </summary>
        protected bool HandleSetCommunication()
        {
            // Clearing the release flag lets uploads, downloads and validation do device work
            // again after an earlier release request.
            _PrepareToReleaseCalled = false;
            // The state drops to CommunicationSet first and becomes GoingOnline only inside the
            // try, so without a communication object it stays CommunicationSet.
            _DtmState = DTMState.CommunicationSet;
            //reset the online signal event
            _OnlineEvent = new AutoResetEvent(false);
            _CommunicationReference = string.Empty;

            //retrieve the connection request
            Jigfdt.Fdt100.IFdtCommunicationEvents communicationEvents = _GenericDtm as Jigfdt.Fdt100.IFdtCommunicationEvents;
            // The sink passed to ConnectRequest is the generic DTM cast to
            // IFdtCommunicationEvents, or null when it does not implement that interface.
            string connectionString = PrepareConnectionRequest();
            Log.Debug(string.Format("DeviceDTMBase::HandleSetCommunication: Connection Request Xml = {0}", connectionString));
            // A fresh invoke id for each connect.
            string guId = Guid.NewGuid().ToString();
            bool result = false;
            if (_Communication != null)
            {
                try
                {
                    _DtmState = DTMState.GoingOnline;
                    result = _Communication.ConnectRequest(communicationEvents, guId, _ProtocolID, connectionString);

                    // With FDT release 0 the call counts as sent even when ConnectRequest returns
                    // false, so only an exception reaches the failure path below.
                    if (_FdtReleaseVersion == 0)
                    {
                        if (!result)
                        {
                            _DtmState = DTMState.CommunicationSet;
                        }
                        result = true;
                    }
                }
                catch (Exception e)
                {
                    result = false;//should assign false explicitly for devices already implementing connectrequest.no impact.
                    Log.Error(string.Format("DeviceDTMBase::HandleSetCommunication: ConnectRequest throws exception {0}", e));
                }
                if (!result)
                {
                    Log.Error(string.Format("DeviceDTMBase::HandleSetCommunication: ConnectRequest Failed Result = {0}", result));
                    _DtmState = DTMState.CommunicationSet;
                    ConnectionStatus = CommunicationStatus.NotConnected;
                    SetOnlineSignalEvent();
                }
            }
            else
            {
                Log.Error("DeviceDtmBase::HandleSetCommunication: Communication pointer is Null");
                _ConnectionStatus = CommunicationStatus.NotConnected;
            }
            // The frame is told to refresh its function list after each connect attempt, whatever
            // the result.
            OnFunctionChanged();
            return result;
        }
        /// <summary>
        /// Closes all ActiveXControls current DTM.
        /// </summary>
        private void CloseAllActiveXControls()
        {
            // The loop runs at most this starting count, so close attempts are bounded even if
            // controls stay registered.
            int activeXCount = _ActiveXControlMap.Count;

            if (activeXCount <= 0)
            {
                Log.Debug(string.Format("DeviceDTMBase::CloseAllActiveXControls ===> ActiveXList count is less than or equal to zero"));
            }

            while (activeXCount > 0)
            {
                activeXCount--;
                // Keys are taken from the front, and the map is not shrunk here, so a control that
                // stays registered is seen on every pass.
                string keyName = _ActiveXControlMap.Keys.FirstOrDefault();
                if (string.IsNullOrEmpty(keyName))
                    continue;
                IDeviceDTMActiveXControl axCtrl = _ActiveXControlMap[keyName];
                if (axCtrl == null)
                {
                    Log.Error(string.Format("DeviceDTMBase::CloseAllActiveXControls ===> axCtrl ActiveX Information is NULL"));
                    continue;
                }
                // send fdtxevents to frame that activeX is closed.
                CloseActiveXControlByInvokeID(keyName);
                // A control still registered after the close request gets an application-closed
                // event.
                if (_ActiveXControlMap.ContainsKey(keyName))
                {
                    OnApplicationClosed(keyName);
                }
            }
            _ActiveXControlMap.Clear();

        }

        /// <summary>
        /// Closes all ActiveX controls by passing their invoke id
        /// </summary>
        /// <param name="activeXID"></param>
        protected void CloseActiveXControlByInvokeID(string activeXID)
        {
            Log.EnterBlockMessage("Entering : DeviceDTMBase::CloseActiveXControlByInvokeID");
            if (_DtmEvents == null)
            {
                Log.Error("DeviceDTMBase::CloseActiveXControlByInvokeID : DtmEvents is NULL. Not able to close the ActiveX control.");
                return;
            }
            // Close requests go through the event sink cast to IFdtActiveX; a container without it
            // closes nothing.
            Jigfdt.Fdt100.IFdtActiveX fdtActiveX = _DtmEvents as Jigfdt.Fdt100.IFdtActiveX;
            if (fdtActiveX == null)
            {
                Log.Error("DeviceDTMBase::CloseActiveXControlByInvokeID : IFdtActiveX is NULL. Not able to close the ActiveX control.");
                return;
            }
            bool success = fdtActiveX.CloseActiveXControlRequest(activeXID);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::CloseActiveXControlByInvokeID: CloseActiveXControlRequest failed for : {0}", activeXID));
                return;
            }
            Log.LeaveBlockMessage("Leaving : DeviceDTMBase::CloseActiveXControlByInvokeID");
        }

        /// <summary>
        /// Checks whether the given language is supported by the DTM
        /// </summary>
        /// <param name="languageId">Language ID to check.</param>
        private bool IsLanguageSupported(int languageId)
        {
            // Needs a list of long, so languageId is widened before Contains compares it.
            return _SupportedLanguages != null && _SupportedLanguages.Contains(languageId);
        }

        /// <summary>
        /// Waits for the online signal to completed
        /// </summary>
        protected void WaitForOnlineSignalEvent()
        {
            // No event means no connect is pending, so the call returns at once.
            if (_OnlineEvent != null)
            {
                // Returns on the signal or the timeout without telling which, so callers that care
                // check _ConnectionStatus or _DtmState afterwards.
                _OnlineEvent.WaitOne(_ConnectionTimeOut);
            }
        }
        /// <summary>
        /// Waits for the offline signal 
        /// </summary>
        protected void WaitForOfflineSignalEvent()
        {
            // Same pattern for the disconnect, bounded by DisConnectionTimeOut.
            if (_OfflineEvent != null)
            {
                _OfflineEvent.WaitOne(_DisConnectionTimeOut);
            }
        }
        #endregion

        #region Implements IFdtCommunicationEvents2 methods
        /// <summary>
        /// The connect response is handled before the parent version fields are filled in, so code
        /// running from that handler sees the old parent versions.
        /// </summary>
        public void IFdtCommunicationEvents2_OnConnectResponse2(string invokeId, string parentinformation, string response)
        {
            IFdtCommunicationEvents_OnConnectResponse(invokeId, response);
            HandleParentInformation(parentinformation);
        }

        private void HandleParentInformation(string parentInformation)
        {
            // A parse failure keeps the previous parent version values.
            ParentInformation parentInformationSchema = new ParentInformation(_FrameSchemaPath);
            bool success = parentInformationSchema.LoadXml(parentInformation);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::HandleParentInformation: Failed to load ParentInformation Xml resource {0}", parentInformation));
                return;
            }
            _ParentMajorVersion = parentInformationSchema.GetMajorVersion();
            _ParentMinorVersion = parentInformationSchema.GetMinorVersion();
            _ParentReleaseVersion = parentInformationSchema.GetReleaseVersion();
            _ParentBuildVersion = parentInformationSchema.GetBuildVersion();
        }
        #endregion

        #region Implements IDtmOnlineDiagnosis methods
        /// <summary>
        /// Compares the offline values of the DTM with the values in the device
        /// </summary>
        /// <returns>Compare result xml</returns>
        public virtual string IDtmOnlineDiagnosis_Compare()
        {
            StatusCode status;
            string compareXml = string.Empty;
            if ((_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: State machine Failed, Current State = {0},Returning Empty string", _DtmState));
                return compareXml;
            }
            OnlineCompare onlineCompare = new OnlineCompare(_FrameSchemaPath);
            string compareFilePath = GetResourcePath("GetOnlineCompare");
            bool success = onlineCompare.LoadFromFile(compareFilePath);
            // A nested dispatcher frame lets the calling thread keep pumping messages while each
            // device read runs on a pool thread.
            DispatcherFrame dispatcherFrame = new DispatcherFrame(true);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Failed to load {0} file", compareFilePath));
                return compareXml;
            }
            if (_DtmState == DTMState.GoingOnline)
            {
                WaitForOnlineSignalEvent();
            }
            bool valuesDiffer = false;
            int statusEntryIndex = 0;
            if (_ConnectionStatus == CommunicationStatus.Connected)
            {
                // The upload items are the set compared; an empty set leads straight to the equal
                // flag below.
                ItemCollection itemsToCompare = GetUploadItemCollection();
                if (itemsToCompare != null && itemsToCompare.Count > 0)
                {
                    ItemValueResultCollection offlineResults = null;
                    DiagnosticInfoCollection diagnosticInfoCollection = null;
                    // A default OperationContext is read from the offline store; these values are
                    // the DTM side of the comparison.
                    status = Read(new OperationContext(), itemsToCompare, out offlineResults, out diagnosticInfoCollection);
                    if (StatusCode.IsGood(status))
                    {
                        foreach (ItemValueResult offlineValue in offlineResults)
                        {
                            if (offlineValue == null)
                            {
                                continue;
                            }
                            // Reset before each item so ExitFrame keeps the frame running until
                            // that item's worker clears it.
                            _IsContinue = true;
                            VariableDefinition variable = GetVariableDefinition(offlineValue.Name);
                            if (variable == null)
                            {
                                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: VariableDefinition is Null for ItemName = {0}", offlineValue.Name));
                            }
                            else if (variable.StorageType.Equals("Dynamic"))
                            {
                                Log.Debug(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Variable {0} is dynamic. It cann't be compare", offlineValue.Name));
                            }
                            else
                            {
                                ItemValueResult itemValue = null;
                                DiagnosticInfo diagInfo = null;
                                OperationContext context = new OperationContext() { Priority = 1, OperationMode = OperationMode.Online };
                                Item itemToRead = new Item(offlineValue.Name);
                                // Each item's device read runs on a pool thread; status, itemValue
                                // and diagInfo are written there and read here after the frame
                                // ends.
                                ThreadPool.QueueUserWorkItem((state) =>
                                {
                                    status = Read(context, itemToRead, out itemValue, out diagInfo);
                                    dispatcherFrame.Continue = false;
                                    _IsContinue = false;
                                });
                                // ExitFrame copies _IsContinue into the frame, so a read that has
                                // already finished lets PushFrame return without pumping.
                                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Normal, new DispatcherOperationCallback(ExitFrame), dispatcherFrame);
                                // Pumps messages until the worker clears Continue; the same frame
                                // object serves every item.
                                Dispatcher.PushFrame(dispatcherFrame);
                                if (StatusCode.IsGood(status))
                                {
                                    string deviceValue = string.Empty;
                                    string dtmValue = string.Empty;
                                    if (variable.DataType.Equals("Float"))
                                    {
                                        // Floats are compared at two decimals, for example 1.004
                                        // and 1.001 both give "1.00" and count as equal.
                                        deviceValue = itemValue.Value == null ? string.Empty : string.Format("{0:0.00}", itemValue.Value);
                                        dtmValue = offlineValue.Value == null ? string.Empty : string.Format("{0:0.00}", offlineValue.Value);
                                    }
                                    else
                                    {
                                        deviceValue = itemValue.Value == null ? string.Empty : itemValue.Value.ToString();
                                        dtmValue = offlineValue.Value == null ? string.Empty : offlineValue.Value.ToString();
                                    }
                                    if (!deviceValue.Equals(dtmValue))
                                    {
                                        valuesDiffer = true;
                                        string statusText = string.Format("Dtm value = {0}, Device value = {1}", dtmValue, deviceValue);
                                        onlineCompare.SetStatusEntry(statusEntryIndex++, itemValue.Name, statusText);
                                    }
                                }
                                else
                                {
                                    // The first failed device read stops the comparison and
                                    // reports a communication error.
                                    onlineCompare.SetCommunicationError("unknownError", "communication error data exchange not possible");
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Log.Error("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Offline Item Read Failed");
                    }
                }
                else
                {
                    Log.Error("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: DTM doesn't have items to compare");
                }
                // Equal is set whenever no differing item was recorded, including when there was
                // nothing to compare.
                if (!valuesDiffer)
                {
                    onlineCompare.SetStatusFlag("equal");
                    Log.Debug("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Values are equal");
                }
                else
                {
                    Log.Debug("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Values are not equal");
                }
            }
            else
            {
                Log.Debug(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare: Connection Status = {0}, returning compare result with communication error", _ConnectionStatus.ToString()));
                string errorType = "unknownError";
                // NotConnected maps to noConnection, Aborted to abort, and any other status to
                // unknownError; the system tag is passed as the error text.
                if (_ConnectionStatus == CommunicationStatus.NotConnected)
                {
                    errorType = "noConnection";
                }
                else if (_ConnectionStatus == CommunicationStatus.Aborted)
                {
                    errorType = "abort";
                }
                onlineCompare.SetCommunicationError(errorType, _SystemTag);
            }
            compareXml = onlineCompare.Build();
            Log.Info(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_Compare:Compare result Xml ={0}", compareXml));
            return compareXml;
        }

        /// <summary>
        /// Dispatcher callback that stops the nested frame once _IsContinue has been cleared.
        /// </summary>
        protected object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = _IsContinue;
            return null;
        }

        /// <summary>
        /// Gets the device status xml
        /// </summary>
        /// <returns></returns>
        public string IDtmOnlineDiagnosis_GetDeviceStatus()
        {
            string deviceStatusXml = string.Empty;
            if ((_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_GetDeviceStatus: State machine Failed, Current State = {0},Returning Empty string", _DtmState));
                return deviceStatusXml;
            }
            DeviceStatus deviceStatus = new DeviceStatus(_FrameSchemaPath);
            string statusFilePath = GetResourcePath("GetDeviceStatus");
            bool success = deviceStatus.LoadFromFile(statusFilePath);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_GetDeviceStatus: Failed to load {0} file,Returning Empty string", statusFilePath));
                return deviceStatusXml;
            }
            // Defaults report an error and no device-initiated communication; only a good status
            // read while connected changes both.
            string statusFlag = "error";
            string deviceInitiatedCommunication = "0";
            if (_ConnectionStatus == CommunicationStatus.Connected)
            {
                StatusCode status = GetDeviceStatus();
                if (StatusCode.IsGood(status))
                {
                    statusFlag = "ok";
                    deviceInitiatedCommunication = "1";
                }
            }
            else
            {
                // Not connected: releases any waiter on the online event so it does not wait out
                // the timeout.
                SetOnlineSignalEvent();
                Log.Debug(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_GetDeviceStatus: Connection Status {0}, returning device status xml with error.", _ConnectionStatus.ToString()));
            }
            deviceStatus.SetDeviceInitiatedCommunication(deviceInitiatedCommunication);
            deviceStatus.SetStatusFlag(statusFlag);
            deviceStatusXml = deviceStatus.Build();
            Log.Debug(string.Format("DeviceDTMBase::IDtmOnlineDiagnosis_GetDeviceStatus: Device Status Xml = {0}", deviceStatusXml));
            return deviceStatusXml;
        }

        /// <summary>
        /// Reads the device status from the device
        /// </summary>
        /// <returns></returns>
        protected virtual StatusCode GetDeviceStatus()
        {
            StatusCode status = StatusCode.Bad;
            // Export id "0" names the device status variable in the device configuration.
            VariableDefinition variable = GetExportVariableDefinition("0");
            if (variable == null)
            {
                Log.Error("DeviceDTMBase::GetDeviceStatus: Failed to get Device status.ID 0 not defined in Export Section");
                return status;
            }
            Item item = new Item() { Name = variable.Name };
            ItemValueResult itemValueResult = null;
            DiagnosticInfo diagnosticInfo = null;
            OperationContext context = new OperationContext() { OperationMode = OperationMode.Online, Priority = 1 };
            status = Read(context, item, out itemValueResult, out diagnosticInfo);
            if (StatusCode.IsGood(status) && itemValueResult != null && itemValueResult.Value != null)
            {
                // The value text must be exactly "Good"; anything else, including "good", gives
                // Bad.
                status = itemValueResult.Value.ToString() == "Good" ? StatusCode.Good : StatusCode.Bad;
            }
            return status;
        }
        #endregion

        #region Implements IDtmOnlineParameter methods
        public bool IDtmOnlineParameter_CancelAction(string invokeId)
        {
            bool result = false;
            if ((_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineParameter_CancelAction: State machine Failed, Current State = {0} and Returning false", _DtmState));
                return result;
            }
            if (_UpdownloadCancelTokenSource != null)
            {
                // Cancels the token the worker holds and clears the in-progress flag at once, so
                // release and cache expiry are no longer refused.
                _UpdownloadCancelTokenSource.Cancel();
                _UploadDownloadInProgress = false;
                result = true;
                Log.Debug("DeviceDTMBase::IDtmOnlineParameter_CancelAction: Upload/Download operation Canceled");
            }
            else
            {
                Log.Error("DeviceDTMBase::IDtmOnlineParameter_CancelAction: _UpdownloadCancelTokenSource is null, Not possible to cancel Upload/Download operation");
            }
            return result;
        }

        /// <summary>
        /// Allowed in online states only, and not for observer or operator users or while a method
        /// runs. The download runs on a pool thread and true means it was started.
        /// </summary>
        public bool IDtmOnlineParameter_DownloadRequest(string invokeId, string parameterPath)
        {
            // Reset before any check, so even a refused request clears the modified flag.
            _DataModifiedInDevice = false;
            if ((_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineParameter_DownloadRequest: State machine Failed, Current State = {0} and Returning false", _DtmState));
                return false;
            }
            if (IsMethodProgress)
            {
                ShowUserDialog(string.Empty, string.Empty, "Method is in progress!!!", MessageButtons.buttonsOk.ToString(), MessageDefault.buttonOk.ToString());
                return false;
            }
            if (_DtmUser == null)
            {
                Log.Error("DeviceDtmBase::IDtmOnlineParameter_DownloadRequest: _DtmUser pointer is Null");
                return false;
            }
            if (_DtmUser.UserLevel == FDTUserLevel.observer || _DtmUser.UserLevel == FDTUserLevel.@operator)
            {
                ReportErrorToFrame(" Dtm User Level is Observer.Data exchange impossible!!!");
                Log.Error(string.Format("DeviceDtmBase::IDtmOnlineParameter_DownloadRequest: User Level observer or Operator, Download is not possible."));
                return false;
            }
            if (_Communication == null)
            {
                Log.Error("DeviceDTMBase:: IDtmOnlineParameter_DownloadRequest: Communication is NULL,Returning false.");
                return false;
            }
            // A new source replaces any earlier one; CancelAction reaches only the latest.
            _UpdownloadCancelTokenSource = new CancellationTokenSource();
            // The token is taken before queuing, so the worker keeps it even after
            // CloseUploadDownloadRequest drops the source.
            CancellationToken updownloadCancelToken = _UpdownloadCancelTokenSource.Token;
            ThreadPool.QueueUserWorkItem((state) =>
            {
                ProcessDownloadRequest(invokeId, updownloadCancelToken);
            });
            Log.Debug("DeviceDTMBase:: IDtmOnlineParameter_DownloadRequest: Download operation Started.");
            return true;
        }

        /// <summary>
        /// Unlike download, no user level is checked before an upload.
        /// </summary>
        public bool IDtmOnlineParameter_UploadRequest(string invokeId, string parameterPath)
        {
            bool result = false;
            _DataModifiedInDevice = false;
            if ((_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmOnlineParameter_UploadRequest: State machine Failed, Current State = {0},Returning false", _DtmState));
                return result;
            }
            if (IsMethodProgress)
            {
                ShowUserDialog(string.Empty, string.Empty, "Method is in progress!!!", MessageButtons.buttonsOk.ToString(), MessageDefault.buttonOk.ToString());
                return result;
            }
            if (_Communication == null)
            {
                Log.Error("DeviceDTMBase::IDtmOnlineParameter_UploadRequest: Communication is NULL,Returning false");
                return result;
            }
            // Same token handling as the download request.
            _UpdownloadCancelTokenSource = new CancellationTokenSource();
            CancellationToken uploadCancelToken = _UpdownloadCancelTokenSource.Token;
            ThreadPool.QueueUserWorkItem((state) =>
            {
                ProcessUploadRequest(invokeId, uploadCancelToken);
            });
            Log.Debug("DeviceDTMBase:: IDtmOnlineParameter_UploadRequest: Upload operation Started.");
            return true;
        }

        /// <summary>
        /// The managers are disposed when Start returns, so Start must finish its work before
        /// returning.
        /// </summary>
        protected virtual void StartDownload(string invokeId, CancellationToken cancelToken)
        {
            DownloadManager downloadManager = new DownloadManager();
            downloadManager.Dtm = this;
            downloadManager.InvokeID = invokeId;
            downloadManager.SystemTag = _SystemTag;
            using (downloadManager)
            {
                downloadManager.Start(cancelToken);
            }
        }

        /// <summary>
        /// Same pattern as StartDownload, with the upload manager.
        /// </summary>
        protected virtual void StartUpload(string invokeId, CancellationToken cancelToken)
        {
            UploadManager uploadManager = new UploadManager();
            uploadManager.Dtm = this;
            uploadManager.InvokeID = invokeId;
            uploadManager.SystemTag = _SystemTag;
            using (uploadManager)
            {
                uploadManager.Start(cancelToken);
            }
        }

        /// <summary>
        /// Connects if needed and waits for it. A release request during the wait ends the download
        /// and reports it as successful.
        /// </summary>
        protected virtual bool ProcessDownloadRequest(string invokeId, CancellationToken cancelToken)
        {
            _UploadDownloadInProgress = true;
            if (_ConnectionStatus != CommunicationStatus.Connected)
            {
                // A connect already under way is waited for, and only if still not connected is a
                // new one started and waited for, so this can block for two connection timeouts,
                // 60 s with the defaults.
                if (_DtmState == DTMState.GoingOnline)
                {
                    WaitForOnlineSignalEvent();
                }
                if (_ConnectionStatus != CommunicationStatus.Connected)
                {
                    Log.Debug("DeviceDTMBase::ProcessDownloadRequest: _EventOnline Reseted");
                    HandleSetCommunication();
                    WaitForOnlineSignalEvent();
                }
            }
            // Release takes priority: the download is finished and the frame is told success
            // without any data being sent.
            if (_PrepareToReleaseCalled)
            {
                OnDownloadFinished(invokeId, true);
                CloseUploadDownloadRequest();
                return true;
            }
            if (_ConnectionStatus != CommunicationStatus.Connected)
            {
                Log.Error(string.Format("DeviceDTMBase::ProcessDownloadRequest: Communication not estabilished,Data exchange impossible!!!"));
                ReportErrorToFrame("Communication state is not set, data exchange impossible!!!");
                OnDownloadFinished(invokeId, false);
                CloseUploadDownloadRequest();
                return true;
            }
            // Ends a download cancelled during the connect wait, without calling
            // OnDownloadFinished.
            if (cancelToken.IsCancellationRequested)
            {
                Log.Debug("DownloadManager::Start: Download operation cancelled by the user.");
                CloseUploadDownloadRequest();
                return true;
            }
            StartDownload(invokeId, cancelToken);
            // AllDataLoaded is set after StartDownload returns, whatever the manager achieved.
            _DtmDataState = DTMDataState.AllDataLoaded;
            CloseUploadDownloadRequest();
            return true;
        }

        /// <summary>
        /// Unlike download, the dataset must also be locked before the upload starts.
        /// </summary>
        protected virtual bool ProcessUploadRequest(string invokeId, CancellationToken cancelToken)
        {
            _UploadDownloadInProgress = true;
            if (_ConnectionStatus != CommunicationStatus.Connected)
            {
                // Unlike download, a pending connect is not followed by a second attempt; one wait
                // decides.
                if (_DtmState != DTMState.GoingOnline)
                {
                    HandleSetCommunication();
                    Log.Debug("DeviceDTMBase::ProcessUploadRequest: Initializing the communication");
                }
                WaitForOnlineSignalEvent();
            }
            if (_ConnectionStatus != CommunicationStatus.Connected)
            {
                Log.Error(string.Format("DeviceDTMBase::ProcessUploadRequest: Communication not estabilished, data exchange impossible!!!"));
                ReportErrorToFrame("Communication state is not set, data exchange impossible!!!");
                OnUploadFinished(invokeId, false);
                CloseUploadDownloadRequest();
                return true;
            }
            // An already locked dataset counts as locked.
            if (!LockDataSet())
            {
                Log.Error(string.Format("DeviceDTMBase::ProcessUploadRequest: Unable to Lock DataSet, DataExchange not possible."));
                OnUploadFinished(invokeId, false);
                CloseUploadDownloadRequest();
                return false;
            }
            StartUpload(invokeId, cancelToken);
            CloseUploadDownloadRequest();
            return true;
        }

        /// <summary>
        /// Ends an upload or download: the flag goes false and the source is dropped without
        /// Cancel, so tokens already handed out stay uncancelled.
        /// </summary>
        protected void CloseUploadDownloadRequest()
        {
            _UploadDownloadInProgress = false;
            if (_UpdownloadCancelTokenSource != null)
            {
                _UpdownloadCancelTokenSource = null;
            }
        }

        /// <summary>
        /// Locks the data set of the DTM
        /// </summary>
        /// <returns></returns>
        protected bool LockDataSet()
        {
            bool result = false;
            if (_DataSetManager != null)
            {
                // Only an unlocked dataset is locked; a failed lock is also reported to the frame.
                if (!_DataSetManager.IsDataSetLocked())
                {
                    result = _DataSetManager.LockDataset();
                    if (!result)
                    {
                        ReportErrorToFrame("lock dataSet Failed;Cleanup database");
                    }
                }
                else
                {
                    Log.Info("DeviceDTMBase::LockDataSet: DataSet is already locked.");
                    result = true;
                }
            }
            else
            {
                Log.Error("DeviceDTMBase::LockDataSet: DataSetManager is null ");
            }
            return result;
        }

        /// <summary>
        /// Gets the devices' download item collection
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetDownloadItemCollection()
        {
            ItemCollection itemsToWrite = null;
            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceDTMBase::GetDownloadItemCollection: Failed to get download Item Collection. _FDADeviceConfiguration object is null");
                itemsToWrite = new ItemCollection();
            }
            else
            {
                itemsToWrite = _FDADeviceConfiguration.GetDownloadItemCollection();
            }
            return itemsToWrite;
        }
        #endregion

        #region Implements IGenericAuditTrail methods
        public bool IGenericAuditTrail_StartAuditSequence()
        {
            if (_AuditTrailEvents == null)
            {
                Log.Error("DeviceDTMBase::IGenericAuditTrail_StartAuditSequence: AuditTrailEvents pointer is NULL");
                return false;
            }
            if (_AuditSeqCount > 0)
            {
                // A nested sequence: counted, so that only the outermost end closes the transaction.
                _AuditSeqCount++;
                Log.Debug(string.Format("DeviceDTMBase::IGenericAuditTrail_StartAuditSequence: Audit Trail Transaction already started. Count = {0}", _AuditSeqCount));
                return true;
            }
            // Only the outermost start reaches the container, and the count rises only if the
            // container accepts it.
            bool result = true;
            if (_AuditSeqCount == 0)
            {
                result = _AuditTrailEvents.OnStartTransaction(_SystemTag);
                if (result)
                {
                    _AuditSeqCount++;
                    Log.Debug("DeviceDTMBase::IGenericAuditTrail_StartAuditSequence: AuditTrailStartTransaction Started");
                }
                else
                {
                    Log.Error("DeviceDTMBase::IGenericAuditTrail_StartAuditSequence: Failed to start Audit Trail Transaction.");
                }
            }
            return result;
        }

        public bool IGenericAuditTrail_EndAuditSequence()
        {
            bool result = false;
            if (_AuditTrailEvents == null)
            {
                Log.Error("DeviceDTMBase::IGenericAuditTrail_EndAuditSequence: AuditTrailEvents pointer is NULL");
                return result;
            }
            // The count is decremented without checking it; an unmatched end leaves it negative,
            // and no later start then reaches the container.
            _AuditSeqCount--;
            // Example: start, start, end, end moves the count 1, 2, 1, 0; only the first start and
            // the last end reach the container.
            if (_AuditSeqCount == 0)
            {
                result = _AuditTrailEvents.OnEndTransaction(_SystemTag);
                if (!result)
                {
                    Log.Error("DeviceDTMBase::IGenericAuditTrail_EndAuditSequence: Failed to Stop Audit Trail Transaction.");
                }
            }
            else
            {
                Log.Debug(string.Format("DeviceDTMBase::IGenericAuditTrail_EndAuditSequence: AuditSequenceCount is more than zero, skipping this call, _AuditSequenceCount = {0}", _AuditSeqCount));
            }
            return result;
        }

        /// <summary>
        /// Entries are sent with this DTM's system tag whether or not a sequence is open.
        /// </summary>
        public void IGenericAuditTrail_AuditTrailEvent(string logEntry)
        {
            if (_AuditTrailEvents != null)
            {
                _AuditTrailEvents.OnAuditTrailEvent(_SystemTag, logEntry);
                return;
            }
            Log.Error("DeviceDTMBase::IGenericAuditTrail_AuditTrailEvent: _AuditTrailEvents pointer is Null, Failed to log the message ");
        }
        #endregion

        #region Implements persistence methods
        /// <summary>
        /// Valid only in Up; moves to NewCreated so IDtm_Environment can go on to NewEnabled.
        /// </summary>
        public void InitNew()
        {
            if (_DtmState != DTMState.Up)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_InitNew: State machine Failed, current state = {0}", _DtmState));
                return;
            }
            _DtmState = DTMState.NewCreated;
        }

        /// <summary>
        /// Accepts Up or Zombie, so a released instance can be reloaded; the state becomes
        /// ExistingCreated before the data is read.
        /// </summary>
        public void IDtm_UCOMIPersistPropertyBag_Load(Jigfdt.COMInterop.UCOMIPropertyBag pPropBag, Jigfdt.COMInterop.UCOMIErrorLog pErrorLog)
        {
            if (_DtmState != DTMState.Up && _DtmState != DTMState.Zombie)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Load: State machine Failed, current state = {0}", _DtmState));
                return;
            }
            _DtmState = DTMState.ExistingCreated;
            // The property bag is read through a persist manager that reports to the given error
            // log.
            using (ReadPersistManager persistManager = new ReadPersistManager(pPropBag, pErrorLog))
            {
                bool result = ReadFromStream(persistManager);
                // A failed read leaves the state ExistingCreated, so IDtm_Environment can still
                // move on to Running.
                if (!result)
                {
                    Log.Error("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Load: Unable to load the data from UCOMIPropertyBag stream");
                    return;
                }
                Log.Debug("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Load: UCOMIPropertyBag stream Read Successfully");
            }
        }

        /// <summary>
        /// Marks the storage persistent and unlocks the dataset before writing, then notifies the
        /// frame that parameters changed.
        /// </summary>
        public void IDtm_UCOMIPersistPropertyBag_Save(Jigfdt.COMInterop.UCOMIPropertyBag pPropBag, bool fClearDirty, bool fSaveAllProperties)
        {
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Save: State machine Failed.current state = {0} ", _DtmState));
                return;
            }
            _DtmStorageState = "persistent";
            // The save writes without an error log.
            using (WritePersistManager persistManager = new WritePersistManager(pPropBag, null))
            {
                // Unlocking happens before the write, and a failed unlock does not stop it.
                if (!UnlockDataSet())
                {
                    Log.Error("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Save: Failed to Unlock the Dataset.");
                }
                bool result = WriteToStream(persistManager);
                if (!result)
                {
                    Log.Error("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Save: Unable to write the data to UCOMIPropertyBag stream");
                }
                else
                {
                    Log.Debug("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_Save: UCOMIPropertyBag stream is written successfully");
                }
                // The frame gets the parameter change after every save, even when the write
                // failed.
                OnParameterChanged();
            }
        }

        public void IDtm_UCOMIPersistPropertyBag_GetClassID(out Guid pclassid)
        {
            // The class ID is the one of the COM class the frame created, the generic DTM.
            GuidAttribute guidAttribute = Attribute.GetCustomAttribute(_GenericDtm.GetType(), typeof(GuidAttribute)) as GuidAttribute;
            // Throws when the generic DTM's type carries no GuidAttribute.
            pclassid = new Guid(guidAttribute.Value);
        }

        /// <summary>
        /// A fixed class id, independent of the GuidAttribute used for the property bag.
        /// </summary>
        public void IDtm_UCOMIPersistStreamInit_GetClassID(out Guid pClassID)
        {
            Log.EnterBlockMessage("Entering : DeviceDTMBase::IDtm_UCOMIPersistStreamInit_GetClassID");
            pClassID = new Guid("66086572-B842-41d5-A9DC-D7905A4F33A6");
            Log.Debug(string.Format("DeviceDTMBase::IDtm_UCOMIPersistStreamInit_GetClassID: Class ID ={0}", pClassID.ToString()));
            Log.LeaveBlockMessage("Leaving : DeviceDTMBase::IDtm_UCOMIPersistStreamInit_GetClassID");
        }

        /// <summary>
        /// Measures the size by writing the full persisted data into a temporary memory stream; 0
        /// is returned when the stream cannot be created.
        /// </summary>
        public void IDtm_UCOMIPersistStreamInit_GetSizeMax(out long pcbSize)
        {
            UCOMIStream stream = null;
            pcbSize = 0L;
            int hResult;
            try
            {
                hResult = CreateStreamOnHGlobal(IntPtr.Zero, true, out stream);
            }
            catch (DllNotFoundException)
            {
                // No ole32 on this platform: the data is measured in managed memory.
                stream = new MemoryComStream();
                hResult = 0;
            }
            if (hResult != 0)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistStreamInit_GetSizeMax: Create Stream on Global space is failed, result = {0}", hResult.ToString()));
                return;
            }
            using (WritePersistManager persistManager = new WritePersistManager(stream))
            {
                // The write result is not checked; the size is whatever was written before any
                // failure.
                WriteToStream(persistManager);
                STATSTG statistics = default(STATSTG);
                stream.Stat(out statistics, 0);
                // cbSize is the stream's length after the write.
                pcbSize = statistics.cbSize;
            }
        }

        /// <summary>
        /// Returns 1 while unsaved ("transient") and 0 once persistent.
        /// </summary>
        public int IDtm_UCOMIPersistStreamInit_IsDirty()
        {
            int isDirty = _DtmStorageState == "transient" ? 1 : 0;
            Log.Debug(string.Format("DeviceDTMBase::IDtm_UCOMIPersistStreamInit_IsDirty: Storage State = {0}", _DtmStorageState));
            return isDirty;
        }

        /// <summary>
        /// Same state rule as the property bag load; IStream_Load then reads with any
        /// PersistAttributes.
        /// </summary>
        public void IDtm_UCOMIPersistStreamInit_Load(UCOMIStream pStream)
        {
            if (_DtmState != DTMState.Up && _DtmState != DTMState.Zombie)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistStreamInit_Load: State machine Failed. current state = {0}", _DtmState));
                return;
            }
            _DtmState = DTMState.ExistingCreated;
            IStream_Load(pStream);
        }

        /// <summary>
        /// The storage is marked persistent before IStream_Save, which may still refuse a null
        /// stream or an observer.
        /// </summary>
        public void IDtm_UCOMIPersistStreamInit_Save(UCOMIStream pStream, bool fClearDirty)
        {
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistStreamInit_Save: State machine Failed. current state = {0}", _DtmState));
                return;
            }
            _DtmStorageState = "persistent";
            IStream_Save(pStream);
        }

        public bool IStream_Save(UCOMIStream pStream)
        {
            bool result = false;
            if (pStream == null)
            {
                // A null stream writes nothing and returns false.
                return result;
            }
            // Observers can neither save nor load through the stream.
            if (_DtmUser != null && _DtmUser.UserLevel == FDTUserLevel.observer)
            {
                return result;
            }
            using (WritePersistManager persistManager = new WritePersistManager(pStream))
            {
                // Lock then unlock releases any lock held before the data is written.
                if (!LockDataSet())
                {
                    Log.Error("DeviceDTMBase::IStream_Save: Failed to Unlock the Dataset");
                }
                if (!UnlockDataSet())
                {
                    Log.Error("DeviceDTMBase::IStream_Save: Failed to Unlock the Dataset");
                }
                result = WriteToStream(persistManager);
                if (!result)
                {
                    Log.Error("DeviceDTMBase::IStream_Save: Unable to write the DTM data to IStream");
                }
                else
                {
                    Log.Debug("DeviceDTMBase::IStream_Save: DTM data is Successfully written to IStream");
                }
                // The frame gets the parameter change after each write attempt.
                OnParameterChanged();
            }
            return result;
        }

        public bool IStream_Load(UCOMIStream pStream)
        {
            bool result = false;
            if (pStream == null)
            {
                return result;
            }
            if (_DtmUser != null && _DtmUser.UserLevel == FDTUserLevel.observer)
            {
                return result;
            }
            using (ReadPersistManager persistManager = new ReadPersistManager(pStream))
            {
                // Custom attributes are handed on only when some are set.
                if (PersistAttributes != null && PersistAttributes.Count > 0)
                {
                    persistManager.PersistAttributes = PersistAttributes;
                }
                result = ReadFromStream(persistManager);
                if (!result)
                {
                    Log.Error(string.Format("DeviceDTMBase::IStream_Load: Unable to read the data from IStream "));
                }
                else
                {
                    Log.Debug("DeviceDTMBase::IStream_Load: Read data from IStream object is Successfull");
                }
            }
            return result;
        }

        /// <summary>
        /// Unlocks the data set of the DTM
        /// </summary>
        /// <returns></returns>
        protected bool UnlockDataSet()
        {
            bool result = false;
            if (_DataSetManager != null)
            {
                // An already unlocked dataset counts as success.
                if (_DataSetManager.IsDataSetLocked())
                {
                    result = _DataSetManager.UnlockDataset();
                    if (!result)
                    {
                        ReportErrorToFrame("Unlock dataSet Failed;Cleanup database");
                    }
                }
                else
                {
                    Log.Info("DeviceDTMBase::UnlockDataset: DataSet is already unlocked.");
                    result = true;
                }
            }
            else
            {
                Log.Error("DeviceDTMBase::UnlockDataset. DataSetManager is null ");
            }
            return result;
        }

        /// <summary>
        /// Reads the persisted DTM data
        /// </summary>
        /// <param name="persistManager"></param>
        /// <returns></returns>
        protected virtual bool ReadFromStream(ReadPersistManager persistManager)
        {
            // Reads named values in a fixed order and stops at the first failed read, leaving
            // later fields unchanged; the offline device is built part way so the OffLineData
            // lines have somewhere to go.
            Log.EnterBlockMessage("Entering : DeviceDTMBase::ReadFromStream");
            object value = null;
            // value is reused for every key, and each successful read replaces it.
            bool result = persistManager.Read("DtmName", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading DTM Name {0} from Stream Persist Failed ");
                return result;
            }
            _Name = value.ToString();
            result = persistManager.Read("DtmInfo", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading DtmInfo from Stream Persist Failed");
                return result;
            }
            _DtmInfo = Serializer<DtmInfo>.Deserialize(value as string);
            if (_DtmInfo != null && !string.IsNullOrEmpty(_DtmInfo.DeviceTypeID))
            {
                // int.Parse throws when the persisted DeviceTypeID is not a number.
                DeviceDefinition deviceDefinition = DeviceRegistry.Configuration.GetDeviceDefinition(int.Parse(_DtmInfo.DeviceTypeID));
                if (deviceDefinition != null)
                {
                    _DtmDevTypeIDVersion = deviceDefinition.MaxVersion.ToString();
                }
            }
            // Built once DtmInfo and the registry version are known, before offline data is
            // imported into it.
            result = BuildOfflineDevice();
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Unable to build the device object.");
                return false;
            }
            Log.Debug("DeviceDTMBase::ReadFromStream: Device object built successfully.");
            result = persistManager.Read("DtmStorageState", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading DTM Storage State from Stream Persist Failed ");
                return result;
            }
            _DtmStorageState = value.ToString();
            result = persistManager.Read("DtmDataState", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading DTM Data State from Stream Persist Failed ");
                return result;
            }
            _DtmDataState = value.ToString();
            result = persistManager.Read("LanguageCode", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading DTM Data State from Stream Persist Failed ");
                return result;
            }
            _LanguageID = Convert.ToInt32(value);
            result = persistManager.Read("BusAddress", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading BUSADDRESS from Stream Persist Failed ");
                return result;
            }
            // A bus address that does not parse leaves _BusAddress at 0.
            int.TryParse(value.ToString(), out _BusAddress);
            result = persistManager.Read("DeviceTag", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading Device tag from Stream Persist Failed ");
                return result;
            }
            _DeviceTag = value.ToString();
            result = persistManager.Read("OffLineData", ref value);
            if (!result)
            {
                Log.Error("DeviceDTMBase::ReadFromStream: Reading OfflineData from Stream Persist Failed ");
                return result;
            }
            string offlineData = value.ToString();
            // Import problems are logged per item and do not stop the load.
            ImportOfflineData(offlineData);
            result = persistManager.Read("ChannelData", ref value);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::ReadFromStream: Reading Bus ChannelConfiguration {0} from Stream Persist Failed", _ChannelConfiguration));
                return result;
            }
            // Replaces the constructor's channel configuration before the persistence channel is
            // initialized.
            _ChannelConfiguration = DTMPersistantChannelConfiguration.DeserializeObject(value as string);
            HandleInitializeChannel(ChannelType.PersistenceChannel);
            Log.LeaveBlockMessage("Leaving : DeviceDTMBase::ReadFromStream");
            return result;
        }

        /// <summary>
        /// Writes the DTM data to be persisted
        /// </summary>
        /// <param name="persistManager"></param>
        /// <returns></returns>
        protected virtual bool WriteToStream(WritePersistManager persistManager)
        {
            Log.EnterBlockMessage("Entering : DeviceDTMBase::WriteToStream");
            // Stops at the first failed write, so later values, including DtmInfo written last,
            // are skipped.
            bool result = persistManager.Write("DtmName", _Name);
            if (!result)
            {
                Log.Error("DeviceDTMBase::WriteToStream: Writing DTM Name to Stream Persist Failed " + _Name);
                return result;
            }
            result = persistManager.Write("DtmDataState", _DtmDataState);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing DTM Storage State {0} to Stream Persist Failed ", _DtmDataState));
                return result;
            }
            result = persistManager.Write("DtmStorageState", _DtmStorageState);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing DTM Storage State {0} to Stream Persist Failed", _DtmStorageState));
                return result;
            }
            result = persistManager.Write("LanguageCode", _LanguageID);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing Language ID {0} to Stream Persist Failed", LanguageID));
                return result;
            }
            result = persistManager.Write("DeviceTag", _DeviceTag);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing _DeviceTag  {0} to Stream Persist Failed ", _DeviceTag));
                return result;
            }
            result = persistManager.Write("BusAddress", _BusAddress);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing Bus Address to Stream Persist Failed ", _BusAddress));
                return result;
            }
            // Offline data is text, one "name$$$$$$value" line per readable upload item.
            string offlineData = ExportOfflineData();
            result = persistManager.Write("OffLineData", offlineData);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing OFFLINEDATA {0} to Stream Persist Failed ", offlineData));
                return result;
            }
            result = persistManager.Write("ChannelData", DTMPersistantChannelConfiguration.Serialize(_ChannelConfiguration));
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing ChannelConfiguration to Stream Persist Failed ", _ChannelConfiguration));
                return result;
            }
            // A null serialization fails the save before DtmInfo is written.
            string dtmInfoData = Serializer<DtmInfo>.Serialize(_DtmInfo);
            if (dtmInfoData == null)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Failed to serialize the DtmInfo"));
                return false;
            }
            result = persistManager.Write("DtmInfo", dtmInfoData);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::WriteToStream: Writing DtmInfo to Stream Persist Failed ", _ChannelConfiguration));
                return result;
            }
            Log.LeaveBlockMessage("DeviceDTMBase::WriteToStream");
            return result;
        }

        /// <summary>
        /// Writes the persisted offline data to the offline device
        /// </summary>
        /// <param name="offlineData"></param>
        protected void ImportOfflineData(string offlineData)
        {
            if (string.IsNullOrEmpty(offlineData))
            {
                Log.Error("DeviceDTMBase::ImportOfflineData: Failed to import offline data, Offline data object is null or empty");
                return;
            }
            if (_OfflineDevice == null)
            {
                Log.Error("DeviceDTMBase::ImportOfflineData: Failed to import offline data, offline device object is null");
                return;
            }
            StringBuilder offlineDataBuilder = new StringBuilder(offlineData);
            // Splitting on Environment.NewLine matches the AppendLine calls in ExportOfflineData.
            string[] lines = offlineDataBuilder.ToString().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }
                // Example: "Gain$$$$$$2.5" gives name Gain and value 2.5; a value that itself
                // contains the separator gives three parts and stops the import.
                string[] parts = line.Split(new string[] { "$$$$$$" }, StringSplitOptions.RemoveEmptyEntries);
                if (parts == null)
                {
                    continue;
                }
                // One malformed line stops the import, leaving the lines before it written.
                if (parts.Count() != 2)
                {
                    Log.Error("DeviceDTMBase::ImportOfflineData:Failed to import data. Import data structure is not valid.");
                    return;
                }
                string parameterName = parts.FirstOrDefault();
                string parameterValue = parts.LastOrDefault();
                if (!string.IsNullOrEmpty(parameterName) && !string.IsNullOrEmpty(parameterValue))
                {
                    ItemValue itemValue = new ItemValue(parameterName, parameterValue);
                    ItemResult itemResult = null;
                    DiagnosticInfo diagnosticInfo = null;
                    // Writes straight to the offline device, bypassing Write and its dataset lock.
                    StatusCode status = _OfflineDevice.Write(new OperationContext(), itemValue, out itemResult, out diagnosticInfo);
                    if (StatusCode.IsError(status))
                    {
                        Log.Info(string.Format("DeviceDTMBase::ImportOfflineData: Failed to import parameter ={0} value ={1} ", parameterName, parameterValue));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the offline data of the upload items to be persisted
        /// </summary>
        /// <returns></returns>
        protected string ExportOfflineData()
        {
            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceDTMBase::ExportOfflineData: Failed to export offline data, FDA Configuration object is null");
                return string.Empty;
            }
            ItemCollection items = _FDADeviceConfiguration.GetUploadItemCollection();
            if (items == null)
            {
                Log.Error("DeviceDTMBase::ExportOfflineData: Failed to export offline data, No offline data items defined in FDA Configuration");
                return string.Empty;
            }
            if (_OfflineDevice == null)
            {
                Log.Error("DeviceDTMBase::ExportOfflineData: Failed to export offline data, offline device object is null");
                return string.Empty;
            }
            StringBuilder offlineData = new StringBuilder();
            // Each upload item is read from the offline device with a default context; items that
            // read badly are left out.
            foreach (Item item in items)
            {
                if (item == null)
                {
                    continue;
                }
                ItemValueResult itemValueResult = null;
                DiagnosticInfo diagnosticInfo = null;
                StatusCode status = _OfflineDevice.Read(new OperationContext(), item, out itemValueResult, out diagnosticInfo);
                if (StatusCode.IsGood(status))
                {
                    string value = itemValueResult != null && itemValueResult.Value != null ? itemValueResult.Value.ToString() : string.Empty;
                    offlineData.AppendLine(string.Format("{0}$$$$$${1}", item.Name, value));
                }
                else
                {
                    Log.Info(string.Format("DeviceDTMBase::ExportOfflineData: Offline data is not available for the parameter {0} ", item.Name));
                }
            }
            return offlineData.ToString();
        }
        #endregion

        #region Implements IDtmActiveXInformation methods
        /// <summary>
        /// Builds active x guid.
        /// </summary>
        /// <param name="functionCall"></param>
        /// <returns>Guid string on success else empty string on failure.</returns>
        public string IDtmActiveXInformation_GetActiveXGuid(string functionCall)
        {
            string activeXGuid = string.Empty;
            if ((_DtmState != DTMState.Running) && (_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmActiveXInformation_GetActiveXGuid: State machine Failed, Current State = {0} and Returning Empty string", _DtmState));
                return activeXGuid;
            }
            // The view definition only confirms the function is known; the class id always comes
            // from the constructor's ProgID.
            ActiveXViewDefinition activeXDef = GetActiveXViewDefinition(functionCall);
            if (activeXDef == null)
            {
                Log.Error("DeviceDTMBase::IDtmActiveXInformation_GetActiveXGuid: Failed to get ActiveX Information.");
                return activeXGuid;
            }
             Guid guid = Guid.Empty;
             // 0 is S_OK.
             if (CLSIDFromProgID(_ActiveXProgID, out guid) == 0)
            {
                activeXGuid = guid.ToString();
                Log.Debug(string.Format("DeviceDTMBase::IDtmActiveXInformation_GetActiveXGuid: ProgID ={0} ClassID ={1}", _ActiveXProgID, activeXGuid));
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmActiveXInformation_GetActiveXGuid: Failed to get ClassID for the ProgID {0}", _ActiveXProgID));
            }

            return activeXGuid;
        }

        /// <summary>
        /// Builds active x project Id.
        /// </summary>
        /// <param name="functionCall"></param>
        /// <returns>Active x project Id on success else empty string on failure</returns>
        public string IDtmActiveXInformation_GetActiveXProgId(string functionCall)
        {
            if ((_DtmState != DTMState.Running) && (_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmActiveXInformation_GetActiveXProgId: State machine Failed, Current State = {0}, Returning Empty string", _DtmState));
                return string.Empty;
            }
            ActiveXViewDefinition activeXDef = GetActiveXViewDefinition(functionCall);
            if (activeXDef == null)
            {
                Log.Error("DeviceDTMBase::IDtmActiveXInformation_GetActiveXProgId: Failed to get ActiveX Information.");
                return string.Empty;
            }
            // The same ProgID for every function that has a view definition.
            return _ActiveXProgID;
        }

        /// <summary>
        /// Notify the DTM that the application is loading.
        /// </summary>
        /// <param name="invokeId"></param>
        /// <param name="functionCall"></param>
        /// <param name="windowTitle"></param>
        /// <returns></returns>
        public bool IDtmApplication_StartApplication(string invokeId, string functionCall, string windowTitle)
        {
            // Accepts without doing any work.
            return true;
        }

        /// <summary>
        /// Notify the DTM that the application is about to close.
        /// </summary>
        /// <param name="invokeId"></param>
        /// <returns></returns>
        public bool IDtmApplication_ExitApplication(string invokeId)
        {
            // Accepts without doing any work.
            return true;
        }
        #endregion

        #region Implements IDtmChannel methods
        /// <summary>
        /// Gets a list of channels this DTM has.
        /// </summary>
        /// <returns></returns>
        public Jigfdt.Fdt100.IFdtChannelCollection IDtmChannel_GetChannels()
        {
            Jigfdt.Fdt100.IFdtChannelCollection channelCollection = null;
            //DTM should be at one of the following state to build the channel instance
            if (_DtmState != DTMState.Running && _DtmState != DTMState.Configured && _DtmState != DTMState.GoingOnline &&
                _DtmState != DTMState.GoingOffline && _DtmState != DTMState.Online && _DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmChannel_GetChannels: State machine failed, Current state = {0}", _DtmState));
                return channelCollection;
            }
            channelCollection = HandleGetChannelsCollection();
            return channelCollection;

        }

        /// <summary>
        /// Handles the get channels collection
        /// </summary>
        /// <returns></returns>
        protected Jigfdt.Fdt100.IFdtChannelCollection HandleGetChannelsCollection()
        {
            Jigfdt.Fdt100.IFdtChannelCollection channelCollection = null;
            if (_ChannelsDictionary == null)
            {
                Log.Error("DeviceDTMBase::HandleGetChannelsCollection: Channel Dictionary is null, returning null");
                return channelCollection;
            }
            // The dictionary itself is returned, so the frame sees later changes to it.
            channelCollection = _ChannelsDictionary;
            Log.Debug(string.Format("DeviceDTMBase::HandleGetChannelsCollection: returning {0} FdtChannel", _ChannelsDictionary.Count));
            return channelCollection;

        }
        #endregion

        #region Implements IDtmDiagnosis methods
        /// <summary>
        /// Compare current parameters and another instance of parameter to find the differences in between two.
        /// </summary>
        /// <returns></returns>
        public bool IDtmDiagnosis_Compare()
        {
            bool result = false;
            Log.EnterBlockMessage("Entering : DeviceDTMbase::IDtmDiagnosis_Compare");
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmDiagnosis_Compare: State machine Failed,Current State = {0} and returning false", _DtmState));
                return result;
            }
            Jigfdt.Fdt100.IFdtTopology topology = _FdtContainer as Jigfdt.Fdt100.IFdtTopology;
            if (topology == null)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_Compare: IDtmDiagnosis_Compare is failed. Unable to get IFdtTopology object pointer");
                return result;
            }
            // This instance's side uses the path "FDT", the same path GetParameterXmlData asks of
            // the other instance.
            string currentParamXml = HandleGetParameters("FDT");
            if (string.IsNullOrEmpty(currentParamXml))
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_Compare: Failed to get parameter xml for the current dtm instance");
                return result;
            }
            // Fetched again by tag on each compare; releasing it is left to
            // IDtmDiagnosis_ReleaseCompare.
            Jigfdt.Fdt100.IDtm otherDtmInstance = topology.GetDtmForSystemTag(_OtherInstanceDTMTag);
            if (otherDtmInstance == null)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_Compare: IDtmDiagnosis_Compare is failed. Failed to get other instance of dtm.");
                return result;
            }
            string parameterXml = GetParameterXmlData(otherDtmInstance);
            if (string.IsNullOrEmpty(parameterXml))
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_Compare: Failed to get parameter xml for the other dtm instance");
                return result;
            }
            result = HandleOfflineCompare(currentParamXml, parameterXml);

            return result;
        }

        /// <summary>
        /// Gets the instance of the other DTM
        /// </summary>
        /// <param name="systemTag"></param>
        /// <returns></returns>
        public bool IDtmDiagnosis_InitCompare(string systemTag)
        {
            bool result = false;
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMbase::IDtmDiagnosis_InitCompare: State machine Failed,Current State = {0} and Returning empty string", _DtmState));
                return result;
            }
            Jigfdt.Fdt100.IFdtTopology topology = _FdtContainer as Jigfdt.Fdt100.IFdtTopology;
            if (topology == null)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_InitCompare: IDtmDiagnosis_Compare is failed. Unable to get IFdtTopology object pointer");
                return result;
            }
            // The instance is fetched only to prove it exists and is released at once; only its
            // tag is kept.
            Jigfdt.Fdt100.IDtm otherDtmInstance = topology.GetDtmForSystemTag(systemTag);
            if (otherDtmInstance == null)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_InitCompare: IDtmDiagnosis_Compare is failed. Failed to get other instance of dtm.");
                return result;
            }
            _OtherInstanceDTMTag = systemTag;
            result = topology.ReleaseDtmForSystemTag(_OtherInstanceDTMTag);
            if (!result)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_InitCompare: Failed to release the parent IDtm Pointer, return result false");
            }
            // Returns true once the instance exists, even when the release failed.
            result = true;
            return result;
        }


        /// <summary>
        /// Releases the instance of other dtm
        /// </summary>
        /// <returns></returns>
        public bool IDtmDiagnosis_ReleaseCompare()
        {
            bool result = false;
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("IDtmDiagnosis_ReleaseCompare: State machine Failed,Current State = {0} and Returning empty string", _DtmState));
                return result;
            }
            Jigfdt.Fdt100.IFdtTopology topology = _FdtContainer as Jigfdt.Fdt100.IFdtTopology;
            if (topology == null)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_ReleaseCompare: FDTTopology is NULL");
                return result;
            }
            result = topology.ReleaseDtmForSystemTag(_OtherInstanceDTMTag);
            if (!result)
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_ReleaseCompare:Failed to release the other instance of DTM.");
            }
            else
            {
                Log.Error("DeviceDTMBase::IDtmDiagnosis_ReleaseCompare: Successfully released the other instance of DTM.");
            }
            return result;
        }

        /// <summary>
        /// Verifies the device DTM's functionalities before perofrming complicated operations
        /// </summary>
        /// <returns></returns>
        public bool IDtmDiagnosis_Verify()
        {
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmDiagnosis_Verify: State machine Failed, Current State = {0} and Returning Empty string", _DtmState));
                return false;
            }
            // Always true here, since Destroyed is already rejected by the state check above.
            return (_DtmState != DTMState.Destroyed);
        }
        private ItemValueResultCollection GetCurrentInstanceDataSet()
        {
            ItemValueResultCollection resultCollection = null;
            ItemCollection itemsToRead = GetUploadItemCollection();
            if (itemsToRead == null)
            {
                Log.Error("DeviceDTMbase::GetCurrentInstanceDataSet: No Upload Items found.");
                return resultCollection;
            }
            DiagnosticInfoCollection diagnosticInfoCollection = null;
            Read(new OperationContext(), itemsToRead, out resultCollection, out diagnosticInfoCollection);
            return resultCollection;
        }

        /// <summary>
        /// Gets the devices' upload item collection
        /// </summary>
        /// <returns></returns>
        public ItemCollection GetUploadItemCollection()
        {
            ItemCollection itemsToRead = null;
            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceDTMBase::GetUploadItemCollection: Failed to get Upload Item Collection. FDA Configuration Object is null");
                itemsToRead = new ItemCollection();
            }
            else
            {
                itemsToRead = _FDADeviceConfiguration.GetUploadItemCollection();
            }
            return itemsToRead;
        }
        /// <summary>
        /// Reads the other instance's upload items offline through its string-based Read: context
        /// and items go out serialized and the value results come back serialized.
        /// </summary>
        private ItemValueResultCollection GetOtherDTMInstanceDataSet(IDeviceDtm dtm)
        {
            ItemValueResultCollection resultCollection = null;
            if (dtm == null)
            {
                Log.Error("DeviceDTMBase::GetOtherDTMInstanceData: Failed to get Other DTM instance data. IDeviceDTM pointer is null");
                return resultCollection;
            }
            
            ItemCollection itemsToRead = GetUploadItemCollection();
            if (itemsToRead == null)
            {
                Log.Error("DeviceDTMbase::GetOtherDTMInstanceData: No Upload Items found.");
                return resultCollection;
            }
            OperationContext context = new OperationContext() { OperationMode = OperationMode.Offline };
            string serializeContext = Serializer<OperationContext>.Serialize(context);
            string serializeItemCollection = Serializer<ItemCollection>.Serialize(itemsToRead);
            string serializedValueResult = string.Empty;
            string serializedDiagnosticInfoCollection = string.Empty;
            dtm.Read(serializeContext, serializeItemCollection, out serializedValueResult, out serializedDiagnosticInfoCollection);
            Object obj = Serializer<ItemValueResultCollection>.Deserialize(serializedValueResult);
            if (obj != null && (obj is ItemValueResultCollection))
            {
                resultCollection = obj as ItemValueResultCollection;
            }
            else
            {
                Log.Error("DeviceDTMbase::GetOtherDTMInstanceData: Failed to Deserialize ItemValueResultCollection.");
                return resultCollection;
            }
            return resultCollection;
        }
        /// <summary>
        /// Gets the parameter xml data
        /// </summary>
        /// <param name="dtm"></param>
        /// <returns></returns>
        private string GetParameterXmlData(Jigfdt.Fdt100.IDtm dtm)
        {
            string parameterXml = string.Empty;
            if (dtm == null)
            {
                Log.Error("DeviceDTMbase::GetParameterXmlData: Failed to get parameterXml Data. IDtm is Null");
                return parameterXml;
            }

            Jigfdt.Fdt100.IDtmParameter dtmParameter = dtm as Jigfdt.Fdt100.IDtmParameter;
            if (dtmParameter == null)
            {
                Log.Error("DeviceDTMbase::GetParameterXmlData: Failed to typecast from IDtm to IDtmParameter. dtmParameter is Null");
                return parameterXml;
            }
            parameterXml = dtmParameter.GetParameters("FDT");
            if (string.IsNullOrEmpty(parameterXml))
            {
                Log.Error("DeviceDTMbase::GetParameterXmlData: Failed to get FDT from dtmParameter. parameterXml is Null or Empty");
                return parameterXml;
            }

            return parameterXml;
        }

        /// <summary>
        /// This function retrieves document for the requested function call.
        /// </summary>
        /// <param name="functionCall"></param>
        /// <returns>Returns the document data Xml</returns>
        public string IDtmDocumentation_GetDocumentation(string functionCall)
        {
            string document = string.Empty;
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmDocumentation_GetDocumentation: State machine failed,current state = {0} and returning DTM document", _DtmState));
                return document;
            }
            // Returns empty unless the function id parses, printing is enabled for it and a print
            // group exists.
            int functionID = GetFunctionId(functionCall);
            if (functionID == -1)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmDocumentation_GetDocumentation: Function Id {0} not available and returning Empty DTM document", functionID));
                return document;
            }
            if (!IsPrintEnabledForFunctionID(functionID))
            {
                string errorMessage = string.Format("DeviceDTMBase::IDtmDocumentation_GetDocumentation: Print is not enabled for function id = {0}", functionID);
                ReportErrorToFrame(errorMessage);
                Log.Error(errorMessage);
                return document;
            }

            //Since we are using the device instance to load document, we need to wait till online connection is set and device instance is available
            if (_DtmState == DTMState.GoingOnline)
            {
                WaitForOnlineSignalEvent();
            }
            // The function id in text form names the print group.
            PrintDefinition groupDefinition = GetPrintMenuDefinition(functionID.ToString());
            if (groupDefinition != null)
            {
                document = BuildPrintReport(groupDefinition);
                Log.Debug(string.Format("DeviceDTMBase::IDtmDocumentation_GetDocumentation: Print Xml = {0}", document));
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmDocumentation_GetDocumentation: Unable to find the group definition for function ID {0}", functionID));
            }
            return document;
        }
        /// <summary>
        /// The file choice must match IDtm_GetFunctions so printing is judged against the same
        /// function list the frame was shown.
        /// </summary>
        private bool IsPrintEnabledForFunctionID(int funcCallID)
        {
            bool result = false;
            string fileName = string.Empty;
            switch (_ConnectionStatus)
            {
                case CommunicationStatus.Connected:
                fileName = _FdtReleaseVersion != 0 ? "GetFunctions" : "GetFunctions1_2";
                    break;
                case CommunicationStatus.InvalidDevice:
                    fileName = "GetInvalidDeviceFunctions";
                    break;
                case CommunicationStatus.NotConnected:
                case CommunicationStatus.Aborted:
                fileName = _FdtReleaseVersion != 0 ? "GetOfflineFunctions" : "GetOfflineFunctions1_2";
                    break;
                default:
                    break;
            }
            // Never true, since fileName starts as string.Empty.
            if (fileName == null)
            {
                Log.Error(string.Format("DeviceDTMBase::IsPrintEnabledForFunctionID: Unable to get the file {0}", fileName));
            }
            string getFunctionPath = GetResourcePath(fileName);

            if (!string.IsNullOrEmpty(getFunctionPath))
            {
                DTMFunctionsMenu menus = new DTMFunctionsMenu(_FrameSchemaPath);
                bool success = menus.LoadFromFile(getFunctionPath);
                if (!success)
                {
                    Log.Error(string.Format("DeviceDTMBase::IsPrintEnabledForFunctionID: Failed to load the function xml from path : {0}", getFunctionPath));
                    return result;
                }
                result = menus.IsPrintEnabled(funcCallID);
            }
            return result;
        }
        /// <summary>
        /// Same parse as GetFunctionId, but with the stored schema path, and it returns whatever id
        /// the XML holds, -1 included.
        /// </summary>
        private int GetFunctionID(string functionCall)
        {
            DTMFunctionCall call = new DTMFunctionCall(_FrameSchemaPath);
            bool success = call.LoadXml(functionCall);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::GetFunctionCallID: Failed to load FunctionCall xml from {0}", functionCall));
                return -1;
            }
            return call.FunctionID;
        }
        private PrintDefinition GetPrintMenuDefinition(string groupName)
        {
            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceDTMBase :: GetPrintMenuDefinition : FDADeviceConfiguration object is Null.");
                return null;
            }
            return _FDADeviceConfiguration.GetPrintMenuDefinition(groupName);
        }
        #endregion
        #region Implements IDtmEvents methods

        /// <summary>
        /// Displays the progress bar in the frame application
        /// </summary>
        /// <param name="percentage"></param>
        /// <param name="title"></param>
        /// <param name="show"></param>
        public void DisplayProgressBar(Int16 percentage, string title, bool show)
        {
            if (_DtmEvents == null)
            {
                Log.Error("DeviceDTMBase::DisplayStatusBar. IDtmEvent is null ");
                return;
            }
            if (string.IsNullOrEmpty(_SystemTag))
            {
                Log.Error("DeviceDTMBase::DisplayStatusBar. SystemTag null");
                return;
            }
            try
            {
                // Container exceptions are only logged, so a failed progress display does not
                // interrupt the caller.
                _DtmEvents.OnProgress(_SystemTag, title, percentage, show);
            }
            catch (Exception exp)
            {
                Log.ErrorException("DeviceDTMBase::DisplayStatusBar: {0}", exp);
            }

        }
        protected void OnPreparedToRelease()
        {
            if (_DtmEvents == null)
            {
                Log.Error(" DeviceDTMBase::OnPreparedToRelease : DTMEvents pointer is NULL.");
                return;
            }
            if (string.IsNullOrEmpty(_SystemTag))
            {
                Log.Error("DeviceDTMBase::OnPreparedToRelease. SystemTag null");
                return;
            }
            try
            {
                _DtmEvents.OnPreparedToRelease(_SystemTag);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("DeviceDTMBase::OnPreparedToRelease:{0}", exception.Message));
            }

        }

        /// <summary>
        /// Sent for a control that a close request left registered.
        /// </summary>
        protected void OnApplicationClosed(string activeXID)
        {
            if (_DtmEvents == null)
            {
                Log.Error(" DeviceDTMBase::OnApplicationClosed : DTMEvents pointer is NULL.");
                return;
            }
            try
            {
                _DtmEvents.OnApplicationClosed(activeXID);
            }
            catch (Exception exception)
            {
                Log.ErrorException("DeviceDTMBase::OnOnlineStateChanged:{0}", exception);
            }
        }

        /// <summary>
        /// True only after a good connect response; false after abort, a rejected connect, a good
        /// disconnect or failed validation.
        /// </summary>
        protected void OnOnlineStateChanged(bool result)
        {
            if (_DtmEvents == null)
            {
                Log.Error(" DeviceDTMBase::OnOnlineStateChanged : DTMEvents pointer is NULL.");
                return;
            }
            try
            {
                _DtmEvents.OnOnlineStateChanged(_SystemTag, result);
            }
            catch (Exception exception)
            {
                Log.Error(string.Format("DeviceDTMBase::OnOnlineStateChanged:{0}", exception.Message));
            }
        }
        /// <summary>
        /// Tells the frame the function set may have changed; sent after each connection change so
        /// the IDtm_GetFunctions list can follow.
        /// </summary>
        protected void OnFunctionChanged()
        {
            if (_DtmEvents == null)
            {
                Log.Error(" DeviceDTMBase::OnFunctionChanged : DTMEvents pointer is NULL.");
                return;
            }
            try
            {
                _DtmEvents.OnFunctionChanged(_SystemTag);
            }
            catch (Exception exception)
            {
                Log.ErrorException("DeviceDTMBase::OnFunctionChanged:{0}", exception);
            }
        }

        private void OnParameterChanged()
        {
            if (_DtmEvents == null)
            {
                Log.Error("DeviceDTMBase::OnParameterChanged: DTMEvents is NULL. ");
                return;
            }
            // Outside the parameter states this returns empty, and then nothing is sent.
            string parameters = IDtmParameter_GetParameters(string.Empty);
            if (string.IsNullOrEmpty(parameters))
            {
                Log.Error("DeviceDTMBase::OnParameterChanged: System Tag is null, GetParameters failed. ");
                return;
            }
            try
            {
                _DtmEvents.OnParameterChanged(_SystemTag, parameters);
            }
            catch (Exception exception)
            {
                Log.ErrorException("DeviceDTMBase::OnParameterChanged:{0}", exception);
            }
        }
        protected void OnPreparedToReleaseCommunication(string systemTag)
        {
            if (_DtmEvents == null)
            {
                Log.Error("DeviceDtmBase::OnPreparedToReleaseCommunication:DtmEvent Pointer is Null, Not able to release the communication.");
            }
            try
            {
                _DtmEvents.OnPreparedToReleaseCommunication(systemTag);
            }
            catch (Exception exception)
            {
                Log.ErrorException("DeviceDTMBase::DtmEvents_OnPreparedToReleaseCommunication: {0}", exception);
            }
        }

        /// <summary>
        /// Report Error to frame is used to report the errors to frame from DTM.
        /// </summary>
        /// <param name="errorMessage"></param>
        public void ReportErrorToFrame(string errorMessage)
        {
            if (_DtmEvents == null)
            {
                Log.Error("ReportErrorToFrame : DTMEvents is NULL. Returning");
                return;
            }
            try
            {
                _DtmEvents.OnErrorMessage(_SystemTag, errorMessage);
            }
            catch (Exception ex)
            {
                Log.ErrorException("DeviceDTMBase::ReportErrorToFrame:{0}", ex);
            }
        }

        /// <summary>
        /// Clears the in-progress flag and marks all data loaded before notifying, even for a
        /// failed download.
        /// </summary>
        public void OnDownloadFinished(string invokeId, bool success)
        {
            _UploadDownloadInProgress = false;
            _DtmDataState = DTMDataState.AllDataLoaded;
            if (_DtmEvents == null)
            {
                Log.Error("DeviceDTMBase ::OnDownloadFinished : DTMEvents is NULL. Returning");
                return;
            }
            try
            {
                _DtmEvents.OnDownloadFinished(invokeId, success);

            }
            catch (Exception exception)
            {
                Log.ErrorException("DeviceDTMBase ::OnDownloadFinished : {0}", exception);
            }
        }
        /// <summary>
        /// Success marks the data unsaved and prompts the user to save the project. On failure,
        /// data that was fully loaded keeps that state.
        /// </summary>
        public virtual void OnUploadFinished(string invokeId, bool result)
        {
            _UploadDownloadInProgress = false;
            if (result)
            {
                string displayText = "Please save the FDT project if you would like to save the information that was uploaded from the device.";
                // The dialog blocks this worker until the frame returns the user's answer.
                ShowUserDialog(string.Empty, string.Empty, displayText, MessageButtons.buttonsOk.ToString(), MessageDefault.buttonOk.ToString());
                _DtmStorageState = "transient";
                _DtmDataState = DTMDataState.AllDataLoaded;
            }
            else
            {
                if (_DtmDataState != DTMDataState.AllDataLoaded)
                {
                    _DtmDataState = DTMDataState.ValidModified;
                }
            }

            try
            {
                _DtmEvents.OnUploadFinished(invokeId, result);
            }
            catch (Exception exception)
            {
                Log.ErrorException("DeviceDTMBase ::OnUploadFinished : {0}", exception);
            }
        }

        /// <summary>
        /// Returns "No" when the template does not load. The title defaults to "LorsaVan" and the
        /// message type defaults to information.
        /// </summary>
        public string ShowUserDialog(string msgType, string title, string msgContent, string msgButtons, string msgDefaultButton)
        {
            string result = MessageBoxResult.No.ToString();
           
            string dialogXmlFilePath = GetResourcePath("GetUserMessage");
            FDTUserMessage documentSchema = new FDTUserMessage(_FrameSchemaPath);
            bool success = documentSchema.LoadFromFile(dialogXmlFilePath);
            if (!success)
            {
                Log.Error(string.Format("DeviceDTMBase::ShowUserDialog: Failed to load the FDt User Message Template"));
                return result;
            }
            if (string.IsNullOrEmpty(msgType))
            {
                msgType = MessageType.messageInformation.ToString();
            }
            documentSchema.SetMessageType(msgType);

            if (!string.IsNullOrEmpty(title))
            {
                documentSchema.SetTitle(title);
            }
            else
            {
                documentSchema.SetTitle("LorsaVan");
            }
            
			documentSchema.SetMessageText(msgContent);
            documentSchema.SetMessageBoxButton(msgButtons);
            documentSchema.SetMessageDefaultButton(msgDefaultButton);

            // The filled template goes to the private overload as one XML string.
            string dialogXmlContent = documentSchema.Build();

            result = ShowUserDialog(dialogXmlContent);
            return result;
        }

        private string ShowUserDialog(string fdtUserMsgXml)
        {
            string userResultXml = string.Empty;
            FDTUserMessage userMessageSchema = new FDTUserMessage(_FrameSchemaPath);
            try
            {
                if (_FdtDialog != null)
                {
                    // Blocks until the container returns the result XML, which is then parsed for
                    // the answer.
                    userResultXml = _FdtDialog.UserDialog(_SystemTag, fdtUserMsgXml);

                    bool success = userMessageSchema.LoadXml(userResultXml);
                    if (!success)
                    {
                        Log.Error("DeviceDTMBase::ShowUserDialog: Failed to parse the User Dialog result");
                        return MessageBoxResult.No.ToString();
                    }
                }
                else
                {
                    Log.Error("DeviceDTMBase::ShowUserDialog:Failed to show user dialog, _FDTDialog pointer is null");
                    return MessageBoxResult.No.ToString();
                }
            }
            catch (Exception e)
            {
                Log.ErrorException("DeviceDTMBase::ShowUserDialog: ", e);
            }
            // After an exception this parses the unloaded schema, so the result comes from its
            // default state.
            return userMessageSchema.GetResultMessage();
        }
        #endregion

        #region Implements IPersistStreamInit methods

        /// <summary>
        /// This method is called when the contents of the DTM should be saved to a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool HandleExport(UCOMIStream stream)
        {
            bool result = false;
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::HandleExport: State machine Failed.current state = {0} ", _DtmState));
                return result;
            }

            result = IStream_Save(stream);

            return result;
        }

        /// <summary>
        /// This method is called when the contents of the DTM should be loaded from a stream.
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        public bool HandleImport(UCOMIStream stream)
        {
            bool result = false;
            if (_DtmState != DTMState.Configured)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtm_UCOMIPersistPropertyBag_InitNew: State machine Failed, current state = {0}", _DtmState));
                return result;
            }
            result = IStream_Load(stream);

            return result;
        }

        #endregion
        #region Implements IDtmInformation methods
        /// <summary>
        /// The virtual HandleGetInformation builds the XML.
        /// </summary>
        public string IDtmInformation_GetInformation()
        {
            return HandleGetInformation();
        }

        /// <summary>
        /// Gets all DTM information from the device DTM
        /// </summary>
        /// <returns></returns>
        protected virtual string HandleGetInformation()
        {
            string dtmInfoXml = string.Empty;
            if (_DtmState != DTMState.NewEnabled && _DtmState != DTMState.Running && _DtmState != DTMState.Configured &&
               _DtmState != DTMState.GoingOffline && _DtmState != DTMState.Online && _DtmState != DTMState.GoingOnline && _DtmState != DTMState.CommunicationSet)
            {
                Log.Error(string.Format("DeviceDTMBase::HandleGetInformation: State machine Failed. current DTM State = {0}. Returning Empty DTM Information.", _DtmState));
                return dtmInfoXml;
            }

            //get the DTM information resource xml path
            bool success = false;
            string xmlFile = GetResourcePath("GetInformation");
            if (string.IsNullOrEmpty(xmlFile))
            {
                Log.Error("DeviceDTMBase::HandleGetInformation: Failed to get DTM Information xml from resource package. Returning Empty DTM Information");
                return dtmInfoXml;
            }

            //Update the required DTM information from the resource xml and return it             
            DtmInformation dtmInformationSchema = new DtmInformation(_FrameSchemaPath, _FdtReleaseVersion);
            success = dtmInformationSchema.LoadFromFile(xmlFile);
            if (!success)
            {
                Log.Error("DeviceDTMBase::HandleGetInformation: Failed to load DtmInformation xml. Returning Empty DTM Information");
                return dtmInfoXml;
            }

            // Writes the frame's version, from IDtm_HandleFrameInfo or the defaults, into the
            // template.
            success = dtmInformationSchema.UpdateFDTVersion(_FdtMajorVersion, _FdtMinorVersion, _FdtReleaseVersion, _FdtBuildVersion);
            if (!success)
            {
                Log.Error("DeviceDTMBase::HandleGetInformation: Failed to update FDTVersion. Returning Empty DTM Information");
                return dtmInfoXml;
            }

            // Every registered device with a HART or FF DTM data source is added as a supported
            // type.
            foreach (DeviceDefinition device in DeviceRegistry.Configuration.DeviceDefinitionList)
            {
                if (device != null && device.DataSources != null)
                {
                    // The same icon path for every device, set again on each pass.
                    _SmallIconPath = SOLRELIO.Application.App.GetAbsoultePath("\\AppData\\Images\\devicesmall.ico");
                    foreach (DataSourceDefinition dataSource in device.DataSources.Children)
                    {
                        if (dataSource != null)
                        {
                            if (dataSource.Name == "solrelio.dtm.hart" || dataSource.Name == "solrelio.dtm.ff")
                            {
                                // Each match adds one type entry with this DTM's device type id; a
                                // failed add is logged and the loop goes on.
                                success = dtmInformationSchema.AddDeviceDtmType(dataSource, device, _SmallIconPath, _DtmDevTypeID, null, null);
                                if (!success)
                                {
                                    Log.Error(string.Format("DeviceDTMBase::HandleGetInformation: Failed add Device DTM Type for the device definition {0}.", device.Name));
                                }
                            }
                        }
                    }
                }
            }
            dtmInfoXml = dtmInformationSchema.Build();
            Log.Info(string.Format("DeviceDTMBase::HandleGetInformation: Returning DTMInformation {0} ", dtmInfoXml));
            return dtmInfoXml;
        }
        #endregion

        #region Implements IDtmParameter methods
        public string IDtmParameter_GetParameters(string parameterPath)
        {
            string parameterXml = string.Empty;
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmParameter_GetParameters: State machine Failed, Current State = {0},Returning empty string", _DtmState));
                return parameterXml;
            }
            parameterXml = HandleGetParameters(parameterPath);
            return parameterXml;
        }

        public bool IDtmParameter_SetParameters(string parameterPath, string FdtXmlDocument)
        {
            bool result = false;
            if ((_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmParameter_SetParameters: State machine Failed, Current State = {0} and Returning False", _DtmState));
                return result;
            }
            if (_DtmUser == null)
            {
                Log.Error("DeviceDTMBase::IDtmParameter_SetParameters: DtmUser is NULL, Returning False");
                return result;
            }
            if (_DtmUser.UserLevel == FDTUserLevel.observer)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmParameter_SetParameters: User level observer,rejecting parameter,Returning False"));
                return result;
            }
            // The dataset must be lockable before the derived class applies the XML.
            if (!LockDataSet())
            {
                Log.Error("DeviceDTMBase::IDtmParameter_SetParameters: Unlock dataset is failed, returning false.");
                return result;
            }

            result = HandleSetParameters(parameterPath, FdtXmlDocument);
            if (!result)
            {
                Log.Error(string.Format("DeviceDTMBase::IDtmParameter_SetParameters: Set Parameter is failed. Parameters xml = {0}", FdtXmlDocument));
            }
            return result;

        }

        /// <summary>
        /// Checks if other then export variables changed. So that online download needed.
        /// </summary>
        /// <param name="dtmParameter"></param>
        /// <returns></returns>
        protected virtual bool IsUnknownParametersAreChanged(DtmParameter dtmParameter)
        {
            // Starts true and returns true early on an empty key or an unknown variable; false
            // only when every exported key maps to a variable, or there are none.
            bool result = true;
            Dictionary<string, string> exportResult = dtmParameter.GetExportedVariables();
            if (exportResult != null)
            {
                foreach (KeyValuePair<string, string> exportItem in exportResult)
                {
                    if (string.IsNullOrEmpty(exportItem.Key))
                    {
                        Log.Error(string.Format("DeviceDTMBase:: IsUnknownParametersAreChanged : Export item key is empty or NULL"));
                        return result;
                    }
                    VariableDefinition variable = _FDADeviceConfiguration.GetVariableDefinition(exportItem.Key);
                    if (variable == null)
                    {
                        Log.Error(string.Format("DeviceDTMBase:: IsUnknownParametersAreChanged : VariableDefinition is not found for {0}", exportItem.Key));
                        return result;
                    }
                }
            }
            result = false;
            return result;
        }
        /// <summary>
        ///  Writes the exported variables to OfflineDatabase,and other parameters are written to primary device by sub classes.
        /// </summary>
        /// <param name="dtmParameter"></param>
        protected void WriteExportVariablesToOfflineDataBase(DtmParameter dtmParameter)
        {
            Dictionary<string, string> exportResult = dtmParameter.GetExportedVariables();
            if (exportResult != null)
            {
                foreach (KeyValuePair<string, string> exportItem in exportResult)
                {
                    if (string.IsNullOrEmpty(exportItem.Key))
                    {
                        Log.Error(string.Format("DeviceDTMBase:: WriteExportVariablesToOfflineDataBase : Export item key is empty or NULL"));
                        continue;
                    }
                    VariableDefinition variable = _FDADeviceConfiguration.GetVariableDefinition(exportItem.Key);
                    if (variable == null)
                    {
                        Log.Error(string.Format("DeviceDTMBase:: WriteExportVariablesToOfflineDataBase : VariableDefinition is empty or NULL"));
                        continue;
                    }
                    // Values are written under the variable's own name, not the export key.
                    ItemValue itemValue = new ItemValue(variable.Name, exportItem.Value);
                    ItemResult result = null;
                    DiagnosticInfo diagInfo = null;
                    // Bool values from the model are "1" or "0" and are stored as "True" or
                    // "False".
                    if (variable.DataType.ToLower() == "bool" && !string.IsNullOrEmpty((itemValue.Value.ToString())))
                    {
                        itemValue.Value = exportItem.Value == "1" ? "True" : "False";
                    }
                    // Goes through Write, so the dataset lock applies and the default context's
                    // mode picks the device.
                    StatusCode returnStatus = Write(new OperationContext(), itemValue,
                       out result, out diagInfo);
                    if (StatusCode.IsError(returnStatus))
                    {
                        Log.Error(string.Format("DeviceDTMBase::WriteExportVariablesToOfflineDataBase: Exported Variable {0} failed to write OfflineDatabase", itemValue.Name));
                    }
                }
            }
            else
            {
                Log.Error(string.Format("DeviceDTMBase::WriteExportVariablesToOfflineDataBase: Exported Variable count is zero"));
            }
        }
        /// <summary>
        /// Adds the exported variables to DtmParameter object.Gets the data from FDAModel of device.
        /// </summary>
        /// <param name="dtmParameter"></param>
        /// <param name="applicationDomain"></param>
        protected void AddExportedVariables(DtmParameter dtmParameter, String applicationDomain)
        {
            if (_FDADeviceConfiguration == null)
            {
                Log.Error(string.Format("DeviceDTMBase::AddExportedVariables : Failed to add Exported Variables, FDADeviceConfiguration object is null"));
                return;
            }
            List<ExportItemDefinition> exportItemList = _FDADeviceConfiguration.GetExportItems();
            foreach (ExportItemDefinition exportItem in exportItemList)
            {
                if (exportItem == null)
                {
                    Log.Error(string.Format("DeviceDTMBase::AddExportedVariables : Exported items is NULL"));
                    continue;
                }
                VariableDefinition variable = _FDADeviceConfiguration.GetVariableDefinition(exportItem.Name);
                if (variable == null)
                {
                    Log.Error(string.Format("DeviceDTMBase::AddExportedVariables : Variable Definition is null for the item {0}", exportItem.Name));
                    continue;
                }
                string itemName = variable.Name;
                // Enumerated variables override their data type, so their values go through
                // AddDtmEnumVariableData.
                string dataType = variable.Enum != null ? "enumerator" : Utility.GetFdtDataType(variable.DataType).ToLower();
                string itemValue = string.Empty;
                Item item = new Item() { Name = itemName };
                ItemValueResult itemValueResult = null;
                DiagnosticInfo diagnosticInfo = null;
                // _OfflineDevice must be built; its own mode picks where the values are read from.
                StatusCode statusCode = Read(new OperationContext() { OperationMode = _OfflineDevice.OperationMode }, item,
                   out itemValueResult, out diagnosticInfo);
                // Items whose read fails are left out of the parameter XML.
                if (StatusCode.IsGood(statusCode))
                {
                    itemValue = itemValueResult.Value != null ? itemValueResult.Value.ToString() : string.Empty;
                    if (variable.DataType.ToLower() == "bool" && !string.IsNullOrEmpty(itemValue))
                    {
                        // Stored "True" or "False" is exported as "1" or "0", the reverse of
                        // WriteExportVariablesToOfflineDataBase.
                        itemValue = itemValue.ToLower() == "true" ? "1" : "0";//as per FDAModel
                    }
                    switch (dataType)
                    {
                        case "float":
                        case "int":
                        case "byte":
                            dtmParameter.AddDtmNumberVariableData(itemName, dataType, itemValue, applicationDomain, itemName, variable.LowerLimit, variable.UpperLimit);
                            break;
                        case "ascii":
                        case "packedAscii":
                            dtmParameter.AddDtmStringVariableData(itemName, dataType, itemValue, applicationDomain, itemName, variable.LowerLimit, variable.UpperLimit);
                            break;
                        case "time":
                        case "date":
                            dtmParameter.AddDtmTimeVariableData(itemName, dataType, itemValue, applicationDomain, itemName, variable.LowerLimit, variable.UpperLimit);
                            break;
                        case "enumerator":
                            dtmParameter.AddDtmEnumVariableData(itemName, dataType, itemValue, applicationDomain, itemName, variable.LowerLimit, variable.UpperLimit);
                            break;
                        default:
                            Log.Error(string.Format("DeviceDTMBase::AddExportedVariables: Failed to add export variable for the item {0} and type {1}", itemName, dataType));
                            break;
                    }
                }
            }
        }
        public VariableDefinition GetVariableDefinition(string name)
        {
            if (_FDADeviceConfiguration == null)
            {
                Log.Error("DeviceDTMBase::GetVariableDefinition: Failed to get VariableDefinition. FDADeviceConfiguration object is null");
                return null;
            }
            return _FDADeviceConfiguration.GetVariableDefinition(name);
        }
        #endregion
        #region Implements IFdtChannel methods
        public string IFdtChannel_GetChannelPath(string channelName)
        {
            if ((_DtmState != DTMState.Running) && (_DtmState != DTMState.Configured) && (_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IFdtChannel_GetChannelPath: State machine Failed. current state = {0} and returing Empty string", _DtmState));

                return string.Empty;
            }
            // Example: tag Dev1 and channel Ch0 give "Dev1/Ch0".
            string channelPath = _SystemTag + "/" + channelName;
            Log.Debug(string.Format("DeviceDTMBase:IFdtChannel_GetChannelPath: returning ChannelPath = {0}", channelPath));
            return channelPath;

        }
        #endregion
        #region Implements IFdtCommunicationEvents methods
        /// <summary>
        /// Handler function for the event raised by the communication layer to abort connection
        /// </summary>
        /// <param name="communicationReference">Contains transaction ID used in underlying communication </param>
        public virtual void IFdtCommunicationEvents_OnAbort(string communicationReference)
        {
            if ((_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnAbort: State machine failed,Current state ={0}", _DtmState));

                return;
            }
            // The status becomes Aborted and the state CommunicationSet, and the transaction
            // manager is dropped so later commands fail at once.
            _ConnectionStatus = CommunicationStatus.Aborted;
            Log.Debug(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnAbort: Connection aborted."));

            _DtmState = DTMState.CommunicationSet;
            ReportErrorToFrame(string.Format("{0}: Communication Aborted, Please disconnect {1} and connect again", _DeviceTag, _Name));
            DisposeTransactionManager();
            OnOnlineStateChanged(false);//need to make sure the container updates ctx menu        
            OnFunctionChanged();
        }
        /// <summary>
        /// Handler function for the event raised by the communication layer to notify the result of collecting device identity and connection of a device.
        /// This event can be produced by the communication layer on receiving the call to IFdtCommunication.ConnectRequest().
        /// </summary>
        /// <param name="invokeId">The transaction that produced the response</param>
        /// <param name="response">Connection Response Xml</param>
        public virtual void IFdtCommunicationEvents_OnConnectResponse(string invokeId, string response)
        {
            if ((_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                // Out-of-state responses still release online waiters so they stop waiting.
                SetOnlineSignalEvent();
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: State machine failed,Current state = {0} ", _DtmState));
                return;
            }
            bool result = HandleConnectResponse(response);

            if (result)
            {
                // ParentTag is refreshed on each good connect, before the online device is built.
                ParentTag = GetParentDTMTag();
                Log.Info("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: Device Connection sucessful.");
                result = BuildOnlineDevice();
                if (!result)
                {
                    Log.Error("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: Unable to build the device object.");
                    SetOnlineSignalEvent();
                    OnFunctionChanged();
                    return;
                }
                Log.Debug("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: Online Device object built successfully.");
                // Connected is set only once the online device exists.
                _ConnectionStatus = CommunicationStatus.Connected;

                if (_IsReadItemListRequest)
                {
                    SetOnlineSignalEvent();
                    OnFunctionChanged();
                }
                else
                {
                    // Validation runs on a pool thread; it sets Online and releases waiters when
                    // it ends.
                    ThreadPool.QueueUserWorkItem((state) =>
                        {
                            ValidateDevice();
                        });
                }
            }
            else
            {
                SetOnlineSignalEvent();
                _ConnectionStatus = CommunicationStatus.NotConnected;
                _DtmState = DTMState.CommunicationSet;
                OnFunctionChanged();
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnConnectResponse: Failed to connect. Connection response = {0}", response));
            }
            // Sent before validation finishes, so the frame hears of the connect before the state
            // is Online.
            OnOnlineStateChanged(result);
        }

        /// <summary>
        /// Handler function for the event raised by the communication layer to notify the result of releasing online resources.
        /// </summary>
        public void IFdtCommunicationEvents_OnDisconnectResponse(string invokeId, string response)
        {
            if ((_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnDisconnectResponse: State machine failed,current state = {0} ", _DtmState));
                // Releases the release waiter even when the state check fails.
                SetOfflineSignalEvent();
                return;
            }
            bool result = HandleDisconnectResponse(response);
            if (result)
            {
                _CommunicationReference = string.Empty;
                Log.Info("DeviceDTMBase::IFdtCommunicationEvents_OnDisconnectResponse: Device disconnected sucessfully");
                _DtmState = DTMState.CommunicationSet;
                if (_OnlineDevice == null)
                {
                    Log.Info("DeviceDTMBase::IFdtCommunicationEvents_OnDisconnectResponse: Failed to disconnect the device object");
                    return;
                }
                if (_OnlineDevice != null)
                {
                    // The online device is disposed but the field is kept, so Dispose later calls
                    // Disconnect and Dispose on it again.
                    _OnlineDevice.DataSource.Disconnect();
                    _OnlineDevice.DataSource.Dispose();
                    _OnlineDevice.Disconnect();
                    _OnlineDevice.Dispose();
                }
                OnOnlineStateChanged(false);//need to make sure the container updates ctx menu
                // A short pause after the notification before the offline event is set.
                System.Threading.Thread.Sleep(50);
            }
            else
            {
                // A rejected disconnect leaves the DTM Online; the offline event is released in
                // both cases.
                _DtmState = DTMState.Online;
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnDisconnectResponse:Failed to Disconnect. Disconnect Response = {0} ", response));
            }
            SetOfflineSignalEvent();
        }

        /// <summary>
        /// Handler function for the event raised by the Communication Layer to provide a response to a TransactionRequest().
        /// </summary>
        /// <param name="invokeId">The transaction that produced the response</param>
        /// <param name="response">The response as an Xml file</param>
        public void IFdtCommunicationEvents_OnTransactionResponse(string invokeId, string response)
        {
            if ((_DtmState != DTMState.GoingOffline) && (_DtmState != DTMState.Online) && (_DtmState != DTMState.GoingOnline) && (_DtmState != DTMState.CommunicationSet))
            {
                Log.Error(string.Format("DeviceDTMBase::IFdtCommunicationEvents_OnTransactionResponse: State machine failed, current state = {0}", _DtmState));
                return;
            }
            HandleTransactionResponse(invokeId, response);
        }
        /// <summary>
        /// InvalidDevice makes IDtm_GetFunctions offer the invalid-device function file.
        /// </summary>
        private void ReportInvalidDevice(string errorMessage)
        {
            _ConnectionStatus = CommunicationStatus.InvalidDevice;
            OnOnlineStateChanged(false);//need to make sure the container updates ctx menu
            ReportErrorToFrame(errorMessage);
        }
        /// <summary>
        ///   Build Online device and read all device identity, device category from device to validate the registered device definition
        /// </summary>
        protected void ValidateDevice()
        {
            // A fixed 300 ms pause before validating.
            Thread.Sleep(300);
            DeviceValidationResult result = null;
            // A release request leaves result null, which is logged and reported as not online.
            if (!_PrepareToReleaseCalled)
            {
                if (_DeviceValidate != null)
                {
                    result = _DeviceValidate();
                }
                else
                {
                    result = new DeviceValidationResult(DeviceValidity.Valid, string.Empty);
                }
            }

            if (result != null)
            {
                if (result.DeviceValidity == DeviceValidity.Valid)
                {
                    // Only a Valid result moves the DTM to Online.
                    _DtmState = DTMState.Online;
                    if (!string.IsNullOrEmpty(result.ValidationMessage))
                    {
                        // A Valid result with a message shows it to the user before waiters are
                        // released.
                        ShowUserDialog(string.Empty, _DeviceTag, result.ValidationMessage, MessageBoxButtons.OK.ToString(), MessageBoxButtons.OK.ToString());
                    }
                }
                else
                {
                    ReportInvalidDevice(result.ValidationMessage);
                }
            }
            else
            {
                Log.Error(String.Format("DeviceDTMBase::ValidateDevice: deviceValidationResult pointer is NULL"));
                OnOnlineStateChanged(false);
            }

            // Waiters are released and the frame told to refresh functions whatever the validation
            // outcome.
            SetOnlineSignalEvent();
            OnFunctionChanged();
        }


        /// <summary>
        /// Gets the localized string from string resources
        /// </summary>
        /// <param name="itemLabel">Name of item to get label string for</param>
        /// <returns></returns>
        public string GetLocalizedString(string itemLabel)
        {
            if (_ResourceProvider != null)
            {
                return _ResourceProvider.GetString(itemLabel);
            }
            return itemLabel;
        }
        /// <summary>
        /// The event is nulled after setting, so later calls do nothing until
        /// HandleSetCommunication creates a new one.
        /// </summary>
        protected void SetOnlineSignalEvent()
        {
            if (_OnlineEvent != null)
            {
                _OnlineEvent.Set();
                _OnlineEvent = null;
            }
        }
        /// <summary>
        /// Same one-shot pattern as SetOnlineSignalEvent, for the disconnect event.
        /// </summary>
        protected void SetOfflineSignalEvent()
        {
            if (_OfflineEvent != null)
            {
                _OfflineEvent.Set();
                _OfflineEvent = null;
            }
        }
        #endregion
        #region Implements IFdtEvents methods
        ///<params>systemTag</params>
        ///Handler function for the event raised from the Frame Application when the device DTM instance's child DTM instance raises an IFdtEvents.OnParameterChanged() call.
        public void IFdtEvents_OnChildParameterChanged(string systemTag)
        {
            //do nothing.
        }

        /// <summary>
        /// Handler function for the event raised by the container to the device DTMs that are aware of the same dataset to lock the dataset.
        /// </summary>
        /// <param name="systemTag"></param>
        /// <param name="userName"></param>
        public void IFdtEvents_OnLockDataSet(string systemTag, string userName)
        {
            // Needs _DataSetManager, created in IDtm_Environment; before that this throws.
            bool success = _DataSetManager.OnLockDataSet(systemTag, userName);
            if (!success)
            {
                Log.Error("DeviceDTMBase::IFdtEvents_OnLockDataSet: Failed to lock the data set.");
            }
            else
            {
                Log.Debug("DeviceDTMBase::IFdtEvents_OnLockDataSet: Lock the data set is sucessful");
            }
        }

        /// <summary>
        /// Handler function for the event raised as the DTM parameters to load sub-component.
        /// This will be called when a popup window is closed or beneath signals that the parameters have changed.
        /// </summary>
        /// <param name="systemTag"></param>
        /// <param name="parameter"></param>
        public void IFdtEvents_OnParameterChanged(string systemTag, string parameter)
        {
            // A null parameter path is passed to HandleSetParameters.
            bool success = HandleSetParameters(null, parameter);
            if (!success)
            {
                Log.Error("DeviceDTMBase::IFdtEvents_OnParameterChanged: Unable to save the parameters");
            }
            else
            {
                Log.Debug("DeviceDTMBase::IFdtEvents_OnParameterChanged: Save parameter sucessful.");
            }
        }

        /// <summary>
        /// Handler function for the event raised by the container.
        /// It instructs device DTMs to unlock the dataset so that it can be accessed by others.
        /// </summary>
        /// <param name="systemTag"></param>
        /// <param name="userName"></param>
        public bool IFdtEvents_OnUnlockDataSet(string systemTag, string userName)
        {
            // Like OnLockDataSet, this needs the dataset manager from IDtm_Environment; the result
            // goes back to the container.
            bool success = _DataSetManager.OnUnLockDataSet(systemTag, userName);
            if (!success)
            {
                Log.Error("DeviceDTMBase::IFdtEvents_OnUnlockDataSet: Failed to Unlock the data set");
            }
            else
            {
                Log.Debug("DeviceDTMBase::IFdtEvents_OnUnlockDataSet: Data set unlock is sucessful");
            }
            return success;
        }
        #endregion
    }
}
