using System.Reflection;

// The database schema version: SQLDatabase.UpgradeDBtoNewSchema compares the DBVer row of a
// database with this version, and SQLCEScript.sqlce writes the same version into a new database.
[assembly: AssemblyVersion("2.4.0.0")]
