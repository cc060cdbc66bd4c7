namespace PRINENOR.LorsaVan.LicenseWizardUtility
{
    /// <summary>
    /// Constants of the licence wizard.
    /// </summary>
    public static class LicenseConstants
    {
        /// <summary>
        /// Name of the single-instance mutex; also the wizard's window title.
        /// </summary>
        public const string LICENSEWIZARD_MUTEX = "LorsaVan Registration Wizard";
    }

    /// <summary>
    /// Error texts of the wizard start.
    /// </summary>
    public static class ErrorMessage
    {
        public const string ToManyArugments = "Too many arguments. Usage: VALicenseWiz.exe [1] | DCMlicensewiz DIAGNOSTICS | DCMlicensewiz UHD|UBD|UPD";
        public const string ApplicationIsAlreadyRunning = "The LorsaVan Registration Wizard is already running.";
    }

    /// <summary>
    /// Error texts of wrong command-line arguments.
    /// </summary>
    public static class ExceptionWirezErrorMessage
    {
        public const string WrongArugmentsPassed = "Wrong arguments. Usage: VALicenseWiz.exe DCMlicensewiz DIAGNOSTICS | DCMlicensewiz UHD|UBD|UPD";
    }

    /// <summary>
    /// Texts shown by the wizard pages.
    /// </summary>
    public static class GlobalText
    {
        public const string LIC_WIZ_MSG_INVALID_ORDER_NUM = "Please enter a valid order or serial number.";
    }
}
