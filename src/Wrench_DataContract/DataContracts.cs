/*
 * Plain data carriers with public fields and no logic: a DataRequest carries named ObjectProperty
 * values in, a DataResponse carries named tables of rows out, each row a list of BaseDataType
 * fields, and SQL pairs a query with its table name and positional parameter values.
 */
using System;
using System.Collections.Generic;

namespace Wrench_DataContract
{
    /// <summary>One field of a returned row.</summary>
    public class BaseDataType
    {
        public string FieldName;
        public object Value;
        public int ValueType;
    }
}

namespace Wrench_DataContract.Utilities
{
    public class DataRequest
    {
        /// <summary>
        /// Created empty, so callers can add properties without a null check.
        /// </summary>
        public List<ObjectProperty> objectProperties = new List<ObjectProperty>();
    }

    public class ObjectProperty
    {
        public string PROPERTY;
        /// <summary>A number, a list, a string, or a client's JSON array.</summary>
        public dynamic PROPERTY_VALUE;
    }

    public class DataResponse
    {
        /// <summary>
        /// Created empty; each key names one table and holds that table's rows.
        /// </summary>
        public Dictionary<string, List<List<BaseDataType>>> DataList = new Dictionary<string, List<List<BaseDataType>>>();
    }

    public class SQL
    {
        public string Query;
        public string TableName;
        /// <summary>Values bound to the query's parameters @P0, @P1, … in order.</summary>
        public List<string> Parameter;
    }

    public class SQLClass : SQL { }
}

namespace Wrench_DataContract.Radar
{
    public class ActivityProcess
    {
        public ActivityHeader ActivityHeader;
    }

    public class ActivityHeader
    {
        /// <summary>
        /// Every field is nullable, so a header can carry only the settings a caller fills in.
        /// </summary>
        public long? ACTIVITY_ID;
        public long? ACTIVITY_MODE;
        public long? IS_ACTIVE;
        public long? PROCESS_INTERVAL;
        public DateTime? PROCESS_DUE_DATE;
        public DateTime? PROCESS_START_TIME;
        public string EMAIL_ID;
    }
}
