// Stand-in for SQL Server Compact 4.0 (System.Data.SqlServerCe.dll): the parts of its SQL
// dialect that SQLite lacks, done over SQLite: the INFORMATION_SCHEMA views, IDENTITY columns,
// case-insensitive text columns, ALTER TABLE ... ADD CONSTRAINT and ALTER COLUMN.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    internal static class SqlCeDialect
    {
        private const string Tables = "(SELECT name AS TABLE_NAME, 'TABLE' AS TABLE_TYPE FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%')";
        /// <summary>
        /// These views give only the columns listed here. The INFORMATION_SCHEMA views of SQL
        /// Server Compact have more, such as ORDINAL_POSITION and IS_NULLABLE.
        /// </summary>
        private const string Columns = "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.type AS DATA_TYPE FROM sqlite_master AS m JOIN pragma_table_info(m.name) AS p WHERE m.type = 'table' AND m.name NOT LIKE 'sqlite%')";

        /// <summary>
        /// Seed and increment are dropped, so rows are numbered from 1 in steps of 1. SQL Server
        /// Compact honours IDENTITY(seed, increment). A bigint IDENTITY column is not matched here.
        /// </summary>
        private static readonly Regex _Identity = new Regex(@"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", RegexOptions.IgnoreCase);
        // Text types compare without regard to case in SQL Server Compact's default collation.
        private static readonly Regex _TextType = new Regex(@"\b(nvarchar|nchar|ntext|varchar|char|text)\b(\s*\(\s*\d+\s*\))?", RegexOptions.IgnoreCase);
        private static readonly Regex _AddConstraint = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ADD\s+CONSTRAINT\s+\[?(\w+)\]?\s+(.+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _AlterColumn = new Regex(@"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ALTER\s+COLUMN\s+\[?(\w+)\]?\s*(.+?)\s*;?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex _CreateOrAdd = new Regex(@"^\s*(CREATE\s+TABLE|ALTER\s+TABLE\s+\S+\s+ADD)\b", RegexOptions.IgnoreCase);

        /// <summary>
        /// Translates one statement to SQLite.
        /// </summary>
        public static string Translate(string commandText)
        {
            if (string.IsNullOrEmpty(commandText))
            {
                return commandText;
            }
            string text = Regex.Replace(commandText, @"\bINFORMATION_SCHEMA\.TABLES\b", Tables, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\bINFORMATION_SCHEMA\.COLUMNS\b", Columns, RegexOptions.IgnoreCase);
            if (_CreateOrAdd.IsMatch(text))
            {
                text = TranslateColumnTypes(text);
            }
            return text;
        }

        private static string TranslateColumnTypes(string definition)
        {
            // An IDENTITY column numbers its rows by itself from the first insert on; in SQLite only
            // the row id column does that.
            string text = _Identity.Replace(definition, "INTEGER PRIMARY KEY AUTOINCREMENT");
            return _TextType.Replace(text, m => m.Value + " COLLATE NOCASE");
        }

        /// <summary>
        /// Runs ALTER TABLE ... ADD CONSTRAINT and ALTER TABLE ... ALTER COLUMN, which SQLite does
        /// not have, by rebuilding the table with the changed definition and copying its rows.
        /// Returns false for any other statement.
        /// </summary>
        public static bool TryRunAlterTable(SqliteConnection connection, string commandText, out int affected)
        {
            affected = 0;
            if (string.IsNullOrEmpty(commandText))
            {
                return false;
            }

            Match addConstraint = _AddConstraint.Match(commandText);
            Match alterColumn = _AlterColumn.Match(commandText);
            if (!addConstraint.Success && !alterColumn.Success)
            {
                return false;
            }

            string table = addConstraint.Success ? addConstraint.Groups[1].Value : alterColumn.Groups[1].Value;
            string createText = GetCreateText(connection, table);
            int open = createText.IndexOf('(');
            int close = createText.LastIndexOf(')');
            List<string> parts = SplitDefinitions(createText.Substring(open + 1, close - open - 1));

            if (addConstraint.Success)
            {
                string name = addConstraint.Groups[2].Value;
                string constraint = addConstraint.Groups[3].Value;
                if (Regex.IsMatch(createText, @"CONSTRAINT\s+\[?" + Regex.Escape(name) + @"\]?\s", RegexOptions.IgnoreCase))
                {
                    throw new SqlCeException("A constraint with the same name already exists. [ Constraint name = " + name + " ]");
                }
                Match primaryKey = Regex.Match(constraint, @"^PRIMARY\s+KEY\s*\(\s*\[?(\w+)\]?\s*\)\s*$", RegexOptions.IgnoreCase);
                if (Regex.IsMatch(constraint, @"^PRIMARY\s+KEY", RegexOptions.IgnoreCase) && Regex.IsMatch(createText, @"CONSTRAINT\s+\[?\w+\]?\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase))
                {
                    throw new SqlCeException("The table already has a primary key. [ Table name = " + table + " ]");
                }
                if (primaryKey.Success && parts.Exists(p => Regex.IsMatch(p, @"^\[?" + Regex.Escape(primaryKey.Groups[1].Value) + @"\]?\s+INTEGER\s+PRIMARY\s+KEY\s+AUTOINCREMENT", RegexOptions.IgnoreCase)))
                {
                    // The key of an IDENTITY column, which already is the row id key here: the
                    // constraint keeps its name and its uniqueness.
                    parts.Add("CONSTRAINT [" + name + "] UNIQUE (" + primaryKey.Groups[1].Value + ")");
                }
                else if (Regex.IsMatch(constraint, @"^PRIMARY\s+KEY", RegexOptions.IgnoreCase) && Regex.IsMatch(createText, @"PRIMARY\s+KEY\s+AUTOINCREMENT", RegexOptions.IgnoreCase))
                {
                    throw new SqlCeException("The table already has a primary key. [ Table name = " + table + " ]");
                }
                else
                {
                    parts.Add("CONSTRAINT [" + name + "] " + constraint);
                }
            }
            else
            {
                string column = alterColumn.Groups[2].Value;
                int index = parts.FindIndex(p => Regex.IsMatch(p, @"^\s*\[?" + Regex.Escape(column) + @"\]?(\s|$)", RegexOptions.IgnoreCase));
                if (index < 0)
                {
                    throw new SqlCeException("The column name is not valid. [ Column name = " + column + " ]");
                }
                parts[index] = TranslateColumnTypes("ALTER TABLE x ADD [" + column + "] " + alterColumn.Groups[3].Value).Substring("ALTER TABLE x ADD ".Length);
            }

            Rebuild(connection, table, "CREATE TABLE [" + table + "] (" + string.Join(", ", parts) + ")");
            return true;
        }

        private static string GetCreateText(SqliteConnection connection, string table)
        {
            using (var command = new SqliteCommand("SELECT sql FROM sqlite_master WHERE type = 'table' AND name = @name COLLATE NOCASE", connection))
            {
                command.Parameters.Add(new SqliteParameter("@name", table));
                string text = command.ExecuteScalar() as string;
                if (text == null)
                {
                    throw new SqlCeException("The specified table does not exist. [ " + table + " ]");
                }
                return text;
            }
        }

        /// <summary>
        /// Splits a table body at the commas outside parentheses and quotes.
        /// </summary>
        private static List<string> SplitDefinitions(string body)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in body)
            {
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                }
                else if (c == '\'' || c == '"')
                {
                    quote = c;
                }
                else if (c == '[')
                {
                    quote = ']';
                }
                else if (c == '(')
                {
                    depth++;
                }
                else if (c == ')')
                {
                    depth--;
                }
                else if (c == ',' && depth == 0)
                {
                    parts.Add(current.ToString().Trim());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.ToString().Trim().Length > 0)
            {
                parts.Add(current.ToString().Trim());
            }
            return parts;
        }

        /// <summary>
        /// The table rebuild that SQLite documents for schema changes: a new table with the new
        /// definition, the rows copied over, the old table dropped and the new one renamed, in one
        /// transaction with foreign keys off; a failure (e.g. a duplicate key) leaves the table as
        /// it was.
        /// </summary>
        private static void Rebuild(SqliteConnection connection, string table, string createText)
        {
            string temporary = "__rebuild_" + table;
            Execute(connection, "PRAGMA foreign_keys = OFF");
            try
            {
                using (SqliteTransaction transaction = connection.BeginTransaction())
                {
                    Execute(connection, createText.Replace("CREATE TABLE [" + table + "]", "CREATE TABLE [" + temporary + "]"));
                    Execute(connection, "INSERT INTO [" + temporary + "] SELECT * FROM [" + table + "]");
                    Execute(connection, "DROP TABLE [" + table + "]");
                    Execute(connection, "ALTER TABLE [" + temporary + "] RENAME TO [" + table + "]");
                    transaction.Commit();
                }
            }
            finally
            {
                Execute(connection, "PRAGMA foreign_keys = ON");
            }
        }

        private static void Execute(SqliteConnection connection, string statement)
        {
            using (var command = new SqliteCommand(statement, connection))
            {
                command.ExecuteNonQuery();
            }
        }
    }
}
