using System.Collections.Generic;
using System.Linq;

using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// The enum State Command Definition
    /// </summary>
    public class EnumStateCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Public
        #region fields
        /// <summary>
        /// Gets or sets the default state.
        /// </summary>
        /// <value>The default state.</value>
        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        /// <summary>
        /// Gets the enum state item.
        /// </summary>
        /// <value>The enum state item.</value>
        public List<StateItemDefinition> EnumStateItems { get { return _EnumStateItems; } }
        #endregion fields
        #region Constructors
        /// <summary>
        /// EnumStateCommandDefinition constructor
        /// </summary>
        public EnumStateCommandDefinition()
        {
            // Names the read command used for this definition in place of the base one.
            ReadCommand = "EnumStateItemReadCommand";
            this.DefaultState = string.Empty;
        }
        #endregion Constructors

        /// <summary>
        /// Updates the composite item definitions
        /// </summary>
        public override void UpdateCompositeItemDefinitions()
        {
            // Rebuilt on every call, so repeated calls replace rather than append.
            _EnumStateItems = new List<StateItemDefinition>();
            // Only StateItemDefinition children are kept; other children are ignored.
            GetChildren().ToList().ForEach(CP =>
            {
                if (CP is StateItemDefinition)
                {
                    _EnumStateItems.Add(CP as StateItemDefinition);
                }
            });

            BitItemDefinitions = new List<BitItemDefinition>();
            _EnumStateItems.ForEach(EI =>
            {
                if (EI.Children != null)
                {
                    // Each child of a state item is cast to BitItemDefinition, so any other child
                    // type throws.
                    foreach (BitItemDefinition BI in EI.GetChildren())
                    {
                        // Keeps one bit item per register, the first met in state order; later
                        // bits on the same register are dropped from this list.
                        if (BitItemDefinitions.Where(CP => CP.Register == BI.Register).FirstOrDefault() == null)
                        {
                            BitItemDefinitions.Add(BI);
                        }
                    }
                }
            });
        }
        #region Protected
        #region Asbtract methods
        /// <summary>
        /// Dispose true or false if componenet is disposable
        /// </summary>
        /// <param name="isDisposable">boolean value to detemine if component is disposable</param>
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && _EnumStateItems != null)
            {
                _EnumStateItems.Clear();
                _EnumStateItems = null;
            }

            base.Dispose(isDisposable);
        }
        #endregion Asbtract methods
        #endregion Protected
        #region Private
        #region Fields
        private List<SOLRELIO.Common.StateItemDefinition> _EnumStateItems;
        #endregion Fields
        #endregion Private
        #endregion Public
    }


}
