/*
 * Renders a DataTable as tab-separated text: first a line of column names, then one line per row,
 * with each value formatted by AppendFormat.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;

namespace Belreto.Lantavo.SEHAManager.Domain.Extensions {
    public static class DataTableExtension {
        /// <summary>
        /// Restituisce la tabella come testo separato da tabulazioni, una riga per record
        /// </summary>
        /// <param name="dt"></param>
        public static string ToPrintableString(this DataTable dt) {
            var result = new StringBuilder();
            // Every name and value is followed by a tab, so each line ends with a tab before its
            // newline; a table without rows yields only the header line.
            dt.Columns.Cast<DataColumn>().ToList().ForEach(column => result.AppendFormat("{0}\t", column.ColumnName));
            result.Append(Environment.NewLine);
            dt.Rows.Cast<DataRow>().ToList()
              .ForEach(dataRow => { 
                  dt.Columns.Cast<DataColumn>().ToList()
                    .ForEach(column => result.AppendFormat("{0}\t", dataRow[column]));
                  result.Append(Environment.NewLine);
              });
            
            return result.ToString();
        }
    }
}
