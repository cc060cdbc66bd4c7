using System;
using System.Windows;
using SOLRELIO.Common;

namespace PRINENOR.LorsaVan.LorsaVanUpdater
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Needs at least three arguments (edition, installation folder, version) to open a window; with
        /// fewer, the process exits with code 1. A missing or unrecognised first argument leaves
        /// the edition as DTM.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Default to DTM LorsaVan
            ApplicationType appType = ApplicationType.DTM;

            // A null or empty argument list keeps DTM and, further down, makes the process exit
            // with code 1.
            if (e.Args != null && e.Args.Length > 0)
            {
                // The match ignores case and culture, so "dortatro" and "DortaTro" both select DORTATRO.
                if (e.Args[0].Equals(ApplicationType.DORTATRO.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    // Arguments are matched against the enum member names, so renaming a member
                    // changes the text a caller has to pass.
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
                else if (e.Args[0].Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    appType = ApplicationType.OFFLINE_DORTATRO_UPDATESELF;
                }
                else if (e.Args[0].Equals(ApplicationType.OFFLINE_DTM_UPDATESELF.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    appType = ApplicationType.OFFLINE_DTM_UPDATESELF;
                }
            }
            
            // Checks run from the longest argument list down, because a list with more than four
            // entries also satisfies the later checks. Arguments after index 4 are ignored.
            if (e.Args != null && e.Args.Length > 4)
            {
                //0 - ApplicationType
                //1 - Installation folder of LorsaVan (the folder that is updated).
                //2 - Version available on the server (folder name below the server base path).
                //3 - Folder of the offline update (offline editions).
                //4 - Culture code of the texts (e.g. en-US).

                Logs.CreateTextWriter(e.Args[1].ToString());

                // Example: "SOLO C:\LorsaVan 2.1 D:\Offline fr-FR" passes the folder, version,
                // offline folder and culture as given, for every edition.
                var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), e.Args[3].ToString(), e.Args[4].ToString());
                window.Show();
            }
            else if (e.Args != null && e.Args.Length > 3)
            {
                //0 - ApplicationType
                //1 - Installation folder of LorsaVan (the folder that is updated).
                //2 - Version available on the server (folder name below the server base path).
                //3 - Folder of the offline update (offline editions) or culture code (other editions).
                Logs.CreateTextWriter(e.Args[1].ToString());

                // With exactly four arguments, position 3 means different things for different
                // editions; the edition decides which parameter it fills.
                if (appType.Equals(ApplicationType.OFFLINE_UPDATEOTHERS) ||
                    appType.Equals(ApplicationType.OFFLINE_SOLO_UPDATESELF) ||
                    appType.Equals(ApplicationType.OFFLINE_DORTATRO_UPDATESELF) ||
                    appType.Equals(ApplicationType.OFFLINE_DTM_UPDATESELF))
                {
                    // For offline editions, argument 3 is the offline update folder and the
                    // culture code stays empty (en-US).
                    var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), e.Args[3].ToString(), string.Empty);
                    window.Show();
                }
                else
                {
                    // Other editions have no offline folder, so argument 3 is the culture code.
                    var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), string.Empty, e.Args[3].ToString());
                    window.Show();
                }
            }
            else if (e.Args != null && e.Args.Length > 2)
            {
                //0 - ApplicationType
                //1 - Installation folder of LorsaVan (the folder that is updated).
                //2 - Version available on the server (folder name below the server base path).
                Logs.CreateTextWriter(e.Args[1].ToString());

                // No offline folder and no culture code are given, so both are empty strings.
                var window = new LorsaVanUpdateWindow(appType, e.Args[1].ToString(), Convert.ToString(e.Args[2]), string.Empty, string.Empty);
                window.Show();
            }
            else
            {
                //The update package source path not provided. No need to kick off the process.
                System.Environment.Exit(1);
            }
        }

        /// <summary>
        /// Raised only for exceptions on the UI dispatcher thread; exceptions on other threads do
        /// not reach this handler.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // If the failure comes before CreateTextWriter has run, Logs drops this line, and only
            // the message box reports the error.
            Logs.Error(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name + " An unhandled exception occurred. " + e.Exception?.ToString());
            // The message box blocks the UI thread until the user dismisses it.
            System.Windows.MessageBox.Show("LorsaVanUpdater has encountered an unexpected error: " + e.Exception.Message, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            // Marking the exception handled keeps the application running instead of letting WPF
            // end the process.
            e.Handled = true;
        }
    }
}
