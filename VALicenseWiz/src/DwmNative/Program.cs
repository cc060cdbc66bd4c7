/*
 * Entry point of the license wizard: a named mutex allows a single running instance, and the
 * number of command-line arguments picks the mode. With no arguments or one, it shows a splash
 * screen unless the argument is "1", then builds MainShell with twelve page objects and shows it
 * modally. With two arguments it either writes the diagnostics log through DiagnosticsCapture or
 * parses the second argument as a COMPUTER_IDENTIFIER and opens the wizard with that identifier
 * set. More than two arguments, or an exception that reaches the outer catch, make it return 1.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using SOLRELIO;
using PRINENOR.LorsaVan.LicenseWizard;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using Application = System.Windows.Forms.Application;
using SplashScreen = PRINENOR.LorsaVan.LicenseWizard.SplashScreen;

namespace DwmNative
{
    internal class WizardLauncher
    {
        /// <summary>
        /// The mutex is created when the class is first used and asks for ownership at once, but
        /// ownership is granted only if no other process already holds that name.
        /// </summary>
        static Mutex mutex = new Mutex(true, LicenseConstants.LICENSEWIZARD_MUTEX);

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            int returnCode = 0;

            try
            {
                // A zero timeout tests the mutex without blocking. False means another process
                // owns it, which leads to the warning box below.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "VALicenseWiz.exe Trace server started");
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Build: " + Assembly.GetExecutingAssembly().GetName().Version);
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Environment.OSVersion.VersionString.ToString());
                    Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, Environment.MachineName.ToString());
                    // A single argument can have any value; only "1" changes the behaviour.
                    if (args.Length == 0 || args.Length == 1)
                    {
                        SplashScreen splash = null;
                        try
                        {
                            // True when there are no arguments or one argument other than "1", so
                            // args {"x"} still shows the splash.
                            if (args.Length != 1 || !args[0].ToString().Equals("1"))
                            {
                                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "VALicenseWiz.exe launched standalone");
                                splash = new SplashScreen();
                                splash.Show();
                                // Blocks this thread for one second with the splash visible before
                                // the wizard is built.
                                Thread.Sleep(1000);
                            }
                            else if (args.Length == 1 && args[0].ToString().Equals("1"))
                            {
                                // With "1" the splash is skipped entirely, so splash stays null.
                                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "VALicenseWiz.exe launched via LorsaVan");
                            }

                            // The first constructor argument is the mutex name, and the twelve
                            // page objects follow in the order the shell receives them.
                            MainShell dialog = new MainShell(LicenseConstants.LICENSEWIZARD_MUTEX,
                                new Introduction(),
                                new DefaultEnterKey(),
                                new UserDetails(),
                                new CustomerOrderNoEntry(),
                                new RegistrationDetails(),
                                new TemporaryLicense(),
                                new FinishNewLicenseDetails(),
                                new FinishTemporaryLicense(),
                                new FinishEnterLicenseDetails(),
                                new LicenseLoadedDetails(),
                                new UIRegistrationDetails(),
                                new UploadDetailsToServer());

                            // The splash is removed before the modal wizard opens; it is null when
                            // the program was launched with "1".
                            if (splash != null)
                            {
                                splash.Dispose();
                                splash = null;
                            }

                            dialog.ShowDialog();
                        }
                        catch (Exception e)

                        {
                            // Exceptions here are logged but leave returnCode at 0, so the process
                            // still exits with 0.
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception raised:" + e.Message, e);
                        }
                        finally
                        {
                            // The mutex is released only in this branch, once the wizard has
                            // closed or failed.
                            mutex.ReleaseMutex();
                        }
                    }
                    else if (args.Length == 2) //Get diagnostics
                    {
                        Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "VALicenseWiz.exe launched from commandline for capturing diagnostics");
                        // Both tokens must match exactly, because Equals compares
                        // case-sensitively.
                        if (args[0].Equals("DCMlicensewiz") && args[1].Equals("DIAGNOSTICS"))
                        {
                            // The boolean result is ignored and the exit code stays 0.
                            DiagnosticsCapture.WriteDiagnosticsLog();
                        }
                        else
                        {
                            // Any other pair of arguments opens the wizard, and the first argument
                            // is not checked.
                            try
                            {
                                MainShell dialog = new MainShell(LicenseConstants.LICENSEWIZARD_MUTEX,
                                 new Introduction(),
                                 new DefaultEnterKey(),
                                 new UserDetails(),
                                 new CustomerOrderNoEntry(),
                                 new RegistrationDetails(),
                                 new TemporaryLicense(),
                                 new FinishNewLicenseDetails(),
                                 new FinishTemporaryLicense(),
                                 new FinishEnterLicenseDetails(),
                                 new LicenseLoadedDetails(),
                                 new UIRegistrationDetails(),
                                 new UploadDetailsToServer());
                                // Enum.Parse is case-sensitive and throws ArgumentException for an
                                // unknown name, which the catch below handles. The identifier is
                                // set after MainShell is constructed but before it is shown.
                                Utilities.UsedIdentifier = (COMPUTER_IDENTIFIER)Enum.Parse(typeof(COMPUTER_IDENTIFIER), args[1].ToString());
                                dialog.ShowDialog();
                            }
                            catch (Exception)
                            {
                                // A bad identifier is reported to the log and the console, but the
                                // exit code is still 0.
                                Log.Info(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "DCMlicensewiz UBD/UPD/UMD command error");
                                Console.WriteLine(ExceptionWirezErrorMessage.WrongArugmentsPassed);
                            }
                        }
                    }
                    else
                    {
                        // Three or more arguments end with exit code 1 without opening any window.
                        Console.WriteLine(ErrorMessage.ToManyArugments);
                        returnCode = 1;
                    }
                }
                else
                {
                    // A second instance shows this warning and exits with code 0.
                    MessageBox.Show(ErrorMessage.ApplicationIsAlreadyRunning, "LorsaVan Registration Wizard",
                          MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes the inner handlers is logged and turns the exit code
                // into 1.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
                returnCode = 1;
            }
            return returnCode;

        }
    }
}
