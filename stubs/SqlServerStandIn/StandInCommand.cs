// Stand-in for Microsoft SQL Server: runs a T-SQL batch on SQLite, rewriting the few T-SQL forms
// that SQLite does not parse and carrying out the statements that change SQL Server's own state.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInCommand : SqliteCommand
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Declare = new Regex(@"^DECLARE\s+(@\w+)\s+(\w+(?:\s*\([^)]*\))?)\s*(?:=\s*(.*))?$", Options);
        private static readonly Regex AlterIndex = new Regex(@"^ALTER\s+INDEX\s+\[?(\w+)\]?\s+ON\s+(?:\[?\w+\]?\.)?\[?(\w+)\]?\s+(REBUILD|REORGANIZE)\b", Options);
        private static readonly Regex AlterEventSession = new Regex(@"^ALTER\s+EVENT\s+SESSION\s+\[?(\w+)\]?\s+ON\s+SERVER\s+STATE\s*=\s*(START|STOP)$", Options);
        private static readonly Regex Top = new Regex(@"\bTOP\s*\(?\s*(\d+)\s*\)?", Options);
        private static readonly Regex OutputInserted = new Regex(@"\s+OUTPUT\s+INSERTED\.(\w+)", Options);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            CommandText = Prepare(CommandText);
            return new StandInReader(base.ExecuteReader(behavior));
        }

        public override int ExecuteNonQuery()
        {
            using (DbDataReader oReader = ExecuteDbDataReader(CommandBehavior.Default))
            {
                while (oReader.NextResult()) { }
                return oReader.RecordsAffected;
            }
        }

        /// <summary>Carries out DECLAREs and state changes at once; returns the rest, rewritten for SQLite.</summary>
        private string Prepare(string sBatch)
        {
            List<string> lstKept = new List<string>();
            foreach (string sPart in Split(sBatch))
            {
                string sStatement = sPart.Trim();
                Match oMatch;
                if (sStatement.Length == 0)
                    continue;
                if ((oMatch = Declare.Match(sStatement)).Success)
                {
                    // The initial value comes from a SELECT of its expression, with earlier
                    // DECLAREs as parameters. A DECIMAL, NUMERIC or MONEY variable then holds a
                    // double, where SQL Server keeps it exact.
                    object oValue = oMatch.Groups[3].Success ? Run("SELECT " + Rewrite(oMatch.Groups[3].Value), true) : null;
                    string sType = oMatch.Groups[2].Value.ToUpperInvariant();
                    if (oValue != null && oValue != DBNull.Value && Regex.IsMatch(sType, "DEC|NUM|FLOAT|REAL|MONEY"))
                        oValue = Convert.ToDouble(oValue);
                    Parameters.AddWithValue(oMatch.Groups[1].Value, oValue ?? DBNull.Value);
                }
                else if ((oMatch = AlterIndex.Match(sStatement)).Success)
                {
                    // Rebuilding or reorganizing an index leaves it unfragmented.
                    if ((long)Run("UPDATE sys_dm_db_index_physical_stats SET avg_fragmentation_in_percent = 0 WHERE EXISTS (SELECT 1 FROM sys_indexes AS I JOIN sys_tables AS T ON T.object_id = I.object_id"
                        + " WHERE I.object_id = sys_dm_db_index_physical_stats.object_id AND I.index_id = sys_dm_db_index_physical_stats.index_id AND I.name = $index AND T.name = $table); SELECT changes()",
                        false, oMatch.Groups[1].Value, oMatch.Groups[2].Value) == 0)
                        throw new InvalidOperationException("Cannot find index '" + oMatch.Groups[1].Value + "' on table '" + oMatch.Groups[2].Value + "'.");
                }
                else if ((oMatch = AlterEventSession.Match(sStatement)).Success)
                {
                    if ((long)Run("SELECT COUNT(*) FROM sys_server_event_sessions WHERE name = $index", false, oMatch.Groups[1].Value) == 0)
                        throw new InvalidOperationException("The event session '" + oMatch.Groups[1].Value + "' does not exist.");
                    // START only adds a row to sys_dm_xe_sessions and STOP removes it. Unlike a
                    // running SQL Server session, nothing is written to
                    // sys_fn_xe_file_target_read_file.
                    Run(oMatch.Groups[2].Value.ToUpperInvariant() == "START"
                        ? "INSERT INTO sys_dm_xe_sessions (name, create_time) SELECT $index, GETDATE() WHERE NOT EXISTS (SELECT 1 FROM sys_dm_xe_sessions WHERE name = $index)"
                        : "DELETE FROM sys_dm_xe_sessions WHERE name = $index", false, oMatch.Groups[1].Value);
                }
                else
                    lstKept.Add(Rewrite(sStatement));
            }
            // A batch of only DECLAREs and state changes yields one empty one-column result here,
            // where SQL Server returns no result set.
            return lstKept.Count == 0 ? "SELECT 0 WHERE 0" : string.Join(";\n", lstKept);
        }

        /// <summary>The T-SQL forms of the bank that SQLite does not parse, in SQLite's words.</summary>
        private static string Rewrite(string sStatement)
        {
            string sTail = string.Empty;
            sStatement = Regex.Replace(sStatement, @"#(\w+)", "temp.$1");
            sStatement = Regex.Replace(sStatement, @"\bmsdb\.dbo\.(\w+)", "msdb_$1", Options);
            sStatement = Regex.Replace(sStatement, @"\bsys\.(\w+)", "sys_$1", Options);
            // A table-valued call reads the table that holds its rows.
            sStatement = Regex.Replace(sStatement, @"\b(FROM|JOIN)\s+(sys_\w+)\s*\((?:[^()]|\([^()]*\))*\)", "$1 $2", Options);
            sStatement = Regex.Replace(sStatement, @"\bEXEC\s*\(\s*'DBCC\s+(\w+)[^']*'\s*\)", "SELECT * FROM dbcc_$1", Options);
            sStatement = Regex.Replace(sStatement, @"@@(\w+)", "(SELECT VALUE FROM global_variables WHERE NAME = '$1')");
            sStatement = Regex.Replace(sStatement, @"\bDATEADD\s*\(\s*(\w+)\s*,", "DATEADD('$1',", Options);
            Match oMatch = Top.Match(sStatement);
            if (oMatch.Success)
            {
                sStatement = sStatement.Remove(oMatch.Index, oMatch.Length);
                // LIMIT goes at the end of the whole statement, and only the first TOP is
                // rewritten, so a TOP in a subquery limits the outer statement here.
                sTail += " LIMIT " + oMatch.Groups[1].Value;
            }
            oMatch = OutputInserted.Match(sStatement);
            if (oMatch.Success)
            {
                sStatement = sStatement.Remove(oMatch.Index, oMatch.Length);
                sTail += " RETURNING " + oMatch.Groups[1].Value;
            }
            return sStatement + sTail;
        }

        /// <summary>Runs one statement in this command's transaction; the first value of its result.</summary>
        private object Run(string sSQL, bool bWithParameters, params string[] sValues)
        {
            using (SqliteCommand oCommand = new SqliteCommand(sSQL, Connection, Transaction))
            {
                if (bWithParameters)
                    foreach (SqliteParameter oParameter in Parameters)
                        oCommand.Parameters.AddWithValue(oParameter.ParameterName, oParameter.Value);
                if (sValues.Length > 0)
                    oCommand.Parameters.AddWithValue("$index", sValues[0]);
                if (sValues.Length > 1)
                    oCommand.Parameters.AddWithValue("$table", sValues[1]);
                return oCommand.ExecuteScalar();
            }
        }

        /// <summary>The statements of a batch: split at each semicolon outside quotes.</summary>
        private static IEnumerable<string> Split(string sBatch)
        {
            StringBuilder oStatement = new StringBuilder();
            bool bInQuotes = false;
            foreach (char c in sBatch)
            {
                if (c == '\'')
                    bInQuotes = !bInQuotes;
                if (c == ';' && !bInQuotes)
                {
                    yield return oStatement.ToString();
                    oStatement.Clear();
                }
                else
                    oStatement.Append(c);
            }
            yield return oStatement.ToString();
        }
    }
}
