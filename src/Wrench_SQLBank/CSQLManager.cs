using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Wrench_Shared;

namespace Wrench_SQLBank
{
    /// <summary>
    /// The SQL bank: numbered T-SQL templates per module, and the helpers that build the parts of a
    /// statement from a parameter set made with MakeParm.
    /// </summary>
    public partial class CSQLManager
    {
        public enum Queries_Radar
        {
            SQL_UPDATE_RADAR_ACTIVITY = 1003, GetActivityDetails = 1006, GetSQLServerDetails = 1007, CheckDatabaseAdmin = 1008,
            GetDeadlockMonitorConfigDetails = 1009, SQL_GET_RADAR_ACTIVITIES_ON_STARTUP = 1010,
            SQL_ALTER_FLAG_FOR_WRENCH_PERFORMANCE_MONITOR_ON = 1011, SQL_ALTER_FLAG_FOR_WRENCH_PERFORMANCE_MONITOR_OFF = 1012
        }

        private const string PARAMETERS = "PARAMETERS";

        /// <summary>
        /// The template with {0}, {1}, … filled from lstArgs; *_NCS_SINGLE_QUOTES_* in an argument
        /// becomes a single quote.
        /// </summary>
        public static string GetSQL(CEnumerator.Modules eModule, int iNumber, List<string> lstArgs = null)
        {
            string sTemplate;
            if (!moTemplates.TryGetValue((eModule, iNumber), out sTemplate))
                throw new ArgumentException("No query " + iNumber + " for module " + eModule + ".");
            if (lstArgs == null)
                return sTemplate;
            return string.Format(sTemplate, lstArgs.Select(s => (object)(s ?? "").Replace("*_NCS_SINGLE_QUOTES_*", "'")).ToArray());
        }

        /// <summary>An INSERT of the set's values into the table.</summary>
        public static string GetSQL(string sTableName, DataSet oParameters)
        {
            DataRowCollection oRows = oParameters.Tables[PARAMETERS].Rows;
            return "INSERT INTO " + sTableName + " (" + string.Join(", ", oRows.Cast<DataRow>().Select(r => r["NAME"].ToString()))
                + ") VALUES (" + string.Join(", ", oRows.Cast<DataRow>().Select(r => ToLiteral(r, null))) + ")";
        }

        /// <summary>The SET clause of the set's values; dates are taken from the client's time zone to the server's.</summary>
        public static string GetSetStatement(string sClientTimeZone, DataSet oParameters)
        {
            if (oParameters == null || !oParameters.Tables.Contains(PARAMETERS) || oParameters.Tables[PARAMETERS].Rows.Count == 0)
                return string.Empty;
            return "SET " + string.Join(", ", oParameters.Tables[PARAMETERS].Rows.Cast<DataRow>().Select(r => r["NAME"] + " = " + ToLiteral(r, sClientTimeZone)));
        }

        /// <summary>Adds a named, typed value to the set, creating the set when it is null.</summary>
        public static void MakeParm(ref DataSet oParameters, string sName, CEnumerator.DBManager.DataTypes eType, string sValue,
            CEnumerator.DBManager.DBOperators eOperator = CEnumerator.DBManager.DBOperators.opr_setvalue)
        {
            oParameters = oParameters ?? new DataSet();
            if (!oParameters.Tables.Contains(PARAMETERS))
            {
                DataTable oTable = oParameters.Tables.Add(PARAMETERS);
                oTable.Columns.Add("NAME", typeof(string));
                oTable.Columns.Add("TYPE", typeof(CEnumerator.DBManager.DataTypes));
                oTable.Columns.Add("VALUE", typeof(string));
                oTable.Columns.Add("OPERATOR", typeof(CEnumerator.DBManager.DBOperators));
            }
            oParameters.Tables[PARAMETERS].Rows.Add(sName, eType, sValue, eOperator);
        }

        /// <summary>The set's rows as (name, type, value), for binding as parameters.</summary>
        public static IEnumerable<(string, CEnumerator.DBManager.DataTypes, string)> GetParameters(DataSet oParameters)
        {
            if (oParameters == null || !oParameters.Tables.Contains(PARAMETERS))
                return Enumerable.Empty<(string, CEnumerator.DBManager.DataTypes, string)>();
            return oParameters.Tables[PARAMETERS].Rows.Cast<DataRow>().Select(r => (r["NAME"].ToString(), (CEnumerator.DBManager.DataTypes)r["TYPE"], r["VALUE"].ToString()));
        }

        /// <summary>The query with its first select list replaced by sFields.</summary>
        public static string FilterFields(string sSQL, string sFields)
        {
            return new Regex(@"\bSELECT\b.*?\bFROM\b", RegexOptions.IgnoreCase | RegexOptions.Singleline).Replace(sSQL, "SELECT " + sFields + " FROM", 1);
        }

        /// <summary>A value written as a T-SQL literal of its type, for text that can carry no bound parameter.</summary>
        private static string ToLiteral(DataRow oRow, string sClientTimeZone)
        {
            string sValue = oRow["VALUE"] as string;
            if (string.IsNullOrEmpty(sValue))
                return "NULL";
            switch ((CEnumerator.DBManager.DataTypes)oRow["TYPE"])
            {
                case CEnumerator.DBManager.DataTypes.Number:
                case CEnumerator.DBManager.DataTypes.Decimal:
                    return decimal.Parse(sValue, NumberStyles.Float, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case CEnumerator.DBManager.DataTypes.DateTime:
                    DateTime dValue = DateTime.Parse(sValue, CultureInfo.CurrentCulture);
                    if (!string.IsNullOrEmpty(sClientTimeZone))
                        dValue = TimeZoneInfo.ConvertTime(dValue, TimeZoneInfo.FindSystemTimeZoneById(sClientTimeZone), TimeZoneInfo.Local);
                    return "'" + dValue.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                default:
                    return "'" + sValue.Replace("'", "''") + "'";
            }
        }
    }
}
