/*
 * Shows a fixed text taken from the definition's label: the constructor resolves it through the
 * resource provider into Value and subscribes to LanguageChanged, the handler resolves it again on
 * each language change, and Dispose detaches that handler.
 */
using System.Linq;
using System.Text;

using SOLRELIO.Localization;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Client;

namespace SOLRELIO.Data
{
    public class BindableFixedUnitDataItem : DataItem
    {
        private IResourceProvider _StringProvider;

        public BindableFixedUnitDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            _StringProvider = stringProvider;

            // Get the text from the definition label via the resource provider...
            Value = stringProvider.GetString(dataItemDefinition.Label);

            // Manage language changed events...
            _StringProvider.LanguageChanged += new LanguageChangedDelegate(stringProvider_LanguageChanged);
        }

        private void stringProvider_LanguageChanged(string culture)
        {
            Value = this._ResourceProvider.GetString(Definition.Label);
        }

        /// <summary>
        /// Does nothing; Value is refreshed by the LanguageChanged handler instead.
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
        }

        /// <summary>
        /// Resolves the label anew on each call instead of returning Value.
        /// </summary>
        public override string GetFormatedText()
        {
            return this._ResourceProvider.GetString(Definition.Label);
        }

        protected override void Dispose(bool isDisposable)
        {
            if(isDisposable &&
                _StringProvider != null)
            {
                // A fresh delegate for the same target and method compares equal, so this removes
                // the handler the constructor added.
                _StringProvider.LanguageChanged -= new LanguageChangedDelegate(stringProvider_LanguageChanged);
            }

            base.Dispose(isDisposable);
        }
    }
}
