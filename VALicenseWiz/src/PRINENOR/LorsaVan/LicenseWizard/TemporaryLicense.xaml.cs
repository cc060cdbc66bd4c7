using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Wizard page that requests the temporary licence from the licence server. It only counts as
    /// done when the server's licence is stored and the licence check then passes.
    /// </summary>
    public partial class TemporaryLicense : UserControl, IWizardComponent
    {
        /// <summary>
        /// Stays false until a request on this PC gets a licence that passes IsLorsaVanLicensed.
        /// </summary>
        private bool _isFileUploadedToServer;

        public TemporaryLicense()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once the server granted the temporary licence.
        /// </summary>
        public bool IsFileUploadedToServer
        {
            get { return _isFileUploadedToServer; }
        }

        /// <summary>
        /// True when the request is for a different PC; it can't be validated on this one.
        /// </summary>
        public bool IsRemoteSystem { private get; set; }

        public string KeyText
        {
            get { return "TemporaryLicense"; }
        }

        /// <summary>
        /// The page can be left forward only when the temporary licence was granted.
        /// </summary>
        public bool Validated()
        {
            if (!_isFileUploadedToServer)
            {
                // The error shown is the status text from the last request, for example the
                // remote-PC or not-granted message.
                MessageBox.Show(statusText.Text, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return _isFileUploadedToServer;
        }

        public bool UpdateDetails()
        {
            return true;
        }

        /// <summary>
        /// Sends the user details of this PC to the licence server and checks the stored licence
        /// afterwards.
        /// </summary>
        public void LoadUserDetailsToServer()
        {
            // Cleared first, so an early return or an exception leaves the page not validated,
            // even after an earlier grant.
            _isFileUploadedToServer = false;
            try
            {
                // A remote request returns here with the flag false, so Validated refuses to move
                // on.
                if (IsRemoteSystem)
                {
                    statusText.Text = GlobalText.LIC_WIZ_MSG_TEMP_LICENSE_REMOTE_PC;
                    return;
                }

                // Built from the registry values. Missing keys give null, not empty.
                Customer customer = new Customer();
                customer.CustomerName = GetValue("Contact Name");
                customer.CustomerCompany = GetValue("Company");
                customer.CustomerSite = GetValue("Country");
                customer.CustomerSerialNo = GetValue("Serial Number");
                customer.ValidRegistrationCode = GetValue("Valid Registration Code");

                LorsaVanFeatures.ApplyLicensedFeatures(false, customer);

                bool isTrialValid = false;
                int trialDaysLeft = 0;
                List<FeaturesStatus> features = new List<FeaturesStatus>();
                // Only the return value is kept. The trial state, days left, feature rows and any
                // replaced customer are discarded.
                _isFileUploadedToServer = LorsaVanFeatures.IsLorsaVanLicensed(ref isTrialValid, ref trialDaysLeft, ref features, ref customer);
                statusText.Text = _isFileUploadedToServer
                    ? GlobalText.LIC_WIZ_MSG_TEMP_LICENSE_INSTALLED
                    : GlobalText.LIC_WIZ_MSG_TEMP_LICENSE_NOT_GRANTED;
            }
            catch (Exception ex)
            {
                // A failure reads as not granted. The flag is still false from the reset above.
                statusText.Text = GlobalText.LIC_WIZ_MSG_TEMP_LICENSE_NOT_GRANTED;
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// Returns null for a missing key, unlike UserDetails.GetValue, which returns an empty
        /// string.
        /// </summary>
        private static string GetValue(string name)
        {
            string value;
            return RegistryDetails.DicRegValues.TryGetValue(name, out value) ? value : null;
        }
    }
}
