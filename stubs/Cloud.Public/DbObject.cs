// 替身：框架 Cloud.Public 的替身（其厂商所有，无法获取），只含本项目调用的成员。
using System;
using System.Collections.Generic;
using System.Globalization;
using Cloud.Public.Class;

namespace Cloud.Public.Entity
{
    /// <summary>
    /// 一行数据（字段名 - 值）
    /// </summary>
    public class DbObject : Dictionary<String, Object>
    {
        public DbObject() { }

        public DbObject(String key, Object value)
        {
            Add(key, value);
        }

        public void Set(String key, Object value)
        {
            this[key] = value;
        }

        public Object GetValue(String key)
        {
            Object value;
            return TryGetValue(key, out value) ? value : null;
        }

        public String GetString(String key)
        {
            return Convert.ToString(GetValue(key), CultureInfo.InvariantCulture);
        }

        public Decimal GetDecimal(String key)
        {
            String value = GetString(key);
            return value == "" ? 0 : Convert.ToDecimal(GetValue(key), CultureInfo.InvariantCulture);
        }

        public Int32 GetInt32(String key)
        {
            return Convert.ToInt32(GetDecimal(key));
        }

        public Boolean GetBoolean(String key)
        {
            String value = GetString(key);
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public Boolean IsEmpty()
        {
            return Count == 0;
        }
    }

    /// <summary>
    /// 多行数据
    /// </summary>
    public class DbArray : List<DbObject> { }

    /// <summary>
    /// 分页数据，PageIndex 从1开始，RecordCount 为总行数
    /// </summary>
    public class DbPageTable
    {
        public DbPageTable()
        {
            Data = new DbArray();
        }

        public Int32 PageIndex { get; set; }
        public Int32 PageSize { get; set; }
        public Int32 RecordCount { get; set; }
        public DbArray Data { get; set; }

        public String ToJson()
        {
            return JsonHelper.ModelToJson(Data);
        }
    }
}
