/*
 * The control fills the wizard's introduction page when it loads. UserControlLoaded first calls
 * ValidateRegistration, which runs the license check, writes the status text and stores a valid
 * license state in the registry. It then passes that check's result to IntroductionLoaded, which
 * fills the company, country and serial number boxes and applies licensed features. The order
 * matters because IntroductionLoaded reads the registration flag and customer details that
 * ValidateRegistration stores in fields. Each step logs and swallows its own exceptions, so a
 * failure leaves the page partly filled instead of stopping the wizard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizard.RegistryManager;

using SOLRELIO;

using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for Introduction.xaml
    /// </summary>
    public partial class Introduction : UserControl, IWizardComponent
    {
        public string KeyText
        {
            get
            {
                return "Introduction";
            }
        }
        /// <summary>
        /// Set by ValidateRegistration: true only when the license check passes and the license is
        /// not a trial.
        /// </summary>
        bool _isRegistered;
        /// <summary>
        /// Filled by reference from CheckLicense and may stay null, so every reader checks it
        /// before use.
        /// </summary>
        Customer _customerDetails;

        public Introduction()
        {
            InitializeComponent();            
        }

        public bool Validated()
        {
            return true;
        }

        public bool UpdateDetails()
        {            
            return true;
        }

        private static string processfiles_x86()
        {
            string strResult = Environment.GetEnvironmentVariable("ProgramFiles");
            if (8 == IntPtr.Size || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
            {
                strResult = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return strResult;
        }

        /// <summary>
        /// Company prefers the customer details over the registry's "Company" value. Country and
        /// serial number come only from the registry dictionary, and a missing key leaves that box
        /// unchanged.
        /// </summary>
        private void IntroductionLoaded(bool isServerPortal)
        {
            try
            {
                if (_customerDetails != null && !string.IsNullOrEmpty(_customerDetails.CustomerCompany))
                {
                    companyTextBox.Text = _customerDetails.CustomerCompany;
                }
                else
                {
                    if (RegistryDetails.DicRegValues.ContainsKey("Company"))
                    {
                        companyTextBox.Text = RegistryDetails.DicRegValues["Company"];
                    }
                }

                if (RegistryDetails.DicRegValues.ContainsKey("Country"))
                {
                    countryTextBox.Text = RegistryDetails.DicRegValues["Country"];
                }

                if (RegistryDetails.DicRegValues.ContainsKey("Serial Number"))
                {
                    serialNumberTextBox.Text = RegistryDetails.DicRegValues["Serial Number"];
                }
                // The argument is ValidateRegistration's result, which is false on a failed check
                // or an exception. In that case licensed features are applied only when
                // _isRegistered is set; otherwise the status box is overwritten with "Not
                // registered".
                if (!isServerPortal)
                {
                    if (_isRegistered)
                    {
                        LorsaVanFeatures.ApplyLicensedFeatures(false, _customerDetails);
                    }
                    else
                    {
                        statusTextBox.Text = "Not registered";
                    }
                }
                else
                {
                    if (RegistryDetails.DicRegValues.Keys.Contains("Valid Registration Code") || (_customerDetails != null && !string.IsNullOrEmpty( _customerDetails.ValidRegistrationCode)))
                    {
                        string strcode = string.Empty;
                        if (RegistryDetails.DicRegValues.Keys.Contains("Valid Registration Code"))
                        {
                            strcode = RegistryDetails.DicRegValues["Valid Registration Code"];
                        }
                        else
                        {
                            strcode = _customerDetails.ValidRegistrationCode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log source is built as assembly name, class name and method name joined by
                // dots, so it ends in "Introduction.IntroductionLoaded".
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }

        /// <summary>
        /// The check must run first because IntroductionLoaded depends on the _isRegistered and
        /// _customerDetails fields that it sets.
        /// </summary>
        private void UserControlLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                bool bIsLorsaVanValid = ValidateRegistration();
                IntroductionLoaded(bIsLorsaVanValid);
            }
            catch (Exception ex)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
        }
        /// <summary>
        /// CheckLicense fills the feature list, the trial flag, iShowDate and the customer details
        /// through ref arguments. The method returns true only when that check passes and nothing
        /// throws.
        /// </summary>
        private bool ValidateRegistration()
        {
            bool isCodeValid = false;
            try
            {
                List<FeaturesStatus> arrFStatus = new List<FeaturesStatus>();
                int iShowDate = 0;
                bool isTrial = false;
                bool IsLorsaVanValid = FeaturesManager.LorsaVanFeatures.CheckLicense(ref arrFStatus, ref isTrial, ref iShowDate, ref _customerDetails);
                // Registered means a valid licence that is not a trial.
                _isRegistered = IsLorsaVanValid && !isTrial;

                // Showing "Registered" also needs customer details, so a registered license with
                // null details shows "Not registered".
                if (_isRegistered & _customerDetails != null)
                {
                    statusTextBox.Text = "Registered";
                }
                else
                {
                    statusTextBox.Text = "Not registered";
                }

                if (IsLorsaVanValid)
                {
                    isCodeValid = true;
                    // A valid trial is stored as a trial; an expired or rolled-back trial is not
                    // valid and keeps the TRIAL_EXPIRED state written by the check.
                    RegistryDetails.WriteOne_New("Valid Registration Code", (isTrial ? ValidRegistrationCode.TRIAL_STILL_VALID : ValidRegistrationCode.PERMANENT_LICENSE).ToString());
                }

                // This text is appended to whichever status was written above, giving for example
                // "Registered, RTS Factory Service". The feature must be named exactly "Service"
                // and have status "Yes".
                if (arrFStatus.Any(x => x.LorsaVanFeature == "Service" && x.Status == "Yes"))
                {
                    statusTextBox.Text += ", RTS Factory Service";
                }
            }
            catch (Exception ex)
            {
                // An exception leaves isCodeValid false, so the caller handles the license as
                // invalid.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "", ex);
            }
            return isCodeValid;
        }
        
        private void ButtonClick(object sender, RoutedEventArgs e)
        {
        }

    }
    
}
