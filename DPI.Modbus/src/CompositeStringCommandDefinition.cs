/*
 * Same as the composite integer definition, including mask and bit items, but names the string
 * read and write commands.
 */
using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    public class CompositeStringCommandDefinition : CompositeIntegerCommandDefinition
    {
        public CompositeStringCommandDefinition()
        {
            this.ReadCommand = "CompositeStringReadCommand";
            this.WriteCommand = "CompositeStringWriteCommand";
        }
    }
}
