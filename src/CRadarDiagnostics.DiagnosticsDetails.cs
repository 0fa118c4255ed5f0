/*
 * Builds a performance diagnostics response by running a chosen set of database checks and merging
 * their result tables into one DataSet. The request's property values are first collected into a
 * list of diagnosis numbers. Each check runs when its number appears in that list. Each check
 * fills a scratch DataSet through a ref helper, renames that set's first table to a fixed section
 * name and copies it into the shared result set. Most failing checks stop the run and return a
 * response without data. Otherwise the merged set is converted into the response's data list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;


using Wrench_Shared;
using Wrench_FileManager;
using Wrench_Utilities;
using Wrench_MessageBank;
using Wrench_DataContract.Utilities;
using Wrench_SQLBank;

namespace Wrench_Radar
{
    public partial class CRadarDiagnostics
    {
        #region Public Functions

        /// <summary>
        /// This will run diagnostic check(Performance diagnostics)
        /// </summary>
        public DataResponse GetDiagnosticsDetails(DataRequest oGetDiagnosticsDetailsRequest)
        {
            // The diagnostics manager is used only for the diagnosis pass that runs before the
            // request is inspected.
            CDiagnostics oDiagnosticManager = new CDiagnostics(ref moBaton);
            List<string> lstAdditionalMsg = null;
            // Runs the stored summary query for the report-tables section; the other sections go
            // through helper methods instead.
            CDBManager oDiagnosticDBManager = new CDBManager(ref moBaton);

            List<SQL> lstSQL = null;
            List<int> lstDiagnosisNo = null;
            DataResponse oResponse = new DataResponse();
            // Collects the copied section tables in the order the checks run below, from
            // SQL_SERVER_INFO through DISK_STORAGE; this set is what becomes the response's data
            // list.
            DataSet oResultSet = null;
            // Scratch set that is reset to null before each helper call and filled through the
            // helper's ref parameter, so no table from an earlier section can leak into a later
            // one.
            DataSet oSet = null;

            try
            {
                
                // The diagnosis pass runs with the enum's default trigger before the null check,
                // so it happens even when the request is missing.
                oDiagnosticManager.WrenchDiagnosis(default(CEnumerator.DiagnosisTrigger));

                // A null request adds message 7, marks the process as failed and returns a
                // response with no data list.
                if (oGetDiagnosticsDetailsRequest == null)
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 7), "", -1, -1, "", 1);
                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;

                    return oResponse;
                }

                // Collects the diagnosis numbers from every request property. For example, a
                // property holding 3 and another holding the list [5, 6] give [3, 5, 6]. With no
                // properties the list stays empty, so no section below matches and the response
                // carries no tables.
                lstDiagnosisNo = new List<int>();
                for (int iValues = 0; iValues < oGetDiagnosticsDetailsRequest.objectProperties.Count; iValues++)
                {
                    // A single integer value adds one number, while a value that is already a list
                    // of int adds all of its items.
                    if (oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE is Int64 || oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE is int)
                        lstDiagnosisNo.Add((int)oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE);
                    else if (oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE is List<int>)
                        lstDiagnosisNo.AddRange(oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE);
                    else
                    {
                        // Any other value is treated as a convertible list: it is checked as a
                        // list of 64-bit integers, then converted again to ints and appended.
                        if (oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE.ToObject<List<Int64>>() is List<Int64>)
                        {
                            lstDiagnosisNo.AddRange(oGetDiagnosticsDetailsRequest.objectProperties[iValues].PROPERTY_VALUE.ToObject<List<int>>());
                        }
                    }
                }

                oResultSet = new DataSet();

                // On Azure PaaS the server and database configuration check is skipped without a
                // message, so the result simply has no SQL_SERVER_INFO table there.
                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.SQLServerAndDatabaseConfiguration))
                {
                    if (!IsAzurePaaS())
                    {
                        oSet = null;
                        // The helper's first table is renamed and then fetched back by that name.
                        // Copy is needed because a DataTable that already belongs to one DataSet
                        // cannot be added to another.
                        if (GetServerInfo(ref oSet) == CEnumerator.ReturnCode.Successfull)
                        {
                            oSet.Tables[0].TableName = "SQL_SERVER_INFO";
                            oResultSet.Tables.Add((oSet.Tables["SQL_SERVER_INFO"]).Copy());
                        }
                        else
                        {
                            // Returning here leaves the response without a data list, so any
                            // tables gathered by earlier sections are dropped. The same holds for
                            // every early return below.
                            moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 8), "", -1, -1, "", 1);
                            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                            return oResponse;
                        }
                    }

                }

                // Unlike the server and scheduler checks, the hub configuration check runs whether
                // or not the database is Azure PaaS.
                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.WrenchHubConfiguration))
                {
                    oSet = null;
                    if (GetWrenchDBDetails(ref oSet) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "WRENCH_DB_INFO";
                        oResultSet.Tables.Add((oSet.Tables["WRENCH_DB_INFO"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 9), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.DBScheduler))
                {
                    if (!IsAzurePaaS())
                    {


                        oSet = null;
                        // The scheduler helper is called with an empty string as its first
                        // argument.
                        if (GetDBScheduleDetails("", ref oSet) == CEnumerator.ReturnCode.Successfull)
                        {
                            oSet.Tables[0].TableName = "DB_SCHEDULER";
                            oResultSet.Tables.Add((oSet.Tables["DB_SCHEDULER"]).Copy());
                        }
                        else
                        {
                            // A failed scheduler lookup is reported with the SQLAgentJobsNotExists
                            // message rather than a generic one.
                            moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, (int)CEnumerator.ErrorMessage.SQLAgentJobsNotExists), "", -1, -1, "", 1);
                            moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                            return oResponse;
                        }
                    }
                    else
                    {
                        // On Azure PaaS this records a not-supported message and a failed status
                        // but does not return. Later sections still run, and the final success
                        // assignment replaces this status, so only the message remains.
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.ReportTables))
                {
                    lstSQL = new List<SQL>();
                    oSet = null;
                    // The summary comes straight from a stored query rather than a helper method.
                    // A failed query leaves the set without tables.
                    lstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.WrenchRadar, 9) });
                    // GetData runs the query list. Only the first returned table is kept as the
                    // summary.
                    oSet = oDiagnosticDBManager.GetData(lstSQL);
                    if (oSet.Tables.Count > 0)
                    {
                        oSet.Tables[0].TableName = "DIAGNOSIS_SUMMARY";
                        oResultSet.Tables.Add(oSet.Tables["DIAGNOSIS_SUMMARY"].Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 12), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.IndexAnalysis))
                {
                    oSet = null;
                    // The index helper is called with an empty string as its first argument.
                    if (GetMissingIndexDetails("", ref oSet) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "MISSING_INDEXES";
                        oResultSet.Tables.Add((oSet.Tables["MISSING_INDEXES"]).Copy());
                    }
                    else
                    {
                        // A failed missing-index lookup sets the failed status without adding a
                        // message of its own. The reindex check below behaves the same way.
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.IndexFragmentation_CF))
                {
                    oSet = null;
                    // The reindex helper is called with an empty string as its first argument.
                    if (GetReIndexingList("", ref oSet) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "DB_REINDEX";
                        oResultSet.Tables.Add((oSet.Tables["DB_REINDEX"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.Error_Log))
                {
                    oSet = null;
                    // The error-log section makes two calls, for the normal and then the
                    // unexpected log type, and produces two tables. If either call fails, the run
                    // returns with message 18, which the remaining sections share.
                    if (GetErrorLogDetails(ref oSet, (int)CEnumerator.DiagnosisErrorLogType.NormalErrorLog, null, null) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "DB_ERROR_LOGS";
                        oResultSet.Tables.Add((oSet.Tables["DB_ERROR_LOGS"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 18), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }

                    oSet = null;
                    // This call passes the same null arguments as the first one and differs only
                    // in the log type.
                    if (GetErrorLogDetails(ref oSet, (int)CEnumerator.DiagnosisErrorLogType.UnExpectedErrorLog, null, null) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "UNEXPECTED_ERROR_LOGS";
                        oResultSet.Tables.Add((oSet.Tables["UNEXPECTED_ERROR_LOGS"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 18), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }

                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.DeadLock))
                {
                    oSet = null;

                    // The condition string is handed to the deadlock helper. In T-SQL, DB_NAME()
                    // returns the current database's name, so the results are narrowed to the
                    // connected database.
                    if (GetDeadLockDetails("AND db.name = DB_NAME()", ref oSet) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "DEAD_LOCK";
                        oResultSet.Tables.Add((oSet.Tables["DEAD_LOCK"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 18), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }


                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.Vaults))
                {
                    oSet = null;
                    // The vault usage helper takes its scratch set first and a numeric argument
                    // second, which is the reverse of most helpers here.
                    if (GetVaultUsageDetails(ref oSet, -1) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "VAULT_USAGE";
                        oResultSet.Tables.Add((oSet.Tables["VAULT_USAGE"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 18), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.TemporaryTables))
                {
                    oSet = null;
                    // The temporary-tables helper is called with an empty string as its first
                    // argument.
                    if (GetTemporaryTables("", ref oSet) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "TEMPORARY_TABLES";
                        oResultSet.Tables.Add((oSet.Tables["TEMPORARY_TABLES"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 18), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                if (lstDiagnosisNo == null || lstDiagnosisNo.Contains((int)CEnumerator.Diagnostics.DiskSpace))
                {
                    oSet = null;
                    // Disk space is the last section checked, so DISK_STORAGE is always the final
                    // table when it is present.
                    if (GetDiskSpaceDetails(ref oSet) == CEnumerator.ReturnCode.Successfull)
                    {
                        oSet.Tables[0].TableName = "DISK_STORAGE";
                        oResultSet.Tables.Add((oSet.Tables["DISK_STORAGE"]).Copy());
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, 18), "", -1, -1, "", 1);
                        moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.FunctionFailed;
                        return oResponse;
                    }
                }

                // A DataSet's Tables collection is never null, so this branch runs whenever no
                // section returned early, even if no table was added. It converts the set and
                // marks the process as successful.
                if (oResultSet.Tables != null)
                {
                    CTools oTool = new CTools(ref moBaton);
                    // The conversion receives the merged set only after every selected section has
                    // succeeded, which keeps partial results out of the response.
                    oResponse.DataList = oTool.DataSetToList(oResultSet);
                    moBaton.Messages.ProcessStatus = (int)CEnumerator.ReturnCode.Successfull;
                }

                
            }
            catch (Exception ex)
            {
                // Any exception adds the generic Radar error message with the exception text
                // attached. The status is not changed here, and the response is returned with
                // whatever data list it already had.
                lstAdditionalMsg = new List<string>();
                lstAdditionalMsg.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.WrenchRadar, (int)CMsgManager.Messages_Radar.Error, lstAdditionalMsg), "", -1, -1, "", 1);
            }
            finally
            {
                // Locals are cleared in the finally block for both normal and exceptional exits.
                // The response object itself is kept, because it is returned after the try block.
                lstAdditionalMsg = null;
                oDiagnosticDBManager = null;
                lstSQL = null;
                oResultSet = null;
                oSet = null;
                lstDiagnosisNo = null;

                

            }
            return oResponse;

        }


        #endregion


    }
}
