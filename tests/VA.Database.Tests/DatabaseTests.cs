using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using PRINENOR.Database;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using Xunit;

namespace VA.Database.Tests
{
    /// <summary>
    /// The program's database on the SQL Server Compact stand-in (SQLite): dlink.sdf made
    /// from the embedded schema scripts, opened again, rows written, read and deleted, the saved
    /// data-set lists of the widgets, and the duplicate checks.
    /// </summary>
    [Collection("dlink.sdf")]
    public class DatabaseTests
    {
        [Fact]
        public void CreatesOpensAndUsesTheDatabase()
        {
            using (SQLDatabase database = TestDatabase.CreateNew())
            {
                Assert.True(File.Exists(TestDatabase.FilePath));
                Assert.Equal(new[] { "Default" }, database.ReadSingleColumnValues("TagGroup", "GroupLabel"));
                // CreateNew runs the schema scripts, which also add the Default tag group and the
                // version.
                Assert.Equal("2.4.0", TestDatabase.Version(database));

                // The empty first value is the key column. The second insert gets key 2.
                database.InsertTable("Tag", new List<string> { "", "FV-101", "Feed valve" });
                database.InsertTable("Tag", new List<string> { "", "FV-102", "Drain valve" });
                string key = database.GetTagKey("FV-102");
                Assert.Equal("2", key);
                // CheckForTag returns the key as a number and ignores case.
                Assert.Equal(2, database.CheckForTag("fv-102"));

                database.UpdateColumn("Tag", 2, "TagKey", "TagDescription", "Drain valve 2");
                Assert.Equal(new List<string> { "Drain valve 2" }, database.ReadColumnbyValue("Tag", "TagDescription", "TagKey", key));

                // Deletes by the Tag column value, not by the key.
                database.DeleteRow("Tag", "Tag", "FV-101");
                Assert.Equal(new List<string> { "FV-102" }, database.ReadSingleColumnValues("Tag", "Tag"));
            }

            // A second start opens the existing file.
            using (SQLDatabase database = TestDatabase.Open())
            {
                Assert.Equal(new List<string> { "FV-102" }, database.ReadSingleColumnValues("Tag", "Tag"));
            }
        }

        [Fact]
        public void ListsTheSavedDataSetsOfAWidgetWithTheirDescriptions()
        {
            using (SQLDatabase database = TestDatabase.CreateNew())
            {
                database.InsertTable("Tag", new List<string> { "", "FV-101" });
                int tagKey = database.CheckForTag("FV-101");
                var first = new DateTime(2021, 3, 5, 14, 7, 9, 123);
                var second = new DateTime(2021, 3, 6, 8, 0, 0, 250);
                database.AddRows("TagStatusMonitorParams", new List<object[]>
                {
                    new object[] { tagKey, first, (short)DatasetType.StatusMonitor, null, null, null, null, 4.5f, 12f },
                    new object[] { tagKey, second, (short)DatasetType.StatusMonitor, null, null, null, null, null, null },
                });
                database.AddRows("Description", new List<object[]> { new object[] { tagKey, first, "before overhaul" } });
                database.AddRows("TagProfile", new List<object[]> { new object[] { tagKey, second, (short)ProfileType.PSTTorqueProfileType, 1, null, null, null, null, null } });

                // With true, the list starts with an empty "<new>" entry.
                var statusMonitor = database.GetDatasetCollection("StatusMonitorWidget", "FV-101", true);
                // ActualValue keeps milliseconds. DisplayValue drops them and appends the
                // description, leaving a trailing space when there is none.
                Assert.Equal(new[] { "", "05 Mar 2021 14:07:09.123", "06 Mar 2021 08:00:00.250" }, statusMonitor.Select(v => v.ActualValue));
                Assert.Equal(new[] { "<new>", "05 Mar 2021 14:07:09 before overhaul", "06 Mar 2021 08:00:00 " }, statusMonitor.Select(v => v.DisplayValue));

                // Profiles: the PST torque profile of a TEC2 shows in its torque profile widget.
                var device = new ClientFDADevice(new DataSource(NamedProperties.Split("CONNECTIONTYPE=test.memory;")) { Identity = new DeviceIdentity { DeviceModel = "TEC2" } });
                device.WidgetSetName = "TorqueProfileWidget";
                var profiles = database.GetProfileDataSetCollection("FV-101", device);
                DataSetValue profile = Assert.Single(profiles);
                Assert.Equal("06 Mar 2021 08:00:00.250", profile.ActualValue);
                Assert.Equal("FV-101  06 Mar 2021 08:00:00  (res_PSTTorque) ", profile.OverlayDataSetValue);
                // With M2CP as the model, the TEC2 torque profile is not listed.
                Assert.Empty(database.GetDatasetCollection("TorqueProfileWidget", "FV-101", false, "M2CP"));

                // Trend analyses: the many parameter rows of one data set make one entry, by type.
                foreach (string parameter in new[] { "Position", "Torque" })
                {
                    database.AddRows("TagDiagnosticsTrendParams", new List<object[]> { new object[] { tagKey, first, (short)DatasetType.DiagnosticsPositionMultiAxes, parameter, null, null, "1;2;3" } });
                }
                database.AddRows("TagDiagnosticsTrendParams", new List<object[]> { new object[] { tagKey, second, (short)DatasetType.DiagnosticsTimestampMultiAxes, "Position", null, null, "4" } });
                device.WidgetSetName = "PositionAdvancedDiagnosticsWidget";
                DataSetValue trend = Assert.Single(database.GetTrendAnalysisDataSetCollection("FV-101", device));
                // Two parameter rows of one data set make this single entry. The timestamp-type
                // data set is not listed for this widget.
                Assert.Equal("05 Mar 2021 14:07:09 (res_TrendsAnalysisByPosition) before overhaul", trend.DataSetValues);
                // An unknown tag lists nothing.
                Assert.Empty(database.GetTrendAnalysisDataSetCollection("FV-999", device));
            }
        }

        [Fact]
        public void FindsDuplicateTagsAndDataSets()
        {
            using (SQLDatabase database = TestDatabase.CreateNew())
            {
                database.InsertTable("Tag", new List<string> { "", "FV-101" });
                Assert.True(database.CheckDuplicateTag("FV-101"));
                // SQL Server Compact compares text without regard to case.
                Assert.True(database.CheckDuplicateTag("fv-101"));
                Assert.False(database.CheckDuplicateTag("FV-102"));

                var dataset = new DateTime(2022, 1, 2, 3, 4, 5);
                // Notes is keyed on TagKey and DatasetID together, so the same time under tag 2 is
                // no duplicate.
                database.AddRows("Notes", new List<object[]> { new object[] { 1, dataset, "checked" } });
                Assert.True(database.CheckDuplicateDatasetID("Notes", "DatasetID", dataset));
                Assert.True(database.CheckDuplicateWithTwoKeys("Notes", "TagKey", "DatasetID", 1, dataset));
                Assert.False(database.CheckDuplicateWithTwoKeys("Notes", "TagKey", "DatasetID", 2, dataset));

                // A second row with the same keys is refused by the primary key, reported and not stored.
                Assert.ThrowsAny<Exception>(() => database.AddRows("Notes", new List<object[]> { new object[] { 1, dataset, "again" } }));
                DataRow again = database.GetDataTable("Notes").NewRow();
                again.ItemArray = new object[] { 1, dataset, "again" };
                Assert.ThrowsAny<Exception>(() => database.AddMultipleRows(new Dictionary<string, List<DataRow>> { { "Notes", new List<DataRow> { again } } }));
                Assert.Equal(new List<string> { "checked" }, database.ReadSingleColumnValues("Notes", "Notes"));

                // Removes every Notes row of tag key 1, so the data set is no longer found.
                database.DeleteReferencedTag("1", "TagKey", new List<string> { "Notes" });
                Assert.False(database.CheckDuplicateDatasetID("Notes", "DatasetID", dataset));
            }
        }
    }
}
