using System.Windows;
using System.Windows.Controls;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Wizard page that tells the user the details are uploaded to the licence server on Next.
    /// </summary>
    public partial class UploadDetailsToServer : UserControl, IWizardComponent
    {
        public UploadDetailsToServer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True when the temporary licence is requested for a different PC.
        /// </summary>
        public bool IsLicenseForRemote { get; set; }

        public string KeyText
        {
            get { return "UploadDetailsToServer"; }
        }

        /// <summary>
        /// There is nothing to check on this page.
        /// </summary>
        public bool Validated()
        {
            return true;
        }

        public bool UpdateDetails()
        {
            return true;
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            // The text is chosen on each Loaded event, so IsLicenseForRemote must be set before
            // the page is shown.
            infoText.Text = IsLicenseForRemote
                ? "Click Next to prepare the temporary licence request of the different PC."
                : "Click Next to upload your details to the licence server and request a temporary licence for this PC.";
        }
    }
}
