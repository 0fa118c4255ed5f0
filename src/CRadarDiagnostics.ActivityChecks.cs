/*
 * Runs a chosen set of database health checks and stores at most one text result row per check.
 * ProcessActivities goes through the checks in a fixed sequence. For each activity in the list it
 * tests the environment and privilege, then calls the matching query method, which fills a DataSet
 * by reference. It turns the first table of that result into a short text and appends a row to the
 * INPUT_MAIN table of the schema from GetSchemaActivityProcess. Errors go to the shared
 * moBaton.Messages list, and eReturn keeps the code of the last failing check. After all checks,
 * the collected rows are saved in a single ManageActivityProcess call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Wrench_Radar
{
public partial class CRadarDiagnostics
{
	/// <summary>
	/// Returns SUCCESS when no check that ran set a failure code and the save worked. A check's
	/// failure code (SQLError or SQLNoPrivilege) is kept, and a later failing check overwrites an
	/// earlier one. For example, if Reindexing fails with SQLError and DBHealthCheck is then
	/// refused, the result is SQLNoPrivilege. InternalFault comes back for an empty list, a failed
	/// save or any exception, including a null eActivities, whose Count throws inside the try.
	/// </summary>
	private Wrench_Shared.CEnumerator.ReturnCode ProcessActivities(List<Wrench_Shared.CEnumerator.Radar.Activity> eActivities)
	{
		Wrench_Utilities.CDiagnostics oDiag = new Wrench_Utilities.CDiagnostics(ref moBaton);
		List<string> sArguments = null;
		// InternalFault also serves as the "nothing failed yet" value. The checks only set
		// SQLError or SQLNoPrivilege, and the end of the try turns a remaining InternalFault into
		// SUCCESS.
		Wrench_Shared.CEnumerator.ReturnCode eReturn = Wrench_Shared.CEnumerator.ReturnCode.InternalFault;
		DataSet oDataSetResults = null;
		DataSet oResults = null;
		DataRow oNewRow = null;
		// The -1 is never compared: decimal.TryParse always writes it first in the disk space
		// check, leaving 0 when FREE_GB does not parse.
		decimal dFreeGB = -1;
		string sFilterExpression = string.Empty;
		string sIssues = string.Empty;
		// Shared by the DBHealthCheck and DeadLockHealthCheck blocks. Each int.TryParse overwrites
		// it, with 0 on failure, so no count carries over from one check to the other.
		int iRecordCount = 0;
		Wrench_Utilities.CTools oCTools = null;
		string sFilter = string.Empty;
		// Written only by int.TryParse in the deadlock check. Only 0 is treated as a missing
		// session, so any other parsed number lets the deadlock details query run.
		int iConfigExists = -1;
		try
		{
			// Runs before the empty-list test, so the diagnosis is triggered even when nothing is
			// processed afterwards.
			oDiag.WrenchDiagnosis(Wrench_Shared.CEnumerator.DiagnosisTrigger.ActivityCommand);
			// An empty list adds Diagnosis_InvalidSettings and returns the initial InternalFault,
			// without building the schema or saving anything.
			if (eActivities.Count == 0)
			{
				moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
                    (int)Wrench_Shared.CEnumerator.ErrorMessage.Diagnosis_InvalidSettings,
                    null).CopyMessageInformation("", -1, -1, "",
												 1, null,
												 Wrench_Shared.CEnumerator.MessageType.Error, null,
												 Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
				return eReturn;
			}
			// Used only for the PROCESS_START timestamp of each result row.
			oCTools = new Wrench_Utilities.CTools(ref moBaton);
			// The schema from GetSchemaActivityProcess must contain an INPUT_MAIN table with the
			// columns filled below.
			oResults = GetSchemaActivityProcess();
			// Each activity is tested with Contains, so a duplicate in the list does not run a
			// check twice. Checks always run in this order, whatever order the list has.
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.Reindexing))
			{
				// When CanPerformActivity refuses, Reindexing, ResourceUtilization, DBHealthCheck
				// and DeadLockHealthCheck add a NoPrivilege message and set SQLNoPrivilege.
				// DiskSpace, SlowExecutingAgentJobs, MissingIndexes, TempBackupTables and
				// DBContents skip with no row and no message.
				if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.Reindexing))
				{
					sIssues = string.Empty;
					oDataSetResults = null;
					// This extra condition text begins with AND and is passed to
					// GetReIndexingList. Its terms are PAGE_COUNT over 1000 and
					// AVG_FRAGMENTATION_IN_PERCENT over 50.
					sFilter = " AND PAGE_COUNT>1000 AND AVG_FRAGMENTATION_IN_PERCENT>50";
					if (GetReIndexingList(sFilter, ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
					{ 
						// A successful call can still return no rows. That leaves sIssues empty,
						// so the row records "No Issues found".
						if (oDataSetResults.Tables.Count>0 && oDataSetResults.Tables[0].Rows.Count > 0)
						{
							// Example: five returned rows give "Reindexing Needed for 5 indexes".
							sIssues = "Reindexing Needed for " + oDataSetResults.Tables[0].Rows.Count + " indexes";
							
						}
					}
					else
					{
						moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							(int)Wrench_Shared.CEnumerator.ErrorMessage.GeneralSQLError,
							null).CopyMessageInformation("", -1, -1, "",
														 1, null,
														 Wrench_Shared.CEnumerator.MessageType.Error, null,
														 Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
						eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
						// Messages.Last() is the GeneralSQLError message just added, so its text
						// becomes the row's result.
						sIssues = moBaton.Messages.Last().Text;
					}
					// The row is added even when the SQL call failed, and then records that failure.
					if(sIssues==string.Empty)
					{
						sIssues = "No Issues found";
					}
					// Every result row fills the same five columns. PROCESS_STATUS is Completed in
					// each row, including rows whose PROCESS_RESULTS holds a failure message.
					oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
					oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.Reindexing).ToString();
					oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
					oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
					oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
					oNewRow["PROCESS_RESULTS"] = sIssues;
					oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
					// AcceptChanges after each Add marks the new rows, and everything else in the
					// DataSet, as Unchanged before they reach ManageActivityProcess.
					oResults.AcceptChanges();

				}
				else
				{
					moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
					   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoPrivilege,
					   null).CopyMessageInformation("", -1, -1, "",
													1, null,
													Wrench_Shared.CEnumerator.MessageType.Error, null,
													Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
					eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLNoPrivilege;
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.ResourceUtilization))
			{
				// On Azure PaaS this check is skipped with no row, no message and no change to
				// eReturn. The same applies to DeadLockHealthCheck, DiskSpace,
				// SlowExecutingAgentJobs, MissingIndexes, TempBackupTables and DBContents.
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.ResourceUtilization))
					{
						oDataSetResults = null;
						// Unlike Reindexing, a successful call that returns no rows adds no row
						// here, and a failed call adds only a message.
						if (GetServerInfo(ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								sIssues = string.Empty;
								// Only the first row is read, and only this exact text counts as
								// healthy. Any other non-empty value becomes the issue text, and
								// an empty value ends as "No Issues found".
								if (oDataSetResults.Tables[0].Rows[0]["SYSTEM_MEMORY_STATE"].ToString() != "Available physical memory is high")
								{
									sIssues = oDataSetResults.Tables[0].Rows[0]["SYSTEM_MEMORY_STATE"].ToString();
								}
								
								if (sIssues == string.Empty)
								{
									sIssues = "No Issues found";
								}
								oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
								oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.ResourceUtilization).ToString();
								oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
								oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
								oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
								oNewRow["PROCESS_RESULTS"] = sIssues;
								oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
								oResults.AcceptChanges();
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
								(int)Wrench_Shared.CEnumerator.ErrorMessage.GeneralSQLError,
								null).CopyMessageInformation("", -1, -1, "",
															 1, null,
															 Wrench_Shared.CEnumerator.MessageType.Error, null,
															 Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
						}

					}
					else
					{
						moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
						   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoPrivilege,
						   null).CopyMessageInformation("", -1, -1, "",
														1, null,
														Wrench_Shared.CEnumerator.MessageType.Error, null,
														Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
						eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLNoPrivilege;
					}
				}
			}
			// This check has no IsAzurePaaS test, so it also runs on Azure PaaS.
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.DBHealthCheck))
			{
				if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.DBHealthCheck))
				{
					oDataSetResults = null;
					if (GetWrenchDBDetails(ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
					{
						if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
						{
							sIssues = string.Empty;
							// Convert.ToBoolean on a string accepts only "True" or "False" in any
							// case. Other text such as "1" throws FormatException, and the outer
							// catch then ends the remaining checks with InternalFault.
							if (Convert.ToBoolean(oDataSetResults.Tables[0].Rows[0]["IS_AUTO_CLOSE_ON"].ToString()))
							{
								sIssues = "Auto Close is seems ON, As a best practice AUTO CLOSE option should remain OFF (FALSE)";
							}
							// Only a count above 1 is reported, so a single trigger is not.
							// Example: with auto close off and 3 triggers, the text is a line
							// break followed by " 3 user triggers found". With auto close on, that
							// line follows the auto close text.
							int.TryParse(oDataSetResults.Tables[0].Rows[0]["USER_TRIGGERS_COUNT"].ToString(), out iRecordCount);
							if (iRecordCount > 1)
							{
								sIssues = sIssues + "\n "+ iRecordCount + " user triggers found";
							}
							
							if (sIssues == string.Empty)
							{
								sIssues = "No Issues found";
							}
							oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
							oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.DBHealthCheck).ToString();
							oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
							oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
							oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
							oNewRow["PROCESS_RESULTS"] = sIssues;
							oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
							oResults.AcceptChanges();
						}
					}
					else
					{
						moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
								(int)Wrench_Shared.CEnumerator.ErrorMessage.GeneralSQLError,
								null).CopyMessageInformation("", -1, -1, "",
															 1, null,
															 Wrench_Shared.CEnumerator.MessageType.Error, null,
															 Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
						eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
					}
				}
				else
				{
					moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
					   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoPrivilege,
					   null).CopyMessageInformation("", -1, -1, "",
													1, null,
													Wrench_Shared.CEnumerator.MessageType.Error, null,
													Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
					eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLNoPrivilege;
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.DeadLockHealthCheck))
			{
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.DeadLockHealthCheck))
					{
						oDataSetResults = null;
						sIssues = string.Empty;
						// Whichever branch runs below, this check writes a row once it passes the
						// privilege test. A failed config query replaces sIssues with the
						// ProfilerJobNotExists text.
						if (GetDeadlockMonitorConfigDetails(ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							// If CONFIG_EXIST is not a number, TryParse sets iConfigExists to 0, which is
							// then reported as a missing session. Rows[0] is read without checking
							// the row count, so an empty result throws.
							int.TryParse(oDataSetResults.Tables[0].Rows[0]["CONFIG_EXIST"].ToString(), out iConfigExists);
							// int.Parse throws on a non-numeric or empty TRACE_STATUS, and the
							// catch then ends all remaining checks. A status of 0 adds the trace
							// flag advice, which ends in a line break so any later text starts on
							// a new line.
							if (int.Parse(oDataSetResults.Tables[0].Rows[0]["TRACE_STATUS"].ToString())==0)
							{
								sIssues = "Traceflag is OFF, Run DBCC TRACEON(1222,-1) to Turn ON \n";
							}
							// The result set is cleared here so the next query can fill it. When
							// iConfigExists is 0, that query is skipped.
							oDataSetResults = null;
							if (iConfigExists == 0)
							{
								sIssues = sIssues + "Wrench Deadlock monitoring health session does not exists \n";
							}
							else if (GetDeadLockDetails("AND db.name=DB_NAME()", ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
							{  
								if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
								{
									
									// These tests use the same columns and texts as DBHealthCheck,
									// but read them from the GetDeadLockDetails result. They are
									// appended after any trace flag text.
									if (Convert.ToBoolean(oDataSetResults.Tables[0].Rows[0]["IS_AUTO_CLOSE_ON"].ToString()))
									{
										sIssues =sIssues + "Auto Close is seems ON, As a best practice AUTO CLOSE option should remain OFF (FALSE)";
									}
									int.TryParse(oDataSetResults.Tables[0].Rows[0]["USER_TRIGGERS_COUNT"].ToString(), out iRecordCount);
									if (iRecordCount > 1)
									{
										sIssues = sIssues + "\n " + iRecordCount + " user triggers found";
									}
								}								
							}
							else
							{
								// GetDeadLockDetails has added its message.
								sIssues = sIssues + moBaton.Messages.Last().Text;
								eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							  (int)Wrench_Shared.CEnumerator.ErrorMessage.ProfilerJobNotExists,
							  null).CopyMessageInformation("", -1, -1, "",
														   1, null,
														   Wrench_Shared.CEnumerator.MessageType.Error, null,
														   Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
							sIssues = moBaton.Messages.Last().Text;
						}
						// sIssues was cleared at the start of this check, so it is still empty
						// here only when nothing was found and no query failed.
						if (sIssues == string.Empty)
						{
							sIssues = "No Issues found";
						}
						oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
						oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.DeadLockHealthCheck).ToString();
						oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
						oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
						oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
						oNewRow["PROCESS_RESULTS"] = sIssues;
						oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
						oResults.AcceptChanges();
					}
					else
					{
						moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
						   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoPrivilege,
						   null).CopyMessageInformation("", -1, -1, "",
														1, null,
														Wrench_Shared.CEnumerator.MessageType.Error, null,
														Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
						eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLNoPrivilege;
					}
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.DiskSpace))
			{
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.DiskSpace))
					{
						oDataSetResults = null;
						if (GetDiskSpaceDetails(ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								sIssues = string.Empty;
								// decimal.TryParse uses the current culture, and text that does
								// not parse leaves 0, which is then reported as low space. Only
								// the first row is checked. Example: FREE_GB 7.5 on drive C gives
								// "Server running out of disk space on Local Disk(C)", while 10 or
								// more gives "No Issues found".
								decimal.TryParse(oDataSetResults.Tables[0].Rows[0]["FREE_GB"].ToString(), out dFreeGB);
								if (dFreeGB < 10)
								{
									sIssues = "Server running out of disk space on Local Disk(" + oDataSetResults.Tables[0].Rows[0]["DRIVE"].ToString() + ")";
								}
								if (sIssues == string.Empty)
								{
									sIssues = "No Issues found";
								}
								oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
								oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.DiskSpace).ToString();
								oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
								oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
								oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
								oNewRow["PROCESS_RESULTS"] = sIssues;
								oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
								oResults.AcceptChanges();
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
									(int)Wrench_Shared.CEnumerator.ErrorMessage.GeneralSQLError,
									null).CopyMessageInformation("", -1, -1, "",
																 1, null,
																 Wrench_Shared.CEnumerator.MessageType.Error, null,
																 Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
						}
						
					}
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.SlowExecutingAgentJobs))
			{
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.SlowExecutingAgentJobs))
					{
						// Cleared first because a row is written whether the query succeeds or
						// fails, and sIssues may still hold the previous check's text.
						sIssues = string.Empty;
						oDataSetResults = null;
						// Any returned row gives the same fixed message with no count. A failed
						// call writes the SQLAgentJobsNotExists text instead.
						if (GetDBScheduleDetails(" AND AVG_DURATION_IN_SEC>300", ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								sIssues = "Scheduled activity taking long time to run ";
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							   (int)Wrench_Shared.CEnumerator.ErrorMessage.SQLAgentJobsNotExists,
							   null).CopyMessageInformation("", -1, -1, "",
															1, null,
															Wrench_Shared.CEnumerator.MessageType.Error, null,
															Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
							sIssues = moBaton.Messages.Last().Text;
						}

						if (sIssues == string.Empty)
						{
							sIssues = "No Issues found";
						}
						oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
						oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.SlowExecutingAgentJobs).ToString();
						oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
						oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
						oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
						oNewRow["PROCESS_RESULTS"] = sIssues;
						oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
						oResults.AcceptChanges();
					}
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.MissingIndexes))
			{
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.MissingIndexes))
					{
						sIssues = string.Empty;
						oDataSetResults = null;
						// Example: 12 rows matching the USER_SEEKS condition give "Missing Indexes
						// founds (12)".
						if (GetMissingIndexDetails(" AND USER_SEEKS>500", ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								sIssues = "Missing Indexes founds (" + oDataSetResults.Tables[0].Rows.Count + ")";
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoMissingIndexData,
							   null).CopyMessageInformation("", -1, -1, "",
															1, null,
															Wrench_Shared.CEnumerator.MessageType.Error, null,
															Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
							sIssues = moBaton.Messages.Last().Text;
						}

						if (sIssues == string.Empty)
						{
							sIssues = "No Issues found";
						}
						oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
						oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.MissingIndexes).ToString();
						oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
						oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
						oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
						oNewRow["PROCESS_RESULTS"] = sIssues;
						oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
						oResults.AcceptChanges();
					}
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.TempBackupTables))
			{
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.TempBackupTables))
					{
						sIssues = string.Empty;
						oDataSetResults = null;
						// The condition uses SQL Server's DATEADD and GETDATE, so it matches
						// tables whose CREATE_DATE is at or before three months ago.
						if (GetTemporaryTables("AND CREATE_DATE <=DATEADD(MONTH,-3,GETDATE())", ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								sIssues = "temporary backup tables founds (" + oDataSetResults.Tables[0].Rows.Count + ")";
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoBackupTableFound,
							   null).CopyMessageInformation("", -1, -1, "",
															1, null,
															Wrench_Shared.CEnumerator.MessageType.Error, null,
															Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
							sIssues = moBaton.Messages.Last().Text;
						}

						if (sIssues == string.Empty)
						{
							sIssues = "No Issues found";
						}
						oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
						oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.TempBackupTables).ToString();
						oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
						oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
						oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
						oNewRow["PROCESS_RESULTS"] = sIssues;
						oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
						oResults.AcceptChanges();
					}
				}
			}
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.DBContents))
			{
				if (IsAzurePaaS() == false)
				{
					if (CanPerformActivity(Wrench_Shared.CEnumerator.Radar.Activity.DBContents))
					{
						sIssues = string.Empty;	
						oDataSetResults = null;
						if (GetErrorLogDetails(ref oDataSetResults) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								// DataTable.Select compares CREATED_DATE with today's local date
								// turned into text. Select runs twice, once to test for a match
								// and once to read ERROR_COUNT from the first match.
								sFilterExpression = "CREATED_DATE>= '" + System.DateTime.Now.ToString("yyyy- MM-dd") + "'";
								// Example: 4 rows whose first match holds ERROR_COUNT 2 give "DB
								// Error logs founds (4)", a line break, "2 Error(s) found today
								// only" and another line break.
								sIssues = "DB Error logs founds (" + oDataSetResults.Tables[0].Rows.Count + ")\n";
								if (oDataSetResults.Tables[0].Select(sFilterExpression).Count() >0)
								{
									sIssues = sIssues + oDataSetResults.Tables[0].Select(sFilterExpression)[0]["ERROR_COUNT"].ToString() + " Error(s) found today only\n";
								}								
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoErrorLogFound,
							   null).CopyMessageInformation("", -1, -1, "",
															1, null,
															Wrench_Shared.CEnumerator.MessageType.Error, null,
															Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							// A failure here adds a message but no text, and the second query
							// below still runs.
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
						}

						// The second error log query, for unexpected errors, reuses oDataSetResults without
						// clearing it. Its text is added to sIssues from the first query when it
						// returns rows.
						if (GetErrorLogDetails(ref oDataSetResults,(int)Wrench_Shared.CEnumerator.DiagnosisErrorLogType.UnExpectedErrorLog) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
						{
							if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
							{
								sFilterExpression = "CREATED_DATE>= '" + System.DateTime.Now.ToString("yyyy- MM-dd") + "'";
								// Appended after the first query's text, so when both queries
								// return rows the result holds both parts. A match for today here
								// adds no trailing line break.
								sIssues = sIssues + "Unexpected Error logs founds (" + oDataSetResults.Tables[0].Rows.Count + ")\n";
								if (oDataSetResults.Tables[0].Select(sFilterExpression).Count() > 0)
								{
									sIssues = sIssues + oDataSetResults.Tables[0].Select(sFilterExpression)[0]["ERROR_COUNT"].ToString() + " Error(s) found today only";
								}
							}
						}
						else
						{
							moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							   (int)Wrench_Shared.CEnumerator.ErrorMessage.NoErrorLogFound,
							   null).CopyMessageInformation("", -1, -1, "",
															1, null,
															Wrench_Shared.CEnumerator.MessageType.Error, null,
															Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
							eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
						}

						// Failures in this check add messages but no text, so sIssues is empty
						// whenever each query either failed or returned no rows.
						if (sIssues == string.Empty)
						{
							sIssues = "No Issues found";
						}
						oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
						oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.DBContents).ToString();
						oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
						oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
						oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
						oNewRow["PROCESS_RESULTS"] = sIssues;
						oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
						oResults.AcceptChanges();
					}
				}
			}
			// VaultUsage has no IsAzurePaaS or CanPerformActivity test, so it runs whenever it is
			// listed and always writes a row, even when its query fails.
			if (eActivities.Contains(Wrench_Shared.CEnumerator.Radar.Activity.VaultUsage))
			{				
					sIssues = string.Empty;
					oDataSetResults = null;
					if (GetVaultUsageDetails(ref oDataSetResults,1) == Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
					{
						if (oDataSetResults.Tables.Count > 0 && oDataSetResults.Tables[0].Rows.Count > 0)
						{
							// int.Parse accepts only whole numbers, so a value such as "1.5"
							// throws and the catch ends the method with InternalFault. Only values
							// above 1 are reported, and the value is appended directly after "size
							// of".
							if (int.Parse(oDataSetResults.Tables[0].Rows[0]["VAULT_USGAE_IN_GB"].ToString())>1)
							{
								sIssues = sIssues + "Temporary vault contains old files with size of"+ oDataSetResults.Tables[0].Rows[0]["VAULT_USGAE_IN_GB"].ToString();
							}
						}
					}
					else
					{
						moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
							(int)Wrench_Shared.CEnumerator.ErrorMessage.NoBackupTableFound,
							null).CopyMessageInformation("", -1, -1, "",
														 1, null,
														 Wrench_Shared.CEnumerator.MessageType.Error, null,
														 Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
						eReturn = Wrench_Shared.CEnumerator.ReturnCode.SQLError;
					}

					if (sIssues == string.Empty)
					{
						sIssues = "No Issues found";
					}
					oNewRow = oResults.Tables["INPUT_MAIN"].NewRow();
					oNewRow["ACTIVITY_ID"] = ((int)Wrench_Shared.CEnumerator.Radar.Activity.VaultUsage).ToString();
					oNewRow["PROCESS_STATUS"] = ((int)Wrench_Shared.CEnumerator.Radar.ActivityProcessStatus.Completed).ToString();
					oNewRow["PROCESSED_BY"] = moBaton.iUserId.ToString();
					oNewRow["PROCESS_START"] = oCTools.GetDate(Wrench_Shared.CEnumerator.TimeAccuracy.Millisecond, true, 0);
					oNewRow["PROCESS_RESULTS"] = sIssues;
					oResults.Tables["INPUT_MAIN"].Rows.Add(oNewRow);
					oResults.AcceptChanges();
				}			
			// The save is attempted only if at least one check added a row. If none did, the
			// method still returns SUCCESS unless a check failed.
			if (oResults != null && oResults.Tables != null && oResults.Tables["INPUT_MAIN"].Rows.Count > 0)
			{
				// ManageActivityProcess receives the whole DataSet with UpdateInformation. Any
				// result other than SUCCESS returns InternalFault at once, replacing a failure
				// code set by a check.
				if (ManageActivityProcess(ref oResults, Wrench_Shared.CEnumerator.Radar.ActivityOperations.UpdateInformation) != Wrench_Shared.CEnumerator.ReturnCode.SUCCESS)
				{
					eReturn = Wrench_Shared.CEnumerator.ReturnCode.InternalFault;
					return eReturn;
				}
			}
			// After a successful save, SUCCESS is returned unless a check set its failure code
			// above; those failures are in moBaton.Messages too.
			if (eReturn == Wrench_Shared.CEnumerator.ReturnCode.InternalFault)
				eReturn = Wrench_Shared.CEnumerator.ReturnCode.SUCCESS;
		}
		catch (Exception oException)
		{
			// The exception text is the only argument of the Exception message. Checks after the
			// failing one do not run, and rows already built are not saved, because the save comes
			// after all checks.
			sArguments = new List<string>();
			sArguments.Add(oException.Message);

			moBaton.Messages.Add(Wrench_MessageBank.CMsgManager.GetMessage(Wrench_Shared.CEnumerator.Modules.CRadar,
				(int)Wrench_Shared.CEnumerator.ErrorMessage.Exception,
				sArguments).CopyMessageInformation("", -1, -1, "",
											   1, null,
											   Wrench_Shared.CEnumerator.MessageType.Error, null,
											   Wrench_Shared.CEnumerator.ReturnCode.InternalFault, null));
			eReturn = Wrench_Shared.CEnumerator.ReturnCode.InternalFault;
		}
		finally
		{

			oCTools = null;
			oNewRow = null;
			sArguments = null;
			oDiag = null;
			oResults = null;
			oDataSetResults = null;

		}
		// Reached after the try completes or after the catch. The empty-list and failed-save paths
		// return earlier, and the finally block still runs for them.
		return eReturn;
	}
}
}
