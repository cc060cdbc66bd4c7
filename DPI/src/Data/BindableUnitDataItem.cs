/*
 * Wraps a device variable as a data item whose formatted text is empty while it has no value and
 * otherwise comes from the base DataItem formatting.
 */
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    public class BindableUnitDataItem : DataItem
    {
        public BindableUnitDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
        }

     
        public override string GetFormatedText()
        {
            if (this.Value == null)
            {
                return string.Empty;
            }
            
            return base.GetFormatedText();
        }
    }
}
