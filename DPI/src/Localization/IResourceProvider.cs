namespace SOLRELIO.Localization
{
    /// <summary>
    /// <para>
    ///Implement this interface to provide language services.
    ///The provider must have the resource files for each language.
    ///
    /// Sample satellite assembly name for Resource file TestWidget.resx
    /// Culture    Satellite resource file
    /// Best match final_folder\en-US\TestWidget.resources.dll
    /// Next match final_folder\en\TestWidget.resources.dll
    /// Fallback final_folder\TestWidget.resources.dll
    ///For specific controls to set culture (WPF) or display names can implement 
    ///IResourceProviderCulture.The service provider can then use the interface to propogate the current culture.
    ///
    /// </para>
    /// </summary>
    public interface IResourceProvider
    {
        /// <summary>Gets or sets the language change.</summary>
        string LanguageChange { get; set; }

        /// <summary> Adds a delegate to the end of this object's invocation list. </summary>
        event LanguageChangedDelegate LanguageChanged;

        /// <summary>
        /// Initializes this object.
        /// </summary>
        /// <param name="resourceFile">The resource file.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        bool Load(string resourceFile);

        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="lookupString">The lookup string.</param>
        /// <returns></returns>
        string GetString(string lookupString);

        /// <summary>
        /// Sets the current UI culture.
        /// </summary>
        /// <param name="culture">The culture.</param>
        void SetCurrentUICulture(string culture, string deviceName = "");

        /// <summary>
        /// Gets the current UI culture.
        /// </summary>
        /// <returns></returns>
        string GetCurrentUICulture();

        /// <summary>
        /// For complete language unload, call the dispose to reset the variables
        /// and perform culture change for complete language selection.
        /// </summary>
        void Dispose();
    }
}
