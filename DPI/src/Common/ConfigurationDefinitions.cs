/*
 * Declares the configuration definition classes for layouts, controls, widgets, device operations,
 * channels and data sources; each derives from a shared definition base and adds settings tagged
 * with a ConfigXMLField attribute carrying a camel-case key. Constructors only assign starting
 * values, and a derived constructor runs after its base, so a subclass's assignment replaces the
 * base one, as LineLabelDefinition's TypeOf replaces LineControlDefinition's. The few computed
 * members are small: View and UI fetch a child element by key and cast it, Columns copies Children
 * into a new list, Size scales Length by a per-class factor, and FieldWidth falls back to a fixed
 * width. All state lives in each object's own properties and inherited fields; nothing is shared
 * between instances.
 */
using System;
using System.Collections.Generic;

namespace SOLRELIO.Common
{
    #region Layouts

    /// <summary>
    /// Starts vertical, top-aligned and left-aligned; the three settings are plain strings stored
    /// as given, and nothing in this class checks them against a fixed set of values.
    /// </summary>
    [Serializable]
    public class StackLayoutDefinition : LayoutDefinition
    {
        public StackLayoutDefinition()
        {
            Orientation = "Vertical";
            VerticalAlignment = "Top";
            HorizontalAlignment = "Left";
        }

        [Configuration.ConfigXMLField("orientation")]
        public string Orientation { get; set; }

        [Configuration.ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment { get; set; }

        [Configuration.ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }
    }

    /// <summary>
    /// Holds the same three settings with the same starting values as StackLayoutDefinition, but
    /// the two classes share no code, so a default changed in one does not carry over to the other.
    /// </summary>
    [Serializable]
    public class WrapLayoutDefinition : LayoutDefinition
    {
        public WrapLayoutDefinition()
        {
            Orientation = "Vertical";
            VerticalAlignment = "Top";
            HorizontalAlignment = "Left";
        }

        [Configuration.ConfigXMLField("orientation")]
        public string Orientation { get; set; }

        [Configuration.ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment { get; set; }

        [Configuration.ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }
    }

    [Serializable]
    public class GroupLayoutDefinition : LayoutDefinition
    {
        public GroupLayoutDefinition()
        {
            // Overwrites the TypeOf inherited from LayoutDefinition; because this body runs after
            // the base constructor, any value set there is replaced.
            TypeOf = "GroupLayout";
        }
    }

    [Serializable]
    public class BorderLayoutDefinition : LayoutDefinition
    {
        public BorderLayoutDefinition()
        {
            TypeOf = "SOLRELIOBorder";
        }
    }

    [Serializable]
    public class GroupControlDefinition : LayoutDefinition
    {
        public GroupControlDefinition()
        {
            // Starts as an empty string rather than null, so reading UnitLabel on a fresh object
            // gives a string that can be used without a null check.
            UnitLabel = string.Empty;
        }

        [Configuration.ConfigXMLField("unitLabel")]
        public string UnitLabel { get; set; }
    }

    [Serializable]
    public class DockLayoutDefinition : LayoutDefinition
    {
        [Configuration.ConfigXMLField("isLastChildFill")]
        public bool IsLastChildFill { get; set; }

        public DockLayoutDefinition()
        {
            // A bool property starts false in C#, so this line alone makes IsLastChildFill start
            // true until configuration assigns false.
            IsLastChildFill = true;
        }
    }

    [Serializable]
    public class GaugeDefinition : ControlDefinition
    {
        public GaugeDefinition()
        {
        }
    }

    [Serializable]
    public class SwitchDefinition : ControlDefinition
    {
        public SwitchDefinition()
        {
            // Restates the C# default of false; Template is not assigned and starts null.
            IsFixedLabel = false;
        }

        [Configuration.ConfigXMLField("template")]
        public string Template { get; set; }

        [Configuration.ConfigXMLField("fixedLabel")]
        public bool IsFixedLabel { get; set; }
    }

    /// <summary>
    /// Adds no members; it is a distinct type deriving straight from ElementDefinition rather than
    /// from ControlDefinition.
    /// </summary>
    [Serializable]
    public class SwitchOptionDefinition : Configuration.ElementDefinition
    {
        public SwitchOptionDefinition()
        {
        }
    }

    #endregion Layouts

    #region Controls

    [Serializable]
    public class WidgetDefinition : ContainerDefinition
    {
        /// <summary>
        /// LoadOnStartup, CanClose, WidgetType and CloseDescription are not assigned here, so they
        /// start at false or null; Value is a string and starts as the text "0", not a number.
        /// </summary>
        public WidgetDefinition()
        {
            CanSubscribe = true;
            IsReadAsync = false;
            IsWriteAsync = true;
            // Starts at zero; nothing in this class reads UpdateInterval or limits its range, so
            // any int, including a negative one, is stored as given.
            UpdateInterval = 0;
            CanSave = true;
            SyncDataOnLoad = true;
            LoadAckAll = false;
            Source = "Device";
            CanPrint = false;
            Target = "ContentHolderWidget";
            IncludeStandardOperations = true;
            ContextMenu = string.Empty;
            IsSearch = true;
            ShowHeader = true;
            ShowHelp = false;
            IsShowHelpOpen = false;
            PopupClose = false;
            Value = "0";
            IsModalDialog = false;
            Style = false;
        }

        [Configuration.ConfigXMLField("target")]
        public string Target { get; set; }

        /// <summary>
        /// Uses the same key "style" as ButtonDefinition.Style, but here it is a bool while there
        /// it is a string; the two classes are unrelated, so the same key carries different types
        /// depending on the element.
        /// </summary>
        [Configuration.ConfigXMLField("style")]
        public bool Style { get; set; }

        [Configuration.ConfigXMLField("showHelp")]
        public bool ShowHelp { get; set; }

        [Configuration.ConfigXMLField("isShowHelpOpen")]
        public bool IsShowHelpOpen { get; set; }

        [Configuration.ConfigXMLField("showHeader")]
        public bool ShowHeader { get; set; }

        [Configuration.ConfigXMLField("popupClose")]
        public bool PopupClose { get; set; }

        [Configuration.ConfigXMLField("contextMenu")]
        public string ContextMenu { get; set; }

        [Configuration.ConfigXMLField("loadAckAll")]
        public bool LoadAckAll { get; set; }

        [Configuration.ConfigXMLField("isSearch")]
        public bool IsSearch { get; set; }

        [Configuration.ConfigXMLField("loadOnStartup")]
        public bool LoadOnStartup { get; set; }

        [Configuration.ConfigXMLField("standardOperations")]
        public bool IncludeStandardOperations { get; set; }

        [Configuration.ConfigXMLField("canSubscribe")]
        public bool CanSubscribe { get; set; }

        [Configuration.ConfigXMLField("canPrint")]
        public bool CanPrint { get; set; }

        [Configuration.ConfigXMLField("canClose")]
        public bool CanClose { get; set; }

        [Configuration.ConfigXMLField("canSave")]
        public bool CanSave { get; set; }

        [Configuration.ConfigXMLField("isReadAsync")]
        public bool IsReadAsync { get; set; }

        [Configuration.ConfigXMLField("isWriteAsync")]
        public bool IsWriteAsync { get; set; }

        [Configuration.ConfigXMLField("updateInterval")]
        public int UpdateInterval { get; set; }

        [Configuration.ConfigXMLField("syncDataOnLoad")]
        public bool SyncDataOnLoad { get; set; }

        [Configuration.ConfigXMLField("widgetType")]
        public string WidgetType { get; set; }

        [Configuration.ConfigXMLField("isModalDialog")]
        public bool IsModalDialog { get; set; }

        [Configuration.ConfigXMLField("closeDescription")]
        public string CloseDescription { get; set; }

        /// <summary>
        /// Backing field for UpdateHotItems; it starts false and the property reads and writes it
        /// with no other logic.
        /// </summary>
        private bool _updateHotItems = false;

        [Configuration.ConfigXMLField("updateHotItems")]
        public bool UpdateHotItems
        {
            get
            {
                return _updateHotItems;
            }
            set
            {
                _updateHotItems = value;
            }
        }

        /// <summary>
        /// Asks GetElement for the child keyed "View" and applies an as-cast, so a null result or
        /// an element of any other type comes back as null without throwing; callers must check for
        /// null before use.
        /// </summary>
        public ViewDefinition View
        {
            get
            {
                return GetElement("View") as ViewDefinition;
            }
        }
    }

    /// <summary>
    /// Adds nothing; the WidgetDefinition constructor still runs first, so a wizard widget gets all
    /// the widget starting values.
    /// </summary>
    [Serializable]
    public class WizardWidgetDefinition : WidgetDefinition
    {
        public WizardWidgetDefinition()
        {
        }
    }

    [Serializable]
    public class WidgetSetDefinition : Configuration.ElementDefinition
    {
        public WidgetSetDefinition()
        {
        }
    }

    [Serializable]
    public class UIDefinition : LayoutDefinition
    {
        public UIDefinition()
        {
            // Every UIDefinition starts with the name "UI", the same key that
            // WizardPageDefinition.UI passes to GetElement.
            Name = "UI";
        }
    }

    [Serializable]
    public class WizardPageDefinition : WidgetDefinition
    {
        /// <summary>
        /// Works like WidgetDefinition.View: the child keyed "UI" is returned only when it is a
        /// UIDefinition, and null otherwise.
        /// </summary>
        public UIDefinition UI
        {
            get
            {
                return GetElement("UI") as UIDefinition;
            }
        }

        [Configuration.ConfigXMLField("successDescription")]
        public string SuccessDescription { get; set; }

        [Configuration.ConfigXMLField("failedDescription")]
        public string FailedDescription { get; set; }

        /// <summary>
        /// Sets nothing of its own; a fresh page carries the WidgetDefinition starting values, and
        /// its two description strings start null.
        /// </summary>
        public WizardPageDefinition()
        {
        }
    }

    [Serializable]
    public class DateDefinition : ControlDefinition
    {
        public DateDefinition()
        {
            // Marks the control with TypeOf "Date"; LineDateDefinition and WaveDateDefinition use
            // their own TypeOf strings rather than this one.
            TypeOf = "Date";
        }
    }

    [Serializable]
    public class LabelWithValueDefinition : ControlDefinition
    {
        /// <summary>
        /// LabelWithValueDefinition, TextDefinition, ValueTextDefinition and WaveTextDefinition all
        /// set TypeOf to "Text", so TypeOf alone does not tell these classes apart; only the class
        /// does.
        /// </summary>
        public LabelWithValueDefinition()
        {
            TypeOf = "Text";
        }
    }

    [Serializable]
    public class TextDefinition : ControlDefinition
    {
        public TextDefinition()
        {
            TypeOf = "Text";
        }
    }

    [Serializable]
    public class ValueTextDefinition : ControlDefinition
    {
        public ValueTextDefinition()
        {
            TypeOf = "Text";
        }
    }

    [Serializable]
    public class TextUnitDefinition : ControlDefinition
    {
        public TextUnitDefinition()
        {
            // Turns on the inherited ShowUnit, as the wave label, wave date, wave text, PV wave
            // text, wave text box, line label and line text constructors also do.
            ShowUnit = true;
            TypeOf = "TextUnit";
        }
    }

    [Serializable]
    public class WaveControlDefinition : ControlDefinition
    {
        public WaveControlDefinition()
        {
        }
    }

    [Serializable]
    public class AreaChartControlDefinition : ControlDefinition
    {
        public AreaChartControlDefinition()
        {
        }
    }

    [Serializable]
    public class WaveLabelDefinition : WaveControlDefinition
    {
        public WaveLabelDefinition()
        {
            // Sets ShowUnit on; GradientWaveLabelDefinition inherits this because its own
            // constructor runs after this one and does not change it.
            ShowUnit = true;
        }
    }

    [Serializable]
    public class GradientWaveLabelDefinition : WaveLabelDefinition
    {
        /// <summary>
        /// Adds nothing; through the constructor chain ShowUnit still starts true, as in
        /// WaveLabelDefinition.
        /// </summary>
        public GradientWaveLabelDefinition()
        {
        }
    }

    [Serializable]
    public class WaveDateDefinition : WaveControlDefinition
    {
        public WaveDateDefinition()
        {
            ShowUnit = true;
            // Replaces whatever TypeOf the base constructors left with "WaveDate", after switching
            // ShowUnit on.
            TypeOf = "WaveDate";
        }
    }

    [Serializable]
    public class WaveTextDefinition : WaveControlDefinition
    {
        public WaveTextDefinition()
        {
            // Uses the same "Text" TypeOf as the plain text definitions even though this class
            // derives from WaveControlDefinition.
            TypeOf = "Text";
            ShowUnit = true;
        }
    }

    [Serializable]
    public class WaveSelectDefinition : WaveControlDefinition
    {
        public WaveSelectDefinition()
        {
            TypeOf = "WaveSelect";
        }
    }

    [Serializable]
    public class WaveListDefinition : WaveControlDefinition
    {
        public WaveListDefinition()
        {
        }
    }

    [Serializable]
    public class PVWaveTextDefinition : WaveControlDefinition
    {
        public PVWaveTextDefinition()
        {
            ShowUnit = true;
        }
    }

    [Serializable]
    public class CheckControlDefinition : ControlDefinition
    {
        /// <summary>
        /// Backing field for Checked; it starts false and the property passes values through
        /// unchanged.
        /// </summary>
        private bool _Checked = false;

        [Configuration.ConfigXMLField("checked")]
        public bool Checked
        {
            get
            {
                return _Checked;
            }
            set
            {
                _Checked = value;
            }
        }

        public CheckControlDefinition()
        {
        }
    }

    /// <summary>
    /// Describes a field by index, length, register, number, bit position and constant value; the
    /// numeric properties all start at zero and the strings at null, since the constructor assigns
    /// nothing.
    /// </summary>
    [Serializable]
    public class BitItemDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("index")]
        public int Index { get; set; }

        [Configuration.ConfigXMLField("length")]
        public int Length { get; set; }

        [Configuration.ConfigXMLField("register")]
        public string Register { get; set; }

        [Configuration.ConfigXMLField("number")]
        public string Number { get; set; }

        [Configuration.ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; }

        [Configuration.ConfigXMLField("constValue")]
        public string ConstValue { get; set; }

        /// <summary>
        /// Unlike the other properties here, Data carries no ConfigXMLField attribute and is typed
        /// object, so it holds whatever a caller stores and starts null.
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// Size in this class is Length unscaled; ByteItemDefinition and IntItemDefinition override
        /// it to multiply by 8 and 16, so for Length 3 the three classes return 3, 24 and 48. A
        /// negative Length gives a negative Size, since nothing here checks it.
        /// </summary>
        public virtual int Size
        {
            get
            {
                return Length;
            }
        }

        public BitItemDefinition()
        {
        }
    }

    [Serializable]
    public class StateItemDefinition : Configuration.ElementDefinition
    {
        /// <summary>
        /// Starts at zero because the constructor assigns nothing.
        /// </summary>
        [Configuration.ConfigXMLField("enumValue")]
        public int EnumValue { get; set; }

        public StateItemDefinition()
        {
        }
    }

    [Serializable]
    public class ByteItemDefinition : BitItemDefinition
    {
        public override int Size
        {
            get
            {
                // Computed in int; in an unchecked context a Length of 268,435,456 or more wraps
                // to a wrong, possibly negative, value instead of throwing.
                return Length * 8;
            }
        }

        public ByteItemDefinition()
        {
        }
    }

    [Serializable]
    public class IntItemDefinition : BitItemDefinition
    {
        public override int Size
        {
            get
            {
                // Same rule with factor 16: Length 2 gives 32, and in an unchecked context any
                // Length of 134,217,728 or more wraps around.
                return Length * 16;
            }
        }

        public IntItemDefinition()
        {
        }
    }

    [Serializable]
    public class WaveRadioButtonDefinition : ControlDefinition
    {
        public WaveRadioButtonDefinition()
        {
            TypeOf = "WaveRadioButton";
        }
    }

    [Serializable]
    public class LineControlDefinition : ControlDefinition
    {
        public LineControlDefinition()
        {
            // Sets TypeOf to "LineControl"; because a base constructor runs before a derived one,
            // subclasses that assign TypeOf replace it, and those that do not, like
            // LineTextDefinition, GridSpliterDefinition, LineListDefinition and
            // LineListBoxDefinition, keep it.
            TypeOf = "LineControl";
        }
    }

    [Serializable]
    public class LineLabelDefinition : LineControlDefinition
    {
        public LineLabelDefinition()
        {
            ShowUnit = true;
            // Order in practice: LineControlDefinition's constructor first sets TypeOf to
            // "LineControl", then this line changes it to "LineLabel".
            TypeOf = "LineLabel";
        }
    }

    [Serializable]
    public class GridSpliterDefinition : LineControlDefinition
    {
        public GridSpliterDefinition()
        {
        }
    }

    [Serializable]
    public class LineDateDefinition : LineControlDefinition
    {
        public LineDateDefinition()
        {
            // Turns ShowUnit off explicitly, unlike the line label and line text classes, and
            // replaces the base TypeOf with "LineDate".
            ShowUnit = false;
            TypeOf = "LineDate";
        }
    }

    [Serializable]
    public class LineTextDefinition : LineControlDefinition
    {
        /// <summary>
        /// Sets no TypeOf, so it keeps "LineControl" from its base; both display dates start empty
        /// rather than null, and IsDateEditable starts true.
        /// </summary>
        public LineTextDefinition()
        {
            ShowUnit = true;
            DisplayEndDate = string.Empty;
            DisplayStartDate = string.Empty;
            IsDateEditable = true;
        }
    }

    /// <summary>
    /// Derives from SelectDefinition, not LineControlDefinition, so LineControlDefinition's
    /// constructor never runs for it and its only own starting value is AutoUpdate.
    /// </summary>
    [Serializable]
    public class LineSelectDefinition : SelectDefinition
    {
        public LineSelectDefinition()
        {
            AutoUpdate = true;
        }
    }

    [Serializable]
    public class LineListDefinition : LineControlDefinition
    {
        public LineListDefinition()
        {
        }
    }

    [Serializable]
    public class LineListBoxDefinition : LineControlDefinition
    {
        public LineListBoxDefinition()
        {
        }
    }

    [Serializable]
    public class SelectDefinition : ControlDefinition
    {
        public SelectDefinition()
        {
        }
    }

    [Serializable]
    public class ListBoxDefinition : ControlDefinition
    {
        public ListBoxDefinition()
        {
        }
    }

    [Serializable]
    public class ListDefinition : ControlDefinition
    {
        public ListDefinition()
        {
        }
    }

    [Serializable]
    public class LabelDefinition : ControlDefinition
    {
        public LabelDefinition()
        {
        }
    }

    [Serializable]
    public class GaugeHeaderDefinition : ControlDefinition
    {
        public GaugeHeaderDefinition()
        {
        }
    }

    [Serializable]
    public class UnitLineTextDefinition : ControlDefinition
    {
        public UnitLineTextDefinition()
        {
        }
    }

    /// <summary>
    /// Margin is held as a string and starts null; it is stored exactly as configured.
    /// </summary>
    [Serializable]
    public class CheckBoxDefinition : ControlDefinition
    {
        public CheckBoxDefinition()
        {
        }

        [Configuration.ConfigXMLField("margin")]
        public string Margin { get; set; }
    }

    [Serializable]
    public class RadioButtonDefinition : ControlDefinition
    {
        /// <summary>
        /// Backing field for ImageSource; it starts null, as do the ImageMargin and
        /// RadiobuttonMargin auto-properties.
        /// </summary>
        private string _ImageSource = null;

        public RadioButtonDefinition()
        {
        }

        [Configuration.ConfigXMLField("imageSource")]
        public string ImageSource { get { return _ImageSource; } set { _ImageSource = value; } }

        [Configuration.ConfigXMLField("imageMargin")]
        public string ImageMargin { get; set; }

        [Configuration.ConfigXMLField("radiobuttonMargin")]
        public string RadiobuttonMargin { get; set; }
    }

    [Serializable]
    public class ButtonDefinition : ControlDefinition
    {
        /// <summary>
        /// Initialised to empty and then set to "Stretch" by the constructor, so a fresh button,
        /// and each ImageButton, LinkButton and FileOpenControl derived from it, reads "Stretch".
        /// </summary>
        string _HorizontalAlignment = string.Empty;

        public ButtonDefinition()
        {
            // ActionType starts as "Event" for this class and all three button subclasses, since
            // none of their constructors changes it.
            ActionType = "Event";
            _HorizontalAlignment = "Stretch";
        }

        [Configuration.ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment
        {
            get
            {
                return _HorizontalAlignment;
            }
            set
            {
                _HorizontalAlignment = value;
            }
        }

        [Configuration.ConfigXMLField("style")]
        public string Style { get; set; }
    }

    [Serializable]
    public class StaticTextBlockDefinition : ControlDefinition
    {
        /// <summary>
        /// Backing fields for the three settings below; FontWeight is given "Normal" by the
        /// constructor, FieldWidth stays empty, and FontSize stays 0.
        /// </summary>
        private string _FontWeight = string.Empty;
        private string _FieldWidth = string.Empty;
        private int _FontSize = 0;

        public StaticTextBlockDefinition()
        {
            _FontWeight = "Normal";
        }

        [Configuration.ConfigXMLField("fontWeight")]
        public string FontWeight
        {
            get
            {
                return _FontWeight;
            }
            set
            {
                _FontWeight = value;
            }
        }

        [Configuration.ConfigXMLField("fieldWidth")]
        public string FieldWidth
        {
            get
            {
                // An unset, null or empty width reads back as "600", so this getter never returns
                // empty; setting "" stores "" but the next read still gives "600", while "250"
                // reads back as "250".
                if (string.IsNullOrEmpty(_FieldWidth))
                {
                    return "600";
                }
                return _FieldWidth;
            }
            set
            {
                _FieldWidth = value;
            }
        }

        [Configuration.ConfigXMLField("textWrapping")]
        public string TextWrapping { get; set; }

        /// <summary>
        /// Starts at 0 and passes values through unchanged; nothing in this class treats 0 or
        /// negative sizes specially.
        /// </summary>
        [Configuration.ConfigXMLField("fontSize")]
        public int FontSize
        {
            get
            {
                return _FontSize;
            }
            set
            {
                _FontSize = value;
            }
        }
    }

    [Serializable]
    public class ImageButtonDefinition : ButtonDefinition
    {
        /// <summary>
        /// Holds its own ImageSource, separate from RadioButtonDefinition's and ImageDefinition's
        /// properties of the same name; it starts null.
        /// </summary>
        [Configuration.ConfigXMLField("imageSource")]
        public string ImageSource { get; set; }

        public ImageButtonDefinition()
        {
        }
    }

    [Serializable]
    public class LinkButtonDefinition : ButtonDefinition
    {
        public LinkButtonDefinition()
        {
            // Replaces TypeOf after ButtonDefinition has set ActionType and the "Stretch"
            // alignment, which this class keeps.
            TypeOf = "LinkButton";
        }

        [Configuration.ConfigXMLField("shortCutKey")]
        public string ShortCutKey { get; set; }
    }

    [Serializable]
    public class FileOpenControlDefinition : ButtonDefinition
    {
        public FileOpenControlDefinition()
        {
        }
    }

    /// <summary>
    /// Adds nothing; it inherits the "Normal" font weight and the FieldWidth fallback to "600" from
    /// StaticTextBlockDefinition.
    /// </summary>
    [Serializable]
    public class TimerDefinition : StaticTextBlockDefinition
    {
        public TimerDefinition()
        {
        }
    }

    [Serializable]
    public class ProgressBarDefinition : ControlDefinition
    {
        /// <summary>
        /// Minimum and Maximum both start at 0 and are stored as given; nothing here relates one to
        /// the other.
        /// </summary>
        [Configuration.ConfigXMLField("minimum")]
        public int Minimum { get; set; }

        [Configuration.ConfigXMLField("maximum")]
        public int Maximum { get; set; }

        [Configuration.ConfigXMLField("foreground")]
        public string Foreground { get; set; }

        public ProgressBarDefinition()
        {
        }
    }

    [Serializable]
    public class ImageDefinition : ControlDefinition
    {
        public ImageDefinition()
        {
            // Sets the inherited NavigationEvent to false for every fresh image.
            NavigationEvent = false;
        }

        [Configuration.ConfigXMLField("imageSource")]
        public string ImageSource { get; set; }
    }

    [Serializable]
    public class ImageStateDefinition : ControlDefinition
    {
        [Configuration.ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        public ImageStateDefinition()
        {
            // DefaultState starts as "Active"; the next line sets the inherited Type, which is a
            // separate member from the TypeOf that other classes here assign.
            DefaultState = "Active";
            Type = "image";
        }
    }

    [Serializable]
    public class WaveTextBoxDefinition : WaveControlDefinition
    {
        public WaveTextBoxDefinition()
        {
            ShowUnit = true;
        }

        /// <summary>
        /// Backing field for IncludeUnit; it starts true, alongside the ShowUnit that the
        /// constructor also switches on.
        /// </summary>
        private bool _IncludeUnit = true;

        [Configuration.ConfigXMLField("includeUnit")]
        public bool IncludeUnit
        {
            get
            {
                return _IncludeUnit;
            }
            set
            {
                _IncludeUnit = value;
            }
        }
    }

    [Serializable]
    public class GridLayoutDefinition : ContainerDefinition
    {
        public GridLayoutDefinition()
        {
        }
    }

    [Serializable]
    public class GroupBoxLayoutDefinition : ContainerDefinition
    {
        public GroupBoxLayoutDefinition()
        {
            // Assigns the inherited fields _Height, _Width, _Left and _Top directly, giving a
            // fresh group box 1000 by 200 at position 0, 0.
            _Height = 200;
            _Width = 1000;
            _Left = 0;
            _Top = 0;
        }
    }

    [Serializable]
    public class RowDefinition : Configuration.ElementDefinition
    {
        /// <summary>
        /// Builds a new list on every read, so changes to the returned list do not alter Children,
        /// while the column objects themselves are the same instances.
        /// </summary>
        public List<ColumnDefinition> Columns
        {
            get
            {
                List<ColumnDefinition> cd = new List<ColumnDefinition>();
                // When Children is null the getter returns an empty list rather than null.
                if (Children != null)
                {
                    // The typed foreach casts each child to ColumnDefinition, so a child of any
                    // other runtime type throws InvalidCastException, while a null child is added
                    // as null.
                    foreach (ColumnDefinition c in Children)
                    {
                        cd.Add(c);
                    }
                }

                return cd;
            }
        }

        [Configuration.ConfigXMLField("enableIf")]
        public string EnableIf
        {
            get
            {
                return _EnableIf;
            }
            set
            {
                _EnableIf = value;
            }
        }
        /// <summary>
        /// Backing field for EnableIf; it starts as an empty string, not null.
        /// </summary>
        private string _EnableIf = string.Empty;

        public RowDefinition()
        {
            // Gives each row a starting _Height of 500; unlike GridControlDefinition, it sets no
            // width or position.
            _Height = 500;
        }
    }

    [Serializable]
    public class ColumnDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("width")]
        public int Width { get; set; }

        public ColumnDefinition()
        {
            // Width starts at 800; TableColumnWidgetDefinition inherits this through its base
            // constructor.
            Width = 800;
        }
    }

    [Serializable]
    public class GridControlDefinition : ControlDefinition
    {
        public GridControlDefinition()
        {
            // Gives a fresh grid control a size of 800 by 200 at position 0, 0 by writing the
            // inherited fields directly, the same way GroupBoxLayoutDefinition does with a width
            // of 1000.
            _Height = 200;
            _Width = 800;
            _Left = 0;
            _Top = 0;
        }
    }

    [Serializable]
    public class TextBlockDefinition : WaveControlDefinition
    {
        public TextBlockDefinition()
        {
        }
    }

    [Serializable]
    public class ValveDashboardDefinition : WidgetDefinition
    {
        public ValveDashboardDefinition()
        {
        }
    }

    /// <summary>
    /// HyperLinkDefinition and HyperlinkDefinition below differ only in letter case; C# treats them
    /// as two separate types, and only the second one declares the command, shortcut, launcher and
    /// action settings.
    /// </summary>
    [Serializable]
    public class HyperLinkDefinition : ControlDefinition
    {
        public HyperLinkDefinition()
        {
        }
    }

    [Serializable]
    public class HyperlinkDefinition : ControlDefinition
    {
        [Configuration.ConfigXMLField("commandName")]
        public string CommandName { get; set; }

        [Configuration.ConfigXMLField("shortCutKey")]
        public string ShortCutKey { get; set; }

        [Configuration.ConfigXMLField("launcher")]
        public string Launcher { get; set; }

        [Configuration.ConfigXMLField("action")]
        public string Action { get; set; }

        public HyperlinkDefinition()
        {
        }
    }

    [Serializable]
    public class TableColumnWidgetDefinition : ColumnDefinition
    {
        public TableColumnWidgetDefinition()
        {
        }
    }

    #endregion Controls

    #region Device

    /// <summary>
    /// OperationsDefinition and OperationDefinition derive from VariableDefinition, whereas
    /// OperationalDefinition below derives from ElementDefinition and is the base of
    /// ExecuteOperationDefinition and PublishStateDefinition.
    /// </summary>
    [Serializable]
    public class OperationsDefinition : VariableDefinition
    {
        public OperationsDefinition()
        {
        }
    }

    [Serializable]
    public class OperationDefinition : VariableDefinition
    {
        public OperationDefinition()
        {
        }
    }

    [Serializable]
    public class OperationalDefinition : Configuration.ElementDefinition
    {
        public OperationalDefinition()
        {
        }
    }

    [Serializable]
    public class OperationItemDefinition : Configuration.ElementDefinition
    {
        /// <summary>
        /// WriteLast and IsReadOnly both start false because the constructor assigns nothing.
        /// </summary>
        [Configuration.ConfigXMLField("writeLast")]
        public bool WriteLast { get; set; }

        [Configuration.ConfigXMLField("isReadOnly")]
        public bool IsReadOnly { get; set; }

        public OperationItemDefinition()
        {
        }
    }

    [Serializable]
    public class ExecuteOperationDefinition : OperationalDefinition
    {
        public ExecuteOperationDefinition()
        {
        }
    }

    [Serializable]
    public class PublishStateDefinition : OperationalDefinition
    {
        public PublishStateDefinition()
        {
        }
    }

    /// <summary>
    /// Every setting here is a string that starts null; Version, DeviceTypeCode and the other codes
    /// are kept as text, and nothing in this class parses them.
    /// </summary>
    [Serializable]
    public class DeviceInformationDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("smallImagePath")]
        public string SmallImagePath { get; set; }

        [Configuration.ConfigXMLField("smallIconPath")]
        public string SmallIconPath { get; set; }

        [Configuration.ConfigXMLField("disabledIconPath")]
        public string DisabledIconPath { get; set; }

        [Configuration.ConfigXMLField("mouseoverIconPath")]
        public string MouseoverIconPath { get; set; }

        [Configuration.ConfigXMLField("version")]
        public string Version { get; set; }

        [Configuration.ConfigXMLField("deviceTypeCode")]
        public string DeviceTypeCode { get; set; }

        [Configuration.ConfigXMLField("vendorCode")]
        public string VendorCode { get; set; }

        [Configuration.ConfigXMLField("vendorName")]
        public string VendorName { get; set; }

        [Configuration.ConfigXMLField("deviceType")]
        public string DeviceType { get; set; }

        [Configuration.ConfigXMLField("deviceCode")]
        public string DeviceCode { get; set; }

        public DeviceInformationDefinition()
        {
        }
    }

    [Serializable]
    public class VersionDefinition : Configuration.ElementDefinition
    {
        public VersionDefinition()
        {
        }
    }

    #endregion Device

    #region Static Registers

    [Serializable]
    public class SimulationItemDefinition : Configuration.ElementDefinition
    {
        /// <summary>
        /// Simulator is held as a string and starts null.
        /// </summary>
        [Configuration.ConfigXMLField("simulator")]
        public string Simulator { get; set; }

        public SimulationItemDefinition()
        {
        }
    }

    #endregion Static Registers

    #region Channel

    [Serializable]
    public class ChannelDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("providerType")]
        public string ProviderType { get; set; }

        [Configuration.ConfigXMLField("deviceFinderType")]
        public string DeviceFinderType { get; set; }

        [Configuration.ConfigXMLField("deviceFinderDataSourceConfigurationPath")]
        public string DeviceFinderDataSourceConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("deviceFinderDataSourceType")]
        public string DeviceFinderDataSourceType { get; set; }

        [Configuration.ConfigXMLField("deviceConnectorType")]
        public string DeviceConnectorType { get; set; }

        /// <summary>
        /// TimeoutDelay is kept as a string and not parsed here, unlike the int ReadDelay,
        /// WriteDelay and RetryDelay of DataSourceDefinition.
        /// </summary>
        [Configuration.ConfigXMLField("timeoutDelay")]
        public string TimeoutDelay { get; set; }

        [Configuration.ConfigXMLField("dtmDeviceFinderDataSourceType")]
        public string DTMDeviceFinderDataSourceType { get; set; }

        [Configuration.ConfigXMLField("dtmDevice")]
        public string DTMDevice { get; set; }

        [Configuration.ConfigXMLField("dtmDeviceFinderOfflineDataSourceType")]
        public string DTMDeviceFinderOfflineDataSourceType { get; set; }

        public ChannelDefinition()
        {
        }
    }

    #endregion Channel

    #region Data Source

    [Serializable]
    public class DataSourcesDefinition : Configuration.ElementDefinition
    {
        public DataSourcesDefinition()
        {
        }
    }

    [Serializable]
    public class DataSourceDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("configurationType")]
        public string ConfigurationType { get; set; }

        [Configuration.ConfigXMLField("uniqueIdType")]
        public string UniqueIdType { get; set; }

        /// <summary>
        /// The three delays are ints that start at 0; nothing in this class checks them for
        /// negative values.
        /// </summary>
        [Configuration.ConfigXMLField("readDelay")]
        public int ReadDelay { get; set; }

        [Configuration.ConfigXMLField("writeDelay")]
        public int WriteDelay { get; set; }

        [Configuration.ConfigXMLField("retryDelay")]
        public int RetryDelay { get; set; }

        [Configuration.ConfigXMLField("subDeviceType")]
        public string SubDeviceType { get; set; }

        public DataSourceDefinition()
        {
        }
    }

    /// <summary>
    /// Holds the same three keys as the first three of DataSourceDefinition, but the classes are
    /// unrelated, so code that handles both must treat them as separate types.
    /// </summary>
    [Serializable]
    public class ServerDeviceDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("configurationType")]
        public string ConfigurationType { get; set; }

        [Configuration.ConfigXMLField("uniqueIdType")]
        public string UniqueIdType { get; set; }

        public ServerDeviceDefinition()
        {
        }
    }

    [Serializable]
    public class DeviceRegisterMappingDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("configurationType")]
        public string ConfigurationType { get; set; }

        [Configuration.ConfigXMLField("uniqueIdType")]
        public string UniqueIdType { get; set; }

        /// <summary>
        /// The XML keys are spelled "regMapingFileName" and "regMapingSchemaFileName" while the
        /// properties use longer names; a renamed property keeps its key only if the attribute
        /// string is left as it is.
        /// </summary>
        [Configuration.ConfigXMLField("regMapingFileName")]
        public string RegisterMapingFileName { get; set; }

        [Configuration.ConfigXMLField("regMapingSchemaFileName")]
        public string RegisterMapingSchemaFileName { get; set; }

        public DeviceRegisterMappingDefinition()
        {
        }
    }

    [Serializable]
    public class ReportTemplatesDefinition : Configuration.ElementDefinition
    {
        public ReportTemplatesDefinition()
        {
        }
    }

    [Serializable]
    public class ReportTemplateDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("reportTemplatePath")]
        public string ReportTemplatePath { get; set; }

        public ReportTemplateDefinition()
        {
        }
    }

    /// <summary>
    /// Same three settings as ServerDeviceDefinition, declared again as a separate type.
    /// </summary>
    [Serializable]
    public class UIDeviceDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("configurationType")]
        public string ConfigurationType { get; set; }

        [Configuration.ConfigXMLField("uniqueIdType")]
        public string UniqueIdType { get; set; }

        public UIDeviceDefinition()
        {
        }
    }

    [Serializable]
    public class ClientDeviceDefinition : Configuration.ElementDefinition
    {
        [Configuration.ConfigXMLField("configurationPath")]
        public string ConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("configurationType")]
        public string ConfigurationType { get; set; }

        /// <summary>
        /// The key here is "deviceConfigPath" while the next property uses the full
        /// "deviceConfigurationType"; the property name DeviceConfigurationPath does not match its
        /// key.
        /// </summary>
        [Configuration.ConfigXMLField("deviceConfigPath")]
        public string DeviceConfigurationPath { get; set; }

        [Configuration.ConfigXMLField("deviceConfigurationType")]
        public string DeviceConfigurationType { get; set; }

        [Configuration.ConfigXMLField("uniqueIdType")]
        public string UniqueIdType { get; set; }

        public ClientDeviceDefinition()
        {
        }
    }

    #endregion Data Source
}
