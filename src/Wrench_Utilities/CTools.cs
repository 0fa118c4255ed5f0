/*
 * Maps the DataTypes enum to .NET types for DataTable columns, formats the current time as text,
 * and flattens a DataSet into a dictionary of per-row field lists. CDBManager's list overload of
 * GetData returns its results through DataSetToList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Wrench_DataContract;
using Wrench_Shared;

namespace Wrench_Utilities
{
    public class CTools
    {
        private CBaton moBaton;

        public CTools(ref CBaton roBaton)
        {
            moBaton = roBaton;
        }

        /// <summary>The time now as ISO 8601 text cut to the accuracy asked, in UTC when bUtc.</summary>
        public string GetDate(CEnumerator.TimeAccuracy eAccuracy, bool bUtc, CEnumerator.Utilities.CustomDateFormat eFormat = default)
        {
            DateTime dNow = bUtc ? DateTime.UtcNow : DateTime.Now;
            // Minute accuracy gives yyyy-MM-ddTHH:mm and Seconds adds :ss. Any other accuracy also
            // adds milliseconds (.fff).
            if (eAccuracy == CEnumerator.TimeAccuracy.eDateAndTimeWithMinuteAccuracy)
                return dNow.ToString("yyyy-MM-ddTHH:mm");
            return dNow.ToString(eAccuracy == CEnumerator.TimeAccuracy.Seconds ? "yyyy-MM-ddTHH:mm:ss" : "yyyy-MM-ddTHH:mm:ss.fff");
        }

        /// <summary>Adds a column of the type asked; an auto-increment column numbers itself from 1.</summary>
        public void AddInputDataColumn(ref DataTable oTable, string sName, CEnumerator.DBManager.DataTypes eType, bool bAllowNull = true, bool bAutoIncrement = false)
        {
            DataColumn oColumn = oTable.Columns.Add(sName, ToSystemType(eType));
            // With bAllowNull false, adding a row with a null in this column throws.
            oColumn.AllowDBNull = bAllowNull;
            if (bAutoIncrement)
            {
                oColumn.AutoIncrement = true;
                // Seed and step of 1 number new rows 1, 2, 3 and so on.
                oColumn.AutoIncrementSeed = 1;
                oColumn.AutoIncrementStep = 1;
            }
        }

        /// <summary>
        /// Matches CDBManager.ToValue, which parses filter text into these same types.
        /// </summary>
        public static Type ToSystemType(CEnumerator.DBManager.DataTypes eType)
        {
            switch (eType)
            {
                case CEnumerator.DBManager.DataTypes.Number: return typeof(long);
                case CEnumerator.DBManager.DataTypes.Decimal: return typeof(decimal);
                case CEnumerator.DBManager.DataTypes.DateTime: return typeof(DateTime);
                default: return typeof(string);
            }
        }

        /// <summary>Each table of the set by its name, each row a list of its fields.</summary>
        public Dictionary<string, List<List<BaseDataType>>> DataSetToList(DataSet oSet)
        {
            Dictionary<string, List<List<BaseDataType>>> oList = new Dictionary<string, List<List<BaseDataType>>>();
            foreach (DataTable oTable in oSet.Tables)
            {
                List<List<BaseDataType>> oRows = new List<List<BaseDataType>>();
                foreach (DataRow oRow in oTable.Rows)
                {
                    List<BaseDataType> oFields = new List<BaseDataType>();
                    foreach (DataColumn oColumn in oTable.Columns)
                        oFields.Add(new BaseDataType { FieldName = oColumn.ColumnName, Value = oRow[oColumn] == DBNull.Value ? null : oRow[oColumn], ValueType = (int)ToDataType(oColumn.DataType) });
                    oRows.Add(oFields);
                }
                // A table with no rows still gets its key, with an empty list.
                oList[oTable.TableName] = oRows;
            }
            return oList;
        }

        /// <summary>
        /// Unlisted types such as Guid or byte[] report String. Float and double report Decimal,
        /// and int, short and byte report Number.
        /// </summary>
        private static CEnumerator.DataType ToDataType(Type oType)
        {
            if (oType == typeof(bool)) return CEnumerator.DataType.Boolean;
            if (oType == typeof(DateTime)) return CEnumerator.DataType.DateTime;
            if (oType == typeof(decimal) || oType == typeof(double) || oType == typeof(float)) return CEnumerator.DataType.Decimal;
            if (oType == typeof(long) || oType == typeof(int) || oType == typeof(short) || oType == typeof(byte)) return CEnumerator.DataType.Number;
            return CEnumerator.DataType.String;
        }
    }
}
