/*
 * Runs and configures Radar diagnostic activities. ProcessDiagnostics runs the activities named in
 * the request. When the request names none, it asks the database which ones are due and hands that
 * list to ProcessActivities. ConfigureRadarActivities builds one INPUT_MAIN row from the request
 * and writes it through UpdateActivity. For the AnalyzeDBHealth activity it then calls
 * ConfigureHealthForDeadlockMonitor. Both methods report problems by adding messages to
 * moBaton.Messages and return GenericFailure unless every step succeeds. An exception is caught
 * and recorded as a Radar error message carrying ex.Message.
 */
using System;
using System.Collections.Generic;
using Wrench_DataContract.Radar;
using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_FileManager;
using Wrench_Shared;
using Wrench_Utilities;
using System.Data;
using System.Data.SqlClient;
using Wrench_SQLBank;
using System.Reflection;
using System.Net.Mail;

namespace Wrench_Radar
{
    public partial class CRadarDiagnostics
    {
        /// <summary>
        /// This function processes the different activities for the Radar.
        /// </summary>
        /// <param name="oProcessDiagnosticsRequest">Takes a DataRequest object. Typically Module=Radar,SubModule=Radar</param>
        /// <returns>enum across Module,Action and DiagnosticsCode families</returns>
        public CEnumerator.ReturnCode ProcessDiagnostics(DataRequest oProcessDiagnosticsRequest)
        {
            List<string> olstArgs = null;
            // Starts as GenericFailure so that every early return below reports failure; only the
            // final branch sets SUCCESS.
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.GenericFailure;
            List<SQL> lstSQL = new List<SQL>();
            List<String> lstMode = new List<string>();
            DataSet oProcessDiagnosticsResult = null;
            // Built from the shared moBaton by reference, so this manager works against the same
            // baton whose Messages list the method appends to.
            CDBManager oDBManager = new CDBManager(ref moBaton);
            List<CEnumerator.Radar.Activity> lstActivity = null;
            int iActivityAction = -1;
            try
            {
                // A null request adds Radar message 7 and returns GenericFailure before any query
                // runs.
                if (oProcessDiagnosticsRequest == null)
                {
                    this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 7));
                    return eReturnCode;
                }

                // Collects the activities the caller asked for explicitly; if any are found, the
                // database status query below is skipped entirely.
                lstActivity = new List<CEnumerator.Radar.Activity>();

                //Checking if ActivityID is exists 
                for (int i = 0; i < oProcessDiagnosticsRequest.objectProperties.Count; i++)
                {
                    // The property name is upper-cased before comparison, so "radar_actvity" also
                    // matches; only the spelling shown is recognised.
                    if ((oProcessDiagnosticsRequest.objectProperties[i].PROPERTY is string && (oProcessDiagnosticsRequest.objectProperties[i].PROPERTY.ToUpper() == "RADAR_ACTVITY")))
                    {
                        // Only integral values count; a value of any other type, such as the
                        // string "3", is skipped without a message, and that property then
                        // requests nothing.
                        if (oProcessDiagnosticsRequest.objectProperties[i].PROPERTY_VALUE is long || oProcessDiagnosticsRequest.objectProperties[i].PROPERTY_VALUE is int)
                        {
                            // PROPERTY_VALUE is dynamic, so (int) converts a boxed long as well as an int.
                            lstActivity.Add((CEnumerator.Radar.Activity)(int)oProcessDiagnosticsRequest.objectProperties[i].PROPERTY_VALUE);
                        }
                    }
                }

                
                // Only an empty explicit list lets the database choose which activities run.
                if (lstActivity.Count == 0)
                {
                    // In Azure PaaS the single mode argument passed to GetSQL is the
                    // IS_APPLICABLE_IN_AZURE=1 condition; elsewhere an empty string is passed in
                    // the same position.
                    if (IsAzurePaaS())
                        lstMode.Add(" AND IS_APPLICABLE_IN_AZURE=1");
                    else
                        lstMode.Add("");

                    //Calling proc to check the activities data to execute
                    lstSQL.Add(new SQL() { Query = CSQLManager.GetSQL(CEnumerator.Modules.Radar, (int)CEnumerator.Radar.ProcessActivity.GetActivityStatus, lstMode) });                    
                    // The result's first table is expected to hold one row per activity to run,
                    // each with an ACTIVITY_ID column.
                    oProcessDiagnosticsResult = oDBManager.GetData(lstSQL,false);
                    
                    //Check if we have activities to process or just return back to caller
                    if (oProcessDiagnosticsResult.Tables != null && oProcessDiagnosticsResult.Tables[0].Rows.Count > 0)
                    {
                        // When the query returns no rows, this block is skipped and
                        // ProcessActivities receives the empty list from above.
                        lstActivity = new List<CEnumerator.Radar.Activity>();

                        //Adding the Activities to List for executing
                        for (int i = 0; i < oProcessDiagnosticsResult.Tables[0].Rows.Count; i++)
                        {
                            // ACTIVITY_ID is read through its string form, so a value such as "5"
                            // parses to 5; a non-numeric value throws and ends up in the catch
                            // below.
                            iActivityAction = int.Parse(oProcessDiagnosticsResult.Tables[0].Rows[i]["ACTIVITY_ID"].ToString());
                            // Each case adds the same enum value it matched, so the switch works
                            // as a whitelist of the eleven activities listed.
                            switch (iActivityAction)
                            {
                                case (int)CEnumerator.Radar.Activity.AnalyzeLogDrive:
                                    lstActivity.Add(CEnumerator.Radar.Activity.AnalyzeLogDrive);
                                    break;
                                case (int)CEnumerator.Radar.Activity.RunSanityChecks:
                                    lstActivity.Add(CEnumerator.Radar.Activity.RunSanityChecks);
                                    break;
                                case (int)CEnumerator.Radar.Activity.AnalyzeDiagnostics:
                                    lstActivity.Add(CEnumerator.Radar.Activity.AnalyzeDiagnostics);
                                    break;
                                case (int)CEnumerator.Radar.Activity.AnalyzeDBHealth:
                                    lstActivity.Add(CEnumerator.Radar.Activity.AnalyzeDBHealth);
                                    break;
                                case (int)CEnumerator.Radar.Activity.DeadlockNotification:
                                    lstActivity.Add(CEnumerator.Radar.Activity.DeadlockNotification);
                                    break;
                                case (int)CEnumerator.Radar.Activity.PurgeLogs:
                                    lstActivity.Add(CEnumerator.Radar.Activity.PurgeLogs);
                                    break;
                                case (int)CEnumerator.Radar.Activity.QueryMonitor:
                                    lstActivity.Add(CEnumerator.Radar.Activity.QueryMonitor);
                                    break;
                                case (int)CEnumerator.Radar.Activity.MESSAGE_BANK_IMPORT:
                                    lstActivity.Add(CEnumerator.Radar.Activity.MESSAGE_BANK_IMPORT);
                                    break;
                                case (int)CEnumerator.Radar.Activity.MESSAGE_LOG_SYNC:
                                    lstActivity.Add(CEnumerator.Radar.Activity.MESSAGE_LOG_SYNC);
                                    break;
                                case (int)CEnumerator.Radar.Activity.AnalyzeQuery:
                                    lstActivity.Add(CEnumerator.Radar.Activity.AnalyzeQuery);
                                    break;
                                case (int)CEnumerator.Radar.Activity.AnalyzeLongRunningQuery:
                                    lstActivity.Add(CEnumerator.Radar.Activity.AnalyzeLongRunningQuery);
                                    break;
                                // One unknown ACTIVITY_ID aborts the whole run. No activity is
                                // processed, not even valid rows read earlier; message 13 is added
                                // and GenericFailure is returned, and the finally block still
                                // runs.
                                default:
                                    this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 13, this.moBaton.ConfigManager.DefaultLanguageID));
                                    return eReturnCode;
                            }
                        }
                    }
                }

                //Processing the Activities
                if (ProcessActivities(lstActivity) != CEnumerator.ReturnCode.SUCCESS)
                {
                    // Any non-SUCCESS result from ProcessActivities collapses to GenericFailure,
                    // so its specific code is not passed on to the caller.
                    eReturnCode = CEnumerator.ReturnCode.GenericFailure;
                }
                else
                {
                    eReturnCode = CEnumerator.ReturnCode.SUCCESS;
                }
            }
            catch (Exception ex) { olstArgs = new List<string>();  olstArgs.Add(ex.Message); this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, (int)CMsgManager.Messages_Radar.Error, olstArgs, this.moBaton.ConfigManager.DefaultLanguageID)); eReturnCode = CEnumerator.ReturnCode.GenericFailure; }
            finally
            {
                // Runs on every exit path, including the early returns, and only drops local
                // references.
                olstArgs = null;
                oProcessDiagnosticsResult = null;
                lstMode = null;
                lstSQL = null;
                oDBManager = null;
                lstActivity = null;
            }


            // Either SUCCESS from the activity run or GenericFailure from validation, the run
            // itself or an exception.
            return eReturnCode;
        }

        /// <summary>
        /// This function configures the wrench radar activity as active or inactive
        /// </summary>
        /// <param name="oConfigureRadarActivitiesRequest">A ActivityProcess object.</param>
        /// <returns>enum across Module,Action and DiagnosticsCode families</returns>
        public CEnumerator.ReturnCode ConfigureRadarActivities(ActivityProcess oConfigureRadarActivitiesRequest)
        {
            List<String> olstArgs = null;
            CEnumerator.ReturnCode eReturnCode = CEnumerator.ReturnCode.GenericFailure;
            // Stays -1 when the header or its ACTIVITY_ID is missing, and that -1 is what
            // ValidateActivity then receives.
            int iActivityId = -1;
            DataRow ActivityHeader = null;
            DataSet dsDataSet = null;
            try
            {
                #region VALIDATE INPUTS
                // A null request adds Radar message 7 and returns GenericFailure without touching
                // the database.
                if (oConfigureRadarActivitiesRequest == null)
                {
                    this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 7));
                    return eReturnCode;
                }

                if(oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.ACTIVITY_ID!= null)
                {
                    // Parsed from the string form; a non-numeric ACTIVITY_ID throws and is
                    // reported through the catch, so nothing is written.
                    iActivityId = int.Parse(oConfigureRadarActivitiesRequest.ActivityHeader.ACTIVITY_ID.ToString());
                }
                #endregion

                // Nothing is written unless ValidateActivity returns SUCCESS for the parsed ID;
                // any other result adds message 17 in the else branch.
                if (ValidateActivity(iActivityId) == CEnumerator.ReturnCode.SUCCESS)
                {
                    // The new row takes its columns from the INPUT_MAIN table supplied by
                    // GetSchemaActivities, so every column name assigned below must exist in that
                    // schema or the assignment throws.
                    dsDataSet = GetSchemaActivities();
                    ActivityHeader = dsDataSet.Tables["INPUT_MAIN"].NewRow();

                    #region INPUT CONSTRUCTION 
                    //INPUT STORAGE

                    //Input construction for procedure
                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.ACTIVITY_MODE != null)
                    {
                        // Each field is copied as a string and only when present; absent fields
                        // stay unset on the row, so the request decides which values
                        // UpdateActivity sees.
                        ActivityHeader["ACTIVITY_MODE"] = oConfigureRadarActivitiesRequest.ActivityHeader.ACTIVITY_MODE.ToString();
                    }

                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.ACTIVITY_ID != null)
                    {
                        ActivityHeader["ACTIVITY_ID"] = oConfigureRadarActivitiesRequest.ActivityHeader.ACTIVITY_ID.ToString();
                    }

                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.IS_ACTIVE != null)
                    {
                        ActivityHeader["IS_ACTIVE"] = oConfigureRadarActivitiesRequest.ActivityHeader.IS_ACTIVE.ToString();
                    }

                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.PROCESS_INTERVAL != null)
                    {
                        ActivityHeader["PROCESS_INTERVAL"] = oConfigureRadarActivitiesRequest.ActivityHeader.PROCESS_INTERVAL.ToString();
                    }

                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.PROCESS_DUE_DATE.HasValue)
                    {
                        // A nullable DateTime with a value formats through DateTime.ToString,
                        // which uses the current culture's date format.
                        ActivityHeader["PROCESS_DUE_DATE"] = oConfigureRadarActivitiesRequest.ActivityHeader.PROCESS_DUE_DATE.ToString();
                    }

                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.PROCESS_START_TIME.HasValue)
                    {
                        ActivityHeader["PROCESS_START_TIME"] = oConfigureRadarActivitiesRequest.ActivityHeader.PROCESS_START_TIME.ToString();
                    }

                    if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.EMAIL_ID != null)
                    {
                        ActivityHeader["EMAIL_ID"] = oConfigureRadarActivitiesRequest.ActivityHeader.EMAIL_ID.ToString();
                    }

                    // Exactly one row is added, so the count check below always finds a row at
                    // this point.
                    dsDataSet.Tables["INPUT_MAIN"].Rows.Add(ActivityHeader);

                    //accept changes mark the inputs in RowState as "Unchanged"
                    dsDataSet.AcceptChanges();
                    #endregion

                    //If we have some records then update the activity
                    if (dsDataSet.Tables["INPUT_MAIN"].Rows.Count > 0)
                    {
                        //Update the activities status
                        if (UpdateActivity(dsDataSet) != CEnumerator.ReturnCode.SUCCESS)
                        {
                            // A failed update returns GenericFailure without a message being added
                            // in this method, and deadlock health is left unchanged.
                            return eReturnCode;
                        }

                        #region To send OFF the healths
                        // Only a change to AnalyzeDBHealth goes on to switch deadlock health; a
                        // change to any other activity returns SUCCESS right after the update.
                        if (iActivityId == (int)CEnumerator.Radar.Activity.AnalyzeDBHealth)
                        {
                            // When IS_ACTIVE parses to 0, deadlock health is switched OFF. A
                            // non-numeric IS_ACTIVE throws here, after the update above has
                            // already been written.
                            if (oConfigureRadarActivitiesRequest.ActivityHeader != null && oConfigureRadarActivitiesRequest.ActivityHeader.IS_ACTIVE != null && int.Parse(oConfigureRadarActivitiesRequest.ActivityHeader.IS_ACTIVE.ToString()) == 0)
                            {
                                // For example, IS_ACTIVE "0" reaches this call with
                                // DEADLOCK_HEALTH_OFF, while "1" falls through to the ON call
                                // below.
                                if (ConfigureHealthForDeadlockMonitor((int)CEnumerator.Radar.DiagnosticsHealth.DEADLOCK_HEALTH_OFF) != CEnumerator.ReturnCode.SUCCESS)
                                {
                                    return eReturnCode;
                                }
                            }
                            // Any other IS_ACTIVE switches deadlock health ON.
                            else if (ConfigureHealthForDeadlockMonitor((int)CEnumerator.Radar.DiagnosticsHealth.DEADLOCK_HEALTH_ON) != CEnumerator.ReturnCode.SUCCESS)
                            {
                                return eReturnCode;
                            }
                        }

                        #endregion

                        
                        // A failed deadlock-health call above has returned GenericFailure, though the
                        // activity update is already written.
                        eReturnCode= CEnumerator.ReturnCode.SUCCESS;
                    }
                }
                else
                {
                    // Message 17 is added and the return value stays GenericFailure.
                    this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 17, this.moBaton.ConfigManager.DefaultLanguageID));
                }
                
            }
            catch (Exception ex) { olstArgs = new List<string>(); olstArgs.Add(ex.Message); this.moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, (int)CMsgManager.Messages_Radar.Error, olstArgs, this.moBaton.ConfigManager.DefaultLanguageID)); eReturnCode = CEnumerator.ReturnCode.GenericFailure; }
            finally
            {
                // Clears local references on every exit, including the early returns inside the
                // try.
                olstArgs = null;
                ActivityHeader = null;
                dsDataSet = null;
            }


            // SUCCESS only when validation, the update and any deadlock-health change all
            // succeeded; GenericFailure otherwise.
            return eReturnCode;
        }
    }
}
