using System;
using System.Collections.Generic;
using PRINENOR.LorsaVan.LicenseWizard.FeaturesManager;
using PRINENOR.LorsaVan.LicenseWizardUtility;

namespace PRINENOR
{
    /// <summary>
    /// The licence state that the licence wizard (VALicenseWiz) keeps, read at each call. A trial
    /// counts only while it is neither expired nor rolled back. Never throws: when the state
    /// cannot be read, the program is neither licensed nor in a valid trial.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// A permanent licence is in force.
        /// </summary>
        public static bool IsLicensed
        {
            get
            {
                bool isTrial;
                // Read runs again on every get, so a change to the licence is seen without a
                // restart.
                return Read(out isTrial) && !isTrial;
            }
        }

        /// <summary>
        /// A trial licence is in force (neither expired nor rolled back).
        /// </summary>
        public static bool IsTrialValid
        {
            get
            {
                bool isTrial;
                return Read(out isTrial) && isTrial;
            }
        }

        /// <summary>
        /// True when the wizard's validation passes; isTrial tells a trial from a permanent
        /// licence (the wizard also sets it for a trial it refuses).
        /// </summary>
        private static bool Read(out bool isTrial)
        {
            isTrial = false;
            try
            {
                int trialDaysLeft = 0;
                List<FeaturesStatus> features = new List<FeaturesStatus>();
                Customer customer = null;
                // Only the result and isTrial are used; days left, features and customer are
                // filled in and dropped.
                return LorsaVanFeatures.IsLorsaVanLicensed(ref isTrial, ref trialDaysLeft, ref features, ref customer);
            }
            catch (Exception exception)
            {
                SOLRELIO.Log.ErrorException("LicenseManager: the licence state cannot be read", exception);
                // The wizard may have set isTrial before it threw, so it is reset to keep both
                // properties false.
                isTrial = false;
                return false;
            }
        }
    }
}
