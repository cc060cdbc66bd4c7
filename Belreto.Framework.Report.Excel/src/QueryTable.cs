/*
 * Adds a query table to a worksheet that loads SQL results into a destination range, then lets the
 * caller set two write-only options and refresh it. Construction itself adds the table, so each
 * new QueryTable creates another table on the sheet.
 */
using System;
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class QueryTable
    {
        internal object comObject;

        public QueryTable(QueryTables queryTables, string connectionString,
            Range range, string sql)
        {
            // The arguments follow Add's positional order: connection string, destination range
            // handle, then the SQL text.
            object[] parameters = new object[] { connectionString, range.comObject, sql };

            comObject = queryTables.comObject.GetType().InvokeMember("Add",
                      BindingFlags.InvokeMethod,
                      null, queryTables.comObject, parameters);

        }

        public CellInsertionMode RefreshStyle {
            set
            {
                comObject.GetType().InvokeMember("RefreshStyle",
                      BindingFlags.SetProperty,
                      null, comObject, new object[] { value });
            }
        }

        public bool FieldNames
        {
            set
            {
                comObject.GetType().InvokeMember("FieldNames",
                      BindingFlags.SetProperty,
                      null, comObject, new object[] { value });
            }
        }

        public void Refresh()
        {
            // The single false argument is the BackgroundQuery flag, so the call returns only
            // after the data has been fetched.
            comObject.GetType().InvokeMember("Refresh",
                      BindingFlags.InvokeMethod,
                      null, comObject, new object[] { false });
        }
    }
}
