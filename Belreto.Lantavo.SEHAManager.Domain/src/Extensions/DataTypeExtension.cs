/*
 * Extension helpers for three kinds of data: text values read from curves, tables exchanged as
 * text, and byte arrays exchanged as semicolon-separated numbers. Curve values are parsed
 * leniently, and failures become 0 rather than exceptions. ConvertObjectStringToDataTable reads
 * tab-separated text into an all-string DataTable, while ConvertObjectDataTableToString and
 * PrintToConsole write a table back out. ToExportationString and ToImportationBytesArray form a
 * pair that writes and reads a byte array as decimal numbers joined by ';'.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;

namespace Belreto.Lantavo.SEHAManager.Domain.Extensions {
    public static class DataTypeExtension {
        public static string CleanCurveString(this string curveString) {
            if (string.IsNullOrEmpty(curveString)) return "";
            return curveString.Replace("\r", "").Replace("\n","");
        }

        /// <summary>
        /// Returns null for null, empty or a lone "*". Otherwise both ',' and '.' are turned into
        /// the current culture's CurrencyDecimalSeparator before parsing, so "1,5" and "1.5" both
        /// give 1.5. Text that still fails to parse returns 0, not null.
        /// </summary>
        public static double? CurveStringToDouble(this string doubleString) {
            if (string.IsNullOrEmpty(doubleString)) return null;
            doubleString = doubleString.Trim();
            if (doubleString == "*") return null;
            doubleString = doubleString.Replace(",", Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator)
                .Replace(".", Thread.CurrentThread.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
            double result = 0;
            Double.TryParse(doubleString, out result);
            return result;
        }

        public static int CurveStringToInt32(this string intString) {
            if (string.IsNullOrEmpty(intString)) return 0;
            int result = 0;
            // A failed parse leaves result at 0, so invalid text and "0" give the same value.
            Int32.TryParse(intString, out result);
            return result;
        }

        /// <summary>
        /// The first non-empty line gives the column names, split on tabs, trimmed and all typed as
        /// string, and each later line becomes one row. Null input throws before the loop, and
        /// empty input gives a table with no columns.
        /// </summary>
        public static DataTable ConvertObjectStringToDataTable(this string objectString) {
            var tbl = new DataTable("table");

            string[] stringSplit = objectString.Split(new char[] {'\n'}, StringSplitOptions.RemoveEmptyEntries);

            Int32 rowNumber = 0;
            string[] columnsNameRowElements = null;
            string[] dataRowElements = null;
            // The lambda captures rowNumber and columnsNameRowElements, so the header parsed on
            // the first pass is still there for every later line.
            stringSplit.ToList().ForEach(row => {
                rowNumber += 1;
                try {
                    if (rowNumber == 1) {
                        columnsNameRowElements = row.Split(new char[] { '\t' });
                        columnsNameRowElements.ToList().ForEach(
                            columnName => {
                                tbl.Columns.Add(new DataColumn(columnName.Trim(), typeof(string)));
                            }
                        );
                        return;
                    }

                    dataRowElements = row.Split(new char[] { '\t' });
                    DataRow dataRow = tbl.NewRow();
                    // The header fixes the column count: missing trailing cells become "", extra
                    // cells are ignored, and square brackets are stripped from each value.
                    for (int counter = 0; counter < columnsNameRowElements.GetLength(0); counter++) {
                        if (dataRowElements.GetUpperBound(0) < counter) {
                            dataRow[counter] = "";
                            continue;
                        }
                        dataRow[counter] = dataRowElements[counter].Replace("[", "").Replace("]", "");
                    }
                    tbl.Rows.Add(dataRow);
                }
                catch {
                    // Any failure on a line, such as a duplicate column name, is rethrown as this
                    // single exception, without the original as its inner exception.
                    throw new ApplicationException("Invalid data table format");
                }
            });
            tbl.AcceptChanges();
            return tbl;
        }

        /// <summary>
        /// Each column is as wide as its longest cell text or header name, plus two spaces, and
        /// cells are centred between '|' characters. For one column "Id" holding 7, the width is
        /// 2+2=4, which gives "| Id |", then "=====", then "| 7  |".
        /// </summary>
        public static string ConvertObjectDataTableToString(this DataTable dataTable) {
            StringBuilder sb = new StringBuilder();

            // calculate the maximum length of each column
            int[] maxColumnLenght = new int[dataTable.Columns.Count];
            foreach (DataRow row in dataTable.Rows) {
                for (int i = 0; i < dataTable.Columns.Count; i++) {
                    int length = row[i].ToString().Length;
                    if (maxColumnLenght[i] < length) {
                        maxColumnLenght[i] = length;
                    }
                }
            }
            // check whether the header name requires more space than the column
            for (int i = 0; i < dataTable.Columns.Count; i++) {
                int length = dataTable.Columns[i].ColumnName.Length;
                if (maxColumnLenght[i] < length) {
                    maxColumnLenght[i] = length;
                }
            }

            // create the header line
            for (int i = 0; i < dataTable.Columns.Count; i++) {
                string columnName = dataTable.Columns[i].ColumnName;
                sb.Append("|" + PadCenter(columnName, maxColumnLenght[i] + 2));
            }
            // append closing char for the header line
            sb.Append("|" + "\n" + new string('=', sb.Length) + "\n");

            // create the data lines
            foreach (DataRow row in dataTable.Rows) {
                for (int i = 0; i < dataTable.Columns.Count; i++) {
                    string cell = row[i].ToString();
                    sb.Append("|" + PadCenter(cell, maxColumnLenght[i] + 2));
                }
                // append closing char of the row
                sb.Append("|" + "\n");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Puts half the spare space on the left, rounded down, and the rest on the right: "7" in
        /// width 4 has a difference of 3, so 1 space goes before it and 2 after.
        /// </summary>
        private static string PadCenter(string text, int maxLength) {
            int difference = maxLength - text.Length;
            return new string(' ', difference / 2) + text + new string(' ', (int)(difference / 2d + 0.5));
        }

        /// <summary>
        /// Array.Resize swaps in a longer array, so callers must use the return value. toAppend is
        /// copied starting at the old length: 3 bytes plus 2 gives length 5 with upper bounds 4 and
        /// 1, so the offset is 4-1=3.
        /// </summary>
        public static byte[] AppendByteArray(this byte[] destination, byte[] toAppend) {
            Array.Resize<byte>(ref destination, destination.GetLength(0) + toAppend.GetLength(0));
            Array.Copy(toAppend, 0, destination, destination.GetUpperBound(0) - toAppend.GetUpperBound(0), toAppend.GetLength(0));
            return destination;
        }

        public static byte[] CloneBytesArray(this byte[] sourceBytesArray) {
            byte[] destination = new byte[sourceBytesArray.GetLength(0)];
            Array.Copy(sourceBytesArray, 0, destination, 0, sourceBytesArray.GetLength(0));
            return destination;
        }

        /// <summary>
        /// Each byte is written in decimal with ';' between bytes and none after the last, so {1,
        /// 20} gives "1;20" and an empty array gives "".
        /// </summary>
        public static string ToExportationString(this byte[] sourceBytes) {
            string result = "";
            for (int i = 0; i < sourceBytes.GetLength(0); i++) {
                if (sourceBytes.GetLength(0) == 1 || i == sourceBytes.GetLength(0) - 1) {
                    result = result + Convert.ToString(sourceBytes[i]).ToString();
                    continue;
                }
                result = result + Convert.ToString(sourceBytes[i]).ToString() + ";";
            }
            return result;
        }

        // extensions for exportation / importation as `;` separated values string
        public static byte[] ToImportationBytesArray(this string importationString) {
            // Empty entries are dropped, so "1;;20" reads as two bytes. An entry that is not a
            // number from 0 to 255, such as "300", is caught and leaves 0 in its slot.
            string[] tempData = importationString.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] resultData;
            if (tempData.GetLength(0) == 1 && String.IsNullOrEmpty(tempData[0])) {
                resultData = new byte[0]; 
            } else {
                resultData = new byte[tempData.GetLength(0)];
                for (int i = 0; i < tempData.GetLength(0); i++) {
                    try {
                        resultData[i] = Convert.ToByte(tempData[i]);
                    }
                    catch { }
                }
            }
            return resultData;
        }

        public static void PrintToConsole(this DataTable dataTable) {
            foreach (DataColumn col in dataTable.Columns) {
                Console.Write(col.ColumnName);
                Console.Write("\t");
            }
            Console.WriteLine("");
            foreach (DataColumn col in dataTable.Columns) {
                Console.Write("-");
                Console.Write("\t");
            }
            Console.WriteLine("");
            foreach (DataRow r in dataTable.Rows) {
                foreach (DataColumn col in dataTable.Columns) {
                    Console.Write(r[col].ToString());
                    Console.Write("\t");
                }
                Console.WriteLine("");
            }
        }
    }
}
