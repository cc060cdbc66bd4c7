/*
 * Starts the desktop application on top of the Composite/Unity bootstrapper. CreateShell logs
 * build and OS details and shows a splash screen. It then runs Initialize and the license check,
 * resolves the Shell from the container and shows it on the dispatcher, where the splash is
 * disposed. Initialize fills the three fields: it wires the container, makes sure the network
 * service can read preference settings, configures the database and copies preferences into
 * GlobalSetting. Because CreateShell resolves the Shell through those fields, Initialize must
 * succeed first. Dispose releases the provider, the container and the global settings.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using Microsoft.Practices.Composite.UnityExtensions;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Events;
using Unity;
using PRINENOR.Database;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.Core;
using SOLRELIO.WCFClient;
using SOLRELIO.Controls;
using PRINENOR.Controls;
using System.Reflection;
using Microsoft.Win32;
using System.Windows.Forms;

namespace PRINENOR
{
    /// <summary>
    /// BootStrap class derived from UnityBootstrapper
    /// </summary>
    class Bootstrapper : UnityBootstrapper, IDisposable
    {
        /// <summary>
        /// Resolved in Initialize, registered as IResourceProvider and also assigned to
        /// AppLocalizationConverter.AppResourceProvider, so both start out referring to the same
        /// instance; used for splash texts and the UI culture.
        /// </summary>
        private ResourceProvider _ResourceProvider = null;
                
        /// <summary>
        /// Null until Initialize wraps the base bootstrapper's Container; every later Resolve in
        /// this class, including the Shell in CreateShell, goes through this wrapper.
        /// </summary>
        private IDPIContainer _UnityContainer = null;

        /// <summary>
        /// Resolved and forced to the SQL CE connection type in Initialize before being registered
        /// as an instance; IntializeDataBaseConnection reads that type to choose its branch.
        /// </summary>
        private SQLDatabase _Database = null;

        #region Bootstrapper

        /// <summary>
        /// Instantiates Bootstrapper Object.
        /// </summary>
        public Bootstrapper()
            : base()
        {
        }

        #endregion
        #region Abstract Methods

        /// <summary>
        /// Gets the Module Catalog into which modules should be added.  
        /// </summary>
        /// <returns>The populated <see cref="ModuleCatalog"/>.</returns>
        protected override IModuleCatalog GetModuleCatalog()
        {
            // ConfigurationModuleCatalog takes its module definitions from the application
            // configuration file rather than from code.
            return new ConfigurationModuleCatalog();
        }

        /// <summary>
        /// This creates LorsaVan main window
        /// </summary>
        /// <returns>
        /// LorsaVan Window object
        /// </returns>
        protected override DependencyObject CreateShell()
        {
            // Stays null if any step below throws, in which case the method returns null after
            // showing the error box.
            Shell window = null;
            SplashScreen splashWnd = null;
            // Used both as the message box caption and as the {0} text inside the error message.
            string assemblyName = "LorsaVan";

            try
            {
                // Every log call in this class builds its source tag the same way: assembly name,
                // declaring type and method name joined by dots. An example is
                // "<assembly>.Bootstrapper.CreateShell"; string.Format receives no placeholders,
                // so the text passes through unchanged.
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           "LorsaVan Trace server started");

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           "Build: " + Assembly.GetExecutingAssembly().GetName().Version);

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           string.Format("****************OS Information****************"));

                // Record OS details 
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           GetOSInfo());
                // Record OS system details - to capture RAM size
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           GetSystemDetails());

                // Shown before the slow integrity, service and license steps so the user sees
                // progress. It is disposed only inside the dispatcher callback below, after the
                // shell is visible.
                splashWnd = new SplashScreen();
                splashWnd.Show();

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           "Checking For application integrity...");

                // Initialize returns false on any caught exception or missing preference data.
                // This path logs, shows a plain WPF box (the resource provider may not exist yet)
                // and ends the process with exit code 1.
                if (!Initialize())
                {
                    SOLRELIO.Log.Fatal(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           string.Format("LorsaVan has encountered an unexpected error. " + "\n" + "\n" + "Please confirm if LorsaVan is installed properly."));

                    System.Windows.MessageBox.Show(string.Format("{0} has encountered an unexpected error." + "\n" + "Please confirm if {0} is installed properly.", assemblyName), assemblyName, MessageBoxButton.OK, MessageBoxImage.Hand);

                    Environment.Exit(1);
                    return null;
                }

                // Runs after Initialize so the localized application title is available. It either
                // returns normally or ends the process.
                CheckForLicense();

                // The audit entry records the Windows account name of the user starting the
                // application.
                SOLRELIO.Log.AuditLog(Environment.UserName, string.Empty, "LorsaVan Startup", EventCategories.Application);

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           string.Format("Launching LorsaVan."));

                // Resolving through the container lets the Shell receive the network service,
                // resource provider and database that Initialize registered.
                window = this._UnityContainer.Resolve<Shell>();

                if (window == null)
                {
                    SOLRELIO.Log.Fatal(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           string.Format("LorsaVan has encountered an unexpected error. " + "\n" + "\n" + "Please confirm if LorsaVan is installed properly."));

                    // Unlike the earlier failure path, this uses the localized message box,
                    // passing "res_ApplicationTitle" as the resource key for the title.
                    VAMessageBox.Show(AppLocalizationConverter.AppResourceProvider,
                                    string.Format("{0} has encountered an unexpected error." + "\n" + "Please confirm if {0} is installed properly.", assemblyName),
                                    "res_ApplicationTitle",
                                    MessageIcon.Information, true);
                }

                // BeginInvoke queues the show instead of running it now, so it happens once the
                // dispatcher processes its queue after CreateShell returns. The lambda captures
                // the local splashWnd, so clearing it there affects this method's variable.
                window.Dispatcher.BeginInvoke(new Action(() =>
                {
                    window.Show();

                    splashWnd.Dispose();
                    splashWnd = null;
                }));

            }
            catch (Exception ex)
            {
                // Any exception from the steps above is logged as fatal with the same install
                // message. The process is not exited here; whatever window holds is returned.
                SOLRELIO.Log.FatalException(Thread.CurrentThread.ManagedThreadId,
                            string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name), string.Format("LorsaVan has encountered an unexpected error. " + "\n" +
                            "\n" + "Please confirm if LorsaVan is installed properly."), ex);

                System.Windows.MessageBox.Show(string.Format("{0} has encountered an unexpected error." + "\n" + "Please confirm if {0} is installed properly.", assemblyName), assemblyName, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return window;
        }

        /// <summary>
        /// Perform basic needed initialization for the application
        /// </summary>
        protected bool Initialize()
        {
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           "Initializing LorsaVan..");
            
            // Stays true unless LoadGlobalSettings reports missing preferences, or the catch below
            // turns an exception into false.
            bool result = true;
            try
            {
                // Wraps the Unity container created by the base bootstrapper; all registrations
                // below go into it.
                this._UnityContainer = new SOLRELIOContainer(Container);

                if (this._UnityContainer == null)
                {
                    return false;
                }

                // The container registers itself under IDPIContainer so resolved types can ask for
                // the wrapper. INetworkService is mapped to the WCF implementation, which the
                // Resolve calls below create.
                this._UnityContainer.RegisterInstanceWithLifetimeManager<IDPIContainer>(this._UnityContainer);
                this._UnityContainer.RegisterTypeWithLifetimeManager(typeof(INetworkService), typeof(WcfNetworkService));

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                  string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                  MethodBase.GetCurrentMethod().Name), "InitInstance [1]");

                // Publishing the provider statically lets code without container access, such as
                // CheckForLicense and the null-shell message box, read localized strings.
                this._ResourceProvider = this._UnityContainer.Resolve<ResourceProvider>();
                this._UnityContainer.RegisterInstanceWithLifetimeManager<IResourceProvider>(this._ResourceProvider);
                AppLocalizationConverter.AppResourceProvider = _ResourceProvider;

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                  string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                  MethodBase.GetCurrentMethod().Name), "InitInstance [2]");

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                            string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                            MethodBase.GetCurrentMethod().Name), "InitInstance [3]");

                // Treats the service as unusable when the service, its preference model or the
                // preference it returns is null. In that case it starts the backing service,
                // resolves again and reconnects.
                INetworkService networkService = this._UnityContainer.Resolve<INetworkService>();

                if (networkService == null || networkService.PreferenceSettingModel == null ||
                    networkService.PreferenceSettingModel.GetPreferenceSetting() == null)
                {
                    // StartService catches its own errors and does not report whether the service
                    // came up. It blocks for 5 seconds plus up to ten 500 ms polls, about 10
                    // seconds at most, and the code continues either way.
                    StartService();

                    // Attempt to re-create the network service after we start the server
                    if (networkService != null)
                    {
                        // Grab a new copy of the network service to use
                        networkService = this._UnityContainer.Resolve<INetworkService>();
                    }
                    // If the first resolve returned null, networkService is still null here and
                    // ReConnect throws; the outer catch logs it and Initialize returns false.
                    networkService.ReConnect();
                }

                // The connection type is set to SQL CE with a null connection string before
                // registration. With that type, IntializeDataBaseConnection takes its SQL CE
                // branch.
                this._Database = this._UnityContainer.Resolve<SQLDatabase>();
                // Set Database initialization parameters
                this._Database.DatabaseConnectionType = DatabaseConnectionType.SQLCeConnection;
                this._Database.ConnectionString = null;
                this._UnityContainer.RegisterInstanceWithLifetimeManager<SQLDatabase>(this._Database);

                // Returns false when the preference or its LanguageSetting is null, which makes
                // CreateShell exit.
                result = this.LoadGlobalSettings(networkService);

                if (result == false)
                {
                    return result;
                }

                // Reads LanguageSetting.DefaultLanguage without null checks. This relies on
                // LoadGlobalSettings having already passed its null test.
                this.InitializeInternalization(networkService);

                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                             string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                             MethodBase.GetCurrentMethod().Name), "InitInstance [4]");

                // Three splash updates are sent back to back with progress 10, 20 and 40; no work
                // runs between them.
                this.ShowBootupMessage(this._ResourceProvider.GetString("res_LoadingLanguages"), 10);
                this.ShowBootupMessage(this._ResourceProvider.GetString("res_LoadingUserInterface"), 20);
                this.ShowBootupMessage(this._ResourceProvider.GetString("res_LoadingPreferenceSettings"), 40);

                // Cleared after the last splash progress update of this method.
                MessageListener.Instance = null;

                // IntializeDataBaseConnection returns false only when it catches an exception. Its
                // user-choice paths either connect or end the process.
                if (!this.IntializeDataBaseConnection())
                {
                    return false;
                }

                // Registered last, after the database is ready, using the current Windows user
                // name.
                networkService.RegisterCallback(Environment.UserName, false);                

            }
            catch (Exception ex)
            {
                // The stack trace is passed as the message text, and the exception itself is
                // passed alongside it.
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                   string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                   MethodBase.GetCurrentMethod().Name),
                                   ex.StackTrace, ex);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Returns normally only when licensed, or when unlicensed with a valid trial. Otherwise it
        /// asks whether to run the registration wizard, starts it with the argument "1" on Yes, and
        /// ends the process with code 1 after either answer.
        /// </summary>
        private void CheckForLicense()
        {
            try
            {
                if (LicenseManager.IsLicensed == false)
                {
                    if (LicenseManager.IsTrialValid == false)
                    {
                        // The title falls back to the literal application name when the static
                        // provider is null or returns null for the key.
                        if (System.Windows.Forms.MessageBox.Show("Registration confirmation failed." + "\n" + "\n" + "Do you wish to run LorsaVan Registration Wizard?",
                            string.Format(AppLocalizationConverter.AppResourceProvider?.GetString("res_ApplicationTitle") ?? "LorsaVan"),
                            MessageBoxButtons.YesNo, MessageBoxIcon.Hand) == System.Windows.Forms.DialogResult.Yes)
                        {
                            SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                                string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name), "Launching: VALicenseWiz.exe");

                            Process.Start(AppDomain.CurrentDomain.BaseDirectory + "\\VALicenseWiz.exe", "1");
                        }

                        Environment.Exit(1);
                    }
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name),
                                    ex.StackTrace, ex);
                // Only the unlicensed branch throws (LicenseManager never does): exit when the message box or the wizard fails.
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Copies preference values into GlobalSetting keys that other code reads later. "Language"
        /// is set only when Language.Languages() holds an entry whose Code equals DefaultLanguage
        /// exactly (ordinal, case-sensitive). For example, "es-ES" matches only "es-ES"; "ES-es"
        /// leaves "Language" unset.
        /// </summary>
        private bool LoadGlobalSettings(INetworkService networkService)
        {
            // Kept alive here because the same object is stored under "PreferenceSetting" below.
            Preference setting = networkService.PreferenceSettingModel.GetPreferenceSetting();
            {
                if (setting == null || setting.LanguageSetting == null)
                {
                    return false;
                }

                Language language = Language.Languages().Where<Language>(L => L.Code.Equals(setting.LanguageSetting.DefaultLanguage)).FirstOrDefault();

                if (language != null && !string.IsNullOrEmpty(language.Code))
                {
                    GlobalSetting.SetSetting("Language", language.Code);
                }

                // GeneralSetting is not null-checked, unlike LanguageSetting; a null here throws
                // out of Initialize, which then returns false.
                GlobalSetting.SetSetting("IndicatorType", setting.GeneralSetting.IsDigitalIndicator);
                GlobalSetting.SetSetting("NetworkTreeState", setting.GeneralSetting.ShowNetworkTreeCollapsedOnStartup);
                GlobalSetting.SetSetting("ShowOnlyVendorSupportedDevices", setting.GeneralSetting.ShowOnlyDeviceSupportedByEIMlink);
                GlobalSetting.SetSetting("IsRDMSlaveInBackground", setting.GeneralSetting.IsRDMSlaveInBackground);
                GlobalSetting.SetSetting("IsRawValueInPositionDial", setting.GeneralSetting.IsRawValueInPositionDial);
                GlobalSetting.SetSetting("IsTemperatureinDegFahrenheit", setting.GeneralSetting.IsTemperatureinDegFahrenheit);
                // The whole preference object is stored as well, for readers that need fields not
                // copied into individual keys.
                GlobalSetting.SetSetting("PreferenceSetting", setting);
            }

            return true;
        }

        /// <summary>
        /// Maps the default language to one of three UI cultures. Only the exact codes "zh-CHS" and
        /// "es-ES" are honoured; anything else, for example "fr-FR", falls back to "en-US", even if
        /// "Language" in GlobalSetting was set to that code.
        /// </summary>
        private void InitializeInternalization(INetworkService networkService)
        {
            Preference preference = networkService.PreferenceSettingModel.GetPreferenceSetting();

            if (preference.LanguageSetting.DefaultLanguage.Equals("zh-CHS"))
            {
                this._ResourceProvider.SetCurrentUICulture("zh-CHS");
                return;
            }

            if (preference.LanguageSetting.DefaultLanguage.Equals("es-ES"))
            {
                this._ResourceProvider.SetCurrentUICulture("es-ES");
                return;
            }

            this._ResourceProvider.SetCurrentUICulture("en-US");
        }

        /// <summary>
        /// To show the status message in the Splash screen.
        /// </summary>
        /// <param name="text">String to be displayed as a message</param>
        protected void ShowBootupMessage(string text, int progress)
        {
            try
            {
                // Any exception, including from a missing listener, is logged and swallowed, so
                // splash problems never stop startup; progress is passed through unchanged.
                MessageListener.Instance.UpdateMessage(text, progress);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                    string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                    MethodBase.GetCurrentMethod().Name),
                    "Exception captured while showing progress information in splash screen", ex);
            }
        }

        /// <summary>
        /// This method initializes modules
        /// </summary>
        protected override void InitializeModules()
        {
            // Only defers to the base bootstrapper, which loads and initializes the modules from
            // the catalog returned by GetModuleCatalog.
            base.InitializeModules();
        }

        private void StartService()
        {
            try
            {
                // The throwaway Form with TopMost set makes the box appear above other windows,
                // such as the splash screen. In the format string, {1} receives the application
                // name and {0} the service name.
                System.Windows.Forms.MessageBox.Show(new Form() { TopMost = true }, string.Format("{1} application has encountered a problem while launching. You need to start the '{0}'.", "LorsaVanService", "LorsaVan"), "LorsaVan", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                ServiceController service = new ServiceController("LorsaVanService");

                // We have to call the startup app again because it is launched at a higher security level
                using (var process = new Process())
                {
                    // The helper is looked up next to the executing assembly. The "runas" verb
                    // with UseShellExecute triggers a Windows elevation prompt; if the user
                    // cancels it, Process.Start throws and the general catch below logs it.
                    string filepath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\StartLorsaVanService.exe";

                    process.StartInfo.FileName = filepath;
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.Arguments = "START";
                    process.StartInfo.Verb = "runas";

                    // Disposing the Process object at the end of the using block releases only the
                    // handle; the started helper keeps running.
                    process.Start();
                }

                // The fixed 5-second wait gives the elevated helper time to act before polling
                // begins.
                Thread.Sleep(5000);

                // The loop stops as soon as the service reports Running or after 10 polls of 500
                // ms, whichever comes first; reaching the limit is not reported.
                ServiceController svc = new ServiceController("LorsaVanService");
                int counter = 0;
                // ServiceController caches Status, so it is refreshed on each pass.
                while (svc.Status != ServiceControllerStatus.Running && counter < 10)
                {
                    Thread.Sleep(500);
                    counter++;
                    svc.Refresh();
                }

            }
            catch (InvalidOperationException ioEx)
            {
                // ServiceController throws InvalidOperationException, for example, when the named
                // service is not installed; this is logged separately from other failures.
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name),
                                    "InvalidOperationException occurred while starting service ", ioEx);
            }
            catch (Exception ex)
            {
                 SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name),
                                    "Exception occurred while starting service ", ex);
            }
        }

        /// <summary>
        /// Builds a readable Windows name from Environment.OSVersion: 9x versions are picked by the
        /// minor number and NT versions by the major number. For example, NT 6.1 with service pack
        /// "Service Pack 1" gives "Windows 7 Service Pack 1, Version 6.1.…". Any 6.x with a minor
        /// number of 2 or more is reported as "8", and an unlisted major such as 10 yields an empty
        /// string.
        /// </summary>
        private string GetOSInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            Version vs = os.Version;

            string operatingSystem = string.Empty;

            if (os.Platform == PlatformID.Win32Windows)
            {
                switch (vs.Minor)
                {
                    case 0:
                        operatingSystem = "95";
                        break;
                    case 10:
                        if (vs.Revision.ToString() == "2222A")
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
                            operatingSystem = "8";
                        }
                        break;
                    default:
                        break;
                }
            }

            // Unrecognised versions return the empty string without any version text.
            if (operatingSystem != String.Empty)
            {
                operatingSystem = "Windows " + operatingSystem;
                if (os.ServicePack != String.Empty)
                {
                    operatingSystem += " " + os.ServicePack;
                }

                operatingSystem = operatingSystem + ", Version " + Environment.OSVersion.Version.ToString();
            }

            return operatingSystem;
        }

        /// <summary>
        /// Queries WMI Win32_OperatingSystem and formats every property of the first instance as
        /// "&lt;Name = value&gt;". String arrays are joined with a trailing '|', so {"a","b"}
        /// becomes "&lt;Name = a|b|&gt;", and a null value gives "&lt;Name = &gt;". A property that
        /// fails to read is skipped; a failed query is logged and whatever was built so far is
        /// returned.
        /// </summary>
        private string GetSystemDetails()
        {
            string info = string.Empty;
            try
            {
                // Run WMI Query
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT * FROM Win32_OperatingSystem");

                foreach (ManagementObject currentObject in searcher.Get())
                {
                    if (currentObject.Properties == null)
                    {
                        // A null property collection ends the loop, leaving the result empty.
                        break;
                    }

                    foreach (PropertyData pData in currentObject.Properties)
                    {
                        try
                        {
                            object value = currentObject[pData.Name];

                            if (value != null && value.GetType() == typeof(string[]))
                            {
                                string fullValue = string.Empty;
                                foreach (string str in (string[])value)
                                {
                                    fullValue += str + "|";
                                }

                                info = info + "<" + pData.Name + " = " + fullValue + ">";
                            }
                            else
                            {
                                info = info + "<" + pData.Name + " = " + (value == null ? null : value.ToString()) + ">";
                            }
                        }
                        catch
                        {
                        }
                    }
                    // Only the first returned instance is formatted.
                    break;
                }
            }
            catch (Exception exp)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name),
                                    "Exception occurred while reading system details", exp);
            }

            return info;
        }

        /// <summary>
        /// Reads the binary ShutdownTime value under HKLM and converts it from a Windows FILETIME
        /// (100-nanosecond ticks since 1601 UTC) to local time. It is static and uses no
        /// bootstrapper state.
        /// </summary>
        public static DateTime GetLastSystemShutdown()
        {
            string keyPath = @"System\CurrentControlSet\Control\Windows";
            RegistryKey reg = Registry.LocalMachine.OpenSubKey(keyPath);

            string hexShutdownTime = "ShutdownTime";
            return DateTime.FromFileTime(BitConverter.ToInt64(((byte[])reg.GetValue(hexShutdownTime)), 0));
        }

        /// <summary>
        /// Chooses how the database connects. For SQL Server that cannot be reached, it asks
        /// whether to create a new server database; if creation fails, it offers SQL CE instead. No
        /// switches straight to SQL CE, and any other answer ends the process. SQL Server that is
        /// reachable needs no action here, and SQL CE always creates its connection.
        /// </summary>
        private bool IntializeDataBaseConnection()
        {
            try
            {
                if (this._Database.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLServerConncetion) &&
                        !this._Database.IsSQLServerAvailable)
                {
                    MessageBoxResult result = VAMessageBox.Show_YesNo(this._ResourceProvider,
                                    "res_DatabaseNotAccessible", "res_ApplicationTitle",
                                    MessageIcon.Warning, true);

                    if (result == MessageBoxResult.Yes)
                    {
                        if (this._Database.CreateNewSqlServerDatabase(true) == false)
                        {
                            result = VAMessageBox.Show_YesNo(this._ResourceProvider,
                                "res_UnabletoConnectwithSqlserver", "res_ApplicationTitle",
                                MessageIcon.Warning, true);

                            if (result == MessageBoxResult.Yes)
                            {
                                this._Database.CreateSqlCeConnection(true);
                            }
                            else
                            {
                                Environment.Exit(1);
                            }
                        }
                        else
                        {
                            this._Database.CreateSqlServerConnection();
                        }
                    }
                    else if (result == MessageBoxResult.No)
                    {
                        this._Database.CreateSqlCeConnection(true);
                    }
                    else
                    {
                        Environment.Exit(1);
                    }
                }
                else if (this._Database.DatabaseConnectionType.Equals(DatabaseConnectionType.SQLCeConnection))
                {
                    this._Database.CreateSqlCeConnection(true);
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                    string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                    MethodBase.GetCurrentMethod().Name),
                                    "Exception occurred while initializing database connection.", ex);
                // Only exceptions lead here; the dialog paths either connect or end the process.
                return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Releases in order: log entry, resource provider, container, the static provider, then
        /// global settings. Each reference is cleared after disposing, so a second call skips them.
        /// </summary>
        public void Dispose()
        {
            SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId,
                           string.Format(Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                           MethodBase.GetCurrentMethod().Name),
                           "LorsaVan Trace server shutting down");            

            if (this._ResourceProvider != null)
            {
                this._ResourceProvider.Dispose();
                this._ResourceProvider = null;
            }

            if (this._UnityContainer != null)
            {
                ((IDisposable)this._UnityContainer).Dispose();
                this._UnityContainer = null;
            }

            if (AppLocalizationConverter.AppResourceProvider != null)
            {
                AppLocalizationConverter.AppResourceProvider.Dispose();
                AppLocalizationConverter.AppResourceProvider = null;
            }

            GlobalSetting.Dispose(true);
        }
    }
}
