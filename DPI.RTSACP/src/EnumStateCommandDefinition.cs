using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    #region EnumStateCommandDefinition

    /// <summary>
    /// Enumerated state definition; the bit items come from the children of each state item.
    /// </summary>
    public class EnumStateCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Private Variables

        private List<StateItemDefinition> _EnumStateItems = null;

        #endregion

        #region Public Properties

        /// <summary>
        /// Default state; must match the name of one of the state items.
        /// </summary>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        /// <summary>
        /// Null until UpdateCompositeItemDefinitions runs.
        /// </summary>
        public List<StateItemDefinition> EnumStateItems { get { return _EnumStateItems; } }

        #endregion

        #region Constructors

        public EnumStateCommandDefinition()
        {
            // Items of this kind are read through EnumStateItemReadCommand.
            ReadCommand = @"EnumStateItemReadCommand";
            DefaultState = string.Empty;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds the state item list and the bit items beneath the state items, each bit number once.
        /// </summary>
        public override void UpdateCompositeItemDefinitions()
        {
            // Rebuilt from scratch, so repeated calls do not accumulate states.
            _EnumStateItems = new List<StateItemDefinition>();

            this.GetChildren().ToList().ForEach(CP =>
            {
                // Children that are not state items are left out.
                if (CP is StateItemDefinition)
                {
                    _EnumStateItems.Add(CP as StateItemDefinition);
                }
            });

            // The bit items come from beneath the states, not from this item's own children.
            this.BitItemDefinitions = new List<BitItemDefinition>();

            _EnumStateItems.ForEach(EI =>
            {
                if (EI.Children != null)
                {
                    foreach (IConfigurationElement CI in EI.GetChildren())
                    {
                        // Every child of a state item must be a BitItemDefinition; any other type
                        // throws here.
                        var BI = (BitItemDefinition)CI;
                        // The first state that lists a bit number wins; later bits with the same
                        // number are ignored even when their other fields differ.
                        if (BitItemDefinitions.Where(CP => CP.Number == BI.Number).FirstOrDefault() == null)
                            BitItemDefinitions.Add(BI);
                    }
                }
            });
        }

        #endregion

        #region Protected Methods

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

        #endregion
    }

    #endregion
}
