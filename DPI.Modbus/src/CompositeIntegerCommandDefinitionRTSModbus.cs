namespace SOLRELIO.Modbus
{
    using System;
    using System.Collections.Generic;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using System.Linq;

    /// <summary>
    /// Command definition for Composite Integer command
    /// </summary>
    public class CompositeIntegerCommandDefinitionRTSModbus : ModbusCommandDefinition
    {
        #region Instance Public Properties

        /// <summary>
        /// This field stays null until UpdateCompositeItemDefinitions runs, and it becomes null
        /// again after disposal.
        /// </summary>
        private List<BitItemDefinition> _CompositeItemDefinitions = null;

        /// <summary>
        /// Gets the itemdefinitions.
        /// </summary>
        public List<BitItemDefinition> BitItemDefinitions
        {
            get { return _CompositeItemDefinitions; }
            // The setter lets derived classes such as the enum state definition fill this list
            // with their own bit items.
            set { _CompositeItemDefinitions = value; }
        }
        #endregion Instance Public Properties

        /// <summary>
        /// Gets or sets the Mask value attribute of this command
        /// </summary>
        /// <value>
        /// The mask value.
        /// </value>
        [ConfigXMLFieldAttribute("maskValue")]
        public int MaskValue { get; set; }

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeIntegerCommandDefinitionRTSModbus"/> class.
        /// </summary>
        public CompositeIntegerCommandDefinitionRTSModbus()
            : base()
        {
            // Derived classes overwrite these command names in their own constructors, which run
            // after this one.
            ReadCommand = "CompositeIntegerReadCommandRTSModbus";
            WriteCommand = "CompositeIntegerWriteCommandRTSModbus";
        }
        #endregion Constructor/Destructor

        /// <summary>
        /// Updates the composite item definitions.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            _CompositeItemDefinitions = new List<BitItemDefinition>();

            // Only direct children of type BitItemDefinition are collected; nested children are
            // not searched.
            var CIRegs = (from def in GetChildren() select def).ToList();

            CIRegs.ForEach(CP =>
                { if (CP is BitItemDefinition) _CompositeItemDefinitions.Add(CP as BitItemDefinition); });
        }
        #region IDisposable Overriden Functions

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            // The list is released only on explicit disposal, before the base class disposes of
            // its own resources.
            if (isDisposable && _CompositeItemDefinitions != null)
            {
                _CompositeItemDefinitions.Clear();
                _CompositeItemDefinitions = null;
            }

            //call base class implementation
            base.Dispose(isDisposable);
        }
        #endregion IDisposable Overriden Functions
    }
}
