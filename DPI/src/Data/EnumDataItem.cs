/*
 * Presents a data item whose value is one entry of a configured enumeration. AttachEnumeration
 * clears the entry list and stores the definition. RefreshEnumItems then builds EnumItems from it,
 * filtered by the device feature set, converted to the associated data type and given localized
 * labels, after which the entry matching Value is selected. A LanguageChanged subscription reruns
 * this whole sequence. SetValue, SetUserValue and ForceSetDeviceValue map incoming raw values,
 * names or EnumItems onto an entry, keeping CurrentEnumDataValue, the user value and Value in step
 * and raising PropertyChanged for bound views.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.Threading;

using SOLRELIO.Core;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Client;

namespace SOLRELIO.Data
{
    public class EnumDataItem : DataItem
    {
        // Used only for static binding...
        public EnumItem _CurrentEnumDataValue;

        /// <summary>
        /// Plain accessor over the public field: setting it neither changes Value nor raises
        /// PropertyChanged; SetCurrentDataItem does both.
        /// </summary>
        public EnumItem CurrentEnumDataValue
        {
            get
            {
                return _CurrentEnumDataValue;
            }
            set
            {
                _CurrentEnumDataValue = value;
            }
        }

        /// <summary>
        /// Created empty by the constructor and set to null by Dispose, so members that may run
        /// late check it for null before iterating.
        /// </summary>
        public Enumeration Enumeration
        {
            get;
            set;
        }

        /// <summary>
        /// Kept after attaching so OnLanguageChanged can rebuild the entries from the same source;
        /// null until an enumeration is attached.
        /// </summary>
        public EnumerationDefinition EnumerationDefinition
        {
            get;
            set;
        }

        public EnumDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // Created before any lookup so the list exists, empty, even when the definition names
            // no enumeration.
            Enumeration = new Enumeration();

            if(!string.IsNullOrEmpty(Definition.Enum))
            {
                // Subscribed only when an enumeration is attached; Dispose removes the handler
                // with an equal delegate.
                _ResourceProvider.LanguageChanged += new LanguageChangedDelegate(OnLanguageChanged);
                // The enumeration definition is looked up in the device configuration by the name
                // held in Definition.Enum.
                AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration(Definition.Enum));
            }
        }

        /// <summary>
        /// Method for attaching an enumeration
        /// </summary>
        public void AttachEnumeration(EnumerationDefinition enumerationDefinition)
        {
            // The old items are cleared first so a rebuild, such as one triggered by a language
            // change, never leaves duplicates. Clearing also drops CurrentEnumDataValue, so it is
            // resolved again from Value afterwards.
            RemoveAllEnumItems();
            EnumerationDefinition = enumerationDefinition;
            // Needs EnumerationDefinition already set, since it reads that definition's children.
            RefreshEnumItems();
            // Runs after the list is filled, so Value can be matched against the new entries.
            SetCurrentEnumItem();
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Rebuilds every entry rather than only relabelling, so prefix labels, labels and the sort
        /// order all follow the new language.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            AttachEnumeration(EnumerationDefinition);
        }

        /// <summary>
        /// Returns the Text of the first entry whose value has the same string form as Value; for
        /// example, Value 2 and an entry value "2" both give "2". Without a match the raw Value
        /// text is returned, and a null Value gives an empty string.
        /// </summary>
        public override string GetFormatedText()
        {
            if(Value == null)
            {
                return string.Empty;
            }

            try
            {
                if(Enumeration != null)
                {
                    foreach(EnumItem item in Enumeration)
                    {
                        if(item.Value.ToString() == Value.ToString())
                        {
                            return item.Text;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception while formatting ", e);
                return Value.ToString();
            }

            return Value.ToString();
        }

        /// <summary>
        /// Matches a device-side value to an entry and stores that entry's value as the user value,
        /// recording the previous one in OldValue; Value itself is not assigned here.
        /// </summary>
        public override void SetValue(object value)
        {
            Guard.ArgumentNotNull(value, "value");
            bool matchingEnumFound = false;

            try
            {
                // An EnumItem is taken as the selection as it is, without checking that it belongs
                // to Enumeration.
                if(value is EnumItem)
                {
                    CurrentEnumDataValue = value as EnumItem;
                    OldValue = _UserValue;
                    _UserValue = CurrentEnumDataValue.Value;
                }
                else
                {
                    if(Enumeration != null)
                    {
                        // Comparison is on string form, so an int 3 matches an entry whose value
                        // is "3".
                        foreach(EnumItem item in Enumeration)
                        {
                            if(item.Value.ToString() == value.ToString())
                            {
                                CurrentEnumDataValue = item;
                                OldValue = _UserValue;
                                _UserValue = CurrentEnumDataValue.Value;
                                matchingEnumFound = true; 
                                break;
                            }
                        }
                    }

                    // Bool entries built by RefreshEnumItems hold true or false, whose strings are
                    // "True" and "False", so a raw "1" fails the first pass. Here "1" becomes
                    // "True", and any other value, such as "0" or "2", becomes "False" before
                    // matching again.
                    if(!matchingEnumFound && Definition.DataType.Equals("Bool"))
                    {
                        try
                        {
                            string valueToSet = "False";
                            if (value.ToString().Equals("1"))
                            {
                                valueToSet = "True";
                            }
                            if(Enumeration != null)
                            {
                                foreach (EnumItem item in Enumeration)
                                {
                                    if (item.Value.ToString() == valueToSet.ToString())
                                    {
                                        CurrentEnumDataValue = item;
                                        OldValue = _UserValue;
                                        _UserValue = CurrentEnumDataValue.Value;
                                        matchingEnumFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (System.Exception exception)
                        {
                            Log.ErrorException(System.Threading.Thread.CurrentThread.ManagedThreadId, System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + "." + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Name + "." + System.Reflection.MethodBase.GetCurrentMethod().Name, "SetValue exception occurred", exception);
                        }
                    }
                    if(!matchingEnumFound)
                    {
                        // If there is no entry in the enum for the given value then our User Value should be null.
                        OldValue = _UserValue;
                        _UserValue = null;
                        CurrentEnumDataValue = null;
                    }
                }
            }
            catch(Exception e)
            {
                // Errors are logged, not rethrown, and the notifications below are still raised.
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error in SetValue for: " + value.ToString(), e);
            }

            // Raised on every path, matched or not, so bound views re-read Value and Text.
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Use this method if you want to set the user value and have another user value match search
        ///  performed where the enums Text (or Name) is used (not the value)..
        /// </summary>
        public override void SetUserValue(object value)
        {
            Guard.ArgumentNotNull(value, "value");
            bool matchingEnumFound = false;

            try
            {
                // If the value is a float, don't try to match the value against enum text or name.  
                // Matching the value against text or name because this is not needed and it causes problems
                // since some enums contain a text or name value of 'NaN' which floats can be converted to.
                float trialCastForFloat = 0;
                // Strings that are not numbers are matched against entry Text or Name, and
                // EnumItems are taken directly. Everything else, numeric strings included, is
                // matched against entry values in the last branch.
                if (value is string && !float.TryParse(value as string, out trialCastForFloat))
                {
                    // An unmatched name falls out of this loop with the user value left unchanged;
                    // only the value branch below clears it.
                    foreach (EnumItem item in Enumeration)
                    {
                        // Need to compare the text against ToString of the value since there is the potential
                        //  that the value could be an integer and the text or name could be a string...
                        if (item.Text.ToString() == value.ToString() ||
                            item.Name.ToString() == value.ToString())
                        {
                            // The enum matches one of its items...
                            CurrentEnumDataValue = item;
                            OldValue = _UserValue;
                            // The entry's converted value, not the matched text, is passed to the
                            // base for storage.
                            base.SetUserValue(CurrentEnumDataValue.Value);
                            matchingEnumFound = true;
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
                    // Otherwise, use the version of SetUserValue from DataItem...
                    if(Enumeration != null)
                    {
                        foreach (EnumItem item in Enumeration)
                        {
                            // While a configuration is being loaded on a HART device, an entry
                            // with a ModbusValue is matched only by that ModbusValue and stores
                            // its definition's raw Value. Other entries use the plain comparison
                            // below.
                            if (System.Convert.ToBoolean(GlobalSetting.GetSetting("IsLoadConfiguration"))
                                && !string.IsNullOrEmpty(item.EnumItemDefinition.ModbusValue)
                                && _Device.Identity.ProtocolType == "HART")
                            {
                                // In case of M2CP, HART network throws an exception since it uses 4 instead of 8.
                                // Given this hardcode for M2CP devices just to fix this issue alone.
                                if (_Device.Identity.DeviceModel.Equals("M2CP")
                                    && Definition.Enum.Equals("VA_ControlMode_Enumeration")
                                    && item.Name.Equals("HARTNetwork")
                                    && value.Equals("4"))
                                {
                                    CurrentEnumDataValue = item;
                                    OldValue = _UserValue;
                                    base.SetUserValue(CurrentEnumDataValue.EnumItemDefinition.Value);
                                    matchingEnumFound = true;
                                    break;
                                }
                                else if (value != null && item.EnumItemDefinition.ModbusValue == value.ToString())
                                {
                                    CurrentEnumDataValue = item;
                                    OldValue = _UserValue;
                                    base.SetUserValue(CurrentEnumDataValue.EnumItemDefinition.Value);
                                    matchingEnumFound = true;
                                    break;
                                }
                            }
                            else if (value != null && item.Value.ToString() == value.ToString())
                            {
                                CurrentEnumDataValue = item;
                                OldValue = _UserValue;
                                base.SetUserValue(CurrentEnumDataValue.Value);
                                matchingEnumFound = true;
                                break;
                            }
                        }
                    }

                    if (!matchingEnumFound)
                    {
                        // If there is no entry in the enum for the given value then our User Value should be null.
                        CurrentEnumDataValue = null;
                        OldValue = _UserValue;
                        _UserValue = null;
                    }
                }
            }
            catch(Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while setting user value ", e);
            }

            // Raised on every path, including after a logged exception.
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Hot items return at once without touching any value; otherwise the work is done by
        /// ForceSetDeviceValue, and any exception from it is logged instead of thrown.
        /// </summary>
        public override void SetDeviceValue(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");

            // Hot item values are set through the appropriate "Hot Interface" within Packet.cs (HandleProtocolXData)
            if(IsHot || itemValueResult == null)
            {
                return;
            }

            try
            {
                ForceSetDeviceValue(itemValueResult);
            }
            catch(Exception e)
            {
                Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception in SetDeviceValue ", e);
            }
        }

        /// <summary>
        /// Selects the first entry whose value equals Value as a string, or failing that as an
        /// Int32. For example, a Bool entry true against Value "1" fails the string test ("True" vs
        /// "1") but passes as 1 == 1. A conversion error for one entry is logged and the search
        /// moves on; no match, or a null Value, leaves the selection as it was.
        /// </summary>
        public void SetCurrentEnumItem()
        {   
            if(Value == null)
            {
                return;
            }

            if(this.Enumeration != null)
            {
                foreach(EnumItem item in this.Enumeration)
                {
                    try
                    {
                        if(item.Value.ToString() == Value.ToString())
                        {
                            // SetCurrentDataItem also overwrites Value with the entry's own value,
                            // so Value takes the entry's type and form.
                            SetCurrentDataItem(item);
                            return;
                        }
                        else if(Convert.ToInt32(item.Value) == Convert.ToInt32(Value))
                        {
                            SetCurrentDataItem(item);
                            return;
                        }
                    }
                    catch(Exception e)
                    {
                        Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception Captured in SetCurrentEnumItem ", e);
                    }
                }
            }
        }

        public override void ForceSetDeviceValue(ItemValueResult itemValueResult)
        {
            Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
            
            // A result without a value changes nothing and raises no notification.
            if(itemValueResult.Value != null)
            {
                try
                {
                    // Updates the user value and selection from the raw device value before the
                    // base stores it as the device value.
                    SetValue(itemValueResult.Value);
                }
                catch(Exception e)
                {
                    Value = null;
                    Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Exception Captured in ", e);
                }
                SetDeviceValueInternal(itemValueResult.Value);
                // Resolved after the device value is stored, from whatever Value holds then; this
                // can replace the selection made by SetValue.
                SetCurrentEnumItem();

                OnPropertyChanged("Value");
            }
        }

        /// <summary>
        /// Returns the data item definition that is linked to this enum...
        /// </summary>
        public VariableDefinition GetAssociatedDataItemDefinition()
        {
            // Starts from this item's definition; when it has a StandardUnit element, the tag that
            // element names is returned instead. RefreshEnumItems takes the conversion data type
            // from whichever definition comes back.
            VariableDefinition dataItemDefinition = Definition;

            // See if we need to resolve a standard unit...
            if (dataItemDefinition != null && dataItemDefinition.ContainsElement("StandardUnit"))
            {
                PropertyDefinition standardUnit = dataItemDefinition.GetElement("StandardUnit") as PropertyDefinition;

                if (standardUnit != null)
                {
                    // Resolve the enum item using the information gathered from the data item definition...
                    dataItemDefinition = this._Device.FDADeviceConfiguration.GetDataItemTag(standardUnit.Value);
                }
            }

            return dataItemDefinition;
        }

        /// <summary>
        /// Sends the raw Value under this item's Name, not the selected entry's text.
        /// </summary>
        public override ItemValue GetWritableValue()
        {
            ItemValue itemValue = new ItemValue(new ItemIdentifier(this.Name));  

            itemValue.Value = this.Value;

            return itemValue;
        }

        /// <summary>
        /// Read requests identify the item only by Name.
        /// </summary>
        public override Item GetItemToRead()
        {
            Item item = null;

            item = new Item(new ItemIdentifier(this.Name));

            return item;
        }

        /// <summary>
        /// Method for refreshing the pill down enumeration for UI
        /// </summary>
        public virtual void RefreshEnumItems()
        {
            // Without a definition no entries are added, but the selection check and sorting below
            // still run.
            if(EnumerationDefinition != null)
            {
                foreach(EnumItemDefinition item in EnumerationDefinition.Children)
                {
                    // An entry is kept when it has no IncludeIf condition or the device's feature
                    // set matches it; skipped entries never reach Enumeration.
                    if(string.IsNullOrEmpty(item.IncludeIf) || _Device.IsFeatureSetMatch(item.IncludeIf))
                    {
                        VariableDefinition associatedDataItemDefinition = GetAssociatedDataItemDefinition();
                        object value = null;

                        try
                        {
                            // Definition values are parsed with a fixed en-US culture, so "1.5"
                            // reads the same whatever the UI culture is.
                            var culture = new System.Globalization.CultureInfo("en-US");

                            switch(associatedDataItemDefinition.DataType)
                            {
                                case "Bool":
                                    // The words Active and Inactive are rewritten to "1" and "0"
                                    // in the definition item itself, so later rebuilds see the
                                    // digits. The entry value is the bool true or false, and any
                                    // other nonzero number such as "2" also gives true.
                                    if (item.Value.Equals("Active"))
                                    {
                                        item.Value = "1";
                                        value = Convert.ToBoolean(Convert.ToInt16(item.Value));
                                        break;
                                    }
                                    else if (item.Value.Equals("Inactive"))
                                    {
                                        item.Value = "0";
                                        value = Convert.ToBoolean(Convert.ToInt16(item.Value));
                                        break;
                                    }
                                    else value = Convert.ToBoolean(Convert.ToInt16(item.Value));
                                    break;
                                case "Float":
                                    // Parsed as float and turned back into text with the current
                                    // culture; for example, "2.50" becomes "2.5" where that
                                    // culture uses a dot.
                                    value = Convert.ToSingle(Convert.ToString(item.Value, culture), culture).ToString();
                                    break;
                                case "String":
                                    value = Convert.ToString(item.Value);
                                    break;
                                case "Int":
                                case "Int32":
                                case "UInt16":
                                case "UInt32":
                                case "Byte":
                                    // Integer types are stored as the decimal text of the parsed
                                    // Int32, so "007" becomes "7"; values outside Int32 range
                                    // throw and fall back below.
                                    int tmpVal = Convert.ToInt32(Convert.ToString(item.Value, culture), culture);
                                    value = tmpVal.ToString();
                                    break;
                                default:
                                    // Other data types keep a boxed Int32, not text; string
                                    // comparisons elsewhere still work through ToString.
                                    value = Convert.ToInt32(item.Value);
                                    break;
                            }
                        }
                        catch(Exception e)
                        {
                            Log.ErrorException(Thread.CurrentThread.ManagedThreadId, Assembly.GetExecutingAssembly().GetName().Name + "." + MethodBase.GetCurrentMethod().DeclaringType.Name + "." + MethodBase.GetCurrentMethod().Name, "Error while refresh the enumeration for UI ", e);
                            // A failed conversion, such as non-numeric text for a Bool, falls back
                            // to the raw definition value so the entry is still added.
                            value = item.Value;
                        }
                        finally
                        {
                            // A conversion that yields null falls back the same way.
                            if(value == null)
                            {
                                value = item.Value;
                            }
                        }
                        
                        // Text is the optional prefix label, then the delimiter, then the label;
                        // for example, "Pump" + " - " + "Off" gives "Pump - Off".
                        string label = string.Empty;
                        // Check whether the prefix label is exists in string provider if exists get the string definition from that variable and add it for the display.
                        if (!string.IsNullOrEmpty(item.PrefixLabel))
                        {
                            label += _ResourceProvider.GetString(item.PrefixLabel);
                            label += item.Delimiter;
                        }
                        label += _ResourceProvider.GetString(item.Label);

                        // The definition is kept on the entry so OnCultureChanged can relabel it
                        // and SetUserValue can read its ModbusValue.
                        EnumItem enumItem = new EnumItem(item.Name, value, label, item.Position);
                        enumItem.EnumItemDefinition = item;
                        AddEnumItem(enumItem);
                    }
                }
            }

            // Remove CurrentEnumDataValue if it's no longer in the enum:
            if(CurrentEnumDataValue != null && !Enumeration.Contains(CurrentEnumDataValue))
            {
                // Drops a selection whose entry is not in the rebuilt list.
                CurrentEnumDataValue = null;
            }
            // OrderBy buffers and sorts on first iteration, so removing each item and appending it
            // in Text order leaves the list sorted: texts B, A, C become B, C, A, then C, A, B,
            // then A, B, C.
            if (Definition.IsSort)
            {
                var item = Enumeration.OrderBy(variable => variable.Text);
                if (item != null)
                {
                    foreach (EnumItem rjtem in item)
                    {
                        Enumeration.Remove(rjtem);
                        Enumeration.Add(rjtem);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the name against the entries already in Enumeration before adding.
        /// </summary>
        public void AddEnumItem(string Item)
        {
            EnumItem dataValue = GetEnumItem(Item);
            Guard.ArgumentNotNull(dataValue, "dataValue");

            Enumeration.Add(dataValue);
            dataValue.PropertyChanged += new PropertyChangedEventHandler(OnDataValuePropertyChanged);
         }

        public void AddEnumItem(EnumItem dataValue)
        {
            Guard.ArgumentNotNull(dataValue, "dataValue");

            Enumeration.Add(dataValue);
            // Subscribing lets a Visible change on the entry surface as an Enumeration change;
            // Dispose removes these handlers.
            dataValue.PropertyChanged += new PropertyChangedEventHandler(OnDataValuePropertyChanged);
        }

        /// <summary>
        /// Changes to any other property of an entry are ignored.
        /// </summary>
        private void OnDataValuePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "Visible")
            {
                OnPropertyChanged("Enumeration");
            }
        }

        public EnumItem GetCurrentDataItem()
        {
            return CurrentEnumDataValue;
        }

        /// <summary>
        /// Unlike setting CurrentEnumDataValue, this also writes the entry's value into Value and
        /// notifies.
        /// </summary>
        public void SetCurrentDataItem(EnumItem selectedDataItem)
        {
            Guard.ArgumentNotNull(selectedDataItem, "selectedDataItem");

            CurrentEnumDataValue = selectedDataItem;
            Value = selectedDataItem.Value;

            OnPropertyChanged("Value");
        }

        /// <summary>
        /// The index is into Enumeration's current order, which sorting in RefreshEnumItems
        /// changes.
        /// </summary>
        public void SetCurrentDataItem(int index)
        {
            EnumItem selectedDataItem = GetEnumItem(index);
            SetCurrentDataItem(selectedDataItem);
        }

        public void SetCurrentDataItem(string name)
        {
            EnumItem selectedDataItem = GetEnumItem(name);
            SetCurrentDataItem(selectedDataItem);
        }

        /// <summary>
        /// Finds the definition entry by value, then selects the live entry with that name, so an
        /// entry filtered out by IncludeIf cannot be selected this way.
        /// </summary>
        public void SetEnumCurrentDataItem(string value)
        {
            EnumItemDefinition enumItem = this.EnumerationDefinition.GetItemMatchingValue(value);

            SetCurrentDataItem(enumItem.Name);
        }

        /// <summary>
        /// Compares the Name, so the result does not depend on the current language.
        /// </summary>
        public bool IsSelectedEnumItem(string enumItem)
        {
            Guard.StringNotNullOrEmpty(enumItem, "enumItem");

            bool isSelected = false;

            if(this.CurrentEnumDataValue != null && enumItem == CurrentEnumDataValue.Name)
            {
                isSelected = true;
            }

            return isSelected;
        }

        public EnumItem GetEnumItem(int index)
        {
            return Enumeration[index];
        }

        public void RemoveEnumItem(int index)
        {
            EnumItem item = Enumeration[index];
            RemoveEnumItem(item);
        }

        /// <summary>
        /// Raises no notification; AttachEnumeration raises one after rebuilding.
        /// </summary>
        public void RemoveAllEnumItems()
        {
            Enumeration.Clear();
            CurrentEnumDataValue = null;
        }

        public void RemoveEnumItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");

            Enumeration.Remove(enumItem);

            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Unknown names are ignored here.
        /// </summary>
        public void RemoveEnumItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);

            if(enumItem != null)
            {
                RemoveEnumItem(enumItem);
            }
        }

        public void ShowItem(int index)
        {
            EnumItem item = GetEnumItem(index);
            ShowItem(item);
        }

        public void ShowItem(string name)
        {
            EnumItem item = GetEnumItem(name);
            ShowItem(item);
        }

        /// <summary>
        /// Only flags the entry; ToArray filters on the flag, and the entry's PropertyChanged
        /// reaches OnDataValuePropertyChanged.
        /// </summary>
        public void ShowItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");

            enumItem.Visible = true;
        }

        public void HideItem(int index)
        {
            EnumItem item = GetEnumItem(index);
            HideItem(item);
        }

        public void HideItem(string name)
        {
            EnumItem item = GetEnumItem(name);
            HideItem(item);
        }

        public void HideItem(EnumItem enumItem)
        {
            Guard.ArgumentNotNull(enumItem, "enumItem");

            enumItem.Visible = false;
        }

        public EnumItem GetEnumItem(string name)
        {
            return this.Enumeration.GetEnumItem(name);
        }

        public EnumItem GetEnumItem(object value)
        {
            return Enumeration.GetEnumItem(value);
        }

        public void Refresh()
        {
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Returns the visible entries in list order, or an empty array when Enumeration is null,
        /// as after Dispose.
        /// </summary>
        public EnumItem[] ToArray()
        {
            List<EnumItem> visibleList = new List<EnumItem>();
            if(this.Enumeration != null)
            {
                foreach(EnumItem item in this.Enumeration)
                {
                    if(item.Visible)
                    {
                        visibleList.Add(item);
                    }
                }
            }

            return visibleList.ToArray();
        }

        #region ICultureChangedCallback implementation

        /// <summary>
        /// Relabels existing entries in place from their definitions without rebuilding or
        /// reselecting; entries without a definition keep their Text.
        /// </summary>
        public override void OnCultureChanged(string culture)
        {
            Guard.StringNotNullOrEmpty(culture, "culture");
            if(Enumeration != null)
            {
                foreach(EnumItem item in Enumeration)
                {
                    if(item.EnumItemDefinition != null)
                    {
                        // Text is taken only from the label of the selected item.
                        item.Text = this._ResourceProvider.GetString(item.EnumItemDefinition.Label);   
                        if(item == CurrentEnumDataValue)
                        {
                            this.Text = this._ResourceProvider.GetString(item.EnumItemDefinition.Label);
                        }
                    }
                }
            }

            OnPropertyChanged("Enumeration");
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Function to return a text valid for the DeviceValue property.
        /// </summary>
        public override string GetDeviceEnumText()
        {
            if(DeviceValue == null)
            {
                return string.Empty;
            }

            try
            {
                foreach(EnumItem item in Enumeration)
                {
                    if(item.Value.ToString() == DeviceValue.ToString())
                    {
                        return item.Text;
                    }
                }
            }
            catch(Exception e)
            {
                Log.ErrorException("Exception while formatting DeviceValue " , e); 
            }

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Detaches the language handler, then each entry's PropertyChanged handler before
        /// disposing that entry and the list. Enumeration and EnumerationDefinition end up null,
        /// which the null checks elsewhere rely on.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if(isDisposable)
            {
                if (this._ResourceProvider != null)
                {
                    this._ResourceProvider.LanguageChanged -= new LanguageChangedDelegate(OnLanguageChanged);
                }
                
                if(Enumeration != null)
                {     
                    var enumItems = Enumeration.GetEnumerator();
                    while(enumItems.MoveNext())
                    {
                        var defItem = enumItems.Current;
                        if (defItem != null)
                        {
                            defItem.PropertyChanged -= new PropertyChangedEventHandler(OnDataValuePropertyChanged);
                            defItem.Dispose();
                            defItem = null;
                        }
                    }
                    Enumeration.Dispose();
                    Enumeration = null;
                }

                if (_CurrentEnumDataValue != null)
                {
                    _CurrentEnumDataValue.Dispose();
                    _CurrentEnumDataValue = null;
                }

                this.EnumerationDefinition = null;                
            }

            base.Dispose(isDisposable);
        }
    }
}
