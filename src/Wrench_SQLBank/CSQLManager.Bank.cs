/*
 * Holds the T-SQL behind each numbered query in one static table keyed by module and number; the
 * GetSQL overload of CSQLManager looks a key up, throws ArgumentException when it is absent, and
 * fills {0}, {1}, … with string.Format. Most Radar templates read the server's system views and
 * catalogs, and those with a filter slot take extra text appended to a WHERE clause that is
 * already present. The 1001, 1003 and 1004 updates expect a SET clause such as GetSetStatement
 * builds, then the key value, and 1010 binds @P0 rather than taking its value as text.
 */
using System.Collections.Generic;
using Wrench_Shared;

namespace Wrench_SQLBank
{
    /// <summary>The T-SQL templates for Microsoft SQL Server. {0}, {1}, … are filled by GetSQL.</summary>
    public partial class CSQLManager
    {
        /// <summary>
        /// The session name is joined into templates 11, 1009, 1011 and 1012 when the table is
        /// built, before string.Format runs, so the files read by 11
        /// (WRENCH_DEADLOCK_MONITOR*.xel), the count in 1009 and the START and STOP statements all
        /// name one session, and renaming it here renames it in all four.
        /// </summary>
        private const string DeadlockMonitorSession = "WRENCH_DEADLOCK_MONITOR";

        /// <summary>
        /// Worked values: template 1 keeps indexes above 10% fragmentation, so 62.5% gets REBUILD
        /// (over 30) and 18% REORGANIZE; template 8 reads run_duration as HHMMSS, so 1502 is
        /// 15*60+2 = 902 s and 1230 is 750 s, averaging 826; template 12 divides by 1073741824.0,
        /// so 6442450944 bytes is 6.0 GB, listed first as the smallest; 1035 on a counter at 40
        /// reserving 5 returns 45. GetSQL skips string.Format when given no argument list, so a
        /// template with slots must get one, or {0} stays in the text.
        /// </summary>
        private static readonly Dictionary<(CEnumerator.Modules, int), string> moTemplates = new Dictionary<(CEnumerator.Modules, int), string>
        {
            // Fragmented indexes with the statement that defragments each: {0} extra columns, {1} filter.
            { (CEnumerator.Modules.Radar, 1), @"DECLARE @TotalPageCount DECIMAL(18,2) = (SELECT SUM(PS.page_count) FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'LIMITED') AS PS WHERE PS.index_id > 0 AND PS.avg_fragmentation_in_percent > 10);
SELECT T.name AS TABLE_NAME, I.name AS INDEX_NAME, PS.page_count AS PAGE_COUNT, PS.avg_fragmentation_in_percent AS AVG_FRAGMENTATION_IN_PERCENT,
CONCAT('ALTER INDEX [', I.name, '] ON [', T.name, '] ', CASE WHEN PS.avg_fragmentation_in_percent > 30 THEN 'REBUILD' ELSE 'REORGANIZE' END) AS QUERY{0}
FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'LIMITED') AS PS
JOIN sys.indexes AS I ON I.object_id = PS.object_id AND I.index_id = PS.index_id
JOIN sys.tables AS T ON T.object_id = PS.object_id
WHERE PS.index_id > 0 AND PS.avg_fragmentation_in_percent > 10 {1}
ORDER BY PS.page_count DESC" },
            // Active requests: {0} filter.
            { (CEnumerator.Modules.Radar, 2), "SELECT R.session_id AS SESSION_ID, R.command AS COMMAND, R.status AS STATUS, R.start_time AS START_TIME FROM sys.dm_exec_requests AS R WHERE R.database_id IS NOT NULL {0}" },
            { (CEnumerator.Modules.Radar, 3), "SELECT total_physical_memory_kb / 1024 AS TOTAL_MEMORY_MB, available_physical_memory_kb / 1024 AS AVAILABLE_MEMORY_MB, system_memory_state_desc AS SYSTEM_MEMORY_STATE FROM sys.dm_os_sys_memory" },
            { (CEnumerator.Modules.Radar, 4), "DECLARE @TimeZone VARCHAR(128) = CURRENT_TIMEZONE();" },
            // The Wrench database's settings: {0} the time zone (@TimeZone or NULL).
            { (CEnumerator.Modules.Radar, 5), @"SELECT D.name AS DATABASE_NAME, D.compatibility_level AS COMPATIBILITY_LEVEL, D.recovery_model_desc AS RECOVERY_MODEL, D.is_auto_close_on AS IS_AUTO_CLOSE_ON,
(SELECT COUNT(*) FROM sys.triggers WHERE is_ms_shipped = 0) AS USER_TRIGGERS_COUNT, {0} AS TIME_ZONE
FROM sys.databases AS D WHERE D.name = DB_NAME()" },
            // SQL Server Agent jobs with their average run time: {0} filter.
            { (CEnumerator.Modules.Radar, 8), @"SELECT * FROM (SELECT J.name AS JOB_NAME, J.enabled AS IS_ENABLED, COUNT(H.instance_id) AS RUN_COUNT,
AVG((H.run_duration / 10000) * 3600 + (H.run_duration / 100 % 100) * 60 + H.run_duration % 100) AS AVG_DURATION_IN_SEC
FROM msdb.dbo.sysjobs AS J LEFT JOIN msdb.dbo.sysjobhistory AS H ON H.job_id = J.job_id AND H.step_id = 0
GROUP BY J.name, J.enabled) AS JOBS WHERE 1 = 1 {0}" },
            { (CEnumerator.Modules.Radar, 9), @"SELECT T.name AS TABLE_NAME, SUM(P.rows) AS ROW_COUNT FROM sys.tables AS T
JOIN sys.partitions AS P ON P.object_id = T.object_id AND P.index_id IN (0, 1) GROUP BY T.name ORDER BY ROW_COUNT DESC" },
            // Deadlocks caught by the monitor session, beside the database's settings: {0} filter on db.
            { (CEnumerator.Modules.Radar, 11), @"SELECT db.name AS DATABASE_NAME, db.is_auto_close_on AS IS_AUTO_CLOSE_ON, (SELECT COUNT(*) FROM sys.triggers WHERE is_ms_shipped = 0) AS USER_TRIGGERS_COUNT,
X.timestamp_utc AS DEADLOCK_TIME, X.event_data AS DEADLOCK_GRAPH
FROM sys.databases AS db LEFT JOIN sys.fn_xe_file_target_read_file('" + DeadlockMonitorSession + @"*.xel', NULL, NULL, NULL) AS X ON X.object_name = 'xml_deadlock_report'
WHERE 1 = 1 {0}" },
            { (CEnumerator.Modules.Radar, 12), "SELECT fixed_drive_path AS DRIVE, drive_type_desc AS DRIVE_TYPE, free_space_in_bytes / 1073741824.0 AS FREE_GB FROM sys.dm_os_enumerate_fixed_drives ORDER BY free_space_in_bytes" },
            // Missing indexes of this database: {0} filter.
            { (CEnumerator.Modules.Radar, 13), @"SELECT D.statement AS TABLE_NAME, D.equality_columns AS EQUALITY_COLUMNS, D.inequality_columns AS INEQUALITY_COLUMNS, D.included_columns AS INCLUDED_COLUMNS,
S.user_seeks AS USER_SEEKS, S.avg_user_impact AS AVG_USER_IMPACT
FROM sys.dm_db_missing_index_details AS D
JOIN sys.dm_db_missing_index_groups AS G ON G.index_handle = D.index_handle
JOIN sys.dm_db_missing_index_group_stats AS S ON S.group_handle = G.index_group_handle
WHERE D.database_id = DB_ID() {0} ORDER BY S.user_seeks DESC" },
            // Tables named as temporary or backup copies: {0} filter.
            { (CEnumerator.Modules.Radar, 14), @"SELECT T.name AS TABLE_NAME, T.create_date AS CREATE_DATE, T.modify_date AS MODIFY_DATE FROM sys.tables AS T
WHERE (T.name LIKE '%TEMP%' OR T.name LIKE '%BACKUP%' OR T.name LIKE '%BKP%') {0}" },
            { (CEnumerator.Modules.Radar, 1001), "UPDATE RADAR_ACTIVITY_PROCESS {0} WHERE RADAR_PROCESS_ID = {1}" },
            { (CEnumerator.Modules.Radar, 1003), "UPDATE RADAR_ACTIVITIES {0} WHERE ACTIVITY_ID = {1}" },
            { (CEnumerator.Modules.Radar, 1004), "UPDATE RADAR_ACTIVITY_PROCESS {0} WHERE ACTIVITY_ID = {1} {2}" },
            // Active activities past their interval: {0} filter.
            { (CEnumerator.Modules.Radar, 1005), @"SELECT ACTIVITY_ID, ACTIVITY_NAME FROM RADAR_ACTIVITIES
WHERE IS_ACTIVE = 1 AND (LAST_PROCESSED_ON IS NULL OR LAST_PROCESSED_ON <= DATEADD(MINUTE, -PROCESS_INTERVAL, GETDATE())) {0} ORDER BY ACTIVITY_ID" },
            { (CEnumerator.Modules.Radar, 1006), @"SELECT ACTIVITY_ID, ACTIVITY_NAME, ACTIVITY_TYPE, ACTIVITY_MODE, IS_ACTIVE, PROCESS_INTERVAL, IS_APPLICABLE_IN_AZURE, DB_SECURITY_LEVEL,
PROCESS_DUE_DATE, PROCESS_START_TIME, EMAIL_ID, LAST_PROCESSED_ON FROM RADAR_ACTIVITIES ORDER BY ACTIVITY_ID" },
            { (CEnumerator.Modules.Radar, 1007), "SELECT @@VERSION AS SQL_SERVER_VERSION" },
            { (CEnumerator.Modules.Radar, 1008), "SELECT name AS ROLE_NAME FROM sys.user_token WHERE name = 'db_owner'" },
            { (CEnumerator.Modules.Radar, 1009), @"CREATE TABLE #TRACE_FLAGS (TraceFlag INT, Status INT, Global INT, Session INT);
INSERT INTO #TRACE_FLAGS EXEC ('DBCC TRACESTATUS(1222, -1) WITH NO_INFOMSGS');
SELECT (SELECT COUNT(*) FROM sys.server_event_sessions WHERE name = '" + DeadlockMonitorSession + @"') AS CONFIG_EXIST,
COALESCE((SELECT MAX(Status) FROM #TRACE_FLAGS WHERE TraceFlag = 1222 AND Global = 1), 0) AS TRACE_STATUS;
DROP TABLE #TRACE_FLAGS;" },
            // @P0: the deadlock monitor's activity.
            { (CEnumerator.Modules.Radar, 1010), "SELECT ACTIVITY_ID, ACTIVITY_NAME FROM RADAR_ACTIVITIES WHERE IS_ACTIVE = 1 AND ACTIVITY_ID = @P0" },
            { (CEnumerator.Modules.Radar, 1011), "ALTER EVENT SESSION [" + DeadlockMonitorSession + "] ON SERVER STATE = START" },
            { (CEnumerator.Modules.Radar, 1012), "ALTER EVENT SESSION [" + DeadlockMonitorSession + "] ON SERVER STATE = STOP" },
            // Reserves {2} numbers of counter {1} in table {0}; returns the counter after.
            { (CEnumerator.Modules.Diagnostics, 1035), "UPDATE {0} SET {1} = {1} + {2} OUTPUT INSERTED.{1}" },
        };
    }
}
