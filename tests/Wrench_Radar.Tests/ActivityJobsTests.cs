/*
 * Exercises the reindexing, activity-configuration and activity-listing jobs of the Radar against
 * a fresh RadarDatabase in each test. WithServer adds the database and db_owner rows that the jobs
 * read. Each test seeds system views with plain INSERT statements and calls one Radar method. It
 * then checks the returned code together with the rows and Baton messages the call left behind, so
 * every assertion rests on the seeded values written in that test.
 */
using System;
using System.Data;
using System.Linq;
using Wrench_DataContract.Radar;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Xunit;

namespace Wrench_Radar.Tests
{
    /// <summary>ProcessReIndex, ConfigureRadarActivities and GetActivities on the stand-in.</summary>
    public class ActivityJobsTests
    {
        /// <summary>
        /// Seeds two indexes on one table: index 1 has 1500 pages at 70 percent fragmentation and
        /// index 2 has 500 pages at 20 percent. With no statement list both are defragmented, while
        /// the second test leaves index 1 at 70 because only index 2's statement is allowed to run.
        /// </summary>
        private const string FragmentedIndexes = @"INSERT INTO sys.tables (object_id, name) VALUES (101, 'ORDERS');
INSERT INTO sys.indexes (object_id, index_id, name) VALUES (101, 1, 'PK_ORDERS'), (101, 2, 'IX_ORDERS_DATE');
INSERT INTO sys.dm_db_index_physical_stats (database_id, object_id, index_id, page_count, avg_fragmentation_in_percent) VALUES (5, 101, 1, 1500, 70), (5, 101, 2, 500, 20);";

        /// <summary>
        /// Adds one ObjectProperty per value, all under the same property name, so a job reading a
        /// list sees each value as a separate entry; with no values the request carries no
        /// properties.
        /// </summary>
        private static DataRequest Request(string sProperty, params object[] oValues)
        {
            DataRequest oRequest = new DataRequest();
            foreach (object oValue in oValues)
                oRequest.objectProperties.Add(new ObjectProperty { PROPERTY = sProperty, PROPERTY_VALUE = oValue });
            return oRequest;
        }

        [Fact]
        public void ProcessReIndex_DefragmentsEachIndexAndRecordsTheProcess()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            oDb.Execute(FragmentedIndexes);

            // With no QUERY properties, the job picks the indexes itself from the fragmentation
            // data, and both seeded indexes end at zero.
            Assert.Equal(CEnumerator.ReturnCode.Success, oDb.Radar.ProcessReIndex(new DataRequest()));

            Assert.All(oDb.Query("SELECT avg_fragmentation_in_percent FROM sys.dm_db_index_physical_stats").Rows.Cast<DataRow>(), r => Assert.Equal(0d, r[0]));
            DataRow oProcess = oDb.Query("SELECT * FROM RADAR_ACTIVITY_PROCESS").Rows.Cast<DataRow>().Single();
            // The single process row is checked for its id, its activity, a Completed status at
            // 100 percent, and a result text that counts the two indexes.
            Assert.Equal(101L, oProcess["RADAR_PROCESS_ID"]);
            Assert.Equal(1L, oProcess["ACTIVITY_ID"]);
            Assert.Equal((long)CEnumerator.Radar.ActivityProcessStatus.Completed, oProcess["PROCESS_STATUS"]);
            Assert.Equal(100d, oProcess["PROCESS_PERCENTAGE"]);
            Assert.Equal("2 Indexes are Rebuilded/Reorganized", oProcess["PROCESS_RESULTS"]);
            // A clean run leaves no message in the Baton.
            Assert.Empty(oDb.Baton.Messages);
        }

        [Fact]
        public void ProcessReIndex_RunsGivenQueriesAndReportsEachFailure()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            oDb.Execute(FragmentedIndexes);

            // Only the statements of the reindexing list run; any other is refused like a failed one.
            Assert.Equal(CEnumerator.ReturnCode.eFailed, oDb.Radar.ProcessReIndex(Request("QUERY", "ALTER INDEX [IX_ORDERS_DATE] ON [ORDERS] REORGANIZE", "ALTER INDEX [IX_MISSING] ON [ORDERS] REBUILD", "UPDATE RADAR_ACTIVITIES SET IS_ACTIVE = 0")));

            // Index 1 is untouched at 70, while the allowed REORGANIZE brings index 2 to 0. The
            // missing index and the UPDATE both fail, so the call as a whole returns eFailed.
            Assert.Equal(new object[] { 70d, 0d }, oDb.Query("SELECT avg_fragmentation_in_percent FROM sys.dm_db_index_physical_stats ORDER BY index_id").Rows.Cast<DataRow>().Select(r => r[0]));
            // The refused UPDATE would have cleared IS_ACTIVE on every activity; eight active rows
            // remaining shows that it never ran.
            Assert.Equal(8L, oDb.Query("SELECT COUNT(*) FROM RADAR_ACTIVITIES WHERE IS_ACTIVE = 1").Rows[0][0]);
            Assert.All(oDb.Baton.Messages, m => Assert.Equal((int)CEnumerator.ResultCodes.eDBObjectReindexingFailed, m.Number));
            // There is one reindexing-failed message per failing statement, in the order given,
            // and the statement that succeeded adds none.
            Assert.Collection(oDb.Baton.Messages, m => Assert.Contains("IX_MISSING", m.Text), m => Assert.Contains("UPDATE RADAR_ACTIVITIES", m.Text));
        }

        [Fact]
        public void ProcessReIndex_RefusesWhileAnAlterIndexRuns()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            // A running ALTER INDEX on database 5, the database WithServer registers, makes the
            // job stop before it touches any index.
            oDb.Execute(FragmentedIndexes + "INSERT INTO sys.dm_exec_requests (session_id, database_id, command, status) VALUES (61, 5, 'ALTER INDEX', 'running');");

            Assert.Equal(CEnumerator.ReturnCode.eFailed, oDb.Radar.ProcessReIndex(new DataRequest()));

            // The job leaves a single eNotFound message, and fragmentation stays at its seeded
            // maximum of 70.
            Assert.Equal((int)CEnumerator.ResultCodes.eNotFound, oDb.Baton.Messages.Single().Number);
            Assert.Equal(70d, oDb.Query("SELECT MAX(avg_fragmentation_in_percent) FROM sys.dm_db_index_physical_stats").Rows[0][0]);
        }

        [Fact]
        public void ConfigureRadarActivities_SavesTheSettings()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            // Each configurable field of activity 5 gets a value unlike the default, so that every
            // written column can be checked.
            ActivityProcess oRequest = new ActivityProcess { ActivityHeader = new ActivityHeader { ACTIVITY_ID = 5, IS_ACTIVE = 0, PROCESS_INTERVAL = 30, PROCESS_DUE_DATE = new DateTime(2027, 1, 2, 3, 4, 5), PROCESS_START_TIME = new DateTime(2027, 1, 13, 22, 30, 0), EMAIL_ID = "dba@example.com" } };

            Assert.Equal(CEnumerator.ReturnCode.Success, oDb.Radar.ConfigureRadarActivities(oRequest));

            DataRow oRow = oDb.Query("SELECT IS_ACTIVE, PROCESS_INTERVAL, PROCESS_DUE_DATE, PROCESS_START_TIME, EMAIL_ID FROM RADAR_ACTIVITIES WHERE ACTIVITY_ID = 5").Rows[0];
            // The row reads back with whole numbers as long and both times as text with
            // milliseconds.
            Assert.Equal(new object[] { 0L, 30L, "2027-01-02T03:04:05.000", "2027-01-13T22:30:00.000", "dba@example.com" }, oRow.ItemArray);
        }

        [Fact]
        public void ConfigureRadarActivities_SwitchesTheDeadlockMonitorWithDatabaseHealth()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();
            // Registers the deadlock event session, so that switching the database-health activity
            // has a session to start and stop.
            oDb.Execute("INSERT INTO sys.server_event_sessions (event_session_id, name) VALUES (1, 'WRENCH_DEADLOCK_MONITOR')");
            // Configure sets only the id and the active flag of the database-health activity;
            // Running counts the started sessions with the monitor's name.
            Func<long, CEnumerator.ReturnCode> Configure = iActive => oDb.Radar.ConfigureRadarActivities(new ActivityProcess { ActivityHeader = new ActivityHeader { ACTIVITY_ID = (long)CEnumerator.Radar.Activity.AnalyzeDBHealth, IS_ACTIVE = iActive } });
            Func<long> Running = () => (long)oDb.Query("SELECT COUNT(*) FROM sys.dm_xe_sessions WHERE name = 'WRENCH_DEADLOCK_MONITOR'").Rows[0][0];

            Assert.Equal(CEnumerator.ReturnCode.Success, Configure(1));
            Assert.Equal(1, Running());
            Assert.Equal(CEnumerator.ReturnCode.Success, Configure(0));
            Assert.Equal(0, Running());

            // Without an active deadlock notification activity the startup query finds nothing to start.
            oDb.Execute("UPDATE RADAR_ACTIVITIES SET IS_ACTIVE = 0 WHERE ACTIVITY_ID = 9");
            // The return code is not checked here; the test only checks that the session stays
            // stopped and that no message is raised.
            Configure(1);
            Assert.Equal(0, Running());
            Assert.Empty(oDb.Baton.Messages);
        }

        [Fact]
        public void ConfigureRadarActivities_RefusesAnUnknownActivity()
        {
            using RadarDatabase oDb = new RadarDatabase().WithServer();

            // Activity 99 is not among the seeded activities, so the call returns GenericFailure
            // and leaves a single message numbered 17.
            Assert.Equal(CEnumerator.ReturnCode.GenericFailure, oDb.Radar.ConfigureRadarActivities(new ActivityProcess { ActivityHeader = new ActivityHeader { ACTIVITY_ID = 99, IS_ACTIVE = 1 } }));

            Assert.Equal(17, oDb.Baton.Messages.Single().Number);
        }

        [Fact]
        public void GetActivities_ReturnsTheSeededActivities()
        {
            using RadarDatabase oDb = new RadarDatabase();

            // No WithServer call is needed, because listing activities reads only rows seeded by
            // the product script.
            DataResponse oResponse = oDb.Radar.GetActivities(new DataRequest());

            // The seeded activity ids run from 1 to 9 and then 13 and 14, in that order; ids 10 to
            // 12 are absent.
            Assert.Equal(new long[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 13, 14 }, oResponse.DataList["ACTIVITY_DETAILS"].Select(r => (long)r.Single(f => f.FieldName == "ACTIVITY_ID").Value));
            Assert.Equal((int)CEnumerator.ProcessStatus.Succeeded, oDb.Baton.Messages.ProcessStatus);
        }
    }
}
