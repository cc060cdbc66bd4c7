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
        /// <summary>
        /// The usage text here also lists the optional argument 1, which WrongArugmentsPassed does
        /// not.
        /// </summary>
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
        public const string LIC_WIZ_MSG_ENTER_USER_DETAILS = "Please enter contact name, company, country and e-mail.";
        public const string LIC_WIZ_MSG_REGISTER_USER_DETAILS_FIRST = "Please register your user details first.";
        public const string LIC_WIZ_MSG_TEMP_LICENSE_REMOTE_PC = "A temporary licence of a different PC must be requested by running this wizard on that PC.";
        public const string LIC_WIZ_MSG_TEMP_LICENSE_INSTALLED = "The temporary licence is installed.";
        public const string LIC_WIZ_MSG_TEMP_LICENSE_NOT_GRANTED = "The licence server did not grant a temporary licence.";
        /// <summary>
        /// ShowResult fills {0} with the result name through string.Format, e.g. "The licence was
        /// not validated (Failed)."
        /// </summary>
        public const string LIC_WIZ_MSG_LICENSE_NOT_VALIDATED = "The licence was not validated ({0}).";
        public const string LIC_WIZ_SPLASH_TEXT = "LorsaVan Registration Wizard";
    }
}
