/*
 * Runs a database index maintenance pass for the Radar module and records its progress as an
 * activity process. The single entry point first refuses to start while an 'Alter Index' command
 * is active in the current database. If none is active, it cancels any maintenance process still
 * marked Running, and stops if one is still found after that. It then either executes
 * caller-supplied QUERY statements, each checked against the reindexing list, or fetches the full
 * index list and runs every statement. In the second case it updates the activity process with
 * cumulative weightage after each index and marks it Completed at the end. Outcomes are reported
 * through the return code and messages added to the shared baton.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_SQLBank;
using Wrench_MessageBank;
using static Wrench_Shared.CEnumerator.DBManager;

namespace Wrench_Radar
{
    /// <summary>
    ///  Class has implementation to perform diagnostics tasks like
    ///  SQL index defragmentation.
    /// </summary>
    public partial class CRadarDiagnostics
    {
        /// <summary>
        /// Shared context passed to every helper this class creates; failure and result messages
        /// are appended to its Messages collection.
        /// </summary>
        private CBaton moBaton;

        public CRadarDiagnostics(ref CBaton roBaton)
        {
            moBaton = roBaton;
        }

        /// <summary>
        /// Returns eSuccess only when every statement it attempts runs; every refusal or failure
        /// also adds a message to moBaton.Messages, and an exception is caught and reported rather
        /// than rethrown.
        /// </summary>
        public Wrench_Shared.CEnumerator.ReturnCode ProcessReIndex(DataRequest oProcessReIndexRequest)
        {
            Wrench_Shared.CEnumerator.ReturnCode nReturnValue = Wrench_Shared.CEnumerator.ReturnCode.eFailed;
            Wrench_Utilities.CDiagnostics DiagnosticsLogEvents = new Wrench_Utilities.CDiagnostics(ref moBaton);
            Wrench_Utilities.CTools oTools = new Wrench_Utilities.CTools(ref moBaton);
            Wrench_Utilities.CDBManager oDBManager = null;
            Wrench_Shared.CEnumerator.ReturnCode nTaskResult = Wrench_Shared.CEnumerator.ReturnCode.eUnknown;

            List<string> MessageParameters = null;
            List<SQL> moSQLs = null;
            List<string> oWheres = null;
            string nQuery = string.Empty;
            string nTableName = string.Empty;
            string nIndexName = string.Empty;
            string nProcessProgressInfo = string.Empty;
            string EndDateTime = string.Empty;
            DataSet oIndexList = null;
            DataSet oActiveCommands = null;
            DataSet oParameters = null;
            DataSet oMainDs = null;
            List<string> ActiveCommandFilters = null;
            List<string> CancelProcessParams = null;
            DataRow oRow = null;
            decimal nWeightage = 0;
            int nProcessID = -1;
            List<String> oCommands = null;

            try
            {
                // Paired with the exit trigger in the finally block, so the exit is logged on
                // every early return as well.
                DiagnosticsLogEvents.WrenchDiagnosis(Wrench_Shared.CEnumerator.DiagnosisTrigger.eTriggerOperationEntry);
                oDBManager = new CDBManager(ref moBaton);

                oCommands = new List<String>();
                // Only properties named QUERY (case-insensitive) are kept; an empty list selects
                // the full reindexing branch further down.
                for (int i = 0; i < oProcessReIndexRequest.objectProperties.Count; i++)
                {
                    if ((oProcessReIndexRequest.objectProperties[i].PROPERTY is string) && (oProcessReIndexRequest.objectProperties[i].PROPERTY.ToUpper() == "QUERY"))
                        oCommands.Add(oProcessReIndexRequest.objectProperties[i].PROPERTY_VALUE.ToString());
                }
                ActiveCommandFilters = new List<string>();
                moSQLs = new List<SQL>();
                // The filter limits the active-command lookup to 'Alter Index' requests in the
                // current database, and its quotes are passed as the placeholder token instead of
                // literal quotes.
                ActiveCommandFilters.Add(" AND R.command IN ('Alter Index') AND db_id()=r.database_id".Replace("'", "*_NCS_SINGLE_QUOTES_*"));
                moSQLs.Add(new SQLClass { Query = Wrench_SQLBank.CSQLManager.FilterFields(Wrench_SQLBank.CSQLManager.GetSQL(Wrench_Shared.CEnumerator.Modules.eRadar, 2, ActiveCommandFilters), " TOP(1) SESSION_ID"),
                    TableName = "ACTIVE_COMMANDS"
                });
                if (moSQLs.Count > 0)
                {
                    oActiveCommands = oDBManager.GetData(moSQLs);
                }
                // Work proceeds only when the lookup returns a table with no rows; a running
                // 'Alter Index' session, or no table collection at all, falls to the eNotFound
                // refusal below.
                if (oActiveCommands.Tables != null && oActiveCommands.Tables["ACTIVE_COMMANDS"].Rows.Count == 0)
                {
                    oParameters = new DataSet();
                    // Builds a SET clause that changes PROCESS_STATUS to Cancelled, applied to
                    // DatabaseMaintenance processes that are still Running, since no index command
                    // is actually executing for them.
                    CSQLManager.MakeParm(ref oParameters, "PROCESS_STATUS", Wrench_Shared.CEnumerator.DBManager.DataTypes.eLong, ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Cancelled).ToString(), DBOperators.eEqual);
                    CancelProcessParams = new List<string>();
                    CancelProcessParams.Add(CSQLManager.GetSetStatement(moBaton.clientTimeZone, oParameters));
                    CancelProcessParams.Add(((int)Wrench_Shared.CEnumerator.Radar.ActivityProcesses.DatabaseMaintenance).ToString());
                    CancelProcessParams.Add(" AND PROCESS_STATUS=" + (int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Running);
                    oWheres = new List<string>();
                    oWheres.Add(CSQLManager.GetSQL(Wrench_Shared.CEnumerator.Modules.eRadar,
                        (int)Wrench_Shared.CEnumerator.Queries.eRadar.eRADARMAINTENANCEACTIVITYPROCESSUPDATE, CancelProcessParams));
                    // If the stale processes cannot be cancelled, the run stops before any index
                    // statement is executed.
                    if (oDBManager.ExecuteSQL(oWheres) != Wrench_Shared.CEnumerator.ReturnCode.eSuccess)
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.eRadar, (int)Wrench_Shared.CEnumerator.ResultCodes.eCancelFailed, null, 1));
                        return nReturnValue;
                    }
                }
                else
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.eRadar, (int)Wrench_Shared.CEnumerator.ResultCodes.eNotFound, null, 1));
                    return nReturnValue;
                }
                oParameters = new DataSet();
                CSQLManager.MakeParm(ref oParameters, "ACTIVITY_ID", Wrench_Shared.CEnumerator.DBManager.DataTypes.eLong, ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcesses.DatabaseMaintenance).ToString(), DBOperators.eEqual);
                CSQLManager.MakeParm(ref oParameters, "PROCESS_STATUS", Wrench_Shared.CEnumerator.DBManager.DataTypes.eLong, ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Running).ToString(), DBOperators.eEqual);
                // nProcessID stays -1 when no Running maintenance process exists; any positive id
                // means one survived the cancel step, so the run is refused.
                oDBManager.GetFieldValue("RADAR_ACTIVITY_PROCESS", "RADAR_PROCESS_ID", ref nProcessID, oParameters);
                if (nProcessID > 0)
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.eRadar, (int)Wrench_Shared.CEnumerator.ResultCodes.eCancelFailed, null, 1));
                    return nReturnValue;
                }

                if (oCommands.Count > 0)
                {
                    // Only the statements that the reindexing list itself builds are run; any other is refused as failed.
                    GetReIndexingList("", ref oIndexList);
                    // Each command must equal a QUERY value from the list exactly, as a
                    // case-sensitive string, and it is only executed if that match is found. A
                    // refused or failed command is reported with its text but does not stop the
                    // loop. No activity process is created or updated on this branch.
                    for (var i = 0; i < oCommands.Count; i++)
                    {
                        if (oIndexList.Tables.Count == 0 || !oIndexList.Tables[0].Rows.Cast<DataRow>().Any(r => r["QUERY"].ToString() == oCommands[i])
                            || oDBManager.ExecuteSQL(oCommands[i]) == Wrench_Shared.CEnumerator.ReturnCode.eFailed)
                        {
                            MessageParameters = new List<string>();
                            nIndexName = oCommands[i] + "\n";
                            nReturnValue = Wrench_Shared.CEnumerator.ReturnCode.eFailed;
                            // Setting nTaskResult to eFailed is what keeps the final check at the
                            // end of the try from turning the result into eSuccess.
                            nTaskResult = Wrench_Shared.CEnumerator.ReturnCode.eFailed;
                            MessageParameters.Add(nIndexName);
                            moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.eRadar,
                            (int)Wrench_Shared.CEnumerator.ResultCodes.eDBObjectReindexingFailed, MessageParameters, 1));
                        }
                    }
                }
                else
                {
                    oIndexList = new DataSet();
                    moSQLs = new List<SQL>();
                    oWheres = new List<string>();
                    // Adds a WEIGHTAGE column giving each index's share of @TotalPageCount as a
                    // percentage; for example, page counts of 300 and 700 out of 1000 give 30 and
                    // 70.
                    oWheres.Add(",(PAGE_COUNT/@TotalPageCount)*100 AS WEIGHTAGE");
                    oWheres.Add(string.Empty);
                    moSQLs.Add(new SQL
                    {
                        Query = Wrench_SQLBank.CSQLManager.GetSQL(Wrench_Shared.CEnumerator.Modules.eRadar, (int)Wrench_Shared.CEnumerator.Queries.eRadar.GetDataBaseIndexList, oWheres),
                        TableName = "REINDEXING_LIST"
                    });
                    if (moSQLs.Count > 0)
                    {
                        oIndexList = oDBManager.GetData(moSQLs);
                    }
                    // An empty list counts as success, and no activity process is inserted for it.
                    if (oIndexList.Tables != null && oIndexList.Tables["REINDEXING_LIST"].Rows.Count == 0)
                    {
                        nReturnValue = Wrench_Shared.CEnumerator.ReturnCode.eSuccess;
                        return nReturnValue;
                    }
                    // Inserting a new Activity Process
                    oMainDs = GetSchemaActivityProcess();
                    oRow = oMainDs.Tables["INPUT_MAIN"].NewRow();
                    oRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcesses.DatabaseMaintenance).ToString();
                    oRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Running).ToString();
                    oMainDs.Tables["INPUT_MAIN"].Rows.Add(oRow);
                    oMainDs.AcceptChanges();
                    // The Add operation is expected to write the generated RADAR_PROCESS_ID back
                    // into oMainDs, which is read next; if it fails, the method returns eFailed
                    // before any index work.
                    nTaskResult = ManageActivityProcess(ref oMainDs, Wrench_Shared.CEnumerator.Radar.ActivityOperations.Add);
                    if (nTaskResult != Wrench_Shared.CEnumerator.ReturnCode.eSuccess)
                    {
                        return nReturnValue;
                    }
                    if (oMainDs.Tables["INPUT_MAIN"].Rows.Count > 0)
                    {
                        // A missing or non-numeric id leaves nProcessID at 0, and the progress
                        // updates below then carry that value.
                        Int32.TryParse(oMainDs.Tables[0].Rows[0]["RADAR_PROCESS_ID"].ToString(), out nProcessID);
                    }
                    nTableName = string.Empty;
                    // Statements run in list order, and the first failure stops the loop. The
                    // process row is then left Running, and the next call's cancel step marks it
                    // Cancelled.
                    for (var i = 0; i < oIndexList.Tables["REINDEXING_LIST"].Rows.Count; i++)
                    {
                        nQuery = oIndexList.Tables["REINDEXING_LIST"].Rows[i]["QUERY"].ToString();
                        if (oDBManager.ExecuteSQL(nQuery) == Wrench_Shared.CEnumerator.ReturnCode.eFailed)
                        {
                            // The failure message names the object as TABLE_NAME.INDEX_NAME
                            // followed by a newline.
                            nTableName = oIndexList.Tables["REINDEXING_LIST"].Rows[i]["TABLE_NAME"].ToString()
                            + "." + oIndexList.Tables["REINDEXING_LIST"].Rows[i]["INDEX_NAME"].ToString() + "\n";
                            MessageParameters = new List<string>();
                            MessageParameters.Add(nTableName);
                            moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.eRadar,
                            (int)Wrench_Shared.CEnumerator.ResultCodes.eDBObjectReindexingFailed, MessageParameters, 1));

                            return nReturnValue;
                        }
                        // Weightage accumulates across rows, so with the 30/70 example the stored
                        // percentage goes 30 and then 100. decimal.Parse uses the current culture.
                        nWeightage += decimal.Parse(oIndexList.Tables["REINDEXING_LIST"].Rows[i]["WEIGHTAGE"].ToString());
                        if (i + 1 < oIndexList.Tables["REINDEXING_LIST"].Rows.Count)
                        {
                            // Before the last row, the progress text names the next index with its
                            // page count and fragmentation; after the last row only the percentage
                            // is shown.
                            nProcessProgressInfo = nWeightage.ToString() + "% Completed,\n Active Index:"
                                + oIndexList.Tables["REINDEXING_LIST"].Rows[i + 1]["TABLE_NAME"].ToString()
                                + "." + oIndexList.Tables["REINDEXING_LIST"].Rows[i + 1]["INDEX_NAME"].ToString()
                                + "(Page Count:" + oIndexList.Tables["REINDEXING_LIST"].Rows[i + 1]["PAGE_COUNT"].ToString()
                                + ", Fragmentation% : " + oIndexList.Tables["REINDEXING_LIST"].Rows[i + 1]["AVG_FRAGMENTATION_IN_PERCENT"].ToString() + ")";
                        }
                        else
                        {
                            nProcessProgressInfo = nWeightage.ToString() + "% Completed";
                        }
                        // A fresh schema row carrying only the id, percentage and progress text is
                        // built for each update, so other columns are not supplied.
                        oMainDs = GetSchemaActivityProcess();
                        oRow = oMainDs.Tables["INPUT_MAIN"].NewRow();
                        oRow["RADAR_PROCESS_ID"] = nProcessID.ToString();
                        oRow["PROCESS_PERCENTAGE"] = nWeightage.ToString();
                        oRow["PROCESS_PROGRESS_INFO"] = nProcessProgressInfo;
                        oMainDs.Tables["INPUT_MAIN"].Rows.Add(oRow);
                        oMainDs.AcceptChanges();
                        nTaskResult = ManageActivityProcess(ref oMainDs, Wrench_Shared.CEnumerator.Radar.ActivityOperations.Update);
                        if (nTaskResult != Wrench_Shared.CEnumerator.ReturnCode.eSuccess)
                        {
                            nReturnValue = Wrench_Shared.CEnumerator.ReturnCode.eFailed;
                            return nReturnValue;
                        }

                    }
                    // The end time is taken once, after all statements have run.
                    EndDateTime = oTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.eDateAndTimeWithMinuteAccuracy, false, Wrench_Shared.CEnumerator.Utilities.CustomDateFormat.eDateAndTimeWithMinuteAccuracyDateInPrevioustime);
                    oMainDs = GetSchemaActivityProcess();
                    oRow = oMainDs.Tables["INPUT_MAIN"].NewRow();
                    oRow["RADAR_PROCESS_ID"] = nProcessID.ToString();
                    // The final percentage is set to 100 rather than the summed weightage, so
                    // rounding in the per-index shares does not leave the finished process below
                    // 100.
                    oRow["PROCESS_PERCENTAGE"] =  (100).ToString();
                    oRow["PROCESS_END"] = EndDateTime;
                    oRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
                    // The result text counts every row in the list; reaching this point means none
                    // of them failed.
                    oRow["PROCESS_RESULTS"] = oIndexList.Tables["REINDEXING_LIST"].Rows.Count.ToString()+ " Indexes are Rebuilded/Reorganized";
                    oRow["PROCESS_PROGRESS_INFO"] = "";
                    oMainDs.Tables["INPUT_MAIN"].Rows.Add(oRow);
                    oMainDs.AcceptChanges();
                    nTaskResult = ManageActivityProcess(ref oMainDs, Wrench_Shared.CEnumerator.Radar.ActivityOperations.Update);
                    if (nTaskResult != Wrench_Shared.CEnumerator.ReturnCode.eSuccess)
                    {
                        return nReturnValue;
                    }
                    nReturnValue = Wrench_Shared.CEnumerator.ReturnCode.eSuccess;
                }

                // A QUERY command that failed above keeps the failure.
                if (nTaskResult != Wrench_Shared.CEnumerator.ReturnCode.eFailed)
                    nReturnValue = Wrench_Shared.CEnumerator.ReturnCode.eSuccess;
            }
            catch (Exception exc)
            {
                // The exception text goes into an eOthers message, and nReturnValue keeps its
                // earlier value, which is eFailed on every path that can throw.
                MessageParameters = new List<string>();
                MessageParameters.Add(exc.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.eRadar,
                    (int)Wrench_Shared.CEnumerator.ResultCodes.eOthers, MessageParameters, 1));
            }
            finally
            {
                DiagnosticsLogEvents.WrenchDiagnosis(Wrench_Shared.CEnumerator.DiagnosisTrigger.eTriggerOperationExit);
                // Releases the locals after the exit trigger has been logged; this has no effect
                // on the returned value.
                DiagnosticsLogEvents = null;
                oDBManager = null;
                ActiveCommandFilters = null;
                MessageParameters = null;
                oWheres = null;
                oTools = null;
                moSQLs = null;
                oIndexList = null;
                oActiveCommands = null;
                oParameters = null;
                oMainDs = null;
                CancelProcessParams = null;
                oRow = null;
                oCommands = null;
            }
            return nReturnValue;
        }
    }
}
