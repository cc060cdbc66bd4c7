using System;
using System.Windows;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Needs at least three arguments (edition, package path, key) to open a window; with
        /// fewer, the process exits with code 1. A missing or unrecognised first argument leaves
        /// the edition as DTM.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Default to DTM LorsaVan
            ApplicationType appType = ApplicationType.DTM;

            if (e.Args != null && e.Args.Length > 0)
            {
                // The match ignores case and culture, so "dortatro" and "DortaTro" both select DORTATRO.
                if (e.Args[0].Equals(ApplicationType.DORTATRO.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    appType = ApplicationType.DORTATRO;
                }
                else if (e.Args[0].Equals(ApplicationType.SOLO.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    appType = ApplicationType.SOLO;
                }
                else if (e.Args[0].Equals(ApplicationType.OFFLINE_UPDATEOTHERS.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    appType = ApplicationType.OFFLINE_UPDATEOTHERS;
                }
                else if (e.Args[0].Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    appType = ApplicationType.OFFLINE_SOLO_UPDATESELF;
                }
            }
            
            // Checks run from the longest argument list down, because a list with more than four
            // entries also satisfies the later checks. Arguments after index 4 are ignored.
            if (e.Args != null && e.Args.Length > 4)
            {
                //0 - ApplicationType
                //1 - Source path of the update package.
                //2 - Public API key required to authenticate to the PRINENOR API Gateway.
                //3 - Source path of the update package for LorsaVan Server service.
                //4 - Source path of the update package for LorsaVan Syncronization service.

                Logs.CreateTextWriter(e.Args[1].ToString());

                var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), e.Args[3].ToString(), e.Args[4].ToString());
                window.Show();
            }
            else if (e.Args != null && e.Args.Length > 3)
            {
                //0 - ApplicationType
                //1 - Source path of the update package.
                //2 - Public API key required to authenticate to the PRINENOR API Gateway.
                //3 - Source path of the update package for LorsaVan Syncronization/Server service.
                Logs.CreateTextWriter(e.Args[1].ToString());

                // Special conditions: In OFFLINE mode, LorsaVan's Agent Service needs to update the
                // self (LorsaVan's Sync Service) and its sibling service divice (LorsaVan's Server service).
                // In this case we reassign the extra source path to a different parameter and set sync service
                // param to null (it's invalid to update itself twice).
                if (appType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS) ||
                    appType.Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF) ||
                    appType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF))
                {
                    // For offline editions, the single extra path goes into the server-service
                    // parameter and the sync-service parameter stays empty.
                    var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), e.Args[3].ToString(), string.Empty);
                    window.Show();
                }
                else
                {
                    // Other editions treat the single extra path as the sync-service package, so
                    // the server-service parameter stays empty.
                    var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), string.Empty, e.Args[3].ToString());
                    window.Show();
                }
            }
            else if (e.Args != null && e.Args.Length > 2)
            {
                //0 - ApplicationType
                //1 - Source path of the update package.
                //2 - Public API key required to authenticate to the PRINENOR API Gateway.
                Logs.CreateTextWriter(e.Args[1].ToString());

                // No service package paths are given, so both service parameters are empty
                // strings.
                var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), string.Empty, string.Empty);
                window.Show();
            }
            else
            {
                //The update package source path not provided. No need to kick off the process.
                System.Environment.Exit(1);
            }
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Logs.Error(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " An unhandled exception occurred. " + e.Exception?.ToString());
            System.Windows.MessageBox.Show("LorsaVanUpdater has encountered an unexpected error: " + e.Exception.Message, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            // Marking the exception handled keeps the application running instead of letting WPF
            // end the process.
            e.Handled = true;
        }
    }
}
