/*
 * Wizard page that checks the license when it loads or when UpdateDetails is called, by calling
 * LorsaVanFeatures.CheckLicense with fresh local holders. It reports only whether that call threw
 * an exception. Page validation always succeeds.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using PRINENOR.LorsaVan.LicenseWizardUtility;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;


namespace PRINENOR.LorsaVan.LicenseWizard.ProceedureDialog
{
    /// <summary>
    /// Interaction logic for LicenseLoadedDetails.xaml
    /// </summary>
    public partial class LicenseLoadedDetails : UserControl, IWizardComponent
    {
        public LicenseLoadedDetails()
        {
            this.InitializeComponent(); 
        }

        #region IWizardComponent Members

        /// <summary>
        /// Fixed identifier for this page, the same for every instance.
        /// </summary>
        public string KeyText
        {
            get
            {
                return @"LicenseLoadedDetails";
            }
        }

        /// <summary>
        /// Passes on the result of ValidateWizardPage, which always returns true.
        /// </summary>
        public bool Validated()
        {
            bool areSettingsValid = false;
            if (ValidateWizardPage())
            {
                areSettingsValid = true;
            }

            return areSettingsValid;
        }

        /// <summary>
        /// True only when UpdateFeaturesStatus finishes without an exception.
        /// </summary>
        public bool UpdateDetails()
        {
            if (UpdateFeaturesStatus())
            {
                return true;
            }
            else return false;
        }

         /// <summary>
         /// The returned flag is ignored here, so a failure on load is only logged.
         /// </summary>
         private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateFeaturesStatus();
        }

         private bool UpdateFeaturesStatus()
         {
             bool success = true;
             try
             {
                 List<FeaturesStatus> allflaggedFeatures = new List<FeaturesStatus>();
                 bool areModulesOpen = false;
                 Customer cInfo = null;
                 int remiainingDays = 0;
                 // The list, flag, day count and customer filled by CheckLicense stay local and
                 // are not read afterwards.
                 LorsaVanFeatures.CheckLicense(ref allflaggedFeatures, ref areModulesOpen, ref remiainingDays, ref cInfo);
             }
             catch (System.Exception ex)
             {
                 success = false;
                 // The log source is built by reflection as assembly name, declaring type and
                 // method name joined by dots, with an empty message.
                 SOLRELIO.Log.ErrorException(Thread.CurrentThread.ManagedThreadId,
                                Assembly.GetExecutingAssembly().GetName().Name + "." +
                                MethodBase.GetCurrentMethod().DeclaringType.Name + "." +
                                MethodBase.GetCurrentMethod().Name, "", ex);
             }

             return success;
         }

        private bool ValidateWizardPage()
        {
            bool areSettingsValid = true;


            return areSettingsValid;
        }

        #endregion

    



 

    }
}
