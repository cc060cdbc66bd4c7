namespace PRINENOR
{
    /// <summary>
    /// The launch data that AMS hands over when it starts the program through COM (-Embedding):
    /// an XML text with AMSTAG, PLANTSERVERNAME, AMSUSERNAME, MAJOR_VERSION and MINOR_VERSION.
    /// Set by the COM server before the DortaTro bootstrapper reads it.
    /// </summary>
    public static class AMSComLaunch
    {
        /// <summary>
        /// This is null until the COM server sets it, so readers must handle a missing value.
        /// </summary>
        public static string AMSData { get; set; }
    }
}
