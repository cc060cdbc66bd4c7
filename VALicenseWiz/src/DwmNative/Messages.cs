namespace DwmNative
{
    /// <summary>
    /// The wizard's hidden strings (captions, messages, file filters). The texts are not part of
    /// this code: each member returns its own member name.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// Fields are static readonly rather than const, so other assemblies read the value at run
        /// time instead of compiling in a copy.
        /// </summary>
        public static readonly string FileFilter = "FileFilter";
        public static readonly string LicenseKey = "LicenseKey";
        public static readonly string InValidLicenseFile = "InValidLicenseFile";
        public static readonly string InValidAwarnessKey = "InValidAwarnessKey";
        public static readonly string AwarensessKeyWithTrialKey = "AwarensessKeyWithTrialKey";
        public static readonly string TrialExpired = "TrialExpired";
        public static readonly string InvalidLicenseKey = "InvalidLicenseKey";
        public static readonly string InValidLicenseKeyFormat = "InValidLicenseKeyFormat";

        /// <summary>
        /// IsLorsaVanLicensed writes what D() returns to the error log when the stored activation
        /// fails validation.
        /// </summary>
        public static string D() { return "D"; }
        public static string G() { return "G"; }
        public static string kv() { return "kv"; }
        public static string e() { return "e"; }
        public static string r() { return "r"; }
        public static string T() { return "T"; }
        public static string w() { return "w"; }
        public static string f() { return "f"; }
        public static string aa() { return "aa"; }
        public static string msgUpdateUserDetails() { return "msgUpdateUserDetails"; }
        public static string TxtFiles() { return "TxtFiles"; }
        public static string msglicenseexport() { return "msglicenseexport"; }
        public static string msglicenseprint() { return "msglicenseprint"; }
    }
}
