namespace SOLRELIO.Localization
{
     /// <summary>
     /// <para>
     ///Defines the contract to Localize the strings.
     /// </para>
     /// </summary>
    public interface ILocalizable
    {
        /// <summary>
        /// Called when [culture changed].
        /// </summary>
        /// <param name="culture">The culture.</param>
        void OnCultureChanged(string culture);
    }
}
