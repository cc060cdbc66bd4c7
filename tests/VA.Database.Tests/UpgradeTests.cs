using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Mono.Data.Sqlite;
using PRINENOR.Database;
using Xunit;

namespace VA.Database.Tests
{
    /// <summary>
    /// The schema upgrade of an existing dlink.sdf (UpgradeDBtoNewSchema), by the version in its
    /// DBVer row, and the start on a file that is not a database.
    /// </summary>
    [Collection("dlink.sdf")]
    public class UpgradeTests
    {
        /// <summary>
        /// A database of an earlier release: three tables of today, two of them with other columns.
        /// </summary>
        private static void WriteOldDatabase(int major, int minor)
        {
            TestDatabase.Delete();
            SqliteConnection.CreateFile(TestDatabase.FilePath);
            // Written with SQLite directly, not through SQLDatabase, so the file keeps the old
            // schema until TestDatabase.Open upgrades it.
            using (var connection = new SqliteConnection("Data Source=" + TestDatabase.FilePath + ";Version=3;"))
            {
                connection.Open();
                // One row per table, so each upgrade can be checked for kept data: tag FV-101, ON
                // time 7, analog input 4.
                foreach (string statement in new[]
                {
                    "CREATE TABLE [Tag] ([TagKey] INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, [Tag] nvarchar(100) NOT NULL)",
                    "CREATE TABLE [TagConfigurationParams] ([TagKey] int NOT NULL, [DatasetID] datetime NOT NULL, [DatasetType] smallint NULL, [CloseSpeedControlONTime] tinyint NULL)",
                    "CREATE TABLE [TagStatusMonitorParams] ([TagKey] int NOT NULL, [DatasetID] datetime NOT NULL, [DatasetType] smallint NOT NULL, [AuxAnalogInput] int NULL, [MaximumHydraulicCircuitPressure] int NULL, [EnableLostCOM1] bit NULL)",
                    "CREATE TABLE [DBVer] ([MajorVer] int NOT NULL, [MinorVer] int NOT NULL, [DBKey] int NOT NULL)",
                    "INSERT INTO [Tag] ([Tag]) VALUES ('FV-101')",
                    "INSERT INTO [TagConfigurationParams] VALUES (1, '2020-01-01 10:00:00', 1, 7)",
                    "INSERT INTO [TagStatusMonitorParams] VALUES (1, '2020-01-01 10:00:00', 0, 4, 100, 1)",
                })
                {
                    using (var command = new SqliteCommand(statement, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
                // DBVer is written last; its MajorVer and MinorVer pick the upgrade path, and
                // DBKey stays 0.
                using (var command = new SqliteCommand("INSERT INTO [DBVer] VALUES (@major, @minor, 0)", connection))
                {
                    command.Parameters.AddWithValue("@major", major);
                    command.Parameters.AddWithValue("@minor", minor);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Column names as GetDataTable returns them; the rows are not looked at.
        /// </summary>
        private static List<string> Columns(SQLDatabase database, string table)
        {
            return database.GetDataTable(table).Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
        }

        [Fact]
        public void UpgradesAReleaseBefore23AndDropsTheRetiredColumns()
        {
            // 2.2 is older than 2.3, so this takes the path that also drops retired columns.
            WriteOldDatabase(2, 2);
            using (SQLDatabase database = TestDatabase.Open())
            {
                // After the upgrade the version row reads the current 2.4.0.
                Assert.Equal("2.4.0", TestDatabase.Version(database));
                // Missing tables come from the schema script, with their default rows.
                Assert.Equal(new[] { "Default" }, database.ReadSingleColumnValues("TagGroup", "GroupLabel"));
                Assert.True(database.CheckTableExist("TagDiagnosticsTrendParams"));
                // Missing columns are added, retired ones dropped, and the rows kept.
                List<string> monitor = Columns(database, "TagStatusMonitorParams");
                Assert.Contains("AuxAnalogInputmA", monitor);
                Assert.DoesNotContain("MaximumHydraulicCircuitPressure", monitor);
                Assert.DoesNotContain("EnableLostCOM1", monitor);
                Assert.Contains("CloseSpeedControl_ONTime", Columns(database, "TagConfigurationParams"));
                // The int value 4 written before the upgrade survives the column changes.
                Assert.Equal(new List<string> { "4" }, database.ReadSingleColumnValues("TagStatusMonitorParams", "AuxAnalogInput"));
                Assert.Equal(new List<string> { "FV-101" }, database.ReadSingleColumnValues("Tag", "Tag"));
            }
        }

        [Fact]
        public void UpgradesARelease23ByMovingTheChangedColumns()
        {
            // 2.3 takes the path that changes column types but drops nothing.
            WriteOldDatabase(2, 3);
            using (SQLDatabase database = TestDatabase.Open())
            {
                Assert.Equal("2.4.0", TestDatabase.Version(database));
                // The ON time moves from the tinyint column to the real one.
                Assert.Equal(new List<string> { "7" }, database.ReadSingleColumnValues("TagConfigurationParams", "CloseSpeedControl_ONTime"));
                // The analog input becomes real and keeps fractions.
                database.ExecuteQuery("UPDATE TagStatusMonitorParams SET AuxAnalogInput = @value", "4.5");
                // The column's .NET type is float, which is what a real column maps to.
                Assert.Equal(typeof(float), database.GetDataTable("TagStatusMonitorParams").Columns["AuxAnalogInput"].DataType);
                // A 2.3 database keeps the columns that only earlier releases drop.
                Assert.Contains("MaximumHydraulicCircuitPressure", Columns(database, "TagStatusMonitorParams"));
            }
        }

        [Fact]
        public void LeavesACurrentDatabaseAsItIs()
        {
            // 2.4 is current, so nothing runs: neither the TagGroup table of the schema script nor
            // the added columns appear.
            WriteOldDatabase(2, 4);
            using (SQLDatabase database = TestDatabase.Open())
            {
                Assert.False(database.CheckTableExist("TagGroup"));
                Assert.DoesNotContain("AuxAnalogInputmA", Columns(database, "TagStatusMonitorParams"));
            }
        }

        [Fact]
        public void ReplacesAFileThatIsNotADatabase()
        {
            TestDatabase.Delete();
            // The text is long enough to be read as a database, so the failure comes from its
            // content; Open must replace it with a new 2.4.0 database.
            File.WriteAllText(TestDatabase.FilePath, "this is not a database file, but it is long enough to be read as one");
            using (SQLDatabase database = TestDatabase.Open())
            {
                Assert.Equal("2.4.0", TestDatabase.Version(database));
                Assert.Empty(database.ReadSingleColumnValues("Tag", "Tag"));
                // Compact and Repair must both succeed on the replacement and keep its default
                // rows.
                Assert.True(database.Compact());
                Assert.True(database.Repair());
                Assert.Equal(new[] { "Default" }, database.ReadSingleColumnValues("TagGroup", "GroupLabel"));
            }
        }

        [Fact]
        public void KeepsACopyOfAFileThatDoesNotOpen()
        {
            TestDatabase.Delete();
            // A .bak left by an earlier run is removed, so the check below passes only if this
            // Open wrote it.
            File.Delete(TestDatabase.FilePath + ".bak");
            File.WriteAllText(TestDatabase.FilePath, "stored data that the engine can't open as a database");
            using (SQLDatabase database = TestDatabase.Open())
            {
                // The file that did not open is kept unchanged beside the new database, under the
                // same name plus ".bak".
                Assert.Equal("stored data that the engine can't open as a database", File.ReadAllText(TestDatabase.FilePath + ".bak"));
            }
        }
    }
}
