namespace SOLRELIO.Modbus
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;

    /// <summary>
    /// Command definition for enum state command
    /// </summary>
    public class EnumStateCommandDefinitionRTSModbus : CompositeIntegerCommandDefinitionRTSModbus
    {
        #region Instance Private Data Members

        /// <summary>
        /// The state items
        /// </summary>
        private List<StateItemDefinition> _EnumStateItems = null;
        #endregion Instance Private Data Members

        /// <summary>
        /// Gets or sets the Default State attribute of this command
        /// </summary>
        /// <value>
        /// The default state.
        /// </value>
        [ConfigXMLFieldAttribute("defaultState")]
        public String DefaultState { get; set; }

        #region Instance Public Properties

        /// <summary>
        /// Gets the enum state items.
        /// </summary>
        public List<StateItemDefinition> EnumStateItems
        {
            get { return _EnumStateItems; }
        }
        #endregion Instance Public Properties

        #region Constructor/Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumStateCommandDefinitionRTSModbus"/> class.
        /// </summary>
        public EnumStateCommandDefinitionRTSModbus()
        {
            ReadCommand = "EnumStateItemReadCommandRTSModbus";
            DefaultState = string.Empty;
        }
        #endregion Constructor/Destructor

        /// <summary>
        /// Updates the composite item definitions.
        /// </summary>
        public override void UpdateCompositeItemDefinitions()
        {
            // Each call builds new lists, so calling this again after the children change will not
            // leave duplicate entries.
            this._EnumStateItems = new List<StateItemDefinition>();

            // Update top level enum state item
            var definitions = (from def in GetChildren()
                               select def).ToList();

            definitions.ForEach(CP =>
            {
                // Only StateItemDefinition children count as enum states; children of any other
                // type are skipped.
                if (CP is StateItemDefinition)
                {
                    this._EnumStateItems.Add(CP as StateItemDefinition);
                }
            });

            BitItemDefinitions = new List<BitItemDefinition>();

            //Update top level bit item
            _EnumStateItems.ForEach(EI =>
                {
                    // The foreach cast assumes every child of a state item is a BitItemDefinition;
                    // any other type would throw InvalidCastException.
                    if (EI.Children != null)
                    {
                        //Update bit item definition
                        foreach (BitItemDefinition BI in EI.GetChildren())
                        {
                            // Bit items are made unique by Register, so when several states point
                            // at the same register, only the first one found is kept.
                            if (BitItemDefinitions.Where(CP => CP.Register == BI.Register).FirstOrDefault() == null)
                            {
                                BitItemDefinitions.Add(BI);
                            }
                        }
                    }
                });
        }
        #region IDisposable Overriden Functions

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        protected override void Dispose(bool isDisposable)
        {
            // The list is cleared and dropped only on explicit disposal; the base class then
            // releases its own resources.
            if (isDisposable && _EnumStateItems != null)
            {
                _EnumStateItems.Clear();
                _EnumStateItems = null;
            }

            //call base class implementation
            base.Dispose(isDisposable);
        }
        #endregion IDisposable Overriden Functions
    }
}
