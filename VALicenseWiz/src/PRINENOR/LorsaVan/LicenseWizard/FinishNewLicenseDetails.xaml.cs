/*
 * Final wizard page with no input, so its validation and update checks both return true
 * unconditionally; its one action starts a new mail message through the system's mailto handler.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Interaction logic for FinishNewLicense.xaml
    /// </summary>
    public partial class FinishNewLicenseDetails : UserControl, IWizardComponent
    {
        public FinishNewLicenseDetails()
        {
            InitializeComponent();
        }

        #region IWizardComponent Members

        public string KeyText
        {
            get { return "FinishNewLicenseDetails"; }
        }

        /// <summary>
        /// Nothing to check on this page, so it always passes.
        /// </summary>
        public bool Validated()
        {
            return true;
        }

        public bool UpdateDetails()
        {
            return true;
        }

        #endregion IWizardComponent Members

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Starts a fixed mailto address; the hyperlink's own Uri in e is ignored.
            System.Diagnostics.Process.Start(@"mailto:" + "LorsaVan.Registration@licensing.example");
            // Marks the event handled so WPF does not also navigate.
            e.Handled = true;
        }
    }
}
