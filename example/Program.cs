// A caller of the Radar: a database on the SQL Server stand-in with the product's tables and a
// little server state, the activities due, then every diagnosis section.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using SqlServerStandIn;
using Wrench_DataContract.Utilities;
using Wrench_Radar;
using Wrench_Shared;
using Wrench_Utilities;

// The database file is rebuilt on every run: File.Delete does nothing when the file is absent, so
// the first run does not fail, and later runs start from an empty database.
string sDatabase = Path.Combine(Path.GetTempPath(), "WrenchRadarExample.db");
File.Delete(sDatabase);
// One baton is handed by ref to every component built below, so whatever they write to its
// Messages is what the end of the program prints.
CBaton oBaton = new CBaton { iUserId = 1 };
oBaton.ConfigManager.ConnectionString = "Data Source=" + sDatabase + ";Pooling=False";
// Replacing the default SqlClientFactory.Instance makes CDBManager open its connections through
// this provider, with the connection string set just above.
oBaton.ConfigManager.DbProviderFactory = SqlServerStandInFactory.Instance;

CDBManager oDBManager = new CDBManager(ref oBaton);
// The schema script is read from the Wrench_SQLBank folder beside the executable and run as one
// batch before any server data is inserted.
oDBManager.ExecuteSQL(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Wrench_SQLBank", "WrenchRadar.sql")));
// The server to diagnose: one database with a fragmented index, little free disk, a missing index, a deadlock.
oDBManager.ExecuteSQL(@"INSERT INTO global_variables (NAME, VALUE) VALUES ('VERSION', 'Microsoft SQL Server 2022 (RTM) - 16.0.1000.6 (X64)');
INSERT INTO sys.user_token (name, type) VALUES ('db_owner', 'ROLE');
INSERT INTO sys.databases (database_id, name, compatibility_level, recovery_model_desc, is_auto_close_on) VALUES (5, 'WrenchRadarExample', 160, 'FULL', 1);
INSERT INTO sys.tables (object_id, name, create_date, modify_date) VALUES (101, 'ORDERS', '2026-01-05T10:00:00.000', '2026-12-01T10:00:00.000'), (102, 'ORDERS_BACKUP', '2026-11-02T09:00:00.000', '2026-11-02T09:00:00.000');
INSERT INTO sys.partitions (object_id, index_id, rows) VALUES (101, 1, 250000), (102, 0, 1200);
INSERT INTO sys.indexes (object_id, index_id, name) VALUES (101, 1, 'PK_ORDERS'), (101, 2, 'IX_ORDERS_DATE');
INSERT INTO sys.dm_db_index_physical_stats (database_id, object_id, index_id, page_count, avg_fragmentation_in_percent) VALUES (5, 101, 1, 4200, 62.5), (5, 101, 2, 800, 18);
INSERT INTO sys.triggers (name, parent_id, is_ms_shipped) VALUES ('TR_ORDERS_AUDIT', 101, 0), ('TR_ORDERS_STOCK', 101, 0);
INSERT INTO sys.dm_os_sys_memory (total_physical_memory_kb, available_physical_memory_kb, system_memory_state_desc) VALUES (16777216, 524288, 'Available physical memory is low');
INSERT INTO sys.dm_os_enumerate_fixed_drives (fixed_drive_path, drive_type_desc, free_space_in_bytes) VALUES ('C:\', 'LOCAL_DRIVE', 6442450944), ('D:\', 'LOCAL_DRIVE', 214748364800);
INSERT INTO sys.dm_db_missing_index_details (index_handle, database_id, statement, equality_columns, inequality_columns, included_columns) VALUES (1, 5, '[WrenchRadarExample].[dbo].[ORDERS]', '[CUSTOMER_ID]', NULL, '[TOTAL]');
INSERT INTO sys.dm_db_missing_index_groups (index_group_handle, index_handle) VALUES (1, 1);
INSERT INTO sys.dm_db_missing_index_group_stats (group_handle, user_seeks, avg_user_impact) VALUES (1, 1800, 91.5);
INSERT INTO msdb.dbo.sysjobs (job_id, name, enabled) VALUES ('J1', 'Nightly ETL', 1);
INSERT INTO msdb.dbo.sysjobhistory (instance_id, job_id, step_id, run_status, run_duration) VALUES (1, 'J1', 0, 1, 1502), (2, 'J1', 0, 1, 1230);
INSERT INTO sys.server_event_sessions (event_session_id, name) VALUES (1, 'WRENCH_DEADLOCK_MONITOR');
INSERT INTO sys.fn_xe_file_target_read_file (object_name, event_data, timestamp_utc) VALUES ('xml_deadlock_report', '<deadlock><victim-list><victimProcess id=""process1"" /></victim-list></deadlock>', '2026-12-12T08:15:00.000');");

CRadarDiagnostics oRadar = new CRadarDiagnostics(ref oBaton);
// An empty DataRequest carries no objectProperties; the return code is kept for the exit code at
// the end.
CEnumerator.ReturnCode eResult = oRadar.ProcessDiagnostics(new DataRequest());
Console.WriteLine("ProcessDiagnostics (activities due): " + eResult);
// RADAR_ACTIVITY_PROCESS is read back after ProcessDiagnostics; each row's ItemArray gives its
// columns in select order, ACTIVITY_ID then PROCESS_RESULTS.
Print("RADAR_ACTIVITY_PROCESS", oDBManager.GetData("SELECT ACTIVITY_ID, PROCESS_RESULTS FROM RADAR_ACTIVITY_PROCESS ORDER BY ACTIVITY_ID").Tables[0].Rows.Cast<DataRow>().Select(r => r.ItemArray));

DataRequest oRequest = new DataRequest();
// Enumerable.Range(1, 11) yields 1 through 11, the values of CEnumerator.Diagnostics from
// SQLServerAndDatabaseConfiguration to DiskSpace, so every section is asked for in one request.
oRequest.objectProperties.Add(new ObjectProperty { PROPERTY = "DIAGNOSIS", PROPERTY_VALUE = Enumerable.Range(1, 11).ToList() });
DataResponse oResponse = oRadar.GetDiagnosticsDetails(oRequest);
// DataList maps a table name to its rows, each row a list of BaseDataType fields, printed here as
// FieldName=Value pairs.
foreach (KeyValuePair<string, List<List<Wrench_DataContract.BaseDataType>>> oTable in oResponse.DataList)
    Print(oTable.Key, oTable.Value.Select(r => r.Select(f => f.FieldName + "=" + f.Value).ToArray<object>()));

Console.WriteLine("Messages (status " + oBaton.Messages.ProcessStatus + "):");
foreach (CMessage oMessage in oBaton.Messages)
    Console.WriteLine("  " + oMessage);
// Exit code 0 needs both a Success return from ProcessDiagnostics and exactly 12 tables in the
// response; any other return code or table count gives 1.
return eResult == CEnumerator.ReturnCode.Success && oResponse.DataList.Count == 12 ? 0 : 1;

// Prints the table name, then each row indented by two spaces with its values joined by " | "; a
// row { 1, "OK" } prints as "  1 | OK".
static void Print(string sTable, IEnumerable<object[]> lstRows)
{
    Console.WriteLine(sTable + ":");
    foreach (object[] oRow in lstRows)
        Console.WriteLine("  " + string.Join(" | ", oRow));
}
