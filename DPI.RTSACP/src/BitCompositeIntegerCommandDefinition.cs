/*
 * Composite integer definition whose constructor overwrites both command names, which the
 * CompositeIntegerCommandDefinition constructor set first, with the bit-composite ones.
 */
using SOLRELIO.Common;

namespace SOLRELIO.RTSACP
{
    #region BitCompositeIntegerCommandDefinition

    public class BitCompositeIntegerCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Constructors

        public BitCompositeIntegerCommandDefinition()
        {
            ReadCommand = @"BitCompositeIntegerReadCommand";
            WriteCommand = @"BitCompositeIntegerWriteCommand";
        }

        #endregion
    }

    #endregion
}
