/*
 * Supplies IGlobalInterfaceTable instances: each GetRunningObjectTable call returns a new
 * GlobalInterfaceTable.
 */
namespace SOLRELIO.DTM
{
    public class GlobalInterfaceTable : StdGlobalInterfaceTable
    {
        public override IGlobalInterfaceTable GetRunningObjectTable()
        {
            return (IGlobalInterfaceTable)new GlobalInterfaceTable();
        }
    }
}
