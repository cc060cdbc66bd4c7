using System;
using System.Linq;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// This class is used when the Unit values are dynamic in nature.
    /// The formatted text and value derived from input data item
    /// </summary>
    class BindableSpecialUnitDataItem : EnumDataItem
    {
        public BindableSpecialUnitDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
        }
        

        public override string GetFormatedText()
        {            
            if (this.Value == null)
            {
                return string.Empty;
            }
            
            // Special Enum will be in the data/value of 253 and 255 
            if(this.Value.ToString().Equals("253") || this.Value.ToString().Equals("255"))
            {
                String stringValue = null;
                // A name without a device definition shows as an empty string.
                VariableDefinition varDefn = _Device.GetVariableDefinition(Name);
                if(varDefn == null)
                {
                    return string.Empty;
                }

                // For these two values, the unit text comes from the device item named by the
                // definition's SpecialUnit, and the callback stores it in Text.
                ItemCollection itemsToRead = new ItemCollection();
                itemsToRead.Add(new Item(varDefn.SpecialUnit));

                _Device.ReadAsync(new OperationContext(), itemsToRead, delegate(ReadResponse readResponse)
                {
                    stringValue = readResponse.ResultCollection[varDefn.SpecialUnit].Value.ToString();

                    this.Text = stringValue;
                });
            }

            // Every non-null value, including 253 and 255, still finishes through base formatting.
            return base.GetFormatedText();
        }
    }
}
