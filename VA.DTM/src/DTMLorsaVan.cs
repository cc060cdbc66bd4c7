/*
 * Implements a COM-visible FDT device DTM that registers itself under FDT and protocol categories,
 * builds a HART or Foundation Fieldbus base object, and validates the connected device against its
 * DTM info. On a successful validation it adds the device to shared navigation data, grouped under
 * a communication DTM entry. It then registers the base object in the object registry, serializes
 * the navigation data and prepares the online data source. LaunchApplication reloads the same
 * navigation data to find this device's entry and hands it to an application object, and
 * ExitApplication kills that application's process. The protocol initializers replace the base
 * object and subscribe OnDTMBaseDeviceValidate to its DeviceValidate event.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.DTMDevice;
using SOLRELIO.Network;
using SOLRELIO.Util;
using Jigfdt.Fdt100;

namespace PRINENOR.DTM
{
    /// <summary>
    /// ClassInterfaceType.None means COM generates no class interface, so COM clients reach this
    /// object only through the interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("EA82BEB9-E65B-4198-9BF6-89C32B8BC0AF")]
    [System.Runtime.InteropServices.ProgId("PRINENOR.DTM.DTMLorsaVan")]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DTMLorsaVan : GenericDeviceDTM2, ILorsaVanDTM, IDeviceDtm
    {
        /// <summary>
        /// Created on first launch and reused by later launches; ExitApplication clears it only
        /// when it finds the application's process still running.
        /// </summary>
        private DTMApplication _DtmApplication;

        #region "Constructors"
        /// <summary>
        /// Initializes a new instance of the DTMLorsaVan class.
        /// </summary>
        public DTMLorsaVan()
        {
        }
        #endregion "Constructors"

        # region "Bus, Device Register unregister functions"

        /// <summary>
        /// Receives the class's full registry path and strips the root prefix, because the path
        /// must be relative to Registry.ClassesRoot. Category subkeys are then created under that
        /// class's Implemented Categories key.
        /// </summary>
        [System.Runtime.InteropServices.ComRegisterFunction]
        public static void ComRegister(string key)
        {
            // Extract the GUID from DTM
            StringBuilder sbKey = new StringBuilder(key);
            // Replace removes every occurrence, leaving a path such as the CLSID subkey path of
            // this class.
            sbKey.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Get key handle
            Microsoft.Win32.RegistryKey FDTKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sbKey.ToString() + @"\Implemented Categories", true);
            // Each category subkey gets a readable default value; the two fixed identifiers here
            // get the names "FDT DTM" and "FDT DTM Device".
            Microsoft.Win32.RegistryKey FDTDTMRootCategoryKey = FDTKey.CreateSubKey("{036D1490-387B-11D4-86E1-00E0987270B9}", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            FDTDTMRootCategoryKey.SetValue("", "FDT DTM");
            FDTDTMRootCategoryKey.Close();

            Microsoft.Win32.RegistryKey FDTDTMDeviceCategoryKey = FDTKey.CreateSubKey("{036D1491-387B-11D4-86E1-00E0987270B9}", Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            FDTDTMDeviceCategoryKey.SetValue("", "FDT DTM Device");
            FDTDTMDeviceCategoryKey.Close();

            // Protocol categories use the enum's description as the subkey name and the enum name
            // as the default value; the same descriptions are what ProtocolID is compared against
            // elsewhere in this class.
            string hartCategoryId = EnumUtility.GetEnumDescription(Protocols.HART);
            Microsoft.Win32.RegistryKey FDTDTMHartCategoryKey = FDTKey.CreateSubKey(hartCategoryId, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            FDTDTMHartCategoryKey.SetValue("", Protocols.HART.ToString());
            FDTDTMHartCategoryKey.Close();

            string ffCategoryId = EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus);
            Microsoft.Win32.RegistryKey FDTDTMFFCategoryKey = FDTKey.CreateSubKey(ffCategoryId, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);
            FDTDTMFFCategoryKey.SetValue("", Protocols.FoundationFieldbus.ToString());
            FDTDTMFFCategoryKey.Close();
        }

        /// <summary>
        /// Undoes registration by deleting the class key tree, which also removes the category
        /// subkeys added by ComRegister.
        /// </summary>
        [System.Runtime.InteropServices.ComUnregisterFunction]
        public static void ComUnregister(string key)
        {
            // Extract the GUID from the DTM Register/Unregister script
            StringBuilder sbKey = new StringBuilder(key);
            sbKey.Replace(@"HKEY_CLASSES_ROOT\", "");

            // Get key handle
            Microsoft.Win32.RegistryKey FDTKey = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(sbKey.ToString(), true);
            // DeleteSubKeyTree removes the key together with every subkey beneath it.
            Microsoft.Win32.Registry.ClassesRoot.DeleteSubKeyTree(sbKey.ToString());
        }

        #endregion

        /// <summary>
        /// Initializes the device dtm object.
        /// </summary>
        protected override void Initialize()
        {
            // Stays false if either the constructor or Initialize throws, so the finally block
            // also runs its cleanup on exceptions and raises its own exception in place of the
            // original one.
            bool blnInitialiseOnlineDevice = false;

            try
            {
                //Create Dtm base object and initialize Online device
                string interfaceId = typeof(DTMLorsaVan).GUID.ToString();
                // _DtmBase is the inherited base-object field; this generic instance is later
                // replaced by a protocol-specific one in InitializeProtocolDeviceDTMBase.
                _DtmBase = new LorsaVanDtmBase(interfaceId, string.Empty);
                blnInitialiseOnlineDevice = _DtmBase.Initialize(this);
            }
            finally
            {
                if (!blnInitialiseOnlineDevice)
                {
                    if (_DtmBase != null)
                    {
                        _DtmBase.Dispose();
                        _DtmBase = null;
                    }
                    throw new Exception("DTMLorsaVan initialization Failed.");
                }
            }
        }

        /// <summary>
        /// Folds a software revision into a device code. Values outside 300–399 pass through
        /// unchanged. Inside that range, 361 and above become 361, and 354 and 352 are kept. Every
        /// other value becomes 300, so 375 gives 361, 353 gives 300 and 250 stays 250.
        /// </summary>
        private int GetDeviceTypeCode(int softwareVersionID)
        {

            int devicetypecode = softwareVersionID;
            if (softwareVersionID >= (300) && softwareVersionID <= (399))
            {
                if (softwareVersionID >= 361)
                    devicetypecode = (361);
                else if (softwareVersionID == 354)
                    devicetypecode = (354);
                else if (softwareVersionID == 352)
                    devicetypecode = (352);
                else
                    devicetypecode = (300);
            }
            return devicetypecode;
        }

        /// <summary>
        /// Called when DeviceValidationRequest is requested.
        /// </summary>
        public DeviceValidationResult OnDTMBaseDeviceValidate()
        {
            // Returns null when there is no base object, no identity is found, or no data source
            // definition exists. It returns Valid only when the device code matches DtmInfo;
            // otherwise it returns Invalid with a localized message.
            DeviceValidationResult deviceValidationResult = null;
            // Holds a resource key until the end of the method, where it may be replaced by the
            // formatted localized text.
            string validationMessagePart2 = "res_InvalidDevice";

            DeviceValidity validity = DeviceValidity.Invalid;

            if (_DtmBase == null) return deviceValidationResult;

            DTMLorsaVanFinder finder = new DTMLorsaVanFinder(_DtmBase);
            DeviceIdentity deviceIdentity = finder.Find();

            if (deviceIdentity == null)
            {
                Log.Error("DTM Validation failed");
                return deviceValidationResult;
            }

            if (_DtmBase.DtmInfo != null)
            {
                // The comparison is between strings, so a device code of 352 matches only a
                // DeviceTypeID of exactly "352".
                if (deviceIdentity.DeviceCode.ToString().Equals(_DtmBase.DtmInfo.DeviceTypeID))
                {
                    //Deserialize COM DTM & Device DTM Information.
                    DeserializeNetworkData();
                    // The navigation data is reloaded first so the lookup sees the stored entries.
                    // An existing communication DTM entry is reused when both its parent tag and
                    // its protocol match.
                    ComDTM comDTM = NavigationData.ComDTMCollection.Where(cd => cd.ParentTag.Equals(_DtmBase.ParentTag) &&
                                    cd.ProtocolID.Equals(_DtmBase.ProtocolID)).FirstOrDefault();
                    if (comDTM == null)
                    {
                        // A new entry takes its parent tag, channel and protocol from the base
                        // object.
                        comDTM = new ComDTM();
                        comDTM.ParentTag = _DtmBase.GetParentDTMTag();

                        comDTM.ParentChannel = _DtmBase.GetParentDTMChannel();

                        comDTM.ProtocolID = _DtmBase.ProtocolID;

                        // With no parent tag, the entry is named after its network; any protocol
                        // other than Foundation Fieldbus gets the HART name.
                        if (string.IsNullOrEmpty(comDTM.ParentTag))
                        {
                            if (comDTM.ProtocolID.Equals(EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus)))
                            {
                                comDTM.ParentTag = "FF Network";
                            }
                            else
                            {
                                comDTM.ParentTag = "HART Network";
                            }

                        }
                        comDTM.UserLevel = (int)_DtmBase.DtmUser.UserLevel;
                        // LaunchApplication later selects entries by this UserName together with
                        // ProtocolID.
                        comDTM.UserName = System.Environment.UserName.ToString();
                        NavigationData.ComDTMCollection.Add(comDTM);
                    }



                    GetBusCategoryId();

                    DeviceDTM deviceDTM = new DeviceDTM();
                    deviceDTM.DeviceModel = deviceIdentity.DeviceModel;
                    deviceDTM.DeviceTag = deviceIdentity.DeviceTag;
                    // DeviceCode is derived from the software revision through GetDeviceTypeCode,
                    // while DeviceTypeCode keeps the identity's own value.
                    deviceDTM.DeviceCode = GetDeviceTypeCode(deviceIdentity.SoftwareRevision);
                    deviceDTM.PollingAddress = deviceIdentity.PollingAddress;

                    deviceDTM.ManufactureId = deviceIdentity.ManufacturerID;
                    deviceDTM.DeviceTypeCode = deviceIdentity.DeviceTypeCode;
                    deviceDTM.ParameterSetVersion = deviceIdentity.ParameterSetVersion;
                    deviceDTM.DeviceId = deviceIdentity.HartDeviceID;
                    deviceDTM.SoftwareVersionId = deviceIdentity.SoftwareRevision;

                    deviceDTM.HARTUniqueID = deviceIdentity.HARTUNIQUEID;

                    deviceDTM.BusAddress = _DtmBase.DTMBusAddress;

                    // The communication reference is the key LaunchApplication uses to find this
                    // entry, and the key under which the base object is registered below.
                    deviceDTM.CommunicationReference = _DtmBase.CommunicationReference;


                    deviceDTM.InfoName = _DtmBase.DtmInfo.Name;

                    comDTM.DeviceDTMCollection.Add(deviceDTM);

                    // Registers the base object under its communication reference as a
                    // DeviceDTMBase, so other components can look it up by that reference.
                    ObjectRegistry.GetInstance().RegisterComponentInstance(deviceDTM.CommunicationReference, typeof(DeviceDTMBase), _DtmBase);

                    // The data is stored before the data source is set up, so the new entry stays
                    // persisted even if the method later returns null for a missing definition.
                    SerializeDTMInformation();


                    _DtmBase.Identity = deviceIdentity;

                    if ((_DtmBase != null) && (_DtmBase.OnlineDevice != null) && (_DtmBase.OnlineDevice.DataSource != null))
                    {
                        //Create Device object
                        DeviceDefinition deviceDef = DeviceRegistry.Configuration.GetDeviceDefinition(deviceIdentity.DeviceCode);

                        //Initialize DeviceRegistry
                        if (deviceDef != null)
                        {
                            DataSourceDefinition dataSrcDef = null;

                            // Only an exact HART protocol ID selects the HART data source; every
                            // other protocol uses the Foundation Fieldbus one.
                            if (_DtmBase.ProtocolID == EnumUtility.GetEnumDescription(Protocols.HART))
                            {
                                dataSrcDef = deviceDef.GetDataSource("solrelio.dtm.hart");
                            }
                            else
                            {
                                dataSrcDef = deviceDef.GetDataSource("solrelio.dtm.ff");
                            }

                            if (dataSrcDef == null)
                            {
                                Log.Error("Failed to get DataSourceDefinition");
                                return deviceValidationResult;
                            }

                            // The configuration path and identity are set before InitializeData is
                            // called on the data source.
                            _DtmBase.OnlineDevice.DataSource.ConfigurationPath = dataSrcDef.ConfigurationPath;
                            _DtmBase.OnlineDevice.DataSource.Identity = deviceIdentity;

                            ((SOLRELIO.Network.DataSource)_DtmBase.OnlineDevice.DataSource).InitializeData();

                            if (_DtmBase.OnlineDevice.ResourceProvider != null)
                            {
                                // The UI culture is always set to en-US for this device model.
                                _DtmBase.OnlineDevice.ResourceProvider.SetCurrentUICulture("en-US", deviceIdentity.DeviceModel);
                            }
                        }
                    }

                    validity = DeviceValidity.Valid;
                    validationMessagePart2 = string.Empty;

                    // A valid result carries an empty message.
                    return new DeviceValidationResult((DeviceValidity)validity, string.Empty);

                }

            }

            // Reached when DtmInfo is null or the device code does not match; validity is still
            // Invalid.
            if (this._DtmBase.OnlineDevice != null && this._DtmBase.OnlineDevice.ResourceProvider != null)
            {
                string messageParam1 = this._DtmBase.OnlineDevice.ResourceProvider.GetString(validationMessagePart2);
                // DtmInfo may be null on this path, in which case the GUI label is used.
                string messageArg = (_DtmBase.DtmInfo == null || string.IsNullOrEmpty(_DtmBase.DtmInfo.Name)) ? _DtmBase.SystemGuiLabel : _DtmBase.DtmInfo.Name;
                // The resource text is used as a format string, with the DTM name filling its
                // first placeholder when present and the GUI label used otherwise.
                validationMessagePart2 = string.Format(messageParam1, messageArg);
            }

            // Without a resource provider the message stays the raw key "res_InvalidDevice".
            deviceValidationResult = new DeviceValidationResult((DeviceValidity)validity, validationMessagePart2);

            return deviceValidationResult;
        }

        /// <summary>
        /// Returns the bus category ID of the last non-null supported protocol, or an empty string
        /// when there is no base object, no DtmInfo or no protocol list.
        /// </summary>
        private string GetBusCategoryId()
        {
            string protocolId = string.Empty;
            if (_DtmBase != null && _DtmBase.DtmInfo != null && _DtmBase.DtmInfo.SupportedProtocols != null)
            {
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

        /// <summary>
        /// the event is called from the container for the dtms to update the information in new situations.
        /// </summary>
        public override void NotifyDTMEventToUI(string eventName, string eventParameter)
        {
        }

        /// <summary>
        /// Launching the application
        /// </summary>
        public override bool LaunchApplication(string invokeId, string functionCall, string windowTitle, IDtm dtm)
        {
            // Always returns true. The device entry passed to the application may be null when no
            // stored entry matches.
            bool blnRet = false;

            // Created once and then reused across launches.
            if (_DtmApplication == null)
            {
                _DtmApplication = new DTMApplication();
            }

            DeserializeNetworkData();
            string userName = string.Empty;
            DeviceDTM deviceDtm = null;

            if (NavigationData != null && NavigationData.ComDTMCollection != null && NavigationData.ComDTMCollection.Count > 0 &&
                _DtmBase != null && _DtmBase.DtmUser != null)
            {
                foreach (ComDTM comDTM in NavigationData.ComDTMCollection)
                {
                    // Every entry matching user and protocol has its UserLevel refreshed before
                    // its devices are searched. The loop stops at the first entry that holds this
                    // communication reference, so userName comes from that entry, or from the last
                    // match if none holds it.
                    if (comDTM != null && comDTM.UserName == _DtmBase.ClientUserName && comDTM.ProtocolID == _DtmBase.ProtocolID)
                    {
                        comDTM.UserLevel = (int)_DtmBase.DtmUser.UserLevel;
                        userName = comDTM.UserName;

                        // A missing device collection is treated as no match.
                        deviceDtm = comDTM.DeviceDTMCollection == null ? null : comDTM.DeviceDTMCollection.Where(D => D.CommunicationReference == _DtmBase.CommunicationReference).FirstOrDefault();
                        if (deviceDtm != null)
                        {
                            break;
                        }
                    }
                }
            }

            _DtmApplication.Init(dtm, deviceDtm, invokeId, userName);

            // Serialization persists the UserLevel updates made in the loop.
            SerializeDTMInformation();
            blnRet = true;
            return blnRet;
        }

        /// <summary>
        /// Exit the application (dtm).
        /// </summary>
        public override bool ExitApplication(string invokeId, IDtm dtm)
        {
            // Always returns true, whether or not a process was closed.
            bool blnRet = true;

            if ((dtm != null) && (_DtmApplication != null))
            {
                if ((_DtmApplication.LorsaVanProcess != null) && (!_DtmApplication.LorsaVanProcess.HasExited))
                {
                    // CloseMainWindow only requests a close; the following Kill ends the process
                    // either way.
                    _DtmApplication.LorsaVanProcess.CloseMainWindow();
                    _DtmApplication.LorsaVanProcess.Kill();
                    _DtmApplication = null;
                }
            }
            return blnRet;
        }

        /// <summary>
        /// Initialize the dtm base object for the given protocol.
        /// </summary>
        /// <param name="protocolId"></param>
        public override void InitializeProtocolDeviceDTMBase(string protocolId)
        {
            // An empty protocol ID leaves the current base object untouched.
            if (!string.IsNullOrEmpty(protocolId))
            {
                //Create protocol Dtm base object and initialize Online device
                string interfaceId = typeof(DTMLorsaVan).GUID.ToString();
                // The container and system tag are read from the old base object before it is
                // replaced, because the new one receives them through IDtm_Environment.
                IFdtContainer container = _DtmBase.FdtContainer;
                string sysTag = _DtmBase.SystemTag;

                // For a protocol ID that is neither HART nor Foundation Fieldbus, the existing
                // base object is kept and initialized again.
                if (protocolId == EnumUtility.GetEnumDescription(Protocols.HART))
                {
                    _DtmBase = new LorsaVanHartDtmBase(interfaceId, string.Empty);
                }
                else if (protocolId == EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus))
                {
                    _DtmBase = new LorsaVanFFDtmBase(interfaceId, string.Empty);
                }

                // InitNew runs first, and the environment is set after it, before Initialize.
                _DtmBase.InitNew();
                _DtmBase.IDtm_Environment(sysTag, container);

                if (_DtmBase.Initialize(this))
                {
                    // The handler and timeouts are applied only when Initialize succeeds; a
                    // failure raises no exception and leaves the base object without the handler.
                    _DtmBase.DeviceValidate += OnDTMBaseDeviceValidate;
                    _DtmBase.ConnectionTimeOut = 30000;
                    _DtmBase.DisConnectionTimeOut = 10000;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as InitializeProtocolDeviceDTMBase, but does not call InitNew or
        /// IDtm_Environment on the new base object.
        /// </summary>
        public override void InitializeProtocolDeviceDTMBaseFromStream(string protocolId)
        {
            if (!string.IsNullOrEmpty(protocolId))
            {
                //Create protocol Dtm base object and initialize Online device
                string interfaceId = typeof(DTMLorsaVan).GUID.ToString();

                if (protocolId == EnumUtility.GetEnumDescription(Protocols.HART))
                {
                    _DtmBase = new LorsaVanHartDtmBase(interfaceId, string.Empty);
                }
                else if (protocolId == EnumUtility.GetEnumDescription(Protocols.FoundationFieldbus))
                {
                    _DtmBase = new LorsaVanFFDtmBase(interfaceId, string.Empty);
                }

                // As above, the validation handler and timeouts are set only when initialization
                // succeeds.
                if (_DtmBase.Initialize(this))
                {
                    _DtmBase.DeviceValidate += OnDTMBaseDeviceValidate;
                    _DtmBase.ConnectionTimeOut = 30000;
                    _DtmBase.DisConnectionTimeOut = 10000;
                }
            }
        }
    }
}
