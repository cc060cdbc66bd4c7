/*
 * Wraps a device data item whose value is chosen from an enumeration, keeping a list of EnumItem
 * entries, a cached current item, and the raw Value in step. The constructor, and each language
 * change, calls AttachEnumeration: it clears the list, rebuilds it from the EnumerationDefinition
 * through RefreshEnumItems, then resolves the current item from Value with SetCurrentEnumItem.
 * Values come in through three paths: SetValue from device reads through ForceSetDeviceValue,
 * SetUserValue from user input, and SetCurrentDataItem from direct selection. Text lookups match
 * an item by comparing ToString() forms of values, so the type each item value gets in
 * RefreshEnumItems decides which raw values it matches.
 */
namespace PRINENOR.Core
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using SOLRELIO;
    using SOLRELIO.Client;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Core;
    using SOLRELIO.Data;
    using SOLRELIO.Localization;
    using SOLRELIO.Network;
    using SOLRELIO.Util;

    /// <summary>
    /// The VA Enum data item
    /// </summary>
    public class VAEnumDataItem : DataItem
    {
        /// <summary>
        /// Enumeration definition
        /// </summary>
        public EnumerationDefinition EnumerationDefinition;

        /// <summary>
        /// The enum item _current number value
        /// </summary>
        public EnumItem _CurrentEnumDataValue = null;

        /// <summary>
        /// Gets or sets the current number value.
        /// </summary>
        /// <value>The current number value.</value>
        public EnumItem CurrentEnumDataValue
        {
            // Plain cache of the selected item; it is not kept in the Enumeration list, so
            // RefreshEnumItems nulls it when the rebuilt list no longer contains it.
            get { return _CurrentEnumDataValue; }
            set { _CurrentEnumDataValue = value; }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the enumeration.
        /// </summary>
        /// <value>The enumeration.</value>
        public Enumeration Enumeration { get; set; }

        #endregion

        #region Constructor(s)
        
        /// <summary>
        /// Initializes a new instance of the <see cref="VAEnumDataItem"/> class.
        /// </summary>
        /// <param name="dataItemDefinition">The data item definition.</param>
        /// <param name="device">Device</param>
        /// <param name="stringProvider">Resource provider</param>
        public VAEnumDataItem(
            VariableDefinition dataItemDefinition,
            IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // Created before AttachEnumeration runs, because attaching starts by clearing this
            // collection and then adds items to it.
            Enumeration = new Enumeration();
            if (string.IsNullOrEmpty(Definition.Enum) == false)
            {
                // Subscribed only when an enumeration name is configured; Dispose removes the
                // handler unconditionally, and removing a handler that was never added does
                // nothing.
                _ResourceProvider.LanguageChanged += OnLanguageChanged;
                AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration(Definition.Enum));
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Attaches the enumeration.
        /// </summary>
        /// <param name="enumerationDefinition">The enumeration definition.</param>
        public void AttachEnumeration(EnumerationDefinition enumerationDefinition)
        {
            // Clearing first also drops the cached current item, so a reattach never keeps a
            // selection that points into the old list; it is resolved again from Value afterwards.
            RemoveAllEnumItems();
            EnumerationDefinition = enumerationDefinition;

            RefreshEnumItems();
            SetCurrentEnumItem();

            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Called when [language changed].
        /// </summary>
        /// <param name="culture">The culture.</param>
        private void OnLanguageChanged(string culture)
        {
            // Re-attaching the same definition rebuilds every item, so labels are fetched again
            // from the resource provider in the new language; the culture argument is not used.
            AttachEnumeration(EnumerationDefinition);
        }

        /// <summary>
        /// Gets a string representation of the device value.
        /// </summary>
        /// <returns></returns>
        public override string GetFormatedText()
        {
            // A null Value gives empty text rather than a label.
            if (Value == null)
            {
                return String.Empty;
            }
            else
            {
                try
                {
                    foreach (EnumItem enumdata in Enumeration)
                    {
                        // Values are compared as strings, so an item stored as "3" matches a Value
                        // of the int 3, but "3.0" does not match "3".
                        if (enumdata.Value.ToString() == Value.ToString())
                            return enumdata.Text;
                    }
                }
                catch (Exception exp)
                {
                    Log.ErrorException("Exception while formatting ", exp);
                }
                // Reached when no item matches or the lookup throws; the raw value text is shown
                // instead of a label.
                return Value.ToString(); ;
            }
        }


        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public override void SetValue(object value)
        {
            Guard.ArgumentNotNull(value, "value");
            try
            {
                // An EnumItem is taken as the selection directly, and its Value becomes the user
                // value.
                if (value is EnumItem)
                {
                    CurrentEnumDataValue = value as EnumItem;
                    OldValue = _UserValue;
                    _UserValue = CurrentEnumDataValue.Value;
                }
                else
                {
                    // With no enumeration there is nothing to match against, so the call returns
                    // before any change notification is raised.
                    if (Enumeration == null)
                    {
                        return;
                    }
                    // Held so OldValue can be set to the value from before this call, whatever the
                    // loop assigned.
                    object previousUserValue = _UserValue;
                    foreach (EnumItem enumdata in Enumeration)
                    {
                        // The first item whose value string equals the input becomes the current
                        // item; with no match the previous current item stays in place.
                        if (enumdata.Value.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = enumdata;
                            OldValue = _UserValue;
                            _UserValue = CurrentEnumDataValue.Value;
                            break;
                        }
                    }
                    // After the loop, OldValue and _UserValue are set again from the saved value
                    // and the raw input, so the stored user value is the input as passed in,
                    // matched or not.
                    OldValue = previousUserValue;
                    _UserValue = value;
                }
            }
            catch (Exception)
            {

            }

            // Raised even when the assignments above throw, so bindings refresh both the value and
            // its label.
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }


        /// <summary>
        /// Sets the user value.
        /// </summary>
        /// <param name="value">The value.</param>
        public override void SetUserValue(object value)
        {
            Guard.ArgumentNotNull(value, "value");
            try
            {
                float valueInFloat = 0f;
                // A string that does not parse as a float is treated as a label and matched
                // against item Text or Name, for example "Auto"; numeric strings such as "2" fall
                // through to the value match below.
                if (value is string && float.TryParse(value as string, out valueInFloat) == false)
                {
                    foreach (EnumItem enumdata in Enumeration)
                    {
                        // If nothing matches the label, nothing is stored and only the change
                        // notifications below are raised.
                        if (enumdata.Text.ToString() == value.ToString() || enumdata.Name.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = enumdata;
                            OldValue = _UserValue;
                            base.SetUserValue(CurrentEnumDataValue.Value);
                            break;
                        }
                    }
                }
                else if (value is EnumItem)
                {
                    CurrentEnumDataValue = value as EnumItem;
                    OldValue = _UserValue;
                    base.SetUserValue(CurrentEnumDataValue.Value);
                }
                else
                {
                    // Numbers and numeric strings are matched against item values by their string
                    // form, which sets CurrentEnumDataValue when an item matches.
                    foreach (EnumItem enumdata in Enumeration)
                    {
                        if (value != null && enumdata.Value.ToString() == value.ToString())
                        {
                            CurrentEnumDataValue = enumdata;
                            OldValue = _UserValue;
                            base.SetUserValue(CurrentEnumDataValue.Value);
                            break;
                        }
                    }
                    // This runs whether or not the loop found a match, so the raw input always
                    // ends up in the base user value and a match only changes
                    // CurrentEnumDataValue.
                    OldValue = _UserValue;
                    base.SetUserValue(value);
                }
            }
            catch (Exception ex)
            {
                Log.ErrorException("Error while setting user value ", ex);
            }
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }


        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="itemValueResult">The item value result.</param>
        public override void SetDeviceValue(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            // While IsHot is true, incoming device values are dropped; ForceSetDeviceValue does
            // not make this check.
            if (IsHot)
            {
                return;
            }
            if (itemValueResult == null)
            {
                return;
            }
            try
            {
                // Exceptions from the forced update are logged here and not passed to the caller.
                ForceSetDeviceValue(itemValueResult);
            }
            catch (Exception ex)
            {
                Log.ErrorException("Exception in SetDeviceValue ", ex);
            }
        }

        /// <summary>
        /// Resolves the current item from Value by trying a string match first and then a numeric
        /// one. For example, an item value "01" and a Value of 1 differ as strings, but both
        /// convert to 1, so the item is selected. If one item throws in the conversion, for example
        /// non-numeric text, the error is logged and the loop moves on to the next item. A null
        /// Value leaves the selection unchanged.
        /// </summary>
        public void SetCurrentEnumItem()
        {
            if (Value == null)
                return;
            foreach (EnumItem enumdata in Enumeration)
            {
                try
                {
                    if (enumdata.Value.ToString() == Value.ToString())
                    {
                        // SetCurrentDataItem also writes Value from the item, so after a numeric
                        // match Value takes the item's own representation.
                        this.SetCurrentDataItem(enumdata);
                        return;
                    }
                    else if (Convert.ToInt32(enumdata.Value) == Convert.ToInt32(Value))
                    {
                        this.SetCurrentDataItem(enumdata);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Log.ErrorException("Exception Captured in SetCurrentEnumItem ", ex);
                }
            }
        }
        /// <summary>
        /// Forces the set device value.
        /// </summary>
        /// <param name="itemValueResult">The item value result.</param>
        public override void ForceSetDeviceValue(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            // A result with a null Value is ignored, so the device value, user value and selection
            // stay as they were.
            if (itemValueResult.Value != null)
            {
                try
                {
                    // SetValue goes first, so the user value and the matched item are in place
                    // before the device value is stored.
                    this.SetValue(itemValueResult.Value);
                }
                catch (Exception ex)
                {
                    Value = null;
                    Log.ErrorException("Exception Captured in ", ex);
                }
                // SetCurrentEnumItem comes after the device value is stored, so the selection is
                // resolved against the Value as it stands after both updates.
                this.SetDeviceValueInternal(itemValueResult.Value);
                this.SetCurrentEnumItem();
                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Gets the associated data item definition.
        /// </summary>
        /// <returns></returns>
        protected VariableDefinition GetAssociatedDataItemDefinition()
        {
            // Returns this item's own definition unless it has a StandardUnit property element; in
            // that case, the definition of the data item tag named by that property is returned.
            // RefreshEnumItems uses its DataType to decide how each item value is converted.
            VariableDefinition enumDataItemDefinition = Definition;

            if (enumDataItemDefinition != null && enumDataItemDefinition.ContainsElement("StandardUnit"))
            {
                PropertyDefinition _Definition = enumDataItemDefinition.GetElement("StandardUnit") as PropertyDefinition;
                if (_Definition != null)
                {
                    enumDataItemDefinition = _Device.FDADeviceConfiguration.GetDataItemTag(_Definition.Value);
                }
            }
            return enumDataItemDefinition;
        }
        /// <summary>
        /// Gets the writable value.
        /// </summary>
        /// <returns></returns>
        public override ItemValue GetWritableValue()
        {
            // The write request is addressed by this item's Name and carries the current Value
            // unchanged, not the user value.
            ItemValue itemValue = new ItemValue(new ItemIdentifier(this.Name));
            itemValue.Value = Value;
            return itemValue;
        }

        /// <summary>
        /// Gets the item to read.
        /// </summary>
        /// <returns></returns>
        public override Item GetItemToRead()
        {
            // Only the Name identifies what to read; the device result later comes back through
            // SetDeviceValue.
            Item readItem = new Item(new ItemIdentifier(this.Name));
            return readItem;
        }
        /// <summary>
        /// Refreshes the enum items.
        /// </summary>
        public virtual void RefreshEnumItems()
        {
            // With no definition attached, no items are added, but the cached selection check and
            // the sorting below still run.
            if (EnumerationDefinition != null)
            {
                foreach (EnumItemDefinition definition in EnumerationDefinition.Children)
                {
                    object valueToDisplay = null;
                    // An item is included when it has no IncludeIf condition or when the device
                    // feature set matches that condition.
                    if (string.IsNullOrEmpty(definition.IncludeIf) == true || _Device.IsFeatureSetMatch(definition.IncludeIf) == true)
                    {
                        //IncludeIf condition satisfied
                        //Add enum item
                        //get the associated dataitem defifnition and convert the value to its actual data type
                        VariableDefinition variable = GetAssociatedDataItemDefinition();
                        try
                        {
                            // en-US is used for parsing, so a decimal point is read as a decimal
                            // separator whatever the current culture is.
                            CultureInfo culture = new CultureInfo("en-US");
                            // Whole-number types are stored as strings, for example "7" stays "7",
                            // and "Bool" turns "1" into true and "0" into false. Float values
                            // become strings, and any unlisted type becomes an Int32. These forms
                            // are what the string comparisons in the lookup methods match against.
                            switch (variable.DataType)
                            {
                                case "Bool":
                                    valueToDisplay = Convert.ToBoolean(Convert.ToInt16(definition.Value));
                                    break;
                                case "Byte":
                                case "Int":
                                case "Int32":
                                case "UInt16":
                                case "UInt32":
                                    Int32 intVal = Convert.ToInt32(Convert.ToString(definition.Value, culture), culture); 
                                    valueToDisplay = intVal.ToString();
                                    break;
                                case "Float":
                                    valueToDisplay = Convert.ToSingle(Convert.ToString(definition.Value, culture), culture).ToString();
                                    break;
                                case "String":
                                    valueToDisplay = Convert.ToString(definition.Value);
                                    break;
                                default:
                                    valueToDisplay = Convert.ToInt32(definition.Value);
                                    break;
                            }
                        }
                        catch (Exception exception)
                        {
                            Log.ErrorException("Error while refresh the enumeration for UI ", exception);
                            // If the conversion fails, the raw definition value is kept, so the
                            // item still appears with its value as configured.
                            valueToDisplay = definition.Value;
                        }
                        finally
                        {
                            // Also covers a conversion that returned null, so valueToDisplay is
                            // never left null when the item is added.
                            if (valueToDisplay == null)
                            {
                                valueToDisplay = definition.Value;
                            }
                        }
                        // The label is built as prefix text, delimiter, then label text; for
                        // example, prefix "Mode", delimiter ": " and label "Auto" give "Mode:
                        // Auto".
                        string labelString = string.Empty;
                        if (string.IsNullOrEmpty(definition.PrefixLabel) == false)
                        {
                            labelString += _ResourceProvider.GetString(definition.PrefixLabel);
                            labelString += definition.Delimiter;
                        }
                        labelString += _ResourceProvider.GetString(definition.Label);

                        var enumItem = new EnumItem(definition.Name, valueToDisplay, labelString, definition.Position);
                        enumItem.EnumItemDefinition = definition;
                        // AddEnumItem also subscribes to the item's PropertyChanged, so changes to
                        // its Visible state are raised as an Enumeration change.
                        AddEnumItem(enumItem);
                    }
                }
            }

            #region Check for CurrentNumberValue
            //The CurrentNumberValue is not part of enumitem. It is like we cache the CurrentNumberValue
            //So it can be null
            if (CurrentEnumDataValue != null)
            {
                // The cached item is dropped when it is not in the rebuilt list, so a selection
                // from a previous list does not survive a rebuild.
                if (!Enumeration.Contains(CurrentEnumDataValue))
                {
                    CurrentEnumDataValue = null;
                }
            }
            #endregion
            
            if (Definition.IsSort)
            {
                // OrderBy reads every item before it yields the first one, so each item can be
                // removed and re-added at the end in text order, which leaves the collection
                // sorted by Text.
                foreach (var variable in Enumeration.OrderBy(variable => variable.Text))
                {
                    Enumeration.Remove(variable);
                    Enumeration.Add(variable);
                }
            }
        }

        /// <summary>
        /// Adds the enum item.
        /// </summary>
        /// <param name="Item">The name.</param>
        public void AddEnumItem(string Item)
        {
            // The string overload of GetEnumItem looks the item up by name; the guard throws when
            // no item has that name.
            EnumItem numDataValue = GetEnumItem(Item);
            Guard.ArgumentNotNull(numDataValue, "dataValue");
            Enumeration.Add(numDataValue);
            numDataValue.PropertyChanged += OnDataValuePropertyChanged;
        }

        /// <summary>
        /// Adds the enum item.
        /// </summary>
        /// <param name="dataValue">The enum item.</param>
        public void AddEnumItem(EnumItem dataValue)
        {
            Guard.ArgumentNotNull(dataValue, "dataValue");
            Enumeration.Add(dataValue);
            dataValue.PropertyChanged += OnDataValuePropertyChanged;
        }

        /// <summary>
        /// Called when [data value property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void OnDataValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Visible changes are forwarded, and they are raised as a change of the whole
            // enumeration so bound lists re-filter.
            if (e.PropertyName == "Visible")
            {
                OnPropertyChanged("Enumeration");
            }
        }

        /// <summary>
        /// Adds the enum item.
        /// </summary>
        /// <param name="value">The value.</param>
        public void AddEnumItem(object value)
        {
            // The lookup goes through the private object overload, which passes the value on to
            // the collection's own GetEnumItem.
            EnumItem numDataValue = GetEnumItem(value);
            Guard.ArgumentNotNull(numDataValue, "dataValue");
            Enumeration.Add(numDataValue);
            numDataValue.PropertyChanged += OnDataValuePropertyChanged;
        }

        /// <summary>
        /// Gets the current enum item.
        /// </summary>
        /// <returns>The current enum item; null if none is selected.</returns>
        public EnumItem GetCurrentDataItem()
        {
            return CurrentEnumDataValue;
        }

        /// <summary>
        /// Sets the cached item first, then writes its value into Value, so both stay in step; a
        /// null item is rejected by the guard.
        /// </summary>
        public void SetCurrentDataItem(EnumItem selectedDataItem)
        {
            Guard.ArgumentNotNull(selectedDataItem, "selectedDataItem");
            CurrentEnumDataValue = selectedDataItem;
            Value = selectedDataItem.Value;
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Selects by position in the current list order, which RefreshEnumItems may have sorted by
        /// text.
        /// </summary>
        public void SetCurrentDataItem(int index)
        {
            EnumItem selectedDataItem = GetEnumItem(index);
            this.SetCurrentDataItem(selectedDataItem);
        }

        /// <summary>
        /// Selects by item name; the guard in the item overload rejects a name with no matching
        /// item.
        /// </summary>
        public void SetCurrentDataItem(string name)
        {
            EnumItem selectedDataItem = GetEnumItem(name);
            this.SetCurrentDataItem(selectedDataItem);
        }

        public void SetEnumCurrentDataItem(string value)
        {
            // The value is looked up in the definition, not in the built list, and the item is
            // then selected by that definition's Name.
            EnumItemDefinition itemDefinition = EnumerationDefinition.GetItemMatchingValue(value);
            this.SetCurrentDataItem(itemDefinition.Name);
        }

        /// <summary>
        /// Checks if the enum item is selected or not.
        /// </summary>
        /// <param name="enumItem">Name of the enum item</param>
        /// <returns>True if the provided enum item is selected; otherwise false</returns>
        public bool IsSelectedEnumItem(string enumItem)
        {
            Guard.StringNotNullOrEmpty(enumItem, "enumItem");
            bool returnValue = false;

            if (CurrentEnumDataValue != null)
            {
                // Names are compared exactly, including case; the result is false when nothing is
                // selected.
                if (enumItem == CurrentEnumDataValue.Name)
                {

                    returnValue = true;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Gets the enum item.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public EnumItem GetEnumItem(int index)
        {
            // Positional lookup; the index follows the current order of the collection.
            return Enumeration[index];
        }

        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="index">The index.</param>
        public void RemoveEnumItem(int index)
        {
            EnumItem numData = Enumeration[index];
            RemoveEnumItem(numData);
        }

        /// <summary>
        /// Removes the enum items.
        /// </summary>
        public void RemoveAllEnumItems()
        {
            // Also clears the selection, so no cached item points into the emptied list.
            Enumeration.Clear();
            CurrentEnumDataValue = null;
        }

        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="enumItem">The enum item.</param>
        public void RemoveEnumItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");
            // Only this overload raises the Enumeration change; the other remove overloads call
            // it.
            Enumeration.Remove(enumItem);

            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="name">The name.</param>
        public void RemoveEnumItem(string name)
        {
            EnumItem enumData = GetEnumItem(name);
            // Removal by name happens only when the found item has a non-null value.
            if (enumData.Value != null)
            {
                RemoveEnumItem(enumData);
            }
        }

        /// <summary>
        /// Removes the enum item.
        /// </summary>
        /// <param name="value">The value.</param>
        public void RemoveEnumItem(object value)
        {
            EnumItem enumData = GetEnumItem(value);
            // A value with no matching item is ignored.
            if (enumData != null)
            {
                RemoveEnumItem(enumData);
            }
        }

        /// <summary>
        /// Gets the enum item.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private EnumItem GetEnumItem(object value)
        {
            return Enumeration.GetEnumItem(value);
        }

        /// <summary>
        /// Shows the item.
        /// </summary>
        /// <param name="index">The index of the EnumItem.</param>
        public void ShowItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            ShowItem(enumItem);
        }

        /// <summary>
        /// Shows the item.
        /// </summary>
        /// <param name="name">Name of the EnumItem.</param>
        public void ShowItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            ShowItem(enumItem);
        }

        /// <summary>
        /// Shows the item.
        /// </summary>
        /// <param name="enumItem">The EnumItem instance</param>
        public void ShowItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");
            // Changing Visible raises the Enumeration change through OnDataValuePropertyChanged if
            // the item raises PropertyChanged for it.
            enumItem.Visible = true;
        }

        /// <summary>
        /// Hides the item.
        /// </summary>
        /// <param name="index">The index of the EnumItem.</param>
        public void HideItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            HideItem(enumItem);
        }

        /// <summary>
        /// Hides the item.
        /// </summary>
        /// <param name="name">Name of the EnumItem.</param>
        public void HideItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            HideItem(enumItem);
        }

        /// <summary>
        /// Hides the item.
        /// </summary>
        /// <param name="enumItem">The EnumItem instance.</param>
        public void HideItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");
            // Hidden items stay in the collection and keep their positions; they are left out only
            // by ToArray.
            enumItem.Visible = false;
        }


        /// <summary>
        /// Gets the enum item.
        /// </summary>
        /// <param name="name">The EnumItem with the specified name.</param>
        /// <returns>The EnumItem instance</returns>
        public EnumItem GetEnumItem(string name)
        {
            return Enumeration.GetEnumItem(name);
        }


     
        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        public void Refresh()
        {
            // Only raises the change notification; the items are not rebuilt.
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Converts the visible items to an array of EnumItem
        /// </summary>
        /// <returns>Array of EnumItem</returns>
        public EnumItem[] ToArray()
        {
            List<EnumItem> visibleItems = new List<EnumItem>();
            // Keeps collection order and includes only items whose Visible flag is set.
            foreach (EnumItem item in Enumeration)
            {
                if (item.Visible)
                {
                    visibleItems.Add(item);
                }
            }
            return visibleItems.ToArray();
        }

        /// <summary>
        /// Called when [culture changed].
        /// </summary>
        /// <param name="culture">The culture.</param>
        public override void OnCultureChanged(string culture)
        {
            Guard.StringNotNullOrEmpty(culture, "culture");
            foreach (EnumItem item in Enumeration)
            {
                // Items without a definition keep their current text.
                if (item.EnumItemDefinition != null)
                {
                    // Only the Label resource is looked up again here, so the PrefixLabel and
                    // Delimiter parts added by RefreshEnumItems are not part of the new text.
                    item.Text = _ResourceProvider.GetString(item.EnumItemDefinition.Label);
                    
                    // The data item's Text is updated together with the selected item's label, so
                    // the displayed selection follows the new culture.
                    if (item == CurrentEnumDataValue)
                    {
                        this.Text = _ResourceProvider.GetString(item.EnumItemDefinition.Label); 
                    }
                        
                }
            }
            OnPropertyChanged("Enumeration");
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Gets a string representation of the device value.
        /// </summary>
        /// <returns></returns>
        public override string GetDeviceEnumText()
        {
            // Same string matching as GetFormatedText but on DeviceValue; when nothing matches it
            // returns empty instead of the raw value.
            if (DeviceValue == null)
            {
                return String.Empty;
            }
            else
            {
                try
                {
                    foreach (EnumItem enumdata in Enumeration)
                    {
                        if (enumdata.Value.ToString() == DeviceValue.ToString())
                            return enumdata.Text;
                    }
                }
                catch (Exception exp)
                {
                    Log.ErrorException("Exception while formatting DeviceValue ", exp);
                }
                return string.Empty;
            }
        }


        /// <summary>
        /// Gets a string representation of all the device values.
        /// </summary>
        /// <returns></returns>
        public override string GetDeviceEnumsText()
        {
            if (DeviceValue == null)
            {
                return String.Empty;
            }
            else
            {
                try
                {
                    StringBuilder sb = new StringBuilder();

                    // The device value is read as a 32-bit flag set, and each item's Position is
                    // used as a bit index. For example, a DeviceValue of 5 sets bits 0 and 2, so
                    // items at positions 0 and 2 are listed as "A,B". A Position outside 0 to 31,
                    // or a value that does not convert to Int32, throws, which is logged and gives
                    // an empty string.
                    System.Collections.BitArray ba = new System.Collections.BitArray(new Int32[] { Convert.ToInt32(DeviceValue) });

                    foreach (EnumItem enumItem in Enumeration)
                    {
                        if (ba[enumItem.Position])
                        {
                            sb.Append(enumItem.Text);
                            sb.Append(',');
                        }
                    }
                    // Removes the comma left after the last label.
                    return sb.ToString().TrimEnd(',');
                }
                catch (Exception exp)
                {
                    Log.ErrorException("Exception while formatting DeviceValue ", exp);
                }
                return string.Empty;
            }
        }

        #endregion

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Stops language events from reaching this object after disposal.
                if (_ResourceProvider != null)
                {
                    _ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                if (Enumeration != null)
                {

                    // Each item is unhooked before it is disposed, so a late Visible change cannot
                    // raise events on this disposed data item.
                    IEnumerator<EnumItem> enumItemsEnumerationItems = Enumeration.GetEnumerator();
                    while (enumItemsEnumerationItems.MoveNext())
                    {
                        EnumItem item = enumItemsEnumerationItems.Current;
                        if (item != null)
                        {
                            item.PropertyChanged -= OnDataValuePropertyChanged;
                            item.Dispose();
                            item = null;
                        }
                    }

                    Enumeration.Dispose();
                    Enumeration = null;
                }
                // The cached selection is disposed and released separately, after the collection.
                if (_CurrentEnumDataValue != null)
                {
                    _CurrentEnumDataValue.Dispose();
                    _CurrentEnumDataValue = null;
                }
                EnumerationDefinition = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
