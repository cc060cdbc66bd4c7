/*
 * Builds the selectable items of an enumeration variable at run time from its definition's
 * children. It keeps only the children whose IncludeIf is empty or matches the device feature set.
 * Each child's Value is converted according to the associated variable's DataType, falling back to
 * the raw value when conversion fails. A child naming a SpecialEnumName gets its display text from
 * an asynchronous device read and is added from that read's callback through AddSpecialEnumItem,
 * while other children use a localized Label. Both paths put PrefixLabel in front when it is set,
 * and after the pass a current value not found among the items is cleared.
 */
using System;
using System.Linq;
using System.Text;
using SOLRELIO.Common;
using SOLRELIO.Client;
using SOLRELIO.Localization;
using SOLRELIO.Configuration;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
    /// <summary>
    /// This class is used when the Enum values are dynamic in nature.
    /// The formatted text and value derived from input data item
    /// </summary>
    public class BindableSpecialEnumVariable : EnumDataItem
    {
        public BindableSpecialEnumVariable(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
        }

        /// <summary>
        /// Rebuilds the items from the enumeration definition; when a RememberableItem is named, it
        /// first starts a device read of that item whose callback writes the value just read back
        /// to the same item.
        /// </summary>
        public override void RefreshEnumItems()
        {
            // Holds the remembered device value read below so it can be written back once the
            // read completes. It stays null when no remembered item is defined.
            object special_Enum_New_Value = null;
            if (!string.IsNullOrEmpty(this.EnumerationDefinition.RememberableItem))
            {
                ItemCollection itemsToRead = new ItemCollection();
                itemsToRead.Add(new Item(this.EnumerationDefinition.RememberableItem));

                // The callback assigns the captured local and then writes that value back.
                _Device.ReadAsync(new OperationContext(), itemsToRead, delegate(ReadResponse readResponse)
                {
                    special_Enum_New_Value = readResponse.ResultCollection[this.EnumerationDefinition.RememberableItem].Value;

                    ItemValueCollection itemsToWrite = new ItemValueCollection();
                    itemsToWrite.Add(new ItemValue(this.EnumerationDefinition.RememberableItem, special_Enum_New_Value));
                    _Device.WriteAsync(new OperationContext(), itemsToWrite, delegate(WriteResponse writeResponse)
                    {
                    });
                });
            }

            if ((this.EnumerationDefinition != null) && (this.EnumerationDefinition.Children != null))
            {
                foreach (EnumItemDefinition enumItemDefinition in this.EnumerationDefinition.Children)
                {
                    // An empty IncludeIf includes the child unconditionally; otherwise the
                    // device's feature set has to match it.
                    if ((string.IsNullOrEmpty(enumItemDefinition.IncludeIf)) || (_Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf)))
                    {
                        String displayText;
                        //Validate and convert value according to its data type
                        VariableDefinition varDefinition = this.GetAssociatedDataItemDefinition();
                        object enumValue = null;
                        try
                        {
                            // Parsing uses en-US, so definition values such as 1.50 are read with
                            // a dot as decimal separator whatever the machine culture; the parsed
                            // number is turned back into text with ToString, giving for example
                            // 1.5 for Float or 42 for the integer types.
                            System.Globalization.CultureInfo US = new System.Globalization.CultureInfo("en-US");
                            switch (varDefinition.DataType)
                            {
                                case "Bool": enumValue = Convert.ToBoolean(enumItemDefinition.Value); break;
                                case "String": enumValue = Convert.ToString(enumItemDefinition.Value); break;
                                case "Byte":
                                case "Int32":
                                case "UInt16":
                                case "UInt32": enumValue = Convert.ToInt32(Convert.ToString(enumItemDefinition.Value, US), US).ToString(); break;
                                case "Float": enumValue = (Convert.ToSingle(Convert.ToString(enumItemDefinition.Value, US), US).ToString()); break;
                                // Data types not listed above produce a boxed int rather than a
                                // string.
                                default: enumValue = Convert.ToInt32(enumItemDefinition.Value); break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "Error while refresh the enumeration for UI ", ex);
                            // if there is a conversion exception, we'll use the value as-is.
                            enumValue = enumItemDefinition.Value;
                        }
                        finally
                        {
                            // Covers a conversion that succeeded but returned null, so enumValue
                            // stays null only when the definition's Value itself is null.
                            if (enumValue == null)
                            {
                                enumValue = enumItemDefinition.Value;
                            }
                        }

                        displayText = string.Empty;
                        if(!string.IsNullOrEmpty(enumItemDefinition.SpecialEnumName))
                        {
                            ItemCollection itemsToRead = new ItemCollection();
                            itemsToRead.Add(new Item(enumItemDefinition.SpecialEnumName));

                            // No item is added in this pass for this child; the read callback adds
                            // it through AddSpecialEnumItem with the device value's text as the
                            // label, and continue skips the localized-label path below.
                            _Device.ReadAsync(new OperationContext(), itemsToRead, delegate(ReadResponse readResponse)
                            {
                                object specialEnumValue = readResponse.ResultCollection[enumItemDefinition.SpecialEnumName].Value;
                                AddSpecialEnumItem(enumItemDefinition, enumValue, specialEnumValue.ToString());
                            });
                            continue;
                        }
                        else
                        {
                            //.........Get the value to be displayed on UI
                            displayText = _ResourceProvider.GetString(enumItemDefinition.Label);
                        }
                        if (!string.IsNullOrEmpty(enumItemDefinition.PrefixLabel))
                        {
                            // With PrefixLabel "Ch" and a display text of "Flow", the label
                            // becomes "Ch Flow".
                            displayText = enumItemDefinition.PrefixLabel + " " + displayText;
                        }
                        //Create new item for enum value and associate string tag in resource file
                        EnumItem enumItem = new EnumItem(enumItemDefinition.Name, enumValue, displayText, -1);

                        //Add Enum member into components enum
                        this.AddEnumItem(enumItem);
                    }
                }
            }

            // Drops a current selection that no longer matches any rebuilt item, for example when
            // the child it came from was excluded by IncludeIf.
            if (this.CurrentEnumDataValue != null && !this.Enumeration.Contains(this.CurrentEnumDataValue))
            {
                this.CurrentEnumDataValue = null;
            }

        }

        /// <summary>
        /// Adds one item whose label was read from the device, applying the same PrefixLabel rule
        /// (prefix, a space, then the text) that is used for localized labels.
        /// </summary>
        private void AddSpecialEnumItem(EnumItemDefinition enumItemDefinition, object enumValue, string displayText)
        {
            if (!string.IsNullOrEmpty(enumItemDefinition.PrefixLabel))
            {
                displayText = enumItemDefinition.PrefixLabel + " " + displayText;
            }
            this.AddEnumItem(new EnumItem(enumItemDefinition.Name, enumValue, displayText, -1));
        }
    }
}
