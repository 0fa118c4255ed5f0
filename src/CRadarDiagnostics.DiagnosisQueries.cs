/*
 * Fetches SQL Server diagnostic data sets for the Radar diagnostics screen and reports how each
 * fetch went. Each method runs CDiagnostics.WrenchDiagnosis with the screensubmit trigger, gets
 * query text from CSQLManager by module AD_SYSTEM_DIAGNOSTICS and a query number, runs it through
 * CDBManager.GetData and hands the result back through a ref DataSet. Most methods first check
 * IsAzurePaaS, and several also check CanPerformActivity. A refused request adds a message to
 * moBaton.Messages and returns GenericError. The shared field moBaton carries both the messages
 * and the context passed to the helper objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
//user defined

using Wrench_DataContract.Utilities;
using Wrench_MessageBank;
using Wrench_SQLBank;
using Wrench_Utilities;
using Wrench_Shared;

namespace Wrench_Radar
{
    public partial class CRadarDiagnostics
	{
		/// <summary>
        /// Function to get Wrench DB details
        /// </summary>
        private CEnumerator.ReturnCode GetWrenchDBDetails(ref DataSet oDsWrenchDBDetails)
        {
            // Built before the try block, so an exception from this constructor goes to the caller
            // instead of the catch below. moBaton is passed by ref, so the constructor is allowed
            // to replace the shared field.
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            // Starts as GenericError and changes only to Success when the data check passes, or to
            // Failure in the catch. An empty result therefore returns GenericError with no message
            // added.
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<string> oLstFilterValues = new List<string>();
            CDBManager oDBManager = null;
            string sSQL = string.Empty;
            // The caller gets an empty DataSet rather than its old reference if an exception
            // occurs before GetData assigns the result.
            oDsWrenchDBDetails = new DataSet();
            try
            {
                oDBManager = new CDBManager(ref moBaton);

                // The diagnosis step runs before the SQL is built, so it happens even when the
                // query later fails.
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                // On Azure PaaS only query 5 runs. On other platforms query 4 runs first and query
                // 5 follows it.
                if (IsAzurePaaS())
                {
                    // The literal text "NULL" is passed as the only filter value for query 5, and
                    // query 4 is skipped.
                    oLstFilterValues.Add("NULL");
                    sSQL = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 5, oLstFilterValues);
                }
                else
                {
                    // The text "@TimeZone" is passed as query 5's filter value. Query 4's text
                    // comes first in the same string, and the two are sent together in one GetData
                    // call.
                    oLstFilterValues.Add("@TimeZone");
                    sSQL = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 4);
                    sSQL += CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 5, oLstFilterValues);
                }

                // This uses the overload that takes a single SQL string, not a list of SQL
                // objects.
                oDsWrenchDBDetails = oDBManager.GetData(sSQL);

                // Success needs a non-null set, at least one table and at least one row in the
                // first table. For example, one table with 0 rows keeps GenericError and adds no
                // message.
                if ((oDsWrenchDBDetails!=null) && 
                    (oDsWrenchDBDetails.Tables.Count > 0) && oDsWrenchDBDetails.Tables[0].Rows.Count > 0)
                {
                    ioResult = CEnumerator.ReturnCode.Success;
                }


            }
            catch (Exception ex)
            {
                // The exception text is the single parameter of the Error message, which is shown
                // as a MessageBox. The ref DataSet keeps whatever was assigned to it before the
                // throw.
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                // The finally block runs on every exit, including early returns, and only clears
                // local references. It does not touch the caller's DataSet.
                oParamNames = null;
                oDiagnostics = null;
                oLstFilterValues = null;
                oDBManager = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Function to get disk space details
        /// </summary>
        private CEnumerator.ReturnCode GetDiskSpaceDetails(ref DataSet oDsDiskSpaceDetails)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            CDBManager oDBManager = null;
            string sSQL = string.Empty;
            // On the unsupported-platform path this empty set is what the caller receives.
            oDsDiskSpaceDetails = new DataSet();

            try
            {
                oDBManager = new CDBManager(ref moBaton);
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                // Unlike the methods below, there is no CanPerformActivity check here. Any
                // non-PaaS caller runs query 12.
                if (!IsAzurePaaS())
                {
                    sSQL = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 12);
                }
                else
                {
                    // On Azure PaaS the method adds ActivityNotSupported and returns GenericError
                    // at once. The finally block still runs, and the caller keeps the empty
                    // DataSet created above.
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                    return ioResult;
                }

                oDsDiskSpaceDetails = oDBManager.GetData(sSQL);

                // This uses the same success rule as GetWrenchDBDetails: a non-null set whose
                // first table has at least one row.
                if ((oDsDiskSpaceDetails!=null) &&  
                    (oDsDiskSpaceDetails.Tables.Count > 0) && oDsDiskSpaceDetails.Tables[0].Rows.Count > 0)
                {
                    ioResult = CEnumerator.ReturnCode.Success;
                }

            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox),"", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDiagnostics = null;
                oDBManager = null;
            }
            return ioResult;

        }
        /// <summary>
        /// Function to get server memory status  
        /// </summary>
        private CEnumerator.ReturnCode GetServerInfo(ref DataSet oDsServerMemoryStatus)
        {
            // The ref DataSet is not reset at the start here. On the PaaS and unauthorized paths
            // the caller's original reference comes back unchanged.
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = new List<SQL>();
            CDBManager oDBManager = null;
            try
            {                
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);
                // The platform is checked before permission, so a PaaS user gets
                // ActivityNotSupported even without rights to the activity.
                if (!IsAzurePaaS())
                {
                    // If the GetServerMemoryStatus activity is not permitted, the else branch adds
                    // RadarUnAuthorized and returns GenericError.
                    if (CanPerformActivity(CEnumerator.Radar.Activity.GetServerMemoryStatus))
                    {
                        oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                        oLstSQL = new List<SQL>();
                        oDBManager = new CDBManager(ref moBaton);

                        // Query 3 is wrapped in a one-item list of SQL objects, which selects the
                        // list overload of GetData.
                        oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 3) });
                        oDsServerMemoryStatus = oDBManager.GetData(oLstSQL);
                        // A null set or one with no tables adds message 8 and returns
                        // GenericError. One table with zero rows still counts as Success, because
                        // rows are not checked.
                        if ((oDsServerMemoryStatus == null) || 
                            (oDsServerMemoryStatus.Tables.Count < 1))
                        {
                            moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 8), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                            return ioResult;
                        }
                        ioResult = CEnumerator.ReturnCode.Success;
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.RadarUnAuthorized), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                        return ioResult;
                    }

                }
                else
                {
                    // The Azure PaaS branch adds ActivityNotSupported, returns GenericError and
                    // leaves the caller's DataSet as it was.
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                    return ioResult;

                }
            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDiagnostics = null;
                oLstSQL = null;
                oDBManager = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Function to get Module wise usage
        /// </summary>
        private CEnumerator.ReturnCode GetModuleWiseUsage(ref DataSet oDsModuleWiseUsage)
        {
            // Module usage has no platform or permission gate, so query 7 runs on every platform.
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = null;
            CDBManager oDBManager = null;
            try
            {
				oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                oLstSQL = new List<SQL>();

                oDBManager = new CDBManager(ref moBaton);

                oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 7) });
                // If GetData returns null, reading Tables below throws a NullReferenceException.
                // The catch turns that into the Error message and Failure.
                oDsModuleWiseUsage = oDBManager.GetData(oLstSQL);
                if (oDsModuleWiseUsage.Tables == null)
                {
                    return ioResult;
                }

                // Any non-null set reaching this line counts as Success, whatever its table or row
                // count.
                ioResult = CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                // Failure is reported as the Error message with the exception text, the same way
                // as in the methods above.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDiagnostics = null;
                oDBManager = null;
                oLstSQL = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Function to get Deadlock details  
        /// </summary>
        private CEnumerator.ReturnCode GetDeadLockDetails(string SFilterCondition, ref DataSet oDsDeadLockDetails)
        {
            // This method follows the same gate order as GetServerInfo: platform first, then the
            // GetDeadLockDetails activity permission.
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = new List<SQL>();
            CDBManager oDBManager = null;
            List<string> SFilterValues = null;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);
                if (!IsAzurePaaS())
                {
                    if (CanPerformActivity(CEnumerator.Radar.Activity.GetDeadLockDetails))
                    {

                        SFilterValues = new List<string>();
                        oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                        oLstSQL = new List<SQL>();

                        // The caller's condition is passed through unchanged as the only filter
                        // value of query 11. No check for null or empty text happens here.
                        SFilterValues.Add(SFilterCondition);
                        oDBManager = new CDBManager(ref moBaton);

                        oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 11, SFilterValues) });
                        // The list overload of GetData is used with the single query 11.
                        oDsDeadLockDetails = oDBManager.GetData(oLstSQL);

                        // Zero tables adds message 20 and returns GenericError. A null set throws
                        // on Tables and ends in the catch as Failure.
                        if (oDsDeadLockDetails.Tables.Count > 0)
                        {
                            ioResult = CEnumerator.ReturnCode.Success;
                        }
                        else
                        {
                            moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 20), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                            return ioResult;
                        }
                    }
                    else
                    {
                        // Without permission, RadarUnAuthorized is added and the caller's DataSet
                        // is left untouched.
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.RadarUnAuthorized), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                        return ioResult;
                    }
                }
                else
                {
                    // On Azure PaaS, deadlock details are refused with ActivityNotSupported.
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                    return ioResult;
                }

            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDiagnostics = null;
                oLstSQL = null;
                oDBManager = null;
                SFilterValues = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Function to get DB schedule details 
        /// </summary>
        private CEnumerator.ReturnCode GetDBScheduleDetails(string SFilterCondition, ref DataSet oDsSQLJobScheduleDetails)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = new List<SQL>();
        
            List<string> SFilterValues = new List<string>();
            CDBManager oDBManager = null;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);
                if (!IsAzurePaaS())
                {
                    // The permission checked here is the GetDBScheduleDetails activity. A false
                    // result adds RadarUnAuthorized.
                    if (CanPerformActivity(CEnumerator.Radar.Activity.GetDBScheduleDetails))
                    {

                        SFilterValues = new List<string>();
                        oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                        oLstSQL = new List<SQL>();

                        // The condition becomes the single filter value for query 8.
                        SFilterValues.Add(SFilterCondition);
                        oDBManager = new CDBManager(ref moBaton);

                        oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 8, SFilterValues) });
                        oDsSQLJobScheduleDetails = oDBManager.GetData(oLstSQL);

                        // No tables in the result adds the message numbered by the ErrorMessage
                        // value SQLAgentJobsNotExists, rather than a Messages_Radar value. The
                        // method then returns GenericError.
                        if (oDsSQLJobScheduleDetails.Tables.Count > 0)
                        {
                            ioResult = CEnumerator.ReturnCode.Success;
                        }
                        else
                        {
                            moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CEnumerator.ErrorMessage.SQLAgentJobsNotExists), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                            return ioResult;
                        }
                    }
                    else
                    {
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.RadarUnAuthorized), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                        return ioResult;
                    }
                }
                else
                {
                    // On Azure PaaS the schedule query is refused with ActivityNotSupported before
                    // any SQL is built.
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                    return ioResult;
                }

            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDiagnostics = null;
                oLstSQL = null;
                SFilterValues = null;
                oDBManager = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Function to get Missing Index details  
        /// </summary>
        private CEnumerator.ReturnCode GetMissingIndexDetails(string SFilterCondition, ref DataSet oDsMissingIndexAnalysis)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = new List<SQL>();

            List<string> SFilterValues = new List<string>();
            CDBManager oDBManager = null;
            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);
                if (!IsAzurePaaS())
                {
                    // This is gated by the GetDBScheduleDetails activity, so rights to that
                    // activity also decide whether missing-index data can be read.
                    if (CanPerformActivity(CEnumerator.Radar.Activity.GetDBScheduleDetails))
                    {


                        SFilterValues = new List<string>();
                        oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                        oLstSQL = new List<SQL>();

                        // The caller's condition is the only filter value handed to query 13.
                        SFilterValues.Add(SFilterCondition);
                        oDBManager = new CDBManager(ref moBaton);

                        // Unlike the deadlock and schedule methods, an empty result here adds no
                        // message, so the caller sees only GenericError.
                        oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 13, SFilterValues) });
                        oDsMissingIndexAnalysis = oDBManager.GetData(oLstSQL);

                        // A failed query leaves the set without tables.
                        if (oDsMissingIndexAnalysis.Tables.Count > 0)
                            ioResult = CEnumerator.ReturnCode.Success;
                    }
                    else
                    {
                        // Without permission the method adds RadarUnAuthorized and returns before
                        // creating CDBManager.
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.RadarUnAuthorized), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                        return ioResult;
                    }
                }
                else
                {
                    // On Azure PaaS it adds ActivityNotSupported and returns GenericError.
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                    return ioResult;
                }
            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                // Any exception from query building or GetData ends here and returns Failure.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDiagnostics = null;
                SFilterValues = null;
                oDBManager = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Function to get Temporary table usage  
        /// </summary>
        private CEnumerator.ReturnCode GetTemporaryTables(string SFilterCondition,ref DataSet oDsTemporaryTablesAnalysis)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;

            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = new List<SQL>();

            List<string> SFilterValues = new List<string>();
            CDBManager oDBManager = null;

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);
                // The platform gate is checked before the permission gate, as in the other gated
                // methods.
                if (!IsAzurePaaS())
                {
                    // Temporary table analysis uses the same GetDBScheduleDetails activity
                    // permission as the two methods above.
                    if (CanPerformActivity(CEnumerator.Radar.Activity.GetDBScheduleDetails))
                    {
                        SFilterValues = new List<string>();
                        oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);

                        oLstSQL = new List<SQL>();

                        SFilterValues.Add(SFilterCondition);
                        oDBManager = new CDBManager(ref moBaton);

                        // Query 14 receives the caller's condition as its only filter value.
                        oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, 14, SFilterValues) });
                        oDsTemporaryTablesAnalysis = oDBManager.GetData(oLstSQL);

                        // Zero tables leaves GenericError with no message. A null set throws on
                        // Tables and becomes Failure in the catch.
                        if (oDsTemporaryTablesAnalysis.Tables.Count > 0)
                            ioResult = CEnumerator.ReturnCode.Success;
                    }
                    else
                    {
                        // Without permission the method adds RadarUnAuthorized and leaves the ref
                        // DataSet as the caller passed it.
                        moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.RadarUnAuthorized), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                        return ioResult;
                    }
                }
                else
                {
                    moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.ActivityNotSupported), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                    return ioResult;

                }

            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                // The finally block clears only these three locals. The other locals simply go out
                // of scope when the method returns.
                oParamNames = null;
                SFilterValues = null;
                oDiagnostics = null;
            }
            return ioResult;
        }

        /// <summary>
        /// Get the List of Tables to Reindex
        /// </summary>
        /// <param name="sFilterCondition">string</param>
        /// <param name="oDsReindexList">DataSet</param>
        /// <returns> CEnumerator.ReturnCode</returns>
        private CEnumerator.ReturnCode GetReIndexingList(string sFilterCondition,ref DataSet oDsReindexList)
        {
            CDiagnostics oDiagnostics = new CDiagnostics(ref moBaton);
            List<string> oParamNames = null;
            // CDBManager is built before the try block here, so an exception from its constructor
            // goes to the caller instead of becoming Failure.
            CDBManager oDBManager = new CDBManager(ref moBaton);
            CEnumerator.ReturnCode ioResult = CEnumerator.ReturnCode.GenericError;
            List<SQL> oLstSQL = null;
            List<string> SFilterValues = null;

            try
            {
                oDiagnostics.WrenchDiagnosis(CEnumerator.DiagnosisTrigger.screensubmit);
                // Reset inside the try, so a throw before GetData leaves the caller with an empty
                // set.
                oDsReindexList = new DataSet();

                oLstSQL = new List<SQL>();
                SFilterValues = new List<string>();
                // Filter values are positional: an empty string fills the first slot and the
                // caller's condition fills the second.
                SFilterValues.Add("");
                SFilterValues.Add(sFilterCondition);
                // The query number comes from the named value eRadar.GetDataBaseIndexList cast to
                // int, not from a numeric literal as in the other methods.
                oLstSQL.Add(new SQL { Query = CSQLManager.GetSQL(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CEnumerator.Queries.eRadar.GetDataBaseIndexList, SFilterValues) });

                if (oLstSQL.Count > 0)
                    oDsReindexList = oDBManager.GetData(oLstSQL);
                // This method has no platform or permission gate. At least one table means
                // Success, and zero tables returns GenericError without a message.
                if (oDsReindexList.Tables.Count > 0)
                    ioResult = CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                oParamNames = new List<string>();
                oParamNames.Add(ex.Message);
                // A failed index-list query is reported with the same Error message and exception
                // text as the other fetches, and the method returns Failure.
                moBaton.Messages.Add(CMsgManager.GetMessage(CEnumerator.Modules.AD_SYSTEM_DIAGNOSTICS, (int)CMsgManager.Messages_Radar.Error, oParamNames, (int)CEnumerator.MessageType.MessageBox), "", -1, -1, "",(int)CEnumerator.Source.Radar, null, CEnumerator.MessageType.MessageBox);
                ioResult = CEnumerator.ReturnCode.Failure;
            }
            finally
            {
                oParamNames = null;
                oDBManager = null;
            }
            return ioResult;

        }
      
    }
}
