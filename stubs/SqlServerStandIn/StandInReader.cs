// Stand-in for Microsoft SQL Server: hands SQLite's values on as SQL Server's provider would by the
// declared column type: a bit as a bool, whole and decimal numbers each as one type per column, a
// date as its ISO 8601 text; a computed column as each value comes.
using System;
using System.Collections;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInReader : DbDataReader
    {
        private readonly SqliteDataReader moReader;

        public StandInReader(SqliteDataReader oReader)
        {
            moReader = oReader;
        }

        /// <summary>
        /// Unlike SQL Server's provider, this gives double instead of decimal for DECIMAL, NUMERIC
        /// and MONEY, and long instead of int for INT. A column declared exactly INTEGER, or an
        /// unknown type, gives object.
        /// </summary>
        public override Type GetFieldType(int ordinal)
        {
            string sDeclared;
            try { sDeclared = moReader.GetDataTypeName(ordinal).ToUpperInvariant(); }
            catch (InvalidOperationException) { return typeof(object); }
            if (sDeclared == "BIT") return typeof(bool);
            if (Regex.IsMatch(sDeclared, "CHAR|TEXT|DATE")) return typeof(string);
            if (sDeclared != "INTEGER" && sDeclared.Contains("INT")) return typeof(long);
            if (Regex.IsMatch(sDeclared, "DEC|NUM|FLOAT|DOUBLE|MONEY")) return typeof(double);
            return typeof(object);
        }

        public override object GetValue(int ordinal)
        {
            object oValue = moReader.GetValue(ordinal);
            Type oType = GetFieldType(ordinal);
            // A BIT stored as 1 comes out as true, and NULLs pass through as DBNull.
            return oValue == DBNull.Value || oType == typeof(object) ? oValue : Convert.ChangeType(oValue, oType);
        }

        public override int GetValues(object[] values)
        {
            int iCount = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < iCount; i++)
                values[i] = GetValue(i);
            return iCount;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => moReader.Depth;
        public override int FieldCount => moReader.FieldCount;
        public override bool HasRows => moReader.HasRows;
        public override bool IsClosed => moReader.IsClosed;
        public override int RecordsAffected => moReader.RecordsAffected;
        public override bool GetBoolean(int ordinal) => moReader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => moReader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => moReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => moReader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => moReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => moReader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => moReader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => moReader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => moReader.GetDouble(ordinal);
        public override IEnumerator GetEnumerator() => moReader.GetEnumerator();
        public override float GetFloat(int ordinal) => moReader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => moReader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => moReader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => moReader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => moReader.GetInt64(ordinal);
        public override string GetName(int ordinal) => moReader.GetName(ordinal);
        public override int GetOrdinal(string name) => moReader.GetOrdinal(name);
        public override string GetString(int ordinal) => moReader.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => moReader.IsDBNull(ordinal);
        public override bool NextResult() => moReader.NextResult();
        public override bool Read() => moReader.Read();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                moReader.Dispose();
            base.Dispose(disposing);
        }
    }
}
