/*
 * Fetches a worksheet's query table collection once in the constructor. Add passes this wrapper to
 * the QueryTable constructor, which calls Add on the stored collection handle.
 */
using System;
using System.Reflection;

namespace Belreto.Framework.Report.Excel
{
    public class QueryTables
    {
        internal object comObject;

        public QueryTables(Worksheet worksheet)
        {
            comObject = worksheet.comObject.GetType().InvokeMember("QueryTables",
                                BindingFlags.GetProperty,
                                 null, worksheet.comObject, null);

        }

        public QueryTable Add(string connectionString, 
                              Range range, string sql) {
            return new QueryTable(this, connectionString, range, sql);
        }
        
    }
}
