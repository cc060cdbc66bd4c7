using System.Linq;
using System.Text;

using SOLRELIO.Localization;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Client;

namespace SOLRELIO.Data
{
    /// <summary>
    /// Value is relabeled only through OnCultureChanged.
    /// </summary>
    public class BindableScreenLabelDataItem : DataItem
    {
        public BindableScreenLabelDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // Get the text from the definition label via the resource provider...
            this.Value = stringProvider.GetString(dataItemDefinition.Label);
        }

        public override void OnCultureChanged(string culture)
        {
            // Get the text from the definition label via the resource provider...
            this.Value = _ResourceProvider.GetString(Definition.Label);
        }
    }
}
