using System;
using System.Linq;
using System.Text;

using SOLRELIO.Localization;
using SOLRELIO.Common;
using SOLRELIO.Network;
using SOLRELIO.Client;

namespace SOLRELIO.Data
{
    /// <summary>
    /// The value is a constant from the definition. For String items, the definition Value is used
    /// as a resource key to get localized text.
    /// </summary>
    public class BindableStaticDataItem : DataItem
    {
        public BindableStaticDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider) : 
            base(dataItemDefinition, device, stringProvider)
        {
            if(dataItemDefinition.DataType.Equals("String"))
            {
                // Get the text from the definition label via the resource provider...
                Value = _ResourceProvider.GetString(dataItemDefinition.Value);
            }
            else
            {
                // Get the value from the definition...
                Value = dataItemDefinition.Value;
            }
        }
    }
}
