/*
 * Pairs an object ID with a DataTable, which the constructor creates empty so TableData starts
 * non-null.
 */
namespace Belreto.Lantavo.SEHAManager.Domain.Actuator.StringTable
{
    public class StringTableObject
    {
        public StringTableObject()
        {
            TableData = new System.Data.DataTable();
        }

        public int ObjectID { get; set; }
        public System.Data.DataTable TableData { get; set; }
    }
}
