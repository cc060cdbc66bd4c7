/*
 * Gives indexed access to a worksheet's columns. Each indexer read asks the worksheet handle for
 * Columns(index) again and wraps the result in a new Column, so nothing is cached.
 */
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class Columns
    {
        internal object comObject;
        private Worksheet worksheet;

        public Columns(Worksheet worksheet)
        {
            this.worksheet = worksheet;
        }

        public Column this[int index]
        {
            get
            {
                return new Column(worksheet.comObject.GetType().InvokeMember("Columns",
                   BindingFlags.GetProperty,
                   null, worksheet.comObject, new object[] { index }));
            }
        }
    }
}
