/*
 * Runs the application's SQL through the provider factory and connection string in the baton's
 * config, opening a new connection for each call. Reads go through Read, which runs each query
 * with bound parameters on one connection and uses Load to put each result into a DataSet. The
 * field and count helpers first build a WHERE clause from a filter DataSet with Filtered.
 * ExecuteSQL runs its statements in one transaction, and SQLOutOfTrans runs a statement without
 * one. Errors raised while connecting or running SQL are caught, appended to a dated log file, and
 * returned as an empty DataSet or a failure code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using Wrench_DataContract.Utilities;
using Wrench_Shared;
using Wrench_SQLBank;

namespace Wrench_Utilities
{
    /// <summary>
    /// Plain ADO.NET through the baton's DbProviderFactory. A failed statement is logged to
    /// DBTransactionErrorLog, a failed read to UnexpectedErrorLog, one file a day under the
    /// application folder; both folders are made once, when the first manager is created.
    /// </summary>
    public class CDBManager
    {
        /// <summary>
        /// Its ConfigManager supplies the provider and connection string for every connection, and
        /// it is passed on to CTools when results are converted.
        /// </summary>
        private CBaton moBaton;

        /// <summary>
        /// Log depends on these folders, because File.AppendAllText creates a missing file but not
        /// a missing folder.
        /// </summary>
        static CDBManager()
        {
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBTransactionErrorLog"));
            Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnexpectedErrorLog"));
        }

        public CDBManager(ref CBaton roBaton)
        {
            moBaton = roBaton;
        }

        /// <summary>One table per result, named by SQL.TableName; an empty set when a read fails.</summary>
        public DataSet GetData(List<SQL> lstSQL, bool bStoredProcedure = false)
        {
            // Each SQL's Parameter strings are bound by position: ["5", "x"] gives @P0 = "5" and
            // @P1 = "x". A null list binds nothing.
            return Read(lstSQL.Select(s => (s.Query, s.TableName, (s.Parameter ?? new List<string>()).Select((v, i) => ("@P" + i, (object)v)))), bStoredProcedure);
        }

        public DataSet GetData(string sSQL, bool bStoredProcedure = false)
        {
            return GetData(new List<SQL> { new SQL { Query = sSQL } }, bStoredProcedure);
        }

        public DataResponse GetData(List<SQLClass> lstSQL, bool bStoredProcedure)
        {
            // A failed read gives an empty dictionary, because Read returns an empty set.
            return new DataResponse { DataList = new CTools(ref moBaton).DataSetToList(GetData(lstSQL.Cast<SQL>().ToList(), bStoredProcedure)) };
        }

        public CEnumerator.ReturnCode ExecuteSQL(string sSQL)
        {
            return ExecuteSQL(new List<string> { sSQL });
        }

        /// <summary>Runs the statements in one transaction: all of them, or none.</summary>
        public CEnumerator.ReturnCode ExecuteSQL(List<string> lstSQL)
        {
            try
            {
                // If any statement throws, Commit is never reached and the transaction is disposed
                // uncommitted. The log then lists every statement of the batch.
                using (DbConnection oConnection = Open())
                using (DbTransaction oTransaction = oConnection.BeginTransaction())
                {
                    foreach (string sSQL in lstSQL)
                        using (DbCommand oCommand = CreateCommand(oConnection, oTransaction, sSQL, false, null))
                            oCommand.ExecuteNonQuery();
                    oTransaction.Commit();
                }
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                Log("DBTransactionErrorLog", "Database operation failed. " + ex.Message, lstSQL);
                return CEnumerator.ReturnCode.GenericFailure;
            }
        }

        /// <summary>Runs a statement outside any transaction; its first result, if any, in oTable.</summary>
        public CEnumerator.ReturnCode SQLOutOfTrans(string sSQL, ref DataTable oTable)
        {
            try
            {
                DataSet oSet = new DataSet();
                using (DbConnection oConnection = Open())
                using (DbCommand oCommand = CreateCommand(oConnection, null, sSQL, false, null))
                    Load(oCommand, oSet, null);
                // oTable is replaced only when the statement returned columns. After a statement
                // with no result, the caller's table is left as it was.
                if (oSet.Tables.Count > 0)
                    oTable = oSet.Tables[0];
                return CEnumerator.ReturnCode.Success;
            }
            catch (Exception ex)
            {
                Log("DBTransactionErrorLog", "Database operation failed. " + ex.Message, new[] { sSQL });
                return CEnumerator.ReturnCode.GenericFailure;
            }
        }

        /// <summary>The field of the first row that the filter finds; GenericError when there is none.</summary>
        public CEnumerator.ReturnCode GetFieldValue<T>(string sTable, string sField, ref T oValue, DataSet oFilter = null)
        {
            // Filtered runs before Read's try block, so a filter value that fails to parse throws
            // to the caller instead of being logged.
            DataSet oSet = Read(new[] { Filtered("SELECT TOP(1) " + sField + " FROM " + sTable, oFilter) }, false);
            // A failed read, no matching row and a NULL field all give GenericError and leave
            // oValue unchanged.
            if (oSet.Tables.Count == 0 || oSet.Tables[0].Rows.Count == 0 || oSet.Tables[0].Rows[0][0] == DBNull.Value)
                return CEnumerator.ReturnCode.GenericError;
            // The invariant culture fixes text conversion: a field holding "3.5" becomes 3.5m for
            // T = decimal in any culture. A value that cannot convert throws here, with no
            // handler.
            oValue = (T)Convert.ChangeType(oSet.Tables[0].Rows[0][0], typeof(T), CultureInfo.InvariantCulture);
            return CEnumerator.ReturnCode.Success;
        }

        /// <summary>How many rows the filter finds with the field set; -1 when the read fails.</summary>
        public int GetRowCount(string sTable, string sField, DataSet oFilter)
        {
            // COUNT(field) skips NULLs, so ten matching rows with three NULL fields give 7.
            DataSet oSet = Read(new[] { Filtered("SELECT COUNT(" + sField + ") FROM " + sTable, oFilter) }, false);
            return oSet.Tables.Count == 0 ? -1 : Convert.ToInt32(oSet.Tables[0].Rows[0][0]);
        }

        /// <summary>The query with a WHERE clause of the filter's fields, their values bound as parameters.</summary>
        private static (string, string, IEnumerable<(string, object)>) Filtered(string sSQL, DataSet oFilter)
        {
            // GetParameters yields (field, type, value text) for each filter field. Each becomes a
            // parameter named @ plus the field, with its value typed by ToValue.
            List<(string, object)> lstValues = CSQLManager.GetParameters(oFilter).Select(p => ("@" + p.Item1, ToValue(p.Item2, p.Item3))).ToList();
            if (lstValues.Count > 0)
                sSQL += " WHERE " + string.Join(" AND ", lstValues.Select(p => p.Item1.Substring(1) + " = " + p.Item1));
            return (sSQL, null, lstValues);
        }

        /// <summary>
        /// Number and Decimal text is parsed in the invariant culture, so "1.5" as Decimal gives
        /// 1.5m anywhere. DateTime text is parsed in the current culture.
        /// </summary>
        private static object ToValue(CEnumerator.DBManager.DataTypes eType, string sValue)
        {
            switch (eType)
            {
                case CEnumerator.DBManager.DataTypes.Number: return long.Parse(sValue, CultureInfo.InvariantCulture);
                case CEnumerator.DBManager.DataTypes.Decimal: return decimal.Parse(sValue, CultureInfo.InvariantCulture);
                case CEnumerator.DBManager.DataTypes.DateTime: return DateTime.Parse(sValue, CultureInfo.CurrentCulture);
                default: return sValue;
            }
        }

        /// <summary>Runs each query with its parameters, each result a table of the set.</summary>
        private DataSet Read(IEnumerable<(string, string, IEnumerable<(string, object)>)> lstQueries, bool bStoredProcedure)
        {
            DataSet oSet = new DataSet();
            // Holds the query in progress so the log names the one that failed. It stays null if
            // Open fails, which logs an empty SQL line.
            string sSQL = null;
            try
            {
                using (DbConnection oConnection = Open())
                    foreach ((string sQuery, string sTableName, IEnumerable<(string, object)> lstParameters) in lstQueries)
                    {
                        sSQL = sQuery;
                        using (DbCommand oCommand = CreateCommand(oConnection, null, sQuery, bStoredProcedure, lstParameters))
                            Load(oCommand, oSet, sTableName);
                    }
                return oSet;
            }
            catch (Exception ex)
            {
                Log("UnexpectedErrorLog", "GetDataError : " + ex.Message, new[] { sSQL });
                // Tables loaded before the failure are dropped, so the caller gets an empty set,
                // never a partial one.
                return new DataSet();
            }
        }

        private DbConnection Open()
        {
            DbConnection oConnection = moBaton.ConfigManager.DbProviderFactory.CreateConnection();
            oConnection.ConnectionString = moBaton.ConfigManager.ConnectionString;
            oConnection.Open();
            return oConnection;
        }

        private static DbCommand CreateCommand(DbConnection oConnection, DbTransaction oTransaction, string sSQL, bool bStoredProcedure, IEnumerable<(string, object)> lstParameters)
        {
            DbCommand oCommand = oConnection.CreateCommand();
            oCommand.Transaction = oTransaction;
            oCommand.CommandText = sSQL;
            oCommand.CommandType = bStoredProcedure ? CommandType.StoredProcedure : CommandType.Text;
            foreach ((string sName, object oValue) in lstParameters ?? Enumerable.Empty<(string, object)>())
            {
                DbParameter oParameter = oCommand.CreateParameter();
                oParameter.ParameterName = sName;
                // ADO.NET reads a null Value as no value supplied, not as SQL NULL, so null
                // becomes DBNull.Value.
                oParameter.Value = oValue ?? DBNull.Value;
                oCommand.Parameters.Add(oParameter);
            }
            return oCommand;
        }

        /// <summary>Each result of the command as a table of the set, the first named sTableName.</summary>
        private static void Load(DbCommand oCommand, DataSet oSet, string sTableName)
        {
            using (DbDataReader oReader = oCommand.ExecuteReader())
            {
                do
                {
                    // A result with no columns adds no table. The do-while reads the first result
                    // before NextResult is asked for more.
                    if (oReader.FieldCount == 0)
                        continue;
                    string sName = sTableName ?? "Table";
                    // A name already in the set gets a number, so a second result under Orders
                    // becomes Orders1 and a third Orders2.
                    for (int i = 1; oSet.Tables.Contains(sName); i++)
                        sName = (sTableName ?? "Table") + i;
                    DataTable oTable = oSet.Tables.Add(sName);
                    for (int i = 0; i < oReader.FieldCount; i++)
                        oTable.Columns.Add(oReader.GetName(i), oReader.GetFieldType(i));
                    object[] oValues = new object[oReader.FieldCount];
                    while (oReader.Read())
                    {
                        oReader.GetValues(oValues);
                        oTable.Rows.Add(oValues);
                    }
                } while (oReader.NextResult());
            }
        }

        private static void Log(string sFolder, string sText, IEnumerable<string> lstSQL)
        {
            // Writes one file per local day, named yyyy-MM-dd.txt. Each entry is the round-trip
            // timestamp and message, then each SQL text on its own line. An exception here escapes
            // the calling catch block.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".txt"),
                DateTime.Now.ToString("o") + " " + sText + Environment.NewLine + string.Join(Environment.NewLine, lstSQL) + Environment.NewLine);
        }
    }
}
