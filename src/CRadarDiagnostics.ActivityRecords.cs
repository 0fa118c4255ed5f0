/*
 * Writes changes from an INPUT_MAIN table to radar process and activity records, builds the
 * DataSet shapes that such input is expected to have, and hands out new process ids. Both update
 * methods loop over the rows and collect each non-null column into a parameter DataSet.
 * CSQLManager turns that DataSet into a SET clause, which goes into a statement with the row's id,
 * and CDBManager runs the statements one row at a time, stopping at the first row that fails.
 * Every method works through the shared moBaton, which supplies the client time zone and collects
 * error messages, and each opens with a WrenchDiagnosis call. The update methods catch exceptions
 * and turn them into messages, while the schema builders and GetNextId let exceptions reach the
 * caller after their finally blocks run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Wrench_Shared;
using Wrench_DataContract;
using Wrench_FileManager;
using Wrench_Radar;
using Wrench_SQLBank;
using Wrench_MessageBank;
using Wrench_Utilities;


namespace Wrench_Radar
{
    public partial class CRadarDiagnostics
    {
        #region Radar    
        /// <summary>
        /// Updates one radar process record per INPUT_MAIN row, keyed by RADAR_PROCESS_ID, and
        /// returns Success only when every row's statement ran. Any failure, whether bad input, a
        /// failed statement or an exception, leaves Failure with an error message in
        /// moBaton.Messages.
        /// </summary>
        private CEnumerator.ReturnCode UpdateActivityProcess(ref DataSet oDsInput)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CDBManager oDBManager = new CDBManager(ref moBaton);
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> lstMessageArgs = null;
            DataSet oDataSet = null;
            List<string> oSQL = null;
            int iProcessId = -1;
            List<string> oStringList = null;
            try
            {
                oDiagnostics.WrenchDiagnosis();

                // Only the first row's RADAR_PROCESS_ID is checked here; null input, a missing
                // INPUT_MAIN table, zero rows or a first id that does not parse as Int32 all take
                // the else branch.
                if (oDsInput != null && oDsInput.Tables.Count >= 1 && oDsInput.Tables.Contains("INPUT_MAIN") && oDsInput.Tables["INPUT_MAIN"].Rows.Count >= 1 && Int32.TryParse(oDsInput.Tables["INPUT_MAIN"].Rows[0]["RADAR_PROCESS_ID"].ToString(), out iProcessId))
                { }
                else 
                {
                    // Bad input is reported as a message rather than thrown, so the caller sees
                    // only the Failure return value and the added message.
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 7, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Error);
                    return nReturnCode;
                }

                // Rows run one after another, each with its own ExecuteSQL call, so rows before a
                // failing one have already been sent when the method returns Failure.
                for (int i = 0; i < oDsInput.Tables["INPUT_MAIN"].Rows.Count; i++)
                {
                    // A new DataSet per row keeps one row's parameters from leaking into the next
                    // row's SET clause.
                    oDataSet = new DataSet();
                    // Each row updates its own process.
                    Int32.TryParse(oDsInput.Tables["INPUT_MAIN"].Rows[i]["RADAR_PROCESS_ID"].ToString(), out iProcessId);
                    // Every column below is read by name, so an input table lacking any of them
                    // raises an exception that the catch turns into an error message. Only
                    // non-null values become parameters, so a row with just PROCESS_STATUS set
                    // yields a SET clause built from that one parameter.
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_START"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_START", CEnumerator.DBManager.DataTypes.DateTime, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_START"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_END"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_END", CEnumerator.DBManager.DataTypes.DateTime, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_END"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_STATUS"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_STATUS", CEnumerator.DBManager.DataTypes.Number, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_STATUS"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESSED_BY"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESSED_BY", CEnumerator.DBManager.DataTypes.Number, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESSED_BY"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULTS"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_RESULTS", CEnumerator.DBManager.DataTypes.String, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULTS"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULT_FILE_PATH"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_RESULT_FILE_PATH", CEnumerator.DBManager.DataTypes.String, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULT_FILE_PATH"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_PERCENTAGE"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_PERCENTAGE", CEnumerator.DBManager.DataTypes.Number, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_PERCENTAGE"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_PROGRESS_INFO"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_PROGRESS_INFO", CEnumerator.DBManager.DataTypes.String, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_PROGRESS_INFO"].ToString());
                    
                    // The SET clause built from the parameters, converted with the client time
                    // zone, and the id become the two arguments of Radar query 1001, in that
                    // order. A row whose id fails to parse is sent with 0, because TryParse sets
                    // its out value to 0 on failure.
                    oStringList = new List<string>();
                    oStringList.Add(CSQLManager.GetSetStatement(moBaton.clientTimeZone, oDataSet));
                    oStringList.Add(iProcessId.ToString());
                    oSQL = new List<string>();
                    oSQL.Add(CSQLManager.GetSQL(CEnumerator.Modules.Radar, 1001, oStringList));

                    // The first failing row ends the method with Failure, and the rows after it
                    // are not processed.
                    if (oDBManager.ExecuteSQL(oSQL) != CEnumerator.ReturnCode.Success)
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 6, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Error);
                        return nReturnCode;
                    }
                }
                // Reached only after every row's statement succeeded.
                nReturnCode = CEnumerator.ReturnCode.Success;
            }
            catch (Exception exp)
            {
                // The exception text becomes the single argument of the generic Radar error
                // message. nReturnCode is still Failure here, so it is returned as Failure.
                lstMessageArgs = new List<string>();
                lstMessageArgs.Add(exp.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, (int)CMsgManager.Messages_Radar.Error, lstMessageArgs, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Error);
            }
            
            return nReturnCode;
        }


        /// <summary>
        /// Updates one radar activity record per INPUT_MAIN row, keyed by ACTIVITY_ID, using the
        /// same per-row parameter-and-statement loop as UpdateActivityProcess.
        /// </summary>
        private CEnumerator.ReturnCode UpdateActivity(DataSet oDsInput)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CDBManager oDBManager = new CDBManager(ref moBaton);
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> lstMessageArgs = null;
            DataSet oDataSet = null;
            List<string> oSQL = null;
            int iActivityId = -1;
            List<string> oStringList = null;
            try
            {
                oDiagnostics.WrenchDiagnosis();

                // Unlike UpdateActivityProcess, invalid input here returns Failure without adding
                // any message to moBaton.
                if (oDsInput != null && oDsInput.Tables.Count >= 1 && oDsInput.Tables.Contains("INPUT_MAIN") && oDsInput.Tables["INPUT_MAIN"].Rows.Count >= 1 && Int32.TryParse(oDsInput.Tables["INPUT_MAIN"].Rows[0]["ACTIVITY_ID"].ToString(), out iActivityId))
                { }
                else return nReturnCode;

                for (int i = 0; i < oDsInput.Tables["INPUT_MAIN"].Rows.Count; i++)
                {
                    oDataSet = new DataSet();
                    // Each row updates its own activity.
                    Int32.TryParse(oDsInput.Tables["INPUT_MAIN"].Rows[i]["ACTIVITY_ID"].ToString(), out iActivityId);
                    // Only the non-null columns among these seven are passed on; ACTIVITY_NAME,
                    // ACTIVITY_TYPE and the other schema columns are never sent by this method.
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["ACTIVITY_MODE"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "ACTIVITY_MODE", CEnumerator.DBManager.DataTypes.Number, oDsInput.Tables["INPUT_MAIN"].Rows[i]["ACTIVITY_MODE"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["IS_ACTIVE"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "IS_ACTIVE", CEnumerator.DBManager.DataTypes.Number, oDsInput.Tables["INPUT_MAIN"].Rows[i]["IS_ACTIVE"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_INTERVAL"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_INTERVAL", CEnumerator.DBManager.DataTypes.Number, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_INTERVAL"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_DUE_DATE"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_DUE_DATE", CEnumerator.DBManager.DataTypes.DateTime, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_DUE_DATE"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_START_TIME"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "PROCESS_START_TIME", CEnumerator.DBManager.DataTypes.DateTime, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_START_TIME"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["EMAIL_ID"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "EMAIL_ID", CEnumerator.DBManager.DataTypes.String, oDsInput.Tables["INPUT_MAIN"].Rows[i]["EMAIL_ID"].ToString());
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["LAST_PROCESSED_ON"] != DBNull.Value)
                        CSQLManager.MakeParm(ref oDataSet, "LAST_PROCESSED_ON", CEnumerator.DBManager.DataTypes.DateTime, oDsInput.Tables["INPUT_MAIN"].Rows[i]["LAST_PROCESSED_ON"].ToString());

                    oStringList = new List<string>();
                    oStringList.Add(CSQLManager.GetSetStatement(moBaton.clientTimeZone, oDataSet));
                    oStringList.Add(iActivityId.ToString());
                    oSQL = new List<string>();
                    // The statement comes from the SQL_UPDATE_RADAR_ACTIVITY query, filled with
                    // the SET clause first and the activity id second.
                    oSQL.Add(CSQLManager.GetSQL(CEnumerator.Modules.Radar, (int)CSQLManager.Queries_Radar.SQL_UPDATE_RADAR_ACTIVITY, oStringList));

                    if (oDBManager.ExecuteSQL(oSQL) != CEnumerator.ReturnCode.Success)
                    {
                        // Stops at the first failing row with its own error message; rows already
                        // run stay as they were sent.
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, 19, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Error);
                        return nReturnCode;
                    }
                }
                nReturnCode = CEnumerator.ReturnCode.Success;
            }
            catch (Exception exp)
            {
                lstMessageArgs = new List<string>();
                lstMessageArgs.Add(exp.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, (int)CMsgManager.Messages_Radar.Error, lstMessageArgs, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Error);
            }

            return nReturnCode;
        }

        /// <summary>
        /// Runs the diagnosis entry call and returns Failure, since nothing between that call and
        /// the return changes nReturnCode, and oDsInput is never read. The finally block only drops
        /// local references.
        /// </summary>
        private CEnumerator.ReturnCode ResetActivityProcess(ref DataSet oDsInput)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CEnumerator.ReturnCode nReturnCode = CEnumerator.ReturnCode.Failure;
            List<string> lstMessageArgs = null;

            try
            {
                oDiagnostics.WrenchDiagnosis();



            }
            catch (Exception exp)
            {
                lstMessageArgs = new List<string>();
                lstMessageArgs.Add(exp.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Radar, (int)CMsgManager.Messages_Radar.Error, lstMessageArgs, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Error);
            }
            finally
            {
                oDiagnostics = null;
                lstMessageArgs = null;
            }
            return nReturnCode;
        }

        /// <summary>
        /// Builds an empty DataSet whose INPUT_MAIN table has the column layout that
        /// UpdateActivityProcess reads. Callers fill this table and pass it back, and the update
        /// reads RADAR_PROCESS_ID from it rather than the PROCESS_ID key.
        /// </summary>
        private DataSet GetSchemaActivityProcess()
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CTools oTools = null;
            DataSet oDsSchema = null;
            DataTable dt = null;
            try
            {
                oDiagnostics.WrenchDiagnosis();
                oTools = new CTools(ref moBaton);
                oDsSchema = new DataSet();
                dt = new DataTable();
                dt.TableName = "INPUT_MAIN";
                // PROCESS_ID is added with different trailing arguments from the other columns,
                // which all pass true after their data type.
                oTools.AddInputDataColumn(ref dt, "PROCESS_ID", CEnumerator.DBManager.DataTypes.Number, false, true);
                oTools.AddInputDataColumn(ref dt, "RADAR_PROCESS_ID", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "ACTIVITY_ID", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_START", CEnumerator.DBManager.DataTypes.DateTime, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_END", CEnumerator.DBManager.DataTypes.DateTime, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_STATUS", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "PROCESSED_BY", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_RESULTS", CEnumerator.DBManager.DataTypes.String, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_RESULT_FILE_PATH", CEnumerator.DBManager.DataTypes.String, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_PERCENTAGE", CEnumerator.DBManager.DataTypes.Decimal, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_PROGRESS_INFO", CEnumerator.DBManager.DataTypes.String, true);

                

                oDsSchema.Tables.Add(dt);
                // Setting PROCESS_ID as the primary key makes the DataTable reject a second row
                // with the same PROCESS_ID when rows are added.
                oDsSchema.Tables["INPUT_MAIN"].PrimaryKey = new DataColumn[] { oDsSchema.Tables["INPUT_MAIN"].Columns["PROCESS_ID"] };
                
                
            }
            finally
            {
                // The exit diagnosis runs here even if building the table threw. No catch is
                // present, so such an exception still reaches the caller and no DataSet is
                // returned.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                oDiagnostics = null;
                oTools = null;
                dt = null;
            }
            return oDsSchema;
        }

        /// <summary>
        /// Builds an empty DataSet whose INPUT_MAIN table holds activity columns keyed by
        /// ACTIVITY_ID. UpdateActivity reads seven of these columns plus the key.
        /// </summary>
        private DataSet GetSchemaActivities()
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CTools oTools = null;
            DataSet oDsSchema = null;
            DataTable dt = null;
            try
            {
                oDiagnostics.WrenchDiagnosis();
                oTools = new CTools(ref moBaton);
                oDsSchema = new DataSet();
                dt = new DataTable();
                dt.TableName = "INPUT_MAIN";
                // ACTIVITY_ID is the one column added without the trailing true argument that
                // every other column here passes.
                oTools.AddInputDataColumn(ref dt, "ACTIVITY_ID", CEnumerator.DBManager.DataTypes.Number);
                oTools.AddInputDataColumn(ref dt, "ACTIVITY_NAME", CEnumerator.DBManager.DataTypes.String, true);
                oTools.AddInputDataColumn(ref dt, "ACTIVITY_TYPE", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "ACTIVITY_MODE", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "IS_ACTIVE", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_INTERVAL", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "IS_APPLICABLE_IN_AZURE", CEnumerator.DBManager.DataTypes.Number, true);
                oTools.AddInputDataColumn(ref dt, "DB_SECURITY_LEVEL", CEnumerator.DBManager.DataTypes.Number, true);

                oTools.AddInputDataColumn(ref dt, "PROCESS_DUE_DATE", CEnumerator.DBManager.DataTypes.DateTime, true);
                oTools.AddInputDataColumn(ref dt, "PROCESS_START_TIME", CEnumerator.DBManager.DataTypes.DateTime, true);
                oTools.AddInputDataColumn(ref dt, "EMAIL_ID", CEnumerator.DBManager.DataTypes.String, true);
                oTools.AddInputDataColumn(ref dt, "LAST_PROCESSED_ON", CEnumerator.DBManager.DataTypes.DateTime, true);

                oDsSchema.Tables.Add(dt);
                // With ACTIVITY_ID as the primary key, two rows for the same activity cannot both
                // be added to this table.
                oDsSchema.Tables["INPUT_MAIN"].PrimaryKey = new DataColumn[] { oDsSchema.Tables["INPUT_MAIN"].Columns["ACTIVITY_ID"] };


            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                oDiagnostics = null;
                oTools = null;
                dt = null;
            }
            return oDsSchema;
        }

        /// <summary>
        /// Reserves iIdentifierCount ids from the COUNTERS_RADAR counter and returns an id formed
        /// from the native server id, a literal 0 and the base counter value. Every failure is
        /// thrown as a NucleusException rather than returned, and nothing here catches it.
        /// </summary>
        private int GetNextId(CEnumerator.Radar.Identifiers eIdentifiers, int iIdentifierCount = 1)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            CDBManager oDBManager = null;
            DataTable oDTIdentifier = new DataTable();
            List<string> oStringListSQLParams = null;
            string sSQL = string.Empty;
            string sId = string.Empty;
            string sCounterColumn = string.Empty;
            string sTableName = string.Empty;
            int nId = -1;
            int nNextId = -1;
            int nNativeServerId = -1;

            try
            {
                oDiagnostics.WrenchDiagnosis();
                oDBManager = new CDBManager(ref moBaton);
                // A zero or negative count is raised to 1, so at least one id is always requested.
                if (iIdentifierCount <= 0 ) iIdentifierCount = 1;
                sTableName = "COUNTERS_RADAR";
                // The identifier type picks which counter column the statement targets.
                switch ( eIdentifiers )
                {
                    case CEnumerator.Radar.Identifiers.PROCESS_ID:
                        sCounterColumn = "NEXT_RADAR_PROCESS_ID";
                        break;
                    
                }
                oStringListSQLParams = new List<string>();
                oStringListSQLParams.Add(sTableName);
                oStringListSQLParams.Add(sCounterColumn);
                oStringListSQLParams.Add(iIdentifierCount.ToString());
                // Diagnostics query 1035 receives the table name, the counter column and the
                // count, in that order.
                sSQL = CSQLManager.GetSQL(CEnumerator.Modules.Diagnostics, 1035, oStringListSQLParams);

                // A failed statement and an empty result are reported with separate messages, so
                // callers can tell the two cases apart.
                if (oDBManager.SQLOutOfTrans(sSQL, ref oDTIdentifier) != CEnumerator.ReturnCode.Success)
                    throw new NucleusException(CMsgManager.GetMessage(CEnumerator.Modules.Diagnostics, 26));
                if (oDTIdentifier == null || oDTIdentifier.Rows.Count <= 0)
                    throw new NucleusException(CMsgManager.GetMessage(CEnumerator.Modules.Diagnostics, 32));
                // The first cell of the first row is read as the counter value, and a value that
                // fails to parse leaves nNextId at 0.
                Int32.TryParse(oDTIdentifier.Rows[0][0].ToString(), out nNextId);
                // Subtracting the count turns the returned counter into the base id. For example,
                // a returned 50 with a count of 5 gives 45.
                nNextId -= iIdentifierCount;

                // NATIVE_SERVER_ID from SYS_CONFIG must be read without GenericError and must be
                // positive, or no id is built.
                if (oDBManager.GetFieldValue<int>("SYS_CONFIG", "NATIVE_SERVER_ID", ref nNativeServerId) == CEnumerator.ReturnCode.GenericError || nNativeServerId <= 0)
                {
                    throw new NucleusException(CMsgManager.GetMessage(CEnumerator.Modules.Diagnostics, 41));
                }

                // This is string concatenation, not addition: server id 3 and base 45 give "3" +
                // "0" + "45" = "3045". A negative base keeps its minus sign inside the string, as
                // in "30-2", which then fails to parse.
                sId = nNativeServerId.ToString() + 0 + nNextId;
                Int32.TryParse(sId, out nId);
                // Text that does not parse as Int32, including values too large for Int32 such as
                // "30" followed by a ten-digit base, leaves nId at 0 and ends up here, as does any
                // result below 1.
                if (nId < 1)
                {
                    throw new NucleusException(CMsgManager.GetMessage(CEnumerator.Modules.Diagnostics, 200));
                }

            }
            finally
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.Exit);
                oDiagnostics = null;
                oDBManager = null;
                oDTIdentifier = null;
                oStringListSQLParams = null;
            }
            return nId;
        }
        #endregion


        



    }
}
