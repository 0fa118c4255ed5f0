/*
 * Declares the shared enums as nested types of one class, several of which give many names to one
 * value. Aliases compare equal and reach the same switch case, and a switch cannot use two aliases
 * of one value as separate labels. Several enums mirror numbers held in the message and SQL
 * tables, so changing a number on one side means changing it on the other.
 */
namespace Wrench_Shared
{
    /// <summary>
    /// The framework's enums. Where the Radar files name one thing in several ways, every name is
    /// kept with the same value.
    /// </summary>
    public class CEnumerator
    {
        public enum ReturnCode
        {
            /// <summary>
            /// The example compares with Success, so a result returned under any of these names
            /// counts as success.
            /// </summary>
            Success = 1, SUCCESS = Success, Successfull = Success, eSuccess = Success,
            Failure = 0, Fail = Failure, eFailed = Failure, FunctionFailed = Failure, GenericFailure = Failure,
            GenericError = -1, eUnknown = GenericError,
            InternalFault = -2, SQLError = -3, SQLNoPrivilege = -4
        }

        /// <summary>
        /// An int status left unset, such as CMessages.ProcessStatus, reads 0, which is Failed
        /// here.
        /// </summary>
        public enum ProcessStatus { Failed = 0, Succeeded = 1 }

        public enum Modules
        {
            Diagnostics = 1,
            /// <summary>
            /// The message and template tables are keyed by this enum, so any alias of Radar, 5,
            /// finds the same entries; Diagnostics, 1, keys the id counter texts and template 1035.
            /// </summary>
            Radar = 5, eRadar = Radar, WrenchRadar = Radar, CRadar = Radar, Wrench_Radar = Radar, AD_SYSTEM_DIAGNOSTICS = Radar
        }

        public enum MessageType { Error = 1, Exception = 2, MessageBox = 3 }

        public enum Source { Radar = 1 }

        public enum DataType { String = 1, Number = 2, Decimal = 3, DateTime = 4, Boolean = 5 }

        /// <summary>
        /// Implicit values follow the previous member: eTriggerOperationEntry is 1,
        /// eTriggerOperationExit and Exit are 2, then ActivityCommand 3, TRIGGER_DATABASE_OPR 4 and
        /// screensubmit 5.
        /// </summary>
        public enum DiagnosisTrigger { None = 0, eTriggerOperationEntry, eTriggerOperationExit, Exit = eTriggerOperationExit, ActivityCommand, TRIGGER_DATABASE_OPR, screensubmit }

        public enum DiagnosisErrorLogType { NormalErrorLog = 1, UnExpectedErrorLog = 2 }

        public enum TimeAccuracy { Millisecond, Seconds, eDateAndTimeWithMinuteAccuracy }

        /// <summary>The selection numbers of GetDiagnosticsDetails.</summary>
        public enum Diagnostics
        {
            /// <summary>
            /// Implicit values run from 1 to 11, so DiskSpace is 11; these are the numbers sent
            /// under DIAGNOSIS.
            /// </summary>
            SQLServerAndDatabaseConfiguration = 1, WrenchHubConfiguration, DBScheduler, ReportTables, IndexAnalysis,
            IndexFragmentation_CF, Error_Log, DeadLock, Vaults, TemporaryTables, DiskSpace
        }

        /// <summary>Message numbers of the Radar module.</summary>
        public enum ResultCodes { eOthers = 1, eCancelFailed = 21, eNotFound = 22, eDBObjectReindexingFailed = 23 }

        /// <summary>Message numbers of the Radar module.</summary>
        public enum ErrorMessage
        {
            /// <summary>
            /// Each value is a Radar message number: 10 the Agent jobs text, 16 the privilege text,
            /// 26 the missing index text.
            /// </summary>
            Exception = 1, SQLAgentJobsNotExists = 10, NoPrivilege = 16, GeneralSQLError = 24, ProfilerJobNotExists = 25,
            NoMissingIndexData = 26, NoBackupTableFound = 27, NoErrorLogFound = 28, Diagnosis_InvalidSettings = 29
        }

        public class Queries
        {
            /// <summary>
            /// These match Radar template numbers: 1 the fragmentation query, 1004 the
            /// RADAR_ACTIVITY_PROCESS update by ACTIVITY_ID.
            /// </summary>
            public enum eRadar { GetDataBaseIndexList = 1, eRADARMAINTENANCEACTIVITYPROCESSUPDATE = 1004 }
        }

        public class Utilities
        {
            public enum CustomDateFormat { Default = 0, eDateAndTimeWithMinuteAccuracyDateInPrevioustime }
        }

        public class DBManager
        {
            /// <summary>
            /// Numbers here differ from DataType above (String is 2 here and 1 there), so a value
            /// cast from one to the other changes kind; ToLiteral writes Number and Decimal as
            /// invariant numbers, DateTime as a quoted date and anything else as a quoted string.
            /// </summary>
            public enum DataTypes { Number = 1, DT_NUMERIC = Number, eLong = Number, Int = Number, String = 2, DT_STRING = String, DateTime = 3, DT_DATETIME = DateTime, Decimal = 4, DT_FLOAT = Decimal }

            /// <summary>
            /// opr_setvalue follows the alias eEqual and so is 2.
            /// </summary>
            public enum DBOperators { Equal = 1, eEqual = Equal, opr_setvalue }
        }

        public class Radar
        {
            /// <summary>
            /// ACTIVITY_ID. The scheduled activities (the names ProcessDiagnostics switches on) share
            /// their values with the checks that ProcessActivities runs for them.
            /// </summary>
            public enum Activity
            {
                /// <summary>
                /// Each pair of names below shares one ACTIVITY_ID, so a switch on either name of a
                /// pair reaches the same case.
                /// </summary>
                Reindexing = 1,
                AnalyzeDiagnostics = 2, ResourceUtilization = AnalyzeDiagnostics,
                RunSanityChecks = 3, DBHealthCheck = RunSanityChecks,
                AnalyzeDBHealth = 4, DeadLockHealthCheck = AnalyzeDBHealth,
                AnalyzeLogDrive = 5, DiskSpace = AnalyzeLogDrive,
                AnalyzeLongRunningQuery = 6, SlowExecutingAgentJobs = AnalyzeLongRunningQuery,
                AnalyzeQuery = 7, MissingIndexes = AnalyzeQuery,
                PurgeLogs = 8, DBContents = PurgeLogs,
                DeadlockNotification = 9, DeadlockMonitor = DeadlockNotification,
                QueryMonitor = 10, MESSAGE_BANK_IMPORT = 11, MESSAGE_LOG_SYNC = 12,
                TempBackupTables = 13, VaultUsage = 14,
                GetServerMemoryStatus = 15, GetDeadLockDetails = 16, GetDBScheduleDetails = 17, EnableDisableMsgAlert = 18
            }

            /// <summary>
            /// Add and UpdateInformation share 1 with AddActivityProcess, and Update shares 2.
            /// </summary>
            public enum ActivityOperations { AddActivityProcess = 1, Add = AddActivityProcess, UpdateInformation = AddActivityProcess, UpdateActivityProcess = 2, Update = UpdateActivityProcess, ResetActivityProcess = 3 }

            public enum ActivityProcessStatus { Running = 1, Completed = 2, Cancelled = 3 }

            /// <summary>
            /// Running has the same number, 1, as ActivityProcessStatus.Running, but comparing the
            /// two needs a cast.
            /// </summary>
            public enum ActivityStatus { Running = ActivityProcessStatus.Running }

            public enum ActivityProcesses { DatabaseMaintenance = 1 }

            public enum DiagnosticsHealth { DEADLOCK_HEALTH_ON = 1, DEADLOCK_HEALTH_OFF = 2 }

            public enum Identifiers { PROCESS_ID = 1, ActivityProcess = PROCESS_ID }

            /// <summary>
            /// 1005 is the template that selects active activities that never ran or whose
            /// PROCESS_INTERVAL, in minutes, has passed since LAST_PROCESSED_ON.
            /// </summary>
            public enum ProcessActivity { GetActivityStatus = 1005 }
        }
    }
}
