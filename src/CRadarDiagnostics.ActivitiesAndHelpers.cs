/*
 * Serves the Radar diagnostics operations that list activity details and hand back error log
 * files, plus private checks used before diagnostic activities run. Each method builds its own
 * database or file helper from the shared moBaton, reports problems by adding messages to
 * moBaton.Messages rather than throwing, and returns an empty or failure result on error.
 * DownloadErrorlogs copies the requested logs into the temp area and returns the path of one copy
 * or one zip. GetDeadlockMonitorConfigDetails chains IsAzurePaaS and then CanPerformActivity
 * before it runs its query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.IO;
using Wrench_Shared;
using Wrench_Utilities;
using Wrench_DataContract;
using Wrench_DataContract.Utilities;
using Wrench_SQLBank;
using Wrench_MessageBank;
using Wrench_FileManager;
using static Wrench_Shared.CEnumerator;
using static Wrench_Shared.CEnumerator.Radar;

namespace Wrench_Radar
{
    public partial class CRadarDiagnostics
    {
        #region Radar Activities

        /// <summary>
        /// Runs the single GetActivityDetails query and returns its rows under the table name
        /// ACTIVITY_DETAILS; if the query throws, the error text goes to moBaton.Messages and the
        /// initially empty DataResponse is returned.
        /// </summary>
        public DataResponse GetActivities(DataRequest oGetActivitiesRequest)
        {

            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> loParam = null;
            CDBManager oDBManager = new CDBManager(ref moBaton);
            List<SQLClass> loSQLClass = null;
            DataResponse oGetActivityDetailsResponse = new DataResponse();

            try
            {
                oDiagnostics.WrenchDiagnosis();
                loSQLClass = new List<SQLClass>();
                // The TableName set here is the key under which callers find the rows in the
                // response.
                loSQLClass.Add(new SQLClass { Query = CSQLManager.GetSQL(Modules.Radar, (Int32)CSQLManager.Queries_Radar.GetActivityDetails), TableName = "ACTIVITY_DETAILS" });
                if (loSQLClass.Count > 0)
                {
                    oGetActivityDetailsResponse = oDBManager.GetData(loSQLClass, false);
                }
                moBaton.Messages.ProcessStatus = (Int32)ProcessStatus.Succeeded;
            }
            catch (Exception ex)
            {
                loParam = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)CEnumerator.MessageType.Error));
            }
            finally
            {
                loParam = null;
                oDBManager = null;
                loSQLClass = null;
            }

            return oGetActivityDetailsResponse;
        }

        /// <summary>
        /// Copies requested error log files into the temp folder and returns the path of the copy
        /// (one file) or of a zip (several files) in the FILE_PATH entry of the response.
        /// </summary>
        public DataResponse DownloadErrorlogs(DataRequest oDownloadErrorlogsRequest)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> loParam = null;
            List<string> lcFileNames = null;
            DataResponse loDownloadActivityResponse = new DataResponse();
            List<List<BaseDataType>> loRowList = null;
            List<BaseDataType> loColumnList = null;
            BaseDataType loColumnValue = null;
            CFileManager oFileManager;
            String lcFilePath = String.Empty;
            List<string> loMessage = null;
            string destPathFull = String.Empty;

            try
            {
                oDiagnostics.WrenchDiagnosis();

                // A null request fails with a generic error message and no exception.
                if (oDownloadErrorlogsRequest == null)
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)MessageType.Error));
                    moBaton.Messages.ProcessStatus = (Int32)ProcessStatus.Failed;
                    return loDownloadActivityResponse;
                }

                // Names accumulate across every FILE_NAMES property in the request, so several
                // such properties are merged into one list.
                lcFileNames = new List<string>();

                for (int i = 0; i < oDownloadErrorlogsRequest.objectProperties.Count; i++)
                {
                    // The property name match is case-insensitive because it is upper-cased before
                    // comparing.
                    if ((oDownloadErrorlogsRequest.objectProperties[i].PROPERTY is String) && oDownloadErrorlogsRequest.objectProperties[i].PROPERTY.ToUpper() == "FILE_NAMES")
                    {

                        // The value may arrive as a single string, a List<string>, or another
                        // object that ToObject can turn into a list of strings; a value that fits
                        // none of these ends in the catch block.
                        if (oDownloadErrorlogsRequest.objectProperties[i].PROPERTY_VALUE is string)
                        {
                            lcFileNames.Add(oDownloadErrorlogsRequest.objectProperties[i].PROPERTY_VALUE.ToString());
                        }
                        else if (oDownloadErrorlogsRequest.objectProperties[i].PROPERTY_VALUE is List<string>)
                        {
                            lcFileNames.AddRange(oDownloadErrorlogsRequest.objectProperties[i].PROPERTY_VALUE);
                        }
                        else if (oDownloadErrorlogsRequest.objectProperties[i].PROPERTY_VALUE.ToObject<List<string>>() is List<string>) 
                        {
                            lcFileNames.AddRange(oDownloadErrorlogsRequest.objectProperties[i].PROPERTY_VALUE.ToObject<List<string>>());
                          
                        }
                    }

                }

                // Only error logs, the files that GetErrorLogDetails lists from its two folders, are downloaded.
                if (lcFileNames.Count == 0 || lcFileNames.Any(f => !new[] { "DBTransactionErrorLog", "UnexpectedErrorLog" }.Any(d => Path.GetDirectoryName(Path.GetFullPath(f)) == Path.Combine(AppDomain.CurrentDomain.BaseDirectory, d))))
                {
                    // The parent folder of each fully resolved path must equal one of the two
                    // folders exactly, so a file in a subfolder fails: with a base directory of
                    // C:\app\, C:\app\UnexpectedErrorLog\a.txt passes but
                    // C:\app\UnexpectedErrorLog\old\a.txt does not. One failing name rejects the
                    // whole request, and nothing is copied.
                    moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.ErrorDownloadingFile, loParam, (Int32)MessageType.Error));
                    moBaton.Messages.ProcessStatus = (Int32)ProcessStatus.Failed;
                    return loDownloadActivityResponse;
                }

                oFileManager = new CFileManager(ref moBaton);
                // The temp path is the root for both branches below; the single-file branch
                // replaces it with a full file path, the multi-file branch builds a folder name
                // from it.
                lcFilePath = oFileManager.GetTempFilePath();

                if (lcFileNames.Count == 1)
                {

                    // The copy gets a fresh name of two-digit year, full month name, day and
                    // 12-hour time, then a random segment and .txt, so two requests in the same
                    // second still get distinct files.
                    lcFilePath = Path.Combine(lcFilePath, DateTime.Now.ToString("yy_MMMM_dd_hhmmss_") + Path.GetRandomFileName() + ".txt");

                    // CopyFile signals success with 1; any other value counts as a failure, and
                    // the messages it returned through loMessage are passed on to the caller.
                    Int32 copyFileRslt = oFileManager.CopyFile(lcFileNames[0], lcFilePath, ref loMessage);

                    if (copyFileRslt != 1)
                    {
                        moBaton.Messages.AddRange(loMessage);
                        moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.ErrorDownloadingFile, loParam, (Int32)MessageType.Error));
                        moBaton.Messages.ProcessStatus = (Int32)ProcessStatus.Failed;
                        return loDownloadActivityResponse;
                    }

                }
                else if (lcFileNames.Count > 1)
                {

                    // The staging folder name is joined by plain concatenation, so it lands inside
                    // the temp path only when that path ends with a separator; the random segment
                    // keeps parallel requests apart.
                    destPathFull = lcFilePath + "ErrorLogs" + Path.GetRandomFileName();

                    if (!Directory.Exists(destPathFull))
                        Directory.CreateDirectory(destPathFull);



                    for (int i = 0; i < lcFileNames.Count; i++)
                    {
                        // Each file is placed in the staging folder under its bare file name, so
                        // the zip holds a flat list of logs without their source folder.
                        lcFilePath = Path.Combine(destPathFull, Path.GetFileName(lcFileNames[i]));
                        Int32 copyFileRslt = oFileManager.CopyFile(lcFileNames[i], lcFilePath, ref loMessage);

                        // One failed copy stops the whole download; the staging folder is still
                        // removed by the finally block.
                        if (copyFileRslt != 1)
                        {
                            moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.ErrorDownloadingFile, loParam, (Int32)MessageType.Error));
                            moBaton.Messages.ProcessStatus = (Int32)ProcessStatus.Failed;
                            return loDownloadActivityResponse;
                        }

                    }

                    // The zip is written next to the staging folder, not inside it, so
                    // CreateFromDirectory does not try to pack its own output.
                    string zipPath = destPathFull + ".zip";

                    System.IO.Compression.ZipFile.CreateFromDirectory(destPathFull, zipPath);
                    lcFilePath = zipPath;

                }

                // The response holds one row with one string column, FILE_PATH, pointing at either
                // the single copy or the zip.
                loRowList = new List<List<BaseDataType>>();
                loColumnList = new List<BaseDataType>();
                loColumnValue = new BaseDataType();
                loColumnValue.FieldName = "FILE_PATH";
                loColumnValue.Value = lcFilePath;
                loColumnValue.ValueType = (Int32)DataType.String;
                loColumnList.Add(loColumnValue);
                loRowList.Add(loColumnList);
                loDownloadActivityResponse.DataList.Add("FILE_PATH", loRowList);

                moBaton.Messages.ProcessStatus = (Int32)ProcessStatus.Succeeded;
            }
            catch (Exception ex)
            {
                loParam = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)MessageType.Error));
            }
            finally
            {
                try
                {
                    // Only the multi-file branch creates a staging folder; it is removed on every
                    // exit path, while the zip it produced stays for the caller. The surrounding
                    // empty catch absorbs a failed delete, and also the case where the list was
                    // never created because the request was null.
                    if (lcFileNames.Count > 1)
                    {
                        System.IO.Directory.Delete(destPathFull, true);
                    }
                }
                catch
                {
                }



                oFileManager = null;
                loParam = null;
                lcFileNames = null;
                loMessage = null;
                loRowList = null;
                loColumnList = null;
                loColumnValue = null;

            }

            return loDownloadActivityResponse;
        }

        #endregion

        #region Radar Diagnostic Helper Methods

        /// <summary>
        /// Reports whether the connected SQL Server is Azure by reading SQL_SERVER_VERSION from the
        /// first row of the GetSQLServerDetails result. Any failure, such as an empty result, adds
        /// an error message and yields false.
        /// </summary>
        private Boolean IsAzurePaaS()
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> loParam = null;
            Boolean llIsAzurePaaS = false;
            List<SQL> loSQL = new List<SQL>();
            CDBManager oDBManager = null;
            DataSet loResult = new DataSet();
            String lcSQLServerDetails = String.Empty;

            try
            {
                oDiagnostics.WrenchDiagnosis();
                oDBManager = new CDBManager(ref moBaton);
                
                loSQL.Add(new SQL { Query = CSQLManager.GetSQL(Modules.Radar,(Int32)CSQLManager.Queries_Radar.GetSQLServerDetails) });
                loResult = oDBManager.GetData(loSQL, false);
                lcSQLServerDetails = loResult.Tables[0].Rows[0]["SQL_SERVER_VERSION"].ToString();
                
                // The check is a case-sensitive substring test on the version text.
                if (lcSQLServerDetails.Contains("Azure"))
                {
                    llIsAzurePaaS = true;
                }

            }
            catch (Exception ex)
            {
                loParam = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)MessageType.Error));
            }
            finally
            {
                
                loParam = null;
                oDiagnostics = null;
                loResult = null;
                oDBManager = null;

            }

            return llIsAzurePaaS;
        }

        /// <summary>
        /// Decides from two database facts whether the current connection may run a restricted
        /// activity: whether the CheckDatabaseAdmin query returns any row, and the
        /// DB_SECURITY_LEVEL value of RADAR_ACTIVITIES.
        /// </summary>
        private Boolean CanPerformActivity(Activity eActivity)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> loParam = null;
            Boolean llCanPerformActivity = false;
            Boolean llIsDatabaseAdmin = false;
            Int32 liSecurityLevelNumber = 0;
            List<SQL> loSQL = new List<SQL>();
            CDBManager oDBManager = null;
            DataSet loResult = new DataSet();

            try
            {
                oDiagnostics.WrenchDiagnosis();
                oDBManager = new CDBManager(ref moBaton);
                loSQL.Add(new SQL { Query = CSQLManager.GetSQL(Modules.Radar,(Int32)CSQLManager.Queries_Radar.CheckDatabaseAdmin) });
                loResult = oDBManager.GetData(loSQL, false);
                // Any returned row counts as being a database admin; the row contents are not
                // read.
                if (loResult.Tables[0].Rows.Count > 0)
                {
                    llIsDatabaseAdmin = true;
                }

                // Level 1 allows everyone and level 0 allows only admins; a read error or any
                // other level value leaves the result false. For example, level 0 with no admin
                // row gives false, and level 1 gives true whatever the admin query returned.
                if (oDBManager.GetFieldValue<Int32>("RADAR_ACTIVITIES", "DB_SECURITY_LEVEL", ref liSecurityLevelNumber, null) == ReturnCode.GenericError)
                {
                    liSecurityLevelNumber = 0;
                }
                else if(liSecurityLevelNumber == 1)
                {
                    llCanPerformActivity = true;
                }
                else if(liSecurityLevelNumber == 0 && llIsDatabaseAdmin)
                {
                    llCanPerformActivity = true;
                }

            }
            catch (Exception ex)
            {
                loParam = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)MessageType.Error));
            }
            finally
            {

                loParam = null;
                oDiagnostics = null;
                loResult = null;
                oDBManager = null;

            }

            return llCanPerformActivity;
        }

        /// <summary>
        /// Returns Success when at least one RADAR_ACTIVITIES row has the given ACTIVITY_ID, and
        /// Failure when none does or when the lookup throws.
        /// </summary>
        private ReturnCode ValidateActivity(Int32 iActivityID)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> loParam = null;
            ReturnCode loRetVal = ReturnCode.Failure;
            CDBManager oDBManager = null;
            DataSet loParameters = null;

            try
            {
                oDBManager = new CDBManager(ref moBaton);
                oDiagnostics.WrenchDiagnosis();
                loParameters = new DataSet();

                // The ID is passed as a string parameter of Int type with an equality operator,
                // which GetRowCount applies as its filter on ACTIVITY_ID.
                CSQLManager.MakeParm(ref loParameters, "ACTIVITY_ID", DBManager.DataTypes.Int, iActivityID.ToString(), DBManager.DBOperators.Equal);
                if (oDBManager.GetRowCount("RADAR_ACTIVITIES", "ACTIVITY_ID", loParameters) > 0)
                {
                    loRetVal = ReturnCode.Success;
                }
            }

            catch (Exception ex)
            {
                loParam = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)MessageType.Error));
                loRetVal = ReturnCode.Failure;
            }
            finally
            {

                loParam = null;
                oDiagnostics = null;
                loParameters = null;
                oDBManager = null;
            }

            return loRetVal;
        }

        /// <summary>
        /// Loads the deadlock monitor configuration into the caller's DataSet. The checks run in
        /// order: Azure first, then permission, then the query. The ref argument is assigned only
        /// when the query runs, so on the early refusals it keeps whatever the caller passed in.
        /// </summary>
        private ReturnCode GetDeadlockMonitorConfigDetails(ref DataSet oDsDeadlockMonitorConfig)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> loParam = null;
            ReturnCode loRetVal = ReturnCode.Failure;
            CDBManager oDBManager = null;
            string lcSQL = string.Empty;

            try
            {
                oDBManager = new CDBManager(ref moBaton);
                oDiagnostics.WrenchDiagnosis();
                // Azure is ruled out before the permission check, so on Azure the caller gets
                // ActivityNotSupported and CanPerformActivity never runs.
                if(!IsAzurePaaS())
                {
                    if (CanPerformActivity(Activity.EnableDisableMsgAlert))
                    {
                        lcSQL = CSQLManager.GetSQL(Modules.Radar,(Int32)CSQLManager.Queries_Radar.GetDeadlockMonitorConfigDetails);
                        oDsDeadlockMonitorConfig = oDBManager.GetData(lcSQL, false);
                        // Success needs at least one row in the first table; an empty result
                        // returns Failure without adding any message, unlike the refusals below.
                        if(oDsDeadlockMonitorConfig != null && oDsDeadlockMonitorConfig.Tables.Count>0 && oDsDeadlockMonitorConfig.Tables[0].Rows.Count > 0)
                        {
                            loRetVal = ReturnCode.Success;
                        }
                    }
                    else
                    {
                        // The early return here still runs the finally block, so the helpers are
                        // released the same way as on the normal path.
                        moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar,(Int32)CMsgManager.Messages_Radar.RadarUnAuthorized, null, (Int32)MessageType.Error));
                        return loRetVal;
                    }
                }
                else
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar,(Int32)CMsgManager.Messages_Radar.ActivityNotSupported, null, (Int32)MessageType.Error));
                    return loRetVal;
                }
            }
            catch (Exception ex)
            {
                loParam = new List<string> { ex.Message };
                moBaton.Messages.Add(CMsgManager.GetMessage(Modules.Radar, (Int32)CMsgManager.Messages_Radar.Error, loParam, (Int32)MessageType.Error));
                loRetVal = ReturnCode.Failure;
            }
            finally
            {

                loParam = null;
                oDiagnostics = null;
                oDBManager = null;
            }

            return loRetVal;
        }

        #endregion
    }


}
