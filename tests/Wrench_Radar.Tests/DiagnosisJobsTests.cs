/*
 * Checks the diagnosis jobs: GetDiagnosticsDetails returns the report sections a request selects,
 * and ProcessDiagnostics runs checks and stores one RADAR_ACTIVITY_PROCESS row per activity.
 * ServerState seeds the index, memory, drive and missing-index views. Each test adds or breaks one
 * piece of that state, then reads the saved results back through Results, keyed by activity id.
 * Tests that write log files into the application's log folders delete them in finally blocks, so
 * later runs start from the same files.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Xunit;

namespace Wrench_Radar.Tests
{
    /// <summary>GetDiagnosticsDetails and ProcessDiagnostics on server state put into the stand-in.</summary>
    public class DiagnosisJobsTests
    {
        /// <summary>
        /// Seeds three indexes with 4000, 2000 and 800 pages at 80, 55 and 90 percent
        /// fragmentation, and 6 of 8 GB of memory free. One drive has 5 GB free (5368709120 bytes).
        /// There are two missing-index suggestions: 900 seeks at impact 80, and 20 seeks at impact
        /// 10.
        /// </summary>
        private const string ServerState = @"INSERT INTO sys.tables (object_id, name) VALUES (101, 'ORDERS');
INSERT INTO sys.indexes (object_id, index_id, name) VALUES (101, 1, 'PK_ORDERS'), (101, 2, 'IX_ORDERS_DATE'), (101, 3, 'IX_ORDERS_SMALL');
INSERT INTO sys.dm_db_index_physical_stats (database_id, object_id, index_id, page_count, avg_fragmentation_in_percent) VALUES (5, 101, 1, 4000, 80), (5, 101, 2, 2000, 55), (5, 101, 3, 800, 90);
INSERT INTO sys.dm_os_sys_memory (total_physical_memory_kb, available_physical_memory_kb, system_memory_state_desc) VALUES (8388608, 6291456, 'Available physical memory is high');
INSERT INTO sys.dm_os_enumerate_fixed_drives (fixed_drive_path, drive_type_desc, free_space_in_bytes) VALUES ('E:\', 'LOCAL_DRIVE', 5368709120);
INSERT INTO sys.dm_db_missing_index_details (index_handle, database_id, statement) VALUES (1, 5, '[WrenchTest].[dbo].[ORDERS]'), (2, 5, '[WrenchTest].[dbo].[ITEMS]');
INSERT INTO sys.dm_db_missing_index_groups (index_group_handle, index_handle) VALUES (1, 1), (2, 2);
INSERT INTO sys.dm_db_missing_index_group_stats (group_handle, user_seeks, avg_user_impact) VALUES (1, 900, 80), (2, 20, 10);";

        /// <summary>
        /// Each value becomes a separate property under the same name; a List or JArray passed as
        /// one value stays a single property holding the whole collection, which the theory below
        /// relies on.
        /// </summary>
        private static DataRequest Request(string sProperty, params object[] oValues)
        {
            DataRequest oRequest = new DataRequest();
            foreach (object oValue in oValues)
                oRequest.objectProperties.Add(new ObjectProperty { PROPERTY = sProperty, PROPERTY_VALUE = oValue });
            return oRequest;
        }

        /// <summary>
        /// ToDictionary throws on a repeated ACTIVITY_ID, so every test using this helper also
        /// requires at most one process row per activity.
        /// </summary>
        private static Dictionary<long, string> Results(RadarDatabase oDb)
        {
            return oDb.Query("SELECT ACTIVITY_ID, PROCESS_RESULTS FROM RADAR_ACTIVITY_PROCESS").Rows.Cast<DataRow>().ToDictionary(r => (long)r[0], r => (string)r[1]);
        }

        [Theory]
        [InlineData("int")]
        [InlineData("list")]
        [InlineData("json")]
        public void GetDiagnosticsDetails_ReturnsTheSelectedSections(string sForm)
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            oDb.Execute(ServerState);
            // The same sections 5 and 11 are sent as two separate ints, as one List<int> or as one
            // JSON array, and all three forms must select the same output.
            DataRequest oRequest = sForm == "int" ? Request("DIAGNOSIS", 5, 11)
                : sForm == "list" ? Request("DIAGNOSIS", new List<int> { 5, 11 })
                : Request("DIAGNOSIS", JArray.Parse("[5, 11]"));

            DataResponse oResponse = oDb.Radar.GetDiagnosticsDetails(oRequest);

            // The two sections come back as MISSING_INDEXES and DISK_STORAGE, in that key order,
            // and both seeded suggestions are listed.
            Assert.Equal(new[] { "MISSING_INDEXES", "DISK_STORAGE" }, oResponse.DataList.Keys);
            Assert.Equal(2, oResponse.DataList["MISSING_INDEXES"].Count);
            Assert.Equal("E:\\", oResponse.DataList["DISK_STORAGE"][0].Single(f => f.FieldName == "DRIVE").Value);
            Assert.Equal((int)CEnumerator.ProcessStatus.Succeeded, oDb.Baton.Messages.ProcessStatus);
        }

        [Fact]
        public void GetDiagnosticsDetails_SkipsServerSectionsOnAzure()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            // A VERSION value naming Azure changes which sections the job is willing to return.
            oDb.Execute(ServerState + "INSERT INTO global_variables (NAME, VALUE) VALUES ('VERSION', 'Microsoft SQL Azure (RTM) - 12.0.2000.8');");

            DataResponse oResponse = oDb.Radar.GetDiagnosticsDetails(Request("DIAGNOSIS", new List<int> { 1, 2, 3 }));

            // Of sections 1, 2 and 3, only WRENCH_DB_INFO comes back, with a null TIME_ZONE, and
            // the job leaves one message numbered 11.
            Assert.Equal(new[] { "WRENCH_DB_INFO" }, oResponse.DataList.Keys);
            Assert.Null(oResponse.DataList["WRENCH_DB_INFO"][0].Single(f => f.FieldName == "TIME_ZONE").Value);
            Assert.Equal(11, oDb.Baton.Messages.Single().Number);
        }

        [Fact]
        public void GetDiagnosticsDetails_RefusesANullRequest()
        {
            using RadarDatabase oDb = new RadarDatabase();

            // A null request yields an empty DataList and a Failed process status rather than an
            // exception.
            Assert.Empty(oDb.Radar.GetDiagnosticsDetails(null).DataList);

            Assert.Equal(7, oDb.Baton.Messages.Single().Number);
            Assert.Equal((int)CEnumerator.ProcessStatus.Failed, oDb.Baton.Messages.ProcessStatus);
        }

        [Fact]
        public void ProcessDiagnostics_SavesOneResultPerNamedCheck()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            oDb.Execute(ServerState);
            // Writes one log file in each of the two error-log folders under the application base
            // directory, each holding one line of each error form.
            string[] sLogs = { Path.Combine(AppContext.BaseDirectory, "DBTransactionErrorLog", "test-today.txt"), Path.Combine(AppContext.BaseDirectory, "UnexpectedErrorLog", "test-today.txt") };
            foreach (string sLog in sLogs)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(sLog));
                File.WriteAllText(sLog, "Database operation failed. a\nGetDataError : b\n");
            }
            try
            {
                Assert.Equal(CEnumerator.ReturnCode.SUCCESS, oDb.Radar.ProcessDiagnostics(Request("RADAR_ACTVITY", 1, 2, 5, 7, 8)));
            }
            finally
            {
                // The logs are removed right after the call, whether or not it throws; its results
                // are already saved in the database by then.
                Array.ForEach(sLogs, File.Delete);
            }

            Dictionary<long, string> oResults = Results(oDb);
            Assert.Equal(new long[] { 1, 2, 5, 7, 8 }, oResults.Keys.OrderBy(k => k));
            // Only the 4000-page and 2000-page indexes are counted; the 800-page index is left out
            // despite its 90 percent fragmentation.
            Assert.Equal("Reindexing Needed for 2 indexes", oResults[1]);
            Assert.Equal("No Issues found", oResults[2]);
            // The single seeded drive, with 5 GB free, is reported as running out of space.
            Assert.Equal("Server running out of disk space on Local Disk(E:\\)", oResults[5]);
            // Only one of the two seeded missing-index suggestions is counted.
            Assert.Equal("Missing Indexes founds (1)", oResults[7]);
            // Log counts depend on whatever files the folders already hold, so only the shape is
            // fixed: two sections, each with a total and a today-only count, joined by newlines.
            Assert.Matches(@"^DB Error logs founds \(\d+\)\n\d+ Error\(s\) found today only\nUnexpected Error logs founds \(\d+\)\n\d+ Error\(s\) found today only$", oResults[8]);
        }

        [Fact]
        public void ProcessDiagnostics_RunsTheActivitiesDue()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            oDb.Execute(ServerState + "UPDATE RADAR_ACTIVITIES SET IS_ACTIVE = 0 WHERE ACTIVITY_ID <> 5;");

            // An empty request makes the job pick the due activities from their settings; only
            // activity 5 runs, and it gets a LAST_PROCESSED_ON value.
            Assert.Equal(CEnumerator.ReturnCode.SUCCESS, oDb.Radar.ProcessDiagnostics(new DataRequest()));

            Assert.Equal(new long[] { 5 }, Results(oDb).Keys);
            Assert.NotEqual(DBNull.Value, oDb.Query("SELECT LAST_PROCESSED_ON FROM RADAR_ACTIVITIES WHERE ACTIVITY_ID = 5").Rows[0][0]);
            // Processed just now, the activity is not due again: nothing to run is a failure.
            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ProcessDiagnostics(new DataRequest()));
            // The second call adds no row and leaves a single invalid-settings message.
            Assert.Single(Results(oDb));
            Assert.Equal((int)CEnumerator.ErrorMessage.Diagnosis_InvalidSettings, oDb.Baton.Messages.Single().Number);
        }

        [Fact]
        public void ProcessDiagnostics_RefusesBadRequestsAndUnknownActivities()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();

            // A null request fails with GenericFailure and a message numbered 7.
            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ProcessDiagnostics(null));
            Assert.Equal(7, oDb.Baton.Messages.Last().Number);

            // Once activity 13 is active, an empty request picks it up; the job fails with message
            // 13 and saves a result for no activity.
            oDb.Execute("UPDATE RADAR_ACTIVITIES SET IS_ACTIVE = 1 WHERE ACTIVITY_ID = 13");
            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ProcessDiagnostics(new DataRequest()));
            Assert.Equal(13, oDb.Baton.Messages.Last().Number);
            Assert.Empty(Results(oDb));
        }

        [Fact]
        public void ProcessDiagnostics_SkipsACheckWithoutPrivilege()
        {
            using RadarDatabase oDb = new RadarDatabase();
            // Without WithServer there is no db_owner row, so check 3 is skipped with a
            // NoPrivilege message and no saved result.
            oDb.Execute(ServerState);

            oDb.Radar.ProcessDiagnostics(Request("RADAR_ACTVITY", 3));

            Assert.Equal((int)CEnumerator.ErrorMessage.NoPrivilege, oDb.Baton.Messages.Single().Number);
            Assert.Empty(Results(oDb));
        }

        [Fact]
        public void ProcessDiagnostics_RecordsACheckWhoseQueryFailsAsFailed()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            // A server whose index statistics cannot be read: the reindexing query fails.
            oDb.Execute(ServerState + "DROP TABLE sys.dm_db_index_physical_stats; CREATE TABLE sys.dm_db_index_physical_stats (database_id INT);");

            // Check 1 fails on the broken view while check 5 still runs and saves its result, yet
            // the overall return code is GenericFailure.
            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ProcessDiagnostics(Request("RADAR_ACTVITY", 1, 5)));

            Assert.Equal((int)CEnumerator.ErrorMessage.GeneralSQLError, oDb.Baton.Messages.Single().Number);
            // The failed check's row stores the same text as the SQL error message.
            Assert.Equal(oDb.Baton.Messages[0].Text, Results(oDb)[1]);
            Assert.Equal("Server running out of disk space on Local Disk(E:\\)", Results(oDb)[5]);
        }

        [Fact]
        public void ProcessDiagnostics_FailsWhenTheResultCannotBeSaved()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            // With SYS_CONFIG empty, no NATIVE_SERVER_ID is available for saving a process row, so
            // nothing is saved and a message names the column.
            oDb.Execute(ServerState + "DELETE FROM SYS_CONFIG;");

            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ProcessDiagnostics(Request("RADAR_ACTVITY", 5)));

            Assert.Contains(oDb.Baton.Messages, m => m.Text.Contains("NATIVE_SERVER_ID"));
            Assert.Empty(Results(oDb));

            // The first result saved, the next process id runs past the id range.
            oDb.Execute("INSERT INTO SYS_CONFIG (NATIVE_SERVER_ID) VALUES (2147); UPDATE COUNTERS_RADAR SET NEXT_RADAR_PROCESS_ID = 99999;");
            // Activity 2's row stays saved although activity 5 fails afterwards, so results are
            // not stored as one unit.
            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ProcessDiagnostics(Request("RADAR_ACTVITY", 2, 5)));
            Assert.EndsWith("The next id is out of range.", oDb.Baton.Messages.Last().Text);
            Assert.Equal(new long[] { 2 }, Results(oDb).Keys);
        }
    }
}
