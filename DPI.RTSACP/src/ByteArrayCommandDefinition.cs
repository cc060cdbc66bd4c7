/*
 * Command definition using the byte-array read and write commands, with a MaskValue from XML and a
 * list of its BitItemDefinition children that stays null until UpdateCompositeItemDefinitions runs
 * or the setter assigns it.
 */
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;

namespace SOLRELIO.RTSACP
{
    public class ByteArrayCommandDefinition : RTSACPCommandDefinition
    {        
        private List<BitItemDefinition> _BitItemDefinitions = null;

        public List<BitItemDefinition> BitItemDefinitions
        {
            get { return _BitItemDefinitions; }
            set { _BitItemDefinitions = value; }
        }
        [ConfigXMLField("maskValue")]
        public int MaskValue { get; set; }
        #region Constructors

        public ByteArrayCommandDefinition()
        {
            ReadCommand = @"ByteArrayReadCommand";
            WriteCommand = @"ByteArrayWriteCommand";
        }

        #endregion
        /// <summary>
        /// Replaces the list on every call; children of other types are skipped and the GetChildren
        /// order is kept.
        /// </summary>
        public virtual void UpdateCompositeItemDefinitions()
        {
            _BitItemDefinitions = new List<BitItemDefinition>();

            GetChildren().ToList().ForEach(CP =>
            {
                if (CP is BitItemDefinition)
                {
                    _BitItemDefinitions.Add(CP as BitItemDefinition);
                }
            });
        }
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only this list is released here; when called with false the call goes straight
                // to the base.
                if (_BitItemDefinitions != null)
                {
                    _BitItemDefinitions.Clear();
                    _BitItemDefinitions = null;
                }
            }

            base.Dispose(isDisposable);
        }
    }      
}
