using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Wizard page that shows the registration details to be sent for a temporary licence, for
    /// this PC (radioBtnRegPc1) or a different one (chkRegPc1).
    /// </summary>
    public partial class UIRegistrationDetails : UserControl, IWizardComponent
    {
        public UIRegistrationDetails()
        {
            InitializeComponent();
        }

        public string KeyText
        {
            get { return "UIRegistrationDetails"; }
        }

        /// <summary>
        /// The details must hold a contact name and a company.
        /// </summary>
        public bool Validated()
        {
            // Only the presence of the keys is checked. An empty value, such as a blank company
            // saved by UserDetails, passes.
            if (!RegistryDetails.DicRegValues.ContainsKey("Contact Name") || !RegistryDetails.DicRegValues.ContainsKey("Company"))
            {
                MessageBox.Show(GlobalText.LIC_WIZ_MSG_REGISTER_USER_DETAILS_FIRST, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public bool UpdateDetails()
        {
            return true;
        }

        /// <summary>
        /// Reads the registry values and shows them.
        /// </summary>
        public void LoadRegistryData()
        {
            // Read runs before the listing, so the text shows whatever it loaded.
            RegistryDetails.Read();
            StringBuilder text = new StringBuilder();
            // One line per value, as "Key: Value", in the dictionary's enumeration order.
            foreach (KeyValuePair<string, string> value in RegistryDetails.DicRegValues)
            {
                text.AppendLine(value.Key + ": " + value.Value);
            }
            detailsTextBox.Text = text.ToString();
        }
    }
}
