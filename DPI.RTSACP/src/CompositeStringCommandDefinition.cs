/*
 * Composite integer definition whose constructor overwrites the composite-integer command names
 * with the composite-string ones; the bit-item list, MaskValue and UpdateCompositeItemDefinitions
 * come unchanged from CompositeIntegerCommandDefinition.
 */
namespace SOLRELIO.RTSACP
{
    #region CompositeStringCommandDefinition

    public class CompositeStringCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="CompositeStringCommandDefinition"/> class.
        /// </summary>
        public CompositeStringCommandDefinition()
        {
            
            ReadCommand = @"CompositeStringReadCommand";
            WriteCommand = @"CompositeStringWriteCommand";
        }
        #endregion
    }

    #endregion
}
