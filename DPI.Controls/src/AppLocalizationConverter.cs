using SOLRELIO.Localization;

namespace SOLRELIO.Controls
{
    /// <summary>
    /// The application-wide resource provider, for code that has no container at hand (message
    /// boxes, start-up checks). The bootstrappers set it once the provider is resolved and clear it
    /// on shut-down, so it is null before start-up has set it.
    /// </summary>
    public class AppLocalizationConverter
    {
        /// <summary>
        /// Any code can replace it; readers must check for null first.
        /// </summary>
        public static IResourceProvider AppResourceProvider { get; set; }
    }
}
