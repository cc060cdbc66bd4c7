/*
 * Defines three wizard pages that share the IWizardComponent contract of a key name, a validation
 * check and a details update. The two finish pages take no input, always pass validation and store
 * nothing. The order-number page rejects empty text with an error dialog, then records the text as
 * the serial number in RegistryDetails. It also records a new-registration code when no code is
 * already held.
 */
using System.Windows;
using System.Windows.Controls;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    public partial class FinishTemporaryLicense : UserControl, IWizardComponent
    {
        #region Constructor

        public FinishTemporaryLicense()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        #region IWizardComponent Members

        /// <summary>
        /// Fixed key that names this page within the wizard.
        /// </summary>
        public string KeyText { get { return "FinishTemporaryLicense"; } }

        /// <summary>
        /// Has no fields to check, so it never blocks the wizard.
        /// </summary>
        public bool Validated()
        {
            return true;
        }

        /// <summary>
        /// Nothing to store, so it reports success.
        /// </summary>
        public bool UpdateDetails()
        {
            return true;
        }

        #endregion IWizardComponent Members
    }

    public partial class FinishEnterLicenseDetails : UserControl, IWizardComponent
    {
        #region Constructor

        public FinishEnterLicenseDetails()
        {
            this.InitializeComponent();
        }
        #endregion Constructor

        #region IWizardComponent Members

        public string KeyText { get { return "FinishEnterLicenseDetails"; } }

        public bool Validated()
        {
            return true;
        }

        public bool UpdateDetails()
        {
           return true;
        }

        #endregion IWizardComponent Members
    }

    public partial class CustomerOrderNoEntry : UserControl, IWizardComponent
    {
        #region Constructor

        public CustomerOrderNoEntry()
        {
            this.InitializeComponent();
        }
        #endregion Constructor

        #region IWizardComponent Members

        public string KeyText { get { return "CustomerOrderNoEntry"; } }

        public bool Validated()
        {
            bool valid = false;

            // Only null or empty text fails; whitespace such as "  " passes.
            if (!string.IsNullOrEmpty(SerialNumberBox.Text))
            {
                valid = true;
            }
            else
            {
                // Warns the user, and the false return keeps the page from passing.
                MessageBox.Show(GlobalText.LIC_WIZ_MSG_INVALID_ORDER_NUM, "LorsaVan Registration Wizard",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
            return valid;
        }

        public bool UpdateDetails()
        {
            // The serial number is always overwritten, but the registration code below is written
            // only when that key is absent, so an existing code is kept.
            RegistryDetails.WriteOne_New("Serial Number", SerialNumberBox.Text);

            //Write valid registration code if not already there
            if (!RegistryDetails.DicRegValues.ContainsKey("Valid Registration Code"))
                RegistryDetails.WriteOne_New("Valid Registration Code", ValidRegistrationCode.NEW_REGISTRATION.ToString());

            // Always reports success; the result of the writes is not checked.
            return true;
        }

        #endregion IWizardComponent Members
    }
}
