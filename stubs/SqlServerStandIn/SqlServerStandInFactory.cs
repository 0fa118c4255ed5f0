// Stand-in for Microsoft SQL Server: SQL Server cannot run on these machines, so the product's
// T-SQL runs on a SQLite file through Microsoft.Data.Sqlite, with the few rewrites and the T-SQL
// functions that the bank needs, and with SQL Server's own objects kept as plain tables.
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>The DbProviderFactory to put in the baton's config in place of SqlClientFactory.</summary>
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() => new StandInConnection();
        public override DbCommand CreateCommand() => new StandInCommand();
        public override DbParameter CreateParameter() => new SqliteParameter();
    }

    /// <summary>A SQLite connection that, once open, holds SQL Server's objects and functions.</summary>
    public class StandInConnection : SqliteConnection
    {
        public const string DateFormat = "yyyy-MM-ddTHH:mm:ss.fff";

        /// <summary>
        /// The SQL Server state the bank reads, empty until a caller puts rows in: each object of
        /// sys., msdb.dbo., the DBCC results and the @@ variables under a plain table name.
        /// </summary>
        private const string ServerObjects = @"
CREATE TABLE IF NOT EXISTS global_variables (NAME TEXT COLLATE NOCASE PRIMARY KEY, VALUE TEXT);
CREATE TABLE IF NOT EXISTS sys_databases (database_id INT, name TEXT COLLATE NOCASE, compatibility_level INT, recovery_model_desc TEXT COLLATE NOCASE, is_auto_close_on BIT);
CREATE TABLE IF NOT EXISTS sys_tables (object_id INT, name TEXT COLLATE NOCASE, create_date DATETIME, modify_date DATETIME);
CREATE TABLE IF NOT EXISTS sys_indexes (object_id INT, index_id INT, name TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS sys_partitions (object_id INT, index_id INT, rows BIGINT);
CREATE TABLE IF NOT EXISTS sys_triggers (name TEXT COLLATE NOCASE, parent_id INT, is_ms_shipped BIT);
CREATE TABLE IF NOT EXISTS sys_user_token (name TEXT COLLATE NOCASE, type TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS sys_dm_exec_requests (session_id INT, database_id INT, command TEXT COLLATE NOCASE, status TEXT COLLATE NOCASE, start_time DATETIME);
CREATE TABLE IF NOT EXISTS sys_dm_db_index_physical_stats (database_id INT, object_id INT, index_id INT, page_count BIGINT, avg_fragmentation_in_percent FLOAT);
CREATE TABLE IF NOT EXISTS sys_dm_os_sys_memory (total_physical_memory_kb BIGINT, available_physical_memory_kb BIGINT, system_memory_state_desc TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS sys_dm_os_enumerate_fixed_drives (fixed_drive_path TEXT COLLATE NOCASE, drive_type_desc TEXT COLLATE NOCASE, free_space_in_bytes BIGINT);
CREATE TABLE IF NOT EXISTS sys_dm_db_missing_index_details (index_handle INT, database_id INT, statement TEXT COLLATE NOCASE, equality_columns TEXT, inequality_columns TEXT, included_columns TEXT);
CREATE TABLE IF NOT EXISTS sys_dm_db_missing_index_groups (index_group_handle INT, index_handle INT);
CREATE TABLE IF NOT EXISTS sys_dm_db_missing_index_group_stats (group_handle INT, user_seeks BIGINT, avg_user_impact FLOAT);
CREATE TABLE IF NOT EXISTS sys_server_event_sessions (event_session_id INT, name TEXT COLLATE NOCASE);
CREATE TABLE IF NOT EXISTS sys_dm_xe_sessions (name TEXT COLLATE NOCASE, create_time DATETIME);
CREATE TABLE IF NOT EXISTS sys_fn_xe_file_target_read_file (object_name TEXT COLLATE NOCASE, event_data TEXT, timestamp_utc DATETIME);
CREATE TABLE IF NOT EXISTS msdb_sysjobs (job_id TEXT COLLATE NOCASE, name TEXT COLLATE NOCASE, enabled BIT);
CREATE TABLE IF NOT EXISTS msdb_sysjobhistory (instance_id INT, job_id TEXT COLLATE NOCASE, step_id INT, run_status INT, run_duration INT);
CREATE TABLE IF NOT EXISTS dbcc_TRACESTATUS (TraceFlag INT, Status INT, Global INT, Session INT);";

        public override void Open()
        {
            base.Open();
            using (SqliteCommand oCommand = new SqliteCommand(ServerObjects, this))
                oCommand.ExecuteNonQuery();
            // DB_NAME here gives the database file's name without its extension. DB_ID gives the
            // database_id of the sys_databases row of that name, or null when no such row was put
            // in, whereas SQL Server returns the current database's id.
            string sDatabase = Path.GetFileNameWithoutExtension(DataSource);
            object oDatabaseId;
            using (SqliteCommand oCommand = new SqliteCommand("SELECT database_id FROM sys_databases WHERE name = $name", this))
            {
                oCommand.Parameters.AddWithValue("$name", sDatabase);
                oDatabaseId = oCommand.ExecuteScalar();
            }
            // GETDATE here returns ISO 8601 text with milliseconds, not a datetime value as in SQL
            // Server.
            CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture));
            CreateFunction("CURRENT_TIMEZONE", () => TimeZoneInfo.Local.DisplayName);
            CreateFunction("DB_NAME", () => sDatabase);
            CreateFunction("DB_ID", () => oDatabaseId);
            CreateFunction("DATEADD", (string sPart, double dNumber, string sDate) => sDate == null ? null : DateAdd(sPart, dNumber, DateTime.Parse(sDate, CultureInfo.InvariantCulture)).ToString(DateFormat, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Only year, month, day, hour, minute and second are handled. Dateparts such as quarter,
        /// week or millisecond throw here, though SQL Server accepts them.
        /// </summary>
        private static DateTime DateAdd(string sPart, double dNumber, DateTime dDate)
        {
            switch (sPart.ToUpperInvariant())
            {
                case "YEAR": case "YY": case "YYYY": return dDate.AddYears((int)dNumber);
                case "MONTH": case "MM": case "M": return dDate.AddMonths((int)dNumber);
                case "DAY": case "DD": case "D": return dDate.AddDays((int)dNumber);
                case "HOUR": case "HH": return dDate.AddHours((int)dNumber);
                case "MINUTE": case "MI": case "N": return dDate.AddMinutes((int)dNumber);
                case "SECOND": case "SS": case "S": return dDate.AddSeconds((int)dNumber);
                default: throw new ArgumentException("DATEADD datepart " + sPart + " is not supported.");
            }
        }

        protected override DbCommand CreateDbCommand() => new StandInCommand { Connection = this };
    }
}
