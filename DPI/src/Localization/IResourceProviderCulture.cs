namespace SOLRELIO.Localization
{
    /// <summary>
    /// Interface defining set culture.
    /// </summary>
    public interface IResourceProviderCulture
    {
        /// <summary>
        /// Sets the current culture.
        /// </summary>
        /// <param name="culture">The culture to set.</param>
        void SetCurrentUICulture(string culture);
    }
}
