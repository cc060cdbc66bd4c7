namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// Registration state kept in the registry value "Valid Registration Code".
    /// </summary>
    public enum ValidRegistrationCode
    {
        /// <summary>
        /// Members keep their declared order; inserting or reordering members changes the numeric
        /// values of all later ones.
        /// </summary>
        NEW_REGISTRATION,
        TRIAL_STILL_VALID,
        TRIAL_EXPIRED,
        PERMANENT_LICENSE
    }
}
