/*
 * Abstract base for a device connection that loads an ADS definition into object lists, connects
 * and logs in, then reads, writes and sends commands to device objects through an
 * ActuatorProtocol, gated by an ActuatorSecurityManager. LoadAds must run first: it builds the
 * low-level ObjectList, the ComplexObjectList over it and the enumeration and name resolvers that
 * the lookups below read. Connect then Login bring the instance online and fill the control-mode,
 * graph and logger lists, while ConnectOffline checks only a password and loads definition lines
 * without a device. A complex-object read or write fans out to each of its low-level IDs in order,
 * and progress and outcomes are announced through the events. Derived classes supply the
 * transport, the connect and disconnect steps, the post-login and pre-import hooks and the
 * hidden-block calculation.
 */
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DataType;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.DefinitionSchema;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Models;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Object;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Protocol;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.StringTable;
using Belreto.Lantavo.SEHAManager.Domain.Actuator.Structure;
using Belreto.Lantavo.SEHAManager.Domain.Communication;
using Belreto.Lantavo.SEHAManager.Domain.Configuration;
using Belreto.Lantavo.SEHAManager.Domain.Exceptions;
using Belreto.Lantavo.SEHAManager.Domain.Extensions;
using Belreto.Lantavo.SEHAManager.Domain.Language;
using Belreto.Lantavo.SEHAManager.Domain.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Belreto.Lantavo.SEHAManager.Domain.Actuator
{
    /// <summary>
    /// Keeps one security manager per instance, created in the constructor with this instance,
    /// while lastActuatorType and CurrentActuator are static and shared by all instances.
    /// </summary>
    public abstract class Actuator : IDisposable
    {
        /// <summary>
        /// Progress and status events pass an ActuatorEventArg holding a text message plus the
        /// sender; the status, login, setup and P-command delegates below carry no sender.
        /// </summary>
        public delegate void AdsParsingEventHandler(ActuatorEventArg e, Actuator sender);
        public delegate void LoadObjectListEventHandler(ActuatorEventArg e, Actuator sender);
        public delegate void LoadEnumerationsEventHandler(ActuatorEventArg e, Actuator sender);
        public delegate void LoadObjectNamesEventHandler(ActuatorEventArg e, Actuator sender);
        public delegate void ConnectionEventHandler(ActuatorEventArg e, Actuator sender);
        public delegate void DisconnectionEventHandler(ActuatorEventArg e, Actuator sender);
        public delegate void StatusDisconnectedEventHandler();
        public delegate void StatusConnectedEventHandler();
        public delegate void ObjectReadEventHandler(IComplexObject e, Actuator sender);
        public delegate void ObjectWrittenEventHandler(IComplexObject e, Actuator sender);
        public delegate void LowLevelObjectReadEventHandler(LowLevelObject e, Actuator sender);
        public delegate void LowLevelObjectWrittenEventHandler(LowLevelObject e, Actuator sender);
        public delegate void BinaryObjectReadEventHandler(string message, Actuator sender);
        public delegate void BinaryObjectWrittenEventHandler(string message, Actuator sender);
        public delegate void LoggedInEventHandler(ControlModeInfo e);
        public delegate void ActualControlModeChangedEventHandler(ControlModeInfo e);
        public delegate void SetupCompleteEventHandler();
        public delegate void PCommandStartedEventHandler(int id);
        public delegate void PCommandFinishedEventHandler(int id, bool success, string actuatorMessage);
        /// <summary>
        /// Callback shape that receives an ID and an error message, returns a bool and reports a
        /// second flag through stopAllProcess.
        /// </summary>
        public delegate bool RetryIgnoreCancelOnReadWrite(string ID, string errorMessage, out bool stopAllProcess);

        #region Attributes for derived objects
        /// <summary>
        /// Static, so each new instance overwrites it with its own ActuatorID; it holds the model
        /// of the most recently constructed actuator.
        /// </summary>
        protected static ActuatorModel lastActuatorType;
        #endregion


        /// <summary>
        /// Leaves GraphObjectInfoList, ControlModesList and the ADS-derived lists null; they are
        /// filled by LoadAds, Login or ConnectOffline, so members that read them need those calls
        /// first.
        /// </summary>
        public Actuator()
        {
            StandardObjectsList = new DataSet();

            LoggerObjectInfoList = new List<ObjectLightInfo>();

            SecurityManager = ActuatorSecurityManager.Create(this);
            RefreshPeriod = 0;
            // ActuatorID is abstract and is read here from the base constructor, so a derived
            // override runs before the derived constructor body and must not depend on fields that
            // body sets.
            lastActuatorType = ActuatorID;
        }

        /// <summary>
        /// Only stops and releases the P-command timer; the communication channel stays as it is
        /// and is closed by Disconnect.
        /// </summary>
        public void Dispose()
        {
            DestroyCommandPTimer();
        }

        #region attributes
        public abstract ActuatorModel ActuatorID { get; }

        #region static
        public static Actuator CurrentActuator { get; protected set; }
        #endregion
        #endregion

        #region internal properties
        /// <summary>
        /// The parsed definition last passed to LoadAds; GetCurrentADSLines reads its FileLines.
        /// </summary>
        protected Ads CurrentADS { get; set; }

        /// <summary>
        /// Low-level objects indexed by integer ID; built from the ADS before ComplexObjectList,
        /// which is created over it.
        /// </summary>
        protected ObjectList ObjectList { get; set; }

        /// <summary>
        /// Complex objects keyed by ID text; each lists the low-level IDs it is made of in
        /// LowLevelID.
        /// </summary>
        protected ComplexObjectList ComplexObjectList { get; set; }
        #endregion

        #region public properties
        /// <summary>
        /// Replaced on each LoadAds; CalculateControlModeInfoList takes the mode names from its
        /// enumeration for object -4.
        /// </summary>
        public EnumerationResolver EnumerationResolver { get; protected set; }

        public ObjectInfoResolver ObjectInfoResolver { get; protected set; }

        /// <summary>
        /// Set by derived connection code; every read, write and command below is skipped without
        /// error while it is false.
        /// </summary>
        public bool OnLine { get; protected set; }

        public bool IsUserLoggedIn
        {
            get
            {
                return SecurityManager.IsUserLoggedIn;
            }
        }

        /// <summary>
        /// True only when the user is logged in, the device is online, the definition has object
        /// -4, the user is not a SpecialUserInfo and has full permission on -4; Login uses it to
        /// choose between reading the real control modes and a single placeholder mode.
        /// </summary>
        public bool CanUserChangeControlMode
        {
            get
            {
                if (!IsUserLoggedIn || !OnLine)
                {
                    return false;
                }

                if (FindObject("-4") == null)
                {
                    return false;
                }

                if (SecurityManager.CurrentUserInfo is SpecialUserInfo)
                {
                    return false;
                }

                return SecurityManager.IsFullPermissionOnObjectGranted(-4);
            }
        }

        /// <summary>
        /// When non-null it replaces every check in CanRefreshStructure; Login clears it before
        /// testing that property.
        /// </summary>
        private bool? canRefreshStructureOverride = null;
        public void OverrideCanRefreshStructure(bool canRefreshStructure)
        {
            this.canRefreshStructureOverride = canRefreshStructure;
        }

        public void ResetCanRefreshStructureOverride()
        {
            this.canRefreshStructureOverride = null;
        }

        /// <summary>
        /// Same shape as CanUserChangeControlMode but for object -7 and with no special-user
        /// exclusion; a set override wins even when offline or logged out.
        /// </summary>
        public bool CanRefreshStructure
        {
            get
            {
                if (canRefreshStructureOverride != null)
                {
                    return canRefreshStructureOverride.Value;
                }

                if (!IsUserLoggedIn || !OnLine)
                {
                    return false;
                }

                if (FindObject("-7") == null)
                {
                    return false;
                }

                return SecurityManager.IsFullPermissionOnObjectGranted(-7);
            }
        }

        /// <summary>
        /// Tries up to three times to read a freshly built low-level object -11, returning true on
        /// the first read that does not throw and false once all three have thrown; exceptions are
        /// swallowed. For example, failures on tries one and two then success on try three gives
        /// true. The read goes straight to ActuatorProtocol, so neither OnLine nor read permission
        /// is checked and no read hook runs.
        /// </summary>
        public bool CanRead_Meno11()
        {
            int delta = 0;
            int MaxTries = 3;
            bool resp = false;
            while (delta < MaxTries)
            {
                try
                {
                    // A new object is built on each try instead of taken from ObjectList, so this
                    // does not depend on LoadAds, only on ActuatorProtocol being set.
                    LowLevelObject lowLev = LowLevelObject.Create(-11, false, null, AdsBlockParamType.TABLE, "R", "PSW_0", "", "");
                    ActuatorProtocol.ReadObject(lowLev);
                    resp = true;
                }
                catch
                {
                    delta++;   //dalle prove fatte e' successo qualche volta che alle prime letture il primo/secondo/terzo oggetto da leggere sia gia' errato
                    if (delta >= MaxTries)
                    {
                        resp = false;
                    }
                    continue;
                }

                // Reached only after a successful read, ending the loop with resp true.
                break;
            }

            return resp;
        }

        public int RefreshPeriod { get; set; }

        /// <summary>
        /// Set by derived classes, and used for every low-level read and write below and for
        /// P-command polling.
        /// </summary>
        public ActuatorProtocol ActuatorProtocol { get; protected set; }
        public ChannelBase CommunicationChannel { get; protected set; }

        public string SerialNumber { get; protected set; }

        /// <summary>
        /// Created empty in the constructor; the private setter keeps other classes from replacing
        /// it.
        /// </summary>
        public DataSet StandardObjectsList { get; private set; }
        public ActuatorSecurityManager SecurityManager { get; set; }

        //contiene per ogni oggetto loggato le informazioni minime per visualizzarlo
        private object controlModeLock = new object();
        /// <summary>
        /// Starts empty and is replaced by Login with the permitted entries of logging table -8.
        /// </summary>
        protected IList<ObjectLightInfo> LoggerObjectInfoList { get; set; }
        public IEnumerable<ObjectLightInfo> LoggerObjectInfos
        {
            get { return LoggerObjectInfoList; }
        }

        /// <summary>
        /// Builds a new list of the IDs on each call, so callers may change the result without
        /// touching the stored entries.
        /// </summary>
        public IList<short> LoggerObjectIDs
        {
            get
            {
                IList<short> resp = new List<short>();
                LoggerObjectInfoList.ToList().ForEach(o => resp.Add(o.ID));
                return resp;
            }
        }
        //contiene per ogni oggetto grafico le informazioni minime per visualizzarlo
        protected IList<ObjectLightInfo> GraphObjectInfoList { get; set; }
        /// <summary>
        /// Null until Login or ConnectOffline computes the graph list.
        /// </summary>
        public IEnumerable<ObjectLightInfo> GraphObjectInfos
        {
            get { return GraphObjectInfoList; }
        }

        /// <summary>
        /// Same copy as LoggerObjectIDs but over the graph list, which is null until Login or
        /// ConnectOffline fills it, so calling earlier throws.
        /// </summary>
        public IList<short> GraphObjectIDs
        {
            get
            {
                IList<short> resp = new List<short>();
                GraphObjectInfoList.ToList().ForEach(o => resp.Add(o.ID));
                return resp;
            }
        }

        /// <summary>
        /// Either the modes derived from enumeration -4 or, when the user cannot change mode, one
        /// Not Supported entry with value -1; assigned only by Login.
        /// </summary>
        protected IList<ControlModeInfo> ControlModesList { get; set; }
        public IEnumerable<ControlModeInfo> GetControlModes
        {
            get { return ControlModesList; }
        }

        /// <summary>
        /// Set by Login, by the read-back in CalculateCurrentControlModeInfo and, before the device
        /// confirms, by ChangeActualControlMode.
        /// </summary>
        public ControlModeInfo ActualControlMode { get; protected set; }

        /// <summary>
        /// Text of the channel's current speed, or an empty string when no channel has been loaded;
        /// Connect puts it into the connected message.
        /// </summary>
        public string BaudRate
        {
            get
            {
                if (CommunicationChannel != null)
                {
                    return CommunicationChannel.currentSpeed.ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Reads ObjectList directly, so it throws before LoadAds has run.
        /// </summary>
        public int LowLevelCount
        {
            get
            {
                return ObjectList.Count;
            }
        }
        #endregion

        #region Event definitions
        public event AdsParsingEventHandler AdsParsingEvent;
        public event LoggedInEventHandler LoggedInEvent;
        public event LoadObjectListEventHandler LoadObjectListEvent;
        public event LoadEnumerationsEventHandler LoadEnumerationsEvent;
        public event LoadObjectNamesEventHandler LoadObjectNamesEvent;
        public event ConnectionEventHandler ConnectionEvent;
        public event DisconnectionEventHandler DisconnectionEvent;
        public event StatusDisconnectedEventHandler StatusDisconnectedEvent;
        public event StatusConnectedEventHandler StatusConnectedEvent;
        public event ObjectReadEventHandler ObjectReadEvent;
        public event ObjectWrittenEventHandler ObjectWrittenEvent;
        public event LowLevelObjectReadEventHandler LowLevelObjectReadEvent;
        public event LowLevelObjectWrittenEventHandler LowLevelObjectWrittenEvent;
        public event BinaryObjectReadEventHandler BinaryObjectReadEvent;
        public event BinaryObjectWrittenEventHandler BinaryObjectWrittenEvent;
        public event ActualControlModeChangedEventHandler ActualControlModeChanged;
        public event SetupCompleteEventHandler SetupCompleteEvent;
        public event PCommandStartedEventHandler PCommandStartedEvent;
        public event PCommandFinishedEventHandler PCommandFinishedEvent;
        #endregion

        #region ADS
        /// <summary>
        /// Load ADS
        /// </summary>
        /// <param name="adsFilePath">ADS file path</param>
        public void LoadAds(string adsFilePath)
        {
            // The parsing message goes out before AdsParser reads the file, so listeners see it
            // even when parsing then throws; the parsed model continues in LoadAds(Ads).
            RaiseAdsParsingEvent(LanguageManager.GetString(LanguageManager.Message.ParsingADSFile));
            AdsParser parser = AdsParser.Create(adsFilePath);

            LoadAds(parser.Parse());
        }
        /// <summary>
        /// Load ADS
        /// </summary>
        /// <param name="adsLines">ADS file lines</param>
        public void LoadAds(string[] adsLines)
        {
            // Same as the path overload but parsing lines already in memory; ConnectOffline uses
            // this one.
            RaiseAdsParsingEvent(LanguageManager.GetString(LanguageManager.Message.ParsingADSFile));
            AdsParser parser = AdsParser.Create(adsLines);

            LoadAds(parser.Parse());
        }
        /// <summary>
        /// Load ADS
        /// </summary>
        /// <param name="ads">Object Model from ADS parsing</param>
        public void LoadAds(Ads ads)
        {
            // A null model throws before any state changes, so the previous definition stays
            // loaded.
            if (ads == null)
            {
                throw new ArgumentNullException("ads");
            }

            // Each list below is replaced, not merged with the previous definition.
            CurrentADS = ads;
            RaiseAdsParsingEvent(LanguageManager.GetString(LanguageManager.Message.LoadingObjectList));

            // ObjectList must exist before ComplexObjectList.Create, which takes it as an
            // argument; moving this step later would pass the previous or a null list.
            ObjectList = ObjectList.Create(ads);

            RaiseAdsParsingEvent(LanguageManager.GetString(LanguageManager.Message.LoadingEnums));

            EnumerationResolver = EnumerationResolver.Create(ads);

            RaiseAdsParsingEvent(LanguageManager.GetString(LanguageManager.Message.LoadingComplexObjectList));

            ComplexObjectList = ComplexObjectList.Create(ads, ObjectList);

            RaiseAdsParsingEvent(LanguageManager.GetString(LanguageManager.Message.LoadingObjNames));

            // Only creates the name resolver; its structure is loaded separately by Login,
            // ConnectOffline or RefreshNonVisibleBlocks.
            ObjectInfoResolver = ObjectInfoResolver.Create(ads);
        }

        public string[] GetCurrentADSLines()
        {
            // Copies into a new array so callers cannot change the stored lines; throws if LoadAds
            // has not run.
            var lines = new string[CurrentADS.FileLines.Count()];
            CurrentADS.FileLines.CopyTo(lines, 0);
            return lines;
        }
        #endregion

        #region connection/disconnection
        /// <summary>
        /// Announces the attempt, loads the transport only if it is missing, then lets the derived
        /// Connection run; the outcome is judged by OnLine, not by whether Connection threw.
        /// </summary>
        public void Connect(IDeviceInfo device)
        {
            try
            {
                RaiseConnectionEvent(LanguageManager.GetString(LanguageManager.Message.ConnectingToAct));

                // Reconnecting reuses an existing channel and protocol; the derived
                // LoadCommunicationSystem is called only when either is null.
                if (CommunicationChannel == null || ActuatorProtocol == null)
                {
                    LoadCommunicationSystem(device);
                }

                try
                {
                    // An exception here is reported through ConnectionEvent and swallowed, so
                    // Connect ends normally through the offline branch with
                    // StatusDisconnectedEvent.
                    Connection(device);
                }
                catch (Exception ex)
                {
                    RaiseConnectionEvent(ex.Message);
                    // don't rethrow needed to accept disconnected connection
                }

                // Online: connected message with BaudRate, then StatusConnectedEvent, then
                // SetupCompleteEvent, in that order.
                if (OnLine)
                {
                    RaiseConnectionEvent(LanguageManager.GetString(LanguageManager.Message.ConnectedToAct, BaudRate));

                    RaiseConnectedEvent();
                    RaiseSetupCompleteEvent();

                }
                else
                {
                    RaiseConnectionEvent(LanguageManager.GetString(LanguageManager.Message.NotConnectedToAct));

                    RaiseDisconnectedEvent();
                }
            }
            catch (Exception ex)
            {
                // Failures outside Connection, such as in LoadCommunicationSystem, are reported
                // and rethrown to the caller.
                RaiseConnectionEvent(ex.Message);
                throw;
            }

        }
        protected abstract void Connection(IDeviceInfo device);


        /// <summary>
        /// Logs the user out before the derived Disconnection runs, then closes the channel if
        /// still open; CommunicationChannel must be set, as it is after Connect.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                RaiseDisconnectionEvent(LanguageManager.GetString(LanguageManager.Message.DisconnectingFromAct));

                SecurityManager.Logout();
                Disconnection();

                if (CommunicationChannel.isOpen)
                {
                    CommunicationChannel.CloseChannel();
                }

                // The disconnected message and StatusDisconnectedEvent follow only when
                // Disconnection left OnLine false.
                if (!OnLine)
                {
                    RaiseDisconnectionEvent(LanguageManager.GetString(LanguageManager.Message.DisconnctedFromAct));

                    RaiseDisconnectedEvent();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from Logout, is reported on DisconnectionEvent and
                // rethrown.
                RaiseDisconnectionEvent(ex.Message);
                throw;
            }
        }

        protected abstract void Disconnection();
        #endregion

        #region Login

        /// <summary>
        /// Works only online: offline, or with bad credentials, it only raises a ConnectionEvent
        /// message and returns without throwing. After a successful login it rebuilds structure,
        /// control modes, graph and logger lists, then raises LoggedInEvent.
        /// </summary>
        public void Login(string userId, string pwd, bool isSpecial)
        {
            try
            {
                if (OnLine)
                {
                    RaiseConnectionEvent(Properties.Resources.MsgLoginToAct);

                    if (SecurityManager.LoginOnline(userId, pwd, isSpecial))
                    {
                        // The derived AfterLogin hook runs before any of the structure and list
                        // rebuilding below.
                        AfterLogin();

                        // Clears any override so the refresh choice follows the newly logged-in
                        // user's real permissions.
                        ResetCanRefreshStructureOverride();

                        if (CanRefreshStructure)
                        {
                            RefreshNonVisibleBlocks(); //la refresh carica anche il nome degli oggetti
                        }
                        else
                        {
                            ObjectInfoResolver.LoadStructure(); // se non c'è la refresh devo comunque caricare il nome degli oggetti
                        }

                        // The list must be built first, because CalculateCurrentControlModeInfo
                        // matches the device value against ControlModesList; it also raises
                        // ActualControlModeChanged before LoggedInEvent.
                        if (CanUserChangeControlMode)
                        {
                            ControlModesList = CalculateControlModeInfoList();
                            CalculateCurrentControlModeInfo();
                        }
                        else
                        {
                            // Placeholder used when mode changes are not allowed, so
                            // ActualControlMode is set in both branches before LoggedInEvent.
                            ControlModesList = new List<ControlModeInfo>();
                            ControlModesList.Add(ControlModeInfo.Create(-1, "Not Supported"));
                            ActualControlMode = ControlModesList[0];

                        }

                        GraphObjectInfoList = CalculateGraphObjectInfoList();
                        // Needs object -8 in the definition as a STRING_TABLE; otherwise GetObject
                        // or the type check throws, and the catch below logs the user out.
                        LoggerObjectInfoList = CalculateLoggerInfoObjectList();

                        RaiseLoggedInEvent(ActualControlMode);
                    }
                    else
                    {
                        RaiseConnectionEvent(Properties.Resources.ErrLoginInvalid);
                    }
                }
                else
                {
                    RaiseConnectionEvent(Properties.Resources.ErrLoginIfConnected);
                }
            }
            catch (Exception ex)
            {

                // Any failure after a successful login undoes it by logging out before reporting
                // and rethrowing, so no half-built session remains logged in.
                SecurityManager.Logout();
                RaiseConnectionEvent(ex.Message);
                throw;
            }
        }

        protected abstract void AfterLogin();
        #endregion

        #region offline management
        /// <summary>
        /// Offline session: a password-only login, then the lines are loaded and names read for
        /// idList. Errors, including a bad password, are reported, log the user out and are not
        /// rethrown, so callers learn of failure only from ConnectionEvent.
        /// </summary>
        public void ConnectOffline(string[] adsLines, string pwd, IEnumerable<short> idList)
        {
            try
            {
                if (!SecurityManager.LoginOffline(pwd))
                {
                    throw new ActuatorAuthenticationException(Properties.Resources.ErrConnectionPwdInvalid);
                }

                LoadAds(adsLines);

                ObjectInfoResolver.LoadStructure(idList);

                // The graph list is rebuilt only if idList is empty or shares an ID with a graph
                // object. For example, idList 5, 12 with graph objects 12 and 40 intersects on 12
                // and rebuilds; idList 5 alone leaves GraphObjectInfoList as it was, possibly
                // null.
                if (idList.Count() > 0)
                {
                    // Graph IDs are converted to short to compare with idList; an ID outside the
                    // short range makes Convert throw.
                    var graphObjectListID = new List<short>(GetGraphObjectList().Select(o => Convert.ToInt16(o.ID)));
                    if (idList.Intersect(graphObjectListID).Count() > 0)
                        GraphObjectInfoList = CalculateGraphObjectInfoList();
                }
                else
                {
                    GraphObjectInfoList = CalculateGraphObjectInfoList();
                }
            }
            catch (Exception ex)
            {
                SecurityManager.Logout();
                RaiseConnectionEvent(ex.Message);
            }
        }
        /// <summary>
        /// Variant taking a parsed model: loads the full structure and always rebuilds the graph
        /// list, with the same swallow-and-logout error handling.
        /// </summary>
        internal void ConnectOffline_TEST(Ads ads, string pwd)
        {
            try
            {
                if (!SecurityManager.LoginOffline(pwd))
                {
                    throw new ActuatorAuthenticationException(Properties.Resources.ErrConnectionPwdInvalid);
                }

                LoadAds(ads);
                ObjectInfoResolver.LoadStructure();

                GraphObjectInfoList = CalculateGraphObjectInfoList();
            }
            catch (Exception ex)
            {
                SecurityManager.Logout();
                RaiseConnectionEvent(ex.Message);
            }
        }
        #endregion

        #region read/write update
        /// <summary>
        /// Unknown IDs throw ArgumentException with a localized message instead of returning null;
        /// FindObject is the lookup that returns null for complex objects.
        /// </summary>
        public LowLevelObject GetLowLevelObject(int id)
        {
            if (!ObjectList.ContainsID(id))
            {
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.NotInList, id.ToString()));
            }

            return ObjectList[id];
        }

        /// <summary>
        /// Looks up the complex object by the ID's text form and casts it; a complex object of
        /// another type makes the cast throw InvalidCastException.
        /// </summary>
        public StandardActuatorObject GetObject(int id)
        {
            if (!ComplexObjectList.ContainsID(id))
            {
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.NotInList, id.ToString()));
            }
            return (StandardActuatorObject)ComplexObjectList[id.ToString()];
        }

        /// <summary>
        /// Returns the interface without casting, so any complex type is accepted.
        /// </summary>
        public IComplexObject GetObject(string id)
        {
            if (!ComplexObjectList.ContainsID(id))
            {
                throw new ArgumentException(LanguageManager.GetString(LanguageManager.Message.NotInList, id.ToString()));
            }
            return ComplexObjectList[id];
        }

        /// <summary>
        /// Keeps only StandardActuatorObject entries whose ObjectType is GRAPH, ordered by ID, as a
        /// new list.
        /// </summary>
        public IList<IComplexObject> GetGraphObjectList()
        {
            return ComplexObjectList.Where(go => go is StandardActuatorObject && ((StandardActuatorObject)go).ObjectType == StandardType.GRAPH).OrderBy(go => go.ID).ToList();
        }

        /// <summary>
        /// Returns null instead of throwing, also before LoadAds has built ComplexObjectList; the
        /// permission properties rely on this to test for objects -4 and -7.
        /// </summary>
        public IComplexObject FindObject(string id)
        {
            if (ComplexObjectList == null)
            {
                return null;
            }

            if (ComplexObjectList.ContainsID(id))
            {
                return ComplexObjectList[id];
            }
            else
            {
                return null;
            }
        }

        public void ReadObject(int id)
        {
            ReadObject(GetObject(id));
        }

        /// <summary>
        /// ObjectReadEvent fires before any low-level read and only while online; the low-level
        /// reads then run in LowLevelID order, and an unknown ID throws part way, after earlier
        /// parts were already read.
        /// </summary>
        public void ReadObject(IComplexObject complexObj)
        {
            if (complexObj == null)
            {
                throw new ArgumentNullException("complexObj");
            }

            if (OnLine)
            {
                RaiseObjectReadEvent(complexObj);
            }

            foreach (int llID in complexObj.LowLevelID)
            {
                ReadObject(GetLowLevelObject(llID));
            }
        }

        /// <summary>
        /// Offline or without read permission the object is skipped silently. AfterReadObject runs
        /// even when the protocol throws, and the exception still reaches the caller.
        /// </summary>
        protected void ReadObject(LowLevelObject obj)
        {
            if (OnLine && SecurityManager.CanReadObject(obj))
            {
                try
                {
                    BeforeReadObject();
                    ActuatorProtocol.ReadObject(obj);
                }
                finally
                {
                    AfterReadObject();
                }
            }
        }

        /// <summary>
        /// Same flow as ReadObject, but each low-level part fetches only its additional bytes at
        /// index.
        /// </summary>
        public void ReadAdditionalObjectData(IComplexObject complexObj, int index)
        {
            if (complexObj == null)
            {
                throw new ArgumentNullException("complexObj");
            }

            if (OnLine)
            {
                RaiseObjectReadEvent(complexObj);
            }

            foreach (int llID in complexObj.LowLevelID)
            {
                ReadAdditionalObjectData(GetLowLevelObject(llID), index);
            }
        }

        protected void ReadAdditionalObjectData(LowLevelObject obj, int index)
        {
            if (OnLine && SecurityManager.CanReadObject(obj))
            {
                try
                {
                    BeforeReadObject();
                    ActuatorProtocol.ReadObjectAdditionalBytes(obj, ReadWriteObjectOptions.i, ReadWriteObjectOptions.I, index);
                }
                finally
                {
                    AfterReadObject();
                }
            }
        }

        public void WriteObject(int id)
        {
            WriteObject(GetObject(id));
        }

        /// <summary>
        /// Mirrors ReadObject: ObjectWrittenEvent fires before the first low-level write, then each
        /// part is written in LowLevelID order with the values already held in the objects.
        /// </summary>
        public void WriteObject(IComplexObject complexObj)
        {
            if (complexObj == null)
            {
                throw new ArgumentNullException("complexObj");
            }

            if (OnLine)
            {
                RaiseObjectWrittenEvent(complexObj);
            }

            foreach (int llID in complexObj.LowLevelID)
            {
                WriteObject(GetLowLevelObject(llID));
            }
        }

        /// <summary>
        /// Needs CanWriteObject; AfterWriteObject runs whether or not the protocol write throws.
        /// </summary>
        protected void WriteObject(LowLevelObject obj)
        {
            if (OnLine && SecurityManager.CanWriteObject(obj))
            {
                try
                {
                    BeforeWriteObject();
                    ActuatorProtocol.WriteObject(obj);
                }
                finally
                {
                    AfterWriteObject();
                }
            }
        }

        /// <summary>
        /// Unlike ReadObject(int) and WriteObject(int), this overload takes a low-level ID, not a
        /// complex one.
        /// </summary>
        public void SendCommand(int id)
        {
            var llObject = GetLowLevelObject(id);
            SendCommand(llObject);
        }

        /// <summary>
        /// Sends each low-level part in order; no ObjectWrittenEvent is raised and the write hooks
        /// are not called.
        /// </summary>
        public void SendCommand(IComplexObject complexObj)
        {
            if (complexObj == null)
            {
                throw new ArgumentNullException("complexObj");
            }

            foreach (int llID in complexObj.LowLevelID)
            {
                var obj = GetLowLevelObject(llID);
                SendCommand(obj);
            }
        }

        /// <summary>
        /// Uses the same protocol write as WriteObject but is gated by CanSendCommand instead of
        /// CanWriteObject; offline or without permission nothing is sent and nothing signals it.
        /// </summary>
        protected void SendCommand(LowLevelObject obj)
        {
            if (OnLine && SecurityManager.CanSendCommand(obj))
            {
                ActuatorProtocol.WriteObject(obj);
            }
        }

        /// <summary>
        /// Empty hooks that derived classes may override; the base wraps each permitted low-level
        /// read and write between a Before and an After call.
        /// </summary>
        protected virtual void BeforeReadObject()
        {
        }
        protected virtual void AfterReadObject()
        {
        }


        protected virtual void BeforeWriteObject()
        {
        }
        protected virtual void AfterWriteObject()
        {
        }

        #endregion

        #region Import/Export Raw Val
        /// <summary>
        /// Base Imported with correct value = correct.
        /// </summary>
        /// <param name="errorList">Output error list with object mismatch</param>
        protected virtual void TestLowLevelsCorrectness(IList<ObjectExceptionToLog> errorList)
        {
            // Complex objects whose first low-level part is write-only or a command are skipped;
            // every other one checks itself and adds mismatches to errorList. Each complex object
            // needs at least one low-level ID, as index 0 is read unconditionally.
            foreach (var obj in ComplexObjectList)
            {
                if (!(GetLowLevelObject(obj.LowLevelID[0]).WriteOnly || GetLowLevelObject(obj.LowLevelID[0]).IsCommand))
                {
                    obj.CheckLowLevCorrectness(errorList);
                }
            }
        }

        /// <summary>
        /// Low-level IDs with CanExport set, in ObjectList order.
        /// </summary>
        public virtual IList<int> GetExportableObjectIDs()
        {
            IList<int> llIDs = new List<int>();
            foreach (LowLevelObject item in ObjectList)
            {
                if (item.CanExport)
                {
                    llIDs.Add(item.ID);
                }
            }
            return llIDs;
        }
        /// <summary>
        /// A null dictionary takes the export-everything path, where
        /// forceAllAdditionalBytesInclusion is not consulted.
        /// </summary>
        public virtual IList<RawObject> ExportAllObjectsRawVal()
        {
            return ExportObjectsRawVal(null, true);
        }


        /// <summary>
        /// Exports the current main value of each selected exportable object plus its additional
        /// byte blocks. With a non-empty idDict, a key is the object ID as text and its value a
        /// comma list of additional-byte keys. Example: key 12 with value 3,5 and force false
        /// exports object 12 with blocks 3 and 5 only; a null or empty value gives the main bytes
        /// alone; force true adds every block. Non-exportable objects are skipped even when listed.
        /// </summary>
        public virtual IList<RawObject> ExportObjectsRawVal(Dictionary<string, object> idDict, bool forceAllAdditionalBytesInclusion)
        {
            bool isAnyIdToRead = false;
            // A null or empty dictionary exports every exportable object; otherwise only the listed IDs.
            if (idDict != null && idDict.Count > 0)
            {
                isAnyIdToRead = true;
            }

            IList<RawObject> rawVals = new List<RawObject>();
            foreach (LowLevelObject item in ObjectList)
            {
                if (isAnyIdToRead == true)
                {
                    if (item.CanExport)
                    {
                        if (idDict.ContainsKey(item.ID.ToString()))
                        {
                            // GetValue from offset 0 over the full Length takes the whole main
                            // value of the object.
                            RawObject rawObject = RawObject.Create(item.ID, item.GetValue(0, item.Length));

                            if (!forceAllAdditionalBytesInclusion)
                            {
                                if (idDict[item.ID.ToString()] != null)
                                {
                                    if (!string.IsNullOrEmpty(idDict[item.ID.ToString()].ToString()))
                                    {
                                        // Parts are compared exactly as split, so a list written
                                        // as 3, 5 yields a part with a leading space that matches
                                        // no key.
                                        string[] additionalIdsList = idDict[item.ID.ToString()].ToString().Split(',');

                                        foreach (var additionalBytes in item.AdditionalBytes)
                                        {
                                            if (additionalIdsList.ToList().Contains(additionalBytes.Key.ToString()))
                                            {
                                                rawObject.AddAdditionalBytes(additionalBytes.Key, additionalBytes.Value.CloneBytesArray());
                                            }
                                        }
                                    }

                                }
                            }
                            else
                            {
                                foreach (var additionalBytes in item.AdditionalBytes)
                                {
                                    rawObject.AddAdditionalBytes(additionalBytes.Key, additionalBytes.Value.CloneBytesArray());
                                }
                            }

                            rawVals.Add(rawObject);
                        }
                    }

                }
                else
                {
                    if (item.CanExport)
                    {
                        RawObject rawObject = RawObject.Create(item.ID, item.GetValue(0, item.Length));

                        foreach (var additionalBytes in item.AdditionalBytes)
                        {
                            rawObject.AddAdditionalBytes(additionalBytes.Key, additionalBytes.Value.CloneBytesArray());
                        }

                        rawVals.Add(rawObject);
                    }
                }

            }
            return rawVals;
        }

        /// <summary>
        /// Import objects from Raw objects
        /// Use static class RawObject.Create to get RawObject list from storage mean
        /// </summary>
        /// <param name="rawObjects">Raw object list</param>
        /// <param name="errorList">Output error list</param>
        public void ImportAllObjectsRawVal(IList<RawObject> rawObjects, IList<ObjectExceptionToLog> errorList)
        {
            // The derived hook sees the whole list before any value is set.
            ActionBeforeImportAllObjectRawVal(rawObjects);

            // Each raw entry is handled on its own: an exception or unknown ID adds one error and
            // the loop continues with the next entry; errorList must not be null.
            foreach (var item in rawObjects)
            {
                try
                {
                    if (ObjectList.ContainsID(item.ID))
                    {
                        // Known IDs that do not allow import are skipped without an error entry.
                        if (ObjectList[item.ID].CanImport)
                        {
                            // Sets the main value from offset 0 over the raw length, then each
                            // additional block by key.
                            ObjectList[item.ID].SetValue(item.Bytes, 0, 0, item.Bytes.Length);
                            foreach (var additionalBytes in item.AdditionalBytes)
                            {
                                ObjectList[item.ID].SetAdditionalBytes(additionalBytes.Key, additionalBytes.Value.CloneBytesArray());
                            }
                        }
                    }
                    else
                    {
                        errorList.Add(new ObjectExceptionToLog(item.ID.ToString(),
                                                               "",
                                                               LanguageManager.GetString(LanguageManager.Message.ObjectNotPresentInInternalObjectList, item.ID.ToString())));
                    }
                }
                catch (Exception ex)
                {
                    errorList.Add(new ObjectExceptionToLog(item.ID.ToString(), "", ex.Message));
                }
            }
            // Runs after every entry has been applied, appending mismatches to the same errorList;
            // the derived RefreshSerial runs last.
            TestLowLevelsCorrectness(errorList);

            RefreshSerial();
        }

        /// <summary>
        /// ActionBeforeImportAllObjectRawVal
        /// </summary>
        /// <param name="rawObjects"></param>
        protected abstract void ActionBeforeImportAllObjectRawVal(IList<RawObject> rawObjects);
        #endregion

        #region Events
        /// <summary>
        /// Each Raise helper invokes its event only when a handler is attached, on the caller's
        /// thread, so an exception from a handler propagates to the code that raised it.
        /// </summary>
        protected void RaiseAdsParsingEvent(string message)
        {
            if (AdsParsingEvent != null)
            {
                AdsParsingEvent(new ActuatorEventArg(message), this);
            }
        }

        protected void RaiseLoadObjectListEvent(string message)
        {
            if (LoadObjectListEvent != null)
            {
                LoadObjectListEvent(new ActuatorEventArg(message), this);
            }
        }

        protected void RaiseLoadEnumerationsEvent(string message)
        {
            if (LoadEnumerationsEvent != null)
            {
                LoadEnumerationsEvent(new ActuatorEventArg(message), this);
            }
        }

        protected void RaiseLoadObjectNamesEvent(string message)
        {
            if (LoadObjectNamesEvent != null)
            {
                LoadObjectNamesEvent(new ActuatorEventArg(message), this);
            }
        }

        /// <summary>
        /// Also carries the login and offline-login messages and errors, not only connection
        /// progress.
        /// </summary>
        protected void RaiseConnectionEvent(string message)
        {
            if (ConnectionEvent != null)
            {
                ConnectionEvent(new ActuatorEventArg(message), this);
            }
        }

        protected void RaiseDisconnectionEvent(string message)
        {
            if (DisconnectionEvent != null)
            {
                DisconnectionEvent(new ActuatorEventArg(message), this);
            }
        }

        /// <summary>
        /// No-argument notification raised by Connect once OnLine is true.
        /// </summary>
        protected void RaiseConnectedEvent()
        {
            if (StatusConnectedEvent != null)
            {
                StatusConnectedEvent();
            }
        }

        /// <summary>
        /// Raised by Connect when left offline and by Disconnect when Disconnection cleared OnLine.
        /// </summary>
        protected void RaiseDisconnectedEvent()
        {
            if (StatusDisconnectedEvent != null)
            {
                StatusDisconnectedEvent();
            }
        }

        protected void RaiseObjectReadEvent(IComplexObject obj)
        {
            if (ObjectReadEvent != null)
            {
                ObjectReadEvent(obj, this);
            }
        }

        protected void RaiseObjectWrittenEvent(IComplexObject obj)
        {
            if (ObjectWrittenEvent != null)
            {
                ObjectWrittenEvent(obj, this);
            }
        }

        protected void RaiseLowLevelObjectReadEvent(LowLevelObject obj)
        {
            if (LowLevelObjectReadEvent != null)
            {
                LowLevelObjectReadEvent(obj, this);
            }
        }

        protected void RaiseLowLevelObjectWriteEvent(LowLevelObject obj)
        {
            if (LowLevelObjectWrittenEvent != null)
            {
                LowLevelObjectWrittenEvent(obj, this);
            }
        }

        protected void RaiseBinaryObjectRead(string message)
        {
            if (BinaryObjectReadEvent != null)
            {
                BinaryObjectReadEvent(message, this);
            }
        }

        protected void RaiseBinaryObjectWritten(string message)
        {
            if (BinaryObjectWrittenEvent != null)
            {
                BinaryObjectWrittenEvent(message, this);
            }
        }

        protected void RaiseSetupCompleteEvent()
        {
            if (SetupCompleteEvent != null)
            {
                SetupCompleteEvent();
            }
        }

        /// <summary>
        /// Raised by SendPCommand before the command is sent.
        /// </summary>
        protected void RaisePCommandStartedEvent(int id)
        {
            if (PCommandStartedEvent != null)
            {
                PCommandStartedEvent(id);
            }
        }

        /// <summary>
        /// Raised from a timer thread-pool callback when a poll succeeds or throws, or from the
        /// caller's thread when sending fails.
        /// </summary>
        protected void RaisePCommandFinishedEvent(int id, bool success, string actuatorMessage)
        {
            if (PCommandFinishedEvent != null)
            {
                PCommandFinishedEvent(id, success, actuatorMessage);
            }
        }

        /// <summary>
        /// Raised by CalculateCurrentControlModeInfo after the lock is released.
        /// </summary>
        protected void RaiseActualControlModeChanged(ControlModeInfo changedControlModeInfo)
        {
            if (ActualControlModeChanged != null)
            {
                ActualControlModeChanged(changedControlModeInfo);
            }
        }

        /// <summary>
        /// Raised last in Login, after every list has been rebuilt.
        /// </summary>
        protected void RaiseLoggedInEvent(ControlModeInfo e)
        {
            if (LoggedInEvent != null)
            {
                LoggedInEvent(e);
            }
        }
        #endregion

        #region static bluetooth methods
        /// <summary>
        /// Case-sensitive prefix test: LANTAVO-01 passes, while lantavo-01 and null or empty names
        /// fail.
        /// </summary>
        public static bool IsAValidBluetoothName(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return false;
            }

            if (!deviceName.StartsWith("LANTAVO"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the name unchanged unless a configured Company is set and differs from lantavo
        /// ignoring case; then every occurrence of lantavo, in any case, is removed, so LANTAVO_42
        /// becomes _42. Null or empty input gives an empty string.
        /// </summary>
        public static string ParseBluetoothDeviceName(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return string.Empty;
            }

            if (!string.IsNullOrEmpty(ActuatorConfigurationManager.Company))
                if (!ActuatorConfigurationManager.Company.Equals("lantavo", StringComparison.InvariantCultureIgnoreCase))
                {
                    deviceName = Regex.Replace(deviceName, "lantavo", "", RegexOptions.IgnoreCase);
                }
            return deviceName;
        }
        #endregion

        #region control mode management
        /// <summary>
        /// usring VIEW as graphic mode
        /// </summary>
        /// <returns></returns>
        private IList<ControlModeInfo> CalculateControlModeInfoList()
        {
            // Builds the selectable modes from enumeration -4: the first entry whose key is 0 or
            // -1 goes first, then every entry whose key is not 0, 2, 3 or -1, in the dictionary's
            // enumeration order. For example, keys -1, 0, 1, 2, 4 give -1, 1, 4, so one VIEW entry
            // stands for all VIEW-like codes.
            IList<ControlModeInfo> resp = new List<ControlModeInfo>();

            var dictHashtable = EnumerationResolver.GetDictionaryValues(-4);

            var controlModesView = dictHashtable.Where(v => ControlModeIsVIEW(v.Key)).ToList();
            if (controlModesView.Count > 0)
            {
                resp.Add(ControlModeInfo.Create(controlModesView[0].Key, controlModesView[0].Value));
            }

            foreach (var item in dictHashtable)
            {
                if (!(ControlModeIsLikeVIEW(item.Key)))
                {
                    resp.Add(ControlModeInfo.Create(item.Key, item.Value));
                }
            }

            return resp;
        }

        /// <summary>
        /// Reads object -4 from the device and picks the list entry with the same value, or the
        /// VIEW entry when the device value is VIEW-like. Example: device value 2 with list -1, 1,
        /// 4 maps to -1; value 7 throws ArgumentException. Offline the read is skipped and the
        /// object's held value is used.
        /// </summary>
        protected ControlModeInfo CalculateCurrentControlModeInfo()
        {
            ControlModeInfo resp = null;
            // The lock keeps this read-and-match from interleaving with the write in
            // ChangeActualControlMode.
            lock (controlModeLock)
            {
                var controlModeObject = (StandardActuatorObject)GetObject(-4);

                ReadObject(controlModeObject);

                resp = ControlModesList.Where(x => x.Value == Convert.ToInt16(controlModeObject.Value) || (ControlModeIsVIEW(x.Value) && ControlModeIsLikeVIEW(Convert.ToInt16(controlModeObject.Value)))).FirstOrDefault();

                if (resp == null)
                {
                    throw new ArgumentException(String.Format("ControlMode not Found!"));
                }

                ActualControlMode = resp;
            }
            RaiseActualControlModeChanged(resp);
            return resp;
        }

        /// <summary>
        /// Sets ActualControlMode at once, writes the new value to object -4 as a command, waits
        /// one second on the calling thread, then reads the mode back; the read-back overwrites
        /// ActualControlMode with what the device reports and raises ActualControlModeChanged.
        /// </summary>
        public void ChangeActualControlMode(ControlModeInfo changedControlModeInfo)
        {
            lock (controlModeLock)
            {
                ActualControlMode = changedControlModeInfo;
                var controlModeObject = (StandardActuatorObject)GetObject(-4);
                controlModeObject.Value = changedControlModeInfo.Value;
                // Going through SendCommand means the write needs CanSendCommand permission and is
                // skipped without error while offline.
                SendCommand(controlModeObject);
            }
            // The wait runs outside the lock, so other control-mode calls are not held up by it.
            Thread.Sleep(1000);
            CalculateCurrentControlModeInfo();
        }

        /// <summary>
        /// Narrower test than ControlModeIsLikeVIEW, used to pick the single VIEW entry that heads
        /// the list.
        /// </summary>
        private bool ControlModeIsVIEW(short code)
        {
            return code == 0 || code == -1;  //comandi possibili NESSUNA che vale 0 e VIEW che vale -1
        }

        // VIEW, OP in press Sanitary and RS press Machine
        public static bool ControlModeIsLikeVIEW(short code)
        {
            return code == 0 || code == 2 || code == 3 || code == -1; //comandi possibili NESSUNA che vale 0 e VIEW che vale -1
        }


        #endregion

        #region Graph management
        /// <summary>
        /// Keeps graph objects the user has full permission on and whose name the resolver knows,
        /// named through ObjectInfoResolver; the structure must be loaded first, as Login and
        /// ConnectOffline do.
        /// </summary>
        private IList<ObjectLightInfo> CalculateGraphObjectInfoList()
        {
            IList<ObjectLightInfo> resp = new List<ObjectLightInfo>();

            var graphList = GetGraphObjectList();

            foreach (var item in graphList)
            {
                if (SecurityManager.IsFullPermissionOnObjectGranted(Convert.ToInt16(item.ID)) && ObjectInfoResolver.HasObjectInfo(item.ID))
                {
                    resp.Add(ObjectLightInfo.Create(Convert.ToInt16(item.ID), ObjectInfoResolver.GetObjectName(item.ID)));
                }
            }

            return resp;
        }

        /// <summary>
        /// Reads the graph object from the device first so the header reflects current values, then
        /// lists one entry per curve container header, labeled with the localized CurveName text
        /// and the header ID.
        /// </summary>
        public IList<ObjectLightInfo> CalculateCurveIndexList(short idGraphObject)
        {
            IList<ObjectLightInfo> resp = new List<ObjectLightInfo>();

            var mainGraphObject = (StandardActuatorObject)GetObject(idGraphObject);

            ReadObject(mainGraphObject);

            foreach (var item in CalculateGraphHeader(idGraphObject).GraphCurvesContainerHeaders)
            {
                resp.Add(ObjectLightInfo.Create(Convert.ToInt16(item.ID), LanguageManager.GetString(LanguageManager.Message.CurveName, item.ID.ToString())));
            }

            return resp;
        }

        /// <summary>
        /// Separates a missing object from one that is not a GRAPH with distinct
        /// ArgumentExceptions; it does no device read, so the header comes from the held value.
        /// </summary>
        public GraphObject CalculateGraphHeader(int objectID)
        {
            var graphObj = FindObject(objectID.ToString());

            if (graphObj == null)
            {
                throw new ArgumentException(string.Format("Curve object {0} not found!", objectID));
            }

            var castGraphObj = graphObj as GRAPH;

            if (castGraphObj == null)
            {
                throw new ArgumentException(string.Format("Object {0} is not a graph!", objectID));
            }

            return castGraphObj.CalculateGraphHeader();
        }

        /// <summary>
        /// Same lookup and checks as CalculateGraphHeader, then hands curveIndex to the GRAPH
        /// object.
        /// </summary>
        public GraphCurvesContainerData ReadCurvesContainerData(int objectID, int curveIndex)
        {
            var graphObj = FindObject(objectID.ToString());

            if (graphObj == null)
            {
                throw new ArgumentException(string.Format("Curve object {0} not found!", objectID));
            }

            var castGraphObj = graphObj as GRAPH;

            if (castGraphObj == null)
            {
                throw new ArgumentException(string.Format("Object {0} is not a graph!", objectID));
            }

            return castGraphObj.ReadCurvesContainerData(curveIndex);
        }
        #endregion

        #region Table management

        /// <summary>
        /// Same lookup pattern for STRING_TABLE objects; no device read is done here.
        /// </summary>
        public StringTableObject CalculateStringTableObject(int objectID)
        {
            var tableObj = FindObject(objectID.ToString());

            if (tableObj == null)
            {
                throw new ArgumentException(string.Format("String table {0} not found!", objectID));
            }

            var castTableObj = tableObj as STRING_TABLE;

            if (castTableObj == null)
            {
                throw new ArgumentException(string.Format("Object {0} is not a string table!", objectID));
            }

            return castTableObj.CalculateStringTableObject();
        }

        /// <summary>
        /// Recupera la lista dei ogg loggati di cui l'utente ha i diritti di visualizzazione
        /// </summary>
        /// <returns></returns>
        private IList<ObjectLightInfo> CalculateLoggerInfoObjectList()
        {
            // Each row's first column is taken as an object ID; rows whose ID the user lacks full
            // permission on are left out.
            IList<ObjectLightInfo> resp = new List<ObjectLightInfo>();

            var loggingTableObj = GetObject(-8); //search for the logging table inside the actuator actual ID
            if (!(loggingTableObj is STRING_TABLE))
            {
                throw new ArgumentException("Object -8 must be a STRING_TABLE");
            }

            //make the read
            ReadObject(loggingTableObj);
            //get the StringTableObject
            var tableCurrentValue = ((STRING_TABLE)loggingTableObj).CalculateStringTableObject().TableData;

            //for each item insert into resp
            if (tableCurrentValue.Rows.Count > 0)
            {
                foreach (DataRow objectIDColumn in tableCurrentValue.Rows)
                {
                    // The column value must convert to short, otherwise Convert.ToInt16 throws and
                    // Login's catch logs the user out.
                    if (SecurityManager.IsFullPermissionOnObjectGranted(Convert.ToInt16(objectIDColumn[0])))
                        resp.Add(ObjectLightInfo.Create(Convert.ToInt16(objectIDColumn[0]), ObjectInfoResolver.GetObjectName(objectIDColumn[0].ToString())));
                }
            }

            return resp;
        }
        #endregion

        #region security management
        /// <summary>
        /// Null lists are refused before reaching SecurityManager; the two setters below use the
        /// same guard.
        /// </summary>
        protected void SetUsers(IList<UserInfo> users)
        {
            if (users == null)
            {
                throw new ArgumentNullException("users");
            }

            SecurityManager.SetUsers(users);
        }

        protected void SetSpecialUsers(IList<SpecialUserInfo> specialUsers)
        {
            if (specialUsers == null)
            {
                throw new ArgumentNullException("specialUsers");
            }

            SecurityManager.SetSpecialUsers(specialUsers);
        }

        protected void SetSpecialUsersRW(IList<SpecialUserRWInfo> specialUsersRW)
        {
            if (specialUsersRW == null)
            {
                throw new ArgumentNullException("specialUsersRW");
            }

            SecurityManager.SetSpecialUsersRW(specialUsersRW);
        }

        /// <summary>
        /// Supplies the hidden-block set that RefreshNonVisibleBlocks hands to SecurityManager.
        /// </summary>
        protected abstract SecurityElementsInfo CalculateNonVisibleBlocks();

        /// <summary>
        /// Hidden blocks are set before the structure is reloaded; Login calls this instead of
        /// LoadStructure when CanRefreshStructure holds.
        /// </summary>
        public void RefreshNonVisibleBlocks()
        {
            SecurityManager.SetHiddenBlocks(CalculateNonVisibleBlocks());
            ObjectInfoResolver.LoadStructure();
        }
        #endregion

        #region pCommand
        /// <summary>
        /// Stops further ticks, then disposes and clears the field, so a second call does nothing;
        /// it is called from inside the timer callback as well.
        /// </summary>
        private void DestroyCommandPTimer()
        {
            if (pCommandTimer != null)
            {
                pCommandTimer.Change(Timeout.Infinite, Timeout.Infinite);
                pCommandTimer.Dispose();
                pCommandTimer = null;
            }
        }

        /// <summary>
        /// At most one P-command timer exists: SendPCommand destroys any previous one before
        /// creating a new one, so starting a new P command ends polling for the last.
        /// </summary>
        protected Timer pCommandTimer = null;
        /// <summary>
        /// Accepts a complex object only with exactly one low-level part: more than one throws
        /// ArgumentException, and with none the index 0 lookup fails.
        /// </summary>
        public void SendPCommand(IComplexObject complexObj)
        {
            if (complexObj == null)
            {
                throw new ArgumentNullException("complexObj");
            }
            if (complexObj.LowLevelID.Count() > 1)
            {
                throw new ArgumentException("SendPCommand for ComplexObject with more than one LowLevelObject not implemented");
            }

            var llObject = GetLowLevelObject(complexObj.LowLevelID[0]);
            SendPCommand(llObject);
        }

        /// <summary>
        /// Set while a poll is in progress so timer ticks that arrive meanwhile return at once; a
        /// poll that returns false clears it for the next tick.
        /// </summary>
        bool pCommandGoing = false;
        /// <summary>
        /// Sends the command, then polls WriteObject_WithP every 2000 ms, starting at once, on
        /// thread-pool threads until it returns true or throws. For example, if the third poll,
        /// near 4000 ms, returns true, the timer is destroyed and PCommandFinishedEvent reports
        /// success with rawVal turned into text by VISIBLE_STRING.
        /// </summary>
        public void SendPCommand(LowLevelObject lowLevel)
        {
            if (lowLevel == null)
            {
                throw new ArgumentNullException("lowLevel");
            }
            // An object that is not a P command is refused, as its poll would never end; a P
            // command goes on to send, and offline its first poll fails and is reported.
            if (!lowLevel.IsPCommand)
            {
                throw new ArgumentException("SendPCommand for an object that is not a P command");
            }

            try
            {
                RaisePCommandStartedEvent(lowLevel.ID);

                // command send
                SendCommand(lowLevel);
                // Cleared before the timer starts so a flag left set by an earlier poll does not
                // block the first tick.
                pCommandGoing = false;

                // attivazione timer di interrogazione risposta
                DestroyCommandPTimer();
                pCommandTimer = new Timer((o) =>
                {
                    try
                    {
                        if (pCommandGoing)
                        {
                            return; //il comando e' gia in esecuzione 
                        }

                        pCommandGoing = true;

                        byte[] rawVal;
                        if (ActuatorProtocol.WriteObject_WithP(lowLevel, out rawVal))
                        {
                            DestroyCommandPTimer();
                            RaisePCommandFinishedEvent(lowLevel.ID, true, VISIBLE_STRING.BytesToString(rawVal));
                        }
                        // Reached after a false poll as well as after success; after false the
                        // next tick polls again.
                        pCommandGoing = false;
                    }
                    catch
                    {
                        // A throwing poll ends polling and reports failure with a fixed message.
                        DestroyCommandPTimer();
                        RaisePCommandFinishedEvent(lowLevel.ID, false, " Error during command execution");
                    }
                }, null, 0, 2000); //il comando P per periodicamente
            }
            catch
            {
                // Failures before the timer is running, such as from SendCommand, are reported as
                // unsuccessful with an empty message instead of being thrown.
                DestroyCommandPTimer();
                RaisePCommandFinishedEvent(lowLevel.ID, false, "");
            }
        }

        #endregion
        #region abstract methods
        /// <summary>
        /// Called by Connect only when CommunicationChannel or ActuatorProtocol is null.
        /// </summary>
        protected abstract void LoadCommunicationSystem(IDeviceInfo device);
        protected abstract void CloseCommunicationSystem();

        /// <summary>
        /// Called at the end of ImportAllObjectsRawVal, after the imported values are applied.
        /// </summary>
        public abstract void RefreshSerial();
        #endregion
    }
}
