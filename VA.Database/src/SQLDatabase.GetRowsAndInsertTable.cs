/*
 * Reads, inserts and deletes rows in a database through helper calls shared by the rest of the
 * partial class, such as GetAdapter, GetCommand, OpenConnection and CloseConnection. The two
 * GetRows overloads build a SELECT from a table name and a filter, fill a DataSet, and return the
 * rows of its first table. InsertTable matches a positional list of string values to the columns
 * of an existing table in column order and binds each as a named parameter, converting an image
 * column through GetValue and GetImage. The DeleteReferencedTag overloads run one parameterised
 * DELETE per listed table on a single opened connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlServerCe;
using System.Drawing;
using System.IO;
using System.Linq;
using SOLRELIO;
using SOLRELIO.Core;

namespace PRINENOR.Database
{
    public partial class SQLDatabase : DPIBase
    {
        /// <summary>
        /// Selects the rows of tableName whose columnName equals primaryKey, compared as a quoted
        /// literal; a DatasetType other than None also requires that enum's integer value in the
        /// DatasetType column. For example, primaryKey 7 with a datasetType whose value is 2 gives
        /// WHERE col='7' AND DatasetType='2'.
        /// </summary>
        public List<DataRow> GetRows(string tableName, string columnName, int primaryKey,
            DatasetType datasetType = DatasetType.None)
        {
            var dataRows = new List<DataRow>();
            var dataset = new DataSet();
            var strQuery = string.Empty;
            if (datasetType == DatasetType.None)
            {
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}'", tableName, columnName, primaryKey);
            }
            else
            {
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND DatasetType='{3}'", tableName,
                    columnName,
                    primaryKey, (int)datasetType);
            }

            // The adapter is disposed at the end of the using block, and the connection is opened
            // only around Fill, because the filled DataSet keeps the rows in memory after it is
            // closed.
            var sqlAdapter = GetAdapter(strQuery);

            using (sqlAdapter)
            {
                using dynamic sqlCommandBuilder = GetCommandBuilder(sqlAdapter);
                OpenConnection();
                sqlAdapter.Fill(dataset);
                CloseConnection();
                foreach (DataRow row in dataset.Tables[0].Rows)
                {
                    if (row[columnName] != null)
                    {
                        dataRows.Add(row);
                    }
                }
            }

            return dataRows;
        }

        /// <summary>
        /// Follows the same flow as the overload above, but the caller supplies the whole WHERE
        /// clause. mandatoryColumnName must exist in the result, or the row indexer throws.
        /// </summary>
        public List<DataRow> GetRows(string tableName, string mandatoryColumnName, string conditionalStatement)
        {
            var dataRows = new List<DataRow>();
            var dataset = new DataSet();
            var strQuery = string.Format("SELECT * FROM {0} WHERE {1}", tableName, conditionalStatement);
            var sqlAdapter = GetAdapter(strQuery);
            using (sqlAdapter)
            {
                using dynamic sqlCommandBuilder = GetCommandBuilder(sqlAdapter);
                OpenConnection();
                sqlAdapter.Fill(dataset);
                CloseConnection();
                foreach (DataRow row in dataset.Tables[0].Rows)
                {
                    if (row[mandatoryColumnName] != null)
                    {
                        dataRows.Add(row);
                    }
                }
            }

            return dataRows;
        }

        /// <summary>
        /// Finds a tag by name, ignoring case because both sides go through ToLower, and returns
        /// the TagKey of the first matching Tag row. It returns 0 when the table is missing or
        /// empty or has no match. The key passes through Convert.ToInt16, so a TagKey outside the
        /// 16-bit range throws.
        /// </summary>
        public int CheckForTag(string tagName)
        {
            var table = GetDataTable("Tag");
            if (table == null || table.Rows.Count == 0)
            {
                return 0;
            }

            if (table.Select().Any(row => row["Tag"].ToString().ToLower().Equals(tagName.ToLower())))
            {
                return Convert.ToInt16(table.Select()
                    .Where(row => row["Tag"].ToString().ToLower().Equals(tagName.ToLower())).First()["TagKey"]);
            }

            return 0;
        }

        public void InsertTable(string tableName, List<string> values)
        {
            var sqlText = new System.Text.StringBuilder();
            var dataTable = GetDataTable(tableName);
            // Without a schema nothing is inserted, and the method returns without error.
            if (dataTable == null)
            {
                return;
            }

            sqlText.Append(string.Format("INSERT INTO {0} (", tableName));
            int i = 0;
            foreach (DataColumn column in dataTable.Columns)
            {
                // The column at index values.Count - 1 ends the list without a separator. An empty
                // values list never matches here, so every column is listed.
                if (i == values.Count - 1)
                {
                    sqlText.Append(string.Format("{0}", column.ColumnName));
                    break;
                }

                i++;
                if (tableName.Equals("Tag") && column.ColumnName.Equals("TagKey"))
                {
                }
                else
                {
                    sqlText.Append(string.Format("{0}, ", column.ColumnName));
                }
            }

            // When the loop ran past the last column without breaking, the text ends in ", ". The
            // comma two characters from the end is then removed, which leaves a space before the
            // closing parenthesis.
            if (sqlText.ToString((sqlText.Length - 2), 1).EndsWith(","))
            {
                sqlText.Remove((sqlText.Length - 2), 1);
            }

            i = 0;
            sqlText.Append(") VALUES (");
            // Placeholders use the same counting as the column list, so each @name lines up with
            // the column named above.
            foreach (DataColumn column in dataTable.Columns)
            {
                if (i == values.Count - 1)
                {
                    sqlText.Append(string.Format("@{0}", column.ColumnName));
                    break;
                }

                i++;
                if (tableName.Equals("Tag") && column.ColumnName.Equals("TagKey"))
                {
                }
                else
                {
                    sqlText.Append(string.Format("@{0}, ", column.ColumnName));
                }
            }

            if (sqlText.ToString((sqlText.Length - 2), 1).EndsWith(","))
            {
                sqlText.Remove((sqlText.Length - 2), 1);
            }


            sqlText.Append(")");
            var cmdText = sqlText.ToString();
            using dynamic sqlCommand = GetCommand(cmdText);
            i = 0;
            // Binding walks the columns again. The skipped TagKey still advances i, so later
            // columns read their own index, and the loop stops once values runs out.
            foreach (DataColumn column in dataTable.Columns)
            {
                if (tableName.Equals("Tag") && column.ColumnName.Equals("TagKey"))
                {
                    i++;
                    continue;
                }

                object param = DBNull.Value;
                if (values.Count <= i)
                {
                    break;
                }

                param = values[i];

                // An empty icon value gets a parameter created with SqlDbType.Image and a DBNull
                // value instead of going through GetValue.
                if (column.ColumnName.Equals("CustomIconNumber") && string.IsNullOrEmpty(param.ToString()))
                {
                    dynamic p = GetParameter(column.ColumnName, SqlDbType.Image);
                    p.Value = DBNull.Value;
                    sqlCommand.Parameters.Add(p);
                }
                else
                {
                    sqlCommand.Parameters.AddWithValue("@" + column.ColumnName, GetValue(column, param.ToString()));
                }

                i++;
            }

            // The connection is held open only for the single ExecuteNonQuery.
            OpenConnection();
            sqlCommand.ExecuteNonQuery();
            CloseConnection();
        }

        /// <summary>
        /// Null or empty text becomes DBNull. For a Byte[] column named CustomIconNumber, the text
        /// is read as Base64 image data and re-saved in the image's own format. Any other column
        /// gets the string unchanged, and so does the icon column if the image cannot be decoded.
        /// </summary>
        private object GetValue(DataColumn dataColumn, string actualValue)
        {
            if (actualValue == null || string.IsNullOrEmpty(actualValue.ToString()))
            {
                return DBNull.Value;
            }

            object value = actualValue;
            if (dataColumn.DataType.Name == "Byte[]" && dataColumn.ColumnName.Equals("CustomIconNumber"))
            {
                var image = GetImage(actualValue);
                if (image != null)
                {
                    using (var stream = new MemoryStream())
                    {
                        image.Save(stream, image.RawFormat);
                        value = stream.ToArray();
                    }
                }
            }
            else
            {
                value = actualValue;
            }

            return value;
        }

        /// <summary>
        /// Malformed Base64, or bytes that are not an image, are logged and yield null instead of
        /// throwing.
        /// </summary>
        private Image GetImage(string imageValue)
        {
            Image image = null;
            try
            {
                var imageBytes = Convert.FromBase64String(imageValue);
                // The MemoryStream is left undisposed, because a GDI+ Bitmap built from a stream
                // needs that stream for as long as the image is used.
                image = new Bitmap(new MemoryStream(imageBytes));
            }
            catch (Exception ex)
            {
                Log.ErrorException("SQLDatabase::GetImage::" + ex.Message, ex);
            }

            return image;
        }

        /// <summary>
        /// Deletes, from each listed table, the rows whose refColumnName equals primaryKey. A null
        /// key is bound as an empty string, so it matches empty values but not NULLs.
        /// </summary>
        public void DeleteReferencedTag(string primaryKey, string refColumnName, List<string> tables)
        {
            OpenConnection();
            foreach (string table in tables)
            {
                var strQuery = string.Format("Delete FROM {0} WHERE {1}=@primaryKey", table, refColumnName);
                var cmd = GetCommand(strQuery);
                using (cmd)
                {
                    cmd.Parameters.AddWithValue("@primaryKey", primaryKey ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
            }

            CloseConnection();
        }

        /// <summary>
        /// A row is deleted only when both columns match their keys, and each null key is again
        /// bound as an empty string.
        /// </summary>
        public void DeleteReferencedTag(string primaryKey1, string PrimaryColumnName1, string primaryKey2,
            string PrimaryColumnName2,
            List<string> tables)
        {
            OpenConnection();
            foreach (string table in tables)
            {
                var strQuery = string.Format("Delete FROM {0} WHERE {1}=@primaryKey1 AND {2}=@primaryKey2", table,
                    PrimaryColumnName1,
                    PrimaryColumnName2);
                var cmd = GetCommand(strQuery);
                using (cmd)
                {
                    cmd.Parameters.AddWithValue("@primaryKey1", primaryKey1 ?? string.Empty);
                    cmd.Parameters.AddWithValue("@primaryKey2", primaryKey2 ?? string.Empty);
                    cmd.ExecuteNonQuery();
                }
            }

            CloseConnection();
        }
    }
}
