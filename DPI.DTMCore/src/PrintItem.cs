namespace SOLRELIO.DTM
{
    using System;
    using System.Linq;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Data;
    using SOLRELIO.DTMDevice;

    /// <summary>
    /// This abstract class contains basic implementation for a print item object. The derived
    /// classes from this class inherit this.
    /// </summary>
    public abstract class PrintItem : IPrintItem
    {
        #region Fields (9)

        /// <summary>
        /// Chosen in the constructor from the DTM state, and left null when the DTM is null.
        /// SetUnit and GetUnitCode need it to be set.
        /// </summary>
        protected IDeviceBase _Device;
        protected DeviceDTMBase _Dtm;
        protected VariableDefinition _VariableDefinition;
        protected VariableDefinition _PVUnitVarValueDefinition;

        /// <summary>
        /// -1 means "not yet computed" for the lazy UnitCode getter. The field's default is 0, so a
        /// derived class has to set -1 for the lookup to run.
        /// </summary>
        protected int _UnitCode;

        protected string _Name = string.Empty;
        protected string _Label = string.Empty;
        protected string _Description = string.Empty;
        protected string _Value = string.Empty;
        protected string _Unit = string.Empty;
        protected string _LowerLimit = string.Empty;
        protected string _UpperLimit = string.Empty;
        /// <summary>
        /// The status starts out Bad until a read sets it.
        /// </summary>
        protected StatusCode _Status = StatusCode.Bad;
        #endregion Fields

        /// <summary>
        /// Reads the print item.
        /// </summary>
        /// <param name="callback">Callback invoked with the read result.</param>
        public abstract void Read(PrintItemReadDelegate callback);

        #region Properties (9)

        /// <summary>
        /// Gets Name.
        /// </summary>
        public string Name
        {
            get { return this._Name; }
        }

        /// <summary>
        /// Gets Label.
        /// </summary>
        public string Label
        {
            get { return this._Label; }
        }

        /// <summary>
        /// Gets Description.
        /// </summary>
        public string Description
        {
            get { return this._Description; }
        }

        /// <summary>
        /// Gets Value.
        /// </summary>
        public string Value
        {
            get { return this._Value; }
        }

        /// <summary>
        /// Gets Unit.
        /// </summary>
        public string Unit
        {
            get { return this._Unit; }
        }

        /// <summary>
        /// Gets Lower Limit.
        /// </summary>
        public string LowerLimit
        {
            get { return this._LowerLimit; }
        }

        /// <summary>
        /// Gets Upper Limit.
        /// </summary>
        public string UpperLimit
        {
            get { return this._UpperLimit; }
        }

        /// <summary>
        /// Gets Status.
        /// </summary>
        public StatusCode Status
        {
            get { return this._Status; }
        }

        /// <summary>
        /// Gets Unit Code.
        /// </summary>
        public int UnitCode
        {
            get
            {
                // The computed code is cached. A result of -1 is recomputed on every access.
                if (this._UnitCode != -1)
                {
                    return this._UnitCode;
                }
                // GetUnitCode parses _Unit, so an access before SetUnit has run sees empty text
                // and gets -1.
                this._UnitCode = this.GetUnitCode();
                return this._UnitCode;
            }
        }
        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the PrintItem class with the device instance
        /// and print item definition.
        /// </summary>
        /// <param name="name">Variable name.</param>
        /// <param name="dtm"> Device DTM instance.</param>
        public PrintItem(string name, DeviceDTMBase dtm)
        {
            this._Dtm = dtm;
            if (this._Dtm != null)
            {
                // The device is chosen once, according to the DTM state at construction. With a
                // null DTM, the fields stay empty.
                this._Device = this._Dtm.DtmState == DTMState.Online ? this._Dtm.OnlineDevice : this._Dtm.OfflineDevice;
                // A name the DTM does not know leaves the definition null. Name, Label and
                // Description then stay empty, and GetVariable still builds an item, with an empty
                // name.
                this._VariableDefinition = this._Dtm.GetVariableDefinition(name);

                if (this._VariableDefinition != null)
                {
                    this._Name = this._VariableDefinition.Name;
                    this._Label = this._Dtm.GetLocalizedString(this._VariableDefinition.Label);
                    this._Description = this._Dtm.GetLocalizedString(this._VariableDefinition.Description);
                }
            }
        }
        #endregion Constructors

        /// <summary>
        /// Use to Sets the value of a variable to the class properties.
        /// </summary>
        /// <param name="value">The value of the variable.</param>
        protected void SetValue(string value)
        {
            // A plain non-enum variable, or an enum with no matching item, gets the raw value.
            // An enum with a matching item gets its localized label.
            if (!String.IsNullOrEmpty(value) && this._VariableDefinition != null)
            {
                // This check comes after the value and definition checks, so an empty value is
                // logged as such even when the device is also null.
                if (this._Device == null)
                {
                    Log.Error("PrintItem :: SetValue : Failed to set value, _Device pointer is null");
                    // With no device to resolve enums, the raw value is stored as it is.
                    this._Value = value;
                    return;
                }
                if (this._VariableDefinition is EnumVariableDefinition)
                {
                    // Get Current enumeration definition.
                    EnumerationDefinition enumDefinition = this._Device.GetEnumeration(_VariableDefinition.Enum);
                    if (enumDefinition != null)
                    {
                        // Get Enumeration Item value for the current value of device variable.
                        EnumItemDefinition enumItemDefinition = this.GetMatchingEnumItemValue(value, enumDefinition);
                        if (enumItemDefinition != null)
                        {
                            // The stored value is the localized label of the matching item, not
                            // the raw code read from the device.
                            this._Value = this._Dtm.GetLocalizedString(enumItemDefinition.Label);
                            return;
                        }
                    }
                }
                this._Value = value;
            }
            else
            {
                // An empty value or a missing definition leaves the previous _Value as it was.
                // Only an error is logged.
                Log.Error("PrintItem :: SetValue : Failed to set value to value or variabledefintion is null");
            }
        }

        /// <summary>
        /// Use to get matching Enum Item Value.
        /// </summary>
        /// <param name="value">Enumerated value.</param>
        /// <param name="enumDefinition">Enum definition.</param>
        /// <returns>returns enum item definition.</returns>
        private EnumItemDefinition GetMatchingEnumItemValue(object value, EnumerationDefinition enumDefinition)
        {
            if (value == null)
            {
                Log.Error("PrintItem :: GetMatchingEnumItemValue : Failed to get item, value is null");
                return null;
            }
            // Matching calls IsFeatureSetMatch on the device for items that carry an IncludeIf, so
            // a device is required.
            if (this._Device == null)
            {
                Log.Error("PrintItem :: GetMatchingEnumItemValue : Failed to get item, Device pointer is null");
                return null;
            }
            // Iterate through enumeration items.
            foreach (EnumItemDefinition enumItemDefinition in enumDefinition.Children)
            {
                // Items whose IncludeIf does not match the device feature set are never matched,
                // even when the values are equal.
                if (String.IsNullOrEmpty(enumItemDefinition.IncludeIf) || this._Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
                {
                    // Values are compared as strings, so "1" does not match "01".
                    if (enumItemDefinition.Value.ToString() == value.ToString())
                    {
                        return enumItemDefinition;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Use to set the unit of a variable to the class properties.
        /// </summary>
        /// <param name="value">Variable value.</param>
        protected void SetUnit(string value)
        {
            // If device variable value has a unit.
            if (this._VariableDefinition != null && !String.IsNullOrEmpty(this._VariableDefinition.Unit))
            {
                // This branch looks the unit up on the device rather than the DTM, and needs
                // _Device to be set.
                VariableDefinition unitVariableDefinition = this._Device.GetVariableDefinition(this._VariableDefinition.Unit);
                if (unitVariableDefinition != null)
                {
                    if (unitVariableDefinition is FixedUnitVariableDefinition)
                    {
                        // A fixed unit takes its text from the label of the unit definition. The
                        // value argument is not used.
                        this._Unit = this._Device.ResourceProvider.GetString(unitVariableDefinition.Label);
                    }
                    else if (unitVariableDefinition is PVUnitVariableDefinition)
                    {
                        // Get Variable Unit Code from Current Variable Value.
                        int unitCode = 0;
                        // Unparseable text leaves the unit unchanged.
                        if (!Int32.TryParse(value, out unitCode))
                        {
                            return;
                        }
                        // The lookup uses _PVUnitVarValueDefinition, which this class never
                        // assigns. A derived class must set it before this branch runs.
                        string unitText = this._Device.FDADeviceConfiguration.GetUnitText(this._PVUnitVarValueDefinition.Name, unitCode);
                        this._Unit = this._Device.ResourceProvider.GetString(unitText);
                    }
                    else
                    {
                        // Get Variable Unit Code from Current Variable Value.
                        int unitCode = 0;
                        if (!Int32.TryParse(value, out unitCode))
                        {
                            return;
                        }

                        // Check for Special Unit.
                        if ((unitCode == 255) || (unitCode == 253))
                        {
                            if (String.IsNullOrEmpty(unitVariableDefinition.SpecialUnit))
                            {
                                this._Unit = "Special";
                                return;
                            }
                            // Here the unit keeps the numeric text, for example "253", which
                            // GetUnitCode can later parse back to 253.
                            this._Unit = value;
                            return;
                        }

                        // Use GDC to get the Unit Label.
                        string unitText = this._Device.FDADeviceConfiguration.GetUnitText(this._VariableDefinition.Name, unitCode);
                        this._Unit = this._Device.ResourceProvider.GetString(unitText);
                    }
                }
            }
        }

        /// <summary>
        /// Used to get Unit Code from _Unit.
        /// </summary>
        /// <returns>returns unitCode.</returns>
        private int GetUnitCode()
        {
            // -1 is returned for a fixed unit, for a variable with no unit and for text that does
            // not parse. In each case UnitCode computes again on its next access.
            int unitCode = -1;
            // Requires both _VariableDefinition and _Device to be set.
            if (!String.IsNullOrEmpty(this._VariableDefinition.Unit))
            {
                VariableDefinition unitVariableDefinition = this._Device.GetVariableDefinition(this._VariableDefinition.Unit);
                if (unitVariableDefinition != null)
                {
                    if (!(unitVariableDefinition is FixedUnitVariableDefinition))
                    {
                        // Converts the stored unit text, which is a localized label after SetUnit.
                        // Non-numeric text gives -1.
                        if (!Int32.TryParse(this._Unit, out unitCode))
                        {
                            // Int32.TryParse writes 0 when it fails, so -1 is restored here to
                            // keep 0 free as a real code.
                            unitCode = -1;
                        }
                    }
                }
            }
            return unitCode;
        }

        /// <summary>
        /// Used to Get the Variable Item List.
        /// </summary>
        /// <returns>returns a collection of Item object.</returns>
        protected ItemCollection GetItemsToRead()
        {
            // Items are deduplicated by name, so a unit or limit that names the variable itself is
            // read only once.
            ItemCollection items = new ItemCollection();

            // Add Device Variable Value.
            Item item = this.GetVariable();
            // GetVariable always returns an item. Items are added in a fixed order: the variable,
            // its units, then the lower and upper limit. For a repeated name the first entry is
            // kept.
            if (item != null)
            {
                if (!items.Contains(item.Name))
                {
                    items.Add(item);
                }
            }

            // Add Device Variable Units.
            ItemCollection unitItemCollection = this.GetUnitVariable();
            if (unitItemCollection != null)
            {
                foreach (Item unitItem in unitItemCollection)
                {
                    if (unitItem != null)
                    {
                        if (!items.Contains(unitItem.Name))
                        {
                            items.Add(unitItem);
                        }
                    }
                }
            }

            // Add Device Variable Lower Limit.
            Item lowerLimitItem = this.GetLowerLimitVariable();
            if (lowerLimitItem != null)
            {
                if (!items.Contains(lowerLimitItem.Name))
                {
                    items.Add(lowerLimitItem);
                }
            }

            // Add Device Variable Upper Limit.
            Item upperLimitItem = this.GetUpperLimitVariable();
            if (upperLimitItem != null)
            {
                if (!items.Contains(upperLimitItem.Name))
                {
                    items.Add(upperLimitItem);
                }
            }
            return items;
        }

        /// <summary>
        /// Used to Get the Variable Item.
        /// </summary>
        /// <returns>returns an Item object.</returns>
        private Item GetVariable()
        {
            return new Item(_Name);
        }

        /// <summary>
        /// Used to Get the Variable Unit Items.
        /// </summary>
        /// <returns>returns a collection of Item object.</returns>
        private ItemCollection GetUnitVariable()
        {
            // The collection is returned empty, never null, when there is no unit or the unit is
            // fixed.
            ItemCollection item = new ItemCollection();
            // Unit is only checked against null, so an empty unit name still goes to the DTM
            // lookup.
            if (this._VariableDefinition != null && this._VariableDefinition.Unit != null)
            {
                // The unit definition is taken from the DTM here, but from the device in SetUnit
                // and GetUnitCode.
                VariableDefinition unitVariableDefinition = this._Dtm.GetVariableDefinition(this._VariableDefinition.Unit);
                // A fixed unit adds nothing to read, since SetUnit takes its text from the
                // definition label.
                if (unitVariableDefinition != null && !(unitVariableDefinition is FixedUnitVariableDefinition))
                {
                    if (unitVariableDefinition is SpecialUnitVariableDefinition)
                    {
                        Item specialUnitItem = new Item(unitVariableDefinition.SpecialUnit);
                        item.Add(new Item(unitVariableDefinition.Name));
                        // The special-unit variable is added next to the unit code, so both can be
                        // read in one request.
                        item.Add(new Item(specialUnitItem));
                    }
                    else if (unitVariableDefinition is PVUnitVariableDefinition)
                    {
                        // Get Group definition.
                        foreach (GroupDefinition groupDef in unitVariableDefinition.Children)
                        {
                            // The foreach casts every child of a PV unit definition to
                            // GroupDefinition, so a child of any other type throws
                            // InvalidCastException. Every variable of every group is added, one
                            // item each.
                            if (groupDef != null)
                            {
                                // Get variable definition list.
                                groupDef.Children.ToList().ForEach(GI =>
                                {
                                    if (GI != null)
                                    {
                                        item.Add(new Item(GI.Name));
                                    }
                                });
                            }
                        }
                    }
                    else
                    {
                        // Any other unit definition adds only an item for its own name.
                        item.Add(new Item(unitVariableDefinition.Name));
                    }
                }
                return item;
            }
            else
            {
                Log.Error("PrintItem :: GetUnitVariable : Failed to get unit variable, VariableDefinition or VariableDefinition unit is null");
            }
            return item;
        }

        /// <summary>
        /// Used to get lower limit variable item.
        /// </summary>
        /// <returns> returns an Item object.</returns>
        private Item GetLowerLimitVariable()
        {
            // Null means there is no lower limit to read, and GetItemsToRead then skips it.
            Item item = null;
            if (this._VariableDefinition != null)
            {
                if (!String.IsNullOrEmpty(this._VariableDefinition.LowerLimit))
                {
                    // The limits name other variables, which are read, instead of holding literal
                    // values.
                    item = new Item(this._VariableDefinition.LowerLimit);
                }
                return item;
            }
            else
            {
                Log.Error("PrintItem :: GetUnitVariable : Failed to get unit variable, VariableDefinition is null");
            }
            return item;
        }

        /// <summary>
        /// Used to get Upper limit variable item.
        /// </summary>
        /// <returns>returns an Item object.</returns>
        private Item GetUpperLimitVariable()
        {
            // Null means there is no upper limit to read, and GetItemsToRead then skips it.
            Item item = null;
            if (this._VariableDefinition != null)
            {
                if (!String.IsNullOrEmpty(this._VariableDefinition.UpperLimit))
                {
                    item = new Item(this._VariableDefinition.UpperLimit);
                }
                return item;
            }
            else
            {
                Log.Error("PrintItem :: GetUnitVariable : Failed to get unit variable, VariableDefinition is null");
            }
            return item;
        }
    }
}
