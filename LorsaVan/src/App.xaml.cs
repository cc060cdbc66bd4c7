/*
 * Starts the WPF application. OnStartup checks screen size and memory, requires DPI.dll, and reads
 * the first command-line argument to set the ISSNAPON or ISDTM flag on
 * SOLRELIO.Common.CurrentApplicationType (and the local IsFDT); a plain launch is instead refused
 * while certain COM registrations exist. A named mutex then limits the app to one running
 * instance, and the flags pick one of three bootstrappers. The ISSNAPON and default paths first
 * check that their required files exist, using a list that GetMustRequiredFileList chooses from
 * the same flags, so the flags must be set before any integrity check runs. Startup failures end
 * the process through Environment.Exit, with code 1 for errors and 0 for the registry refusals,
 * while Application_DispatcherUnhandledException logs later dispatcher exceptions and marks each
 * one handled.
 */
namespace PRINENOR
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Management;
    using System.Text;
    using System.Windows;

    using SOLRELIO.Common;
    using SOLRELIO.Controls;

    using Microsoft.Win32;

    using System.Threading;
    using System.Reflection;
    using System.Net;
    using PRINENOR.Controls.Views;


    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Name of the mutex used for the single-instance check; any process opening a mutex with
        /// this exact name competes for it, and a copy using another name would not be blocked.
        /// Without a Global\ prefix Windows puts the name in the session's local namespace, so the
        /// limit is one instance per logon session.
        /// </summary>
        private static string _AppGuid = @"c0a76b5a-12ab-45c5-b9d9-d693faa6e7b9-UTT-LorsaVan";
        /// <summary>
        /// Owned by the startup thread once WaitOne succeeds in OnStartup; the OS releases the
        /// named mutex when the process exits.
        /// </summary>
        private Mutex _Mutex;
        /// <summary>
        /// Set only while parsing the first argument, when it contains both ISDTM and ISFDT, and
        /// read only by LaunchDTMBootstrapper; in every other mode it stays false.
        /// </summary>
        private bool IsFDT;

        #region Overriden method

        /// <summary>
        /// The order matters: system checks and DPI.dll come first, then the arguments set the mode
        /// flags, then the mutex is taken, and only then does a bootstrapper run. The flags must
        /// exist before the mutex test, because only ISSNAPON explains a refused second instance.
        /// They must also exist before the integrity checks, because GetMustRequiredFileList reads
        /// them. Every early stop uses Environment.Exit, which ends the process at once, so nothing
        /// after a failed step runs.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            #region Process significant method to be executed before application launches

            // Verify the minimum system requirement
            if (!IsSystemRequirementFulfilled())
            {
                // Only a No answer stops startup, with exit code 1; Yes carries on even though the
                // screen or memory check failed.
                if (MessageBox.Show("Your computer does not meet the minimum requirement to execute LorsaVan. LorsaVan may not work properly. For details please refer the system requirement section in LorsaVan user manual. Would like to still continue?", "LorsaVan", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    Environment.Exit(1);
                }
            }

            // Checked before the arguments are read, so a missing DPI.dll ends every mode with
            // exit code 1, ahead of the fuller per-mode file lists checked later.
            if (!System.IO.File.Exists(SOLRELIO.Application.App.GetAbsoultePath("DPI.dll")))
            {
                System.Windows.MessageBox.Show("Required file 'DPI.dll' are missing from the application folder. Please reinstall or repair LorsaVan to fix this error.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                Environment.Exit(1);
            }

            // The first argument must equal -Embedding exactly, with case, to select ISSNAPON; COM
            // passes this switch when it starts an out-of-process (LocalServer32) server. Any
            // further arguments are kept and later counted by LaunchDortaTroBootstrapper.
            if (e.Args != null && e.Args.Length > 0 && e.Args[0].Equals("-Embedding"))
            {
                SOLRELIO.Common.CurrentApplicationType.ISSNAPON = true;
            }
            else if (e.Args != null && e.Args.Length > 0 && e.Args[0].Contains("ISDTM"))
            {
                // Substring tests on the same first argument: an argument such as ISDTM_ISFDT sets
                // both IsFDT and ISDTM, while ISDTM alone sets only ISDTM. An argument with ISFDT
                // but no ISDTM never reaches this branch and is treated like any other single
                // argument.
                if (e.Args[0].Contains("ISFDT"))
                {
                    IsFDT = true;
                }
                CurrentApplicationType.ISDTM = true;
            }
            else if (e.Args != null && e.Args.Length > 0 && e.Args.Length == 1)//Not allow launching app through configuration file
            {
                // Reached only with exactly one argument that matched neither mode, such as a file
                // path. Two or more unrecognised arguments skip this branch and start the default
                // mode with the registry checks below.
                System.Windows.MessageBox.Show("This file cannot be opened by LorsaVan application.\n\nPlease use 'Import Configuration' option in the 'Detailed Setup' to load configuration file.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                // Log entries carry the managed thread id and a source string built by reflection,
                // for example assemblyName.App.OnStartup; the other Log calls in this class build
                // it the same way.
                SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Command line argument not allowed.");
                Environment.Exit(1);
            }
            else
            {
                //Check dtm reg already launch in application type DTM
                CheckDortaTroRegistry();
                // Runs for plain launches only, after CheckDortaTroRegistry; either check may end
                // the process with exit code 0, and when both registrations are present only the
                // DortaTro notice appears because that exit comes first.
                CheckDTMRegistry();
            }

            // Create a mutex with a random GUID to ensure we only run one instance of the DCM.
            _Mutex = new Mutex(false, _AppGuid);

            // Check if another instance already owns the mutex
            if (!_Mutex.WaitOne(0, false))
            {
                //Do not allow to open multiple instances.
                SOLRELIO.Log.Info("LorsaVan is already running.");

                // Only ISSNAPON tells the user why startup stopped; the other modes exit with just
                // the log entry. The flag is already known here because argument parsing ran
                // before the mutex test.
                if (SOLRELIO.Common.CurrentApplicationType.ISSNAPON)
                {
                    System.Windows.MessageBox.Show("LorsaVan is currently busy with another device. Cancel the current operation in LorsaVan or wait for it to complete, close the tag, then try again.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                }

                // Exit code 1 in every mode when another process holds the mutex.
                System.Environment.Exit(1);
            }

            // Free unused memory.
            GC.Collect();
            #endregion

            // The argument parsing above sets at most one of ISDTM and ISSNAPON, since they come
            // from separate else-if branches. ISDTM goes straight to its bootstrapper, while the
            // ISSNAPON and default paths first run an integrity check.
            if (SOLRELIO.Common.CurrentApplicationType.ISDTM)
            {
                this.LaunchDTMBootstrapper();
            }
            else if (SOLRELIO.Common.CurrentApplicationType.ISSNAPON)
            {
                // A false result has already shown its own message or logged an exception, so the
                // exit needs no further notice.
                if (!this.CheckForDORTATROApllicationIntegrity())
                {
                    System.Environment.Exit(1);
                }

                this.LaunchDortaTroBootstrapper();
            }
            else
            {
                if (!this.CheckForSOLOApllicationIntegrity())
                {
                    System.Environment.Exit(1);
                }

                this.LaunchSoloBootstrapper();
            }

            // Keeps the mutex reachable by the garbage collector at least until this call; the
            // field reference also holds it while the App object lives, and the named mutex must
            // stay open for the single-instance test to keep working.
            GC.KeepAlive(_Mutex);
        }

        /// <summary>
        /// Returns true only when a language file is found and every name from
        /// GetMustRequiredFileList exists. The culture file, for example
        /// Languages\de-DE\Application.lang under a German (Germany) culture, may be missing as
        /// long as Languages\en-US\Application.lang exists; that case is only logged. A failed
        /// language check does not stop the file loop, so the user can see two messages. Any
        /// exception returns false with a log entry but no message box.
        /// </summary>
        private bool CheckForDORTATROApllicationIntegrity()
        {
            bool ret = true;

            try
            {
                string localeLangFileName = System.Globalization.CultureInfo.CurrentCulture.Name;

                if (!System.IO.File.Exists(SOLRELIO.Application.App.GetAbsoultePath(@"Languages\" + localeLangFileName + @"\Application.lang")))
                {
                    SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "OS settings specific local language file missing from the application folder.");

                    //Check in default language file
                    if (!System.IO.File.Exists(SOLRELIO.Application.App.GetAbsoultePath(@"Languages\en-US\Application.lang")))
                    {
                        ret = false;
                        System.Windows.MessageBox.Show("Language file missing from the application folder. Please reinstall or repair LorsaVan to fix this error.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Language file missing from the application folder.");
                    }
                }

                // On this path ISSNAPON is set, and GetMustRequiredFileList tests it first, so the
                // ISSNAPON list is checked.
                List<string> requiredFileNameList = this.GetMustRequiredFileList();

                if (requiredFileNameList != null)
                {
                    foreach (string file in requiredFileNameList)
                    {
                        if (!System.IO.File.Exists(SOLRELIO.Application.App.GetAbsoultePath(file)))
                        {
                            ret = false;
                            System.Windows.MessageBox.Show("File: '" + file + "' missing from the application folder. Please reinstall or repair LorsaVan to fix this error.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "File: " + file + " missing from the application folder.");
                            // Stops at the first missing name in list order, so an install with
                            // several missing files reports only the earliest one.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.StackTrace, ex);
            }

            return ret;
        }

        /// <summary>
        /// Same checks and outcomes as CheckForDORTATROApllicationIntegrity, used for the default
        /// mode; with neither flag set GetMustRequiredFileList returns its last and longest list.
        /// The one difference is that a missing file's log entry also records the resolved path.
        /// </summary>
        private bool CheckForSOLOApllicationIntegrity()
        {
            bool ret = true;

            try
            {
                string localeLangFileName = System.Globalization.CultureInfo.CurrentCulture.Name;
                if (!System.IO.File.Exists(SOLRELIO.Application.App.GetAbsoultePath(@"Languages\" + localeLangFileName + @"\Application.lang")))
                {
                    SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "OS settings specific local language file missing from the application folder.");

                    if (!System.IO.File.Exists(SOLRELIO.Application.App.GetAbsoultePath(@"Languages\en-US\Application.lang")))
                    {
                        ret = false;
                        System.Windows.MessageBox.Show("Language file missing from the application folder. Please reinstall or repair LorsaVan to fix this error.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                        SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "Language file missing from the application folder.");
                    }
                }

                List<string> requiredFileNameList = GetMustRequiredFileList();

                if (requiredFileNameList != null)
                {
                    foreach (string file in requiredFileNameList)
                    {
                        // The resolved path is kept so the log line below can record where the
                        // file was looked for.
                        string filePath = SOLRELIO.Application.App.GetAbsoultePath(file);

                        if (!System.IO.File.Exists(filePath))
                        {
                            ret = false;
                            System.Windows.MessageBox.Show("File: '" + file + "' missing from the application folder. Please reinstall or repair LorsaVan to fix this error.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                            SOLRELIO.Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "File: " + file + " missing from the application folder: " + filePath);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.StackTrace, ex);
            }

            return ret;
        }

        /// <summary>
        /// Chooses a list from the CurrentApplicationType flags, testing ISSNAPON before ISDTM, so
        /// it gives the right list only after OnStartup has parsed the arguments. The names are
        /// relative, and callers resolve each one through GetAbsoultePath. Each call builds a new
        /// list, and every branch returns a non-null list.
        /// </summary>
        private List<string> GetMustRequiredFileList()
        {
            if (SOLRELIO.Common.CurrentApplicationType.ISSNAPON)
            {
                // ISSNAPON list: includes the DortaTro assemblies, VA.DortaTro.tlb and the two
                // Interop assemblies, but none of the DTM assemblies.
                return new List<string>() {
                                            "app.manifest",
                                            "LorsaVanService.exe",
                                            "LorsaVanService.exe.config",
                                            "VALicenseWiz.exe",
                                            "VALicenseWiz.exe.config",
                                            "StartLorsaVanService.exe",
                                            "DPI.dll",
                                            "DPI.Controls.dll",
                                            "DPI.Hart.dll",
                                            "DPI.MessageBox.dll",
                                            "DPI.Modbus.dll",
                                            "DPI.DortaTro.dll",
                                            "DPI.WCFClient.dll",
                                            "DPI.WCFClient.dll.config",
                                            "DPI.WCFCore.dll",
                                            "DPI.MUXDriver.dll",
                                            "VA.Controls.dll",
                                            "VA.Core.dll",
                                            "VA.Device.dll",
                                            "VA.Database.dll",
                                            "VA.Modbus.dll",
                                            "VA.HART.dll",
                                            "VA.DortaTro.dll",
                                            "VA.DortaTro.tlb",
                                            "VA.ini",
                                            "AmsGenericExports.Interop.dll",
                                            "ComLineLauncher.Interop.dll",
                                            "sqlceme40.dll",
                                            "sqlceoledb40.dll",
                                            "sqlceqp40.dll",
                                            "sqlcese40.dll",
                                            "sqlceca40.dll",
                                            "ISqlCeScripting.dll",
                                            "Microsoft.SqlServer.ConnectionInfo.dll",
                                            "Microsoft.SqlServer.Management.Sdk.Sfc.dll",
                                            "Microsoft.SqlServer.Smo.dll",
                                            "sqlcecompact40.dll",
                                            "sqlceer40EN.dll",
                                            "SqlCeScripting.dll",
                                            "ConstraintScript.sqlce",
                                            "SQLCEScript.sqlce",
                                            "System.Data.SqlServerCe.dll",
                                            "Microsoft.Practices.Composite.dll",
                                            "Microsoft.Practices.Composite.Presentation.dll",
                                            "Microsoft.Practices.Composite.UnityExtensions.dll",
                                            "Microsoft.Practices.ObjectBuilder2.dll",
                                            "Microsoft.Practices.ServiceLocation.dll",
                                            "Microsoft.Practices.Unity.dll",
                                            "Microsoft.Office.Interop.Word.dll",
                                            "Microsoft.ReportViewer.Common.dll",
                                            "Microsoft.ReportViewer.DataVisualization.dll",
                                            "Microsoft.ReportViewer.ProcessingObjectModel.dll",
                                            "Microsoft.ReportViewer.WinForms.dll",
                                            "AmsHartDriverInterface.dll",
                                            "NLog.dll",
                                            "NLog.config",
                                            "Odyssey.dll",
                                            "PowerCollections.dll", 
                                            "QCChart2DWPF3.dll",
                                            "DriveInfoEx.dll",
                                            "WPFToolkit.Extended.dll",
                                            "Xceed.Wpf.Toolkit.dll",
                                            "PresentationFramework.Aero.dll",
                                            "Ninject.dll",
                                            "OpcNetApi.Com.dll",
                                            "OpcNetApi.dll",
                                            "C5.dll",
                                            "CompactContainer.dll",
                                            "StringTemplate.dll",
                                            "AvalonControlsLibrary.dll",
                                            "BouncyCastle.Crypto.dll",
                                            "DotNetZip.dll",
                                            "Microsoft.WindowsAPICodePack.dll",
                                            "Microsoft.WindowsAPICodePack.Shell.dll",
                                            "Jigfdt.fdt100.dll",
                                            "ObjectSchema.xsd",
                                            "VAHARTObjectSchema.xsd",
                                            "FFObjectSchema.xsd",
                                            "RTSConfigSchema.xsd",
                                            "antlr.runtime.dll"
                                         };
            }
            else if (SOLRELIO.Common.CurrentApplicationType.ISDTM)
            {
                // ISDTM list: drops the Modbus and DortaTro entries and adds DPI.DTMCore.dll,
                // VA.DTM.dll, VA.FFDTM.dll, VA.HartDTM.dll and VA.DTM.tlb.
                return new List<string>() {
                                            "app.manifest",
                                            "LorsaVanService.exe",
                                            "LorsaVanService.exe.config",
                                            "VALicenseWiz.exe",
                                            "VALicenseWiz.exe.config",
                                            "StartLorsaVanService.exe",
                                            "DPI.dll",
                                            "DPI.Controls.dll",
                                            "DPI.Hart.dll",
                                            "DPI.MessageBox.dll",
                                            "DPI.WCFClient.dll",
                                            "DPI.WCFClient.dll.config",
                                            "DPI.WCFCore.dll",
                                            "DPI.MUXDriver.dll",
                                            "DPI.DTMCore.dll",
                                            "VA.Controls.dll",
                                            "VA.Core.dll",
                                            "VA.Device.dll",
                                            "VA.Database.dll",
                                            "VA.HART.dll",
                                            "VA.ini",
                                            "VA.DTM.dll",
                                            "VA.FFDTM.dll",
                                            "VA.HartDTM.dll",
                                            "VA.DTM.tlb",
                                            "sqlceme40.dll",
                                            "sqlceoledb40.dll",
                                            "sqlceqp40.dll",
                                            "sqlcese40.dll",
                                            "sqlceca40.dll",
                                            "ISqlCeScripting.dll",
                                            "Microsoft.SqlServer.ConnectionInfo.dll",
                                            "Microsoft.SqlServer.Management.Sdk.Sfc.dll",
                                            "Microsoft.SqlServer.Smo.dll",
                                            "sqlcecompact40.dll",
                                            "sqlceer40EN.dll",
                                            "SqlCeScripting.dll",
                                            "ConstraintScript.sqlce",
                                            "SQLCEScript.sqlce",
                                            "System.Data.SqlServerCe.dll",
                                            "IPAddressControlLib.dll",
                                            "Microsoft.Practices.Composite.dll",
                                            "Microsoft.Practices.Composite.Presentation.dll",
                                            "Microsoft.Practices.Composite.UnityExtensions.dll",
                                            "Microsoft.Practices.ObjectBuilder2.dll",
                                            "Microsoft.Practices.ServiceLocation.dll",
                                            "Microsoft.Practices.Unity.dll",
                                            "Microsoft.Office.Interop.Word.dll",
                                            "Microsoft.ReportViewer.Common.dll",
                                            "Microsoft.ReportViewer.DataVisualization.dll",
                                            "Microsoft.ReportViewer.ProcessingObjectModel.dll",
                                            "Microsoft.ReportViewer.WinForms.dll",
                                            "AmsHartDriverInterface.dll",
                                            "NLog.dll",
                                            "NLog.config",
                                            "Odyssey.dll",
                                            "PowerCollections.dll", 
                                            "QCChart2DWPF3.dll",
                                            "DriveInfoEx.dll",
                                            "WPFToolkit.Extended.dll",
                                            "Xceed.Wpf.Toolkit.dll",
                                            "PresentationFramework.Aero.dll",
                                            "DPI.MUXDriver.dll",
                                            "Ninject.dll",
                                            "OpcNetApi.Com.dll",
                                            "OpcNetApi.dll",
                                            "C5.dll",
                                            "CompactContainer.dll",
                                            "Jigfdt.fdt100.dll",
                                            "StringTemplate.dll",
                                            "AvalonControlsLibrary.dll",
                                            "BouncyCastle.Crypto.dll",
                                            "DotNetZip.dll",
                                            "Microsoft.WindowsAPICodePack.dll",
                                            "Microsoft.WindowsAPICodePack.Shell.dll",
                                            "ObjectSchema.xsd",
                                            "VAHARTObjectSchema.xsd",
                                            "FFObjectSchema.xsd",
                                            "RTSConfigSchema.xsd",
                                            "antlr.runtime.dll",
                                            "System.Management.Automation.dll",
                                         };
            }
            else
            {
                // Default list and the longest one: adds the XTERS232 and RTSACP assemblies,
                // Assistant.exe and its config, icons, license.rtf and many extra third-party
                // assemblies. A default-mode launch therefore fails on any of these, though the
                // other lists leave them out.
                return new List<string>() {
                                            "app.manifest",
                                            "LorsaVanService.exe",
                                            "LorsaVanService.exe.config",
                                            "VALicenseWiz.exe",
                                            "VALicenseWiz.exe.config",
                                            "StartLorsaVanService.exe",
                                            "DPI.dll",
                                            "DPI.Controls.dll",
                                            "DPI.Hart.dll",
                                            "DPI.MessageBox.dll",
                                            "DPI.Modbus.dll",
                                            "DPI.DortaTro.dll",
                                            "DPI.WCFClient.dll",
                                            "DPI.WCFClient.dll.config",
                                            "DPI.WCFCore.dll",
                                            "DPI.MUXDriver.dll",
                                            "DPI.XTERS232.dll",
                                            "DPI.RTSACP.dll",
                                            "VA.Controls.dll",
                                            "VA.Core.dll",
                                            "VA.Device.dll",
                                            "VA.Database.dll",
                                            "VA.Modbus.dll",
                                            "VA.HART.dll",
                                            "VA.DortaTro.dll",
                                            "VA.ini",
                                            "VA.XTERS232.dll",
                                            "VA.RTSACP.dll",
                                            "sqlceme40.dll",
                                            "sqlceoledb40.dll",
                                            "sqlceqp40.dll",
                                            "sqlcese40.dll",
                                            "sqlceca40.dll",
                                            "ISqlCeScripting.dll",
                                            "Microsoft.SqlServer.ConnectionInfo.dll",
                                            "Microsoft.SqlServer.Management.Sdk.Sfc.dll",
                                            "Microsoft.SqlServer.Smo.dll",
                                            "sqlcecompact40.dll",
                                            "sqlceer40EN.dll",
                                            "SqlCeScripting.dll",
                                            "ConstraintScript.sqlce",
                                            "SQLCEScript.sqlce",
                                            "System.Data.SqlServerCe.dll",
                                            "IPAddressControlLib.dll",
                                            "Microsoft.Practices.Composite.dll",
                                            "Microsoft.Practices.Composite.Presentation.dll",
                                            "Microsoft.Practices.Composite.UnityExtensions.dll",
                                            "Microsoft.Practices.ObjectBuilder2.dll",
                                            "Microsoft.Practices.ServiceLocation.dll",
                                            "Microsoft.Practices.Unity.dll",
                                            "Microsoft.Office.Interop.Word.dll",
                                            "Microsoft.ReportViewer.Common.dll",
                                            "Microsoft.ReportViewer.DataVisualization.dll",
                                            "Microsoft.ReportViewer.ProcessingObjectModel.dll",
                                            "Microsoft.ReportViewer.WinForms.dll",
                                            "AmsHartDriverInterface.dll",
                                            "NLog.dll",
                                            "NLog.config",
                                            "Odyssey.dll",
                                            "PowerCollections.dll", 
                                            "QCChart2DWPF3.dll",
                                            "DriveInfoEx.dll",
                                            "32feetWidcomm.dll",
                                            "InTheHand.Net.Personal.dll",
                                            "WPFToolkit.Extended.dll",
                                            "Xceed.Wpf.Toolkit.dll",
                                            "PresentationFramework.Aero.dll",
                                            "DPI.MUXDriver.dll",
                                            "Ninject.dll",
                                            "OpcNetApi.Com.dll",
                                            "OpcNetApi.dll",
                                            "C5.dll",
                                            "CompactContainer.dll",
                                            "StringTemplate.dll",
                                            "AvalonControlsLibrary.dll",
                                            "BouncyCastle.Crypto.dll",
                                            "DotNetZip.dll",
                                            "Microsoft.WindowsAPICodePack.dll",
                                            "Microsoft.WindowsAPICodePack.Shell.dll",
                                            "ObjectSchema.xsd",
                                            "VAHARTObjectSchema.xsd",
                                            "FFObjectSchema.xsd",
                                            "RTSConfigSchema.xsd",
                                            "antlr.runtime.dll",
                                            "System.Management.Automation.dll",
                                            "Windows.winmd",
                                            "System.Runtime.WindowsRuntime.dll",
                                            "app.ico",
                                            "appVelledex.ico",
                                            "Assistant.exe",
                                            "Assistant.exe.config",
                                            "BlueTools.dll",
                                            "BlueToolsMS.dll",
                                            "BlueToolsWC.dll",
                                            "BlueToolsWC150.dll",
                                            "Belreto.Lantavo.SEHAManager.Domain.dll",
                                            "Belreto.Lantavo.SEHAManager.Mediators.dll",
                                            "Belreto.Lantavo.SEHAManager.MVC.dll",
                                            "Belreto.Framework.Cryptography.dll",
                                            "Belreto.Framework.Report.Excel.dll",
                                            "Franson.BlueTools.200.dll",
                                            "GalaSoft.MvvmLight.Extras.WPF4.dll",
                                            "GalaSoft.MvvmLight.WPF4.dll",
                                            "log4net.dll",
                                            "license.rtf",
                                            "System.Windows.Interactivity.dll",
                                            "Telerik.Windows.Controls.Chart.dll",
                                            "Telerik.Windows.Controls.Data.dll",
                                            "Telerik.Windows.Controls.DataVisualization.dll",
                                            "Telerik.Windows.Controls.dll",
                                            "Telerik.Windows.Controls.Docking.dll",
                                            "Telerik.Windows.Controls.GridView.dll",
                                            "Telerik.Windows.Controls.Input.dll",
                                            "Telerik.Windows.Controls.Navigation.dll",
                                            "Telerik.Windows.Data.dll",
                                            "wcl.dll"
                                         };
            }
        }

        /// <summary>
        /// Reads the first line of a text file at a fixed network location, parses it as a Version
        /// and compares it with the ProductVersion of the running executable; when the current
        /// version is lower, it offers to start an executable from a fixed share. There is no
        /// try/catch, so an unreachable location, an unparsable line or a ProductVersion that is
        /// not a plain dotted version throws to the caller.
        /// </summary>
        private void CheckForUpdatedVersion()
        {
            // Local function: WebRequest.Create picks its handler from the scheme of the Uri built
            // from this path, and GetResponse supplies the stream read below. Only the first line
            // is read, using the system default encoding.
            Version GetLatestVersion()
            {
                WebRequest request = WebRequest.Create(new Uri(@"\fileserver.example\SharedFolder\LorsaVan Software\latest.txt"));
                WebResponse response = request.GetResponse();

                if (response != null)
                {
                    // Example: a first line of 2.4.1 gives Version 2.4.1, while a line that is not
                    // dotted numbers makes the Version constructor throw.
                    return new Version(new StreamReader(response.GetResponseStream(), Encoding.Default).ReadLine());
                }

                return null;
            }

            Version latestVersion = GetLatestVersion();
            Version currentVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);

            if (currentVersion.CompareTo(latestVersion) < 0)
            {
                if (MessageBox.Show(string.Format("You've got version {0} of LorsaVan. Would you like to update to the latest version {1}?", currentVersion, latestVersion), "Update LorsaVan?", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // Runs only on Yes; Process.Start returns without waiting, and this method
                    // leaves the running instance open.
                    Process.Start(@"\builds.example\Software\LorsaVan\Binaries\LorsaVan.exe");
                }
            }
        }

        /// <summary>
        /// Reads the first line of a fixed UNC file through StreamReader, parses it as a Version
        /// and reads the running executable's ProductVersion for comparison. It returns nothing,
        /// and every exception is written to the console and swallowed.
        /// </summary>
        public void PostDatatoFTP()
        {
           
            try
            {
                string path = @"\\builds.example\\Software\\LorsaVan\\Binaries\\latest.txt";//A valid path to the file.
                StringBuilder data = new StringBuilder();

                string latestVersion;
                // The using block closes the file before parsing, so a parse failure does not
                // leave the file open.
                using (StreamReader streamReader = new StreamReader(path))
                {
                    latestVersion = streamReader.ReadLine();
                }

                Version latestSoftwareVersion = new Version(latestVersion);

                //Get Current Version of LorsaVan App
                Version currentVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
                currentVersion.CompareTo(latestSoftwareVersion);
            }
            catch (WebException ex)
            {
                // WebException gets its own handler so the FtpWebResponse status description can
                // be printed after the message.
                Console.WriteLine(ex.Message.ToString());
                Console.WriteLine(((FtpWebResponse)ex.Response).StatusDescription);
            }
            catch (Exception ex)
            {
                // Every other exception ends here, including a FormatException from either Version
                // constructor.
                Console.WriteLine(ex.Message.ToString());

            }
        }


        #region System requirement check

        /// <summary>
        /// Fails fast on the screen: a primary screen below 1024 wide or 768 high returns false
        /// without querying WMI. SystemParameters reports device-independent units, so a 1920x1080
        /// display at 150% scaling reads 1280x720 and fails on height. Otherwise at least 2 GB of
        /// total RAM is required.
        /// </summary>
        private bool IsSystemRequirementFulfilled()
        {
            bool IsRequirementFulfilled = true;
            double totalRAM = 0; //In GB
            double availableRAM = 0; //In GB
            double screenwidth = System.Windows.SystemParameters.PrimaryScreenWidth;
            double screenheight = System.Windows.SystemParameters.PrimaryScreenHeight;

            if (screenwidth < 1024 || screenheight < 768)
            {
                IsRequirementFulfilled = false;
            }
            else
            {
                this.GetSystemMemoryDetails(out totalRAM, out availableRAM);

                //Note: We can't use available RAM value, as it will always provide us the immediate value
                //That's why to validate we are using total RAM of the system
                if (totalRAM < 2)
                {
                    // Example: 2,000,000 KB of total memory gives 1.907, rounded to 1.9, and
                    // fails; 2,050,000 KB gives 1.955, rounded to 2.0, and passes. If the WMI
                    // query failed, the total stays 0 and this fails too.
                    IsRequirementFulfilled = false;
                }
            }

            return IsRequirementFulfilled;
        }

        /// <summary>
        /// Queries WMI Win32_OperatingSystem, whose TotalVisibleMemorySize and FreePhysicalMemory
        /// are given in kilobytes, and turns each into GB by dividing by 1024*1024 and rounding to
        /// one decimal; for example 8,388,608 KB gives 8.0. Both outputs start at 0 and stay 0 when
        /// the query throws or TryParse fails, since TryParse sets its out value to 0. An exception
        /// also shows a message box, so startup waits for the user before the requirement prompt.
        /// </summary>
        private void GetSystemMemoryDetails(out double totalRAMSize, out double availableRAMSize)
        {
            totalRAMSize = availableRAMSize = 0;
            double RAMSize = 0;  //Available Total size in KB
            double availableMemory = 0;

            try
            {
                ManagementObjectSearcher mosOS = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

                // Win32_OperatingSystem normally returns a single instance; if several came back,
                // the last one's values would be kept.
                foreach (ManagementObject moOS in mosOS.Get())
                {
                    Double.TryParse(moOS["TotalVisibleMemorySize"].ToString(), out RAMSize);
                    totalRAMSize = Math.Round(RAMSize / (1024 * 1024), 1);

                    Double.TryParse(moOS["FreePhysicalMemory"].ToString(), out availableMemory);
                    availableRAMSize = Math.Round(availableMemory / (1024 * 1024), 1);
                }
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, ex.Message, ex);
                System.Windows.MessageBox.Show("Exception occured while fetching physical memory detail.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
            }
        }
        #endregion
        /// <summary>
        /// Opens the registration of a fixed CLSID under HKEY_CLASSES_ROOT, in its InprocServer32
        /// subkey, and reads the value named dtm. A missing key, or a missing or empty value, lets
        /// startup continue; any non-empty value shows a notice and ends the process with exit code
        /// 0. Only plain launches call it, so ISDTM and -Embedding launches skip it.
        /// </summary>
        private void CheckDTMRegistry()
        {
           
            var checkKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{EA82BEB9-E65B-4198-9BF6-89C32B8BC0AF}\InprocServer32");

            if (checkKey != null)
            {
                object registeredVersion = checkKey.GetValue("dtm");
                if (registeredVersion != null && !string.IsNullOrEmpty(registeredVersion.ToString()))
                {
                    System.Windows.MessageBox.Show("LorsaVan DTM must be launched from an CYTATIX, Pellalor actuator FDT frame application.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Same pattern as CheckDTMRegistry, for another CLSID's LocalServer32 key and a value
        /// named DortaTro; a non-empty value ends a plain launch with exit code 0.
        /// </summary>
        private void CheckDortaTroRegistry()
        {
            var checkKey = Registry.ClassesRoot.OpenSubKey(@"CLSID\{B9EC919A-EAF1-4433-800F-9001DAF6530F}\LocalServer32");

            if (checkKey != null)
            {
                object registeredVersion = checkKey.GetValue("DortaTro");
                if (registeredVersion != null && !string.IsNullOrEmpty(registeredVersion.ToString()))
                {
                    System.Windows.MessageBox.Show("LorsaVan DORTATRO must be launched from an CYTATIX, Pellalor actuator AMS Device Manager application.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Runs the default-mode Bootstrapper; any exception from its construction or Run is logged
        /// with its message only and ends the process with exit code 1, so startup never carries on
        /// past a failed bootstrap.
        /// </summary>
        private void LaunchSoloBootstrapper()
        {
            try
            {
                Bootstrapper bootstrapper = new Bootstrapper();
                bootstrapper.Run(true);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("App::LaunchSoloBootstrapper(): Exception captured in App:OnStartup " + ex.Message);
                Environment.Exit(1);
            }
        }

        private void LaunchDortaTroBootstrapper()
        {
            // Environment.GetCommandLineArgs puts the executable path at index 0, so Length > 2
            // means at least two arguments after it. Example: exe -Embedding gives length 2 and
            // false; exe -Embedding X gives 3 and true.
            string[] commandLineParameters = Environment.GetCommandLineArgs();
            bool isCalledByThirdParty = false;
            isCalledByThirdParty = (commandLineParameters.Length > 2) ? true : false;

            if (!isCalledByThirdParty)
            {
                // Runs only without the extra arguments. This call is outside the try below, so an
                // exception from it is not logged or turned into exit code 1 here.
                DortaTro.VAAMSComServer.Instance.Run();//To handle OPC request
            }

            try
            {
                // Receives the flag computed above; failures are logged with the message only and
                // end the process with exit code 1.
                DortaTroBootstrapper bootstrapper = new DortaTroBootstrapper(isCalledByThirdParty);
                bootstrapper.Run(true);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("App::LaunchDortaTroBootstrapper(): Exception captured in App:OnStartup " + ex.Message);
                Environment.Exit(1);
            }
        }

        private void LaunchDTMBootstrapper()
        {
            try
            {
                // IsFDT is false unless the first argument held ISFDT as well as ISDTM. Failures
                // are logged with the full exception and end the process with exit code 1.
                DTMBootstrapper bootstrapper = new DTMBootstrapper(IsFDT);
                bootstrapper.Run(true);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException("App::LaunchDortaTroBootstrapper(): Exception captured in App:OnStartup ", ex);
                Environment.Exit(1);
            }
        }        

        /// <summary>
        /// Forwards to the base class, which raises the Activated event; no behaviour is added.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
        }

        /// <summary>
        /// Likewise forwards so the Deactivated event is still raised.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
        }

        #endregion

        #region Bootstrapper:Exception Handler

        /// <summary>
        /// Logs every unhandled dispatcher exception first, then gives HandleSpecificMessage the
        /// chance to show a targeted message. Otherwise the user is asked whether to report the
        /// error; on Yes, ErrorReporting opens modally with a generic text and the exception
        /// message, and is disposed once the dialog closes.
        /// </summary>
        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodInfo.GetCurrentMethod().DeclaringType.Name + "." + MethodInfo.GetCurrentMethod().Name, "An unhandled exception occurred", e.Exception);

            if (!this.HandleSpecificMessage(e))
            {
                string errorMessage = "LorsaVan has encountered an unexpected error";

                if (System.Windows.MessageBox.Show("LorsaVan has encountered an unexpected error: " + e.Exception.Message + Environment.NewLine + Environment.NewLine + "We are sorry for the inconvenience." +
                                         Environment.NewLine + "Would like to report this to Velledex?", "LorsaVan", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                {
                    ErrorReporting window = new ErrorReporting(null, errorMessage, e.Exception.Message);
                    window.ShowDialog();
                    window.Dispose();
                }
            }

            // Set for every exception, specific or not, so WPF does not shut the app down and the
            // dispatcher keeps running after the error.
            e.Handled = true;
        }

        /// <summary>
        /// Returns true only when the exception message contains this exact English sentence, which
        /// DateTime arithmetic produces when a result falls outside the DateTime range; the user
        /// then sees a range hint instead of the report prompt. Because it matches message text, a
        /// localized or differently worded message takes the generic path.
        /// </summary>
        private bool HandleSpecificMessage(System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            bool ret = false;

            if (e.Exception.Message.Contains("The added or subtracted value results in an un-representable DateTime."))
            {
                System.Windows.MessageBox.Show("Please provide the initial datetime value in valid range.", "LorsaVan", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                ret = true;
            }

            return ret;
        }

        #endregion
    }
}
