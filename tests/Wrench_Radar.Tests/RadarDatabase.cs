/*
 * Gives each test a private database file in its own temp folder, loads the product's Radar script
 * into it, and builds a CRadarDiagnostics over the shared CBaton. Execute and Query each open a
 * new CDBManager over that same Baton. Dispose deletes the folder along with the database and the
 * vault. Test parallelization is off for the whole assembly, so tests that write to the shared log
 * folders never overlap.
 */
using System;
using System.Data;
using System.IO;
using SqlServerStandIn;
using Wrench_Radar;
using Wrench_Shared;
using Wrench_Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Wrench_Radar.Tests
{
    /// <summary>A fresh stand-in database with the product's script run, a temp vault, and the Radar on them.</summary>
    public sealed class RadarDatabase : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("radar").FullName;
        public CBaton Baton = new CBaton { iUserId = 7 };
        public readonly CRadarDiagnostics Radar;

        public RadarDatabase()
        {
            // With pooling off, each connection is truly closed when released, so the database
            // file can be deleted in Dispose.
            Baton.ConfigManager.ConnectionString = "Data Source=" + Path.Combine(Folder, "WrenchTest.db") + ";Pooling=False";
            Baton.ConfigManager.DbProviderFactory = SqlServerStandInFactory.Instance;
            Baton.ConfigManager.TempVaultPath = Path.Combine(Folder, "vault");
            // The script provides the tables and seed rows that every test reads.
            Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Wrench_SQLBank", "WrenchRadar.sql")));
            // The Radar gets the Baton by ref, so it shares the configuration and the messages the
            // tests inspect.
            Radar = new CRadarDiagnostics(ref Baton);
        }

        /// <summary>The server state every check may read: this database, and the caller as db_owner.</summary>
        public RadarDatabase WithServer()
        {
            // Database id 5 matches the database_id the tests use when seeding server views.
            Execute(@"INSERT INTO sys.databases (database_id, name, compatibility_level, recovery_model_desc, is_auto_close_on) VALUES (5, 'WrenchTest', 160, 'FULL', 0);
INSERT INTO sys.user_token (name, type) VALUES ('db_owner', 'ROLE');");
            return this;
        }

        public void Execute(string sSQL)
        {
            // A failing seed statement fails the test at setup instead of leaving partial state.
            Assert.Equal(CEnumerator.ReturnCode.Success, new CDBManager(ref Baton).ExecuteSQL(sSQL));
        }

        public DataTable Query(string sSQL)
        {
            // Only the first result table is returned.
            return new CDBManager(ref Baton).GetData(sSQL).Tables[0];
        }

        public void Dispose()
        {
            // The recursive delete also removes the database file and the vault.
            Directory.Delete(Folder, true);
        }
    }
}
