/*
 * Composite integer definition that replaces only the read command name, so WriteCommand stays
 * "CompositeIntegerWriteCommand".
 */
namespace SOLRELIO.RTSACP
{
    #region DateTimeCommandDefinition

    public class DateTimeCommandDefinition : CompositeIntegerCommandDefinition
    {
        #region Constructors

        public DateTimeCommandDefinition() { ReadCommand = @"DateTimeReadCommand"; }

        #endregion
    }

    #endregion
}
