using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// A Modbus-over-HART value composed of bit fields of other registers (BitItemDefinition
    /// children).
    /// </summary>
    public class CompositeIntegerCommandDefinition : ModbusOverHartCommandDefinition
    {
        private List<BitItemDefinition> _CompositeItemDefinitions;

        public CompositeIntegerCommandDefinition()
        {
            this.ReadCommand = "CompositeIntegerReadCommand";
        }

        /// <summary>
        /// The read command applies this mask only when it is above zero.
        /// </summary>
        [ConfigXMLField("maskValue")]
        public int MaskValue { get; set; }

        /// <summary>
        /// This is null until UpdateCompositeItemDefinitions runs or a value is set.
        /// </summary>
        public List<BitItemDefinition> BitItemDefinitions { get { return _CompositeItemDefinitions; } set { _CompositeItemDefinitions = value; } }

        /// <summary>
        /// Rebuilds the list from the direct children that are BitItemDefinition, in their order.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            // Children of other types are left out. With no BitItemDefinition children the list is
            // empty, not null.
            _CompositeItemDefinitions = this.GetChildren().OfType<BitItemDefinition>().ToList();
        }

        protected override void Dispose(bool isDisposable)
        {
            // Afterwards BitItemDefinitions reads null, and a later call to
            // UpdateCompositeItemDefinitions builds it again.
            if (isDisposable && _CompositeItemDefinitions != null)
            {
                _CompositeItemDefinitions.Clear();
                _CompositeItemDefinitions = null;
            }
            base.Dispose(isDisposable);
        }
    }
}
