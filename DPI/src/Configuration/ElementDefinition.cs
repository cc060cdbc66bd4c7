/*
 * Holds the settings for one configuration element. Each public property carries a ConfigXMLField
 * attribute naming the XML key it belongs to. Most properties only store a value in a backing
 * field or an auto-property. A few add logic: Formatter falls back to the data type, assigning
 * Height also sets IsHeightMentioned, IsProtocolMode ignores null or empty input, and
 * DefaultLineThickness is a parsed double view over a string property. Field initializers supply
 * the starting values: height -1, spans 1, gauge display and search on. These stand until a setter
 * overwrites them.
 */
using System;
using SOLRELIO.Configuration;
using System.ComponentModel;

namespace SOLRELIO.Configuration
{
    /// <summary>
    /// Element would be anything inside an Entry, 
    /// in fact Entry itself could be an element
    /// </summary>
    [Serializable]
    public class ElementDefinition : ConfigurationElement
    {
        #region Private Variables

        /// <summary>
        /// Starts as an empty string rather than null, so Description returns "" until something
        /// assigns it. The same applies to _OnValueChange, _AlternateValue and _Gaugeformat below.
        /// </summary>
        private string _Description = string.Empty;
        private string _Access;
        private string _DataType;
        private string _Source;
        private string _Type;
        private string _Formatter;
        private string _Formatstring;
        private string _Cache;
        private string _Value;
        private string _SpecialUnit;
        private bool _IsIndexed;
        private string _IndexType;
        /// <summary>
        /// -1 is the starting height. The field is protected, so a subclass can write it directly,
        /// but a direct write does not set IsHeightMentioned the way the Height setter does.
        /// </summary>
        protected int _Height = -1;
        private bool _IsColoringNeed;
        private int _RowMinIndex;
        private int _RowMaxIndex;
        private int _ColMinIndex;
        private int _ColMaxIndex;
        private string _RowIndexVariable;
        private string _ColIndexVariable;
        private string _OnValueChange = string.Empty;
        private string _IndexItemName;
        /// <summary>
        /// Both spans start at 1 rather than 0, so an element with no span values occupies one
        /// column and one row.
        /// </summary>
        private int _ColumnSpan = 1;
        private int _RowSpan = 1;
        private string _LicensedIf;
        private string _AlternateValue = string.Empty;
        /// <summary>
        /// Gauge display and search start enabled, so they are off only when a setter assigns
        /// false.
        /// </summary>
        private bool _GaugeDisplay = true;
        private string _Gaugeformat = string.Empty;
        private bool _IsAvoidNaN;
        private bool _IsSearch = true;
        private string _ValueContainterType;
        private string _BackColor;
        /// <summary>
        /// Stays null until IsProtocolMode receives a non-empty value, because its setter discards
        /// null and "".
        /// </summary>
        private string _IsProtocolMode;
        private string _EnumValue;
        private bool _IsDependentItem;
        private string _IsHotRequired;
        #endregion

        #region Public Properties

        [ConfigXMLField("description")]
        public string Description 
        {
            get { return _Description; }
            set { _Description = value; }
        }

        [ConfigXMLField("access")]
        public string Access
        {
            get { return _Access; }
            set { _Access = value; }
        }
        
        /// <summary>
        /// DataType is virtual, but the Formatter getter reads the _DataType field, not this
        /// property. An override in a subclass therefore does not change the value Formatter falls
        /// back to.
        /// </summary>
        [ConfigXMLField("dataType")]
        public virtual string DataType
        {
            get { return _DataType; }
            set { _DataType = value; }
        }

        [ConfigXMLField("source")]
        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }

        [ConfigXMLField("type")]
        public string Type 
        {
            get { return _Type; }
            set { _Type = value; }
        }
        
        [ConfigXMLField("formatter")]
        public string Formatter
        {
            get
            {
                // Formatter falls back to the data type when it is null or "". For example, with
                // _Formatter null and _DataType "D", the getter returns "D". If _DataType is also
                // null, the result is null.
                return this._Formatter != string.Empty && this._Formatter != null ? this._Formatter : this._DataType;
            }
            set { _Formatter = value; }
        }

        [ConfigXMLField("formatString")]
        public string FormatString
        {
            get { return _Formatstring; }
            set { _Formatstring = value; }
        }

        [ConfigXMLField("cache")]
        public string Cache
        {
            get { return _Cache; }
            set { _Cache = value; }
        }

        [ConfigXMLField("value")]
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        [ConfigXMLField("specialUnit")]
        public string SpecialUnit
        {
            get { return _SpecialUnit; }
            set { _SpecialUnit = value; }
        }

        [ConfigXMLField("isIndexed")]
        public bool IsIndexed
        {
            get { return _IsIndexed; }
            set { _IsIndexed = value; }
        }

        [ConfigXMLField("indexType")]
        public string IndexType
        {
            get { return _IndexType; }
            set { _IndexType = value; }
        }

        [ConfigXMLField("height")]
        public int Height
        {
            get { return _Height; }
            set
            {
                // The flag is set on every assignment, even an assignment of -1. This lets callers
                // tell an explicitly given height apart from the -1 starting value, which they
                // could not do by reading Height alone.
                IsHeightMentioned = true;
                _Height = value;
            }
        }
        
        /// <summary>
        /// Has no ConfigXMLField attribute, so it is not read from XML itself. It is false until
        /// the Height setter runs, and its public setter also lets callers reset it.
        /// </summary>
        public bool IsHeightMentioned
        {
            get;
            set;
        }
        
        [ConfigXMLField("isColoringNeed")]
        public bool IsColoringNeed
        {
            get { return _IsColoringNeed; }
            set { _IsColoringNeed = value; }
        }

        /// <summary>
        /// All four index bounds start at 0. Nothing here checks that a minimum is not larger than
        /// its maximum.
        /// </summary>
        [ConfigXMLField("rowMinIndex")]
        public int RowMinIndex
        {
            get { return _RowMinIndex; }
            set { _RowMinIndex = value; }
        }

        [ConfigXMLField("rowMaxIndex")]
        public int RowMaxIndex
        {
            get { return _RowMaxIndex; }
            set { _RowMaxIndex = value; }
        }

        [ConfigXMLField("colMinIndex")]
        public int ColMinIndex
        {
            get { return _ColMinIndex; }
            set { _ColMinIndex = value; }
        }

        [ConfigXMLField("colMaxIndex")]
        public int ColMaxIndex
        {
            get { return _ColMaxIndex; }
            set { _ColMaxIndex = value; }
        }

        [ConfigXMLField("rowIndexVariable")]
        public string RowIndexVariable
        {
            get { return _RowIndexVariable; }
            set { _RowIndexVariable = value; }
        }

        [ConfigXMLField("colIndexVariable")]
        public string ColIndexVariable
        {
            get { return _ColIndexVariable; }
            set { _ColIndexVariable = value; }
        }

        [ConfigXMLField("onValueChange")]
        public string OnValueChange
        {
            get { return _OnValueChange; }
            set { _OnValueChange = value; }
        }

        [ConfigXMLField("indexItemName")]
        public string IndexItemName
        {
            get { return _IndexItemName; }
            set { _IndexItemName = value; }
        }

        [ConfigXMLField("columnSpan")]
        public int ColumnSpan
        {
            get { return _ColumnSpan; }
            set { _ColumnSpan = value; }
        }

        [ConfigXMLField("rowSpan")]
        public int RowSpan
        {
            get { return _RowSpan; }
            set { _RowSpan = value; }
        }

        [ConfigXMLField("licensedIf")]
        public string LicensedIf
        {
            get { return _LicensedIf; }
            set { _LicensedIf = value; }
        }

        [ConfigXMLField("alternateValue")]
        public string AlternateValue
        {
            get { return _AlternateValue; }
            set { _AlternateValue = value; }
        }

        /// <summary>
        /// The XML key here is "CanGaugeDisplay", which differs from the property name GaugeDisplay
        /// and from the casing of the other keys.
        /// </summary>
        [ConfigXMLField("CanGaugeDisplay")]
        public bool GaugeDisplay
        {
            get { return _GaugeDisplay; }
            set { _GaugeDisplay = value; }
        }

        [ConfigXMLField("gaugeformat")]
        public string GaugeFormat
        {
            get { return _Gaugeformat; }
            set { _Gaugeformat = value; }
        }

        [ConfigXMLField("avoidNaN")]
        public bool IsAvoidNaN
        {
            get { return _IsAvoidNaN; }
            set { _IsAvoidNaN = value; }
        }

        [ConfigXMLField("isSearch")]
        public bool IsSearch
        {
            get { return _IsSearch; }
            set { _IsSearch = value; }
        }

        [ConfigXMLField("valueContainterType")]
        public string ValueContainterType
        {
            get { return _ValueContainterType; }
            set { _ValueContainterType = value; }
        }

        [ConfigXMLField("backColor")]
        public string BackColor
        {
            get { return _BackColor; }
            set { _BackColor = value; }
        }

        /// <summary>
        /// DefaultValue is an auto-property with no initializer, so it is null until assigned,
        /// unlike Description.
        /// </summary>
        [ConfigXMLField("defaultValue")]
        public string DefaultValue
        {
            get;
            set;
        }

        [ConfigXMLField("isProtocolMode")]
        public string IsProtocolMode
        {
            get { return _IsProtocolMode; }
            set
            {
                // A null or empty assignment is dropped silently and the previous value is kept.
                // Once a non-empty value is stored, the setter cannot clear it back to null.
                if (value != null && value != string.Empty)
                    _IsProtocolMode = value;
            }            
        }

        [ConfigXMLField("modbusEnumFor")]
        public string ModbusEnumFor
        {
            get;
            set;
        }

        [ConfigXMLField("isModbusOverHart")]
        public bool IsModbusOverHart
        {
            get;
            set;
        }

        [ConfigXMLField("isModbusOverFF")]
        public bool IsModbusOverFF
        {
            get;
            set;
        }

        [ConfigXMLField("enumValue")]
        public string EnumValue
        {
            get { return _EnumValue; }
            set { _EnumValue = value; }
        }

        [ConfigXMLField("isDependentItem")]
        public bool IsDependentItem
        {
            get { return _IsDependentItem; }
            set { _IsDependentItem = value; }
        }

        [ConfigXMLField("isHotRequired")]
        public string IsHotRequired
        {
            get { return _IsHotRequired; }
            set { _IsHotRequired = value; }
        }

        [ConfigXMLField("isProtcolModeForFF")]
        public string IsProtcolModeForFF
        {
            get;
            set;
        }

        [ConfigXMLField("lineColor")]
        public string LineColor
        {
            get;
            set;
        }

        [ConfigXMLField("overlayLineColor")]
        public string OverlayLineColor
        {
            get;
            set;
        }

        [ConfigXMLField("defaultMinimum")]
        public string DefaultMinimum
        {
            get;
            set;
        }

        /// <summary>
        /// The scale, tick and line-thickness limits are ints with a starting value of 0. The
        /// defaults they go with, DefaultMinimum, DefaultMaximum and DefaultLineThicknessString,
        /// are strings.
        /// </summary>
        [ConfigXMLField("minimumScaleMinValue")]
        public int MinimumScaleMinValue
        {
            get;
            set;
        }

        [ConfigXMLField("minimumScaleMaxValue")]
        public int MinimumScaleMaxValue
        {
            get;
            set;
        }

        [ConfigXMLField("defaultMaximum")]
        public string DefaultMaximum
        {
            get;
            set;
        }

        [ConfigXMLField("maximumScaleMinValue")]
        public int MaximumScaleMinValue
        {
            get;
            set;
        }

        [ConfigXMLField("maximumScaleMaxValue")]
        public int MaximumScaleMaxValue
        {
            get;
            set;
        }

        [ConfigXMLField("defaultAxisTickSpace")]
        public int DefaultAxisTickSpace
        {
            get;
            set;
        }

        [ConfigXMLField("axisTickMin")]
        public int AxisTickMin
        {
            get;
            set;
        }

        [ConfigXMLField("axisTickMax")]
        public int AxisTickMax
        {
            get;
            set;
        }

        [ConfigXMLField("defaultMinorTicksPerMajor")]
        public int DefaultMinorTicksPerMajor
        {
            get;
            set;
        }

        [ConfigXMLField("minorTicksPerMajorMin")]
        public int MinorTicksPerMajorMin
        {
            get;
            set;
        }

        [ConfigXMLField("minorTicksPerMajorMax")]
        public int MinorTicksPerMajorMax
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the raw text of the defaultLineThickness key. DefaultLineThickness below gives the
        /// numeric view of this text.
        /// </summary>
        [ConfigXMLField("defaultLineThickness")]
        public string DefaultLineThicknessString
        {
            get;
            set;
        }

        /// <summary>
        /// Has no ConfigXMLField attribute. It reads and writes through DefaultLineThicknessString,
        /// so both properties always reflect the same stored text.
        /// </summary>
        public Double DefaultLineThickness
        {
            get
            {
                Double val; 
                // Double.TryParse uses the current culture and returns false for null, empty or
                // non-numeric text. For example, "2.5" gives 2.5 under a culture whose decimal
                // separator is '.', while a missing value or "abc" gives 1.
                if (!Double.TryParse(DefaultLineThicknessString, out val))
                {
                    return 1;
                }
                return val;
            }
            set
            {
                // Convert.ToString formats with the current culture, so a value written here
                // parses back through the getter under that same culture.
                DefaultLineThicknessString = Convert.ToString(value);
            }
        }

        [ConfigXMLField("lineThicknessMin")]
        public int LineThicknessMin
        {
            get;
            set;
        }

        [ConfigXMLField("lineThicknessMax")]
        public int LineThicknessMax
        {
            get;
            set;
        }
        
        #endregion       
    }
}
