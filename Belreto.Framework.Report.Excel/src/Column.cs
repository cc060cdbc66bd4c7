/*
 * Holds a column handle passed in by the Columns indexer and exposes only a write-only
 * ColumnWidth, which is forwarded to that handle by a late-bound property set.
 */
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class Column
    {
        internal object comObject;

        internal Column(object comObject)
        {
            this.comObject = comObject;
        }

        public double ColumnWidth
        {
            set
            {
                comObject.GetType().InvokeMember("ColumnWidth",
                    BindingFlags.SetProperty, null, comObject,
                    new object[] { value });
            }
        }
    }
}
