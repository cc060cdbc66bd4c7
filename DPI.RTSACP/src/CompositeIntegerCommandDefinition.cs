/*
 * Base definition for composite integer items: the constructor replaces the
 * RTSACPCommandDefinition command names, MaskValue comes from XML, and
 * UpdateCompositeItemDefinitions gathers the BitItemDefinition children into BitItemDefinitions,
 * which the derived definitions in this namespace inherit.
 */
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;

namespace SOLRELIO.RTSACP
{
    #region CompositeIntegerCommandDefinition

    public class CompositeIntegerCommandDefinition : RTSACPCommandDefinition
    {
        #region Private Variables

        /// <summary>
        /// Null until UpdateCompositeItemDefinitions runs or the setter assigns it, so readers must
        /// handle null.
        /// </summary>
        private List<BitItemDefinition> _BitItemDefinitions = null;

        public List<BitItemDefinition> BitItemDefinitions
        {
            get { return _BitItemDefinitions; }
            set { _BitItemDefinitions = value; }
        }

        [ConfigXMLField("maskValue")]
        public int MaskValue { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="CompositeIntegerCommandDefinition"/> class.
        /// </summary>
        public CompositeIntegerCommandDefinition() {          
            ReadCommand = @"CompositeIntegerReadCommand";
            WriteCommand = @"CompositeIntegerWriteCommand";
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates composite item definition.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            // A fresh list on each call, so repeated calls do not duplicate entries, and a list
            // assigned through the setter is discarded.
            _BitItemDefinitions = new List<BitItemDefinition>();

            // ToList takes a snapshot of the children; only BitItemDefinition instances are added,
            // in child order.
            GetChildren().ToList().ForEach(CP =>
            {
                if (CP is BitItemDefinition)
                {
                    _BitItemDefinitions.Add(CP as BitItemDefinition);
                }
            });
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Releases the specified resources.
        /// </summary>
        /// <param name="isDisposable"></param>
        protected override void Dispose(bool isDisposable)
        {
            // The list is released only on explicit disposal; base.Dispose runs either way.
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

        #endregion
    }

    #endregion
}
