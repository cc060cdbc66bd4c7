using System;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;

namespace PRINENOR.LorsaVan.LicenseWizard.Help
{
    /// <summary>
    /// Help Provider class.
    /// </summary>
    public static class HelpProvider
    {
        /// <summary>
        /// Relative path of the help file.
        /// </summary>
        private const string HelpFileRelativePath = "\\Documents\\LorsaVan\\LorsaVanHelp.chm";

        /// <summary>
        /// Help file.
        /// </summary>
        private static readonly string HelpFile= HelpFileRelativePath;

        /// <summary>
        /// Contents identier.
        /// </summary>
        private static string _setupComplete;

        #region STATIC CONSTRUCTOR
        /// <summary>
        /// Initializes the <see cref="HelpProvider"/> class.
        /// </summary>
        static HelpProvider()
        {
            // This is the only assignment in the class, so the value never becomes empty.
            _setupComplete = "/InstallingLorsaVan_LicenseActivationWizard.html";
        }
        #endregion

        #region DELEGATES
        #region PUBLIC

        /// <summary>
        /// Shows help based on the key specified
        /// </summary>
        /// <param name="HelpKeyword">Identifier to the help</param>
        public static void ShowHelp(string HelpKeyword)
        {
            try
            {
                // HelpFile is a non-empty constant, so this check always passes.
                if (!string.IsNullOrEmpty(HelpFile))
                {
                    // Since _setupComplete is always set, this is always true. Every call opens
                    // the setup-completion topic, whatever keyword is passed.
                    if (CanShowSetupCompletionHelp(HelpKeyword))
                    {
                        // No parent control is passed. The relative path is resolved by
                        // GetAbsoultePath before the call.
                        System.Windows.Forms.Help.ShowHelp(null, SOLRELIO.Application.App.GetAbsoultePath(HelpFile), HelpNavigator.Topic, _setupComplete);
                    }
                    else
                    {
                        System.Windows.Forms.Help.ShowHelp(null, SOLRELIO.Application.App.GetAbsoultePath(HelpFile));
                    }

                }
            }
            catch (Exception ex)
            {
                MethodBase method = MethodBase.GetCurrentMethod();
                // Errors are logged and not rethrown, so a missing or unreadable help file fails
                // silently for the caller.
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                          Assembly.GetExecutingAssembly().GetName().Name + "." + method.DeclaringType.Name + "." + method.Name, "Exception raised:" + ex.Message, ex);
            }
        }
        #endregion
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// There are different identifiers for each of the help cases. The help manager maintains a global identifier.
        /// </summary>
        /// <param name="HelpKeyword">Name of the Topic</param>
        /// <returns></returns>
        private static bool CanShowSetupCompletionHelp(string HelpKeyword)
        {
            // Depends only on _setupComplete. HelpKeyword does not affect the result.
            if (!string.IsNullOrEmpty(_setupComplete))
            {

                return true;

            }
            return false;

        }
        #endregion

    }
}
