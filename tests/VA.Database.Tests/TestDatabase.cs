using System.Data;
using System.IO;
using Microsoft.Practices.Composite.Events;
using PRINENOR.Database;
using SOLRELIO.Core;
using SOLRELIO.Localization;

namespace VA.Database.Tests
{
    /// <summary>
    /// Opens the program's database (dlink.sdf beside DPI.dll) the way the bootstrappers do.
    /// </summary>
    internal static class TestDatabase
    {
        public static string FilePath
        {
            // Read again on each use; every test and the database under test share this one file,
            // so tests that touch it run in one collection.
            get { return SOLRELIO.Application.App.GetAbsoultePath("dlink.sdf"); }
        }

        public static void Delete()
        {
            if (File.Exists(FilePath))
            {
                File.Delete(FilePath);
            }
        }

        public static SQLDatabase CreateNew()
        {
            // Deleting first means Open builds a new database rather than upgrading whatever an
            // earlier test left.
            Delete();
            return Open();
        }

        public static SQLDatabase Open()
        {
            var database = new SQLDatabase(new SOLRELIOContainer(), new EventAggregator(), new ResourceProvider());
            database.DatabaseConnectionType = DatabaseConnectionType.SQLCeConnection;
            database.CreateSqlCeConnection(true);
            return database;
        }

        public static string Version(SQLDatabase database)
        {
            // Only the first DBVer row is read, its first three columns joined: 2, 4 and 0 give
            // "2.4.0".
            DataRow row = database.GetDataTable("DBVer").Rows[0];
            return row[0] + "." + row[1] + "." + row[2];
        }
    }
}
