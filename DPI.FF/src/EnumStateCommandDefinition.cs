using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.FF
{
    /// <summary>
    /// A Modbus-over-FF value shown as one of several states (StateItemDefinition children),
    /// each decided by bits of registers.
    /// </summary>
    public class EnumStateCommandDefinition : CompositeIntegerCommandDefinition
    {
        private List<StateItemDefinition> _EnumStateItems;

        public EnumStateCommandDefinition()
        {
            // Read command name used for this kind of definition.
            ReadCommand = "EnumStateItemReadCommand";
            this.DefaultState = string.Empty;
        }

        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        /// <summary>
        /// Null until UpdateCompositeItemDefinitions runs, and again after Dispose.
        /// </summary>
        public List<StateItemDefinition> EnumStateItems { get { return _EnumStateItems; } }

        /// <summary>
        /// Rebuilds the state list, and the bit items of all states with one bit item per
        /// register (the first met in state order).
        /// </summary>
        public override void UpdateCompositeItemDefinitions()
        {
            // Only StateItemDefinition children count; other child types are ignored.
            _EnumStateItems = GetChildren().OfType<StateItemDefinition>().ToList();

            BitItemDefinitions = new List<BitItemDefinition>();
            foreach (StateItemDefinition stateItem in _EnumStateItems.Where(S => S.Children != null))
            {
                // Every child of a state must be a BitItemDefinition, since the foreach casts each
                // one.
                foreach (BitItemDefinition bitItem in stateItem.GetChildren())
                {
                    if (BitItemDefinitions.Where(B => B.Register == bitItem.Register).FirstOrDefault() == null)
                    {
                        BitItemDefinitions.Add(bitItem);
                    }
                }
            }
        }

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable && _EnumStateItems != null)
            {
                _EnumStateItems.Clear();
                _EnumStateItems = null;
            }

            base.Dispose(isDisposable);
        }
    }
}
