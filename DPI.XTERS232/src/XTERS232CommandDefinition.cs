using SOLRELIO.Configuration;
using System.Linq;

namespace SOLRELIO.XTERS232
{
    /// <summary>
    /// Inherits the base read command first, then overwrites it, so only the command name differs
    /// from the logical expression definition.
    /// </summary>
    public class ArithmeticExpressionCommandDefinition : LogicalExpressionCommandDefinition
    {
        public ArithmeticExpressionCommandDefinition()
        {
            ReadCommand = "ArithmeticExpressionReadCommand";
        }
    }

    /// <summary>
    /// Reuses the composite integer mask and bit item handling, only swapping the read command
    /// name.
    /// </summary>
    public class BitCompositeIntegerCommandDefinition : CompositeIntegerCommandDefinition
    {
        public BitCompositeIntegerCommandDefinition()
        {
            ReadCommand = "BitCompositeIntegerReadCommand";
        }
    }

    /// <summary>
    /// Selects the bitwise index read and write commands; BitPosition is the one extra setting they
    /// use.
    /// </summary>
    public class BitIndexCommandDefinition : XTERS232CommandDefinition
    {
        #region Public Properties

        /// <summary>
        /// This filed will be used to get Position
        /// The value for the specified bit position
        /// </summary>
        [ConfigXMLField("bitPosition")]
        public int BitPosition { get; set; } //Required for BitwiseIndexWriteCommand

        #endregion Public Properties

        #region Public Constructor

        public BitIndexCommandDefinition()
        {
            ReadCommand = "BitwiseIndexReadCommand";
            WriteCommand = "BitwiseIndexWriteCommand";
        }

        #endregion Public Constructor
    }

    /// <summary>
    /// Holds a default state string that starts empty so an unset attribute never leaves it null.
    /// </summary>
    public class BitStateCommandDefinition : XTERS232CommandDefinition
    {
        #region Public Properties

        /// <summary>
        /// This file will be used to get default state
        /// Default state for the e VariableState definiton attached to this command.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public BitStateCommandDefinition()
        {
            ReadCommand = "BitStateItemReadCommand";
            DefaultState = string.Empty;
        }

        #endregion Public Constructor
    }

    /// <summary>
    /// Definition whose bit items are collected from its configuration children rather than read
    /// from an attribute.
    /// </summary>
    public class ByteArrayCommandDefinition : XTERS232CommandDefinition
    {
        #region Private Variables

        private System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition> _BitItemDefinitions = null;

        #endregion Private Variables

        #region Public Properties

        public System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition> BitItemDefinitions
        {
            get { return _BitItemDefinitions; }
            set { _BitItemDefinitions = value; }
        }

        /// <summary>
        /// This attribute will be used to get MaskValue
        /// Bitmask value of the data mapping to the enumerated state items, valid only for read access
        /// </summary>
        [ConfigXMLField("maskValue")]
        public int MaskValue { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public ByteArrayCommandDefinition()
        {
            ReadCommand = "ByteArrayReadCommand";
            WriteCommand = "ByteArrayWriteCommand";
        }

        #endregion Public Constructor

        #region Public Method

        /// <summary>
        /// Rebuilds the list from scratch on every call, so children removed since the last call
        /// drop out; call it after the children are loaded, or the list stays empty or null.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            _BitItemDefinitions = new System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition>();

            // Children that are not bit item definitions are skipped without error.
            this.GetChildren().ToList().ForEach(CP =>
            {
                if (CP is SOLRELIO.Common.BitItemDefinition)
                {
                    _BitItemDefinitions.Add(CP as SOLRELIO.Common.BitItemDefinition);
                }
            });
        }

        #endregion Public Method

        #region Protected Method

        /// <summary>
        /// Clears and drops the cached list before the base disposal runs, so a later
        /// UpdateCompositeItemDefinitions call is needed before BitItemDefinitions is read again.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_BitItemDefinitions != null)
                {
                    _BitItemDefinitions.Clear();
                    _BitItemDefinitions = null;
                }
            }
            base.Dispose(isDisposable);
        }

        #endregion Protected Method
    }

    /// <summary>
    /// Base for the composite, string, date-time, enum-state, negative-byte and percent-range
    /// definitions; it keeps the bit item list and mask used on read.
    /// </summary>
    public class CompositeIntegerCommandDefinition : XTERS232CommandDefinition
    {
        #region Private Variables

        private System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition> _BitItemDefinitions = null;

        #endregion Private Variables

        #region Public Properties

        public System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition> BitItemDefinitions
        {
            get { return _BitItemDefinitions; }
            set { _BitItemDefinitions = value; }
        }

        /// <summary>
        /// This attribute will be used to get MaskValue
        /// Bitmask value of the data mapping to the enumerated state items, valid only for read access
        /// </summary>
        [ConfigXMLField("maskValue")]
        public int MaskValue { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public CompositeIntegerCommandDefinition()
        {
            ReadCommand = "CompositeIntegerReadCommand";
        }

        #endregion Public Constructor

        #region Public Method

        /// <summary>
        /// Virtual so EnumStateCommandDefinition can gather bit items through its state items
        /// instead; this version only takes direct bit item children.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            _BitItemDefinitions = new System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition>();

            this.GetChildren().ToList().ForEach(CP =>
            {
                if (CP is SOLRELIO.Common.BitItemDefinition)
                {
                    _BitItemDefinitions.Add(CP as SOLRELIO.Common.BitItemDefinition);
                }
            });
        }

        #endregion Public Method

        #region Protected Method

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_BitItemDefinitions != null)
                {
                    _BitItemDefinitions.Clear();
                    _BitItemDefinitions = null;
                }
            }
            base.Dispose(isDisposable);
        }

        #endregion Protected Method
    }

    /// <summary>
    /// Same bit item and mask handling as the composite integer definition with a different read
    /// command name.
    /// </summary>
    public class CompositeStringCommandDefinition : CompositeIntegerCommandDefinition
    {
        public CompositeStringCommandDefinition()
        {
            ReadCommand = "CompositeStringReadCommand";
        }
    }

    /// <summary>
    /// Same bit item and mask handling as the composite integer definition with a different read
    /// command name.
    /// </summary>
    public class DateTimeCommandDefinition : CompositeIntegerCommandDefinition
    {
        public DateTimeCommandDefinition()
        {
            ReadCommand = "DateTimeReadCommand";
        }
    }

    /// <summary>
    /// Enumerated state definition; bit items come from the children of each state item, not from
    /// its own direct children.
    /// </summary>
    public class EnumStateCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Private Variables

        private System.Collections.Generic.List<SOLRELIO.Common.StateItemDefinition> _EnumStateItems = null;

        #endregion Private Variables

        #region Public Properties

        /// <summary>
        /// This field will be used to get Default State
        /// Default state for the enumerated state command. This must match an item name of one of the state items encompassed in this XML element.
        /// Please review guidelines for state command usage to determine suggested default state establishment.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        public System.Collections.Generic.List<SOLRELIO.Common.StateItemDefinition> EnumStateItems { get { return _EnumStateItems; } }

        #endregion Public Properties

        #region Public Constructor

        /// <summary>
        /// Sets an empty default state so it is never null before the XML value is applied.
        /// </summary>
        public EnumStateCommandDefinition()
        {
            ReadCommand = "EnumStateItemReadCommand";
            DefaultState = string.Empty;
        }

        #endregion Public Constructor

        #region BitItemDefinition Methods

        /// <summary>
        /// Overrides the base version so the state items and the bit items beneath them are both
        /// rebuilt on each call.
        /// </summary>
        public override void UpdateCompositeItemDefinitions()
        {
            _EnumStateItems = new System.Collections.Generic.List<SOLRELIO.Common.StateItemDefinition>();

            this.GetChildren().ToList().ForEach(CP =>
            {
                if (CP is SOLRELIO.Common.StateItemDefinition)
                {
                    _EnumStateItems.Add(CP as SOLRELIO.Common.StateItemDefinition);
                }
            });

            // BitItemDefinitions is replaced, not appended to, so repeated calls do not pile up
            // entries.
            this.BitItemDefinitions = new System.Collections.Generic.List<SOLRELIO.Common.BitItemDefinition>();

            _EnumStateItems.ForEach(EI =>
            {
                if (EI.Children != null)
                {
                    foreach (SOLRELIO.Configuration.IConfigurationElement CI in EI.GetChildren())
                    {
                        // This direct cast throws if a state item has a child that is not a bit
                        // item definition.
                        var BI = (SOLRELIO.Common.BitItemDefinition)CI;
                        // Keeps only the first bit item seen for each Number; later state items
                        // that reuse a bit number add nothing new.
                        if (BitItemDefinitions.Where(CP => CP.Number == BI.Number).FirstOrDefault() == null)
                            BitItemDefinitions.Add(BI);
                    }
                }
            });
        }

        #endregion BitItemDefinition Methods

        #region Protected Method

        /// <summary>
        /// Drops only the state item list here; the base Dispose then clears the bit item list.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_EnumStateItems != null)
                {
                    _EnumStateItems.Clear();
                    _EnumStateItems = null;
                }
            }
            base.Dispose(isDisposable);
        }

        #endregion Protected Method
    }

    /// <summary>
    /// Base command definition for the driver; each subclass constructor runs after this one and
    /// replaces the default command names it needs.
    /// </summary>
    public class XTERS232CommandDefinition : ElementDefinition
    {
        #region Public Properties

        [ConfigXMLField("index")]
        public int Index { get; set; }

        [ConfigXMLField("length")]
        public int Length { get; set; }

        [ConfigXMLField("number")]
        public int Number { get; set; }

        [ConfigXMLField("readCommand")]
        public string ReadCommand { get; set; }

        [ConfigXMLField("writeCommand")]
        public string WriteCommand { get; set; }

        [ConfigXMLField("deviceToHostConverter")]
        public string DeviceToHostConverter { get; set; }

        [ConfigXMLField("hostToDeviceConverter")]
        public string HostToDeviceConverter { get; set; }

        /// <summary>
        /// When DataType is set, any converter not yet set takes the same name; a converter set
        /// before DataType keeps its value, one set after replaces the default.
        /// </summary>
        [ConfigXMLField("dataType")]
        public override string DataType
        {
            get { return base.DataType; }
            set
            {
                base.DataType = value;

                if (DeviceToHostConverter == null) { DeviceToHostConverter = value; }
                if (HostToDeviceConverter == null) { HostToDeviceConverter = value; }
            }
        }

        /// <summary>
        /// The min range for the data item
        /// </summary>
        [ConfigXMLField("minimum")]
        public int Minimum { get; set; }

        /// <summary>
        /// The max range for the data item
        /// </summary>
        [ConfigXMLField("maximum")]
        public uint Maximum { get; set; }

        /// <summary>
        /// Specifies the scaling factor between SOLRELIO and the device
        /// </summary>
        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

        [ConfigXMLField("parameterType")]
        public string ParameterType { get; set; }

        [ConfigXMLField("isContinuous")]
        public bool IsContinuous { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public XTERS232CommandDefinition()
        {
            ReadCommand = "ReadCommand";
            WriteCommand = "WriteCommand";
            // Scaling factor defaults to "100" when the configuration gives none.
            ScalingFactor = "100";
        }

        #endregion Public Constructor
    }

    public class DeviceStateDefinition : SOLRELIO.Configuration.ConfigurationElement
    {
        #region Public Properties

        /// <summary>
        /// This attribute will be used to get Priority
        /// defines the configured instances priority, 1 is first in order, 2 is second in order, and so on.
        /// </summary>
        [ConfigXMLField("priority")]
        public int Priority { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public DeviceStateDefinition()
        {
        }

        #endregion Public Constructor
    }

    /// <summary>
    /// This Index hides the base Index with the same XML field name, so the base property and this
    /// one are separate values.
    /// </summary>
    public class IndexCommandDefinition : XTERS232CommandDefinition
    {
        #region Public Properties

        /// <summary>
        /// This filed will be used to get Index
        /// Determines the position of the transfer unit within the response
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public IndexCommandDefinition()
        {
            ReadCommand = "IndexedReadCommand";
            WriteCommand = "IndexedWriteCommand";
        }

        #endregion Public Constructor
    }

    public class LogicalExpressionCommandDefinition : XTERS232CommandDefinition
    {
        public LogicalExpressionCommandDefinition()
        {
            ReadCommand = "LogicalExpressionReadCommand";
        }
    }

    /// <summary>
    /// Index here hides the base Index, so code that reads it through a base reference sees a
    /// separate value.
    /// </summary>
    public class NegativeByteCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Public Properties

        /// <summary>
        /// This filed will be used to get Index
        /// Determines the position of the transfer unit within the response
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public NegativeByteCommandDefinition()
        {
            ReadCommand = "NegativeByteReadCommand";
            WriteCommand = "NegativeByteWriteCommand";
        }

        #endregion Public Constructor
    }

    /// <summary>
    /// Only the write command is replaced; the read command stays as the composite integer read
    /// command set by the base constructor.
    /// </summary>
    public class PercentRangeOnlyWriteCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Public Properties

        /// <summary>
        /// This filed will be used to get Index
        /// Determines the position of the transfer unit within the response
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public PercentRangeOnlyWriteCommandDefinition()
        {
            WriteCommand = "PercentRangeOnlyWriteCommand";
        }

        #endregion Public Constructor
    }

    public class PercentRangeCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Public Properties

        /// <summary>
        /// This filed will be used to get Index
        /// Determines the position of the transfer unit within the response
        /// </summary>
        [ConfigXMLField("index")]
        public int Index { get; set; }

        #endregion Public Properties

        #region Public Constructor

        public PercentRangeCommandDefinition()
        {
            ReadCommand = "PercentRangeReadCommand";
            WriteCommand = "PercentRangeWriteCommand";
        }

        #endregion Public Constructor
    }

    public class VariableReadStateCommandDefinition : BitStateCommandDefinition
    {
        public VariableReadStateCommandDefinition()
        {
            ReadCommand = "VariableReadStateCommand";
        }
    }
}
