using System;
using System.ComponentModel;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.Common
{
    /// <summary>
    /// This class is the general representation of PrintDefinition element in <Document>.xml.
    /// </summary>
    [Serializable]
    public class PrintDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets/Sets the id property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("id")]
        public string ID { get; set; }
    }

    /// <summary>
    /// This class is the general representation of PrintItemDefinition element in <Document>.xml.
    /// </summary>
    [Serializable]
    public class PrintItemDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// This class is the general representation of PrintGroupDefinition element in <Document>.xml.
    /// </summary>
    [Serializable]
    public class PrintGroupDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets/Sets the includeIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("includeIf")]
        public string IncludeIf { get; set; }
    }

    /// <summary>
    /// This class is the general representation of an ExportItem element in <Document>.xml.
    /// </summary>
    public class ExportItemDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets/Sets the id property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("id")]
        public string ID { get; set; }
    }
    /// <summary>
    /// This class is the general representation of an entry in <UpDownItemOrderDefinition>.xml
    /// </summary>
    [Serializable]
    public class UpDownItemOrderDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets/Sets the UploadOrder property in <UpDownItemOrderDefinition>.xml
        /// </summary>
        [ConfigXMLField("uploadOrder")]
        public int UploadOrder { get; set; }
        /// <summary>
        /// Gets/Sets the DownloadOrder property in <UpDownItemOrderDefinition>.xml
        /// </summary>
        [ConfigXMLField("downloadOrder")]
        public int DownloadOrder { get; set; }
    }

    /// <summary>
    /// This class encapsulates the General representation of <States> element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class StatesDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of <State> element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class StateDefinition : ElementDefinition
    {
        #region Members

        /// <summary>
        /// Both flags start false. IsEnableMentioned and IsVisibleMentioned tell an explicit false
        /// from an absent attribute.
        /// </summary>
        private bool _Enabled;
        private bool _Visible;

        /// <summary>
        /// These start as empty strings rather than null, so readers get "" when no condition is
        /// configured.
        /// </summary>
        private string _enableIf=string.Empty;
        private string _visibleIf=string.Empty;
        #endregion

        #region Constructor / Destructor
        /// <summary>
        /// Creates an instance of <strong>StateDefinition</strong>.
        /// </summary>
        public StateDefinition()
        {
            // These flags start false and become true only through the Enabled and Visible
            // setters. The constructor does not call those setters.
            IsVisibleMentioned = false;
            IsEnableMentioned = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets/Sets the Enabled property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enabled")]
        public bool Enabled
        {
            get
            {
                // Returns false when enabled was never given. Check IsEnableMentioned to tell that
                // case from an explicit enabled="false".
                return _Enabled;
            }
            set
            {
                // Any assignment marks the attribute as mentioned, even an assignment of false.
                // This lets callers tell an explicit enabled="false" from the unset default.
                IsEnableMentioned = true;
                _Enabled = value;
            }
        }

        /// <summary>
        /// Becomes true through the Enabled setter. Nothing in this class sets it back to false
        /// after construction, but the public setter lets other code reset it.
        /// </summary>
        public bool IsEnableMentioned
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Visible property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("visible")]
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                // Any assignment, including false, marks visible as explicitly given. Without
                // this, an unset value and an explicit false would look the same.
                _Visible = value;
                IsVisibleMentioned = true;
            }
        }

        public bool IsVisibleMentioned
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the ControlType property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("controlType")]
        public string ControlType
        {
            // ControlType has no default and is null when not configured.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the EnableIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enableIf")]
        public string EnableIf
        {
            get
            {
                return _enableIf;
            }
            set
            {
                // The empty-string default holds only until the first assignment, and assigning
                // null stores null.
                _enableIf = value;
            }
        }

        /// <summary>
        /// Gets/Sets the VisibleIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("visibleIf")]
        public string VisibleIf
        {
            get
            {
                return _visibleIf;
            }
            set
            {
                // Same rule as EnableIf: null can be stored over the empty default.
                _visibleIf = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class encapsulates the General representation of entry in
    /// <StateGroup> element in <Document>.xml.
    /// </summary>
    [Serializable]
    public class ControlStateDefinition : StateDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of entry in
    /// <StateGroup> element in <Document>.xml.
    /// </summary>
    [Serializable]
    public class ItemStateDefinition : StateDefinition
    {
    }

    /// <summary>
    /// Represents the definition corresponding to StatusAlertWidget
    /// </summary>
    [Serializable]
    public class StatusAlertWidgetDefinition : WidgetDefinition
    {
     
    }

    /// <summary>
    /// Represents the definition corresponding to StatusAlert
    /// </summary>
    [Serializable]
    public class StatusAlertDefinition : ElementDefinition
    {
        #region Properties
        /// <summary>
        /// Gets the Resolutions of the message
        /// </summary>
        [ConfigXMLField("resolution")]
        public string Resolution
        {
            get
            {
                return _Resolution;
            }
            set
            {
                // Resolution starts as the empty string, and assigning null stores null.
                _Resolution = value;
            }
        }
        private string _Resolution = string.Empty;
        #endregion
    }

    /// <summary>
    /// Represents the definition corresponding to StatusAlertGroup
    /// </summary>
    [Serializable]
    public class StatusAlertGroupDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// Represents the definition corresponding to StatusAlertGroups
    /// </summary>
    [Serializable]
    public class StatusAlertGroupsDefinition : ElementDefinition
    {
     
    }

    #region MENU DEFINITION
    /// <summary>
    /// Represents the definition corresponding to <MenuGroup>
    /// </summary>
    [Serializable]
    public class MenuGroupDefinition : ElementDefinition
    {
        #region Properties
        /// <summary>
        /// Gets/Sets the SmallIconPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("smallIconPath")]
        public string SmallIconPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DisabledIconPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("disabledIconPath")]
        public string DisabledIconPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the MouseoverIconPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("mouseoverIconPath")]
        public string MouseoverIconPath
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Action property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("action")]
        public string Action
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the IsDeviceMenu property in <Document.xml>
        /// </summary>
        [ConfigXMLField("isDeviceMenu")]
        public bool IsDeviceMenu
        {
            get
            {
                return _IsDeviceMenu;
            }
            set
            {
                // The field starts true, so assigning false is the only way for a group to stop
                // counting as a device menu.
                _IsDeviceMenu = value;
            }
        }
        /// <summary>
        /// Gets/Sets the ActionType property in <Document.xml>
        /// </summary>
        [ConfigXMLField("actionType")]
        public string ActionType
        {
            get
            {
                return _ActionType;
            }
            set
            {
                // Null can be stored over the empty-string default.
                _ActionType = value;
            }
        }
        #endregion
        #region Members
        /// <summary>
        /// Menu groups count as device menus unless isDeviceMenu is set otherwise.
        /// </summary>
        private bool _IsDeviceMenu = true;
        private string _ActionType = string.Empty;
        #endregion
    }

    /// <summary>
    /// This class encapsulates the General representation of <ImageWirelessConnectionState> element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class ImageWirelessConnectionStateDefinition : ControlDefinition
    {
        #region Properties
        /// <summary>
        /// Gets/Sets the DefaultState property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState
        {
            // DefaultState has no default and starts null. The rest of this definition takes
            // ControlDefinition's defaults, including the Name "Layout".
            get;
            set;
        }
        #endregion
    }

    /// <summary>
    /// Represents the definition corresponding to <Property>
    /// </summary>
    [Serializable]
    public class PropertyDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// Represents the definition corresponding to <MenuItem>
    /// </summary>
    [Serializable]
    public class MenuItemDefinition : ElementDefinition
    {
        /// <summary>
        /// Creates an instance of <strong>MenuItemDefinition</strong>.
        /// </summary>
        public MenuItemDefinition()
        {
            // IsFirstInGroup already defaults to false, so this line only makes that default
            // explicit. The constructor does not touch IsEnableMentioned or IsVisibleMentioned, so
            // both start false.
            IsFirstInGroup = false;
        }

        #region Properties

        /// <summary>
        /// Gets/Sets the IsLauncher property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isLauncher")]
        public bool IsLauncher
        {
            get
            {
                return _isLauncher;
            }
            set
            {
                _isLauncher = value;
            }
        }

        /// <summary>
        /// Gets/Sets the SmallIconPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("smallIconPath")]
        public string SmallIconPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DisabledIconPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("disabledIconPath")]
        public string DisabledIconPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the MouseoverIconPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("mouseoverIconPath")]
        public string MouseoverIconPath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the CommandName property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("commandName")]
        public string CommandName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the ShortCutKey property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("shortCutKey")]
        public string ShortCutKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the IsFirstInGroup property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isFirstInGroup")]
        public bool IsFirstInGroup { get; set; }

        /// <summary>
        /// Gets/Sets the Launcher property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("launcher")]
        public string Launcher { get; set; }

        /// <summary>
        /// Gets/Sets the Action property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("action")]
        public string Action
        {
            get { return _Action; }
            // Assigning null replaces the empty-string default with null.
            set { _Action = value; }
        }

        /// <summary>
        /// Gets/Sets the ActionType property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("actionType")]
        public string ActionType
        {
            get { return _ActionType; }
            set { _ActionType = value; }
        }

        /// <summary>
        /// Gets/Sets the Enabled property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enabled")]
        public bool Enabled
        {
            get
            {
                // Returns true when the attribute was absent. Read IsEnableMentioned to know
                // whether enabled was configured.
                return _Enabled;
            }
            set
            {
                // Assigning Enabled records that the attribute was given. The backing field
                // defaults to true, but IsEnableMentioned stays false until a value is set.
                IsEnableMentioned = true;
                _Enabled = value;
            }
        }

        /// <summary>
        /// Set by the Enabled setter and never cleared by it. The public setter lets other code
        /// reset it.
        /// </summary>
        public bool IsEnableMentioned
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Visible property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("visible")]
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                // Visible defaults to false while Enabled defaults to true. Check
                // IsVisibleMentioned to know whether false was actually configured.
                _Visible = value;
                IsVisibleMentioned = true;
            }
        }

        /// <summary>
        /// Set by the Visible setter, so false means no visible value has been assigned.
        /// </summary>
        public bool IsVisibleMentioned
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the PrintSectionName property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("printSectionName")]
        public string PrintSectionName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the CanPrint property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("canPrint")]
        public string CanPrint
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Source property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("source")]
        public string Source
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the VisibleIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("visibleIf")]
        public string VisibleIf
        {
            get;
            // VisibleIf and EnableIf have no default here and start null. The StateDefinition
            // conditions are different, because they start empty.
            set;
        }

        /// <summary>
        /// Gets/Sets the EnableIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enableIf")]
        public string EnableIf
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the PlaceHolder property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("placeHolder")]
        public string PlaceHolder
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DocumentPath property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("documentPath")]
        public string DocumentPath
        {
            get;
            set;
        }
        #endregion

        #region Members
        private bool _Visible;
        private bool _isLauncher;
        /// <summary>
        /// Action and ActionType start as empty strings. Unlike ControlDefinition.Action, they have
        /// no fallback to Name.
        /// </summary>
        private string _Action = string.Empty;
        private string _ActionType = string.Empty;
        /// <summary>
        /// Menu items are enabled by default even when the enabled attribute is absent.
        /// </summary>
        private bool _Enabled = true;
        #endregion
    }

    /// <summary>
    /// Represents the definition corresponding to <MenuSeparator>
    /// </summary>
    [Serializable]
    public class MenuSeparatorDefinition : MenuItemDefinition
    {
    }

    /// <summary>
    /// Represents the definition corresponding to <Menu>
    /// </summary>
    [Serializable]
    public class MenuDefinition : MenuItemDefinition
    {
    }


    #endregion

    /// <summary>
    /// This class encapsulates the general representation of an entry in
    /// <SchedulerTasksDefinition>.xml.
    /// </summary>
    [Serializable]
    public class SchedulerTaskDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets; sets TaskIndex  element from 
        /// <SchedulerTasksDefinition>.xml
        /// </summary>
        [ConfigXMLField("taskIndex")]
        public int TaskIndex
        {
            // TaskIndex defaults to 0 when taskIndex is absent.
            get;
            set;
        }

        /// <summary>
        /// Gets; sets Protocols element from 
        /// <SchedulerTasksDefinition>.xml
        /// </summary>
        [ConfigXMLField("Protocols")]
        public string Protocols
        {
            // The XML attribute here is Protocols with a capital P, unlike the camel-case names
            // elsewhere. The value is kept as a single string and is not parsed in this class.
            get;
            set;
        }
    }
    [Serializable]
    public class FormatterDefinition : ElementDefinition
    {
    }

    [Serializable]
    public class RelationalVariableCollectionDefinition : ElementDefinition
    {
    }
    #region Variable Definitions
    /// <summary>
    /// Base definition for a configured variable. Its defaults come from the constructor, and the
    /// variable subclasses below build on them.
    /// </summary>
    [Serializable]
    public class VariableDefinition : ElementDefinition
    {
        /// <summary>
        /// Every variable subclass starts from these defaults. Subclass constructors run afterwards
        /// and may change some of them; for example, UnitVariableDefinition sets UpdateOnWrite to
        /// true.
        /// </summary>
        public VariableDefinition()
        {
            // Variables read from the device by default. FixedUnitVariableDefinition replaces this
            // default with "Screen".
            this.Source = "Device";
            StorageType = "Static";
            // -1 is the default, so a variable with no cache attribute is not cacheable.
            Cache = -1;
            // The limits are kept as text and start empty rather than null.
            LowerLimit = string.Empty;
            UpperLimit = string.Empty;
            // IsSort defaults to true, which matches the _IsSort field initialiser.
            IsSort = true;
            // This is set to false explicitly. UnitVariableDefinition's constructor runs after
            // this one and switches it on.
            UpdateOnWrite = false;
            // Variables are read-write unless isReadWrite is set to false.
            IsReadWrite = true;
            ParentAlarm=string.Empty;
        }

        /// <summary>
        /// Gets/Sets the UpdateOnWrite property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("updateOnWrite")]
        public bool UpdateOnWrite
        {
            get;
            set;
        }

        [ConfigXMLField("prefixLabel")]
        public string PrefixLabel
        {
            get;
            set;
        }
        /// <summary>
        /// MinValue and MaxValue default to 0 and are not checked against each other here.
        /// </summary>
        [ConfigXMLField("minValue")]
        public int MinValue
        {
            get;
            set;
        }
        [ConfigXMLField("maxValue")]
        public int MaxValue
        {
            get;
            set;
        }
        /// <summary>
        /// MaxLength defaults to 0 when it is not configured.
        /// </summary>
        [ConfigXMLField("maxLength")]
        public int MaxLength
        {
            get;
            set;
        }
        [ConfigXMLField("upperLimit")]
        public string UpperLimit
        {
            get;
            set;
        }

        [ConfigXMLField("lowerLimit")]
        public string LowerLimit
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the StorageType property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("storageType")]
        public string StorageType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Cache property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("cache")]
        public int Cache
        {
            // The constructor sets this to -1. For example, cache="10" makes IsCacheable true,
            // while cache="0" leaves it false.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Expiry property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("expiry")]
        public int Expiry
        {
            // Expiry defaults to 0 and is not linked to Cache or IsExpired in this class.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the IsExpired property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isExpired")]
        public bool IsExpired
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Unit property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("unit")]
        public string Unit
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Enum property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enum")]
        public string Enum
        {
            get;
            set;
        }

        public bool IsCacheable
        {
            // Only a strictly positive Cache makes the variable cacheable. The default of -1 and
            // an explicit 0 both mean not cacheable.
            get { return Cache > 0; }
        }

        /// <summary>
        /// Gets/Sets the IsSort property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isSort")]
        public bool IsSort
        {
            get
            {
                return _IsSort;
            }
            set
            {
                _IsSort = value;
            }
        }

        /// <summary>
        /// Gets/Sets the IsUploadable property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isUploadable")]
        public bool IsUploadable
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the IsDownloadable property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isDownloadable")]
        public bool IsDownloadable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the IsReadWrite property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isReadWrite")]
        public bool IsReadWrite
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the ToolTip property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("toolTip")]
        public string ToolTip
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the TableName property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("tableName")]
        public string TableName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the TableColumnName property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("tableColumnName")]
        public string TableColumnName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Status property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("status")]
        public string Status
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets whether the variable is shown in an enum text control.
        /// </summary>
        private bool _IsEnumTextControl;
        /// <summary>
        /// Unlike the surrounding properties, this one has no ConfigXMLField attribute.
        /// </summary>
        public bool IsEnumTextControl
        {
            get { return _IsEnumTextControl; }
            set
            {
                _IsEnumTextControl = value;
            }
        }
        /// <summary>
        /// Gets/Sets the IsDataSetAvailable property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isDataSetAvailable")]
        public bool IsDataSetAvailable
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Torque Type property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("torqueType")]
        public int TorqueType
        {
            get;
            set;
        }

        /// <summary>
        /// CurveID is the curve id for the internal Graphwidget Curve
        /// </summary>
        [ConfigXMLField("CurveID")]
        public int CurveID
        {
            // The XML attribute here is CurveID with capital letters, unlike the camel-case names
            // on the other properties.
            get;
            set;
        }

        /// <summary>
        /// String value of its parent alarm ID in <Document>.xml.
        /// </summary>
        [ConfigXMLField("dependentAlarmItem")]
        public string DependentAlarmItem
        {
            get;
            set;
        }

        /// <summary>
        /// String value of its Category ID in <Document>.xml.
        /// </summary>
        [ConfigXMLField("alarmCategory")]
        public string AlarmCategory
        {
            get;
            set;
        }
        
        /// <summary>
        /// String value to determine whether value is a revision number or not
        /// </summary>
        [ConfigXMLField("isRevisionVariable")]
        public bool IsRevisionVariable
        {
            get;
            set;
         }

        /// <summary>
        ///  String value of its children alarm ID in <Document>.xml.
        /// </summary>
        [ConfigXMLField("childAlarms")]
        public string ChildAlarms
        {
            get;
            set;
        }

        /// <summary>
        /// String value of its Modbus address in <Document>.xml.
        /// </summary>
        [ConfigXMLField("modbusParamName")]
        public string ModbusParamName
        {
            get;
            set;
        }
        /// <summary>
        /// Order which can be used for uploading,download or in IPP
        /// </summary>
        [ConfigXMLField("uploadDownloadOrder")]
        public int UploadDownloadOrder
        {
            // UploadDownloadOrder defaults to 0 when it is not configured.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the ParentAlarm property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("parentAlarm")]
        public string ParentAlarm
        {
            get;
            set ;
        }
        /// <summary>
        /// Gets/Sets whether its what to attach to tab headers
        /// </summary>
        [ConfigXMLField("isTabHeader")]
        public bool IsTabHeader
        {
            get;
            set;
        }
        
        /// <summary>
        /// The field starts true, and the constructor assigns true again through IsSort.
        /// </summary>
        private bool _IsSort = true;

    }

    /// <summary>
    /// This class derives from ElementDefinition directly, so none of the VariableDefinition
    /// defaults apply to it.
    /// </summary>
    [Serializable]
    public class VariableNameDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class EnumerationDefinition : VariableDefinition
    {
        public EnumItemDefinition GetItemMatchingValue(object value)
        {
            // A null value returns null without looking at the children. Otherwise values are
            // compared by their ToString text, so an integer 3 matches an item whose Value is "3".
            if (value == null)
            {
                return null;
            }

            // With no children the method returns null, the same result as a value that matches no
            // item.
            if (this.Children != null)
            {
                // Every child must be an EnumItemDefinition, because this foreach cast throws
                // InvalidCastException otherwise. The first matching child wins, so later
                // duplicates are never returned.
                foreach (EnumItemDefinition child in this.Children)
                {
                    // Both sides become text through ToString, which follows the current culture
                    // for numbers. A double 1.5 becomes "1,5" under a culture with a comma decimal
                    // separator, so it does not match an item whose Value is "1.5". Every item
                    // must have a non-null Value, because ToString is called on it here.
                    if (child.Value.ToString() == value.ToString())
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        public int GetItemValue(String name)
        {
            // A null or empty name returns -1. A name with no match also returns -1, so callers
            // cannot tell those cases from an item whose value is -1.
            if (string.IsNullOrEmpty(name))
            {
                return -1;
            }

            // With no children every name gives -1, the same as an unknown name.
            if (this.Children != null)
            {
                // As in GetItemMatchingValue, every child must be an EnumItemDefinition, or the
                // loop throws InvalidCastException.
                foreach (EnumItemDefinition child in this.Children)
                {
                    // Only the first item with a matching Name is converted. An item whose Value
                    // is null converts to 0 rather than -1, and a numeric value outside the Int32
                    // range throws OverflowException.
                    if (child.Name == name)
                    {
                        // The match is on exact, case-sensitive Name. Convert.ToInt32 throws
                        // FormatException if the item's Value is not numeric text.
                        return Convert.ToInt32(child.Value);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Finds an item by its Value and returns one of its properties, chosen by name at run
        /// time. For example, GetItemValue("3", "AlertMessage") returns the AlertMessage of the
        /// first item whose Value is "3".
        /// </summary>
        public Object GetItemValue(string name, string property)
        {
            // The empty string is returned when Children is null, when no item's Value equals
            // name, or when the matched item has no such property. Callers cannot tell these cases
            // from a property whose value really is the empty string.
            String result = string.Empty;
            // Retreives the PropertyValue which we passed Value as a parameter.
            if (this.Children != null)
            {
                // The same cast rule applies here: any child of another type throws
                // InvalidCastException while the loop runs.
                foreach (EnumItemDefinition child in this.Children)
                {
                    // The name argument is compared with each item's Value, not its Name, using
                    // exact case-sensitive equality. The first item whose Value matches is the one
                    // whose property is read, and later items with the same Value are never
                    // reached.
                    if (child.Value == name)
                    {
                        // The property is looked up by its exact, case-sensitive name among the
                        // item's properties. If no property has that name, the descriptor is null.
                        PropertyDescriptor descriptor = TypeDescriptor.GetProperties(child)[property];
                        // When the property exists, its current value is returned unchanged, so a
                        // property holding null returns null rather than the empty string. Only a
                        // missing property falls back to the empty string.
                        return descriptor != null ? descriptor.GetValue(child) : result;
                    }
                }
            }

            return result;
        }

        public EnumItemDefinition GetItemMatchingName(object value)
        {
            // Unlike GetItemMatchingValue, a null argument throws here instead of returning null.
            Guard.ArgumentNotNull(value, "value");
            // With no children the method returns null, as it does for a name that matches no
            // item.
            if (this.Children != null)
            {
                foreach (EnumItemDefinition child in this.Children)
                {
                    // The comparison is ordinal and case-sensitive against the argument's ToString
                    // text. The first matching child is returned.
                    if (child.Name == value.ToString())
                    {
                        return child;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets/Sets the RememberableItem property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("rememberableItem")]
        public string RememberableItem
        {
            get { return _RememberableItem; }
            // RememberableItem has no default and starts null.
            set { _RememberableItem = value; }
        }

        string _RememberableItem;
    }

    /// <summary>
    /// This class encapsulates the General representation of Static Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class StaticVariableDefinition : VariableDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of FDA Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class FDAVariableDefinition : VariableDefinition
    {
        /// <summary>
        /// Gets/Sets the AccessType property in <Document>.xml.
        /// </summary>
        public AccessType AccessType
        {
            // AccessType has no ConfigXMLField attribute. It starts at the default value of the
            // AccessType enum.
            get { return _AccessType; }
            set { _AccessType = value; }
        }

        private AccessType _AccessType;
    }

    /// <summary>
    /// This class encapsulates the General representation of Enum Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class EnumVariableDefinition : FDAVariableDefinition
    {
        
    }

    /// <summary>
    /// This class encapsulates the General representation of statusItems element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class statusItemsDefinition : ElementDefinition
    {
        /// <summary>
        /// Creates an instance of <strong>statusItemsDefinition</strong>.
        /// </summary>
        public statusItemsDefinition()
	    {
            // TypeOf is fixed in the constructor, so every instance reports "statusItems" unless
            // it is reassigned later.
            TypeOf = "statusItems";
	    }
    }

    /// <summary>
    /// This class encapsulates the General representation of statusItem element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class statusItemDefinition : ElementDefinition
    {
        /// <summary>
        /// Creates an instance of <strong>statusItemDefinition</strong>.
        /// </summary>
        public statusItemDefinition()
        {
            // TypeOf is fixed in the constructor, so every instance reports "statusItem" unless it
            // is reassigned later.
            TypeOf = "statusItem";
        }
    }


    /// <summary>
    /// This class encapsulates the General representation of Special Enum Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class SpecialEnumVariableDefinition : FDAVariableDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of Unit Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class UnitVariableDefinition : EnumVariableDefinition
    {
        public UnitVariableDefinition()
            : base()
        {
            // This runs after the base constructor, which sets UpdateOnWrite to false. Unit
            // variables therefore default to updating on write.
            UpdateOnWrite = true;
        }
    }


    /// <summary>
    /// This class encapsulates the General representation of ScreenLabel Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class ScreenLabelVariable : EnumVariableDefinition
    {
    }


    /// <summary>
    /// This class encapsulates the General representation of Special Unit Variable element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class SpecialUnitVariableDefinition : UnitVariableDefinition
    {
        public SpecialUnitVariableDefinition()
            : base()
        {
            // The base UnitVariableDefinition constructor already sets this to true. The
            // assignment keeps the same default.
            UpdateOnWrite = true;
        }
    }

    /// <summary>
    /// A variable whose Source defaults to "Screen" instead of "Device". All its other defaults
    /// come from VariableDefinition.
    /// </summary>
    [Serializable]
    public class FixedUnitVariableDefinition : VariableDefinition
    {
        public FixedUnitVariableDefinition()
            : base()
        {
            // This overrides the "Device" source set by the VariableDefinition constructor.
            Source = "Screen";
        }
    }

    /// <summary>
    /// This class takes every VariableDefinition default, including Source "Device".
    /// </summary>
    [Serializable]
    public class SpecialLabelVariableDefinition : VariableDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of Feature element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class FeatureDefinition : ElementDefinition
    {
        /// <summary>
        /// Gets/Sets the InstanceType property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("instanceType")]
        public string InstanceType
        {
            get;
            set;
        }

    }

    /// <summary>
    /// This class encapsulates the General representation of EventSubscription element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class EventSubscriptionDefinition : VariableDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of EnumItem element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class EnumItemDefinition : FDAVariableDefinition
    {
        /// <summary>
        /// Creates an instance of <strong>EnumItemDefinition</strong>.
        /// </summary>
        public EnumItemDefinition()
            : base()
        {
            // EnumItemDefinition derives from FDAVariableDefinition, so every enum item also gets
            // the VariableDefinition defaults, such as Source "Device", Cache -1 and IsReadWrite
            // true. These assignments add empty-string defaults on top.
            PrefixLabel = string.Empty;
            Delimiter = string.Empty;
            AlertMessage = string.Empty;
            ConfigSeverity = string.Empty;
        }

        /// <summary>
        /// Gets/Sets the Delimiter property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("Delimiter")]
        public string Delimiter
        {
            get;
            set;
        }

        /// <summary>
        /// ConfigSeverity applicable for severe alerts
        /// </summary>
        [ConfigXMLField("configSeverity")]
        public string ConfigSeverity
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a special enum to which this should be bound.
        /// </summary>
        [ConfigXMLField("specialEnumName")]
        public string SpecialEnumName
        {
            get
            {
                return _SpecialEnumName;
            }
            set
            {
                // SpecialEnumName has no default and starts null.
                _SpecialEnumName = value;
            }

        }
        private string _SpecialEnumName;

        [ConfigXMLField("imagePath")]
        public string ImagePath
        {
            get;
            set;
        }

        [ConfigXMLField("alertMessage")]
        public string AlertMessage
        {
            get
            {
                return _AlertMessage;
            }
            set
            {
                // The constructor stores an empty string here through this setter. Assigning null
                // afterwards stores null.
                _AlertMessage = value;
            }
        }
        private string _AlertMessage;

        [ConfigXMLField("position")]
        public int Position
        {
            // Position defaults to 0 when it is not configured.
            get;
            set;
        }

        [ConfigXMLField("modbusValue")]
        public string ModbusValue
        {
            // ModbusValue is text and starts null.
            get;
            set;
        }
    }

    /// <summary>
    /// This class encapsulates the General representation of Event element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class EventDefinition : VariableDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of WidgetMediators element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class WidgetMediatorsDefinition : VariableDefinition
    {
    }
    /// <summary>
    /// This class encapsulates the General representation of WidgetMediator element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class WidgetMediatorDefinition : VariableDefinition
    {
    }
    /// <summary>
    /// This class encapsulates the General representation of ControlContainer element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class ControlContainerDefinition : ControlDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of <GridWidget> element in <Document>.xml.
    /// </summary>
    [Serializable]
    public class GridWidgetDefinition : WidgetDefinition
    {
        /// <summary>
        /// Initializes a new instance of the GridWidgetDefinition class.
        /// </summary>
        public GridWidgetDefinition()
            : base()
        {
            // Grid widgets use a brick size of 20 unless brickSize is configured.
            BrickSize = 20;
        }

        /// <summary>
        /// Gets/Sets the BrickSize property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("brickSize")]
        public int BrickSize
        {
            get;
            set;
        }

    }


    /// <summary>
    /// This class encapsulates the General representation of GroupBox element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class GroupBoxDefinition : ControlContainerDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of Control element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class ControlDefinition : ElementDefinition
    {
        #region Fields

        /// <summary>
        /// Holds the Minimum Allowed Width of the Control
        /// </summary>
        int _Minwidth = -1;
        /// <summary>
        /// Hold the Maximum Allowed Width of the Control
        /// </summary>
        int _Maxwidth;
        /// <summary>
        /// Holds the Actual Width of the Control
        /// </summary>
        protected int _Width = -1;
        /// <summary>
        /// Holds the actual Width of the Label Associated with this Control.
        /// </summary>
        protected int _LabelWidth = -1;
        /// <summary>
        /// Holds the Flexible Margin Information here possible Values are Auto, *.
        /// </summary>
        protected string _Margin = string.Empty;
        /// <summary>
        /// Holds the Left Margin of the Control.
        /// </summary>
        protected int _Left = 5;
        /// <summary>
        /// Holds the Top Margin of the Control.
        /// </summary>
        protected int _Top = 20;
        /// <summary>
        /// Holds the Alignment of Child Controls in Horizontal Direction
        /// </summary>
        private string _Halign = string.Empty;
        /// <summary>
        /// Holds the Alignment of Child Controls in Vertical Direction
        /// </summary>
        private string _Valign = string.Empty;
        /// <summary>
        /// Gets/Sets the Enabled property in <Document>.xml.
        /// </summary>
        private bool _Enabled = true;
        /// <summary>
        /// Gets/Sets the DataItem property in <Document>.xml.
        /// </summary>
        private string _DataItem;

        /// <summary>
        /// Gets/Sets the Action property in <Document>.xml.
        /// </summary>
        private string _Action;

        /// <summary>
        /// Gets/Sets the BindableItemName property in <Document>.xml.
        /// </summary>
        private string _BindableItemName = string.Empty;

        /// <summary>
        /// MaxLength of controls.
        /// </summary>
        private int _MaxLength;
        /// <summary>
        /// Gets/Sets the Interval of repeated calling of Action
        /// </summary>
        private string _Interval = "1";

        /// <summary>
        /// Gets te _parentName
        /// </summary>
        private string _parentName;
        /// <summary>
        /// Gets/Sets The Access type of the Item, 
        /// no set means that the Item is accessible to all user levels
        /// </summary>
        private int _AccessToUserLevel;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the ControlDefinition class.
        /// </summary>
        public ControlDefinition()
            :base()
        {
            // The flags are reset before the other defaults are applied. None of the setters used
            // below touch IsWidthMentioned, so it stays false until Width or LabelWidth is set.
            IsHeightMentioned = false;
            IsWidthMentioned = false;
            // The field already starts true. This assignment goes through the setter, which only
            // stores the value.
            Enabled = true;
            // Controls are visible by default. MenuItemDefinition is the opposite, because its
            // Visible starts false.
            Visible = true;
            Prepend = 0;
            // A control occupies one span with no prepended or appended cells unless configured
            // otherwise.
            Span = 1;
            Append = 0;
            IsLast = false;
            NoTitle = false;
            // The string properties assigned here start as empty strings, so readers do not get
            // null for absent attributes. Properties not listed, such as ToolTip, ActionType,
            // Minimum and ParentName, stay null.
            DefaultUnit = string.Empty;
            // This stores an empty string, so DataItem resolves to Name until a dataItem attribute
            // supplies a value.
            DataItem = string.Empty;
            UnitItem = string.Empty;
            LabelItem = string.Empty;
            Enumeration = string.Empty;
            // EnableIf and VisibleIf start empty, which matches StateDefinition, where these
            // conditions also default to the empty string.
            EnableIf = string.Empty;
            VisibleIf = string.Empty;
            ShowUnit = false;
            DisplayEndDate = string.Empty;
            DisplayStartDate = string.Empty;
            // "None" is the textual dock default. IsDockFill is a separate flag and defaults to
            // false.
            Dock = "None";
            IsDockFill = false;
            Bold = false;
            IsCollapsed = false;
            PrefixLabel = string.Empty;
            Delimiter = string.Empty;
            Scroll = false;
            // Name is assigned last. Subclass constructors run after this one, so ViewDefinition
            // can replace "Layout" with its own name.
            Name = "Layout";
        }

        /// <summary>
        /// This override has an empty body and does not call the base Initialize.
        /// </summary>
        public override void Initialize()
        {
        }


        /// <summary>
        /// Gets the Minimum Allowed Width of the Control in the Map.
        /// </summary>
        [ConfigXMLField("minwidth")]
        public int MinWidth
        {
            get
            {
                // Returns -1 when no minwidth is configured, while MaxWidth returns 0 in the same
                // case. No ordering between the two is enforced here, so MinWidth may exceed
                // MaxWidth.
                return _Minwidth;
            }
            set
            {
                _Minwidth = value;
            }
        }

        /// <summary>
        /// Gets the Maximum Allowed Width of the Control in the Map.
        /// </summary>
        [ConfigXMLField("maxwidth")]
        public int MaxWidth
        {
            get
            {
                return _Maxwidth;
            }
            set
            {
                _Maxwidth = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Type of the Width coming from map
        /// </summary>
        [ConfigXMLField("widthType")]
        public string WidthType
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the MaxLength coming from map
        /// </summary>
        [ConfigXMLField("maxLength")]
        public int MaxLength
        {
            get
            {
                return _MaxLength;
            }
            set
            {
                _MaxLength = value;
            }
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets/Sets the TabIndent property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("tabIndent")]
        public int TabIndent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the NoTitle property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("noTitle")]
        public bool NoTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the ToolTip property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("toolTip")]
        public string ToolTip
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the TextAlignment property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("textAlignment")]
        public string TextAlignment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the VerticalAlignment property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the HorizontalAlignment property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets whether the contents are scrolled with in a particular control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("scroll")]
        public bool Scroll
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets whether the control triggers any navigation action 
        /// </summary>
        [ConfigXMLField("navigationEvent")]
        public bool NavigationEvent
        {
            get;
            set;
        }

        /// <summary>
        /// which widget name should be triggered
        /// </summary>
        [ConfigXMLField("navigationWidget")]
        public string NavigationWidget
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DataItem property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("dataItem")]
        public string DataItem
        {
            get
            {
                // This getter falls back to Name when the stored value is null or empty. The
                // constructor assigns an empty string here, so until a non-empty dataItem is set,
                // DataItem reads as the element's Name, which is "Layout" by default.
                if (!string.IsNullOrEmpty(_DataItem))
                {
                    return _DataItem;
                }
                else
                {
                    return Name;
                }
            }
            set
            {
                _DataItem = value;
            }
        }

        /// <summary>
        /// Gets/Sets the Italic property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("italic")]
        public bool Italic
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Underline property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("underline")]
        public bool Underline
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Bold property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("bold")]
        public bool Bold
        {
            get;
            set;
        }

        [ConfigXMLField("isCollapsed")]
        public bool IsCollapsed
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the ShowUnit property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("showUnit")]
        public bool ShowUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DisplayEndDate property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("displayEndDate")]
        public string DisplayEndDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DisplayStartDate property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("displayStartDate")]
        public string DisplayStartDate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the IsDateEditable property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isDateEditable")]
        public bool IsDateEditable
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Enumeration property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enumeration")]
        public string Enumeration
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the UnitItem property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("unitItem")]
        public string UnitItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the LabelItem property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("labelItem")]
        public string LabelItem
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the DefaultUnit property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("defaultUnit")]
        public string DefaultUnit
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the PrefixLabel property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("prefixLabel")]
        public string PrefixLabel
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Delimiter property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("Delimiter")]
        public string Delimiter
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the width property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("width")]
        public int Width
        {
            get
            {
                // Returns -1 when no width has been set. Test IsWidthMentioned rather than
                // comparing with -1, because an explicit width="-1" also sets the flag.
                return _Width;
            }
            set
            {
                // Setting the width flags the control as having an explicit width. Callers can
                // then tell a configured width from the -1 default.
                IsWidthMentioned = true;
                _Width = value;
            }
        }

        /// <summary>
        /// Gets the LabelWidth Control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("labelwidth")]
        public int LabelWidth
        {
            get
            {
                // Returns -1 until a label width is set. IsWidthMentioned is shared with Width, so
                // a true flag does not say which of the two was given.
                return _LabelWidth;
            }
            set
            {
                // A label width also counts as a mentioned width. IsWidthMentioned is therefore
                // true if either width or labelwidth was assigned.
                IsWidthMentioned = true;
                _LabelWidth = value;
            }
        }
        /// <summary>
        /// Gets/Sets the Margin Control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("margin")]
        public string Margin
        {
            get
            {
                return _Margin;
            }
            set
            {
                _Margin = value;
            }
        }
        /// <summary>
        /// Gets/Sets the Left margin of the Control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("left")]
        public int Left
        {
            get
            {
                return _Left;
            }
            // Left has no lower bound, unlike Top. Any value, including a negative one, is stored
            // as given, and the field default is 5.
            set
            {
                _Left = value;
            }
        }
        /// <summary>
        /// Gets/Sets the Top margin of the Control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("top")]
        public int Top
        {
            get
            {
                return _Top;
            }
            set
            {
                // Values below 20 are raised to 20, so this property never holds less than 20. For
                // example, top="5" stores 20 and top="35" stores 35. The field default is also 20.
                if (value < 20)
                {
                    _Top = 20;
                    return;
                }
                _Top = value;
            }
        }
        /// <summary>
        /// Gets/Sets the horizontal alignment of the Control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("halign")]
        public string Halign
        {
            get
            {
                return _Halign;
            }
            set
            {
                _Halign = value;
            }
        }
        /// <summary>
        /// Gets/Sets the vertical alignment of the Control in <Document>.xml.
        /// </summary>
        [ConfigXMLField("valign")]
        public string Valign
        {
            get
            {
                return _Valign ;
            }
            set
            {
                _Valign = value;
            }
        }

        /// <summary>
        /// The Width and LabelWidth setters set this to true and never set it back to false. It has
        /// no ConfigXMLField attribute of its own.
        /// </summary>
        public bool IsWidthMentioned
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Enabled property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enabled")]
        public bool Enabled
        {
            get
            {
                return _Enabled;
            }
            set
            {
                // Unlike StateDefinition and MenuItemDefinition, setting Enabled here records
                // nothing about whether the attribute was given.
                _Enabled = value;
            }
        }

        /// <summary>
        /// Defines whether the control is to be made visible or not.
        /// </summary>
        [ConfigXMLField("visible")]
        public bool Visible
        {
            // There is no backing field. The constructor sets this to true, so an absent visible
            // attribute leaves the control visible.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the EnableIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("enableIf")]
        public string EnableIf
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the VisibleIf property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("visibleIf")]
        public string VisibleIf
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the IsDockFill property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isDockFill")]
        public bool IsDockFill
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Dock property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("dock")]
        public string Dock
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Span property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("span")]
        public int Span
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Prepend property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("prepend")]
        public int Prepend
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Append property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("append")]
        public int Append
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the IsLast property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("isLast")]
        public bool IsLast
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the BindableItemName property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("bindableItemName")]
        public string BinadableItemName
        {
            // The XML attribute is bindableItemName, but the property is named BinadableItemName,
            // so code that finds properties by name must use that spelling. The value defaults to
            // the empty string.
            get { return _BindableItemName; }
            set { _BindableItemName = value; }
        }

        /// <summary>
        /// Gets/Sets the Row property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("row")]
        public int Row
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Column property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("column")]
        public int Column
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the AutoUpdate property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("autoUpdate")]
        public bool AutoUpdate
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the GroupName property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("groupName")]
        public string GroupName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Background property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("background")]
        public string Background
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Foreground property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("foreground")]
        public string Foreground
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Minimum property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("minimum")]
        public string Minimum
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the Maximum property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("maximum")]
        public string Maximum
        {
            get;
            set;
        }
        /// <summary>
        /// Gets/Sets the Interval property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("interval")]
        public string Interval
        {
            // Interval is kept as text and defaults to "1". No parsing or range check happens
            // here.
            get { return _Interval; }
            set { _Interval = value; }
        }

        /// <summary>
        /// Gets/Sets the Action property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("action")]
        public string Action
        {
            get
            {
                // This getter falls back to Name only when the stored value is null. An explicit
                // empty string is returned as is, unlike DataItem, which treats empty as unset.
                if (_Action == null)
                {
                    return Name;
                }
                else
                {
                    return _Action;
                }

            }
            set
            {
                _Action = value;
            }
        }

        /// <summary>
        /// Gets/Sets the ActionType property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("actionType")]
        public string ActionType
        {
            // ActionType has no constructor default and is null until an actionType attribute is
            // set, while Action falls back to Name.
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the AlertMessage property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("alertMessage")]
        public string AlertMessage
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the PreCondition property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("preCondition")]
        public string PreCondition
        {
            get;
            set;
        }

        /// <summary>
        /// Gets/Sets the rangeDependantEnumItem property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("rangeDependantEnumItem")]
        public string RangeDependantEnumItem
        {
            get;
            set;
        }

        [ConfigXMLField("parentName")]
        public string ParentName
        {
            // ParentName starts null, because nothing in this class supplies a default.
            get { return _parentName; }
            set { _parentName = value; }
        }

        [ConfigXMLField("accessToUserLevel")]
        public int AccessToUserLevel
        {
            get { return _AccessToUserLevel; }
            set { _AccessToUserLevel = value; }
        }

        #endregion Public Properties

    }
    /// <summary>
    /// GraphControlDefinition derives from WidgetDefinition, not ControlDefinition, so none of the
    /// ControlDefinition defaults apply to it.
    /// </summary>
    [Serializable]
    public class GraphControlDefinition : WidgetDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of ChartItem element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class ChartItemDefinition : ControlDefinition
    {
    }

    /// <summary>
    /// This class encapsulates the General representation of Container element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class ContainerDefinition : ControlDefinition
    {

    }

    /// <summary>
    /// This class encapsulates the General representation of DependentItem element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class DependentItemDefinition : ControlDefinition
    {
        public DependentItemDefinition()
	    {
	        // This runs after the ControlDefinition defaults, so dependent items keep all control
	        // defaults and add this TypeOf.
	        TypeOf = "DependentItem";
	    }
    }

    /// <summary>
    /// This class encapsulates the General representation of Layout element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class LayoutDefinition : ContainerDefinition
    {
    }
    /// <summary>
    /// This class inherits ControlDefinition's constructor, so its Name defaults to "Layout".
    /// </summary>
    [Serializable]
    public class PropertyGridDefinition : LayoutDefinition
    {
    }

    /// <summary>
    /// Only the default Name differs from LayoutDefinition.
    /// </summary>
    [Serializable]
    public class ViewDefinition : LayoutDefinition
    {
        public ViewDefinition()
        {
            // This runs after the base ControlDefinition constructor, so it overrides the "Layout"
            // default Name.
            Name = "View";
        }
    }

    /// <summary>
    /// This class encapsulates the General representation of Grid element in
    /// <Document>.xml.
    /// </summary>
    [Serializable]
    public class GridDefinition : LayoutDefinition
    {
        /// <summary>
        /// Gets/Sets the ColumnCount property in <Document>.xml.
        /// </summary>
        [ConfigXMLField("columnCount")]
        public int ColumnCount
        {
            // ColumnCount defaults to 0 when columnCount is absent.
            get;
            set;
        }
    }//GridDefinition
    #endregion
}
