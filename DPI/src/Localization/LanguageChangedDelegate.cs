namespace SOLRELIO.Localization
{
    /// <summary>
    /// Delegate for the language changed event.
    /// </summary>
    /// <param name="culture">The new culture.</param>
    public delegate void LanguageChangedDelegate(string culture);
}
