/*
 * Describes a Modbus item built from bit-level child definitions. UpdateCompositeItemDefinitions
 * gathers the BitItemDefinition children into BitItemDefinitions. That list is null until the
 * method or the setter fills it, and Dispose empties and drops it before the base cleanup.
 */
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    public class CompositeIntegerCommandDefinition : ModbusCommandDefinition
    {

        public CompositeIntegerCommandDefinition()
        {
            // The base constructor runs first and sets the plain command names, and these
            // assignments replace them.
            this.ReadCommand = "CompositeIntegerReadCommand";
            this.WriteCommand = "CompositeIntegerWriteCommand";
        }

        [ConfigXMLField("maskValue")]
        public int MaskValue{ get; set; }

        #region Functions

        public virtual void UpdateCompositeItemDefinitions()
        {
            // A new list is built on each call, so calling again after the children change
            // replaces entries rather than duplicating them; children of other types are skipped.
            _CompositeItemDefinitions = new List<BitItemDefinition>();
            this.GetChildren().ToList().ForEach(CP =>
            {
                if (CP is BitItemDefinition)
                {
                    _CompositeItemDefinitions.Add(CP as BitItemDefinition);
                }

            });
        }
        #endregion

        #region Member Variables

        private List<BitItemDefinition> _CompositeItemDefinitions;
        public List<BitItemDefinition> BitItemDefinitions { get { return _CompositeItemDefinitions; } set { _CompositeItemDefinitions = value; } }
        #endregion

        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (_CompositeItemDefinitions != null)
                {
                    _CompositeItemDefinitions.Clear();
                    _CompositeItemDefinitions = null;
                }
            }
            base.Dispose(isDisposable);
        }
    }
}
