/*
 * Counts error markers in text log files within an optional date window, reports the
 * whole-gigabyte capacity of the drive that holds a folder, and measures how much space older temp
 * files take up. It also switches a deadlock monitoring flag on or off and records activity
 * process rows. Each data method builds a fresh output DataSet whose columns are set up through
 * CTools. Failures are reported as messages on the shared moBaton together with a ReturnCode.
 * GetVaultUsageDetails calls GetDirectoryDiskStorageInfo for the drive of the temp path, and
 * ManageActivityProcess hands work to AddActivityProcess or two sibling handlers depending on the
 * operation. Four of the six methods first call WrenchDiagnosis with the database trigger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Wrench_DataContract.Utilities;
using Wrench_FileManager;
using Wrench_MessageBank;
using Wrench_SQLBank;
using Wrench_Shared;
using Wrench_Utilities;
namespace Wrench_Radar
{
    /// <summary>
    /// CRadarDiagnostics class is intended to provide all the methods associated with Diagnostics of Radar StartUp framework.
    /// </summary>
    public partial class CRadarDiagnostics
    {
        #region MEMBER METHODS

        #region PUBLIC METHODS

        /// <summary>
        /// GetErrorLogDetails will collect the details of Unexpected/DB Error in a specified file path.
        /// </summary>
        /// <param name="oDsResults"> the output dataset that contain reslt</param>
        /// <param name="iErrorLogType"> 1 for DB Error and 2 for Unexpected Error</param>
        /// <param name="dDateFrom"> Lower Range of dates selection</param>
        /// <param name="dDateTo"> Upper Range of dates selection</param>
        /// <returns></returns>
        public Wrench_Shared.CEnumerator.ReturnCode GetErrorLogDetails(ref DataSet oDsResults, int iErrorLogType = (int)CEnumerator.DiagnosisErrorLogType.NormalErrorLog, DateTime? dDateFrom = null, DateTime? dDateTo = null)
        {

            List<string> oList = null;

            CDBManager oDBMngr = new CDBManager(ref moBaton);

            CEnumerator.ReturnCode eRetVal = CEnumerator.ReturnCode.GenericError;
            string sFolderPath = string.Empty;
            CTools oTools = null;
            DataTable oDtErrorLogs = null;
            System.IO.FileInfo oFileInfo= null;
            DataRow oDrErrorLog = null;
            int iErrorCount;
            string[] filePaths = null;
            try
            {
                // The switch picks a folder under the application base directory. Any other type
                // leaves sFolderPath empty, so Directory.GetFiles throws ArgumentException and the
                // call ends in the catch with Fail.
                switch (iErrorLogType)
                {
                    case (int)CEnumerator.DiagnosisErrorLogType.NormalErrorLog:
                        sFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBTransactionErrorLog");
                        break;
                    case (int)CEnumerator.DiagnosisErrorLogType.UnExpectedErrorLog:
                        sFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnexpectedErrorLog");
                        break;
                }

                oTools = new CTools(ref moBaton);

                // dt contains info about the physical file after scanned....
                oDsResults = new DataSet();
                // The caller's dataset was replaced just above. If a later step throws, the caller
                // gets this partly filled table along with Fail.
                oDtErrorLogs = new DataTable();
                oTools.AddInputDataColumn(ref oDtErrorLogs, "SL_NO", CEnumerator.DBManager.DataTypes.DT_NUMERIC, false, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "FILE_FULL_NAME", CEnumerator.DBManager.DataTypes.DT_STRING, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "EXTENSION", CEnumerator.DBManager.DataTypes.DT_STRING, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "DIRECTORY", CEnumerator.DBManager.DataTypes.DT_STRING, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "CREATED_DATE", CEnumerator.DBManager.DataTypes.DT_DATETIME, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "MODIFIED_DATE", CEnumerator.DBManager.DataTypes.DT_DATETIME, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "LENGTH", CEnumerator.DBManager.DataTypes.DT_NUMERIC, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "ERROR_COUNT", CEnumerator.DBManager.DataTypes.DT_NUMERIC, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "LOG_DATE", CEnumerator.DBManager.DataTypes.DT_STRING, true);
                oTools.AddInputDataColumn(ref oDtErrorLogs, "ERROR_LOG_TYPE", CEnumerator.DBManager.DataTypes.DT_NUMERIC, true);

                oDsResults.Tables.Add(oDtErrorLogs);
                oDsResults.Tables[0].PrimaryKey = new DataColumn[] { oDsResults.Tables[0].Columns["SL_NO"] };
                iErrorCount = 0;

                // The search is not recursive: only .txt files directly in the folder are read. A
                // missing folder throws DirectoryNotFoundException and the call returns Fail.
                filePaths = Directory.GetFiles(sFolderPath, "*.txt");
                for ( int i = 0 ; i < filePaths.Count() ; i++)
                {
                    oFileInfo = new System.IO.FileInfo(filePaths[i]);

                    // Comparing a DateTime with a null DateTime? gives false, so the "== null"
                    // tests are what make a missing bound open-ended, and both bounds are
                    // inclusive. The extension test drops files that a three-letter "*.txt"
                    // pattern also matches, such as names ending ".txtx". It is case-sensitive, so
                    // ".TXT" files are skipped.
                    if (((oFileInfo.LastWriteTime <= dDateTo || dDateTo == null)
                        && (oFileInfo.LastWriteTime >= dDateFrom || dDateFrom == null))
                        && oFileInfo.Extension == ".txt")
                    {
                        iErrorCount = 0;
                        // Each file is read whole into memory and its markers are counted as regex
                        // matches. The pattern is a regular expression, so the "." in the database
                        // marker matches any single character.
                        if (iErrorLogType == (int)CEnumerator.DiagnosisErrorLogType.NormalErrorLog)
                        {
                            using (StreamReader sr = File.OpenText(oFileInfo.FullName))
                            {
                                string s = sr.ReadToEnd();
                                MatchCollection mc = Regex.Matches(s, "Database operation failed.");
                                iErrorCount = mc.Count;
                            }
                        }
                        else
                        {
                            // Any type other than NormalErrorLog counts "GetDataError :" markers.
                            // Only UnExpectedErrorLog gets this far, because other types fail
                            // earlier on the empty folder path.
                            using (StreamReader sr = File.OpenText(oFileInfo.FullName))
                            {
                                string s = sr.ReadToEnd();
                                MatchCollection mc = Regex.Matches(s, "GetDataError :");
                                iErrorCount = mc.Count;
                            }
                        }
                        
                        // CREATED_DATE and MODIFIED_DATE are local times from FileInfo, and LENGTH
                        // is the file size in bytes.
                        oDrErrorLog = oDsResults.Tables[0].NewRow();
                        oDrErrorLog["FILE_FULL_NAME"] = oFileInfo.FullName;
                        oDrErrorLog["EXTENSION"] = oFileInfo.Extension;
                        oDrErrorLog["DIRECTORY"] = oFileInfo.DirectoryName;
                        oDrErrorLog["CREATED_DATE"] = oFileInfo.CreationTime;
                        oDrErrorLog["MODIFIED_DATE"] = oFileInfo.LastWriteTime;
                        oDrErrorLog["LENGTH"] = oFileInfo.Length;
                        oDrErrorLog["ERROR_COUNT"] = iErrorCount;
                        oDrErrorLog["ERROR_LOG_TYPE"] = iErrorLogType;
                        
                        oDsResults.Tables[0].Rows.Add(oDrErrorLog);
                        // Calling AcceptChanges after each add marks the rows Unchanged, so the
                        // returned dataset shows no pending additions.
                        oDsResults.AcceptChanges();
                    }
                }
                // An empty folder, or one with no files in the date range, still gives Success
                // with an empty table.
                eRetVal = CEnumerator.ReturnCode.Success;

            }
            catch (Exception exc)
            {
                oList = new List<string>();
                oList.Add(exc.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.Error, oList, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                eRetVal = CEnumerator.ReturnCode.Fail;
            }
            finally
            {
                oList = null;
                oDBMngr = null;
                oFileInfo = null;
                oTools = null;
                oDtErrorLogs = null;
                oDrErrorLog = null;
                filePaths = null;
            }
            return eRetVal;
        }

        /// <summary>
        /// GetDirectoryDiskStorageInfo will scan a folderPath to get information about disk storage size
        /// </summary>
        /// <param name="sFolderPath">the root directory i.e., parent/temp directory that we need to scan</param>
        /// <param name="dTotalSize">the total space consumed by this disk in GB</param>
        /// <param name="dTotalFree">Remaining space in this drive in GB</param>
        /// <returns></returns>
        public CEnumerator.ReturnCode GetDirectoryDiskStorageInfo(string sFolderPath, ref decimal dTotalSize, ref decimal dTotalFree)
        {

            // GenericError is returned, with both outputs left at -1, when no ready drive has a
            // name equal to the path's root. Exceptions are swallowed with the same result.
            CEnumerator.ReturnCode eRetVal = CEnumerator.ReturnCode.GenericError;
            try
            {
                // The value -1 marks sizes that were not found. GetVaultUsageDetails writes them
                // into its row unchanged when no drive matches.
                dTotalSize = -1;
                dTotalFree = -1;

                DriveInfo[] allDrives = DriveInfo.GetDrives();
                foreach(var logicalDrives in allDrives)
                {
                    // Path.GetPathRoot("C:\\Temp\\Logs") gives "C:\\", which equals DriveInfo.Name
                    // for that drive. The comparison is case-sensitive, so a path starting "c:\\"
                    // finds no match. Drives that are not ready are skipped before their size
                    // properties are read.
                    if(logicalDrives.IsReady && logicalDrives.Name == Path.GetPathRoot(sFolderPath))
                    {
                        // update the available and total space of the directory
                        dTotalFree = Convert.ToDecimal(logicalDrives.TotalFreeSpace / 1024 / 1024 / 1024);
                        // Dividing the long byte counts by 1024 three times truncates to whole
                        // gigabytes. For example, 1,610,612,736 bytes (1.5 GB) gives 1, and
                        // anything under 1 GB gives 0.
                        dTotalSize = Convert.ToDecimal(logicalDrives.TotalSize / 1024 / 1024 / 1024);
                        eRetVal = CEnumerator.ReturnCode.Success;
                    }
                }
            }
            catch
            {
            }
            finally
            {
                
            }
            return eRetVal;
        }

        /// <summary>
        /// It will get Vault Usage details for the server
        /// </summary>
        /// <param name="oDsVaultUsageDetails"> Vault Usage Details dataset</param>
        /// <param name="iVaultType"> -1 for all, 1 to fetch Temp Vault</param>
        /// <returns></returns>
        public Wrench_Shared.CEnumerator.ReturnCode GetVaultUsageDetails(ref DataSet oDsVaultUsageDetails, int iVaultType = -1)
        {

            CDiagnostics moDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oList = null;
            CEnumerator.ReturnCode eRetVal = CEnumerator.ReturnCode.GenericError;

            // These start at -1 and are overwritten only when the temp vault branch runs and the
            // drive lookup succeeds.
            decimal dTotalTempSizeGB = -1;
            decimal dTotalSpaceInTmpDrive = -1;
            decimal dTotalFreeSpaceInTmpDrive = -1;
            long lTempFilesSize = 0;

            // The caller's dataset is replaced before the try block, so it is never left holding
            // the old contents.
            oDsVaultUsageDetails = new DataSet();
            CFileManager oFileMngr = null;

            CTools oTools = null;
            DataTable oDTVaultUsage = null;
            DataRow oDrVaultUsage;
            try
            {
                moDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.TRIGGER_DATABASE_OPR);

                oTools = new CTools(ref moBaton);
                // prepare the output structure......
                oDsVaultUsageDetails = new DataSet();
                oDTVaultUsage = new DataTable();
                oTools.AddInputDataColumn(ref oDTVaultUsage, "VAULT_TYPE", CEnumerator.DBManager.DataTypes.DT_NUMERIC, true);
                oTools.AddInputDataColumn(ref oDTVaultUsage, "VAULT_USGAE_IN_GB", CEnumerator.DBManager.DataTypes.DT_FLOAT, true);
                oTools.AddInputDataColumn(ref oDTVaultUsage, "DIRECTORY", CEnumerator.DBManager.DataTypes.DT_STRING, true);
                oTools.AddInputDataColumn(ref oDTVaultUsage, "TOTAL_SPACE_FREE_GB", CEnumerator.DBManager.DataTypes.DT_FLOAT, true);
                oTools.AddInputDataColumn(ref oDTVaultUsage, "TOTAL_SPACE_GB", CEnumerator.DBManager.DataTypes.DT_FLOAT, true);

                oDsVaultUsageDetails.Tables.Add(oDTVaultUsage);

                #region GET Temp OR TEMP VAULT DETAILS

                // Only vault type 1 is handled here. Passing -1, meaning all, also produces just
                // this one row.
                if (iVaultType == 1 || iVaultType == -1)
                {
                    oFileMngr = new CFileManager(ref moBaton);

                    #region GET TEMP DRIVE DETAILS

                    // The return code is ignored. If the drive is not matched, the row carries the
                    // -1 values for both drive sizes.
                    GetDirectoryDiskStorageInfo(oFileMngr.GetTempFilePath(), ref dTotalSpaceInTmpDrive, ref dTotalFreeSpaceInTmpDrive);


                    #endregion GET TEMP DRIVE DETAILS

                    #region GET TEMP/TEMP VAULT DETAILS

                    DirectoryInfo hdDirectoryInTemp = new DirectoryInfo(oFileMngr.GetTempFilePath());
                    // Every file under the temp path is listed recursively. An unreadable
                    // subfolder throws, and the whole call then returns Fail.
                    FileInfo[] filesInTemp = hdDirectoryInTemp.GetFiles("*", SearchOption.AllDirectories);


                    // Only files last written more than 24 hours before the current local time add
                    // to the total. Newer files are left out of the usage figure.
                    foreach (FileInfo items in filesInTemp)
                    {
                        /*Total size check only for temp files that are 24 hours temp*/
                        if (items.LastWriteTime < DateTime.Now.AddDays(-1))
                            lTempFilesSize += items.Length;
                    }

                    // The same whole-gigabyte truncation applies here: 3,000,000,000 bytes gives
                    // 2.
                    dTotalTempSizeGB = Convert.ToDecimal(lTempFilesSize / 1024 / 1024 / 1024);


                    #endregion

                    oDrVaultUsage = oDsVaultUsageDetails.Tables[0].NewRow();

                    // The row is written with vault type 1, the temp vault, for iVaultType 1 or
                    // -1. Any other iVaultType adds no row and falls into the failure message below.
                    oDrVaultUsage["VAULT_TYPE"] = 1;
                    oDrVaultUsage["VAULT_USGAE_IN_GB"] = dTotalTempSizeGB;
                    oDrVaultUsage["TOTAL_SPACE_FREE_GB"] = dTotalFreeSpaceInTmpDrive;
                    oDrVaultUsage["TOTAL_SPACE_GB"] = dTotalSpaceInTmpDrive;
                    oDrVaultUsage["DIRECTORY"] = oFileMngr.GetTempFilePath();
                    oDsVaultUsageDetails.Tables[0].Rows.Add(oDrVaultUsage);
                    oDsVaultUsageDetails.AcceptChanges();


                }

                #endregion GET Temp/TEMP VAULT DETAILS

                // When no row was added, an Error message without details is queued and
                // GenericError is returned. The finally block still runs on that early return.
                if (oDsVaultUsageDetails != null 
                    && oDsVaultUsageDetails.Tables.Count > 0 
                    && oDsVaultUsageDetails.Tables[0].Rows.Count > 0)
                    eRetVal = CEnumerator.ReturnCode.Success;
                else
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.Error, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                    return eRetVal;
                }

            }
            catch (Exception exc)
            {
                oList = new List<string>();
                oList.Add(exc.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.Error, oList, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                eRetVal = CEnumerator.ReturnCode.Fail;
            }
            finally
            {
                oList = null;
                moDiagnostics = null;

            }
            return eRetVal;
        }

        #endregion PUBLIC METHODS

        #region PRIVATE METHODS
        /// <summary>
        /// ConfigureHealthForDeadlockMonitor switches the performance monitor flag on (1) or off (2) for the deadlock monitor activity.
        /// </summary>
        /// <param name="ActivateOrDeactivate">1 to activate, 2 to deactivate</param>
        /// <returns></returns>
        private CEnumerator.ReturnCode ConfigureHealthForDeadlockMonitor(int ActivateOrDeactivate = (int)CEnumerator.Radar.DiagnosticsHealth.DEADLOCK_HEALTH_ON)
        {

            CDiagnostics moDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oList = null;
            CEnumerator.ReturnCode eRetVal = CEnumerator.ReturnCode.GenericError;
            List<SQL> oListSQLPars = new List<SQL>();
            List<string> oListParam = new List<string>();
            CDBManager oDBMngr = null;
            DataSet oDS = null;
            string sSQL = string.Empty;
            DataTable oDT = new DataTable();

            try
            {
                moDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.TRIGGER_DATABASE_OPR);

                // On Azure PaaS the flag is not touched: ActivityNotSupported is queued and
                // GenericError is returned.
                if (!IsAzurePaaS()) //Dont do a wrench_performance_monitor flag activation for Azure PaaS...
                { 
                    //First, check for self deadlock, if its self deadlock do not do anything, something is wrong with the radar service!
                    if (CanPerformActivity(CEnumerator.Radar.Activity.DeadlockMonitor))
                    {
                        oDBMngr = new CDBManager(ref moBaton);
                        // Values other than ON and OFF fall through both branches and return
                        // GenericError with no message.
                        if (ActivateOrDeactivate == (int)CEnumerator.Radar.DiagnosticsHealth.DEADLOCK_HEALTH_ON)
                        {
                            oListSQLPars = new List<SQL>();
                            oListParam = new List<string>();

                            // The DeadlockMonitor activity id is passed as text, as the only
                            // parameter of the startup activities query.
                            oListParam.Add((int)CEnumerator.Radar.Activity.DeadlockMonitor + "");
                            oListSQLPars.Add(new SQL() { Query = CSQLManager.GetSQL(CEnumerator.Modules.Wrench_Radar, (int)CSQLManager.Queries_Radar.SQL_GET_RADAR_ACTIVITIES_ON_STARTUP), Parameter = oListParam });
                            oDS = oDBMngr.GetData(oListSQLPars);

                            // The flag is switched on only when that query returns at least one
                            // row. With no rows nothing runs, no message is added and GenericError
                            // is returned.
                            if (oDS.Tables != null && oDS.Tables[0].Rows.Count > 0)
                            {
                                sSQL = CSQLManager.GetSQL(CEnumerator.Modules.Wrench_Radar, (int)CSQLManager.Queries_Radar.SQL_ALTER_FLAG_FOR_WRENCH_PERFORMANCE_MONITOR_ON);

                                // When the statement fails, message 14 is queued and Fail is
                                // returned at once. The OFF branch does the same with message 15.
                                if (oDBMngr.SQLOutOfTrans(sSQL, ref oDT) != CEnumerator.ReturnCode.Success)
                                {
                                    eRetVal = CEnumerator.ReturnCode.Fail;
                                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, 14, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                                    return eRetVal;
                                }
                                else
                                    eRetVal = CEnumerator.ReturnCode.Success;
                            }

                        }
                        else if (ActivateOrDeactivate == (int)CEnumerator.Radar.DiagnosticsHealth.DEADLOCK_HEALTH_OFF)
                        {
                            // Switching off runs the statement directly, without the activity
                            // lookup that switching on requires.
                            sSQL = CSQLManager.GetSQL(CEnumerator.Modules.Wrench_Radar, (int)CSQLManager.Queries_Radar.SQL_ALTER_FLAG_FOR_WRENCH_PERFORMANCE_MONITOR_OFF);

                            if (oDBMngr.SQLOutOfTrans(sSQL, ref oDT) != CEnumerator.ReturnCode.Success)
                            {
                                eRetVal = CEnumerator.ReturnCode.Fail;
                                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, 15, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                                return eRetVal;
                            }
                            else
                                eRetVal = CEnumerator.ReturnCode.Success;
                        }
                    }
                    else
                    {
                        // When CanPerformActivity refuses, RadarUnAuthorized is queued and
                        // GenericError, not Fail, is returned.
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.RadarUnAuthorized, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                        return eRetVal;
                    }
                }
                else
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.ActivityNotSupported, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                    return eRetVal;

                }
            }
            catch (Exception exc)
            {
                oList = new List<string>();
                oList.Add(exc.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.Error, oList, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                eRetVal = CEnumerator.ReturnCode.Fail;
            }
            finally
            {
                oList = null;
                moDiagnostics = null;
            }
            return eRetVal;
        }

        /// <summary>
        ///ManageActivityProcess : Will take care of managing the details about the process initiated for a particular activity
        /// This API will be invoked when any activity is initiated
        /// </summary>
        /// <param name="oDsInput"></param>
        /// <param name="eActivityOperation"></param>
        /// <returns></returns>
        private CEnumerator.ReturnCode ManageActivityProcess(ref DataSet oDsInput, CEnumerator.Radar.ActivityOperations eActivityOperation)
        {

            CDiagnostics moDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oList = null;
            CEnumerator.ReturnCode eRetVal = CEnumerator.ReturnCode.GenericError;

            try
            {
                moDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.TRIGGER_DATABASE_OPR);

                switch (eActivityOperation)
                {

                    case CEnumerator.Radar.ActivityOperations.AddActivityProcess:
                        eRetVal = AddActivityProcess(ref oDsInput);
                        break;

                    case CEnumerator.Radar.ActivityOperations.UpdateActivityProcess:
                        eRetVal = UpdateActivityProcess(ref oDsInput);
                        break;

                    case CEnumerator.Radar.ActivityOperations.ResetActivityProcess:
                        eRetVal = ResetActivityProcess(ref oDsInput);
                        break;

                    // An unknown operation returns GenericError without queuing any message.
                    default:
                        return eRetVal;
                }

                // Any non-success from a handler, GenericError included, becomes Fail, so handled
                // operations yield only Success or Fail.
                if (eRetVal != CEnumerator.ReturnCode.Success)
                    eRetVal = CEnumerator.ReturnCode.Fail;
                else
                    eRetVal = CEnumerator.ReturnCode.Success;

            }
            catch (Exception exc)
            {
                oList = new List<string>();
                oList.Add(exc.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.Error, oList, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                eRetVal = CEnumerator.ReturnCode.Fail;
            }
            finally
            {
                oList = null;
                moDiagnostics = null;
            }
            return eRetVal;
        }

        /// <summary>
        /// For each row of INPUT_MAIN, stores a new process record marked Running, then stamps the
        /// activity's LAST_PROCESSED_ON. Rows need ACTIVITY_ID, PROCESS_RESULTS, PROCESS_PERCENTAGE
        /// and RADAR_PROCESS_ID columns. The DataRow indexer throws ArgumentException for a missing
        /// column, which ends the call in Fail.
        /// </summary>
        private CEnumerator.ReturnCode AddActivityProcess(ref DataSet oDsInput)
        {

            CDiagnostics moDiagnostics = new CDiagnostics(ref moBaton);
            CDBManager oDBManager = new CDBManager(ref moBaton);
            CTools oTools = new CTools(ref moBaton);

            CEnumerator.ReturnCode eRetVal = CEnumerator.ReturnCode.GenericError;
            List<string> oList = null;
            DataSet oDS = null;
            string sSQL = string.Empty;

            int p_iRadarActivityProcessID = -1;

            string p_sProcessStart = string.Empty;

            CDBManager moDBMngr = null;
            int p_iActivityId = -1;

            List<string> oListParam;
            try
            {
                moDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.TRIGGER_DATABASE_OPR);

                // A null dataset, a missing INPUT_MAIN table or a table with no rows queues
                // message 7 and returns GenericError before anything is written.
                if (oDsInput == null || oDsInput.Tables.Count < 1 || !oDsInput.Tables.Contains("INPUT_MAIN") || oDsInput.Tables["INPUT_MAIN"].Rows.Count < 1)
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, 7, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                    return eRetVal;
                }
                

                for (int i = 0; i < oDsInput.Tables["INPUT_MAIN"].Rows.Count; i++)
                {
                    // TryParse sets p_iActivityId to 0 when ACTIVITY_ID is not an integer, so such
                    // a row is stored against activity 0 rather than rejected.
                    int.TryParse(oDsInput.Tables["INPUT_MAIN"].Rows[i]["ACTIVITY_ID"].ToString(), out p_iActivityId);
                    // A new process id is taken for each row before that row's insert is
                    // attempted.
                    p_iRadarActivityProcessID = GetNextId(CEnumerator.Radar.Identifiers.ActivityProcess, 1);

                    //Get the Required Params
                    p_sProcessStart = oTools.GetDate(CEnumerator.TimeAccuracy.Seconds, false);
                    moDBMngr = new CDBManager(ref moBaton);
                    oDS = null;
                    
                    CSQLManager.MakeParm(ref oDS, "RADAR_PROCESS_ID", CEnumerator.DBManager.DataTypes.DT_NUMERIC, p_iRadarActivityProcessID + "", CEnumerator.DBManager.DBOperators.opr_setvalue);
                    CSQLManager.MakeParm(ref oDS, "ACTIVITY_ID", CEnumerator.DBManager.DataTypes.DT_NUMERIC, p_iActivityId + "", CEnumerator.DBManager.DBOperators.opr_setvalue);
                    CSQLManager.MakeParm(ref oDS, "PROCESS_START", CEnumerator.DBManager.DataTypes.DT_DATETIME, p_sProcessStart, CEnumerator.DBManager.DBOperators.opr_setvalue);
                    CSQLManager.MakeParm(ref oDS, "PROCESS_STATUS", CEnumerator.DBManager.DataTypes.DT_NUMERIC, (int)CEnumerator.Radar.ActivityStatus.Running + "", CEnumerator.DBManager.DBOperators.opr_setvalue);
                    // PROCESSED_BY is the user id held on moBaton, and PROCESS_STATUS always
                    // starts as Running.
                    CSQLManager.MakeParm(ref oDS, "PROCESSED_BY", CEnumerator.DBManager.DataTypes.DT_NUMERIC, moBaton.iUserId + "", CEnumerator.DBManager.DBOperators.opr_setvalue);
                    
                    // PROCESS_RESULTS is added only when it is neither DBNull nor empty.
                    // PROCESS_PERCENTAGE is added whenever it is not DBNull. Either is left out of
                    // the statement otherwise.
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULTS"] != System.DBNull.Value)
                    {
                        if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULTS"].ToString().Length > 0)
                            CSQLManager.MakeParm(ref oDS, "PROCESS_RESULTS", CEnumerator.DBManager.DataTypes.DT_STRING, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_RESULTS"].ToString(), CEnumerator.DBManager.DBOperators.opr_setvalue);
                    }
                        
                    if (oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_PERCENTAGE"] != System.DBNull.Value)
                        CSQLManager.MakeParm(ref oDS, "PROCESS_PERCENTAGE", CEnumerator.DBManager.DataTypes.DT_NUMERIC, oDsInput.Tables["INPUT_MAIN"].Rows[i]["PROCESS_PERCENTAGE"].ToString(), CEnumerator.DBManager.DBOperators.opr_setvalue);
                    
                    // The statement for RADAR_ACTIVITY_PROCESS is built from the table name and
                    // this row's parameter set.
                    sSQL = CSQLManager.GetSQL("RADAR_ACTIVITY_PROCESS", oDS);

                    // The ExecuteSQL code is kept in eRetVal, so the caller gets the same failure
                    // code along with message 5. Rows written in earlier passes stay saved.
                    if ((eRetVal = moDBMngr.ExecuteSQL(sSQL)) != CEnumerator.ReturnCode.Success)
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, 5, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                        return eRetVal;
                    }

                    // The new id is written back into the caller's input row, and the ref dataset
                    // makes it visible after return.
                    oDsInput.Tables["INPUT_MAIN"].Rows[i]["RADAR_PROCESS_ID"] = p_iRadarActivityProcessID;

                    //UPDATE ACTIVITY LOG TABLE
                    oDS = new DataSet();
                    // LAST_PROCESSED_ON comes from DateTime.Now.ToString(), formatted by the
                    // current culture, whereas PROCESS_START comes from oTools.GetDate.
                    CSQLManager.MakeParm(ref oDS, "LAST_PROCESSED_ON", CEnumerator.DBManager.DataTypes.DT_DATETIME, DateTime.Now.ToString(), CEnumerator.DBManager.DBOperators.opr_setvalue);
                    oListParam = new List<string>();
                    // The SET clause is built with moBaton.clientTimeZone and becomes the first
                    // query parameter; the activity id is the second.
                    oListParam.Add(CSQLManager.GetSetStatement(moBaton.clientTimeZone, oDS));
                    oListParam.Add(p_iActivityId + "");
                    sSQL = CSQLManager.GetSQL(CEnumerator.Modules.Wrench_Radar, (int)CSQLManager.Queries_Radar.SQL_UPDATE_RADAR_ACTIVITY, oListParam);

                    // The update runs on the shared oDBManager, while each insert used its own
                    // moDBMngr. A failure queues message 3 after the process row is already
                    // stored.
                    if ((eRetVal = oDBManager.ExecuteSQL(sSQL)) != CEnumerator.ReturnCode.Success)
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, 3, null, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                        return eRetVal;
                    }

                    //Done with All Updates
                }


                // Success is reached only when every row has been both inserted and stamped.
                eRetVal = CEnumerator.ReturnCode.Success;

            }
            catch (Exception exc)
            {
                // A failure on a later row fails the whole call, though earlier rows stay saved.
                oList = new List<string>();
                oList.Add(exc.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.Wrench_Radar, (int)CMsgManager.Messages_Radar.Error, oList, 1), "", -1, -1, "", 1, null, CEnumerator.MessageType.Exception, null);
                eRetVal = CEnumerator.ReturnCode.Fail;

            }
            finally
            {
            }
            return eRetVal;
        }
        #endregion PRIVATE METHODS

        #endregion MEMBER METHODS
    }



}
