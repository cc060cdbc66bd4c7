/*
 * Starts the desktop application on top of the composite-application UnityBootstrapper. The
 * constructor loads the serialized network and device navigation tree. The framework's call to
 * CreateShell then logs environment details, shows a splash window, checks the licence and runs
 * Initialize. Initialize builds the container and registers the network service, resource provider
 * and SQL database; it also sets user privileges, global settings and the UI culture from the
 * server's preference settings. Only after Initialize succeeds is the Shell resolved and shown,
 * and its Loaded handler publishes the navigation tree through the shared UpdateControlEvent.
 * Dispose releases what Initialize created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using PRINENOR.Controls;
using PRINENOR.Controls.Events;
using PRINENOR.Controls.ViewModels;
using PRINENOR.Database;
using Microsoft.Practices.Composite.Events;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Presentation.Events;
using Microsoft.Practices.Composite.UnityExtensions;
using Unity;
using Microsoft.Win32;
using SOLRELIO;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DTM;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.WCFClient;
using Log = SOLRELIO.Log;

namespace PRINENOR
{
    /// <summary>
    /// DTM - Unity Bootstrapper
    /// </summary>
    public class DTMBootstrapper : UnityBootstrapper, IDisposable
    {
        /// <summary>
        /// Flag passed in by the caller; it is only copied onto the shell after the shell is shown.
        /// </summary>
        private bool _IsFDT;
        /// <summary>
        /// DTM SQL Database
        /// </summary>
        private SQLDatabase _Database;

        /// <summary>
        /// Navigation Data (Contains Network + Device heriachy)
        /// </summary>
        private NavigationData _NavigationData;

        /// <summary>
        /// SOLRELIO Container
        /// </summary>
        private IDPIContainer _UnityContainer;

        /// <summary>
        /// Events Aggregator for PubSub model
        /// </summary>
        private IEventAggregator _EventAggregator;

        /// <summary>
        /// Dynamic Language Modal
        /// </summary>
        private IResourceProvider _ResourceProvider;

        /// <summary>
        /// Update Control Event Hook-up
        /// </summary>
        private UpdateControlEvent _UpdateControlEvent;

        #region Constructor
        /// <summary>
        /// DeserializeNetworkData must run before NavigationData is read, because the field takes a
        /// copy of the static reference at construction time.
        /// </summary>
        public DTMBootstrapper(bool isFDT)
        {
            _IsFDT = isFDT;            

            // Intialize the navigation data from serialized file
            GenericDeviceDTM.DeserializeNetworkData();
            // Read later by InitializeUserPrivilege, to match the Windows user, and by
            // OnShellLoaded, which publishes it.
            _NavigationData = GenericDeviceDTM.NavigationData;
        }
        #endregion

        #region IBootstrapper Overrides

        /// <summary>
        /// ConfigurationModuleCatalog takes its module list from the application configuration
        /// file, not from code.
        /// </summary>
        protected override IModuleCatalog GetModuleCatalog()
        {
            // Dynamic Modules loader from configuration file

            ConfigurationModuleCatalog moduleCatalog = new ConfigurationModuleCatalog();
            return moduleCatalog;
        }

        /// <summary>
        /// Called by the bootstrapper to build the main window. The order is logging, splash,
        /// licence check, Initialize, then resolving the Shell. Initialize failing ends the process
        /// with exit code 1. An exception before the Shell is resolved is only logged and shown,
        /// and null is returned without exiting.
        /// </summary>
        protected override DependencyObject CreateShell()
        {
            SplashScreen splashWnd = null;
            Shell shell = null;
            try
            {                
                // Each log call builds an "Assembly.Class.Method" source prefix from reflection
                // before the message.
                Log.Info(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "LorsaVan Trace server started");
                Log.Info(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Build: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
                Log.Info(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "****************OS Information****************");
                // GetOSInfo returns an empty string for platforms and versions it does not map, so
                // this line may log nothing useful.
                Log.Info(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, GetOSInfo());
                // GetSystemDetails never throws; it returns whatever WMI properties it managed to
                // read.
                Log.Info(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, GetSystemDetails());

                // Splash Screen GUI
                splashWnd = new SplashScreen();
                // The splash must be visible before the licence prompt and before Initialize, so
                // that ShowBootupMessage has a window to report progress to.
                splashWnd.Show();

                // This runs after the splash appears; on a missing licence and expired trial it
                // exits the process with code 1 before any initialization (the resource provider
                // is not set yet, so the refusal's title falls back to the plain program name).
                CheckForLicense();
                // Initialzie DTM shell
                if (!Initialize())
                {
                    // Initialize returns false only when the preference settings or their language
                    // setting are missing.
                    Log.Error("Failed to initialize LorsaVan DTM..");
                    Log.Fatal(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "LorsaVan has encountered an unexpected error. \n\nPlease confirm if LorsaVan is installed properly.");
                    MessageBox.Show("LorsaVan has encountered an unexpected error.\nPlease confirm if LorsaVan is installed properly.", "LorsaVan", MessageBoxButton.OK, MessageBoxImage.Hand);
                    // Exit ends the process, so the following return is not reached in practice.
                    Environment.Exit(1);
                    return null;
                }

                // The user name logged here was set by InitializeUserPrivilege during Initialize.
                Log.AuditLog(UserGroupModel.UserInfo.UserName, string.Empty, "LorsaVan Startup", SOLRELIO.Common.EventCategories.System);

                Log.Info("Launching LorsaVan DTM.");
                // The Shell is resolved only after Initialize so that its dependencies, such as
                // IDPIContainer and IResourceProvider, are already registered as the shared
                // instances.
                shell = _UnityContainer.Resolve<Shell>();
                // BeginInvoke queues the work on the shell's dispatcher, so CreateShell returns
                // the shell before it is shown. Loaded is hooked before Show so the event is not
                // missed, and the splash is disposed only once the shell is up.
                shell.Dispatcher.BeginInvoke(new Action(() =>
                {
                    shell.Loaded += OnShellLoaded;
                    shell.Show();
                    shell.IsFDT = _IsFDT;
                    shell.Activate();
                    
                    splashWnd.Dispose();
                    splashWnd = null;
                }));
            }
            catch (Exception ex)
            {
                // This catch does not exit, so the bootstrapper still receives shell, which is
                // null unless the failure came after Resolve.
                Log.FatalException(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "LorsaVan has encountered an unexpected error. \n\nPlease confirm if LorsaVan is installed properly.", ex);
                MessageBox.Show("LorsaVan has encountered an unexpected error.\nPlease confirm if LorsaVan is installed properly.", "LorsaVan", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return shell;
        }

        /// <summary>
        /// Initialize the DTM Components and services
        /// </summary>
        /// <returns>bool</returns>
        protected bool Initialize()
        {
            // The order of steps matters. The container must exist before any resolve, the
            // database must be registered before InitializeUserPrivilege reads it, and the
            // settings must load before the culture is chosen.
            Log.Info("Initializing LorsaVan DTM..");
            bool isInitialized = true;

            // Wraps the base UnityBootstrapper container; all registrations below go through this
            // wrapper.
            _UnityContainer = new SOLRELIOContainer(base.Container);

            // Container Instance Registration
            _UnityContainer.RegisterInstanceWithLifetimeManager<IDPIContainer>(_UnityContainer);

            // Network Service Registration
            _UnityContainer.RegisterTypeWithLifetimeManager(typeof(INetworkService), typeof(WcfNetworkService));
            // The preference settings fetched through this service decide whether the background
            // Windows service has to be started first.
            var networkService = _UnityContainer.Resolve<INetworkService>();

            // Missing preference settings are taken to mean the server is unreachable. The Windows
            // service is started, the network service is resolved again and then told to
            // reconnect.
            if (networkService == null || networkService.PreferenceSettingModel == null || networkService.PreferenceSettingModel.GetPreferenceSetting() == null)
            {
                // Start Server Service
                StartService();

                // Reconnect network service
                if (networkService != null)
                {
                    networkService = _UnityContainer.Resolve<INetworkService>();
                }
                networkService.ReConnect();
            }

            // The concrete ResourceProvider is resolved, then registered as the IResourceProvider
            // instance. Later resolves, such as the ShellViewModel constructor, then share this
            // object.
            _ResourceProvider = _UnityContainer.Resolve<ResourceProvider>();
            _UnityContainer.RegisterInstanceWithLifetimeManager<IResourceProvider>(_ResourceProvider);

            // SQL Datbase Connection
            _Database = _UnityContainer.Resolve<SQLDatabase>();

            // Registered as an instance so every later resolve of SQLDatabase gets this connection
            // rather than a new object.
            _UnityContainer.RegisterInstanceWithLifetimeManager<SQLDatabase>(_Database);
            _Database.CreateSqlCeConnection(true);

            // Application Localization
            AppLocalizationConverter.AppResourceProvider = _ResourceProvider;

            // Initialaize User Privilege
            InitializeUserPrivilege();

            // Register Callback event
            networkService.RegisterCallback(UserGroupModel.UserInfo.UserName, true);

            // Load Global Settings
            isInitialized = LoadGlobalSettings(networkService);
            // On false, the event aggregator, culture and progress messages below are skipped, and
            // _UpdateControlEvent stays null.
            if (!isInitialized)
            {
                return isInitialized;
            }

            // Dynamic Language Modal
            _EventAggregator = _UnityContainer.Resolve<IEventAggregator>();
            // Kept so that OnShellLoaded can publish through the same event instance the view
            // models subscribe to.
            _UpdateControlEvent = _EventAggregator.GetEvent<UpdateControlEvent>();
            
            // Initialize Internationalization
            InitializeInternalization(networkService);

            // The three calls report progress at 10, 20 and 40 percent with localized text, so
            // they must follow InitializeInternalization to appear in the chosen culture.
            ShowBootupMessage(_ResourceProvider.GetString("res_LoadingLanguages"), 10);
            ShowBootupMessage(_ResourceProvider.GetString("res_LoadingUserInterface"), 20);
            ShowBootupMessage(_ResourceProvider.GetString("res_LoadingPreferenceSettings"), 40);

            // Clears the progress listener after the last message. Any later ShowBootupMessage
            // call would throw and be logged by its catch.
            MessageListener.Instance = null;

            return isInitialized;
        }

        /// <summary>
        /// Initialize user privilege
        /// </summary>
        private void InitializeUserPrivilege()
        {
            // Privileges come from the navigation-data entry whose UserName equals the Windows
            // user name. The user record itself is read from, or created through, the user group
            // model.
            IUserGroupModel userGroupModel = new UserGroupModel();
            if (_NavigationData != null && _NavigationData.ComDTMCollection != null && _NavigationData.ComDTMCollection.Count > 0)
            {
                // If the collection has entries but none matches, no privilege and no UserName is
                // set here.
                var thisDTM = _NavigationData.ComDTMCollection.Where(D => D.UserName == Environment.UserName.ToString()).FirstOrDefault();
                if (thisDTM != null)
                {
                    // Administrator, SuperUser and TopLevelUser levels receive all nine
                    // privileges.
                    if (thisDTM.UserLevel == Convert.ToInt32(SOLRELIO.Common.GroupLevels.Level_Administrator) 
                        || thisDTM.UserLevel == Convert.ToInt32(SOLRELIO.Common.GroupLevels.Level_SuperUser)
                        || thisDTM.UserLevel == Convert.ToInt32(SOLRELIO.Common.GroupLevels.Level_TopLevelUser))
                    {
                        // A chained assignment: every property in the chain is set to true.
                        UserGroupModel.UserInfo.PrivilegeConfigurationSelection =
                        UserGroupModel.UserInfo.PrivilegeChangeProtocolMode =
                        UserGroupModel.UserInfo.PrivilegeRunValveSignatureTest =
                        UserGroupModel.UserInfo.PrivilegeCalibrateDevice =
                        UserGroupModel.UserInfo.PrivilegeConfigureDevice =
                        UserGroupModel.UserInfo.PrivilegeChangeDeviceProtection =
                        UserGroupModel.UserInfo.PrivilegeAddDeleteModifyDatabaseTags =
                        UserGroupModel.UserInfo.PrivilegeUserAndSystemAdministration =
                        UserGroupModel.UserInfo.PrivilegeApplicationSetup = true;
                    }
                    else if (thisDTM.UserLevel == Convert.ToInt32(SOLRELIO.Common.GroupLevels.Level_OperatorEngineer))
                    {
                        // OperatorEngineer receives three privileges: protocol mode, valve
                        // signature test and database tag editing.
                        UserGroupModel.UserInfo.PrivilegeChangeProtocolMode =
                        UserGroupModel.UserInfo.PrivilegeRunValveSignatureTest =
                        UserGroupModel.UserInfo.PrivilegeAddDeleteModifyDatabaseTags = true;
                    }
                    else if (thisDTM.UserLevel == Convert.ToInt32(SOLRELIO.Common.GroupLevels.Level_Operator))
                    {
                        // Operator receives only database tag editing. Any other level sets no
                        // privilege but still takes the user name below.
                        UserGroupModel.UserInfo.PrivilegeAddDeleteModifyDatabaseTags = true;
                    }

                    UserGroupModel.UserInfo.UserName = thisDTM.UserName;
                }
            }
            else
            {
                // With no navigation entries, the Windows user name is used and no privilege is
                // set by this method.
                UserGroupModel.UserInfo.UserName = Environment.UserName;
            }

            // If no user record is found, one is added with the current name, no subgroups and the
            // first GroupLabel from the TagGroup table as default group, then read back.
            User userInfo = userGroupModel.GetUserData();
            if (userInfo == null)
            {
                List<string> tagGroups = _Database.ReadSingleColumnValues("TagGroup", "GroupLabel");
                userGroupModel.AddUser(new User
                {
                    Name = UserGroupModel.UserInfo.UserName,
                    HasAccessToSubgroups = new ObservableCollectionEx<Subgroup>(),
                    DefaultGroup = tagGroups[0]
                });

                userInfo = userGroupModel.GetUserData();
            }

            // The default group always comes from the stored user record, whether it was found or
            // just created.
            UserGroupModel.UserInfo.DefaultGroup = userInfo.DefaultGroup;

            // Cleared first so that the list holds only this record's subgroups.
            UserGroupModel.UserInfo.AccessRestrictedList.Clear();
            if (userInfo.HasAccessToSubgroups == null)
            {
                // A null subgroup list is replaced by one holding a single default Subgroup, so
                // the loop below adds exactly one entry.
                userInfo.HasAccessToSubgroups = new ObservableCollectionEx<Subgroup>() { new Subgroup() };
            }

            foreach (Subgroup restrictedGroup in userInfo.HasAccessToSubgroups)
            {
                UserGroupModel.UserInfo.AccessRestrictedList.Add(restrictedGroup.Name);
            }

            // Audited after the user name and access list are settled.
            Log.AuditLog(UserGroupModel.UserInfo.UserName, string.Empty, "Logged In", SOLRELIO.Common.EventCategories.System);
        }
        private void CheckForLicense()
        {
            try
            {
                // A prompt appears only when both the licence and the trial check fail. Either
                // answer ends with exit code 1.
                if (!LicenseManager.IsLicensed && !LicenseManager.IsTrialValid)
                {
                    // The title uses the localized application title when a resource provider is
                    // set, and "LorsaVan" otherwise.
                    if (System.Windows.Forms.MessageBox.Show("Registration confirmation failed."          +
                    "\n\nDo you wish to run LorsaVan Registration Wizard?", string.Format(AppLocalizationConverter.AppResourceProvider?.GetString("res_ApplicationTitle") ?? "LorsaVan"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Yes)
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Launching: VALicenseWiz.exe");
                        // Starts the wizard from the application base directory with the single
                        // argument "1".
                        System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\VALicenseWiz.exe", "1");
                    }
                    Environment.Exit(1);
                    return;
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, ex.StackTrace, ex);
                // Only the unlicensed branch throws (LicenseManager never does): exit when the message box or the wizard fails.
                Environment.Exit(1);
            }
        }
        /// <summary>
        /// Turns Environment.OSVersion into a readable name. For example, Win32NT with Major 6 and
        /// Minor 1 gives "Windows 7", then any service pack and ", Version " with the full version
        /// are appended. Unmapped combinations, such as Major 10, return an empty string.
        /// </summary>
        private string GetOSInfo()
        {
            OperatingSystem operatingSystem = Environment.OSVersion;
            Version version = operatingSystem.Version;

            string operatingSystemName = string.Empty;

            switch (operatingSystem.Platform)
            {
                case PlatformID.Win32Windows:
                    {
                        // Win32Windows releases are told apart by the minor version only: 0, 10 or
                        // 90.
                        switch (version.Minor)
                        {
                            case 0:
                                operatingSystemName = "95";
                                break;
                            case 10:
                                if (version.Revision.ToString().Equals("2222A"))
                                    operatingSystemName = "98SE";
                                else
                                    operatingSystemName = "98";
                                break;
                            case 90:
                                operatingSystemName = "Me";
                                break;
                        }
                        break;
                    }
                case PlatformID.Win32NT:
                    {
                        switch (version.Major)
                        {
                            case 3:
                                operatingSystemName = "NT 3.51";
                                break;
                            case 4:
                                operatingSystemName = "NT 4.0";
                                break;
                            case 5:
                                // Major 5 is "2000" for Minor 0 and "XP" for any other minor.
                                if (version.Minor == 0)
                                    operatingSystemName = "2000";
                                else
                                    operatingSystemName = "XP";
                                break;
                            case 6:
                                // Under Major 6, Minor 0 is Vista, 1 is 7, and any other minor
                                // falls to "8".
                                if (version.Minor == 0)
                                    operatingSystemName = "Vista";
                                else if (version.Minor == 1)
                                    operatingSystemName = "7";
                                else
                                    operatingSystemName = "8";
                                break;
                        }
                        break;
                    }
            }

            // The "Windows" prefix and version suffix are added only when a name was matched.
            if (operatingSystemName != string.Empty)
            {
                operatingSystemName = "Windows " + operatingSystemName;

                if (operatingSystem.ServicePack != string.Empty)
                {
                    operatingSystemName += " " + operatingSystem.ServicePack;
                }

                operatingSystemName += ", Version " + Environment.OSVersion.Version;
            }

            return operatingSystemName;
        }

        /// <summary>
        /// Get system information
        /// </summary>
        /// <returns></returns>
        private string GetSystemDetails()
        {
            // Queries WMI Win32_OperatingSystem and reads only the first returned object. Each
            // property becomes "<Name = value>", with all pairs concatenated. A property that
            // throws, including a null value failing GetType, is skipped.
            string systemDetail = string.Empty;

            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject mgtObject in searcher.Get())
                {
                    // With no property collection the loop exits and an empty string is returned.
                    if (mgtObject.Properties == null)
                        break;

                    foreach (PropertyData property in mgtObject.Properties)
                    {
                        try
                        {
                            var propertyValue = mgtObject[property.Name];
                            if (propertyValue.GetType() == typeof(string[]))
                            {
                                string strValue = string.Empty;
                                foreach (string val in (string[])propertyValue)
                                {
                                    // Array values are joined with a trailing separator; {"a","b"}
                                    // becomes "a|b|".
                                    strValue = strValue + val + "|";
                                }
                                systemDetail = systemDetail + "<" + property.Name + " = " + strValue + ">";
                            }
                            else
                                systemDetail = systemDetail + "<" + property.Name + " = " + propertyValue + ">";
                        }
                        catch { }
                    }
                    // Stops after the first management object even if WMI returns more.
                    break;
                }
            }
            catch (Exception ex)
            {
                // A failure of the query itself is logged, and whatever text was built so far is
                // returned.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name, "Exception occurred while reading system details", ex);
            }
            return systemDetail;
        }

        /// <summary>
        /// Gets System Shutdown Date and Time
        /// </summary>
        /// <returns></returns>
        public static DateTime GetLastSystemShutdown()
        {
            // Reads the binary ShutdownTime value under HKEY_LOCAL_MACHINE and returns it as local
            // time.
            const string SYSTEM_COMPUTERNAME_REG_KEY_NAME = @"System\CurrentControlSet\Control\Windows";


            RegistryKey key = Registry.LocalMachine.OpenSubKey(SYSTEM_COMPUTERNAME_REG_KEY_NAME);

            const string SHUTDOWN_TIME_REG_VALUE_NAME = @"ShutdownTime";

            // The value's first 8 bytes are read as an Int64 FILETIME, in 100-nanosecond ticks
            // since 1601 UTC. FromFileTime converts that count to local time.
            DateTime lastSystemShutdownDT = DateTime.FromFileTime((BitConverter.ToInt64((byte[])key.GetValue(SHUTDOWN_TIME_REG_VALUE_NAME), 0)));
            return lastSystemShutdownDT;
        }
        /// <summary>
        /// Load Global settings and re-store it as Run-time variable
        /// </summary>
        /// <param name="networkService"></param>
        /// <returns>bool</returns>
        private bool LoadGlobalSettings(INetworkService networkService)
        {
            // The preference object is kept alive here because it is stored in GlobalSetting below.
            Preference preferenceSetting = networkService.PreferenceSettingModel.GetPreferenceSetting();
            {
                // Returns false before any global setting is written, so settings are either
                // stored together or not at all.
                if (preferenceSetting == null || preferenceSetting.LanguageSetting == null)
                {
                    return false;
                }

                // The Language setting is stored only if the default language code matches a known
                // Language with a non-empty code; otherwise any earlier value stays.
                Language defaultLanguage = Language.Languages().Where(L => L.Code.Equals(preferenceSetting.LanguageSetting.DefaultLanguage)).FirstOrDefault();
                if (defaultLanguage != null && !string.IsNullOrEmpty(defaultLanguage.Code))
                {
                    GlobalSetting.SetSetting("Language", defaultLanguage.Code);
                }
                GlobalSetting.SetSetting("IndicatorType", preferenceSetting.GeneralSetting.IsDigitalIndicator);
                GlobalSetting.SetSetting("NetworkTreeState", preferenceSetting.GeneralSetting.ShowNetworkTreeCollapsedOnStartup);
                GlobalSetting.SetSetting("ShowOnlyVendorSupportedDevices", preferenceSetting.GeneralSetting.ShowOnlyDeviceSupportedByEIMlink);
                // The whole Preference object is stored as well, for code that needs more than the
                // individual flags above.
                GlobalSetting.SetSetting("PreferenceSetting", preferenceSetting);
            }

            return true;
        }

        /// <summary>
        /// Load Internationalization culture specific resources
        /// </summary>
        /// <param name="networkService"></param>
        private void InitializeInternalization(INetworkService networkService)
        {
            // Preferences are fetched again here. Initialize calls this only after
            // LoadGlobalSettings found a language setting in its own fetch.
            Preference preferenceSetting = networkService.PreferenceSettingModel.GetPreferenceSetting();

            // Default Language
            if (preferenceSetting.LanguageSetting.DefaultLanguage.Equals("zh-CHS"))
            {
                // Only "zh-CHS" and "es-ES" are matched exactly; any other code, such as "fr-FR",
                // falls back to "en-US".
                _ResourceProvider.SetCurrentUICulture("zh-CHS", "");
            }
            else if (preferenceSetting.LanguageSetting.DefaultLanguage.Equals("es-ES"))
            {
                _ResourceProvider.SetCurrentUICulture("es-ES", "");
            }
            else
            {
                _ResourceProvider.SetCurrentUICulture("en-US", "");
            }
        }

        /// <summary>
        /// Show bootup progress information
        /// </summary>
        /// <param name="text">Message</param>
        /// <param name="progress">Progress</param>
        protected void ShowBootupMessage(string text, int progress)
        {
            // Progress is reported through the listener's static Instance. Any failure, including
            // a null Instance, is logged instead of breaking startup.
            try
            {
                MessageListener.Instance.UpdateMessage(text, progress);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception captured while showing progress information in splash screen", ex);
            }
        }

        /// <summary>
        /// Adds nothing to the base module initialization.
        /// </summary>
        protected override void InitializeModules()
        {            
            base.InitializeModules();
        }

        /// <summary>
        /// Starts the "LorsaVanService" Windows service if it is not running and waits up to two
        /// seconds for it. A missing service or a timeout is logged, and startup continues.
        /// </summary>
        private void StartService()
        {
            try
            {
                var proc = new System.ServiceProcess.ServiceController("LorsaVanService");

                // Refresh reloads the status before it is compared.
                proc.Refresh();
                if (proc != null && proc.Status != System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    var timeout = TimeSpan.FromMilliseconds(2000);
                    proc.Start();
                    // Failing to reach Running within the timeout throws, and the general catch
                    // below logs it.
                    proc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, timeout);
                }
            }
            catch (InvalidOperationException ioEx)
            {
                Log.ErrorException("InvalidOperationException occured while starting service ", ioEx);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception occured while starting service ", ex);
            }
        }

        /// <summary>
        /// Publishes the navigation tree as "OnDTMUpdateNodeUpdateEvent" once the shell has loaded.
        /// Subscribers then receive it when the window is ready.
        /// </summary>
        private void OnShellLoaded(object sender, RoutedEventArgs e)
        {
            // Null when Initialize returned early, in which case nothing is published.
            if (_UpdateControlEvent != null)
                _UpdateControlEvent.Publish(new WidgetInfo() { EventName = "OnDTMUpdateNodeUpdateEvent", ObjectNode = _NavigationData });
        }
        #endregion

        #region IDisposable Method

        /// <summary>
        /// Dispose the class object an open instances
        /// </summary>
        public void Dispose()
        {
            // Releases the instance references first, then the static localization provider and
            // global settings.
            if (_NavigationData != null)
            {
                _NavigationData = null;
            }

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

            // Clears the static provider reference that Initialize assigned, so converters no
            // longer hold it.
            if (AppLocalizationConverter.AppResourceProvider != null)
            {
                AppLocalizationConverter.AppResourceProvider.Dispose();
                AppLocalizationConverter.AppResourceProvider = null;
            }

            _EventAggregator = null;
            _UpdateControlEvent = null;

            // Called last, after the instance references above are released.
            GlobalSetting.Dispose(true);
        }
        #endregion
    }
}
