/*
 * Starts the desktop client through a UnityBootstrapper. The constructor fills a network-topology
 * object from the host's device export, then from either command-line arguments or COM launch
 * data. CreateShell logs system details, shows a splash screen, runs Initialize and a license
 * check, resolves the Shell and shows it once the dispatcher is free. Initialize registers
 * services in the container, makes sure the background service answers, copies preferences into
 * GlobalSetting, sets the UI culture and opens the database, in that order, because later steps
 * read what earlier ones stored. Dispose releases the provider, container and database built
 * there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using SOLRELIO;
using SOLRELIO.Application;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using SOLRELIO.WCFClient;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.UnityExtensions;
using Unity;
using PRINENOR.Controls;
using PRINENOR.Controls.Events;
using PRINENOR.Core;
using PRINENOR.Database;
using PRINENOR.Device;

namespace PRINENOR
{
    /// <summary>
    /// This class bootsraps the entire LorsaVan application.
    /// </summary>
    public class DortaTroBootstrapper : UnityBootstrapper, IDisposable
    {
        #region Private member variables

        /// <summary>
        /// Resolved and registered as a singleton in Initialize, which also sets its connection
        /// type; IntializeDataBaseConnection opens it and Dispose releases it.
        /// </summary>
        private SQLDatabase _Database;

        private IEventAggregator _EventAggregator;

        /// <summary>
        /// Stays null until Initialize takes it from the event aggregator; OnShellLoaded publishes
        /// on it only when it is set.
        /// </summary>
        private UpdateControlEvent _UpdateControlEvent;

        /// <summary>
        /// The resource provider initialized at startup
        /// </summary>
        private IResourceProvider _ResourceProvider;

        /// <summary>
        /// The dependency injection container
        /// </summary>
        private IDPIContainer _UnityContainer;

        /// <summary>
        /// The Root node data required to update the Network Tree
        /// </summary>
        private AMSNetworkTopology _AMSTreeRootData = null;

        #endregion Private member variables
        /// <summary>
        /// Initializes a new instance of the <see cref="DortaTroBootstrapper"/> class.
        /// </summary>
        public DortaTroBootstrapper(bool commandLineLaunch)
        {
            // GetNetworkTopology returns null when the export is empty or cannot be parsed, so an
            // empty topology is created in that case and the field assignments below have an
            // object to write to.
            _AMSTreeRootData = GetNetworkTopology();

            if (_AMSTreeRootData == null)
            {
                _AMSTreeRootData = new AMSNetworkTopology();
            }

            // Both launch modes fill the selected tag, plant server and user name: the
            // command-line path parses /d, /u and /s arguments and looks the device up in a file,
            // while the COM path reads tagged values and also sets the version fields.
            if (commandLineLaunch)
            {
                AMSDeviceIdentity device = GetDeviceCommandLineLaunch();
                // These assignments overwrite whatever the export supplied, even when the lookup
                // left a value null.
                _AMSTreeRootData.SelectedTag = device.AMSTag;
                _AMSTreeRootData.PlantServer = device.AMSPlantServer;
                _AMSTreeRootData.UserName = device.UserName;
            }
            else
            {
                // Writes straight into _AMSTreeRootData, so it has to run after the object exists.
                GetDeviceCOMLaunch();
            }
        }

        #region Protected Methods

        /// <summary>
        /// Module definitions come from the application configuration file, not from code here.
        /// </summary>
        protected override IModuleCatalog GetModuleCatalog()
        {
            return new ConfigurationModuleCatalog();
        }

        #endregion Protected Methods
        /// <summary>
        /// Shows the splash screen, initializes the application and creates the main shell window.
        /// </summary>
        /// <returns>The shell instance.</returns>
        protected override DependencyObject CreateShell()
        {
            Shell shell = null;
            SplashScreen splashWnd;

            try
            {
                // Each Log call names its source as assembly.type.method, built by reflection when
                // the call runs.
                Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "LorsaVan Trace server started");
                Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Build: " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
                Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "****************OS Information****************");
                // GetOSInfo returns an empty string for unrecognised versions, and that is logged
                // as it is.
                Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, this.GetOSInfo());
                Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, this.GetSystemDetails());

                // The splash window is shown before Initialize so that the progress text sent
                // through MessageListener is visible while the container, service and database
                // start.
                splashWnd = new SplashScreen();
                splashWnd.Show();

                // Initialize returns false when preferences cannot be loaded or the database
                // cannot be opened; the process then exits with code 1, and exceptions from
                // Initialize go to the catch below instead.
                if (!Initialize())
                {
                    Log.Error("Failed to initialize LorsaVan DortaTro..");
                    Log.Fatal(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "LorsaVan has encountered an unexpected error. \n\nPlease confirm if LorsaVan is installed properly.");
                    MessageBox.Show("LorsaVan has encountered an unexpected error.\nPlease confirm if LorsaVan is installed properly.", "LorsaVan", MessageBoxButton.OK, MessageBoxImage.Hand);

                    Environment.Exit(1);
                    return null;
                }

                // CheckForLicense can end the process, so the shell is resolved only for a
                // licensed or in-trial install.
                this.CheckForLicense();
                Log.Info("Launching LorsaVan DortaTro.");
                shell = _UnityContainer.Resolve<Shell>();
                if (shell == null)
                {
                    Log.Fatal(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "LorsaVan has encountered an unexpected error. \n\nPlease confirm if LorsaVan is installed properly.");
                    VAMessageBox.Show(AppLocalizationConverter.AppResourceProvider, "LorsaVan has encountered an unexpected error.\nPlease confirm if LorsaVan is installed properly.", "res_ApplicationTitle", MessageIcon.Error);
                }

                // Showing the shell is queued on its dispatcher and runs after CreateShell has
                // returned. The handlers are attached before Show so Loaded is caught, and the
                // splash closes only once the shell is visible.
                shell.Dispatcher.BeginInvoke(new Action(() =>
                {
                    shell.Loaded += this.OnShellLoaded;
                    shell.Deactivated += this.OnShellDeactivated;
                    shell.Show();
                    shell.Activate();
                    splashWnd.Dispose();
                    splashWnd = null;
                }));
            }
            catch (Exception ex)
            {
                // Any startup exception is logged and shown to the user; shell is returned as it
                // stands, possibly still null.
                Log.FatalException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "LorsaVan has encountered an unexpected error. \n\nPlease confirm if LorsaVan is installed properly.", ex);
                MessageBox.Show("LorsaVan has encountered an unexpected error.\nPlease confirm if LorsaVan is installed properly.", "LorsaVan", MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return shell;
        }
        /// <summary>
        /// This method is used to initialize the indiviaul modules
        /// </summary>
        /// <returns>Returns the Boolean value</returns>
        protected bool Initialize()
        {
            Log.Info("Initializing LorsaVan DortaTro..");
            bool returnVal = true;

            // Wraps the bootstrapper's Unity container and registers the wrapper as IDPIContainer,
            // so resolved classes can receive the same container as a dependency.
            _UnityContainer = new SOLRELIOContainer(Container);
            _UnityContainer.RegisterInstanceWithLifetimeManager<IDPIContainer>(_UnityContainer);

            // INetworkService maps to WcfNetworkService. The resource provider is resolved once
            // and also stored in the static AppLocalizationConverter, so converters and message
            // boxes share that instance.
            _UnityContainer.RegisterTypeWithLifetimeManager(typeof(INetworkService), typeof(WcfNetworkService));
            this._ResourceProvider = _UnityContainer.Resolve<ResourceProvider>();
            _UnityContainer.RegisterInstanceWithLifetimeManager<IResourceProvider>(this._ResourceProvider);
            AppLocalizationConverter.AppResourceProvider = this._ResourceProvider;

            // A missing service, preference model or preference record is taken to mean the
            // background service is not running. StartService tries to start it, the service is
            // resolved again, and ReConnect is called before the service is used.
            var networkService = _UnityContainer.Resolve<INetworkService>();
            //initializing of service 
            if (networkService == null || networkService.PreferenceSettingModel == null || networkService.PreferenceSettingModel.GetPreferenceSetting() == null)
            {
                this.StartService();
                if (networkService != null)
                {
                    networkService = _UnityContainer.Resolve<INetworkService>();
                }

                networkService.ReConnect();
            }

            // Registers this process with the service under the Windows user name.
            networkService.RegisterCallback(Environment.UserName, false);
            // The database starts as a SQL CE connection with no connection string;
            // IntializeDataBaseConnection later opens it according to this type.
            _Database = _UnityContainer.Resolve<SQLDatabase>();
            _Database.DatabaseConnectionType = DatabaseConnectionType.SQLCeConnection;
            _Database.ConnectionString = null;
            _UnityContainer.RegisterInstanceWithLifetimeManager<SQLDatabase>(_Database);

            // Without a preference record or language setting, startup stops here and CreateShell
            // exits.
            returnVal = LoadGlobalSettings(networkService);

            if (!returnVal)
            {
                return returnVal;
            }

            // Reads the same preference record that LoadGlobalSettings has just checked, so it has
            // to run after that check passes.
            InitializeInternalization(networkService);

            _EventAggregator = this._UnityContainer.Resolve<IEventAggregator>();
            _UpdateControlEvent = _EventAggregator.GetEvent<UpdateControlEvent>();

            #region SplashScreenMessages

            // The three messages reach the splash screen one after another with progress 10, 20
            // and 40; each call pumps the dispatcher and pauses briefly so the text is drawn.
            ShowBootupMessage(_ResourceProvider.GetString("res_LoadingLanguages"), 10);
            ShowBootupMessage(_ResourceProvider.GetString("res_LoadingUserInterface"), 20);
            ShowBootupMessage(_ResourceProvider.GetString("res_LoadingPreferenceSettings"), 40);

            #endregion SplashScreenMessages

            if (!this.IntializeDataBaseConnection())
            {
                return false;
            }

            // Drops the shared listener; the next read of MessageListener.Instance creates a new
            // one.
            MessageListener.Instance = null;

            // Registers the topology built in the constructor as a singleton, so other resolved
            // types receive that same object.
            _UnityContainer.RegisterInstanceWithLifetimeManager<AMSNetworkTopology>(_AMSTreeRootData);

            return returnVal;
        }

        /// <summary>
        /// To get the operaing system version
        /// </summary>
        private string GetOSInfo()
        {
            // Turns Environment.OSVersion into a readable name: by minor version on the 9x
            // platform, and by major and minor version on NT. For example, NT 6.1 gives "Windows
            // 7", then the service pack if there is one, then ", Version " and the full version
            // number.
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;
            String operatingSystem = String.Empty;

            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;

                    case 10:
                        if (vs.Revision.ToString().Equals("2222A"))
                        {
                            operatingSystem = "98SE";
                        }
                        else
                        {
                            operatingSystem = "98";
                        }

                        break;

                    case 90:
                        operatingSystem = "Me";
                        break;

                    default:
                        break;
                }
            }
            else if (os.Platform == PlatformID.Win32NT)
            {
                switch (vs.Major)
                {
                    case 3:
                        operatingSystem = "NT 3.51";
                        break;

                    case 4:
                        operatingSystem = "NT 4.0";
                        break;

                    case 5:
                        if (vs.Minor == 0)
                        {
                            operatingSystem = "2000";
                        }
                        else
                        {
                            operatingSystem = "XP";
                        }

                        break;

                    case 6:
                        if (vs.Minor == 0)
                        {
                            operatingSystem = "Vista";
                        }
                        else if (vs.Minor == 1)
                        {
                            operatingSystem = "7";
                        }
                        else
                        {
                            // Any 6.x version with a minor number above 1 is reported as 8.
                            operatingSystem = "8";
                        }

                        break;

                    default:
                        break;
                }
            }

            // An unrecognised version leaves the name empty, and an empty string is returned
            // without a version suffix.
            if (operatingSystem != String.Empty)
            {
                operatingSystem = "Windows " + operatingSystem;
                if (os.ServicePack != String.Empty)
                {
                    operatingSystem += " " + os.ServicePack;
                }

                operatingSystem += ", Version " + Environment.OSVersion.Version.ToString();
            }

            return operatingSystem;
        }

        /// <summary>
        /// This method used to find installed graphics, processor and hardware details
        /// </summary>
        private string GetSystemDetails()
        {
            // Queries the WMI class Win32_OperatingSystem and writes every property of the first
            // returned object as "<Name = value>". String-array values are joined with "|" after
            // each item, so {"a","b"} becomes "a|b|".
            string info = string.Empty;
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject share in searcher.Get())
                {
                    if (share.Properties == null)
                    {
                        // Only the first returned object is read; the loop is left after it, or
                        // right away when it has no properties.
                        break;
                    }

                    foreach (PropertyData PC in share.Properties)
                    {
                        // A property that throws while being read is dropped by the empty catch,
                        // and the listing goes on with the next property.
                        try
                        {
                            object data = share[PC.Name];
                            if (data.GetType() == typeof(string[]))
                            {
                                string dataStringOfArray = string.Empty;
                                foreach (string item in (string[])data)
                                {
                                    dataStringOfArray += item + "|";
                                }

                                info += "<" + PC.Name + " = " + dataStringOfArray + ">";
                            }
                            else
                            {
                                info += "<" + PC.Name + " = " + ((data != null) ? data.ToString() : null) + ">";
                            }
                        }
                        catch
                        {
                        }
                    }

                    break;
                }
            }
            catch (Exception ex)
            {
                // If the query itself fails, the failure is logged and the text built so far is
                // returned.
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occurred while reading system details", ex);
            }

            return info;
        }

        /// <summary>
        /// This method is used to find when the machine is shutdown last time
        /// </summary>
        /// <returns>Returns the last shutdown date and time</returns>
        public static DateTime GetLastSystemShutdown()
        {
            // Reads the ShutdownTime value under HKLM as raw bytes, converts the first eight to an
            // Int64 Windows file time, and returns it as local time.
            string key = @"System\CurrentControlSet\Control\Windows";
            Microsoft.Win32.RegistryKey oKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(key);
            string name = "ShutdownTime";

            return DateTime.FromFileTime(BitConverter.ToInt64((byte[])oKey.GetValue(name), 0));
        }

        /// <summary>
        /// This method is used to intialize databse connection
        /// </summary>
        /// <returns>returns true if database connection is open or false if not</returns>
        private bool IntializeDataBaseConnection()
        {
            try
            {
                // For a SQL Server connection type with the server unavailable, the user chooses.
                // Yes tries to create the SQL Server database and, if that fails, falls back to
                // local SQL CE after a second prompt. No goes straight to SQL CE. Any other answer
                // exits the process.
                if (_Database.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLServerConncetion) && (!_Database.IsSQLServerAvailable))
                {
                    MessageBoxResult result = VAMessageBox.Show_YesNo(_ResourceProvider, "res_DatabaseNotAccessible", "res_ApplicationTitle", MessageIcon.Warning);
                    if (result == MessageBoxResult.Yes)
                    {
                        if (!_Database.CreateNewSqlServerDatabase(true))
                        {
                            result = VAMessageBox.Show_YesNo(_ResourceProvider, "res_UnabletoConnectwithSqlserver", "res_ApplicationTitle", MessageIcon.Warning);
                            if (result == MessageBoxResult.Yes)
                            {
                                _Database.CreateSqlCeConnection(true);
                            }
                            else
                            {
                                Environment.Exit(1);
                            }
                        }
                        else
                        {
                            _Database.CreateSqlServerConnection();
                        }
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        _Database.CreateSqlCeConnection(true);
                    }
                    else
                    {
                        Environment.Exit(1);
                    }
                }
                else if (_Database.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                {
                    _Database.CreateSqlCeConnection(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as false, which makes Initialize fail and
                // CreateShell exit.
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Exception occurred while initializing database connection.", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This method is used to get the network topology from AMS
        /// </summary>
        public AMSNetworkTopology GetNetworkTopology()
        {
            // Returns null when the export string is empty or cannot be deserialized. A result
            // that lacks its PhysicalNetworks data is logged but still returned.
            AMSNetworkTopology amsTree = null;
            try
            {
                string deviceInfo = GetDeviceInfoFromAMS();

                if (string.IsNullOrEmpty(deviceInfo) == false)
                {
                    // The export is XML text; it is encoded to UTF-8 bytes and read into
                    // AMSNetworkTopology by XmlSerializer.
                    System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(AMSNetworkTopology));

                    MemoryStream memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(deviceInfo));
                    amsTree = (AMSNetworkTopology)xmlSerializer.Deserialize(memoryStream);

                    if (amsTree == null || amsTree.PhysicalNetworks == null || amsTree.PhysicalNetworks.PhysicalNetwork == null)
                    {
                        SOLRELIO.Log.Error("GetAvailableDeviceList():: Deserializing the ams xml data failed");
                    }
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException("GetAvailableDeviceList():: Error while Deserializing device list ", ex);
            }

            return amsTree;
        }

        /// <summary>
        /// This method is used to get the device information from AMS
        /// </summary>
        private string GetDeviceInfoFromAMS()
        {
            // Calls the COM export GetDeviceLocations with an input document that holds only an
            // empty AMSExportParams root, and returns the XML it gives back. On any error the
            // result stays empty, which GetNetworkTopology treats as no data.
            string locationData = string.Empty;

            try
            {
                Velledex.AMS.Public.AmsGenericExports.Interop.VLServicesClass vlObj = new Velledex.AMS.Public.AmsGenericExports.Interop.VLServicesClass();
                XmlDocument amsInputDoc = new XmlDocument();
                XmlNode amsInputNode = amsInputDoc.CreateElement("AMSExportParams");
                amsInputDoc.AppendChild(amsInputNode);

                vlObj.GetDeviceLocations(amsInputDoc.OuterXml, out locationData);
            }
            catch (Exception ex)
            {
                Log.ErrorException("GetDeviceListFromAMS():: Error while fetching AMSDeviceList file ", ex);
            }

            return locationData;
        }

        /// <summary>
        /// This method is used to check for license
        /// </summary>
        private void CheckForLicense()
        {
            try
            {
                // With neither a license nor a valid trial, the user may start the registration
                // wizard with argument "1". The process exits with code 1 either way, and the
                // wizard runs on its own.
                if (!LicenseManager.IsLicensed && !LicenseManager.IsTrialValid)
                {
                    if (System.Windows.Forms.MessageBox.Show("Registration confirmation failed.\n\nDo you wish to run LorsaVan Registration Wizard?", string.Format(AppLocalizationConverter.AppResourceProvider?.GetString("res_ApplicationTitle") ?? "LorsaVan"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Error) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Log.Info(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Launching: VALicenseWiz.exe");
                        Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\VALicenseWiz.exe", "1");
                    }

                    Environment.Exit(1);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, ex);
                // Only the unlicensed branch throws (LicenseManager never does): exit when the message box or the wizard fails.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Copies preference values into GlobalSetting under fixed keys. It returns false only when
        /// the record or its language setting is missing, and that stops startup.
        /// </summary>
        private bool LoadGlobalSettings(INetworkService networkService)
        {
            SOLRELIO.Data.Preference preferenceModel = networkService.PreferenceSettingModel.GetPreferenceSetting();
            {
                if (preferenceModel == null || preferenceModel.LanguageSetting == null)
                {
                    return false;
                }

                // Set the language setting based on the database version.
                Language language = SOLRELIO.Data.Language.Languages().Where(L => L.Code.Equals(preferenceModel.LanguageSetting.DefaultLanguage)).FirstOrDefault();

                if (language != null && !string.IsNullOrEmpty(language.Code))
                {
                    GlobalSetting.SetSetting("Language", language.Code);
                }

                // Set the Indicator setting based on the database version.

                GlobalSetting.SetSetting("IndicatorType", preferenceModel.GeneralSetting.IsDigitalIndicator);

                // Set the Network tree setting based on the database version.
                GlobalSetting.SetSetting("NetworkTreeState", preferenceModel.GeneralSetting.ShowNetworkTreeCollapsedOnStartup);

                // storing show vendor specific devices properties
                GlobalSetting.SetSetting("ShowOnlyVendorSupportedDevices", preferenceModel.GeneralSetting.ShowOnlyDeviceSupportedByEIMlink);

                // The whole record is also stored, under the PreferenceSetting key.
                GlobalSetting.SetSetting("PreferenceSetting", preferenceModel);
            }

            return true;
        }

        /// <summary>
        /// This method is used to Initialize internalization including default language. 
        /// </summary>
        /// <param name="networkService">networkService</param>
        private void InitializeInternalization(INetworkService networkService)
        {
            SOLRELIO.Data.Preference preferenceModel = networkService.PreferenceSettingModel.GetPreferenceSetting();
            // Only zh-CHS and es-ES are used as UI cultures. Any other default language, including
            // one that LoadGlobalSettings accepted, falls back to en-US.
            if (preferenceModel.LanguageSetting.DefaultLanguage.Equals("zh-CHS"))
            {
                _ResourceProvider.SetCurrentUICulture("zh-CHS");
            }
            else if (preferenceModel.LanguageSetting.DefaultLanguage.Equals("es-ES"))
            {
                _ResourceProvider.SetCurrentUICulture("es-ES");
            }
            else
            {
                _ResourceProvider.SetCurrentUICulture("en-US");
            }
        }

        /// <summary>
        /// Shows the booting message.
        /// </summary>
        /// <param name="text">Text to show in SplashScreen.</param>
        protected void ShowBootupMessage(string text, int progress)
        {
            try
            {
                // Errors while updating the splash text are logged and ignored, so a progress
                // message can never stop startup.
                MessageListener.Instance.UpdateMessage(text, progress);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException("Exception captured while showing progress information in splash screen", ex);
            }
        }

        #region Protected Methods

        protected override void InitializeModules()
        {
            base.InitializeModules();
        }

        #endregion Protected Methods
        /// <summary>
        /// This method is used to star the Service
        /// </summary>
        private void StartService()
        {
            try
            {
                //ensure that service will be started find
                System.Windows.Forms.MessageBox.Show(new System.Windows.Forms.Form() { TopMost = true },
                                                     "LorsaVan application has encountered a problem while launching. You need to start the 'LorsaVanService'.",
                                                     "LorsaVan",
                                                     System.Windows.Forms.MessageBoxButtons.OK,
                                                     System.Windows.Forms.MessageBoxIcon.Error);

                //if service is not running in auto mode start service when application dtm is runing
                ServiceController sc = new ServiceController("LorsaVanService");

                // Launches the helper executable that sits beside this assembly with argument
                // START and the runas verb, which asks Windows for elevation; UseShellExecute must
                // be true for a verb to take effect.
                using (Process p = new Process())
                {
                    // You want to be admin. Make that happen here.
                    p.StartInfo.FileName = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + "StartLorsaVanService.exe";
                    p.StartInfo.UseShellExecute = true;
                    p.StartInfo.Arguments = "START";
                    p.StartInfo.Verb = "runas";
                    p.Start();
                }

                // After a fixed 5-second pause, the status is polled every 500 ms up to 11 times,
                // about 5.5 s more at most. The method returns whether or not the service is
                // running by then.
                System.Threading.Thread.Sleep(5000);

                ServiceController dtmService = new ServiceController("LorsaVanService");

                int waitBufferWithServiceEntryPoint = 0;
                while (dtmService.Status != System.ServiceProcess.ServiceControllerStatus.Running && waitBufferWithServiceEntryPoint <= 10)
                {
                    System.Threading.Thread.Sleep(500);
                    waitBufferWithServiceEntryPoint += 1;
                    dtmService.Refresh();
                }
            }
            catch (InvalidOperationException invalidOpEx)
            {
                SOLRELIO.Log.ErrorException("InvalidOperationException occurred while starting service ", invalidOpEx);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException("Exception occurred while starting service ", ex);
            }
        }

        private void GetDeviceCOMLaunch()
        {
            // Takes five values out of the COM launch text by tag name; a missing tag leaves that
            // field null.
            string comoutput = AMSComLaunch.AMSData;
            _AMSTreeRootData.SelectedTag = GetDataFromXml(comoutput, "AMSTAG");
            _AMSTreeRootData.PlantServer = GetDataFromXml(comoutput, "PLANTSERVERNAME");
            _AMSTreeRootData.UserName = GetDataFromXml(comoutput, "AMSUSERNAME");
            _AMSTreeRootData.MaxVersion = GetDataFromXml(comoutput, "MAJOR_VERSION");
            _AMSTreeRootData.MinVersion = GetDataFromXml(comoutput, "MINOR_VERSION");
        }

        private string GetDataFromXml(string amsData, string element)
        {
            string returnData = null;
            try
            {
                // Plain text search, not XML parsing: returns the text between the first <element>
                // and the first </element>. For example, "<AMSTAG>FT-101</AMSTAG>" with element
                // AMSTAG gives "FT-101". A missing tag, a closing tag before the opening one, or a
                // null input (caught) gives null.
                string startElement = "<" + element + ">";
                string endElement = "</" + element + ">";

                int elementStart = amsData.IndexOf(startElement);
                int elementEnd = amsData.IndexOf(endElement);

                if (elementStart >= 0 && elementEnd >= 0 && elementEnd > elementStart)
                {
                    elementStart = elementStart + startElement.Length;
                    returnData = amsData.Substring(elementStart, elementEnd - elementStart);
                }
            }
            catch (System.Exception ex)
            {
                Log.ErrorException("GetDataFromXml():: Exception captured in App.GetDataFromXml ", ex);
            }

            return returnData;
        }

        private AMSDeviceIdentity GetDeviceCommandLineLaunch()
        {
            AMSDeviceIdentity device = new AMSDeviceIdentity();

            try
            {
                // Scans every argument, including the executable path at index 0. An argument
                // containing /d, /u or /s keeps everything after its first two characters, so
                // "/dXYZ" sets the id to "XYZ", and a later match overwrites an earlier one.
                string[] args = Environment.GetCommandLineArgs();
                for (int i = 0; i < args.Length; i++)
                {
                    Log.Debug(string.Format("Arg[{0}] = [{1}]", i, args[i]));
                    if (args[i].Contains("/d"))//Set to COM DeviceId
                    {
                        device.HARTUNIQUEID = args[i].Substring("/d".Length);
                    }
                    if (args[i].Contains("/u"))//Set to USER NAME
                    {
                        device.UserName = args[i].Substring("/u".Length);
                    }

                    if (args[i].Contains("/s"))//Set to AMS Server Name
                    {
                        device.AMSPlantServer = args[i].Substring("/s".Length);
                    }
                }

                this.GetDeviceInfoFromAMS();

                // The id from index 10 onward is compared with each PhysicalNetwork element's
                // AMSId attribute. A missing /d argument, or an id shorter than 10 characters,
                // throws and leaves the device with only the parsed arguments.
                string data = device.HARTUNIQUEID.Substring(10);

                // AMSDeviceList.xml is read from the application path. The first PhysicalNetwork
                // whose AMSId matches supplies AMSTag, DEVICE_REVISION and Protocol from its
                // attributes, and reading stops there.
                using (XmlReader reader = XmlReader.Create(SOLRELIO.Application.App.GetAbsoultePath(@"\AMSDeviceList.xml")))
                {
                    while (reader.Read())
                    {
                        string value = reader.Value;
                        if (reader.IsStartElement("PhysicalNetwork"))
                        {
                            if (reader.MoveToAttribute("AMSId") && reader.Value == data)
                            {
                                reader.MoveToElement();
                                while (reader.MoveToNextAttribute())
                                {
                                    switch (reader.Name)
                                    {
                                        case "AMSTag":
                                            device.AMSTag = reader.Value;
                                            break;

                                        case "DEVICE_REVISION":
                                            // DEVICE_REVISION must fit in an Int16; a non-numeric
                                            // or oversized value throws and ends the lookup with
                                            // the fields read so far.
                                            device.SoftwareRevision = (int)Convert.ToInt16(reader.Value);
                                            break;

                                        case "Protocol":
                                            device.DeviceType = reader.Value;
                                            break;

                                        default:
                                            break;
                                    }
                                }

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("App:GetDevice : Exception Captured while processing COM Launch xml data" + ex?.ToString());
            }

            // The suffix is appended even after a failure; with no /d argument the id becomes just
            // "/Param/".
            device.HARTUNIQUEID = device.HARTUNIQUEID + "/Param/";
            return device;
        }

        private void OnShellLoaded(object sender, RoutedEventArgs e)
        {
            // Publishes the topology under the event name OnAMSUpdateNodeUpdateEvent once the
            // shell has loaded, so subscribers to UpdateControlEvent receive the object filled at
            // startup.
            if (_UpdateControlEvent != null)
            {
                _UpdateControlEvent.Publish(new WidgetInfo() { EventName = "OnAMSUpdateNodeUpdateEvent", ObjectNode = _AMSTreeRootData });
            }
        }

        /// <summary>
        /// Switching Topmost on and then straight off raises the window above others without
        /// leaving it pinned, and focus is then requested. This runs on every deactivation.
        /// </summary>
        private void OnShellDeactivated(object sender, EventArgs e)
        {
            (sender as Window).Topmost = true;
            (sender as Window).Topmost = false;
            (sender as Window).Focus();
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Each resource is released once and its field cleared, so a second Dispose call skips
            // it.
            if (_ResourceProvider != null)
            {
                _ResourceProvider.Dispose();
                _ResourceProvider = null;
            }

            if (_UnityContainer != null)
            {
                _UnityContainer.Dispose();
                _UnityContainer = null;
            }

            if (_Database != null)
            {
                _Database.Dispose();
                _Database = null;
            }

            // The static provider set in Initialize is disposed and cleared as well; after this,
            // AppLocalizationConverter has no provider for lookups.
            if (AppLocalizationConverter.AppResourceProvider != null)
            {
                AppLocalizationConverter.AppResourceProvider.Dispose();
                AppLocalizationConverter.AppResourceProvider = null;
            }

            _AMSTreeRootData = null;
            _EventAggregator = null;
            _UpdateControlEvent = null;

            // Finishes by disposing the shared settings store that LoadGlobalSettings filled.
            GlobalSetting.Dispose(true);
        }

        #endregion
    }
}
