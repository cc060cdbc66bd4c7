using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard
{
    /// <summary>
    /// Wizard page of the user's contact details; they are kept in the wizard's registry values.
    /// </summary>
    public partial class UserDetails : UserControl, IWizardComponent
    {
        public UserDetails()
        {
            InitializeComponent();
        }

        public string KeyText
        {
            get { return "UserDetails"; }
        }

        /// <summary>
        /// Contact name, company, country and e-mail are required.
        /// </summary>
        public bool Validated()
        {
            // Text that is only whitespace counts as empty, which matches the trimming done when
            // saving.
            if (string.IsNullOrWhiteSpace(contactNameTextBox.Text) || string.IsNullOrWhiteSpace(companyTextBox.Text) ||
                string.IsNullOrWhiteSpace(countryTextBox.Text) || string.IsNullOrWhiteSpace(emailTextBox.Text))
            {
                MessageBox.Show(GlobalText.LIC_WIZ_MSG_ENTER_USER_DETAILS, "LorsaVan Registration Wizard", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public bool UpdateDetails()
        {
            SetValue("Contact Name", contactNameTextBox.Text);
            SetValue("Company", companyTextBox.Text);
            SetValue("Country", countryTextBox.Text);
            SetValue("E-Mail ID", emailTextBox.Text);
            // The industry fields are optional and are saved even when empty.
            SetValue("End User Industry", industryTextBox.Text);
            SetValue("Other Industry Type", otherIndustryTextBox.Text);
            // System details are read from this machine on every save and overwrite earlier
            // values. Example: Processor "8 x 64-bit". The screen size is in WPF
            // device-independent units.
            SetValue("Operating System", Environment.OSVersion.VersionString);
            SetValue("Processor", Environment.ProcessorCount + " x " + (Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit"));
            SetValue("Screen Resolution", SystemParameters.PrimaryScreenWidth + " x " + SystemParameters.PrimaryScreenHeight);
            // The page key is stored as the registration type, i.e. "UserDetails".
            SetValue("Registration Type", KeyText);
            // Values are set in memory first and then written in one call, whose result is
            // returned.
            return RegistryDetails.WriteAll_New();
        }

        private static void SetValue(string name, string value)
        {
            // Null becomes empty and values are trimmed, so " Smith " is stored as "Smith".
            RegistryDetails.DicRegValues[name] = value == null ? string.Empty : value.Trim();
        }

        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                contactNameTextBox.Text = GetValue("Contact Name");
                companyTextBox.Text = GetValue("Company");
                countryTextBox.Text = GetValue("Country");
                emailTextBox.Text = GetValue("E-Mail ID");
                industryTextBox.Text = GetValue("End User Industry");
                otherIndustryTextBox.Text = GetValue("Other Industry Type");
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        private static string GetValue(string name)
        {
            string value;
            // A missing key gives an empty string, so unset fields show blank.
            return RegistryDetails.DicRegValues.TryGetValue(name, out value) ? value : string.Empty;
        }
    }
}
