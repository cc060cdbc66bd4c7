using SOLRELIO.Configuration;

namespace SOLRELIO.RTSACP
{
    #region IndexCommandDefinition

    /// <summary>
    /// Writes its index value to the item named by its DataItem child before that item is read or
    /// written (the index is the base definition's "index" attribute).
    /// </summary>
    public class IndexCommandDefinition : RTSACPCommandDefinition
    {
        #region Constructors

        /// <summary>
        /// Only the write command is set here; ReadCommand is left as the base definition sets it.
        /// </summary>
        public IndexCommandDefinition() { WriteCommand = @"IndexedWriteCommand"; }

        #endregion
    }

    #endregion
}
